/*
 * Code-behind for a pop-up user control that only calls InitializeComponent to build its XAML
 * content and implements the model option pop-up view interface.
 */
namespace SYRELIX.modules.content.Views
{
    using SYRELIX.infrastructure.Interfaces;
    using SYRELIX.modules.content.Views.Interfaces;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;

    /// <summary>
    /// Interaction logic for ModelOptionPopUpView.xaml
    /// </summary>
    public partial class ModelOptionPopUpView : UserControl, IModelOptionPopUpView
    {
        public ModelOptionPopUpView()
        {
            InitializeComponent();
        }
    }
}
