using System.Windows.Controls;
using SYRELIX.modules.content.Views.Interfaces;

namespace SYRELIX.modules.content.Views
{
    /// <summary>
    /// Interaction logic for OutputView.xaml
    /// </summary>
    public partial class OutputView : UserControl, IOutputView
    {
        /// <summary>
        /// Only builds the XAML tree; implements IOutputView so it can be resolved through that
        /// interface.
        /// </summary>
        public OutputView()
        {
            InitializeComponent();
        }
    }
}
