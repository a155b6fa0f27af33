/*
 * Prism module that builds the CB30 screen and shows it when activated. Initialize registers the
 * module with the module service under "CB30StandardModule", resolves the content view into the
 * main region and the settings, authorisation and audit views into the "CB30MainContent" region,
 * then builds the main menu entries. ActivateModule depends on those views already being in the
 * region. It navigates to the content view, enables the menu, sets the tab visibility from the
 * application settings, and opens either the audit view or the settings view in the inner region.
 */
using Common.UIServiceInterfaces;
using Common.UserInterface;
using Module.CB30Standard.ViewModels;
using Module.CB30Standard.Views;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Unity;
using System;
using System.Linq;


namespace Module.CB30Standard
{
    /// <summary>
    /// Prism loads and initializes "StartUpModule" before this module.
    /// </summary>
    [ModuleDependency("StartUpModule")]
    public class CB30StandardModule : IModule, IModuleViewManager
    {
        private readonly IUnityContainer _container;
        private readonly IRegionManager _regionManager;
        private readonly IModuleService _moduleService;
        private readonly IMainMenuService _mainMenuService;
        private readonly ICombiBApiService _combiBApiService;
        private readonly IWindowService _windowService;

        public CB30StandardModule(IUnityContainer container, IRegionManager regionManager, IModuleService moduleService, IMainMenuService mainMenuService, ICombiBApiService combiBApiService, IWindowService windowService)
        {
            _container = container;
            _regionManager = regionManager;
            _moduleService = moduleService;
            _mainMenuService = mainMenuService;
            _combiBApiService = combiBApiService;
            _windowService = windowService;
        }

        /// <summary>
        /// Views must be added before the menu is built and before ActivateModule runs, because
        /// SetTabVisibility finds the views by looking in the region.
        /// </summary>
        public void Initialize()
        {
            InitializeViews();

            var contentMenu = new CB30StandardMenuViewModel(_regionManager, _mainMenuService, _combiBApiService, _windowService);
            contentMenu.Initialize();
        }

        public void ActivateModule()
        {
            _regionManager.RequestNavigate(RegionNames.MainRegion, new Uri(typeof(CB30ContentView).Name, UriKind.Relative));
            _mainMenuService.EnableMenu();

            // In audit-only mode the settings and authorisation tabs are collapsed and the audit
            // view opens; otherwise the tabs are shown and the settings view opens.
            if (_combiBApiService.CombiBApi.ApplicationSettings.IsOnlyAuditModeEnabled)
            {
                SetTabVisibility(System.Windows.Visibility.Collapsed);
                _regionManager.RequestNavigate("CB30MainContent", new Uri(typeof(AuditView).Name, UriKind.Relative));
            }
            else
            {
                SetTabVisibility(System.Windows.Visibility.Visible);
                _regionManager.RequestNavigate("CB30MainContent", new Uri(typeof(SettingsView).Name, UriKind.Relative));
            }
        }

        /// <summary>
        /// Set the visibility of the different tabs
        /// </summary>
        /// <param name="visibility"></param>
        private void SetTabVisibility(System.Windows.Visibility visibility)
        {
            // Each view is found by its exact runtime type. If the view has not been added yet,
            // FirstOrDefault returns null and the view is skipped.
            var settingView = (Views.SettingsView)_regionManager.Regions["CB30MainContent"].Views.FirstOrDefault(view => view.GetType() == typeof(Views.SettingsView));
            if (settingView != null)
                ((SettingsViewModel)settingView.DataContext).Visibility = visibility;

            var authorisationView = (Views.AuthorisationView)_regionManager.Regions["CB30MainContent"].Views.FirstOrDefault(view => view.GetType() == typeof(Views.AuthorisationView));
            // Offline programming overrides the argument: while it is enabled the authorisation
            // tab is always collapsed. For example, a call with Visible still gives Collapsed.
            if (authorisationView != null && _combiBApiService.CombiBApi.ApplicationSettings.IsOfflineProgrammingEnabled == false)
            {
                ((AuthorisationViewModel)authorisationView.DataContext).Visibility = visibility;
            }
            else if (authorisationView != null)
            {
                ((AuthorisationViewModel)authorisationView.DataContext).Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void InitializeViews()
        {
            // Registration passes this instance, so the module service can call back into this
            // class through IModuleViewManager.
            _moduleService.RegisterModule("CB30StandardModule", this);

            // Resolve and add view to region
            _regionManager.AddToRegion(RegionNames.MainRegion, _container.Resolve<CB30ContentView>());
            // All three tab views share one region, which is why ActivateModule picks the one to
            // show by navigating to its type name.
            _regionManager.AddToRegion("CB30MainContent", _container.Resolve<SettingsView>());
            _regionManager.AddToRegion("CB30MainContent", _container.Resolve<AuthorisationView>());
            _regionManager.AddToRegion("CB30MainContent", _container.Resolve<AuditView>());
        }
    }
}
