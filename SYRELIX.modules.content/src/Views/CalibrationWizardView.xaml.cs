/*
 * Code-behind for a user control that only loads its XAML layout through InitializeComponent and
 * implements the calibration wizard view interface.
 */
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.modules.content.Views.Interfaces;
using System.Windows.Controls;

namespace SYRELIX.modules.content.Views
{


    /// <summary>
    /// Interaction logic for CalibrationWizardView.xaml
    /// </summary>
    public partial class CalibrationWizardView : UserControl, ICalibrationWizardView
    {
        public CalibrationWizardView()
        {
            InitializeComponent();
        }
    }
}
