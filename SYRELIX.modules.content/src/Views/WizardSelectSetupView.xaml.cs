/*
 * Code-behind for a wizard step user control that only loads its XAML layout and implements the
 * select setup view interface.
 */
namespace SYRELIX.modules.content.Views
{
    using infrastructure.Interfaces;
    using System.Windows.Controls;
    using SYRELIX.modules.content.Views.Interfaces;

    /// <summary>
    /// Interaction logic for WizardSelectSetupView.xaml
    /// </summary>
    public partial class WizardSelectSetupView : UserControl, IWizardSelectSetupView
    {
        public WizardSelectSetupView()
        {
            InitializeComponent();
        }
    }
}
