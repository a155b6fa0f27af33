/*
 * At startup, builds the Unity container for the UI. It registers the WPF Dispatcher and the UI
 * services, each service as a singleton. It then creates and shows the Shell, initializes the
 * StartUp and CB30Standard modules, and makes the StartUp module the active one through
 * IModuleService.
 */
using System.Windows;
using Common.UIServiceInterfaces;
using Common.UIServices;
using Microsoft.Practices.Prism.Regions;
using Module.CB30Standard;
using Module.StartUp;
using Unity;
using Unity.Lifetime;

namespace CombiBApplication
{
    /// <summary>
    /// The start of the program: the container with the UI services, the shell, the two modules.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var container = new UnityContainer();
            // Lets any resolved type that takes a Dispatcher receive the application's own.
            container.RegisterInstance(Dispatcher);
            container.RegisterType<IRegionManager, RegionManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<ICombiBApiService, CombiBApiService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IMainMenuService, MainMenuService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IMatrixDongleService, MatrixDongleService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IModuleService, ModuleService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IWindowService, WindowService>(new ContainerControlledLifetimeManager());

            // The container fills in the Shell's IMainMenuService and IWindowService with the
            // singletons registered above.
            MainWindow = container.Resolve<Shell>();
            MainWindow.Show();

            container.Resolve<StartUpModule>().Initialize();
            container.Resolve<CB30StandardModule>().Initialize();
            container.Resolve<IModuleService>().ActivateModule("StartUpModule");
        }
    }
}
