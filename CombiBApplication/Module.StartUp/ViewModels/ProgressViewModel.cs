/*
 * Runs the settings load each time its view is activated. Prism's region sets IsActive, and a true
 * value starts OnActivate. OnActivate loads all settings on a worker thread while Progress follows
 * the reported percentage. Then, on the UI thread, it opens CB30StandardModule or cancels the
 * connection. In audit-only mode, loading is skipped.
 */
namespace Module.StartUp.ViewModels
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Threading;

    using Common.UIServiceInterfaces;

    using Microsoft.Practices.Prism;
    using Microsoft.Practices.Prism.ViewModel;

    /// <summary>
    /// Loads all settings of the lock when its view is shown, then opens the CB30 module.
    /// </summary>
    public class ProgressViewModel : NotificationObject, IActiveAware
    {
        #region Fields

        private readonly ICombiBApiService _combiBApiService;

        private readonly IModuleService _moduleService;

        private readonly Dispatcher _dispatcher;

        private bool _isActive;

        private int _progress;

        #endregion

        #region Constructors and Destructors

        public ProgressViewModel(ICombiBApiService combiBApiService, IModuleService moduleService, Dispatcher dispatcher)
        {
            this._combiBApiService = combiBApiService;
            this._moduleService = moduleService;
            this._dispatcher = dispatcher;
        }

        #endregion

        #region Public Events

        public event EventHandler IsActiveChanged;

        #endregion

        #region Public Properties

        public bool IsActive
        {
            get
            {
                return this._isActive;
            }

            set
            {
                // Only true starts work. Setting true again while already active starts another
                // load, since the old value is not checked.
                this._isActive = value;
                if (value)
                {
                    this.OnActivate();
                }
            }
        }

        public int Progress
        {
            get
            {
                return this._progress;
            }

            set
            {
                this._progress = value;
                this.RaisePropertyChanged(() => this.Progress);
            }
        }

        #endregion

        #region Methods

        private void OnActivate()
        {
            // Reset so that a repeated activation starts the bar from zero.
            this.Progress = 0;
            var combiBApi = this._combiBApiService.CombiBApi;

            if (combiBApi.ApplicationSettings.IsOnlyAuditModeEnabled)
            {
                // BeginInvoke queues the module switch, so it runs after this activation has
                // returned.
                this._dispatcher.BeginInvoke(new Action(() => this._moduleService.ActivateModule("CB30StandardModule")));
                return;
            }

            Task.Factory.StartNew(() =>
            {
                // Each progress report sets Progress to its ProgressPercentage, so the bound bar
                // follows the load.
                var loaded = combiBApi.LoadAllSettings((s, e) => this.Progress = e.ProgressPercentage, CancellationToken.None);

                this._dispatcher.BeginInvoke(new Action(() =>
                {
                    // A failed load ends the connection instead of leaving the user on the
                    // progress view.
                    if (loaded)
                    {
                        this._moduleService.ActivateModule("CB30StandardModule");
                    }
                    else
                    {
                        this._combiBApiService.CancelConnection();
                    }
                }));
            });
        }

        #endregion
    }
}
