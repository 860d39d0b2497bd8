/*
 * Code-behind for the 2550 calibration wizard host: it loads its XAML content and exposes the
 * control's DataContext through IView.
 */
using SYRELIX.modules.content.Views.Interfaces;
using System.Windows.Controls;
using SYRELIX.infrastructure.Interfaces;

namespace SYRELIX.modules.content.Views
{
    /// <summary>
    /// Interaction logic for CalibrationWizard2550View.xaml
    /// </summary>
    public partial class CalibrationWizard2550View : UserControl, ICalibrationWizard2550View
    {
        public CalibrationWizard2550View()
        {
            InitializeComponent();
        }
        #region ICalibrationWizard2550View Members
        /// <summary>
        /// Pass-through to the WPF DataContext, so assigning through the interface drives the XAML
        /// bindings.
        /// </summary>
        object IView.DataContext
        {
            get
            {
                return DataContext;
            }
            set
            {
                DataContext = value;
            }
        }
        #endregion
    }
}
