using System.Windows.Controls;
using SYRELIX.modules.content.Views.Interfaces;

namespace SYRELIX.modules.content.Views
{
    /// <summary>
    /// Interaction logic for ContactSupportView.xaml
    /// </summary>
    public partial class ContactSupportView : UserControl, IContactSupportView
    {
        /// <summary>
        /// Only builds the XAML tree; implements IContactSupportView so it can be resolved through that
        /// interface.
        /// </summary>
        public ContactSupportView()
        {
            InitializeComponent();
        }
    }
}
