using SYRELIX.infrastructure;

namespace SYRELIX.modules.content.ViewModels
{
    /// <summary>
    /// Holds the two panels of the main screen: the output view on top and the gain and offset view
    /// below. The presenter sets both to the views of the child presenters.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        #region fields
        private object _topView;
        private object _bottomView;
        #endregion fields

        #region properties
        /// <summary>
        /// The view shown in the upper half, the output view.
        /// </summary>
        public object TopView
        {
            get { return _topView; }
            set
            {
                _topView = value;
                RaisePropertyChanged(() => TopView);
            }
        }

        /// <summary>
        /// The view shown in the lower half, the gain and offset view.
        /// </summary>
        public object BottomView
        {
            get { return _bottomView; }
            set
            {
                _bottomView = value;
                RaisePropertyChanged(() => BottomView);
            }
        }
        #endregion properties
    }
}
