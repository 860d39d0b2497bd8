using System.Windows.Controls;
using SYRELIX.modules.content.Views.Interfaces;

namespace SYRELIX.modules.content.Views
{
    /// <summary>
    /// Interaction logic for MemoryEditView.xaml
    /// </summary>
    public partial class MemoryEditView : UserControl, IMemoryEditView
    {
        /// <summary>
        /// Only builds the XAML tree; implements IMemoryEditView so it can be resolved through that
        /// interface.
        /// </summary>
        public MemoryEditView()
        {
            InitializeComponent();
        }
    }
}
