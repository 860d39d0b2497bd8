// Stand-in for Prism 4's UnityBootstrapper (Microsoft.Practices.Prism.UnityExtensions), written from the calls of this tree.
using System.Windows;
using CommonServiceLocator;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Unity;
using Unity.Lifetime;

namespace Microsoft.Practices.Prism.UnityExtensions
{
    /// <summary>
    /// Starts a Prism application on a Unity container.
    /// </summary>
    public abstract class UnityBootstrapper
    {
        #region ** fields
        private IModuleCatalog _moduleCatalog;
        #endregion

        #region ** properties
        /// <summary>
        /// Gets the container of the application.
        /// </summary>
        protected IUnityContainer Container { get; private set; }

        /// <summary>
        /// Gets the shell that <see cref="CreateShell"/> made.
        /// </summary>
        protected DependencyObject Shell { get; private set; }
        #endregion

        #region ** methods
        /// <summary>
        /// Runs the start-up: the container and its configuration, the service locator, the module
        /// catalog, the shell with the region manager attached to it, then the modules.
        /// </summary>
        public void Run()
        {
            Container = new UnityContainer();
            ConfigureContainer();
            var locator = new UnityServiceLocatorAdapter(Container);
            ServiceLocator.SetLocatorProvider(() => locator);

            _moduleCatalog = CreateModuleCatalog();

            Shell = CreateShell();
            if (Shell != null)
            {
                RegionManager.SetRegionManager(Shell, Container.Resolve<IRegionManager>());
                InitializeShell();
            }

            InitializeModules();
        }

        /// <summary>
        /// Registers the container itself, the event aggregator and the region manager, each as a
        /// single instance.
        /// </summary>
        protected virtual void ConfigureContainer()
        {
            Container.RegisterInstance<IUnityContainer>(Container, new ExternallyControlledLifetimeManager());
            Container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IRegionManager, RegionManager>(new ContainerControlledLifetimeManager());
        }

        /// <summary>
        /// Makes the catalog of the modules to initialize; the base one is empty.
        /// </summary>
        protected virtual IModuleCatalog CreateModuleCatalog()
        {
            return new ModuleCatalog();
        }

        /// <summary>
        /// Makes the shell (main window) of the application.
        /// </summary>
        protected abstract DependencyObject CreateShell();

        /// <summary>
        /// Sets up the shell after the region manager is attached to it.
        /// </summary>
        protected virtual void InitializeShell()
        {
        }

        /// <summary>
        /// Creates each catalogued module through the container and initializes it.
        /// </summary>
        protected virtual void InitializeModules()
        {
            _moduleCatalog.Initialize();
            foreach (var moduleType in _moduleCatalog.Modules)
            {
                var module = (IModule)Container.Resolve(moduleType);
                module.Initialize();
            }
        }
        #endregion
    }
}
