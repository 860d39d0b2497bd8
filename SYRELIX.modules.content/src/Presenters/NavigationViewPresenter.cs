/*
 * Drives the navigation panel. Each navigation command marks one toggle button as checked,
 * publishes ChangeViewEvent with a view name, and places the matching view into "ContentRegion".
 * Aggregator events drive the rest. A connect switches to the main view. A disconnect hides the
 * command console and clears the loaded flag. An accepted password shows the console only when
 * content is unlocked and the device is connected. A loaded memory dump opens the configure
 * navigation view. Firmware progress takes over the startup text until "100" arrives, which clears
 * the update flag and reruns the device-selected handler with true.
 */
using System;
using System.Linq.Expressions;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.wpf;
using SYRELIX.modules.content.ViewModels;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using SYRELIX.infrastructure.Interfaces;

namespace SYRELIX.modules.content.Presenters
{
    public class NavigationViewPresenter : PresenterBase<INavigationView, NavigationViewModel>
    {
        private readonly IRegionViewService _regionViewService;
        private readonly ILockedContentService _lockedContentService;
        private readonly ICommunicationService _communicationService;
        private readonly ILocalizationService _localizationService;
        private readonly IBoardMemoryService _boardMemoryService;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// True while FirmwareUpdateEvent reports anything other than "100". While it is set,
        /// HandleSelectedDeviceEvent returns early, so device events cannot overwrite the progress
        /// text.
        /// </summary>
        private bool updatingFirmwre = false;
        private readonly IManager _manager;

        public NavigationViewPresenter(INavigationView view, IRegionViewService regionViewService,
            IEventAggregator eventAggregator, ILockedContentService lockedContentService,
            ICommunicationService communicationService, ILocalizationService localizationService, IBoardMemoryService boardMemoryService, IManager manager): base(view)
        {
            Watcher.AssertNotNull(
                () => regionViewService,
                () => eventAggregator,
                () => lockedContentService,
                () => communicationService,
                () => localizationService,
                () => boardMemoryService,
                () => manager);

            _regionViewService = regionViewService;
            _lockedContentService = lockedContentService;
            _communicationService = communicationService;
            _localizationService = localizationService;
            _boardMemoryService = boardMemoryService;
            _eventAggregator = eventAggregator;
            _manager = manager;

            // Each navigation action is a parameterless DelegateCommand stored on the view model,
            // where the view can bind to it.
            var mainViewCommand = new DelegateCommand(ChangeToMainView);
            ViewModel.ChangeToMainViewCommand = mainViewCommand;

            var configNavCommand = new DelegateCommand(ChangeToConfigureNavigationView);
            ViewModel.ChangeToConfigureNavigationViewCommand = configNavCommand;

            var commandConsoleCommand = new DelegateCommand(ChangeToCommandConsoleView);
            ViewModel.ChangeToCommandConsoleViewCommand = commandConsoleCommand;

            var memoryEditCommand = new DelegateCommand(ChangeToMemoryEditView);
            ViewModel.ChangeToMemoryEditViewCommand = memoryEditCommand;

            var calibrationCommand = new DelegateCommand(ChangeToCalibrationView);
            ViewModel.ChangeToCalibrationViewCommand = calibrationCommand;

            var referenceEncoderCommand = new DelegateCommand(ChangeToReferenceEncoderView);
            ViewModel.ChangeToReferenceEncoderViewCommand = referenceEncoderCommand;

            eventAggregator.GetEvent<ConnectEvent>().Subscribe(SetConnected);
            eventAggregator.GetEvent<DisconnectEvent>().Subscribe(SetDisconnected);
            eventAggregator.GetEvent<PasswordAcceptedEvent>().Subscribe(HandlePasswordAcceptedEvent);
            eventAggregator.GetEvent<SelectedDeviceEvent>().Subscribe(HandleSelectedDeviceEvent);
            eventAggregator.GetEvent<LoadMemoryDumpAndDisconnectedEvent>().Subscribe(HandleLoadMemoryDumpAndDisconnectedEvent);
            eventAggregator.GetEvent<FirmwareUpdateEvent>().Subscribe(FirmwareUpdateEventHandler);
            // The payload is ignored, so passing null here sets CommandConsoleIsVisible from the
            // current lock and connection state before any password event arrives.
            HandlePasswordAcceptedEvent(null);
        }

        /// <summary>
        /// The percent string is used as received. Only the exact text "100" ends the update; for
        /// example "42" sets the text "Updating Firmware (42%)" and keeps the flag set.
        /// </summary>
        private void FirmwareUpdateEventHandler(string percent)
        {
            if (percent != "100")
            {
                updatingFirmwre = true;
                ViewModel.StartupText = "Updating Firmware (" + percent + "%)";
            }
            else
            {
                updatingFirmwre = false;
                // The flag is cleared first so that this call with true is not skipped. It
                // restores the startup text that matches the selected device.
                HandleSelectedDeviceEvent(true);
            }
                
        }

        private void ChangeToMainView()
        {
            bool currentMainState = ViewModel.MainButtonChecked;
            // This unchecks every other toggle, so exactly one navigation button stays checked.
            ReleaseAllOtherCheckedToggleButtons("Main");

            _eventAggregator.GetEvent<ChangeViewEvent>().Publish("MainView");
            _regionViewService.AddViewToRegion<IMainView, MainViewModel>("ContentRegion");            
        }

        private void ChangeToConfigureNavigationView()
        {
            ReleaseAllOtherCheckedToggleButtons("ConfigureNavigation");
            _eventAggregator.GetEvent<ChangeViewEvent>().Publish("ConfigureNavigationView");
            _regionViewService.AddViewToRegion<IConfigureNavigationView, ConfigureNavigationViewModel>("ContentRegion");            
        }

        private void ChangeToCommandConsoleView()
        {
            ReleaseAllOtherCheckedToggleButtons("CommandConsole");
            _eventAggregator.GetEvent<ChangeViewEvent>().Publish("CommandConsoleView");
            _regionViewService.AddViewToRegion<ICommandConsoleView, CommandConsoleViewModel>("ContentRegion");
        }

        private void ChangeToMemoryEditView()
        {
            ReleaseAllOtherCheckedToggleButtons("MemoryEdit");
            _eventAggregator.GetEvent<ChangeViewEvent>().Publish("MemoryEditView");
            _regionViewService.AddViewToRegion<IMemoryEditView, MemoryEditViewModel>("ContentRegion");            
        }

        private void ChangeToCalibrationView()
        {
            ReleaseAllOtherCheckedToggleButtons("Calibration");
            // The toggle key ("Calibration") and the published view name ("GainOffsetView") differ
            // here. Subscribers see only the published name.
            _eventAggregator.GetEvent<ChangeViewEvent>().Publish("GainOffsetView");
            _regionViewService.AddViewToRegion<IGainOffsetView, GainOffsetViewModel>("ContentRegion");
        }

        private void ChangeToReferenceEncoderView()
        {
            ReleaseAllOtherCheckedToggleButtons("ReferenceEncoder");
            // This name is published without the "View" suffix that the other view names carry.
            // Subscribers must compare against this exact string.
            _eventAggregator.GetEvent<ChangeViewEvent>().Publish("ReferenceEncoder");
            _regionViewService.AddViewToRegion<IReferenceEncoderView, ReferenceEncoderViewModel>("ContentRegion");
        }

        /// <summary>
        /// Each flag is set to whether its key equals the argument. For example, "MemoryEdit"
        /// leaves only MemoryEditButtonChecked true, and a key matching none of the six leaves all
        /// of them false.
        /// </summary>
        private void ReleaseAllOtherCheckedToggleButtons(string button)
        {
            ViewModel.CommandConsoleButtonChecked = button == "CommandConsole";
            ViewModel.MainButtonChecked = button == "Main";
            ViewModel.ConfigureNavigationButtonChecked = button == "ConfigureNavigation";
            ViewModel.MemoryEditButtonChecked = button == "MemoryEdit";
            ViewModel.CalibrationButtonChecked = button == "Calibration";
            ViewModel.ReferenceEncoderButtonChecked = button == "ReferenceEncoder";
        }

        /// <summary>
        /// The payload is unused. Going through ChangeToMainView also checks the Main toggle and
        /// shows the main view on every connect.
        /// </summary>
        private void SetConnected(string obj)
        {
            ViewModel.IsConnected = true;
            ChangeToMainView();
        }

        /// <summary>
        /// Only connection, console visibility and the loaded flag are reset. The toggle states and
        /// the view in the content region stay as they were.
        /// </summary>
        private void SetDisconnected(string obj)
        {
            ViewModel.IsConnected = false;
            ViewModel.CommandConsoleIsVisible = false;
            ViewModel.IsLoaded = false;
            
        }

        private void HandlePasswordAcceptedEvent(string obj)
        {
            // Unlocked must be above zero and the communication service must report a connection.
            // If either fails, the console is hidden.
            if (_lockedContentService.Unlocked > 0 && _communicationService.IsConnected)
            {
                ViewModel.CommandConsoleIsVisible = true;
            }
            else
            {
                ViewModel.CommandConsoleIsVisible = false;
            }
        }

        /// <summary>
        /// With obj false the text is the "Searching" resource. With obj true and a selected
        /// device, a non-empty XmlDescription gives "Startup" and an empty one gives
        /// "StartupIdentify". With obj true and no device, the text is "StartupWithoutDevice".
        /// </summary>
        private void HandleSelectedDeviceEvent(bool obj)
        {
            if (updatingFirmwre) return;
            if (!obj)
            {
                ViewModel.StartupText = _localizationService.GetResourceString("NavigationView.TextBlock.Text.Searching");
            }
            else if (_communicationService.SelectedDevice != null)
            {
                if (_communicationService.SelectedDevice.XmlDescription != "")
                {
                    ViewModel.StartupText = _localizationService.GetResourceString("NavigationView.TextBlock.Text.Startup");
                }
                else {
                    ViewModel.StartupText = _localizationService.GetResourceString("NavigationView.TextBlock.Text.StartupIdentify");
                }
            }
            else
            {
                ViewModel.StartupText = _localizationService.GetResourceString("NavigationView.TextBlock.Text.StartupWithoutDevice");
            }
            
        }

        private void HandleLoadMemoryDumpAndDisconnectedEvent(string obj)
        {
            // IsLoaded records that memory dump content is shown while disconnected.
            // ChangeToConfigureNavigationView then unchecks the other toggles and shows the
            // configure navigation view.
            ViewModel.IsLoaded = true;
            ViewModel.ConfigureNavigationButtonChecked = true;
            ChangeToConfigureNavigationView();
        }
    }
}
