/*
 * Code-behind for a user control whose only work is loading its XAML layout through
 * InitializeComponent; it implements the reference encoder view interface.
 */
using System.Windows;
using System.Windows.Controls;

namespace SYRELIX.modules.content.Views
{
    using SYRELIX.infrastructure.Interfaces;
    using SYRELIX.modules.content.Views.Interfaces;

    /// <summary>
    /// Interaction logic for ReferenceEncoderView.xaml
    /// </summary>
    public partial class ReferenceEncoderView : UserControl, IReferenceEncoderView
    {
        public ReferenceEncoderView()
        {
            InitializeComponent();
        }
    }
}
