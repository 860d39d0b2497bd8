/*
 * Code-behind for the about window: the constructor loads the XAML-defined content, and
 * IView.DataContext passes straight through to the control's own DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.infrastructure.Interfaces;

namespace SYRELIX.modules.content.Views
{
    /// <summary>
    /// Interaction logic for AboutWindowView.xaml
    /// </summary>
    public partial class AboutWindowView : UserControl, IAboutWindowView
    {
        #region Public members
            /// <summary>
            /// Default constructor.
            /// </summary>
            public AboutWindowView()
            {
                InitializeComponent();
            }
        #endregion

        #region IAboutWindowView Members
            /// <summary>
            /// Explicit implementation, reachable only through an IView reference; reads and writes
            /// hit the same WPF property, so XAML bindings see whatever object is assigned here.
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
