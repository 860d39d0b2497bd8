using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.domain.Events;
using SYRELIX.services.Interfaces;
using SYRELIX.services.Helper;

namespace SYRELIX.modules.content.Views
{
    using SYRELIX.domain.Enum;
    using SYRELIX.infrastructure.Models;
    using SYRELIX.infrastructure.Services.Interface;
    using SYRELIX.modules.content.Model.UserControlObjects;
    using SYRELIX.modules.content.Services;
    using SYRELIX.modules.content.Services.Communication;
    using SYRELIX.modules.content.ViewModels;
    using SYRELIX.modules.content.Views.Interfaces;
    using SYRELIX.services.Events;
    using Microsoft.Win32;
    using Microsoft.Practices.ServiceLocation;

    /// <summary>
    /// Interaction logic for Write Memory View
    /// </summary>
    public partial class WriteMemoryView : UserControl, IWriteMemoryView
    {
        public WriteMemoryView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// On close, clears both firmware update flags and rescans devices; any exception is
        /// swallowed so closing always completes.
        /// </summary>
        private void FwUpdateWindow_Closing(object sender, RoutedEventArgs e)
        {
            try
            {
                // Resolved from the service locator at close time because the view has no injected
                // service.
                ICommunicationService communicationService = ServiceLocator.Current.GetInstance<ICommunicationService>();
                if (communicationService != null)
                {
                    // Both flags are cleared before the rescan so the scan runs with update mode
                    // off.
                    communicationService.FirmwareUpdateEnabled = false;
                    communicationService.FirmwareUpdateInProgress = false;

                    // Scans twice with a 30 ms pause between, blocking the UI thread for that
                    // time.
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
