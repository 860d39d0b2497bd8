using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Unity;

namespace SYRELIX.infrastructure
{
    /// <summary>
    /// Base of the Prism modules: keeps the container and the region manager, and lets the module
    /// register its types and place its views in <see cref="InitializeModule"/>.
    /// </summary>
    public abstract class ModuleBase : IModule
    {
        #region ** fields
        private readonly IRegionManager _regionManager;
        #endregion

        protected ModuleBase(IUnityContainer unityContainer, IRegionManager regionManager)
        {
            Watcher.AssertNotNull(() => unityContainer, () => regionManager);

            Container = unityContainer;
            _regionManager = regionManager;
        }

        /// <summary>
        /// The container the module registers its views and presenters with.
        /// </summary>
        protected IUnityContainer Container { get; private set; }

        #region IModule Members

        /// <summary>
        /// Called by Prism once the module is loaded.
        /// </summary>
        public void Initialize()
        {
            InitializeModule();
        }

        #endregion

        /// <summary>
        /// Registers the module's types and places its views; the base does nothing.
        /// </summary>
        protected virtual void InitializeModule()
        {
        }
    }
}
