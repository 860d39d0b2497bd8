using System.Collections.ObjectModel;
using SYRELIX.infrastructure;

namespace SYRELIX.modules.content.ViewModels
{
    /// <summary>
    /// Holds the configuration tabs read from the device description and the view shown for the
    /// chosen tab.
    /// </summary>
    public class ConfigureNavigationViewModel : ViewModelBase
    {
        #region fields
        private ObservableCollection<TabsViewModel> _tabs;
        private object _currentConfigView;
        #endregion fields

        #region properties
        /// <summary>
        /// The tabs of the loaded description file; the presenter gives each its command.
        /// </summary>
        public ObservableCollection<TabsViewModel> Tabs
        {
            get { return _tabs; }
            set
            {
                _tabs = value;
                RaisePropertyChanged(() => Tabs);
            }
        }

        /// <summary>
        /// The view shown below the tabs, the configure core view.
        /// </summary>
        public object CurrentConfigView
        {
            get { return _currentConfigView; }
            set
            {
                _currentConfigView = value;
                RaisePropertyChanged(() => CurrentConfigView);
            }
        }
        #endregion properties
    }
}
