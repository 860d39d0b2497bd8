/*
 * Presenter for the menu banner: the constructor binds every menu command on the view model to a
 * private handler, seeds two toggle states from persisted user settings, and subscribes to
 * aggregator events for connect, disconnect, device changes, password acceptance, communication
 * busy state and device selection. Handlers mostly open a dialog through the dialog service, hand
 * the result to the board memory or communication service, and report back through the message
 * service, the logger or a published event. The toggle handlers flip a view model flag and write
 * the new value to the manager's user settings so both stay equal. Clean removes the six
 * aggregator subscriptions made in the constructor and the PropertyChanged handler, so none of
 * these handlers run after the presenter is disposed.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using SYRELIX.domain.Enums;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.modules.content.ViewModels;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.infrastructure.wpf;
using SYRELIX.services;
using SYRELIX.services.Data;
using SYRELIX.services.Enums;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;

namespace SYRELIX.modules.content.Presenters
{
    /// <summary>
    /// Binds MenuBannerViewModel and IMenuBannerView 
    ///  
    /// Set the IMenuBannerView.DataContext to MenuBannerViewModel. 
    /// Attach event handlers to the event on the MenuBannerViewModel. When the ICommand owned by 
    /// the MenuBannerViewModel are executed, the corresponding event will be raised. 
    /// Presenter should listen for events coming from View. 
    /// </summary> 
    public class MenuBannerViewPresenter : PresenterDisposibleBase<IMenuBannerView, MenuBannerViewModel>
    {
        /// <summary>
        /// Text placed in front of the board memory file name in TopLabel; the disconnect branch of
        /// ConnectionChanged sets the label back to this prefix alone.
        /// </summary>
        private static readonly string topLabelPrefix = "";
        private readonly IDialogService _dialogService;
        private readonly IMessageService _messageService;
        private readonly ILocalizationService _localizationService;
        private readonly ILogfileViewerService _logfileViewerService;
        private readonly ICommunicationService _communicationService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IBoardMemoryService _boardMemoryService;
        private readonly IManager _manager;
        private readonly ILockedContentService _lockedContentService;
        private readonly IZEvkitComm _zEvkitComm;
        /// <summary>
        /// Read by HandleCommunicationBusyEvent, where four of its reading and mode flags together
        /// decide whether password entry is enabled.
        /// </summary>
        private readonly ICommunicationState _communicationState;
        private readonly ILoggerService _loggerService;
        private readonly ISettingsService _settingsService;

        /// <summary>
        /// Guards the SetDefaultIcCheck publish in DisplayCommSettings; it is cleared by setDefault
        /// on the worker thread, not by DisplayCommSettings itself.
        /// </summary>
        private bool firstTime = true;

        /// <summary>
        /// Presents MenuBannerViewModel with using IMenuBannerView.
        /// </summary>
        /// <param name="view">IMenuBannerView object.</param>
        /// <param name="dialogService">IDialogService object.</param>
        /// <param name="localizationService">ILocalizationService object.</param>
        /// <param name="logfileViewerService">ILogfileViewerService object.</param>
        /// <param name="communicationService">ICommunicationService object.</param>
        /// <param name="eventAggregator">IEventAggregator object.</param>
        /// <param name="boardMemoryService">IBoardMemoryService object.</param>
        /// <param name="manager">IManager object.</param>
        /// <param name="messageService">IMessageService object.</param>
        /// <param name="lockedContentService">ILockedContentService object.</param>
        /// <param name="zEvkitComm">IZEvkitComm object.</param>
        /// <param name="communicationState">ICommunicationState object.</param>
        /// <param name="loggerService">The loggerService object.</param>
        /// <param name="settingsService">ISettingsService object.</param>
        public MenuBannerViewPresenter(IMenuBannerView view, IDialogService dialogService, ILocalizationService localizationService, ILogfileViewerService logfileViewerService,
                                     ICommunicationService communicationService, IEventAggregator eventAggregator, IBoardMemoryService boardMemoryService, IManager manager, IMessageService messageService,
                                     ILockedContentService lockedContentService, IZEvkitComm zEvkitComm, ICommunicationState communicationState, ILoggerService loggerService, ISettingsService settingsService)
            : base(view)
        {
            Watcher.AssertNotNull(() => dialogService);
            Watcher.AssertNotNull(() => localizationService);
            Watcher.AssertNotNull(() => logfileViewerService);
            Watcher.AssertNotNull(() => eventAggregator);
            Watcher.AssertNotNull(() => manager);
            Watcher.AssertNotNull(() => messageService);
            Watcher.AssertNotNull(() => boardMemoryService);
            Watcher.AssertNotNull(() => lockedContentService);
            Watcher.AssertNotNull(() => zEvkitComm);
            Watcher.AssertNotNull(() => communicationState);
            Watcher.AssertNotNull(() => loggerService);
            Watcher.AssertNotNull(() => settingsService);

            _communicationService = communicationService;
            _dialogService = dialogService;
            _localizationService = localizationService;
            _logfileViewerService = logfileViewerService;
            _eventAggregator = eventAggregator;
            _manager = manager;
            _messageService = messageService;
            _boardMemoryService = boardMemoryService;
            _lockedContentService = lockedContentService;
            _zEvkitComm = zEvkitComm;
            _communicationState = communicationState;
            _loggerService = loggerService;
            _settingsService = settingsService;

            // Both toggle states start from the persisted user settings; their command handlers
            // write the flipped value back to the same settings, so the next presenter starts
            // where this one left off.
            ViewModel.ResetOnWriteIsChecked = _manager.Settings.UserSettings.MenuBannerPresenter.ResetOnWriteEnabled;
            ViewModel.EnableAutoSWRWriteIsChecked = _manager.Settings.UserSettings.MenuBannerPresenter.EnableAutoSWRWriteIsChecked;

            //MENU: Tools
            var saveMemoryDumpCommand = new DelegateCommand(ExecuteSaveMemoryDumpCommand);
            // Each menu item gets a parameterless DelegateCommand built without a CanExecute
            // delegate, so the command itself never reports disabled; enabling is driven by view
            // model properties such as EnterPasswordDisabled and HasSelectedDevice.
            ViewModel.SaveMemoryDumpCommand = saveMemoryDumpCommand;

            var loadMemoryDumpCommand = new DelegateCommand(ExecuteLoadMemoryDumpCommand);
            ViewModel.LoadMemoryDumpCommand = loadMemoryDumpCommand;

            //MENU: Help
            var aboutCommand = new DelegateCommand(ExecuteAboutCommand);
            ViewModel.AboutCommand = aboutCommand;

            //MENU: Device Menu:
            var enterPasswordCommand = new DelegateCommand(EnterPasswordCommand);
            ViewModel.EnterPasswordCommand = enterPasswordCommand;

            var writeMemoryCommand = new DelegateCommand(ExecuteWriteMemoryCommand);
            ViewModel.WriteMemoryCommand = writeMemoryCommand;

            var identifyDeviceCommand = new DelegateCommand(IdentifyDeviceCommand);
            ViewModel.IdentifyDeviceCommand = identifyDeviceCommand;

            var enableVCOMCommand = new DelegateCommand(EnableVCOMCommandHandler);
            ViewModel.EnableVCOMCommand = enableVCOMCommand;

            var resetOnWriteCommand = new DelegateCommand(ResetOnWriteCommandHandler);
            ViewModel.ResetOnWriteCommand = resetOnWriteCommand;

            var enableAutoSWRWriteCommand = new DelegateCommand(EnableAutoSWRWriteCommandHandler);
            ViewModel.EnableAutoSWRWriteCommand = enableAutoSWRWriteCommand;

            var commSettings = new DelegateCommand(DisplayCommSettings);
            ViewModel.CommSettings = commSettings;
            // Sets the integrity check flag in the current communication settings to true on every
            // construction, replacing whatever value it held before.
            _settingsService.CurrentSettings.UserSettings.CommSettings.IntegrityCheck = true;

            //MENU: Help
            var showLicenseInformationCommand = new DelegateCommand(ShowLicenseInformation);
            ViewModel.ShowLicenseInformationCommand = showLicenseInformationCommand;

            var showContactSupportCommand = new DelegateCommand(ShowContactSupport);
            ViewModel.ShowContactSupportCommand = showContactSupportCommand;

            var exitCommand = new DelegateCommand(ExitCommand);
            ViewModel.ExitCommand = exitCommand;

            var openErrorLogfileCommand = new DelegateCommand(ExecuteOpenErrorLogfileCommand);
            ViewModel.OpenErrorLogfileCommand = openErrorLogfileCommand;

            var openCommunicationLogfileCommand = new DelegateCommand(ExecuteOpenCommunicationLogfileCommand);
            ViewModel.OpenCommunicationLogfileCommand = openCommunicationLogfileCommand;

            var openCalibrationLogfileCommand = new DelegateCommand(ExecuteOpenCalibrationLogfileCommand);
            ViewModel.OpenCalibrationLogfileCommand = openCalibrationLogfileCommand;

            var openLogfileFolderCommand = new DelegateCommand(ExecuteOpenLogfileFolderCommand);
            ViewModel.OpenLogfileFolderCommand = openLogfileFolderCommand;

            ViewModel.TopLabel = topLabelPrefix ?? "";

            ViewModel.PropertyChanged += ViewModelOnPropertyChanged;
            
            // Connect and disconnect share one handler, which tells them apart by the string
            // payload alone.
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(ConnectionChanged);
            _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(ConnectionChanged);
            _eventAggregator.GetEvent<ActiveDevicesChangedEvent>().Subscribe(DeviceNameChanged);
            _eventAggregator.GetEvent<PasswordAcceptedEvent>().Subscribe(PasswordAcceptedEventHandler);
            _eventAggregator.GetEvent<CommunicationBusyEvent>().Subscribe(HandleCommunicationBusyEvent);
            // IdentifyDeviceCommand publishes SelectedDeviceEvent itself, so this presenter also
            // refreshes HasSelectedDevice after a manual identification.
            _eventAggregator.GetEvent<SelectedDeviceEvent>().Subscribe(HandleSelectedDeviceEvent);
        }

        /// <summary>
        /// The bool payload is ignored; HasSelectedDevice is recomputed from whether the
        /// communication service currently has a selected device.
        /// </summary>
        private void HandleSelectedDeviceEvent(bool obj)
        {
            if (_communicationService.SelectedDevice == null)
            {
                ViewModel.HasSelectedDevice = false;
                return;
            }

            ViewModel.HasSelectedDevice = true;
            return;
        }

        #region Methods

        private void EnableVCOMCommandHandler()
        {
        }

        private void ResetOnWriteCommandHandler()
        {
            // Flips the checkbox state, then stores the new value in user settings so the two stay
            // equal.
            ViewModel.ResetOnWriteIsChecked = !ViewModel.ResetOnWriteIsChecked;
            _manager.Settings.UserSettings.MenuBannerPresenter.ResetOnWriteEnabled = ViewModel.ResetOnWriteIsChecked;
        }
        
        /// <summary>
        /// On a call while firstTime is still true, a worker thread is started and ShowWindow
        /// follows at once without waiting for it, so the SetDefaultIcCheck publish and the opening
        /// of the settings dialog run concurrently.
        /// </summary>
        private void DisplayCommSettings()
        {
            if (firstTime)
            {
                Thread t = new Thread(new ThreadStart(setDefault));
                t.Start();
            }
            _dialogService.ShowWindow<ICommSettingsView, CommSettingsViewModel>("Communication Settings", true, false);
        }

        /// <summary>
        /// Runs on the worker thread started by DisplayCommSettings: clears firstTime, sleeps 20
        /// ms, then publishes SetDefaultIcCheck with payload 1 from that thread, so subscribers
        /// using the default publisher-thread option run there too.
        /// </summary>
        public void setDefault()
        {
            firstTime = false;
            Thread.Sleep(20);
            _eventAggregator.GetEvent<SetDefaultIcCheck>().Publish(1);
        }

        private void EnableAutoSWRWriteCommandHandler()
        {
            // Publishes a two-element array: the new toggle state and false; ConnectionChanged
            // publishes the same event with true in the second slot. Example: turning the option
            // on from the menu sends {true, false}, and the next connect sends {true, true}.
            ViewModel.EnableAutoSWRWriteIsChecked = !ViewModel.EnableAutoSWRWriteIsChecked;
            var enableAutoSWRWriteCommandSettings = new[] { ViewModel.EnableAutoSWRWriteIsChecked, false };
            _eventAggregator.GetEvent<EnableAutoSWRWriteEvent>().Publish(enableAutoSWRWriteCommandSettings);
            _manager.Settings.UserSettings.MenuBannerPresenter.EnableAutoSWRWriteIsChecked = ViewModel.EnableAutoSWRWriteIsChecked;
        }

        /// <summary>
        /// The label is refreshed only while connected; when disconnected, ConnectionChanged keeps
        /// the label as just topLabelPrefix.
        /// </summary>
        private void DeviceNameChanged(string device)
        {
            // The device id payload is not used; the label is rebuilt from the board memory file
            // name, exactly as the connect branch of ConnectionChanged does.
            if (_communicationService.IsConnected)
            {
                ViewModel.TopLabel = topLabelPrefix + _boardMemoryService.ReadFileName;
            }
        }

        private void HandleCommunicationBusyEvent(string nothing)
        {
            // The event payload is ignored; password entry is enabled only when all four state
            // flags are true. Example: in command mode with both readings done but tab reading
            // unfinished, EnterPasswordDisabled stays true.
            if (_communicationState.ReadingNotInCMDModeFinished && _communicationState.ReadingInCMDModeFinished  && _communicationState.InCMDMode && _communicationState.ReadingInCMDModeTabFinished)
            {
                ViewModel.EnterPasswordDisabled = false;
                return;
            }

            ViewModel.EnterPasswordDisabled = true;
        }

        private void ExecuteOpenErrorLogfileCommand()
        {
            // Each open-logfile handler reacts only to a false return from the viewer service,
            // showing a message that names the path involved.
            if (!_logfileViewerService.OpenErrorLogfile())
            {
                ShowErrorMessage(_logfileViewerService.ErrorLogfilePath);
            }
        }

        private void IdentifyDeviceCommand()
        {
            // With no selected device the file dialog is never opened; only the information
            // message is shown.
            if (_communicationService.SelectedDevice != null)
            {
                var result = _dialogService.ShowOpenFileDialog("Supported Files (*.xml or *.evk)|*.xml;*.evk", "Load Description File", DialogType.OpenFile);

                // A cancelled or closed dialog leaves Result null or false, and nothing else
                // happens.
                if (result.Result.HasValue)
                {
                    if (result.Result.Value)
                    {
                        // The chosen file is assigned as the device description before
                        // IdentifyDevice runs, because that call works on the device object; on
                        // failure the description is reset to empty so the rejected file does not
                        // stay attached.
                        _communicationService.SelectedDevice.XmlDescription = result.FileName;

                        if (!_communicationService.IdentifyDevice(_communicationService.SelectedDevice))
                        {
                            _communicationService.SelectedDevice.XmlDescription = "";
                            _loggerService.LogData("Could not manually identify " + _communicationService.SelectedDevice.Name + " with " + result.FileName);
                            _messageService.ShowInformation("Could not load the description file", SeverityEnum.Low, true);
                        }
                        else
                        {
                            _loggerService.LogData(_communicationService.SelectedDevice.Name + " manually identified with " + result.FileName);
                            // ActiveDevicesChangedEvent is published only on success, carrying the
                            // device id; SelectedDeviceEvent below is published in both cases.
                            _eventAggregator.GetEvent<ActiveDevicesChangedEvent>().Publish(_communicationService.SelectedDevice.Id);
                        }

                        _eventAggregator.GetEvent<SelectedDeviceEvent>().Publish(true);
                        return;
                    }
                }
            }
            else
            {
                _messageService.ShowInformation("There is no device selected", SeverityEnum.Low, true);
            }
        }

        private void PasswordAcceptedEventHandler(string obj)
        {
            ViewModel.PasswordAccepted = true;
            // PasswordAccepted is set on every accepted password, but the write-memory menu is
            // made visible only when the unlock level exceeds 1; at 1 or below its visibility is
            // left unchanged.
            if(_lockedContentService.Unlocked > 1)
            {
                ViewModel.WriteMemoryVisibility = "Visible";
            }
            
        }

        /// <summary>
        /// Executes the EnterPasswordCommand. 
        /// </summary>
        private void EnterPasswordCommand()
        {

            // The window title comes from the localization resources rather than a literal string.
            _dialogService.ShowWindow<IEnterPasswordView, EnterPasswordViewModel>(_localizationService.GetResourceString("NavigationView.MenuItem.Header.EnterAuthMode"), true, false);


        }
        /// <summary>
        /// Executes the WriteMemoryCommand. 
        /// </summary>
        private void ExecuteWriteMemoryCommand()
        {


            _dialogService.ShowWindow<IWriteMemoryView, WriteMemoryViewModel>(_localizationService.GetResourceString("NavigationView.MenuItem.Header.WriteMemory"), true, false);


        }

        /// <summary>
        /// Executes the OpenCommunicationLogfileCommand. 
        /// </summary>
        private void ExecuteOpenCommunicationLogfileCommand()
        {
            if (!_logfileViewerService.OpenCommunicationLogfile())
            {
                ShowErrorMessage(_logfileViewerService.CommunicationLogfilePath);
            }
        }

        /// <summary>
        /// Executes the OpenCalibrationLogfileCommand. 
        /// </summary>
        private void ExecuteOpenCalibrationLogfileCommand()
        {
            if (!_logfileViewerService.OpenCalibrationLogfile())
            {
                ShowErrorMessage(_logfileViewerService.CalibrationLogfilePath);
            }
        }

        /// <summary>
        /// Executes the OpenLogfileFolderCommand. 
        /// </summary>
        private void ExecuteOpenLogfileFolderCommand()
        {
            if (!_logfileViewerService.OpenLogfileFolder())
            {
                ShowErrorMessage(_logfileViewerService.LogfileFolder);
            }
        }

        /// <summary>
        /// Executes the ExitCommand. 
        /// </summary>
        private void ExitCommand()
        {
            // Shuts down the whole WPF application, not just the banner view.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Executes the ShowContactSupportCommand. 
        /// </summary>
        private void ShowContactSupport()
        {
            _dialogService.ShowWindow<IContactSupportView, ContactSupportViewModel>(_localizationService.GetResourceString("ContactSupport.EuropeanTechSupport.Title"), true, false);
        }

        /// <summary>
        /// Executes the ShowLicenseInformationCommand.
        /// </summary>
        private void ShowLicenseInformation()
        {
            // The bool returned by the license window is forwarded unchanged as the
            // LicenseStatusChangedEvent payload.
            _eventAggregator.GetEvent<LicenseStatusChangedEvent>().Publish(_dialogService.ShowWindow<bool, ILicenseInformationView, LicenseInformationViewModel>(_localizationService.GetResourceString("LicenseInformation.Title"), true, false));
        }

        /// <summary> 
        /// Handles the event when the device communication is changing
        /// </summary>
        /// <param name="obj">Connected to or Disconnected from a device.</param> 
        private void ConnectionChanged(string obj)
        {
            // Only the exact, case-sensitive payload "connect" takes this branch; any other
            // string, including null, is handled as a disconnect.
            if (obj == "connect")
            {
                // assign labels
                try
                {
                    ViewModel.TopLabel = topLabelPrefix + _boardMemoryService.ReadFileName;
                    ViewModel.BottomLabel = _localizationService.GetResourceString("MenuBannerView.Bottom.Label") + _communicationService.SelectedDevice.FriendlyId;
                    ViewModel.IsConnected = true;
                    
                    // A null file name skips the comparison and collapses password entry instead
                    // of throwing from ToUpper.
                    if (_boardMemoryService.ReadFileName != null)
                    {
                        // The file name is upper-cased before comparing against five fixed names,
                        // so a lower-case spelling of a listed name also makes password entry
                        // visible; any other name collapses it.
                        if (_boardMemoryService.ReadFileName.ToUpper() == "ZMID520X" || _boardMemoryService.ReadFileName.ToUpper() == "ZMID5200" || _boardMemoryService.ReadFileName.ToUpper() == "ZMID5201" || _boardMemoryService.ReadFileName.ToUpper() == "ZMID5202" || _boardMemoryService.ReadFileName.ToUpper() == "ZMID5203")
                            ViewModel.EnterPasswordVisibility = "Visible";
                        else
                            ViewModel.EnterPasswordVisibility = "Collapsed";
                    }
                    else
                        ViewModel.EnterPasswordVisibility = "Collapsed";

                    // After a successful connect the current auto-SWR state is re-sent with true
                    // in the second slot, unlike the menu toggle which sends false.
                    var autoSWRWriteSettings = new[] { ViewModel.EnableAutoSWRWriteIsChecked, true };
                    _eventAggregator.GetEvent<EnableAutoSWRWriteEvent>().Publish(autoSWRWriteSettings);
                }
                catch
                {
                    //could not found ReadFileName
                }
            }
            else
            {
                // disconnected
                ViewModel.TopLabel = topLabelPrefix;
                // Disconnect clears every connection-dependent flag, including IsLoaded set by an
                // offline memory dump load, and collapses both password and write-memory menus.
                ViewModel.BottomLabel = "";
                ViewModel.IsConnected = false;
                ViewModel.PasswordAccepted = false;
                ViewModel.EnterPasswordVisibility = "Collapsed";
                ViewModel.WriteMemoryVisibility = "Collapsed";
                ViewModel.IsLoaded = false;
            }
        }

        private void RemoveFocus()
        {
            if (Application.Current == null)
                return;

            var focusedElement = System.Windows.Input.FocusManager.GetFocusedElement(Application.Current.MainWindow);
            if (focusedElement == null)
                return;

            if (focusedElement.GetType().Name == "TextBox")
            {
                var textbox = (TextBox)focusedElement;
                var parent = (FrameworkElement)textbox.Parent;
                while (parent != null && !parent.Focusable)
                {
                    parent = (FrameworkElement)parent.Parent;
                }
                System.Windows.Input.FocusManager.SetFocusedElement(System.Windows.Input.FocusManager.GetFocusScope(textbox), parent);
            }
        }

        /// <summary> 
        /// Handles the event when the ViewModel is changing
        /// </summary>
        /// <param name="sender">Notification Object</param>
        /// <param name="e">PropertyChangedEventArgs</param>  
        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Shows the error message
        /// </summary>
        /// <param name="logfilePath">The logfile path.</param>
        private void ShowErrorMessage(string logfilePath)
        {
            // FullName turns a relative path into an absolute one; if the path is null or invalid
            // the exception is swallowed and the original string is shown as is.
            try
            {
                logfilePath = new FileInfo(logfilePath).FullName;
            }
            catch { }

            // The message is the localized text with the path appended directly, with no separator
            // added between them.
            _dialogService.ShowMessageBox(Text + logfilePath, Header, DialogMessageBoxButton.OK);
        }

        /// <summary>
        /// Gets the Header in a messagebox.
        /// </summary>
        /// <value>
        /// The Header in a messagebox.
        /// </value>
        private string Header
        {
            get
            {
                // Looked up on each access, so the current localization is used every time a
                // message box is shown.
                return _localizationService.GetResourceString("MenuBannerViewPresenter.ExecuteOpenLogfileCommand.MessageBox.Header");
            }
        }

        /// <summary>
        /// Gets the Text in a messagebox.
        /// </summary>
        /// <value>
        /// The Text in a messagebox.
        /// </value>
        private string Text
        {
            get
            {
                return _localizationService.GetResourceString("MenuBannerViewPresenter.ExecuteOpenLogfileCommand.MessageBox.Text");
            }
        }

        /// <summary>
        /// Executes the SaveMemoryDumpCommand. 
        /// </summary> 
        private void ExecuteSaveMemoryDumpCommand()
        {
            // The save dialog proposes csv as the extension and MemoryDumpFile as the file name;
            // the filter string is shared with the load dialog.
            var result = _dialogService.ShowSaveFileDialog(_localizationService.GetResourceString("CommandConsoleView.GroupBox.Header.SaveDialogMemoryFileFilter"), "csv", _localizationService.GetResourceString("MenuBannerViewPresenter.GroupBox.Header.SaveMemoryDumpAsDialogTitle"), "MemoryDumpFile", DialogType.SaveFile);

            if (result.Result.HasValue)
            {
                if (result.Result.Value)
                {
                    string error = _boardMemoryService.SaveMemoryDump(result.FileName);
                    // SaveMemoryDump signals success with an empty string; any other text is
                    // treated as an error message and shown with the file name appended.
                    if (error != "")
                    {
                        _messageService.ShowInformation(error + " - " + result.FileName, SeverityEnum.Low, true);
                    }
                    else
                    {
                        _messageService.ShowInformation(_localizationService.GetResourceString("MenuBannerViewPresenter.ExecuteSaveMemoryDumpCommand.Success") + " - " + result.FileName);
                    }
                }
            }
        }



        /// <summary>
        /// Executes the LoadMemoryDumpCommand. 
        /// </summary> 
        private void ExecuteLoadMemoryDumpCommand()
        {
            var result = _dialogService.ShowOpenFileDialog(_localizationService.GetResourceString("CommandConsoleView.GroupBox.Header.SaveDialogMemoryFileFilter"), _localizationService.GetResourceString("MenuBannerViewPresenter.GroupBox.Header.LoadMemoryDumpFileDialogTitle"), DialogType.LoadFile);
            if (result.Result.HasValue)
            {
                if (result.Result.Value)
                {
                    // Confirmation is asked only while connected; offline the dump is loaded
                    // without a prompt. Any answer other than Yes aborts before LoadMemoryDump
                    // runs.
                    bool unsavedContent = true;
                    if (!_communicationService.IsConnected)
                    {
                        unsavedContent = false;
                    }

                    if (unsavedContent)
                    {
                        var answer = _dialogService.ShowMessageBox(_localizationService.GetResourceString("MenuBannerViewPresenter.ExecuteLoadMemoryDumpCommand.Confirmation"), _localizationService.GetResourceString("MenuBannerViewPresenter.ExecuteLoadMemoryDumpCommand.Caption"),
                                                                   DialogMessageBoxButton.YesNo);
                        if (answer != DialogMessageBoxResult.Yes)
                            return;
                    }

                    string error = _boardMemoryService.LoadMemoryDump(result.FileName);
                    // As with saving, an empty string from LoadMemoryDump means success and any
                    // other text is shown as an error.
                    if (error != "")
                    {
                        _messageService.ShowInformation(error + " - " + result.FileName, SeverityEnum.Low, true);
                    }
                    else
                    {
						// Success
                        _messageService.ShowInformation(_localizationService.GetResourceString("MenuBannerViewPresenter.ExecuteLoadMemoryDumpCommand.Success") + " - " + result.FileName);

                        // Only offline loads publish LoadMemoryDumpAndDisconnectedEvent and set
                        // IsLoaded; the disconnect branch of ConnectionChanged clears IsLoaded
                        // again.
                        if (!_communicationService.IsConnected)
                        {
                            _loggerService.LogData("Dump file loaded in offline mode");
                            _eventAggregator.GetEvent<LoadMemoryDumpAndDisconnectedEvent>().Publish("loaded");
                            ViewModel.IsLoaded = true;
                        }

                        // The status message is published after every successful load, whether
                        // connected or offline.
                        _eventAggregator.GetEvent<ShowStatusMessageEvent>().Publish("Memory dump loaded!");
                    }
                }
            }
        }

        /// <summary>
        /// Executes the AboutCommand. 
        /// </summary>
        private void ExecuteAboutCommand()
        {
            // The About window title is read from localization resources like the other dialogs.
            _dialogService.ShowWindow<IAboutWindowView, AboutWindowViewModel>(_localizationService.GetResourceString("MenuBannerViewPresenter.ExecuteAboutCommand.About2250"), true, false);
        }

        /// <summary> 
        /// Clean up resources associated with events,services and managers
        /// </summary>  
        protected override void Clean()
        {
            // Unsubscribes exactly the six handlers subscribed in the constructor, so event
            // publishes after disposal no longer reach this presenter.
            _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(ConnectionChanged);
            _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(ConnectionChanged);
            _eventAggregator.GetEvent<PasswordAcceptedEvent>().Unsubscribe(PasswordAcceptedEventHandler);
            _eventAggregator.GetEvent<CommunicationBusyEvent>().Unsubscribe(HandleCommunicationBusyEvent);
            _eventAggregator.GetEvent<ActiveDevicesChangedEvent>().Unsubscribe(DeviceNameChanged);
            _eventAggregator.GetEvent<SelectedDeviceEvent>().Unsubscribe(HandleSelectedDeviceEvent);
            ViewModel.PropertyChanged -= ViewModelOnPropertyChanged;
        }

        #endregion
    }
}
