/*
 * Builds a private Unity container and registers the connections, the program settings, the
 * application settings and the factory settings, each with one instance for the container's life.
 * It hands that container to the two function objects, which resolve the same shared instances.
 * The getters below also resolve from this container, so a caller and the function objects always
 * see the same connections and settings. Export, import, loading and saving of all settings, and
 * loading of audit entries, go straight to CombiB30Functions, which reports progress through the
 * given handler and receives the cancellation token.
 */
using System.ComponentModel;
using System.Threading;
using Core.ApiInterfaces;
using Core.Functions;
using Core.Settings.Dto;
using Services.Connections;
using Unity;
using Unity.Lifetime;

namespace CombiBApi
{
    public class CombiB30Api : ICombiBApi
    {
        #region Members
        /// <summary>
        /// Belongs to this object alone: a second CombiB30Api has its own container, and so its own
        /// connections and settings.
        /// </summary>
        private readonly IUnityContainer _container = new UnityContainer();
        private readonly CombiB30Functions _combiB30Functions;
        #endregion

        #region Constructors

        public CombiB30Api()
        {
            // The registrations must come before the function objects are built, because those
            // objects receive the container and may resolve from it.
            // ContainerControlledLifetimeManager makes each interface give the same instance on
            // every Resolve call within this container.
            _container.RegisterType<IConnections, Connections>(new ContainerControlledLifetimeManager());
            _container.RegisterType<ICombiB30Settings, CombiB30Settings>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IApplicationSettings, ApplicationSettings>(new ContainerControlledLifetimeManager());
            _container.RegisterType<ICombiB30FactorySettings, CombiB30FactorySettings>(new ContainerControlledLifetimeManager());

            _combiB30Functions = new CombiB30Functions(_container);
            CombiB30FactoryFunctions = new CombiB30FactoryFunctions(_container);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set only once, in the constructor.
        /// </summary>
        public ICombiB30FactoryFunctions CombiB30FactoryFunctions { get; private set; }

        public ICombiB30Functions CombiB30Functions
        {
            get { return _combiB30Functions; }
        }

        public IApplicationSettings ApplicationSettings
        {
            // Resolves on every read but gets the same singleton each time.
            get { return _container.Resolve<IApplicationSettings>(); }
        }

        #endregion

        #region Methods

        public IConnections GetConnections()
        {
            return _container.Resolve<IConnections>();
        }

        public ICombiB30Settings GetCombiB30Settings()
        {
            return _container.Resolve<ICombiB30Settings>();
        }

        public ICombiB30FactorySettings GetCombiB30FactorySettings()
        {
            return _container.Resolve<ICombiB30FactorySettings>();
        }

        public void ExportSettings(string savePath)
        {
            _combiB30Functions.ExportSettings(savePath);
        }

        public void ImportSettings(string loadPath)
        {
            _combiB30Functions.ImportSettings(loadPath);
        }

        public bool LoadAllSettings(ProgressChangedEventHandler progressChangedEventHandler, CancellationToken cancellationToken)
        {
            return _combiB30Functions.LoadAllSettings(progressChangedEventHandler, cancellationToken);
        }

        public string SaveAllSettings(ProgressChangedEventHandler progressChangedEventHandler, CancellationToken cancellationToken)
        {
            return _combiB30Functions.SaveAllSettings(progressChangedEventHandler, cancellationToken);
        }

        public void LoadAuditEntries(ProgressChangedEventHandler progressChangedEventHandler, CancellationToken cancellationToken)
        {
            _combiB30Functions.LoadAuditEntries(progressChangedEventHandler, cancellationToken);
        }

        #endregion
    }
}
