using System.Windows.Input;

namespace SYRELIX.infrastructure
{
    /// <summary>
    /// One toggle button of a tab bar: its number (the id the command receives), caption and
    /// tooltip, and its checked/enabled state.
    /// </summary>
    public class TabsViewModel : ViewModelBase
    {
        #region ** fields
        private string _number;
        private string _content;
        private string _tooltip;
        private ICommand _command;
        private bool _isChecked;
        private bool _isEnabled;
        #endregion

        /// <param name="number">Id of the tab, passed to its command.</param>
        /// <param name="content">Caption.</param>
        /// <param name="tooltip">Tooltip.</param>
        public TabsViewModel(string number, string content, string tooltip)
        {
            _number = number;
            _content = content;
            _tooltip = tooltip;
            _isChecked = false;
            _isEnabled = true;
        }

        #region ** properties
        public string Number
        {
            get { return _number; }
            set { _number = value; RaisePropertyChanged(() => Number); }
        }

        public string Content
        {
            get { return _content; }
            set { _content = value; RaisePropertyChanged(() => Content); }
        }

        public string Tooltip
        {
            get { return _tooltip; }
            set { _tooltip = value; RaisePropertyChanged(() => Tooltip); }
        }

        /// <summary>
        /// Run with <see cref="Number"/> as its parameter when the tab is clicked.
        /// </summary>
        public ICommand Command
        {
            get { return _command; }
            set { _command = value; RaisePropertyChanged(() => Command); }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; RaisePropertyChanged(() => IsChecked); }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; RaisePropertyChanged(() => IsEnabled); }
        }
        #endregion
    }
}
