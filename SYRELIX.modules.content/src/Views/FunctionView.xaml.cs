using System.Windows.Controls;
using SYRELIX.modules.content.Views.Interfaces;

namespace SYRELIX.modules.content.Views
{
    /// <summary>
    /// Interaction logic for FunctionView.xaml
    /// </summary>
    public partial class FunctionView : UserControl, IFunctionView
    {
        /// <summary>
        /// Only builds the XAML tree; implements IFunctionView so it can be resolved through that
        /// interface.
        /// </summary>
        public FunctionView()
        {
            InitializeComponent();
        }
    }
}
