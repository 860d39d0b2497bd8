using System.Windows.Controls;
using SYRELIX.modules.content.Views.Interfaces;

namespace SYRELIX.modules.content.Views
{
    /// <summary>
    /// Interaction logic for UpdateDialogView.xaml
    /// </summary>
    public partial class UpdateDialogView : UserControl, IUpdateDialogView
    {
        /// <summary>
        /// Only builds the XAML tree; implements IUpdateDialogView so it can be resolved through that
        /// interface.
        /// </summary>
        public UpdateDialogView()
        {
            InitializeComponent();
        }
    }
}
