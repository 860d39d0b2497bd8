using System.Windows.Controls;
using SYRELIX.modules.content.Views.Interfaces;

namespace SYRELIX.modules.content.Views
{
    /// <summary>
    /// Interaction logic for MenuBannerView.xaml
    /// </summary>
    public partial class MenuBannerView : UserControl, IMenuBannerView
    {
        /// <summary>
        /// Only builds the XAML tree; implements IMenuBannerView so it can be resolved through that
        /// interface.
        /// </summary>
        public MenuBannerView()
        {
            InitializeComponent();
        }
    }
}
