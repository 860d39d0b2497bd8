/*
 * Gives a region container view a view model with no state of its own beyond what ViewModelBase
 * provides.
 */
using SYRELIX.infrastructure;
using CommonServiceLocator;
using Unity;

namespace SYRELIX.modules.content.ViewModels
{
    public class RegionContainerViewModel : ViewModelBase
    {
        #region fields
        #endregion fields
        #region properties
        #endregion properties
    }
}
