/*
 * View model for the audit tab. It loads audit entries from the lock on background tasks and shows
 * the running entry count and an elapsed-time clock driven by a one-second dispatcher timer. It
 * also lets the user cancel a load, import an encrypted audit file, or export the entries as XML,
 * encrypted or text. The running flag, the lock availability and the entry count decide whether
 * each command is enabled. Every change to them is followed by RaiseCanExecuteChanged so that the
 * bound buttons update.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using Common.UIServiceInterfaces;
using Core.ApiInterfaces;
using Symelor.Safelock.Globalization;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Timer = System.Timers.Timer;


namespace Module.CB30Standard.ViewModels
{
    public class AuditViewModel : NotificationObject
    {
        /// <summary>
        /// object for multithreading
        /// </summary>
        private static readonly Object _loadAuditObject = new Object();
        /// <summary>
        /// Reference to the CombiB API service
        /// </summary>
        private readonly ICombiBApiService _combiBApiService;
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Each tick adds one second to StopWatch. The timer is started and stopped around each
        /// load.
        /// </summary>
        private readonly DispatcherTimer _dispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// Bound to the view as the number of entries read so far. Load progress and import both
        /// write it.
        /// </summary>
        private int _currentAuditEntryNumber;
        private DateTime _stopWatch;
        /// <summary>
        /// a token for cancelling the import
        /// </summary>
        private CancellationTokenSource _auditCancellationTokenSource;
       

        /// <summary>
        /// A flag if the audit loading is running
        /// </summary>
        private bool _isAuditLoadingRunning;

        public ICombiB30Settings CombiB30Settings { get; private set; }
        public IApplicationSettings ApplicationSettings { get; private set; }
        public DelegateCommand<object> LoadAuditEntriesCommand { get; private set; }
        public DelegateCommand<object> CancelLoadAuditEntriesCommand { get; private set; }
        public DelegateCommand<object> ImportAuditCommand { get; private set; }
        public DelegateCommand<object> ExportAuditCommand { get; private set; }

        public int CurrentAuditEntryNumber
        {
            get { return _currentAuditEntryNumber; }
            set
            {
                _currentAuditEntryNumber = value;
                RaisePropertyChanged(() => CurrentAuditEntryNumber);
            }
        }

        /// <summary>
        /// A DateTime used as an elapsed clock that starts at tick 0. After 90 ticks it reads
        /// 00:01:30.
        /// </summary>
        public DateTime StopWatch
        {
            get { return _stopWatch; }
            set
            {
                _stopWatch = value; 
                RaisePropertyChanged(() => StopWatch);
            }
        }

        public string ViewName
        {
            // The title is translated on every read, so raising PropertyChanged for it is enough
            // to refresh it after a language switch.
            get { return "TabAudit".Translate(); }
        }

        public AuditViewModel(ICombiBApiService combiBApiService,Dispatcher dispatcher)
        {
            _combiBApiService = combiBApiService;
            _dispatcher = dispatcher;

            // The settings object is taken once here. Import reads the count again from a fresh
            // GetCombiB30Settings call.
            CombiB30Settings = _combiBApiService.CombiBApi.GetCombiB30Settings();
            ApplicationSettings = _combiBApiService.CombiBApi.ApplicationSettings;

            LoadAuditEntriesCommand = new DelegateCommand<object>(ExecuteLoadAuditEntriesCommand, CanExecuteLoadAuditEntriesCommand);
            CancelLoadAuditEntriesCommand = new DelegateCommand<object>(ExecuteCancelLoadAuditEntriesCommand, CanExecuteCancelLoadAuditEntriesCommand);
            ImportAuditCommand = new DelegateCommand<object>(ExecuteImportAuditCommand, CanExecuteImportAuditCommand); 
            ExportAuditCommand = new DelegateCommand<object>(ExecuteExportAuditCommand, CanExecuteExportAuditCommand);

            // On every language switch the tab title is refreshed and the audit header is loaded
            // again.
            TranslationManager.LanguageChanged +=
                           (s, e) => OnLanguageChanged();

            _dispatcherTimer.Tick += dispatcherTimer_Tick;
            // The one-second interval matches the AddSeconds(1) in the tick handler.
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 1);
        }

        private void OnLanguageChanged()
        {
            RaisePropertyChanged(() => ViewName);
            // The token comes from a local source that nothing else can reach, so this header load
            // is never cancelled.
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            _combiBApiService.CombiBApi.CombiB30Functions.LoadAuditHeader(cancellationTokenSource.Token);
        }

        /// <summary>
        /// Re-checks whether loading is allowed, because lock availability may have changed since
        /// the view was last shown.
        /// </summary>
        public void LoadCommands()
        {
            LoadAuditEntriesCommand.RaiseCanExecuteChanged();
        }


        private bool CanExecuteExportAuditCommand(object arg)
        {
            // Export is enabled only when at least one audit entry is held.
            return CombiB30Settings.AuditSettings.AuditEntries.Count > 0;
        }

        private void ExecuteExportAuditCommand(object obj)
        {
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Xml file|*.xml|Encrypted file|*.cbe|Text file|*.txt",
                Title = "Export Audit",
                FileName = "Audit Export",
            };

            if (true == saveFileDialog.ShowDialog())
            {
                // The extension, in lower case, picks the export format. For example, "Audit.XML"
                // gives Xml. Any other extension matches no case and nothing is exported.
                switch (Path.GetExtension(saveFileDialog.FileName).ToLower())
                {
                    case ".xml":
                        _combiBApiService.CombiBApi.CombiB30Functions.ExportAudit(saveFileDialog.FileName, AuditFileFormat.Xml);
                        break;

                    case ".cbe":
                        _combiBApiService.CombiBApi.CombiB30Functions.ExportAudit(saveFileDialog.FileName, AuditFileFormat.CryptedFormat);
                        break;

                    case ".txt":
                        _combiBApiService.CombiBApi.CombiB30Functions.ExportAudit(saveFileDialog.FileName, AuditFileFormat.Txt);
                        break;

                }
            }
        }

        private bool CanExecuteImportAuditCommand(object arg)
        {
            return true;
        }

        private void ExecuteImportAuditCommand(object obj)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                DefaultExt = ".cbe",
                Filter = "Encrypted file|*.cbe",
                Title = "Import Audit",
                FileName = "Audit Export"
            };

            if (true == openFileDialog.ShowDialog())
            {
                _combiBApiService.CombiBApi.CombiB30Functions.ImportEncryptedAuditFile(openFileDialog.FileName);
                // After an import the entry count is shown and stored in NumberOfAuditEntries.
                // Export is then re-checked, because the count may have gone from 0 to more.
                CurrentAuditEntryNumber = _combiBApiService.CombiBApi.GetCombiB30Settings().AuditSettings.AuditEntries.Count;
                CombiB30Settings.NumberOfAuditEntries = CurrentAuditEntryNumber;
                ExportAuditCommand.RaiseCanExecuteChanged();
            }
        }


        private bool CanExecuteCancelLoadAuditEntriesCommand(object arg)
        {
            // Cancel is enabled only while a load is running.
            return _isAuditLoadingRunning;
        }

        private bool CanExecuteLoadAuditEntriesCommand(object arg)
        {
            // Loading needs no load already running and a lock that is reported available.
            return _isAuditLoadingRunning == false && _combiBApiService.CombiBApi.ApplicationSettings.IsLockAvailable;
        }

        private void ExecuteCancelLoadAuditEntriesCommand(object obj)
        {
            // Requests cancellation and clears the flag at once, while the load task may still be
            // finishing. The load's own cleanup clears the flag again.
            _auditCancellationTokenSource.Cancel();
            _isAuditLoadingRunning = false;
            CancelLoadAuditEntriesCommand.RaiseCanExecuteChanged();
            ExportAuditCommand.RaiseCanExecuteChanged();
        }

        private void ExecuteLoadAuditEntriesCommand(object obj)
        {
            try
            {
                // The lock makes two quick clicks start only one load: the second sees the flag
                // already set and returns. The lock is released as soon as the outer task is
                // queued.
                lock (_loadAuditObject)
                {
                    if (_isAuditLoadingRunning)
                        return;
                    _isAuditLoadingRunning = true;
                    LoadAuditEntriesCommand.RaiseCanExecuteChanged();
                    // Lock availability is checked again off the UI thread, because it may have
                    // changed since the command was enabled.
                    Task.Factory.StartNew(() =>
                    {
                        if (_combiBApiService.CombiBApi.ApplicationSettings.IsLockAvailable)
                        {
                            _auditCancellationTokenSource = new CancellationTokenSource();
                            // Resets the clock to zero before the timer starts counting.
                            StopWatch = new DateTime(0);
                            _dispatcherTimer.Start();
                            _isAuditLoadingRunning = true;
                            LoadAuditEntriesCommand.RaiseCanExecuteChanged();
                            CancelLoadAuditEntriesCommand.RaiseCanExecuteChanged();
                            // A separate task waits for the load, so the cleanup below runs on a
                            // worker thread after the load completes, fails or is cancelled.
                            Task.Factory.StartNew(() =>
                            {
                                var loadTask = Task.Factory.StartNew(
                                    () =>
                                    {
                                        // Progress is reported through
                                        // LoadAuditEntriesProgressChanged. The token lets the
                                        // cancel command stop the load.
                                        _combiBApiService.CombiBApi.LoadAuditEntries(LoadAuditEntriesProgressChanged,
                                                                                     _auditCancellationTokenSource.
                                                                                         Token);
                                    });
                                try
                                {
                                    // Wait rethrows any failure or cancellation of the load as an
                                    // AggregateException. The exception is written to the console
                                    // so the cleanup still runs.
                                    loadTask.Wait();
                                }
                                catch (AggregateException ex)
                                {
                                    Console.WriteLine(ex);
                                }
                                // Cleanup stops the clock, clears the running flag and re-checks
                                // the load, cancel and export commands.
                                _dispatcherTimer.Stop();
                                _isAuditLoadingRunning = false;
                                LoadAuditEntriesCommand.RaiseCanExecuteChanged();
                                CancelLoadAuditEntriesCommand.RaiseCanExecuteChanged();
                                ExportAuditCommand.RaiseCanExecuteChanged();
                            });
                        }
                        else
                        {
                            // No lock was found: the flag is reset so the load command can run
                            // again.
                            _isAuditLoadingRunning = false;
                            LoadAuditEntriesCommand.RaiseCanExecuteChanged();
                            // The message box is shown through the dispatcher because this code
                            // runs on a worker thread.
                            _dispatcher.Invoke(new Action(() =>
                            {
                                MessageBox.Show("NoDeviceFound".Translate(), "NoDeviceCaption".Translate(), MessageBoxButton.OK, MessageBoxImage.Hand);
                            }));
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // Rethrowing keeps the original stack trace.
                throw;
            }
        }

        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // One second is added on each tick of the one-second timer.
            StopWatch = StopWatch.AddSeconds(1);
        }

        private void LoadAuditEntriesProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // ProgressPercentage is used as the entry count, not as a percentage. A report of
                // 37 shows 37. The update runs on the UI thread because it changes a bound
                // property.
                CurrentAuditEntryNumber = e.ProgressPercentage;
            }));
        }
    }
}
