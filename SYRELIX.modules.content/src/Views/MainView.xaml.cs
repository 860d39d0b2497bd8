using System.Windows.Controls;
using SYRELIX.modules.content.Views.Interfaces;

namespace SYRELIX.modules.content.Views
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : UserControl, IMainView
    {
        /// <summary>
        /// Only builds the XAML tree; implements IMainView so it can be resolved through that
        /// interface.
        /// </summary>
        public MainView()
        {
            InitializeComponent();
        }
    }
}
