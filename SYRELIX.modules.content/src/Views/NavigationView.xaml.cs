using System.Windows.Controls;
using SYRELIX.modules.content.Views.Interfaces;

namespace SYRELIX.modules.content.Views
{
    /// <summary>
    /// Interaction logic for NavigationView.xaml
    /// </summary>
    public partial class NavigationView : UserControl, INavigationView
    {
        /// <summary>
        /// Only builds the XAML tree; implements INavigationView so it can be resolved through that
        /// interface.
        /// </summary>
        public NavigationView()
        {
            InitializeComponent();
        }
    }
}
