using System.Collections.ObjectModel;
using SYRELIX.infrastructure;

namespace SYRELIX.modules.content.ViewModels
{
    /// <summary>
    /// Bindable state of the CalLin tab host (sweep calibration and linear interpolation tabs).
    /// The presenter fills Tabs and swaps CurrentCalibrationView to the view of the chosen tab.
    /// </summary>
    public class CalLinViewModel : ViewModelBase
    {
        #region Fields

        private ObservableCollection<TabsViewModel> _tabs = new ObservableCollection<TabsViewModel>();
        private object _currentCalibrationView;

        #endregion Fields

        #region Properties

        /// <summary>
        /// One toggle button per tab. The list exists from the start, since the presenter adds
        /// to it in its constructor; a tab's index is also the index of its presenter.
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
        /// The view of the checked tab, shown in a ContentControl. Null until a tab is chosen.
        /// </summary>
        public object CurrentCalibrationView
        {
            get { return _currentCalibrationView; }
            set
            {
                _currentCalibrationView = value;
                RaisePropertyChanged(() => CurrentCalibrationView);
            }
        }

        #endregion Properties
    }
}
