/*
 * Code-behind for a wizard step user control that only loads its XAML markup through
 * InitializeComponent and implements the mismatch compensation wizard view interface.
 */
namespace SYRELIX.modules.content.Views
{
    using SYRELIX.infrastructure.Interfaces;
    using SYRELIX.modules.content.Views.Interfaces;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for WizardMismatchCompensationView.xaml
    /// </summary>
    public partial class WizardMismatchCompensationView : UserControl, IWizardMismatchCompensationView
    {
        public WizardMismatchCompensationView()
        {
            InitializeComponent();
        }
    }
}
