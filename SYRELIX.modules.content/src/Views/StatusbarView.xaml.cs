using System.Windows.Controls;
using SYRELIX.modules.content.Views.Interfaces;

namespace SYRELIX.modules.content.Views
{
    /// <summary>
    /// Interaction logic for StatusbarView.xaml
    /// </summary>
    public partial class StatusbarView : UserControl, IStatusbarView
    {
        /// <summary>
        /// Only builds the XAML tree; implements IStatusbarView so it can be resolved through that
        /// interface.
        /// </summary>
        public StatusbarView()
        {
            InitializeComponent();
        }
    }
}
