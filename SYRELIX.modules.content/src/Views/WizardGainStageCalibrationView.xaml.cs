/*
 * Code-behind for a wizard step user control; its constructor only loads the XAML layout, and the
 * class implements the gain stage calibration view interface.
 */
using System.Windows;
using System.Windows.Controls;

namespace SYRELIX.modules.content.Views
{
    using SYRELIX.infrastructure.Interfaces;
    using SYRELIX.modules.content.Views.Interfaces;

    /// <summary>
    /// Interaction logic for WizardGainStageCalibrationView.xaml
    /// </summary>
    public partial class WizardGainStageCalibrationView : UserControl, IWizardGainStageCalibrationView
    {
        public WizardGainStageCalibrationView()
        {
            InitializeComponent();
        }
    }
}
