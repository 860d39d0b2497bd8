/*
 * Puts a view built from a view type and a view-model type into a named region. Also reports the
 * active view in a region by name.
 */
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;

namespace SYRELIX.services.Interfaces
{
    public interface IRegionViewService
    {
        void AddViewToRegion<TView, TViewModel>(string regionName)
                                                where TView : IView
                                                where TViewModel : ViewModelBase;

        string GetActiveViewInRegion(string regionName);
    }
}
