/*
 * Code-behind for a wizard step user control that only builds its XAML content through
 * InitializeComponent and implements the gain stage calibration 2550 view interface.
 */
using System.Windows;
using System.Windows.Controls;

namespace SYRELIX.modules.content.Views
{
    using SYRELIX.infrastructure.Interfaces;
    using SYRELIX.modules.content.Views.Interfaces;

    /// <summary>
    /// Interaction logic for WizardGainStageCalibration2550View.xaml
    /// </summary>
    public partial class WizardGainStageCalibration2550View : UserControl, IWizardGainStageCalibration2550View
    {
        public WizardGainStageCalibration2550View()
        {
            InitializeComponent();
        }
    }
}
