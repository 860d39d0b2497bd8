/*
 * Code-behind for a wizard step user control that only calls InitializeComponent for its XAML and
 * implements the TX current setup view interface.
 */
namespace SYRELIX.modules.content.Views
{
    using SYRELIX.infrastructure.Interfaces;
    using SYRELIX.modules.content.Views.Interfaces;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for WizardTXCurrentSetupView.xaml
    /// </summary>
    public partial class WizardTXCurrentSetupView : UserControl, IWizardTXCurrentSetupView
    {
        public WizardTXCurrentSetupView()
        {
            InitializeComponent();
        }
    }
}
