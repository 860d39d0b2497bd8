/*
 * Code-behind for a user control that only loads its XAML markup and implements the communication
 * settings view interface.
 */
namespace SYRELIX.modules.content.Views
{
    using SYRELIX.infrastructure.Interfaces;
    using SYRELIX.modules.content.Views.Interfaces;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for CommSettingsView.xaml
    /// </summary>
    public partial class CommSettingsView : UserControl, ICommSettingsView
    {
        public CommSettingsView()
        {
            InitializeComponent();
        }
    }
}
