using System.Windows.Controls;
using SYRELIX.modules.content.Views.Interfaces;

namespace SYRELIX.modules.content.Views
{
    /// <summary>
    /// Interaction logic for ConfigureCoreView.xaml
    /// </summary>
    public partial class ConfigureCoreView : UserControl, IConfigureCoreView
    {
        /// <summary>
        /// Only builds the XAML tree; implements IConfigureCoreView so it can be resolved through that
        /// interface.
        /// </summary>
        public ConfigureCoreView()
        {
            InitializeComponent();
        }
    }
}
