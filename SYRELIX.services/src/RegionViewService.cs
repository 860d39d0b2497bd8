/*
 * Swaps the view shown in a Prism region. It resolves a presenter for a view/view-model pair from
 * the Unity container and first removes the active views it added earlier, disposing their
 * presenters. A dictionary keyed by view records which presenter to dispose, with null for
 * presenters registered as container singletons. Any presenter can stop the swap through
 * CancelDispose.
 */
namespace SYRELIX.services
{
    using SYRELIX.infrastructure;
    using SYRELIX.infrastructure.Interfaces;
    using SYRELIX.services.Interfaces;
    using Microsoft.Practices.Prism.Regions;
    using Unity;
    using Unity.Lifetime;
    using System.Collections.Generic;
    using System.Linq;
    public class RegionViewService : IRegionViewService
    {
        #region ** fields
        private readonly IRegionManager _regionManager;
        private readonly IUnityContainer _unityContainer;
        /// <summary>
        /// Maps each view this service put into a region to its presenter, or to null for shared
        /// presenters; only views found here are removed on the next swap.
        /// </summary>
        private readonly Dictionary<IView, object> _viewPresenterDictionary;
        #endregion
        #region ** ctor
        public RegionViewService(IUnityContainer unityContainer, IRegionManager regionManager)
        {
            _unityContainer = unityContainer;
            _regionManager = regionManager;
            _viewPresenterDictionary = new Dictionary<IView, object>();
        }
        #endregion
        #region ** methods
        public void AddViewToRegion<TView, TViewModel>(string regionName)
            where TView : IView
            where TViewModel : ViewModelBase
        {
            // Views are always placed in and looked up from the content region, so callers naming
            // the scroll viewer reach the same region.
            if (RegionNames.ShellContentRegionScrollViewer == regionName) regionName = RegionNames.ShellContentRegion;

            //Remove Views
            foreach (var iView in _regionManager.Regions[regionName].ActiveViews.Cast<IView>().Where(x => _viewPresenterDictionary.ContainsKey(x)).ToList())
            {
                var oldPresenter = _viewPresenterDictionary[iView] as IPresenterDisposible;
                if (oldPresenter != null)
                {
                    // A veto returns at once: views removed in earlier passes of this loop stay
                    // removed and no new view is added.
                    if (oldPresenter.CancelDispose()) return;
                    oldPresenter.Dispose();
                }
                _viewPresenterDictionary.Remove(iView);
                _regionManager.Regions[regionName].Remove(iView);
            }

            //Add a View
            var presenter = _unityContainer.Resolve<IPresenter<TView, TViewModel>>();
            // A presenter the container holds as its single instance is shown again later (also
            // inside other views), so it is kept without a presenter to dispose.
            bool isShared = _unityContainer.Registrations.Any(r => r.RegisteredType == typeof(IPresenter<TView, TViewModel>) && r.LifetimeManager is ContainerControlledLifetimeManager);
            // The view must not already be a key, since Dictionary.Add throws on a duplicate and
            // the loop above clears only views that were active.
            _viewPresenterDictionary.Add(presenter.View, isShared ? null : presenter);
            _regionManager.Regions[regionName].Add(presenter.View);
        }

        public string GetActiveViewInRegion(string regionName)
        {
            if (RegionNames.ShellContentRegionScrollViewer == regionName) regionName = RegionNames.ShellContentRegion;

            var activeView = _regionManager.Regions[regionName].ActiveViews.FirstOrDefault();
            return activeView == null ? string.Empty : activeView.GetType().Name;
        }
        #endregion
    }
}
