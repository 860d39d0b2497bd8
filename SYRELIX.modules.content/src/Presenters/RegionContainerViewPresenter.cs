/*
 * Hosts the main region container and handles application-level concerns. During construction it
 * sets the session device name, shows the license dialog when the stored license hash differs from
 * a freshly generated one, subscribes to disconnect and update-available events, and hooks the
 * main window's Closing event. A disconnect closes child windows owned by the main window, except
 * those whose content text contains "WriteMemoryView". Closing is held back until communication
 * reports ready, and then the configuration must save successfully. Clean unsubscribes the two
 * aggregator events; the Closing handler stays attached.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.infrastructure.wpf;
using SYRELIX.modules.content.ViewModels;
using SYRELIX.modules.content.Views;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using Microsoft.Practices.Prism.Events;
using Application = System.Windows.Application;
using System.Threading;
using System;

namespace SYRELIX.modules.content.Presenters
{
    public class RegionContainerViewPresenter: PresenterDisposibleBase<IRegionContainerView, RegionContainerViewModel>
    {
        private readonly ILocalizationService _localizationService;
        private readonly ILicenseValidationService _licenseValidationService;
        private readonly IDialogService _dialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IShutdownService _shutdownService;
        private readonly IManager _manager;
        private readonly ICommunicationService _communicationService;
        private bool _waitingToClose;

        public RegionContainerViewPresenter(IRegionContainerView view, ILocalizationService localizationService,
            IDialogService dialogService, ILicenseValidationService licenseValidationService,
            IEventAggregator eventAggregator, IShutdownService shutdownService, ISettingsService settingService, IManager manager, ICommunicationService communicationService)
            : base(view)
        {
            Watcher.AssertNotNull(
                () => localizationService,
                () => licenseValidationService,
                () => dialogService,
                () => eventAggregator,
                () => shutdownService,
                () => settingService,
                () => manager);

            _localizationService = localizationService;
            _dialogService = dialogService;
            _licenseValidationService = licenseValidationService;
            _eventAggregator = eventAggregator;
            _shutdownService = shutdownService;
            _manager = manager;
            _communicationService = communicationService;

            // Every construction overwrites the session device name with the configured
            // Device_IPS2550 value.
            _manager.Settings.SessionSettings.DeviceName = _manager.Settings.ConfigurationSettings.Device_IPS2550;

            // The license check runs before the event subscriptions and before the Closing hook
            // are set up.
            ShowLicenseWindow();

            eventAggregator.GetEvent<DisconnectEvent>().Subscribe(HandleDisconnectEvent);
            eventAggregator.GetEvent<UpdateAvailableEvent>().Subscribe(ShowUpdateWindow);

            Application.Current.MainWindow.Closing += MainWindowOnClosing;
        }

        private void HandleDisconnectEvent(object obj)
        {
            CloseAllOtherWindwos();
        }

        private void CloseAllOtherWindwos()
        {
            // The window list is touched only through the dispatcher, because WPF windows belong
            // to the UI thread and the event can be published from another thread.
            Application.Current.Dispatcher.Invoke(delegate {
                // The loop counts down because Close removes entries from Application.Windows. It
                // stops at index 1, so the window at index 0 is never examined.
                for (int i = Application.Current.Windows.Count - 1; i > 0; i--)
                {
                    // Windows are matched by the text of Content.ToString(). Only windows owned
                    // directly by the main window are candidates.
                    if ((Application.Current.Windows[i].Owner != null) && (Application.Current.Windows[i].Owner == Application.Current.MainWindow) && (!Application.Current.Windows[i].Content.ToString().Contains("WriteMemoryView")))
                        Application.Current.Windows[i].Close();
                }
            });
        }

        private void MainWindowOnClosing(object sender, CancelEventArgs e)
        {
            // Until communication reports ready, the close is cancelled and retried from a
            // background wait in half-second steps, so the UI thread stays responsive.
            if (_communicationService.ReadyToClose == false)
            {
                e.Cancel = true;
                if (!_waitingToClose)
                {
                    // The flag makes sure only one background wait is queued, however many times
                    // the user tries to close meanwhile.
                    _waitingToClose = true;
                    ThreadPool.QueueUserWorkItem(delegate
                    {
                        while (_communicationService.ReadyToClose == false)
                        {
                            Thread.Sleep(500);
                        }
                        Application.Current.Dispatcher.BeginInvoke(new Action(delegate
                        {
                            // The flag is reset before Close, because Close re-enters this
                            // handler. That call passes the ready check and goes on to save the
                            // configuration.
                            _waitingToClose = false;
                            Application.Current.MainWindow.Close();
                        }));
                    });
                }
                return;
            }
            

            // If saving fails, the close is cancelled and the window stays open with no retry.
            if (!_shutdownService.SaveConfiguration())
            {
                e.Cancel = true;
            }
        }

        private void ShowLicenseWindow()
        {
            var currentLicenseHash = _licenseValidationService.GetCurrentLicenseHash();
            // A mismatch between the generated hash and the stored hash opens the license dialog.
            // Its bool result is published as LicenseStatusChangedEvent.
            if (!_licenseValidationService.GenerateLicenseHash().Equals(currentLicenseHash))
            {
                _eventAggregator.GetEvent<LicenseStatusChangedEvent>().Publish(_dialogService.ShowWindow<bool, ILicenseInformationView, LicenseInformationViewModel>(_localizationService.GetResourceString("LicenseInformation.Title"), false, true));
            }
        }

        /// <summary>
        /// The startup update check found a newer version: the update dialog shows it.
        /// </summary>
        private void ShowUpdateWindow(services.UpdateInfo updateInfo)
        {
            _dialogService.ShowWindow<IUpdateDialogView, UpdateDialogViewModel>("Software Update", true, false);
        }

        /// <summary>
        /// Only the aggregator subscriptions are removed here; the MainWindow.Closing handler stays
        /// attached.
        /// </summary>
        protected override void Clean()
        {
            _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(HandleDisconnectEvent);
            _eventAggregator.GetEvent<UpdateAvailableEvent>().Unsubscribe(ShowUpdateWindow);
        }
    }
}
