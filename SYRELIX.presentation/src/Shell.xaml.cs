/*
 * Main window of the application. Once loaded, it subscribes to WindowResizeEvent through the
 * event aggregator from the global service locator, turns on automatic scroll bars and sets a
 * minimum size. Every size change publishes a status message. On closing, it disconnects the
 * communication service and stops USB detection, and any exception there is ignored.
 */
namespace SYRELIX.presentation
{
    using System.ComponentModel;
    using System.Windows;
    using SYRELIX.services;
    using SYRELIX.services.Events;
    using SYRELIX.services.Interfaces;
    using Microsoft.Practices.Prism.Events;
    using CommonServiceLocator;

    /// <summary>
    /// Interaction logic for Shell.xaml
    /// </summary>
    public partial class Shell
    {
        public Shell()
        {
            InitializeComponent();
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            var serviceLocator = ServiceLocator.Current;
            var eventAggregator = serviceLocator.GetInstance<IEventAggregator>();
            // The subscription uses Prism's defaults, so ToggleRegions runs on the publisher's
            // thread.
            eventAggregator.GetEvent<WindowResizeEvent>().Subscribe(ToggleRegions);

            this.scroller.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto;
            this.scroller.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto;
            this.ShellWindow.MinHeight = 100d;
            this.ShellWindow.MinWidth = 100;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var serviceLocator = ServiceLocator.Current;
            var eventAggregator = serviceLocator.GetInstance<IEventAggregator>();
            // The literal "[0]" is published on every size change, which fires repeatedly while
            // the border is dragged.
            eventAggregator.GetEvent<ShowStatusMessageEvent>().Publish("[0]");
        }

        private void ToggleRegions(bool obj)
        {
        }

        private void ShellWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
           
                var comService = ServiceLocator.Current.GetInstance<ICommunicationService>();
                var usbService = ServiceLocator.Current.GetInstance<IUSBDetectorService>();

                // Both services are shut down only when both resolve, disconnecting before USB
                // detection stops. The empty catch below swallows any exception from resolving or
                // disconnecting.
                if (comService != null && usbService != null)
                {
                    comService.Disconnect();
                    usbService.Stop();
                }
            }
        
            catch
            {
            }
        }
    }
}
