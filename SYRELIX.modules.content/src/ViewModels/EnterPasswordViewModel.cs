using SYRELIX.infrastructure;
using System.Windows.Input;

namespace SYRELIX.modules.content.ViewModels
{
    /// <summary>
    /// Holds the two commands of the password dialog. The presenter creates both; the password text
    /// itself is never stored here, because a PasswordBox cannot be bound.
    /// </summary>
    public class EnterPasswordViewModel : ViewModelBase
    {
        #region fields
        private ICommand _verifyPasswordCommand;
        private ICommand _passwordChangedCommand;
        #endregion fields

        #region properties
        /// <summary>
        /// Takes the dialog window as parameter, closes it and checks the password.
        /// </summary>
        public ICommand VerifyPasswordCommand
        {
            get { return _verifyPasswordCommand; }
            set
            {
                _verifyPasswordCommand = value;
                RaisePropertyChanged(() => VerifyPasswordCommand);
            }
        }

        /// <summary>
        /// Takes the PasswordBox as parameter and copies its text on every change.
        /// </summary>
        public ICommand PasswordChangedCommand
        {
            get { return _passwordChangedCommand; }
            set
            {
                _passwordChangedCommand = value;
                RaisePropertyChanged(() => PasswordChangedCommand);
            }
        }
        #endregion properties
    }
}
