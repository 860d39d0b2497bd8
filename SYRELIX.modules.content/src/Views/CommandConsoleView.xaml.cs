using System.Windows.Controls;
using SYRELIX.modules.content.Views.Interfaces;

namespace SYRELIX.modules.content.Views
{
    /// <summary>
    /// Interaction logic for CommandConsoleView.xaml
    /// </summary>
    public partial class CommandConsoleView : UserControl, ICommandConsoleView
    {
        /// <summary>
        /// Only builds the XAML tree; implements ICommandConsoleView so it can be resolved through that
        /// interface.
        /// </summary>
        public CommandConsoleView()
        {
            InitializeComponent();
        }
    }
}
