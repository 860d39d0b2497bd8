/*
 * Code-behind for a wizard step user control whose constructor only builds the XAML content; the
 * class implements the offset compensation wizard view interface.
 */
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.modules.content.Views.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace SYRELIX.modules.content.Views
{
    /// <summary>
    /// Interaction logic for WizardOffsetCompensationView.xaml
    /// </summary>
    public partial class WizardOffsetCompensationView : UserControl, IWizardOffsetCompensationView
    {
        public WizardOffsetCompensationView()
        {
            InitializeComponent();
        }
    }
}
