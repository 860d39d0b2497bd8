using System.Windows.Controls;
using SYRELIX.modules.content.Views.Interfaces;

namespace SYRELIX.modules.content.Views
{
    /// <summary>
    /// Interaction logic for LicenseInformationView.xaml
    /// </summary>
    public partial class LicenseInformationView : UserControl, ILicenseInformationView
    {
        /// <summary>
        /// Only builds the XAML tree; implements ILicenseInformationView so it can be resolved through that
        /// interface.
        /// </summary>
        public LicenseInformationView()
        {
            InitializeComponent();
        }
    }
}
