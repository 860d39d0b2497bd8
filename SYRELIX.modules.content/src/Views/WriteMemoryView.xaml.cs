/*
 * Code-behind for the write memory view, whose only logic is a routed-event handler wired from
 * XAML. The handler resolves the communication service from the global service locator, clears
 * both firmware update flags, and then asks for the active devices twice with a short pause in
 * between. Any exception raised during this is caught and dropped, so it does not escape the
 * handler.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.services.Interfaces;

namespace SYRELIX.modules.content.Views
{
    using SYRELIX.modules.content.ViewModels;
    using SYRELIX.modules.content.Views.Interfaces;
    using SYRELIX.services.Events;
    using Microsoft.Win32;
    using CommonServiceLocator;

    /// <summary>
    /// Interaction logic for Write Memory View
    /// </summary>
    public partial class WriteMemoryView : UserControl, IWriteMemoryView
    {
        public WriteMemoryView()
        {
            InitializeComponent();
        }

        private void FwUpdateWindow_Closing(object sender, RoutedEventArgs e)
        {
            try
            {
                ICommunicationService communicationService = ServiceLocator.Current.GetInstance<ICommunicationService>();
                if (communicationService != null)
                {
                    communicationService.FirmwareUpdateEnabled = false;
                    communicationService.FirmwareUpdateInProgress = false;

                    // The flags are cleared first so that both device queries run with firmware
                    // update mode off. The 30 ms sleep blocks the calling UI thread between the
                    // queries.
                    communicationService.GetActiveDevices();
                    Thread.Sleep(30);
                    communicationService.GetActiveDevices();
                }

            }
            catch (Exception)
            {
            }
        }
    }
}
