using System.Windows.Controls;
using SYRELIX.modules.content.Views.Interfaces;

namespace SYRELIX.modules.content.Views
{
    /// <summary>
    /// Interaction logic for ConfigureNavigationView.xaml
    /// </summary>
    public partial class ConfigureNavigationView : UserControl, IConfigureNavigationView
    {
        /// <summary>
        /// Only builds the XAML tree; implements IConfigureNavigationView so it can be resolved through that
        /// interface.
        /// </summary>
        public ConfigureNavigationView()
        {
            InitializeComponent();
        }
    }
}
