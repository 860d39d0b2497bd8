using System.Windows.Controls;
using SYRELIX.modules.content.Views.Interfaces;

namespace SYRELIX.modules.content.Views
{
    /// <summary>
    /// Interaction logic for RegionContainerView.xaml
    /// </summary>
    public partial class RegionContainerView : UserControl, IRegionContainerView
    {
        /// <summary>
        /// Only builds the XAML tree; implements IRegionContainerView so it can be resolved through that
        /// interface.
        /// </summary>
        public RegionContainerView()
        {
            InitializeComponent();
        }
    }
}
