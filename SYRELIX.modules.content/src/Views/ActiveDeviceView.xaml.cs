/*
 * Code-behind for the active device panel: the constructor loads the XAML-defined content, and
 * IView.DataContext forwards to the control's own DataContext so the view model can be set through
 * the interface.
 */
using System.Windows;
using System.Windows.Controls;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.infrastructure.Interfaces;

namespace SYRELIX.modules.content.Views
{
    /// <summary>
    /// Interaction logic for ActiveDeviceView.xaml
    /// </summary>
    public partial class ActiveDeviceView : UserControl, IActiveDeviceView
    {
        #region Public members
            /// <summary>
            /// Default constructor.
            /// </summary>
            public ActiveDeviceView()
            {
                InitializeComponent();
            }
        #endregion

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        #region IActiveDeviceView Members
            /// <summary>
            /// Explicit implementation: code holding only an IView sets the binding source here,
            /// and the XAML bindings read it from the same WPF DataContext property.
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
