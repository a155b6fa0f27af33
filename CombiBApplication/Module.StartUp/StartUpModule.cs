/*
 * A Prism module that registers itself with the module service and puts its three startup views
 * into the main region. On activation it disables the main menu and shows StartUpView.
 */
using System;
using Common.UIServiceInterfaces;
using Common.UserInterface;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Module.StartUp.Views;
using Unity;

namespace Module.StartUp
{
    /// <summary>
    /// The start of the program: finding the cable, the master code and loading the lock's settings.
    /// </summary>
    public class StartUpModule : IModule, IModuleViewManager
    {
        private readonly IUnityContainer _container;
        private readonly IRegionManager _regionManager;
        private readonly IModuleService _moduleService;
        private readonly IMainMenuService _mainMenuService;

        public StartUpModule(IUnityContainer container, IRegionManager regionManager, IModuleService moduleService, IMainMenuService mainMenuService)
        {
            _container = container;
            _regionManager = regionManager;
            _moduleService = moduleService;
            _mainMenuService = mainMenuService;
        }

        public void Initialize()
        {
            // IModuleService.ActivateModule must be given this same name to reach this module's
            // ActivateModule.
            _moduleService.RegisterModule("StartUpModule", this);

            // All three views are created now by the container, each with its view model injected,
            // so later navigation finds them already in the region.
            _regionManager.AddToRegion(RegionNames.MainRegion, _container.Resolve<StartUpView>());
            _regionManager.AddToRegion(RegionNames.MainRegion, _container.Resolve<InfoMessageView>());
            _regionManager.AddToRegion(RegionNames.MainRegion, _container.Resolve<ProgressView>());
        }

        public void ActivateModule()
        {
            _mainMenuService.DisableMenu();
            // The view is addressed by its type name, "StartUpView".
            _regionManager.RequestNavigate(RegionNames.MainRegion, new Uri(typeof(StartUpView).Name, UriKind.Relative));
        }
    }
}
