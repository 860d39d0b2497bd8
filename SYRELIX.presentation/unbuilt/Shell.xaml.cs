/*
 * Code-behind for the main window: on load it subscribes to WindowResizeEvent, switches the scroll
 * viewer to automatic scroll bars and sets a 100-unit minimum window size. Each size change
 * publishes a status message through the shared event aggregator.
 */
using System.Windows;
using SYRELIX.services.Events;
using Microsoft.Practices.Prism.Events;
using CommonServiceLocator;

namespace SYRELIX.presentation
{
    public partial class Shell
    {
        public Shell()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // The aggregator comes from the service locator because the parameterless constructor
            // receives nothing by injection.
            IEventAggregator eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            eventAggregator.GetEvent<WindowResizeEvent>().Subscribe(ToggleRegions);

            scroller.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto;
            scroller.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto;
            ShellWindow.MinHeight = 100;
            ShellWindow.MinWidth = 100;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            IEventAggregator eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            eventAggregator.GetEvent<ShowStatusMessageEvent>().Publish("[0]");
        }

        

        private void ToggleRegions(bool obj)
        {
        }
    }
}
