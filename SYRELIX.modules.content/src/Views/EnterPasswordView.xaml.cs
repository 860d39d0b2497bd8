using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SYRELIX.modules.content.Views.Interfaces;

namespace SYRELIX.modules.content.Views
{
    /// <summary>
    /// Interaction logic for EnterPasswordView.xaml
    /// </summary>
    public partial class EnterPasswordView : UserControl, IEnterPasswordView
    {
        /// <summary>
        /// Only builds the XAML tree; implements IEnterPasswordView so it can be resolved through
        /// that interface.
        /// </summary>
        public EnterPasswordView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A PasswordBox offers no bindable password, so each change runs the command bound to the
        /// box's Tag (the view model's PasswordChangedCommand) with the box itself as parameter.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = (PasswordBox)sender;
            ICommand command = passwordBox.Tag as ICommand;
            if (command != null && command.CanExecute(passwordBox))
            {
                command.Execute(passwordBox);
            }
        }
    }
}
