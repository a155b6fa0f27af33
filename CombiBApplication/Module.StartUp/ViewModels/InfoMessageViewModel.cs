/*
 * Drives the master-code step. OK sends the master pin on a worker thread and loads the lock state
 * only when the pin is accepted. Back on the UI thread, it either marks the lock available and
 * navigates to ProgressView or shows a translated message. Cancel hands over to the API service's
 * CancelConnection.
 */
namespace Module.StartUp.ViewModels
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Threading;

    using Common.UIServiceInterfaces;
    using Common.UserInterface;

    using Core.ApiInterfaces;

    using Symelor.Safelock.Globalization;

    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.Regions;
    using Microsoft.Practices.Prism.ViewModel;

    using Module.StartUp.Views;

    /// <summary>
    /// Asks for the master code; the lock must accept it before its settings are loaded.
    /// </summary>
    public class InfoMessageViewModel : NotificationObject
    {
        #region Fields

        private readonly IRegionManager _regionManager;

        private readonly ICombiBApiService _combiBApiService;

        /// <summary>
        /// The UI dispatcher that results from the worker thread are marshalled onto; navigation
        /// and Message changes run through it.
        /// </summary>
        private readonly Dispatcher _dispatcher;

        private string _message;

        #endregion

        #region Constructors and Destructors

        public InfoMessageViewModel(IRegionManager regionManager, ICombiBApiService combiBApiService, Dispatcher dispatcher)
        {
            this._regionManager = regionManager;
            this._combiBApiService = combiBApiService;
            this._dispatcher = dispatcher;

            // Read once here; the property is never replaced afterwards.
            this.Connections = combiBApiService.CombiBApi.GetConnections();
            this.OkCommand = new DelegateCommand<object>(this.ExecuteOkCommand);
            this.CancelCommand = new DelegateCommand<object>(obj => this._combiBApiService.CancelConnection());
        }

        #endregion

        #region Public Properties

        public IConnections Connections { get; private set; }

        public DelegateCommand<object> OkCommand { get; private set; }

        public DelegateCommand<object> CancelCommand { get; private set; }

        public string Message
        {
            get
            {
                return this._message;
            }

            set
            {
                this._message = value;
                this.RaisePropertyChanged(() => this.Message);
            }
        }

        #endregion

        #region Methods

        private void ExecuteOkCommand(object obj)
        {
            // Clears an earlier failure message before a new attempt.
            this.Message = string.Empty;
            var combiBApi = this._combiBApiService.CombiBApi;

            Task.Factory.StartNew(() =>
            {
                // Both calls run on the worker; with CancellationToken.None, they cannot be
                // cancelled through a token.
                var accepted = combiBApi.CombiB30Functions.SendMasterPin(CancellationToken.None);
                if (accepted)
                    combiBApi.CombiB30Functions.LoadLockState(CancellationToken.None);

                // Invoke waits for the UI work to finish, so the worker task ends only after the
                // navigation or the message is done.
                this._dispatcher.Invoke(new Action(() =>
                {
                    if (accepted)
                    {
                        // Set before the navigation that activates ProgressView, whose view model
                        // then loads all settings.
                        combiBApi.ApplicationSettings.IsLockAvailable = true;
                        this._regionManager.RequestNavigate(RegionNames.MainRegion, new Uri(typeof(ProgressView).Name, UriKind.Relative));
                    }
                    else
                    {
                        // The user stays on this view and can press OK again or Cancel.
                        this.Message = TranslationManager.Translate("NoProgrammingMode");
                    }
                }));
            });
        }

        #endregion
    }
}
