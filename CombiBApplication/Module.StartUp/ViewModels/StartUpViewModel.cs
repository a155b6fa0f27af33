/*
 * Drives the start-up screen, where the user picks a device connection, offline programming or
 * audit-only mode. The view model takes the connections object from the API service once, at
 * construction, and watches it. A change of the current connection re-evaluates whether Connect
 * can run. An unplugged USB device or a cancelled programming mode resets the connection state and
 * reactivates the start-up module. Each command writes application-setting flags, then navigates
 * the main region or activates another module; Connect and offline programming run only when the
 * dongle bit check passes.
 */
namespace Module.StartUp.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Threading;

    using Common.UIServiceInterfaces;
    using Common.UserInterface;

    using Core.ApiInterfaces;

    using Symelor.Safelock.Globalization;

    using Microsoft.Practices.Prism;
    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.Regions;
    using Microsoft.Practices.Prism.ViewModel;

    using Module.StartUp.Views;

    /// <summary>
    /// Implements IActiveAware, so the region can set IsActive when the view becomes active or
    /// inactive.
    /// </summary>
    public class StartUpViewModel : NotificationObject, IActiveAware
    {
        #region Fields

        private readonly IRegionManager _regionManager;

        private readonly ICombiBApiService _combiBApiService;

        private readonly IMatrixDongleService _matrixDongleService;

        private readonly Dispatcher _dispatcher;

        private readonly IModuleService _moduleService;

        /// <summary>
        /// Backing field for IsActive; the unplug handler reads it to decide whether to reset.
        /// </summary>
        private bool _isActive;

        #endregion

        #region Constructors and Destructors

        public StartUpViewModel(IRegionManager regionManager, ICombiBApiService combiBApiService, IMatrixDongleService matrixDongleService, Dispatcher dispatcher, IModuleService moduleService)
        {
            this._regionManager = regionManager;
            this._combiBApiService = combiBApiService;
            this._matrixDongleService = matrixDongleService;
            this._dispatcher = dispatcher;
            this._moduleService = moduleService;

            this.ConnectCommand = new DelegateCommand<object>(this.ExecuteConnectCommand, this.CanExecuteConnectCommand);
            this.OfflineProgrammingCommand = new DelegateCommand<object>(this.ExecuteOfflineProgrammingCommand);
            this.AuditOnlyModeCommand = new DelegateCommand<object>(this.ExecuteAuditOnlyModeCommand);

            // All handlers below act on this single instance; the later cast throws
            // InvalidCastException if it does not derive from NotificationObject.
            this.Connections = combiBApiService.CombiBApi.GetConnections();
            this.Connections.UsbDeviceUnplugged += this.ConnectionsUsbDeviceUnplugged;
            this._combiBApiService.CancelProgMode += this.OnCancelConnection;

            ((NotificationObject)this.Connections).PropertyChanged += this.ConnectionsPropertyChanged;
        }

        /// <summary>
        /// Marks the session disconnected and returns to the start-up module. It then removes the
        /// current connection from the available list and clears the selection, then asks the API
        /// for connections again; the returned value is discarded.
        /// </summary>
        private void OnCancelConnection(object sender, EventArgs e)
        {
            this.Connections.IsConnected = false;
            this._moduleService.ActivateModule("StartUpModule");
            // The selection may already be null, and Remove would otherwise be called with null.
            if (this.Connections.CurrentConnection != null)
            {
                this.Connections.AvailableConnections.Remove(this.Connections.CurrentConnection);
                this.Connections.CurrentConnection = null;
            }

            this._combiBApiService.CombiBApi.GetConnections();
        }

        /// <summary>
        /// Lock availability follows the selection: with no current connection, IsLockAvailable
        /// becomes false. The view is addressed by the ProgressView type name.
        /// </summary>
        private void ExecuteAuditOnlyModeCommand(object obj)
        {
            this._combiBApiService.CombiBApi.ApplicationSettings.IsOnlyAuditModeEnabled = true;
            this._combiBApiService.CombiBApi.ApplicationSettings.CanEditStandardTabs = true;
            this._combiBApiService.CombiBApi.ApplicationSettings.IsLockAvailable = this.Connections.CurrentConnection != null;
            this._combiBApiService.IsOnlyAuditImport = true;

            this._regionManager.RequestNavigate(RegionNames.MainRegion, new Uri(typeof(ProgressView).Name, UriKind.Relative));
        }

        /// <summary>
        /// Resets only while this view is inactive; an unplug while the start-up screen is showing
        /// changes nothing here.
        /// </summary>
        private void ConnectionsUsbDeviceUnplugged(object sender, EventArgs e)
        {
            if (!this.IsActive)
            {
                this.Connections.IsConnected = false;
                this._moduleService.ActivateModule("StartUpModule");
            }
        }

        /// <summary>
        /// When the dongle check fails, only a translated message is shown and no setting changes.
        /// Otherwise audit-only mode and the lock are switched off, and CB30 offline settings are
        /// initialized before the module is activated.
        /// </summary>
        private void ExecuteOfflineProgrammingCommand(object obj)
        {
            if (this._matrixDongleService.IsC30BitSet())
            {
                this._combiBApiService.CombiBApi.ApplicationSettings.IsOfflineProgrammingEnabled = true;
                this._combiBApiService.CombiBApi.ApplicationSettings.IsOnlyAuditModeEnabled = false;
                this._combiBApiService.CombiBApi.ApplicationSettings.CanEditStandardTabs = true;
                this._combiBApiService.CombiBApi.ApplicationSettings.IsLockAvailable = false;
                this._combiBApiService.IsOnlyAuditImport = false;
                this._combiBApiService.CombiBApi.GetCombiB30Settings().InitializeOfflineModeSettings();

                // Invoke runs the activation on the dispatcher's thread and blocks until it
                // finishes.
                this._dispatcher.Invoke(new Action(() => this._moduleService.ActivateModule("CB30StandardModule")));
            }
            else
            {
                MessageBox.Show(TranslationManager.Translate("NoCombiBLicenseProgrammedMessage"), TranslationManager.Translate("NoCombiBLicenseProgrammedCaption"), MessageBoxButton.OK);
            }
        }

        private void ConnectionsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only CurrentConnection changes affect Connect, so only they make bound controls
            // re-query CanExecuteConnectCommand.
            if (e.PropertyName == "CurrentConnection")
            {
                this.ConnectCommand.RaiseCanExecuteChanged();
            }
        }

        #endregion

        #region Public Events

        public event EventHandler IsActiveChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// The setter calls OnActivate or OnDeactivate on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return this._isActive;
            }

            set
            {
                this._isActive = value;
                if (value == true)
                {
                    this.OnActivate();
                }
                else
                {
                    this.OnDeactivate();
                }
            }
        }

        public DelegateCommand<object> ConnectCommand { get; private set; }

        public DelegateCommand<object> OfflineProgrammingCommand { get; private set; }

        public DelegateCommand<object> AuditOnlyModeCommand { get; private set; }

        public IConnections Connections { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Connect is enabled only while a connection is selected.
        /// </summary>
        private bool CanExecuteConnectCommand(object arg)
        {
            return this.Connections.CurrentConnection != null;
        }

        /// <summary>
        /// Clears the offline and audit flags, marks the session connected and empties the master
        /// PIN. It stops the lookup that OnActivate started, then navigates to InfoMessageView by
        /// type name.
        /// </summary>
        private void ExecuteConnectCommand(object obj)
        {
            if (this._matrixDongleService.IsC30BitSet())
            {
                this._combiBApiService.CombiBApi.ApplicationSettings.IsOfflineProgrammingEnabled = false;
                this._combiBApiService.CombiBApi.ApplicationSettings.IsOnlyAuditModeEnabled = false;

                this.Connections.IsConnected = true;
                this.Connections.CurrentConnection.MasterPin = string.Empty;

                this.Connections.StopAutoLookup();

                this._regionManager.RequestNavigate(RegionNames.MainRegion, new Uri(typeof(InfoMessageView).Name, UriKind.Relative));
            }
            else
            {
                MessageBox.Show(TranslationManager.Translate("NoCombiBLicenseProgrammedMessage"), TranslationManager.Translate("NoCombiBLicenseProgrammedCaption"), MessageBoxButton.OK);
            }
        }

        private void OnDeactivate()
        {
        }

        private void OnActivate()
        {
            // TimeSpan(0, 0, 1) is hours, minutes, seconds, so the lookup interval is one second.
            this.Connections.StartAutoLookup(new TimeSpan(0, 0, 1));
        }

        #endregion
    }
}
