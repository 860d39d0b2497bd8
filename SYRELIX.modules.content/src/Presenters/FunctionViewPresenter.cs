/*
 * Connects a host application to a sensor IC on a comm board, then reads, writes and resets the
 * IC's memory, with the view model driving it and the communication interface carrying the
 * traffic. A connect request starts initializer_DoWork on a BackgroundWorker. It initializes the
 * interface, can scan for an I2C address, checks product and firmware codes and the supply
 * voltage, and then reads every memory type. initializer_RunWorkerCompleted either publishes the
 * connected state and wires the per-memory-type Read and Write commands, or reports the failure
 * and runs the disconnect path. Those commands start workers that call MemoryRead and MemoryWrite,
 * and both serialize hardware access on one static lock. The workers share state through
 * _communicationState flags, ViewModel.CanExecuteCommands and the I2C address settings. Background
 * monitoring is turned off before hardware access and turned on again in the completion handlers.
 */
using SYRELIX.domain.Enums;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.infrastructure.wpf;
using SYRELIX.modules.content.ViewModels;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.modules.content.Views;
using SYRELIX.services.Data;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using SYRELIX.services.Enums;
using SYRELIX.services;
using System.Windows;

namespace SYRELIX.modules.content.Presenters
{
    public class FunctionViewPresenter
    : PresenterDisposibleBase<IFunctionView, FunctionViewModel>
    {
        #region Private read only fields

        /// <summary>
        /// Handlers on the UI thread and BackgroundWorker threads both read these read-only
        /// dependencies, which are assigned once in the constructor.
        /// </summary>
        readonly ICommunicationService _communicationService;
        readonly IEventAggregator _eventAggregator;
        readonly ILocalizationService _localizationService;
        readonly IDialogService _dialogService;
        readonly ILoggerService _loggerService;
        /// <summary>
        /// Every hardware access goes through this interface: Initialize, CloseInterfaces,
        /// ReadRegister, WriteRegister, SelectModule and ResetIC. The first argument of
        /// ReadRegister and WriteRegister is the memory type number, the same index used into
        /// ReadFileMemoryTypes.
        /// </summary>
        readonly IZEvkitComm _zEvkitComm;
        /// <summary>
        /// ReadFileMemoryTypes is the list of memory types and their registers. The presenter reads
        /// and updates each register's Value (the shown or pending value) and MemoryValue (the last
        /// value confirmed on the chip).
        /// </summary>
        readonly IBoardMemoryService _boardMemoryService;
        readonly IMessageService _messageService;
        readonly ILockedContentService _lockedContentService;
        /// <summary>
        /// Holds the flags that HandleCommunicationBusyEvent combines into EnableButtons. It also
        /// holds the Diag and AGC monitoring states that the workers poll, and the Task string that
        /// HandleResetICCommand and writer_RunWorkerCompleted set to "ResetIC".
        /// </summary>
        readonly ICommunicationState _communicationState;
        /// <summary>
        /// Settings are reached through both _manager.Settings and
        /// _settingsService.CurrentSettings. The device-name comparisons in this class use either
        /// one, and the I2C address scan writes through _settingsService.
        /// </summary>
        readonly IManager _manager;
        readonly ISettingsService _settingsService;
        #endregion

        #region Private Fields

        /// <summary>
        /// Each worker field is replaced with a new BackgroundWorker on every request, so the field
        /// refers only to the most recently started operation of its kind.
        /// </summary>
        private BackgroundWorker _reader;
        private BackgroundWorker _writer;
        private BackgroundWorker _readstatus;
        private BackgroundWorker _writeSingleRegisterWorker;
        private BackgroundWorker _copySWRToEEPROMWorker;
        private BackgroundWorker _resetic;
        /// <summary>
        /// Runs initializer_DoWork. HandleConnectEvent attaches the completed handler to it, and
        /// initialize(bool) does not.
        /// </summary>
        private BackgroundWorker _initializer;

        /// <summary>
        /// One command instance is shared by every memory type's Read or Write button. The command
        /// parameter carries the memory type number, which the handler passes to its worker as the
        /// argument.
        /// </summary>
        DelegateCommand<object> delegateMemoryTypeRead;
        DelegateCommand<object> delegateMemoryTypeWrite;

        /// <summary>
        /// The lock is static, so every instance of this presenter shares it. A register sequence
        /// in MemoryRead or MemoryWrite is never interleaved with another one, and ReadStatus waits
        /// for the lock to be released.
        /// </summary>
        private static readonly object _memoryAccessLock = new object();
        private bool PropertyChangedLock;
        /// <summary>
        /// Set from the first element of the EnableAutoSWRWriteEvent payload. While it is true,
        /// DetermineVisibilityOfButtons hides the SWR write button.
        /// </summary>
        private bool _autoSWRWriteEnabled;
        private bool _isICResetting;
        /// <summary>
        /// True only while ChangeModIndex runs. A second failed reconnect during the revert then
        /// shows its message but does not start another revert thread, so the module index does not
        /// keep flipping.
        /// </summary>
        private bool _revertingModuleIndex;
        /// <summary>
        /// SetI2CAddress computes both fields as side effects. MemoryWrite then stores
        /// i2cAddressDec, cast to byte, as the I2C address for the selected module.
        /// </summary>
        private int i2cAddressDec;
        private int i2cSubSlaveAddressDec;
        /// <summary>
        /// Outcomes of initializer_DoWork, carried in DoWorkEventArgs.Result. Only SUCCESS leads to
        /// the connected state. Each other value selects a failure message in the completed
        /// handlers and ends in HandleDisconnectCommand.
        /// </summary>
        private enum InitializationResults
        {
            SUCCESS,
            INIT_FAIL,
            CANCEL,
            MEMORY_READ_FAIL,
            UNKNOWN_FAIL,
            WRONG_DEVICE
        }

        #endregion

        #region Public ctor
        /// <summary>
        /// Stores the dependencies and sets the initial view-model flags and commands. It
        /// subscribes EstablishConnectionEvent here, outside SubscribeAll, so Clean never removes
        /// it and a connect request still reaches HandleConnectEvent after any number of Clean and
        /// SubscribeAll cycles.
        /// </summary>
        public FunctionViewPresenter(IFunctionView view, ILocalizationService localizationService, ICommunicationService communicationService,
            IEventAggregator eventAggregator, IDialogService dialogService, IZEvkitComm zEvkitComm, IBoardMemoryService boardMemoryService,
            ILoggerService loggerService, IMessageService messageService, ILockedContentService lockedContentService,
            ICommunicationState communicationState, IManager manager, ISettingsService settingsService)
            : base(view)
        {
            Watcher.AssertNotNull(() => localizationService, () => communicationService, () => messageService,
            () => eventAggregator, () => dialogService, () => boardMemoryService, () => lockedContentService,
            () => communicationState, () => manager, () => settingsService);

            _localizationService = localizationService;
            _communicationService = communicationService;
            _eventAggregator = eventAggregator;
            _dialogService = dialogService;
            _loggerService = loggerService;
            _zEvkitComm = zEvkitComm;
            _boardMemoryService = boardMemoryService;
            _messageService = messageService;
            _lockedContentService = lockedContentService;
            _communicationState = communicationState;
            _settingsService = settingsService;
            _manager = manager;

            // GuiMode is read once at construction, so a later change of mode does not update
            // IsDebug.
            if (GuiModeManager.GuiMode == GuiModes.DEBUG)
            {
                this.ViewModel.IsDebug = true;
            }
            else
            {
                this.ViewModel.IsDebug = false;
            }

            // The comm-type selector starts hidden and the Vdd selector starts shown.
            // HandleButtonAccessability later fills in CommTypes and the remaining visibility once
            // a device is identified.
            this.ViewModel.CommTypeVisibility = false;
            this.ViewModel.VddSelectVisibility = true;

            this.ViewModel.ConnectToDeviceCommand = new DelegateCommand(this.HandleConnectCommand);
            this.ViewModel.DisconnectFromDeviceCommand = new DelegateCommand(this.HandleDisconnectCommand);
            this.ViewModel.IdentifyDeviceCommand = new DelegateCommand(this.HandleIdentifyDeviceCommand);
            // ReadICStatusCommand is the only typed command. It takes a parameter that
            // HandleReadStatusCommand ignores.
            this.ViewModel.ReadICStatusCommand = new DelegateCommand<object>(this.HandleReadStatusCommand);
            this.ViewModel.CopySWRToEEPROMCommand = new DelegateCommand(this.HandleCopySWRToEEPROMCommand);
            this.ViewModel.ResetICCommand = new DelegateCommand(this.HandleResetICCommand);

            // The true argument is Prism's keepSubscriberReferenceAlive, so the event holds a
            // strong reference to this presenter.
            _eventAggregator.GetEvent<EstablishConnectionEvent>().Subscribe(this.HandleConnectEvent, true);
            // SubscribeAll also attaches ViewModel_PropertyChanged, so view-model changes from
            // here on can trigger reconnects and settings writes.
            this.SubscribeAll();

            // Sets the initial button enable state from the current communication state.
            this.HandleCommunicationBusyEvent("");


            _loggerService.WriteDashes();
            // The version comes from the executing assembly's metadata. " EXPERT MODE" is appended
            // only when AlwaysExpert is set.
            _loggerService.LogData("App started - version: " + Assembly.GetExecutingAssembly().GetName().Version.ToString()
                + (_lockedContentService.AlwaysExpert ? " EXPERT MODE" : ""));
            _loggerService.WriteDashes();
        }
        #endregion

        #region Private methods

        //Handles the ana_prgm_dis de-select
        private void HandleAnaPrgmDisChanged(object sender, PropertyChangedEventArgs e)
        {
            // This applies only to the output-pin I2C connection, where enabling ana_prgm_dis
            // would cut the link.
            if (_zEvkitComm.GetIsAnalogI2c() == true)
            {
                // The message text depends only on which configured device name matches the
                // session device name. Any other name gets the generic text.
                string errorMsg;
                if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_RAA2P2551)
                {
                    errorMsg = "Enabling ana_prgm_dis while using the output pins for communication is not allowed.";
                }
                else if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2550)
                {
                    errorMsg = "Enabling ana_prgm_dis while using the output pins for communication is not allowed.\n\nPlease use other communication interface to set it!";
                }
                else
                {
                    errorMsg = "Unknown error!";
                }

                //Notification indicating that setting ana_prgm_dis will lose the i2c communication
                if (sender is BitsRegisterViewModel && (sender as BitsRegisterViewModel).Value == 1)
                {
                    // The message is shown only when the bit was just set to 1. A change back to 0
                    // passes through without any action.
                    _messageService.ShowInformation(errorMsg, SeverityEnum.Medium, true);

                    //Remove ana_prgm_dis as a message will pop up stating the connection has been lost
                    string memtype1 = _boardMemoryService.ReadFileMemoryTypes[0].Registers.FirstOrDefault(r => r.Name == "sysconf1" || r.Name == "sys_conf1").Value;
                    // Both register sets are searched under either spelling, "sysconf1" or
                    // "sys_conf1". If neither set has such a register, FirstOrDefault returns null
                    // and reading .Value throws.
                    string memtype2 = _boardMemoryService.ReadFileMemoryTypes[1].Registers.FirstOrDefault(r => r.Name == "sysconf1" || r.Name == "sys_conf1").Value;
                    // Each value is parsed as hex and bit 10 (0x0400) is cleared. For example,
                    // "0C01" is 0x0C01, and 0x0C01 & ~0x0400 = 0x0801, which formats as "0801". A
                    // value of "0400" becomes "0000".
                    UInt16 memType1Short = Convert.ToUInt16(memtype1, 16);
                    UInt32 memType2Short = Convert.ToUInt16(memtype2, 16);
                    memtype1 = (memType1Short & ~(1 << 10)).ToString("X4");
                    memtype2 = (memType2Short & ~(1 << 10)).ToString("X4");
                    // Only the Value strings in the memory model change here. Nothing is written
                    // to the chip until a memory write runs.
                    _boardMemoryService.ReadFileMemoryTypes[0].Registers.FirstOrDefault(r => r.Name == "sysconf1" || r.Name == "sys_conf1").Value = memtype1;
                    _boardMemoryService.ReadFileMemoryTypes[1].Registers.FirstOrDefault(r => r.Name == "sysconf1" || r.Name == "sys_conf1").Value = memtype2;
                    (sender as BitsRegisterViewModel).Value = 0;

                    // By this point the bit view model was set back to 0. If that setter raised
                    // PropertyChanged again, the Value == 1 test made the re-entered call do
                    // nothing.
                    _eventAggregator.GetEvent<CurrentConfigureViewEvent>().Publish((uint)1);
                }
            }
        }
        /// <summary>
        /// Dispatches on the property name. A module change while connected reconnects on the new
        /// module, each selector change is saved to the user comm settings, and choosing 4-wire
        /// mode needs confirmation. Other property names are ignored.
        /// </summary>
        public void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Set while HandleButtonAccessability changes view-model properties, so its own
            // changes don't trigger reconnects or settings writes.
            if (PropertyChangedLock)
            {
                return;
            }

            if (e.PropertyName == "SelectedModuleIndex")
            {
                if (_communicationService.IsConnected)
                {
                    // Monitoring is turned off and given 200 ms to stop before the interfaces are
                    // closed, so a running monitoring read is not cut off by the module switch.
                    _eventAggregator.GetEvent<BackgroundMonitoringEvent>().Publish("disable");
                    Thread.Sleep(200);

                    if (this.ViewModel.IsI2CAnalogChecked)
                    {
                        // Output-pin I2C takes the full path. The disconnect clears the connected
                        // state, so HandleConnectCommand's Connect call proceeds instead of
                        // returning false.
                        this.HandleDisconnectCommand();
                        this.HandleConnectCommand();
                    }
                    else
                    {
                        Thread.Sleep(200);
                        _zEvkitComm.CloseInterfaces();
                        // The interfaces are reopened on the newly selected module with 4-wire
                        // mode forced off (last argument false), and the module is then selected
                        // explicitly.
                        bool initOk = _zEvkitComm.Initialize(this.ViewModel.SelectedModuleIndex, this.ViewModel.SelectedCommType, this.ViewModel.SelectedVddIndex,
                        this.ViewModel.PowerBothDevices, this.ViewModel.IsI2CAnalogChecked, false);
                        _zEvkitComm.SelectModule(this.ViewModel.SelectedModuleIndex, false);

                        // ConnectedDevice.Module follows the new index before the event, so
                        // SelectedModuleIndexChangeEvent listeners see the updated module.
                        _communicationService.ConnectedDevice.Module = this.ViewModel.SelectedModuleIndex;
                        _eventAggregator.GetEvent<SelectedModuleIndexChangeEvent>().Publish(""); //used to change the Sinus/Cosinus comp value

                        if (initOk)
                        {
                            // A successful switch resets the IC and reads every memory type again,
                            // so the shown registers belong to the newly selected module.
                            ResetIC(true);
                        }
                        else
                        {
                            _messageService.ShowInformation(_localizationService.GetResourceString("FunctionViewPresenter.InitError.Message") + " No response from the device. Press \"OK\" to connect to the previous device channel.",
                                SeverityEnum.Medium, true);

                            // Runs on a separate thread so the message can be closed first.
                            // Changing the index back triggers this handler again and reconnects
                            // on the other module.
                            if (!_revertingModuleIndex)
                            {
                                Thread thread = new Thread(new ThreadStart(ChangeModIndex));
                                thread.Start();
                            }
                        }
                    }
                }
                else if (_communicationService.SelectedDevice is not null)
                {
                    // While disconnected, the new index is only recorded on the selected device.
                    // No hardware call is made.
                    _communicationService.SelectedDevice.Module = this.ViewModel.SelectedModuleIndex;
                }
                // The module index is saved in every branch, including after a failed switch. The
                // revert in ChangeModIndex then raises this handler again, which saves the
                // reverted index.
                _manager.Settings.UserSettings.CommSettings.SelectedDevice = this.ViewModel.SelectedModuleIndex;
            }
            else if (e.PropertyName == "SelectedVddIndex")
            {
                // Vdd and comm selections only update the saved settings. They take effect on the
                // next Initialize call.
                _manager.Settings.UserSettings.CommSettings.SelectedVdd = this.ViewModel.SelectedVddIndex;
            }
            else if (e.PropertyName == "SelectedCommType")
            {
                _manager.Settings.UserSettings.CommSettings.SelectedComm = this.ViewModel.SelectedCommType;
            }
            else if(e.PropertyName == "IsI2C4WireChecked")
            {
                if(this.ViewModel.IsI2C4WireChecked == true)
                {
                    string message = "Remove sensor pins and connect SINN and COSN to Comboard GND instead.\nEach configuration change will be permanently " +
                        "programmed(maximum 100 programming cycles)!\n" +
                        "Click \"OK\" to confirm or \"Cancel\" to deselect.";
                    // Choosing Cancel clears the checkbox. That raises this handler again with the
                    // value false, which shows no dialog.
                    if (_dialogService.ShowMessageBox(message, "4-wire mode selected", DialogMessageBoxButton.OKCancel) == DialogMessageBoxResult.Cancel)
                    {
                        this.ViewModel.IsI2C4WireChecked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the module index to the other value, 0 to 1 or 1 to 0, after a short delay.
        /// </summary>
        private void ChangeModIndex()
        {
            // This runs on its own thread. Setting SelectedModuleIndex re-enters
            // ViewModel_PropertyChanged on this thread, so the flag stays set for the whole nested
            // reconnect when the setter raises the event synchronously.
            _revertingModuleIndex = true;
            if (this.ViewModel.SelectedModuleIndex == 0)
            {
                Thread.Sleep(300);
                this.ViewModel.SelectedModuleIndex = 1;
            }
            else
            {
                Thread.Sleep(300);
                this.ViewModel.SelectedModuleIndex = 0;
            }
            _revertingModuleIndex = false;
        }

        /// <summary>
        /// The state argument is not read. The enable decision comes only from the four
        /// _communicationState flags, which is why the constructor can pass an empty string.
        /// </summary>
        private void HandleCommunicationBusyEvent(string state)
        {
            // The buttons are enabled only when every read phase has finished and the board is in
            // command mode.
            if (_communicationState.ReadingNotInCMDModeFinished && _communicationState.ReadingInCMDModeFinished && _communicationState.InCMDMode
                && _communicationState.ReadingInCMDModeTabFinished)
            {
                this.ViewModel.EnableButtons = true;
            }
            else
            {
                this.ViewModel.EnableButtons = false;
            }
        }

        private void HandleChangeViewEvent(string viewName)
        {
            // The SRB and SFR write buttons are hidden only for the view named "MainView" and
            // shown for every other view name. Other memory types are not touched.
            if (viewName == "MainView")
            {
                for (int i = 0; i < _boardMemoryService.ReadFileMemoryTypes.Count; i++)
                {
                    if (_boardMemoryService.ReadFileMemoryTypes[i].Name == "SRB" || _boardMemoryService.ReadFileMemoryTypes[i].Name == "SFR")
                    {
                        _boardMemoryService.ReadFileMemoryTypes[i].ButtonIsVisible = false;
                    }
                }
            }
            else
            {
                for (int i = 0; i < _boardMemoryService.ReadFileMemoryTypes.Count; i++)
                {
                    if (_boardMemoryService.ReadFileMemoryTypes[i].Name == "SRB" || _boardMemoryService.ReadFileMemoryTypes[i].Name == "SFR")
                    {
                        _boardMemoryService.ReadFileMemoryTypes[i].ButtonIsVisible = true;
                    }
                }
            }
        }

        private void HandleIdentifyDeviceCommand()
        {
            // HandleButtonAccessability runs in both outcomes, so the Identify and Connect buttons
            // follow the XmlDescription that IdentifyDevice just set or cleared.
            if (!this.IdentifyDevice())
            {
                _messageService.ShowInformation("Could not load the description file", SeverityEnum.Medium, true);
                this.HandleButtonAccessability(true);
            }
            else
            {
                this.HandleButtonAccessability(true);
            }
        }

        private void HandleConnectCommand()
        {
            // Connect returns false when a connection already exists, so this path then also shows
            // the connection-failed message. The initialization itself runs in HandleConnectEvent.
            if (this.Connect())
            {
                _loggerService.WriteDashes();
                _loggerService.LogData(_localizationService.GetResourceString("FunctionViewPresenter.Connecting.LogMessage"));
                _loggerService.WriteDashes();
            }
            else
            {
                _messageService.ShowInformation(_localizationService.GetResourceString("FunctionViewPresenter.ConnectionFailedError.LogMessage"), SeverityEnum.Medium, true);
            }
        }

        private void HandleConnectEvent(string nothing)
        {
            // Clean followed by SubscribeAll leaves each handler subscribed once, however many
            // connects came before.
            this.Clean();
            this.SubscribeAll();
            // The connect button stays disabled while initializer_DoWork runs. The success path of
            // initializer_RunWorkerCompleted enables it again, and on failure
            // HandleDisconnectCommand sets it from the device's description state.
            this.ViewModel.ConnectButtonEnabled = false;
            _communicationState.ReadingInCMDModeFinished = true;
            _initializer = new BackgroundWorker();
            _initializer.DoWork += this.initializer_DoWork;
            _initializer.RunWorkerCompleted += this.initializer_RunWorkerCompleted;
            _initializer.RunWorkerAsync();
        }

        private void HandleDisconnectCommand()
        {
            // Monitoring is turned off and given 300 ms to stop before the hardware is
            // disconnected.
            _eventAggregator.GetEvent<BackgroundMonitoringEvent>().Publish("disable");
            Thread.Sleep(300);
            // Clears any pending task string, such as the "ResetIC" that HandleResetICCommand or
            // writer_RunWorkerCompleted set.
            _communicationState.Task = "";
            _zEvkitComm.Disconnect();
            // An empty collection replaces the memory-type list, so the view drops the register
            // tables and their Read and Write commands. The lists in _boardMemoryService are left
            // as they are.
            this.ViewModel.MemoryType = new ObservableCollection<MemoryTypeViewModel>();
            this.ViewModel.IsDisconnected = true;
            this.ViewModel.IsConnected = false;
            this.ViewModel.ModuleSelectEnabled = true;

            // There are three cases. With an identified device that has a description file,
            // Connect is shown. With an identified device that has none, Identify Device is shown.
            // With no device, Connect is shown and its enabled state is left as it was.
            if (_communicationService.SelectedDevice is not null)
            {
                if (_communicationService.SelectedDevice.XmlDescription != "")
                {
                    this.ViewModel.ConnectButtonEnabled = true;
                    this.ViewModel.ConnectVisibilityState = "Visible";
                    this.ViewModel.IdentifyDeviceVisibilityState = "Collapsed";
                }
                else
                {
                    this.ViewModel.ConnectButtonEnabled = false;
                    this.ViewModel.ConnectVisibilityState = "Collapsed";
                    this.ViewModel.IdentifyDeviceVisibilityState = "Visible";
                }
            }
            else
            {
                this.ViewModel.ConnectVisibilityState = "Visible";
                this.ViewModel.IdentifyDeviceVisibilityState = "Collapsed";
            }

            this.ViewModel.DisconnectVisibilityState = "Collapsed";

            _eventAggregator.GetEvent<DisconnectEvent>().Publish("disconnect");
            string message = _localizationService.GetResourceString("FunctionViewPresenter.Response.Disconnected");

            try
            {
                // CommTypes is refilled from the device only when the list differs, and the comm
                // selection goes back to the first entry. Any exception here is swallowed, so the
                // disconnect always continues.
                if (_communicationService.SelectedDevice is not null && ViewModel.CommTypes != _communicationService.SelectedDevice.Communication)
                {
                    this.ViewModel.CommTypes = _communicationService.SelectedDevice.Communication;
                    this.ViewModel.SelectedCommType = 0;
                }
            }
            catch { }

            // ReadingInCMDModeFinished is set back to true, so a read interrupted by the
            // disconnect does not keep the command buttons disabled.
            _communicationState.ReadingInCMDModeFinished = true;
            _eventAggregator.GetEvent<ShowStatusMessageEvent>().Publish(message);
            this.ViewModel.StatusRegister = new ObservableCollection<StatusRegisterFieldsViewModel>();

            Thread.Sleep(100);
        }

        private void HandleDisconnectEvent(string nothing)
        {
            // Runs the same steps as the Disconnect button, then rebuilds the subscriptions as
            // HandleConnectEvent does.
            this.HandleDisconnectCommand();
            this.Clean();
            this.SubscribeAll();
        }

        private void HandleReadStatusCommand(object nothing)
        {
            // No completed handler is attached. readstatus_DoWork restores CanExecuteCommands and
            // the read flag itself.
            _readstatus = new BackgroundWorker();
            _readstatus.DoWork += this.readstatus_DoWork;
            _readstatus.RunWorkerAsync();
        }

        private void HandleReadMemoryCommand(object _memoryTypeNumber)
        {
            // The memory type number arrives boxed from the shared Read command. Monitoring is
            // turned off here and gets 100 ms to stop, and reader_RunWorkerCompleted turns it on
            // again.
            _eventAggregator.GetEvent<BackgroundMonitoringEvent>().Publish("disable");
            Thread.Sleep(100);
            _reader = new BackgroundWorker();
            _reader.DoWork += this.reader_DoWork;
            _reader.RunWorkerCompleted += this.reader_RunWorkerCompleted;
            _reader.RunWorkerAsync(_memoryTypeNumber);
        }

        private void HandleWtriteMemoryCommand(object _memoryTypeNumber)
        {
            // Unlike the read path, this publishes no monitoring-disable event. writer_DoWork
            // instead polls the monitoring states for a short time before writing.
            _writer = new BackgroundWorker();
            _writer.DoWork += this.writer_DoWork;
            _writer.RunWorkerCompleted += this.writer_RunWorkerCompleted;
            _writer.RunWorkerAsync(_memoryTypeNumber);
        }

        private void HandleCopySWRToEEPROMCommand()
        {
            _loggerService.LogData("Copy SWR to EEPROM");
            _copySWRToEEPROMWorker = new BackgroundWorker();
            // The worker only queues a read of memory type 0 through HandleReadMemoryCommand. No
            // register is written to EEPROM here.
            _copySWRToEEPROMWorker.DoWork += this.copySWRToEEPROMWorker_DoWork;
            _copySWRToEEPROMWorker.RunWorkerCompleted += this.copySWRToEEPROMWorker_RunWorkerCompleted;
            _copySWRToEEPROMWorker.RunWorkerAsync();
        }

        private void HandleResetICCommand()
        {
            // The reset is not started here. The request is only recorded in
            // _communicationState.Task.
            _communicationState.Task = "ResetIC";
        }

        private void HandleRequestResetICEvent(string state)
        {
            // This presenter publishes "ResetICDone" when its own reset finishes. Returning early
            // on it keeps that notice from starting another reset.
            if (state == "ResetICDone")
                return;
            Console.WriteLine("FVP(HandleRequestResetICEvent)");

            // After monitoring stops, the reset also reads all memory again, unless the
            // calibration wizard is open.
            if (state == "Monitoring.Stopped" && !_communicationService.CalibrationWizardIsOpen)
            {
                ResetIC(true);
            }
            else
            {
                // Any other state resets the IC without reading memory again. ResetIC drops the
                // request if a reset is already running.
                ResetIC();
            }
        }

        private void HandleMeasChangeState(string obj)
        {
            // Module selection is locked while measurements run. Strings other than "Starting" and
            // "Stopping" change nothing.
            if (obj == "Starting")
            {
                Console.WriteLine("FVP(HandleMeasChangeState): starting");
                this.ViewModel.ModuleSelectEnabled = false;
            }
            else if (obj == "Stopping")
            {
                Console.WriteLine("FVP(HandleMeasChangeState): stopping");
                this.ViewModel.ModuleSelectEnabled = true;
            }
        }

        private void HandleMonitoringStateEvent(string state)
        {
            // Any state other than "Stop" counts as a start. For example, Stop, Stop, Start leaves
            // the counter at 1 and monitoring off. The second Start brings it to 0 and publishes
            // "enable".
            if (state == "Stop")
            {
                Console.WriteLine("FVP(HandleMonitoringStateEvent): stopping");
                // MonitoringDisabler counts nested stop requests. Monitoring is disabled on the
                // first stop and enabled again only when every stop has been matched by a start.
                if(this.ViewModel.MonitoringDisabler == 0)
                {
                    _eventAggregator.GetEvent<BackgroundMonitoringEvent>().Publish("disable");
                    Console.WriteLine("FVP(HandleMonitoringStateEvent): disable event");
                }
                this.ViewModel.MonitoringDisabler += 1;
            }
            else
            {
                Console.WriteLine("FVP(HandleMonitoringStateEvent): starting");
                this.ViewModel.MonitoringDisabler -= 1;
                if (this.ViewModel.MonitoringDisabler <= 0)
                {
                    _eventAggregator.GetEvent<BackgroundMonitoringEvent>().Publish("enable");
                    Console.WriteLine("FVP(HandleMonitoringStateEvent): enable event");
                }
            }
        }

        private void HandleInitialMemoryreadEvent(int nothing)
        {
            // The int argument is ignored, and every memory type is read. The completed handler
            // turns background monitoring on again whatever the read result.
            _reader = new BackgroundWorker();
            _reader.DoWork += this.readAllMemory_DoWork;
            _reader.RunWorkerCompleted += this.readAllMemory_RunWorkerCompleted;
            _reader.RunWorkerAsync();
        }

        /// <summary>
        /// PropertyChangedLock stops ViewModel_PropertyChanged from reacting while this method sets
        /// selections in bulk.
        /// </summary>
        private void HandleButtonAccessability(bool obj)
        {
            // The lock is set before any selection changes and cleared only at the end, so
            // restoring SelectedModuleIndex and the Vdd and comm indices below does not start a
            // reconnect.
            PropertyChangedLock = true;

            this.ViewModel.ConnectButtonEnabled = obj;
            this.ViewModel.IdentifyDeviceVisibilityState = "Collapsed";
            this.ViewModel.ConnectVisibilityState = "Visible";

            // The null check replaces the ConnectButtonEnabled value just set from obj. Without an
            // identified device every connection option is hidden and cleared.
            if (_communicationService.SelectedDevice is null) //not connected, device is not identified
            {
                this.ViewModel.ConnectButtonEnabled = false;
                this.ViewModel.ModuleSelectVisibilityState = "Collapsed";
                this.ViewModel.I2CanalogVisibility = "Collapsed";
                this.ViewModel.FourWireVisibility = false;
                this.ViewModel.PowerBothDevicesVisibility = false;
                this.ViewModel.IsI2CAnalogChecked = false;
                this.ViewModel.IsI2C4WireChecked = false;
            }
            else
            {
                this.ViewModel.ConnectButtonEnabled = true;
            }

            // Comm types, module, Vdd and interface options are refreshed only while an identified
            // device is not connected. While connected, only the Connect button is hidden.
            if (!_communicationService.IsConnected && _communicationService.SelectedDevice is not null) //device is identified
            {
                try
                {
                    this.ViewModel.CommTypes = _communicationService.SelectedDevice.Communication;
                    int selectedCommSetting = _manager.Settings.UserSettings.CommSettings.SelectedComm;

                    // A stored comm index outside the device's list is reset to 0 and saved again.
                    if (selectedCommSetting >= this.ViewModel.CommTypes.Count() || selectedCommSetting < 0)
                    {
                        selectedCommSetting = 0;
                        _manager.Settings.UserSettings.CommSettings.SelectedComm = selectedCommSetting;
                    }
                    this.ViewModel.SelectedCommType = selectedCommSetting;
                }
                catch(Exception ex) 
                {
                    Console.WriteLine(ex.ToString());
                }

                if (_communicationService.SelectedDevice.XmlDescription == "")
                {
                    this.ViewModel.IdentifyDeviceVisibilityState = "Visible";
                    this.ViewModel.ConnectVisibilityState = "Collapsed";
                }

                // The module selector appears only for a dual device. Its visibility then decides
                // which device-specific options below are shown.
                if (_communicationService.SelectedDevice.IsDual) // show toggle comboard button - IPS2550
                {
                    this.ViewModel.ModuleSelectVisibilityState = "Visible";
                }
                else
                {
                    this.ViewModel.ModuleSelectVisibilityState = "Collapsed";
                }

                // The saved module index is restored. With the lock set, this does not reconnect
                // or write the setting back.
                this.ViewModel.SelectedModuleIndex = _manager.Settings.UserSettings.CommSettings.SelectedDevice;

                // Hardware version 1.0.0 has a fixed supply, so Vdd index 1 is forced and
                // selection is disabled.
                if (_communicationService.SelectedDevice.HardwareVersion == "1.0.0") //vdd is fixed to 3.3v
                {
                    this.ViewModel.VddSelectIsEnabled = false;
                    this.ViewModel.SelectedVddIndex = 1; //3.3v
                    _manager.Settings.UserSettings.CommSettings.SelectedVdd = 1;
                }
                else
                {
                    this.ViewModel.VddSelectIsEnabled = true;
                    this.ViewModel.SelectedVddIndex = _manager.Settings.UserSettings.CommSettings.SelectedVdd;
                }

                // The device-specific options apply only when the module selector is visible.
                // Otherwise the output-pin I2C option is hidden for every device.
                if ((_manager.Settings.ConfigurationSettings.Device_IPS2550 == _manager.Settings.SessionSettings.DeviceName) && //IPS2550
                   this.ViewModel.ModuleSelectVisibilityState == "Visible")
                {
                    this.ViewModel.I2CanalogVisibility = "Visible";
                    this.ViewModel.PowerBothDevicesVisibility = true;
                }
                else if ((_manager.Settings.ConfigurationSettings.Device_RAA2P2551 == _manager.Settings.SessionSettings.DeviceName) && //RAA2P2551
                    this.ViewModel.ModuleSelectVisibilityState == "Visible")
                {
                    // For the Device_RAA2P2551 configuration, output-pin I2C is forced on and
                    // 4-wire mode off. Both controls are hidden so they cannot be changed, and Vdd
                    // index 1 is selected while the selector stays enabled.
                    this.ViewModel.IsI2CAnalogChecked = true;
                    this.ViewModel.IsI2C4WireChecked = false;
                    this.ViewModel.I2CanalogVisibility = "Collapsed";
                    this.ViewModel.FourWireVisibility = false;
                    this.ViewModel.PowerBothDevicesVisibility = true;
                    this.ViewModel.VddSelectIsEnabled = true;
                    this.ViewModel.SelectedVddIndex = 1; //3.3v
                }
                else
                {
                    this.ViewModel.I2CanalogVisibility = "Collapsed";
                }
            }
            else if (_communicationService.IsConnected)
            {
                this.ViewModel.ConnectVisibilityState = "Collapsed";
            }

            PropertyChangedLock = false;
        }

        private void HandleEnableAutoSWRWriteEvent(bool[] autoSWRWriteParameters)
        {
            // The payload must hold at least two elements, because index 1 is read even though its
            // value is discarded. The button visibility is recomputed at once.
            _autoSWRWriteEnabled = autoSWRWriteParameters[0];
            _ = autoSWRWriteParameters[1];
            this.DetermineVisibilityOfButtons();
        }

        private void HandleBoardMemoryChange(object sender, PropertyChangedEventArgs e)
        {
            string[] id = new string[] { "", "", "", "" };
            // The property name carries the change as comma-separated fields. Only a "Value,True"
            // change starts a single-register write, and the worker gets the other two fields.
            if (e.PropertyName.Contains(','))
            {
                // The split is limited to four fields, so any commas after the third go into the
                // last field. For example, "Value,True,A,0x4F" sends "A,0x4F" to
                // writeSingleRegisterWorker_DoWork, which takes 0x4F as the address.
                id = e.PropertyName.Split(new string[] { "," }, 4, StringSplitOptions.None);
                if (id[0] == "Value" && id[1] == "True")
                {
                    _writeSingleRegisterWorker = new BackgroundWorker();
                    _writeSingleRegisterWorker.DoWork += this.writeSingleRegisterWorker_DoWork;
                    _writeSingleRegisterWorker.RunWorkerAsync(id[2] + "," + id[3]);
                }
            }
        }

        private bool IdentifyDevice()
        {
            // _communicationService.SelectedDevice must be non-null here, because a confirmed
            // dialog writes its XmlDescription at once.
            OpenFileDialogResult dialogResult = _dialogService.ShowOpenFileDialog("Supported Files (*.xml or *.evk)|*.xml;*.evk", "Load Description File", 1);

            // A dismissed or cancelled dialog returns false. HandleIdentifyDeviceCommand then
            // shows its "Could not load" message for that case too.
            if (dialogResult.Result.HasValue)
            {
                if (dialogResult.Result.Value)
                {
                    _communicationService.SelectedDevice.XmlDescription = dialogResult.FileName;
                    // The description path is set before the call, because IdentifyDevice receives
                    // the device object that carries it.
                    bool result = _communicationService.IdentifyDevice(_communicationService.SelectedDevice, false);

                    if (result) //successful indentification
                    {
                        _loggerService.LogData(_communicationService.SelectedDevice.Name + " manually identified with " + dialogResult.FileName);
                        return result;
                    }
                    else //unsuccessful indentification
                    {
                        _loggerService.LogData("Could not manually identify " + _communicationService.SelectedDevice.Name + " with " + dialogResult.FileName);
                        // The path is cleared on failure. HandleButtonAccessability then shows
                        // Identify Device again instead of Connect.
                        _communicationService.SelectedDevice.XmlDescription = ""; //reset
                        return result;
                    }
                }
            }

            return false;
        }

        private bool Connect()
        {
            // A second connect while connected does nothing and reports failure to
            // HandleConnectCommand.
            if (_communicationService.IsConnected)
            {
                return false;
            }

            // NowConnectingEvent is published before the hardware connect. The compensation events
            // are then published whether or not the connect succeeded.
            _eventAggregator.GetEvent<NowConnectingEvent>().Publish("");
            bool connected = _zEvkitComm.Connect();

            if (_zEvkitComm.GetIsAnalogI2c() && _manager.Settings.UserSettings.CommSettings.IsCOSP_SINP) //manual debug mode
            {
                // In output-pin debug mode the stored session offsets are parsed as integers.
                // initializer_RunWorkerCompleted stores values such as "2500" or "-2500". A
                // non-numeric string would throw here.
                _eventAggregator.GetEvent<GetSinCompensationEvent>().Publish(int.Parse(_manager.Settings.SessionSettings.sinOffset));
                _eventAggregator.GetEvent<GetCosCompensationEvent>().Publish(int.Parse(_manager.Settings.SessionSettings.cosOffset));
                return connected;
            }
            else
            {
                _eventAggregator.GetEvent<GetSinCompensationEvent>().Publish(0);
                _eventAggregator.GetEvent<GetCosCompensationEvent>().Publish(0);
                return connected;
            }
        }

        /// <summary>
        /// Reads the memory types in order and stops at the first failure. The types after a failed
        /// one keep their old values.
        /// </summary>
        private bool ReadAllMemory()
        {
            // The loop index is the memory type number, which MemoryRead passes on to the hardware
            // as the type selector.
            for (int i = 0; i < _boardMemoryService.ReadFileMemoryTypes.Count; i++)
            {
                if (!this.MemoryRead(i))
                {
                    return false;
                }
            }

            // After a complete read, the AGC thresholds in FTP register 0x000F are checked. Lower
            // is bits 4:0 and upper is bits 9:5. For example, "0145" gives lower 5 and upper 10,
            // which passes, while "00AF" gives lower 15 and upper 5, which warns.
            if (_settingsService.CurrentSettings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2550)
            {
                // The AGC check runs on the FTP register at address 0x000F. It only warns, and the
                // read still counts as successful.
                var agcRange = _boardMemoryService.ReadFileMemoryTypes.Where(m => m.Name == "FTP").First().Registers.Where(r => r.Address == 0x000F).First();

                int lower = Int32.Parse(agcRange.Value, NumberStyles.HexNumber) & 0b11111;
                int upper = (Int32.Parse(agcRange.Value, NumberStyles.HexNumber) >> 5) & 0b11111;

                if (upper < lower)
                {
                    _dialogService.ShowMessageBox("The upper AGC threshold is lower than the lower threshold!", "AGC Thresholds mismatch",
                        DialogMessageBoxButton.OK);
                }
            }
            else if (_settingsService.CurrentSettings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_RAA2P2551)
            {
                // The same threshold check runs for the Device_RAA2P2551 configuration. First
                // throws if there is no FTP type or no register at 0x000F.
                var agcRange = _boardMemoryService.ReadFileMemoryTypes.Where(m => m.Name == "FTP").First().Registers.Where(r => r.Address == 0x000F).First();

                int lower = Int32.Parse(agcRange.Value, NumberStyles.HexNumber) & 0b11111;
                int upper = (Int32.Parse(agcRange.Value, NumberStyles.HexNumber) >> 5) & 0b11111;

                if (upper < lower)
                {
                    _dialogService.ShowMessageBox("The upper AGC threshold is lower than the lower threshold!", "AGC Thresholds mismatch", DialogMessageBoxButton.OK);
                }
            }

            return true;
        }

        /// <summary>
        /// Reads every register of one memory type under _memoryAccessLock and reports progress in percent. For
        /// example, register 5 of 20 reports "[25]".
        /// </summary>
        private bool MemoryRead(int intMemoryTypeNumber)
        {
            // The log line is written before the lock is taken, so it can appear while another
            // sequence still holds the lock.
            _loggerService.LogData("Memory read - " + _boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Name);

            lock (_memoryAccessLock)
            {
                ObservableCollection<RegisterViewModel> registers = _boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers;
                List<object> results = new List<object>();
                UInt32 memoryValue;
                int error;

                for (int i = 0; i < registers.Count; i++)
                {
                    error = 0;
                    // Write-only registers are not read. They are recorded as 0.
                    if (registers[i].WriteOnly == true)
                    {
                        memoryValue = 0;
                    }
                    else
                    {
                        // The read uses the register's own address with the memory type as
                        // selector. No ReadOffset is added here, unlike the verify read in
                        // MemoryWrite.
                        memoryValue = _zEvkitComm.ReadRegister((uint)intMemoryTypeNumber, registers[i].Address, out error);
                    }

                    if (error != 0)
                    {
                        // A failed read still publishes 100 so the progress display finishes. The
                        // results collected so far are dropped, and the registers keep their
                        // previous values.
                        _eventAggregator.GetEvent<ShowStatusMessageEvent>().Publish("[" + (100).ToString() + "]");
                        _loggerService.LogData("Memory read failed");
                        return false;
                    }
                    else
                    {
                        results.Add(memoryValue);
                    }

                    // Progress here is calculated before counting the current register, so the
                    // last step reports below 100, and the final 100 is published afterwards.
                    _eventAggregator.GetEvent<ShowStatusMessageEvent>().Publish("[" + ((int)((double)i / (double)registers.Count * 100)).ToString() + "]");
                }

                // The register values are copied in only after every read succeeded, so a failed
                // read leaves the previous values in place.
                if (registers.Count == results.Count)
                {
                    for (int i = 0; i < registers.Count; i++)
                    {
                        // Values are formatted as four uppercase hex digits, so 0xAF becomes
                        // "00AF". Value and MemoryValue end up equal, so every register shows as
                        // unchanged after a read.
                        registers.ElementAt(i).MemoryValue = ((UInt32)results[i]).ToString("X4");
                        registers.ElementAt(i).Value = registers.ElementAt(i).MemoryValue;
                    }

                    _eventAggregator.GetEvent<ShowStatusMessageEvent>().Publish("[" + (100).ToString() + "]");
                }
                else
                {
                    _eventAggregator.GetEvent<ShowStatusMessageEvent>().Publish("[" + (100).ToString() + "]");
                }

                // ReadClickEvent carries the memory type number and is published only after a
                // successful read.
                _eventAggregator.GetEvent<ReadClickEvent>().Publish(intMemoryTypeNumber);

                return true;
            }
        }

        /// <summary>
        /// Write all the registers belonging to the memory type
        /// </summary>
        /// <param name="intMemoryTypeNumber"></param>
        /// <returns>0:all ok, 2:error  - write verify mismatch</returns>

        private int MemoryWrite(int intMemoryTypeNumber)
        {
            // Type 0 is logged as EEPROM and every other type as SWR.
            _loggerService.LogData("Memory write - " + (intMemoryTypeNumber == 0 ? "EEPROM" : "SWR"));
            // 2 is kept as the return value for a verify mismatch. Write and readback failures
            // return 1 directly, and 0 is returned only after the loop and the AGC check finish.
            int returnValue = 2;

            lock (_memoryAccessLock)
            {
                UInt32 iterationMemoryAddressWrite;
                UInt32 iterationMemoryAddressRead;
                String returnedValue = "";
                String expectedValue = "";

                // Progress is published for every register, read-only ones included. Read-only
                // registers are then skipped entirely: they are not written, read back or updated.
                for (int i = 0; i < _boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers.Count; i++)
                {
                    // The progress value counts from i + 1, so the last register reports 100.
                    _eventAggregator.GetEvent<ShowStatusMessageEvent>().Publish("[" +
                                                                                   ((int)((float)(i + 1) /
                                                                                          _boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers.Count * 100)).ToString() +
                                                                                   "]");
                    if (_boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers[i].ReadOnly == false)
                    {
                        // The write and read addresses each add the memory type's own offset to
                        // the register address. For example, a WriteOffset of 0x40 and an address
                        // of 0x0F give a write address of 0x4F.
                        iterationMemoryAddressWrite =
                            _boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].WriteOffset +
                            _boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers[i].Address;

                        iterationMemoryAddressRead =
                            _boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].ReadOffset +
                            _boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers[i].Address;

                        Console.WriteLine("Writing of register: " + _boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers[i].Address.ToString("X2"));

                        // The system configuration register holds the I2C address. The new address
                        // is calculated and stored before the write, so the connection that
                        // follows uses it.
                        if (_boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers[i].Description.ToUpper().Contains("SYSTEM CONFIGURATION 1")) //changed i2c address
                        {
                            // The new address comes from the register's pending Value, not the
                            // chip's current value. It is stored for module 0 or module 1
                            // according to the selected module.
                            this.SetI2CAddress(intMemoryTypeNumber);
                            if (this.ViewModel.SelectedModuleIndex == 0)
                                _settingsService.CurrentSettings.UserSettings.CommSettings.I2CAddress = (byte)this.i2cAddressDec;
                            else
                                _settingsService.CurrentSettings.UserSettings.CommSettings.I2CAddress2 = (byte)this.i2cAddressDec;
                        }

                        // skip writing of an NVM register only if the value is unchanged read so we don't increase the number of written registers
                        if (intMemoryTypeNumber == 0 && _boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers[i].Value == _boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers[i].MemoryValue && i != 8 && i != 10)
                        {
                            Console.WriteLine("Skipped writing of NVM register: " + _boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers[i].Address.ToString("X2"));
                        }
                        else
                        {
                            // These are the values the two prompts below offer for an unconfigured
                            // timebase or upper limit.
                            string maximumFTF = "07FF";
                            string recommendedFTF = "00AF";

                            // A zero in register 8 prompts the user to program 00AF, and a zero in
                            // register 10 prompts for 07FF. If the user declines, 0000 is still
                            // written.
                            if(i == 8 && _boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers[i].Value == "0000")
                            {
                                if (_dialogService.ShowMessageBox("TX Frequency timebase not configured. Program default value?", "Write register",
                                    DialogMessageBoxButton.YesNo) == DialogMessageBoxResult.Yes)
                                {
                                    _boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers[i].Value = recommendedFTF;
                                    // Value is parsed as hex into a UInt16. A non-hex string or a
                                    // value above FFFF throws out of the worker, and
                                    // writer_RunWorkerCompleted then takes its error branch.
                                    if (!_zEvkitComm.WriteRegister((uint)intMemoryTypeNumber, iterationMemoryAddressWrite, UInt16.Parse(_boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers[i].Value, NumberStyles.HexNumber)))
                                    {
                                        _eventAggregator.GetEvent<ShowStatusMessageEvent>().Publish("[" + (100).ToString() + "]");
                                        _loggerService.LogData("Memory read failed");
                                        return 1;
                                    }
                                }
                                else
                                {
                                    _boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers[i].Value = "0000";
                                    if (!_zEvkitComm.WriteRegister((uint)intMemoryTypeNumber, iterationMemoryAddressWrite, UInt16.Parse(_boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers[i].Value, NumberStyles.HexNumber)))
                                    {
                                        _eventAggregator.GetEvent<ShowStatusMessageEvent>().Publish("[" + (100).ToString() + "]");
                                        _loggerService.LogData("Memory read failed");
                                        return 1;
                                    }
                                    Console.WriteLine("Skipped writing of NVM register: " + _boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers[i].Address.ToString("X2"));
                                }
                            }
                            else if (i == 10 && _boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers[i].Value == "0000")
                            {
                                if (_dialogService.ShowMessageBox("TX Frequency upper limit not configured. Program default value?", "Write register",
                                    DialogMessageBoxButton.YesNo) == DialogMessageBoxResult.Yes)
                                {
                                    _boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers[i].Value = maximumFTF;
                                    if (!_zEvkitComm.WriteRegister((uint)intMemoryTypeNumber, iterationMemoryAddressWrite, UInt16.Parse(_boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers[i].Value, NumberStyles.HexNumber)))
                                    {
                                        _eventAggregator.GetEvent<ShowStatusMessageEvent>().Publish("[" + (100).ToString() + "]");
                                        _loggerService.LogData("Memory read failed");
                                        return 1;
                                    }
                                }
                                else
                                {
                                    _boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers[i].Value = "0000";
                                    if (!_zEvkitComm.WriteRegister((uint)intMemoryTypeNumber, iterationMemoryAddressWrite, UInt16.Parse(_boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers[i].Value, NumberStyles.HexNumber)))
                                    {
                                        _eventAggregator.GetEvent<ShowStatusMessageEvent>().Publish("[" + (100).ToString() + "]");
                                        _loggerService.LogData("Memory read failed");
                                        return 1;
                                    }
                                    Console.WriteLine("Skipped writing of NVM register: " + _boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers[i].Address.ToString("X2"));
                                }
                            }
                            else if (!_zEvkitComm.WriteRegister((uint)intMemoryTypeNumber, iterationMemoryAddressWrite, UInt16.Parse(_boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers[i].Value, NumberStyles.HexNumber)))
                            {
                                _eventAggregator.GetEvent<ShowStatusMessageEvent>().Publish("[" + (100).ToString() + "]");
                                _loggerService.LogData("Memory read failed");
                                return 1;
                            }
                        }

                        // Write-only registers cannot be read back, so their shown and memory
                        // values are reset to 0000 instead of being verified.
                        if (_boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers[i].WriteOnly == true)
                        {
                            _boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers[i].MemoryValue =
                                _boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers[i].Value = "0000";
                        }
                        else
                        {
                            int error;
                            // The readback uses the read address, which can differ from the write
                            // address. It is formatted with X4, so the comparison below is against
                            // four uppercase hex digits.
                            returnedValue = _zEvkitComm.ReadRegister((uint)intMemoryTypeNumber, iterationMemoryAddressRead, out error).ToString("X4");
                            if (returnedValue.Contains("Error") || returnedValue.Contains("NACK") || error != 0)
                            {
                                _eventAggregator.GetEvent<ShowStatusMessageEvent>().Publish("[" + (100).ToString() + "]");
                                _loggerService.LogData("Memory read failed");
                                return 1;
                            }

                            expectedValue = _boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers[i].Value;

                            // The expected value is left-padded to 4 digits to match the X4
                            // readback, so "AF" is compared as "00AF".
                            while (expectedValue.Length < 4)
                            {
                                expectedValue = "0" + expectedValue;
                            }

                            // A readback mismatch stops the loop and returns 2. Registers after
                            // this one are not written.
                            if (returnedValue != expectedValue) // verify that what has been written is consistent
                            {
                                _messageService.ShowInformation(string.Format(_localizationService.GetResourceString("FunctionViewPresenter.WriteError.Message"),
                                    _boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers[i].Name), SeverityEnum.Medium, true);
                                _eventAggregator.GetEvent<ShowStatusMessageEvent>().Publish("[" + (100).ToString() + "]");
                                _loggerService.LogData("Memory read failed");
                                return returnValue;
                            }

                            // After a successful verify, MemoryValue matches the chip, so a later
                            // EEPROM write skips this register if Value is unchanged.
                            _boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers[i].MemoryValue =
                                _boardMemoryService.ReadFileMemoryTypes[intMemoryTypeNumber].Registers[i].Value;
                        }
                    }
                }

                // AGC range verification. The upper register of AGC range must be larger than the lower one.
                if (intMemoryTypeNumber == 1) //Write single SWR register is not making it through here.
                {
                    // For type 1 the AGC thresholds are checked in SRB register 0x004F, with the
                    // same bit split as the FTP check: lower bits 4:0, upper bits 9:5. A mismatch
                    // only warns, and the method still returns 0.
                    if (_settingsService.CurrentSettings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2550)
                    {
                        var agcRange = _boardMemoryService.ReadFileMemoryTypes.Where(m => m.Name == "SRB").First().Registers.Where(r => r.Address == 0x004F).First();

                        int lower = Int32.Parse(agcRange.Value, NumberStyles.HexNumber) & 0b11111;
                        int upper = (Int32.Parse(agcRange.Value, NumberStyles.HexNumber) >> 5) & 0b11111;

                        if (upper < lower) //upper < lower if fail
                        {
                            _dialogService.ShowMessageBox("The upper AGC threshold is lower than the lower threshold!", "AGC Thresholds mismatch",
                                DialogMessageBoxButton.OK);
                        }
                    }
                    else if (_settingsService.CurrentSettings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_RAA2P2551)
                    {
                        var agcRange = _boardMemoryService.ReadFileMemoryTypes.Where(m => m.Name == "SRB").First().Registers.Where(r => r.Address == 0x004F).First();

                        int lower = Int32.Parse(agcRange.Value, NumberStyles.HexNumber) & 0b11111;
                        int upper = (Int32.Parse(agcRange.Value, NumberStyles.HexNumber) >> 5) & 0b11111;

                        if (upper < lower)
                        {
                            _dialogService.ShowMessageBox("The upper AGC threshold is lower than the lower threshold!", "AGC Thresholds mismatch",
                                DialogMessageBoxButton.OK);
                        }
                    }
                }
            }
            returnValue = 0; //all ok

            return returnValue;
        }
        #endregion

        #region Private event handlers

        /// <summary>
        /// Connects on a worker thread. It initializes the interface, falls back to an I2C address
        /// scan, checks the product code and firmware version against the selected device,
        /// reconciles the supply voltage, and then reads all memory. The outcome goes in e.Result
        /// for initializer_RunWorkerCompleted.
        /// </summary>
        private void initializer_DoWork(object sender, DoWorkEventArgs e)
        {
            bool success = false;
            // The result starts as SUCCESS, and each check may overwrite it. The later steps run
            // only while it is still SUCCESS.
            e.Result = InitializationResults.SUCCESS;

            // For a manual board, module 0 is selected before initializing, whatever module index
            // is chosen.
            if (_communicationService.ConnectedDevice.Type == BoardType.IPS_manual)
            {
                _zEvkitComm.SelectModule(0, false); //always select first pin
            }

            // The connected device is marked dual only when both devices are powered.
            _communicationService.ConnectedDevice.IsDual = this.ViewModel.PowerBothDevices;
            bool bruteforceI2c = false;
            // The configured address is saved before anything else, because the scan below
            // overwrites the settings. It is put back on cancel or failure.
            byte tmpI2CAddress = (this.ViewModel.SelectedModuleIndex == 0) ? _settingsService.CurrentSettings.UserSettings.CommSettings.I2CAddress : _settingsService.CurrentSettings.UserSettings.CommSettings.I2CAddress2;
            byte foundI2CAddress = 0;

            // The first attempt uses the current selections and the saved address. Only the I2C
            // path below tries again. SPI or cJTAG failures go straight to INIT_FAIL.
            success = _zEvkitComm.Initialize(this.ViewModel.SelectedModuleIndex, this.ViewModel.SelectedCommType, this.ViewModel.SelectedVddIndex,
                this.ViewModel.PowerBothDevices, this.ViewModel.IsI2CAnalogChecked, this.ViewModel.IsI2C4WireChecked);

            if (!success)
            {
                if (this.ViewModel.CommTypes[this.ViewModel.SelectedCommType] == "I2C")
                {
                    string message = "The configured I2C address \"" + tmpI2CAddress  +
                        "\" might be incorrect.\nClick \"Yes\" to start address search or \"No\" to cancel the connection.";
                    // Answering No closes the interfaces and ends with CANCEL. The saved address
                    // was not changed yet, so nothing needs restoring.
                    if (_dialogService.ShowMessageBox(message, "No response from the device!", DialogMessageBoxButton.YesNo) == DialogMessageBoxResult.No)
                    {
                        _zEvkitComm.CloseInterfaces();
                        e.Result = InitializationResults.CANCEL;
                        return;
                    }
                    else
                    {
                        try
                        {
                            // The address is retried once at the same setting, after closing the
                            // interfaces and waiting 100 ms.
                            _zEvkitComm.CloseInterfaces();
                            Thread.Sleep(100);
                            success = _zEvkitComm.Initialize(this.ViewModel.SelectedModuleIndex, this.ViewModel.SelectedCommType, this.ViewModel.SelectedVddIndex,
                        this.ViewModel.PowerBothDevices, this.ViewModel.IsI2CAnalogChecked, this.ViewModel.IsI2C4WireChecked);
                        }
                        catch
                        {
                            e.Result = InitializationResults.UNKNOWN_FAIL;
                            return;
                        }

                        // This branch runs only if the retry at the configured address also
                        // failed. Module and Vdd selection stay disabled until the scan ends, so
                        // the settings it writes cannot change underneath it.
                        if(!success) // came back to initialize
                        {
                            this.ViewModel.ModuleSelectEnabled = false; //disable all comm devices
                            this.ViewModel.VddSelectIsEnabled = false;
                            try
                            {
                                Thread.Sleep(30);
                                _eventAggregator.GetEvent<SelectedDeviceEvent>().Publish(false); //disable device message on the GUI
                                bruteforceI2c = true;
                                // This scans addresses 0x01 to 0x8C and stops at the first one
                                // that initializes. Each try closes the interfaces first and
                                // writes the candidate into the settings, because Initialize reads
                                // the address from there.
                                for (byte i = 0x01; i <= 0x8c; i++)
                                {
                                    _zEvkitComm.CloseInterfaces();
                                    Thread.Sleep(100);

                                    if (this.ViewModel.SelectedModuleIndex == 0)
                                    {
                                        _settingsService.CurrentSettings.UserSettings.CommSettings.I2CAddress = i;
                                    }
                                    else
                                    {
                                        _settingsService.CurrentSettings.UserSettings.CommSettings.I2CAddress2 = i;
                                    }

                                    success = _zEvkitComm.Initialize(this.ViewModel.SelectedModuleIndex, this.ViewModel.SelectedCommType, this.ViewModel.SelectedVddIndex,
                                    this.ViewModel.PowerBothDevices, this.ViewModel.IsI2CAnalogChecked, this.ViewModel.IsI2C4WireChecked);

                                    if (success)
                                    {
                                        // Parity gives the pin state. For example, 24 is even and
                                        // sets the pin high, and 17 is odd and sets it low. These
                                        // match the addresses SetI2CAddress produces for each pin
                                        // state.
                                        foundI2CAddress = i;
                                        // The found address's parity sets the ADDR pin state that
                                        // SetI2CAddress later uses to rebuild the address.
                                        if (foundI2CAddress % 2 == 0)
                                        {
                                            _manager.Settings.UserSettings.CommSettings.IsADDRpinStateHigh = true;
                                        }
                                        else
                                        {
                                            _manager.Settings.UserSettings.CommSettings.IsADDRpinStateHigh = false;
                                        }
                                        break;
                                    }
                                }
                                // The device message is enabled again after the scan, whether or
                                // not an address was found. An exception skips this line and ends
                                // in UNKNOWN_FAIL.
                                _eventAggregator.GetEvent<SelectedDeviceEvent>().Publish(true);
                            }
                            catch
                            {
                                e.Result = InitializationResults.UNKNOWN_FAIL;
                                return;
                            }
                        }
                    }
                }
                // This re-enables the selectors on every failure path, including after a scan that
                // finds nothing.
                this.ViewModel.ModuleSelectEnabled = true;
                this.ViewModel.VddSelectIsEnabled = true;
            }

            if (success)
            {
                try
                {
                    if (this.ViewModel.CommTypes[this.ViewModel.SelectedCommType] == "I2C")
                    {
                        if (bruteforceI2c == true) //bruteforce I2C
                        {
                            // Addresses appear in decimal because byte values are concatenated
                            // into the string. For example, a scan hit at 0x11 reads as "17".
                            string message = "Device found at address \"" + foundI2CAddress + "\" instead of the configured address \"" + tmpI2CAddress
                                 + "\".\nClick \"OK\" to use address \"" + foundI2CAddress +
                                 "\" or \"Cancel\" to cancel the connection.";
                            if (_dialogService.ShowMessageBox(message, "Connection address mismatch", DialogMessageBoxButton.OKCancel)
                                == DialogMessageBoxResult.Cancel)
                            {
                                if (this.ViewModel.SelectedModuleIndex == 0)
                                {
                                    // On cancel, the configured address is restored before
                                    // closing, so the next connect uses the original settings.
                                    _settingsService.CurrentSettings.UserSettings.CommSettings.I2CAddress = tmpI2CAddress;
                                }
                                else
                                {
                                    _settingsService.CurrentSettings.UserSettings.CommSettings.I2CAddress2 = tmpI2CAddress;
                                }
                                _zEvkitComm.CloseInterfaces(); // Come back to original deivce configuration - connect wouldn't recooect with correct settings(originals) if I2C connect changed
                                e.Result = InitializationResults.CANCEL;
                                return;
                            }
                        }
                    }
                    int errorStatus = 0;
                    uint productIdCode = 0;

                    // The product code is read only over I2C or cJTAG. Over SPI productIdCode
                    // stays 0, and the revision checks below then change nothing unless the device
                    // is the one named in the 0x0 branch.
                    if (this.ViewModel.CommTypes[this.ViewModel.SelectedCommType] == "I2C")
                    {
                        // Register 0x73 of memory type 2 holds the product identification code.
                        // Over cJTAG the read is padded with pauses before and after.
                        productIdCode = _zEvkitComm.ReadRegister(2, 0x73, out errorStatus);
                    }
                    else if(this.ViewModel.CommTypes[this.ViewModel.SelectedCommType] == "cJTAG")
                    {
                        Thread.Sleep(50);
                        productIdCode = _zEvkitComm.ReadRegister(2, 0x73, out errorStatus);
                        Thread.Sleep(50);
                    }

                    // Codes 0x10 and 0x11 both map to revision 0x10, and 0x0 keeps revision 0.
                    // Either way the description file is loaded again so the register layout
                    // matches the revision.
                    if (productIdCode == 0x10 || productIdCode == 0x11) //RAA2P2551
                    {
                        if (_communicationService.ConnectedDevice.Name == "RAA2P2551")
                        {
                            _communicationService.ProductRevision = 0x10; //See address 0x73 bit 3:0 for this - 0.0, 0.1 - 0x0 and reserved - 0x10
                            // The description file is loaded again so the register layout matches
                            // the revision just set.
                            _boardMemoryService.ReadTextFile(_communicationService.SelectedDevice.XmlDescription); //reinitializing register file according to revision
                        }
                    }
                    else if (productIdCode == 0x0 && _communicationService.ConnectedDevice.Name == "RAA2P2551") //ES sample
                    {

                        _communicationService.ProductRevision = productIdCode; //previous product revision
                        _boardMemoryService.ReadTextFile(_communicationService.SelectedDevice.XmlDescription); //reinitializing register file according to revision
                    }

                    int errorStatus2 = 0;
                    uint fwVersion = 0;
                    Thread.Sleep(50);
                    // The firmware code is read from register 0x19 of memory type 0, with 50 ms
                    // pauses around the read.
                    fwVersion = _zEvkitComm.ReadRegister(0, 0x19, out errorStatus2);
                    Thread.Sleep(50);

                    // A failed firmware read gets one slow retry: close the interfaces, wait,
                    // reinitialize, and read again.
                    if(errorStatus2 != 0)
                    {
                       Thread.Sleep(1000);
                       _zEvkitComm.CloseInterfaces();
                       Thread.Sleep(500);
                       success = _zEvkitComm.Initialize(this.ViewModel.SelectedModuleIndex, this.ViewModel.SelectedCommType, this.ViewModel.SelectedVddIndex,
                      this.ViewModel.PowerBothDevices, this.ViewModel.IsI2CAnalogChecked, false);
                       Thread.Sleep(500);
                       fwVersion = _zEvkitComm.ReadRegister(0, 0x19, out errorStatus2);
                       Thread.Sleep(500);
                    }

                    // Set only by the device-swap probe below. It turns a reply from the other
                    // device family into WRONG_DEVICE.
                    bool wrongDevice = false;

                    // On IPS2200, a failed read may mean the integrity-check setting differs from
                    // the chip's. This retries once with the setting inverted, then inverts it
                    // back so the stored setting stays unchanged.
                    if (errorStatus2 != 0 && _settingsService.CurrentSettings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2200) //IPS2200
                    {
                        // The IntegrityCheck setting is inverted only for this one Initialize and
                        // read, then inverted back, so the stored setting ends as it began.
                        _zEvkitComm.CloseInterfaces();
                        Thread.Sleep(30);
                        this.invertIntegrity();
                        success = _zEvkitComm.Initialize(this.ViewModel.SelectedModuleIndex, this.ViewModel.SelectedCommType, this.ViewModel.SelectedVddIndex,
                        this.ViewModel.PowerBothDevices, this.ViewModel.IsI2CAnalogChecked, false);
                        Thread.Sleep(20);
                        fwVersion = _zEvkitComm.ReadRegister(0, 0x19, out errorStatus2);
                        this.invertIntegrity();

                        if (errorStatus2 == 0)
                        {
                            _dialogService.ShowMessageBox("To connect apply the same Integrity Check as the IC setting!", "Integrity Check mismatch", DialogMessageBoxButton.OK);
                            _zEvkitComm.CloseInterfaces(); // Come back to original deivce configuration - connect wouldn't recooect with correct settings(originals) if I2C connect changed
                            e.Result = InitializationResults.CANCEL;
                            return;
                        }
                    }

                    // A zero firmware value over I2C can mean the other device family is attached.
                    // This probes under the swapped device name, then swaps the name back, so the
                    // session device name is unchanged afterwards.
                    if (errorStatus2 == 0 && fwVersion == 0 && this.ViewModel.CommTypes[this.ViewModel.SelectedCommType] == "I2C")
                    {
                        // The probe closes and reinitializes under the other device name, reads
                        // 0x19, then closes and restores the name. If the probe does not identify
                        // the other family, the interfaces are reopened and 0x19 read again under
                        // the original name.
                        Thread.Sleep(10);
                        _zEvkitComm.CloseInterfaces();
                        this.swapDevices();
                        Thread.Sleep(10);
                        success = _zEvkitComm.Initialize(this.ViewModel.SelectedModuleIndex, this.ViewModel.SelectedCommType, this.ViewModel.SelectedVddIndex,
                        this.ViewModel.PowerBothDevices, this.ViewModel.IsI2CAnalogChecked, false);
                        Thread.Sleep(10);
                        fwVersion = _zEvkitComm.ReadRegister(0, 0x19, out errorStatus2);
                        // THE TIME SEEMS TO BE CRITICAL
                        Thread.Sleep(10);
                        _zEvkitComm.CloseInterfaces();
                        Thread.Sleep(10);
                        this.swapDevices();

                        // While the name was swapped, the probe found 0x16 or 0x19, which ends the
                        // connection as WRONG_DEVICE.
                        if (errorStatus2 == 0 && (fwVersion == 0x16 || fwVersion == 0x19))
                        {//IPS2550
                            wrongDevice = true;
                        }
                        else
                        {
                            Thread.Sleep(10);
                            success = _zEvkitComm.Initialize(this.ViewModel.SelectedModuleIndex, this.ViewModel.SelectedCommType, this.ViewModel.SelectedVddIndex,
                            this.ViewModel.PowerBothDevices, this.ViewModel.IsI2CAnalogChecked, false);
                            Thread.Sleep(10);
                            fwVersion = _zEvkitComm.ReadRegister(0, 0x19, out errorStatus2);
                            Thread.Sleep(10);
                        }
                    }

                    // The device message is enabled again before any later failure, so the GUI
                    // does not stay in the scan state.
                    _eventAggregator.GetEvent<SelectedDeviceEvent>().Publish(true);

                    if (wrongDevice)
                    {
                        e.Result = InitializationResults.WRONG_DEVICE;
                        return;
                    }

                    // if can not reach device or device can not be identified
                    if (errorStatus2 != 0)
                    {
                        e.Result = InitializationResults.WRONG_DEVICE;
                        return;
                    }

                    //Identfiy which sensor 1 or 2
                    fwVersion = fwVersion & 0x7f;

                    if (fwVersion == 0)
                    {
                        // The session name is mapped to a display name for the message. Any
                        // session name other than the first two listed gets the third display
                        // name.
                        string thisDevice = _manager.Settings.SessionSettings.DeviceName == "IPS25X" ? "IPS2550" : _manager.Settings.SessionSettings.DeviceName == "IPS251" ? "RAA2P2551" : "IPS2200";
                        string anotherDevice = _manager.Settings.SessionSettings.DeviceName == "IPS25X" ? "IPS2200" : "IPS2550";
                        string message = "The Product Identification Code is not correct for " + thisDevice + ". If an " + anotherDevice + " is connected" +
                            ", use the " + anotherDevice +
                            "STKIT Application. If an " + thisDevice + " Engineering Sample is used, click \"OK\". Connect anyway?";
                        // Answering OK accepts a code of 0 and continues, and the product-code
                        // check below also lets 0 pass. Answering Cancel ends as WRONG_DEVICE.
                        if (_dialogService.ShowMessageBox(message, "Product Identification Code mismatch", DialogMessageBoxButton.OKCancel)
                            == DialogMessageBoxResult.Cancel)
                        {
                            _zEvkitComm.CloseInterfaces(); // Come back to original deivce configuration - connect wouldn't recooect with correct settings(originals) if I2C connect changed
                            e.Result = InitializationResults.WRONG_DEVICE;
                            return;
                        }
                    }

                    // The product-code check is skipped over cJTAG. A code of 0 was already
                    // accepted or rejected by the dialog above.
                    if (this.ViewModel.CommTypes[this.ViewModel.SelectedCommType] != "cJTAG")
                    {
                        // IPS2250: If fwVersion is different to 22, wring device, and the same for 25,26 and 51
                        bool IPS22_wrongs = (fwVersion != 0x16) && (_manager.Settings.SessionSettings.DeviceName == "IPS22X");
                        bool IPS25_wrongs = ((fwVersion != 0x19) && (fwVersion != 0x1a)) && (_manager.Settings.SessionSettings.DeviceName == "IPS25X");
                        bool IPS251_wrongs = ((fwVersion != 0x33)) && (_manager.Settings.SessionSettings.DeviceName == "IPS251");

                        if (fwVersion != 0 && (IPS22_wrongs || IPS25_wrongs || IPS251_wrongs))
                        {
                            e.Result = InitializationResults.WRONG_DEVICE;
                            return;
                        }
                    }

                    // The Vdd register is read from memory type 1, at 0x21 or 0x41 by device. For
                    // the Device_RAA2P2551 configuration nothing is read, so vdd_tmp stays 0. Any
                    // other device name throws, and the catch below turns that into UNKNOWN_FAIL.
                    uint vdd_tmp = 0;
                    if (_settingsService.CurrentSettings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2200)
                    {
                        vdd_tmp = _zEvkitComm.ReadRegister(1, 0x21, out errorStatus2); //address for IPS2200
                    }
                    else if (_settingsService.CurrentSettings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2550)
                    {
                        vdd_tmp = _zEvkitComm.ReadRegister(1, 0x41, out errorStatus2); //address for IPS2550
                    }
                    else if (_settingsService.CurrentSettings.SessionSettings.DeviceName != _manager.Settings.ConfigurationSettings.Device_RAA2P2551)
                    {
                        throw new System.Exception("Unsupported device type");
                    }

                    if (errorStatus2 == 0)
                    {
                        // Bit 0 of the Vdd register is compared with the selected Vdd index. The
                        // XOR is 1 only when they differ.
                        if (((vdd_tmp & 0x01) ^ ViewModel.SelectedVddIndex) == 1)
                        {
                            var dialogResult = _dialogService.ShowMessageBox("The sensor IC is programmed for a voltage of 3,3V (Or 5V).\n\nPress \"Yes\" to switch the comboard sensor supply voltage to 3,3V (or 5V).\n"
                                + "Press \"No\" to keep the selected comboard sensor supply voltage.\nPress \"Cancel\" to cancel the connection.",
                                "Supply voltage mismatch", DialogMessageBoxButton.YesNoCancel);

                            if (dialogResult == DialogMessageBoxResult.Yes)
                            {
                                // The value CloseInterfaces returns is overwritten by the
                                // Initialize result below, so only the reinitialize decides
                                // INIT_FAIL.
                                success = _zEvkitComm.CloseInterfaces();
                                // Flips the index between 0 and 1, so 1 becomes 0 and 0 becomes 1.
                                // The dispatcher is needed because the view model is bound to the
                                // UI and this code runs on a worker thread.
                                Application.Current.Dispatcher.Invoke(() => { ViewModel.SelectedVddIndex = ~ViewModel.SelectedVddIndex & 0x1; });
                                success = _zEvkitComm.Initialize(this.ViewModel.SelectedModuleIndex, this.ViewModel.SelectedCommType, this.ViewModel.SelectedVddIndex,
                               this.ViewModel.PowerBothDevices, this.ViewModel.IsI2CAnalogChecked, false);

                                if (!success)
                                {
                                    e.Result = InitializationResults.INIT_FAIL;
                                }
                            }
                            else if (dialogResult == DialogMessageBoxResult.Cancel)
                            {
                                // Choosing No leaves the result at SUCCESS, so the connection
                                // continues with the comboard's own voltage.
                                e.Result = InitializationResults.CANCEL;
                            }
                        }
                    }
                    else
                    {
                        // The Vdd register read failed, so the connection stops before the full
                        // memory read.
                        e.Result = InitializationResults.MEMORY_READ_FAIL;
                    }
                }
                catch
                {
                    // Any exception from the reads, dialogs or the unsupported-device throw ends
                    // here as UNKNOWN_FAIL. The steps after this block then skip the memory read.
                    e.Result = InitializationResults.UNKNOWN_FAIL;
                }

                // Register writes and the full memory read run only when every earlier check left
                // the result at SUCCESS.
                if ((InitializationResults)e.Result == InitializationResults.SUCCESS)
                {
                    // These register writes to memory type 2 come before the memory read, and the
                    // reset sequence repeats them.
                    _zEvkitComm.WriteRegister(2, 0x68, 0x40);
                    _zEvkitComm.WriteRegister(2, 0x69, 0x100);
                    // A failed read sets MEMORY_READ_FAIL, but the device-specific steps below
                    // still run.
                    success = this.ReadAllMemory();

                    if (!success)
                    {
                        e.Result = InitializationResults.MEMORY_READ_FAIL;
                    }

                    if (this.ViewModel.CommTypes[this.ViewModel.SelectedCommType] == "SPI") // delete dummy SPI device
                {
                        // Over SPI, if every register in the first two memory types reads 07FF,
                        // this is treated as no device responding, and the read counts as a
                        // failure.
                        bool correct = true;
                        foreach (RegisterViewModel register in _boardMemoryService.ReadFileMemoryTypes[0].Registers)
                        {
                            if (register.Value != "07FF") // different than after reset
                            {
                                correct = false;
                                break;
                            }
                        }
                        if (correct == true)
                        {
                            foreach (RegisterViewModel register in _boardMemoryService.ReadFileMemoryTypes[1].Registers)
                            {
                                if (register.Value != "07FF") // different than after reset
                                {
                                    correct = false;
                                    break;
                                }
                            }
                        }
                        if (correct == true)
                        {
                            e.Result = InitializationResults.MEMORY_READ_FAIL;
                        }
                    }

                    // The interface is reopened with the 4-wire flag after the full read.
                    // Everything from here is outside the try, so an exception reaches the
                    // completed handler as e.Error, which treats it as UNKNOWN_FAIL.
                    if (_settingsService.CurrentSettings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2550)
                    {
                        _zEvkitComm.CloseInterfaces();
                        Thread.Sleep(100);
                        success = _zEvkitComm.Initialize(this.ViewModel.SelectedModuleIndex, this.ViewModel.SelectedCommType, this.ViewModel.SelectedVddIndex,
                      this.ViewModel.PowerBothDevices, this.ViewModel.IsI2CAnalogChecked, this.ViewModel.IsI2C4WireChecked);

                        // Each IPS2550 register set gets a hook on its ana_prgm_dis bit, so
                        // enabling that bit over the output-pin interface is caught and undone.
                        _boardMemoryService.ReadFileMemoryTypes[0].Registers.FirstOrDefault().
                          RegisterBits.FirstOrDefault(ib => ib.Name == "ana_prgm_dis").PropertyChanged += new PropertyChangedEventHandler(HandleAnaPrgmDisChanged);

                        // The first register of each of the first two memory types must have an
                        // "ana_prgm_dis" bit. Otherwise FirstOrDefault returns null and the
                        // subscription throws.
                        _boardMemoryService.ReadFileMemoryTypes[1].Registers.FirstOrDefault().
                        RegisterBits.FirstOrDefault(ib => ib.Name == "ana_prgm_dis").PropertyChanged += new PropertyChangedEventHandler(HandleAnaPrgmDisChanged);
                    }
                    else if (_settingsService.CurrentSettings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_RAA2P2551)
                    {
                        int errorStatus3 = 0;
                        // Bit 1 is taken as (value & 0x02) >> 1. For example, a value of 0x0003
                        // gives 1 and reopens the interfaces when output-pin I2C is selected.
                        UInt32 dataReceived = _zEvkitComm.ReadRegister(0, 0x00, out errorStatus3);
                        // On RAA2P2551, if bit 1 of register 0 is set while connected over the
                        // output pins, the interfaces are reopened.
                        if (((dataReceived & 0x02) >> 1) == 0x01 && this.ViewModel.IsI2CAnalogChecked)
                        {
                            _zEvkitComm.CloseInterfaces();
                            Thread.Sleep(100);
                            success = _zEvkitComm.Initialize(this.ViewModel.SelectedModuleIndex, this.ViewModel.SelectedCommType, this.ViewModel.SelectedVddIndex,
                          this.ViewModel.PowerBothDevices, this.ViewModel.IsI2CAnalogChecked, this.ViewModel.IsI2C4WireChecked);
                        }
                    }
                }
            }
            else
            {
                // Initialization failed, so the address the scan overwrote is put back. A failed
                // connect then leaves the user's configured address unchanged.
                if (this.ViewModel.SelectedModuleIndex == 0)
                {
                    _settingsService.CurrentSettings.UserSettings.CommSettings.I2CAddress = tmpI2CAddress;
                }
                else
                {
                    _settingsService.CurrentSettings.UserSettings.CommSettings.I2CAddress2 = tmpI2CAddress;
                }

                    
                // Every initialization failure ends as INIT_FAIL, which the completed handler
                // reports with its generic no-address message.
                e.Result = InitializationResults.INIT_FAIL;
            }
        }

        /// <summary>
        /// Writes i2cSubSlaveAddressDec and i2cAddressDec as fields instead of returning a value.
        /// It reads the pending Value of the first register whose description contains the text,
        /// and First throws if none does.
        /// </summary>
        private void SetI2CAddress(int memoryTypeNum)
        {
            // Only memory types 0 and 1 hold the system configuration register. For any other type
            // the address fields keep their previous values.
            if (memoryTypeNum > 1)
                return;

            int systemConfigReg = Int32.Parse(_boardMemoryService.ReadFileMemoryTypes[memoryTypeNum].Registers.First(r => r.Description.ToUpper().Contains("SYSTEM CONFIGURATION 1")).Value, NumberStyles.HexNumber);

            // Bits 7:4 of the system configuration register hold the sub-slave field, so a value
            // of 0x0031 gives a field of 3.
            i2cSubSlaveAddressDec = (systemConfigReg & 0xF0) >> 4;
            // The pin state is the one saved by the address scan in initializer_DoWork, or an
            // earlier value.
            bool isAddressPinHigh = _manager.Settings.UserSettings.CommSettings.IsADDRpinStateHigh;

            // Bit 0 of the register selects between the two address formulas below.
            if ((systemConfigReg & 0x01) == 0)
            {
                // Sign bit clear: the address is the sub-slave field times 8, so a field of 3
                // gives 24.
                i2cAddressDec = i2cSubSlaveAddressDec * 8;
            }
            else //sign_2adres == 1
            {
                // Sign bit set: the ADDR pin state decides the low address bit. A high pin always
                // gives an even multiple of 8, so a field of 2 gives (2+1)*8 = 24 and a field of 3
                // gives 3*8 = 24.
                if (isAddressPinHigh)
                {
                    if (i2cSubSlaveAddressDec % 2 == 0)
                    {
                        i2cAddressDec = (i2cSubSlaveAddressDec + 1) * 8;
                    }
                    else
                    {
                        i2cAddressDec = i2cSubSlaveAddressDec * 8;
                    }
                }
                else
                {
                    // A low pin gives an odd address one above a multiple of 8, so a field of 2
                    // gives 2*8+1 = 17 and a field of 3 gives (3-1)*8+1 = 17.
                    if (i2cSubSlaveAddressDec % 2 == 0)
                    {
                        i2cAddressDec = i2cSubSlaveAddressDec * 8 + 1;
                    }
                    else
                    {
                        i2cAddressDec = (i2cSubSlaveAddressDec - 1) * 8 + 1;
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the session device name between two configured names. The Device_IPS2200 name
        /// becomes the Device_IPS2550 name, and any other name becomes the Device_IPS2200 name.
        /// </summary>
        private void swapDevices()
        {
            if (_settingsService.CurrentSettings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2200)
            {
                _settingsService.CurrentSettings.SessionSettings.DeviceName = _manager.Settings.ConfigurationSettings.Device_IPS2550;
            }
            else
            {
                _settingsService.CurrentSettings.SessionSettings.DeviceName = _manager.Settings.ConfigurationSettings.Device_IPS2200;
            }
        }

        /// <summary>
        /// It is called in pairs around a single Initialize and read, so the setting ends where it
        /// started.
        /// </summary>
        private void invertIntegrity()
        {
            _settingsService.CurrentSettings.UserSettings.CommSettings.IntegrityCheck = !_settingsService.CurrentSettings.UserSettings.CommSettings.IntegrityCheck;
        }

        private void initializer_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // If initializer_DoWork threw, e.Result cannot be read, so the outcome is treated
            // as UNKNOWN_FAIL.
            InitializationResults result = e.Error != null ? InitializationResults.UNKNOWN_FAIL : (InitializationResults)e.Result;
            if (result == InitializationResults.SUCCESS) //Initializer thread set
            {
                this.ViewModel.IsConnected = true;
                this.ViewModel.IsDisconnected = false;
                this.ViewModel.ConnectVisibilityState = "Collapsed";
                this.ViewModel.DisconnectVisibilityState = "Visible";

                if (_boardMemoryService.IsDualModule)
                {
                    this.ViewModel.ModuleSelectVisibilityState = "Visible";
                }

                // The view model gets the memory service's own collection, so register changes
                // made by MemoryRead and MemoryWrite are shown directly.
                this.ViewModel.MemoryType = _boardMemoryService.ReadFileMemoryTypes;
                this.DetermineVisibilityOfButtons();

                // Register and SFR read
                this.delegateMemoryTypeRead = new DelegateCommand<object>(this.HandleReadMemoryCommand);
                for (int i = 0; i < this.ViewModel.MemoryType.Count; i++)
                {
                    this.ViewModel.MemoryType.ElementAt(i).Read = this.delegateMemoryTypeRead;
                }

                // Register and SFR write
                this.delegateMemoryTypeWrite = new DelegateCommand<object>(this.HandleWtriteMemoryCommand);
                for (int i = 0; i < this.ViewModel.MemoryType.Count; i++)
                {
                    this.ViewModel.MemoryType.ElementAt(i).Write = this.delegateMemoryTypeWrite;

                    if (this.ViewModel.MemoryType.ElementAt(i).Name == "NVM")
                    {
                        // The suffix is appended to the label's current text, so the label depends
                        // on what it held before.
                        this.ViewModel.MemoryType.ElementAt(i).ButtonWriteContent += " + Reset";
                    }
                }

                // When COSP/SINP debug mode is used over the output pins, the offsets are set to
                // ±2500, negative in 4-wire mode. In every other case they are 0.
                if (_zEvkitComm.GetIsAnalogI2c() && _manager.Settings.UserSettings.CommSettings.IsCOSP_SINP) //manual debug mode
                {
                    if (this.ViewModel.IsI2C4WireChecked == true)
                    {
                        _manager.Settings.SessionSettings.sinOffset = "-2500";
                        _manager.Settings.SessionSettings.cosOffset = "-2500";
                    }
                    else
                    {
                        _manager.Settings.SessionSettings.sinOffset = "2500";
                        _manager.Settings.SessionSettings.cosOffset = "2500";
                    }
                }
                else
                {
                    _manager.Settings.SessionSettings.sinOffset = "0";
                    _manager.Settings.SessionSettings.cosOffset = "0";
                }

                // ConnectEvent is published before monitoring is turned on, so listeners see the
                // connected state before the first monitoring cycle.
                _eventAggregator.GetEvent<ConnectEvent>().Publish("connect");
                _eventAggregator.GetEvent<BackgroundMonitoringEvent>().Publish("enable");
                this.ViewModel.ConnectButtonEnabled = true;
                this.ViewModel.CanExecuteCommands = true;

                if (this.ViewModel.IsI2CAnalogChecked)
                {
                    int error = 0;
                    // The outbuf warning needs a successful read of register 0x4C in memory type
                    // 1. If the read fails, nothing is shown.
                    uint data_out_fail = _zEvkitComm.ReadRegister(1, 0x4c, out error);
                    if (error == 0)
                    {
                        int outbuf_vcm_fail = 4;
                        // Bit 4 of register 0x4C in memory type 1 is outbuf_vcm_fail. Over the
                        // output pins it only produces a warning.
                        if ((data_out_fail & (1 << outbuf_vcm_fail)) != 0)
                        {
                            _messageService.ShowInformation("Sensor output signals might not be available when connected over the output pins and outbuf_vcm_fail is activated.",
                                SeverityEnum.Medium, false);
                        }
                    }
                }
            }
            else
            {
                _loggerService.WriteDashes();

                // CANCEL covers every cancel path in initializer_DoWork. MEMORY_READ_FAIL over
                // cJTAG, INIT_FAIL and UNKNOWN_FAIL all get the last, generic message.
                if (result == InitializationResults.CANCEL)
                {
                    _messageService.ShowInformation("Initialization canceled from VDD mismatch dialog.", SeverityEnum.Low, false);
                }
                else if (result == InitializationResults.MEMORY_READ_FAIL && this.ViewModel.CommTypes[this.ViewModel.SelectedCommType] == "I2C")
                {
                    _messageService.ShowInformation(_localizationService.GetResourceString("FunctionViewPresenter.InitError.Message")
                        + "\nMake sure the sensor is configured for I2C and make sure that the I2C address is correct. Default I2C address = 24.", SeverityEnum.Medium, true);
                }
                else if (result == InitializationResults.MEMORY_READ_FAIL && this.ViewModel.CommTypes[this.ViewModel.SelectedCommType] == "SPI")
                {
                    _messageService.ShowInformation(_localizationService.GetResourceString("FunctionViewPresenter.InitError.Message")
                        + "\nNo response from the device", SeverityEnum.Medium, true);
                }
                else if (result == InitializationResults.WRONG_DEVICE)
                {
                    // The session name is mapped to the display name of the device expected for
                    // it, and that name is shown in the message.
                    string anotherDevice = _manager.Settings.SessionSettings.DeviceName == "IPS25X" ? "IPS2550" : _manager.Settings.SessionSettings.DeviceName == "IPS251" ? "RAA2P2551" : "IPS2200";
                    _messageService.ShowInformation("You have connected the wrong device please connect " + anotherDevice + "!", SeverityEnum.Medium, true);
                }
                else
                {
                    _messageService.ShowInformation("No valid I2C address found!\nPlease check the cable between the IPS-comm board and the sensor IC!", SeverityEnum.Medium, true);
                }

                _loggerService.WriteDashes();
                // Failures end with the same disconnect as the button, which resets the UI and the
                // memory-type list.
                this.HandleDisconnectCommand();
            }
        }

        /// <summary>
        /// Does the same as initializer_RunWorkerCompleted, but without the offset and outbuf
        /// checks, and with a generic message for the other failure results.
        /// </summary>
        private void initializer_RunWorkerCompletedResetIC(object sender, RunWorkerCompletedEventArgs e)
        {
            InitializationResults result = (InitializationResults)e.Result;
            if (result == InitializationResults.SUCCESS) //Initializer thread set
            {
                this.ViewModel.IsConnected = true;
                this.ViewModel.IsDisconnected = false;
                this.ViewModel.ConnectVisibilityState = "Collapsed";
                this.ViewModel.DisconnectVisibilityState = "Visible";

                if (_boardMemoryService.IsDualModule)
                {
                    this.ViewModel.ModuleSelectVisibilityState = "Visible";
                }

                this.ViewModel.MemoryType = _boardMemoryService.ReadFileMemoryTypes;
                this.DetermineVisibilityOfButtons();

                // Register and SFR read
                this.delegateMemoryTypeRead = new DelegateCommand<object>(this.HandleReadMemoryCommand);
                for (int i = 0; i < this.ViewModel.MemoryType.Count; i++)
                {
                    this.ViewModel.MemoryType.ElementAt(i).Read = this.delegateMemoryTypeRead;
                }

                // Register and SFR write
                this.delegateMemoryTypeWrite = new DelegateCommand<object>(this.HandleWtriteMemoryCommand);
                for (int i = 0; i < this.ViewModel.MemoryType.Count; i++)
                {
                    this.ViewModel.MemoryType.ElementAt(i).Write = this.delegateMemoryTypeWrite;

                    if (this.ViewModel.MemoryType.ElementAt(i).Name == "NVM")
                    {
                        this.ViewModel.MemoryType.ElementAt(i).ButtonWriteContent += " + Reset";
                    }
                }

                    _eventAggregator.GetEvent<ConnectEvent>().Publish("connect");
                    this.ViewModel.ConnectButtonEnabled = true;
                    this.ViewModel.CanExecuteCommands = true;
                    _eventAggregator.GetEvent<BackgroundMonitoringEvent>().Publish("enable");
            }
            else
            {
                _loggerService.WriteDashes();

                if (result == InitializationResults.CANCEL)
                {
                    _messageService.ShowInformation("Initialization canceled from VDD mismatch dialog.", SeverityEnum.Low, false);
                }
                else if (result == InitializationResults.MEMORY_READ_FAIL && this.ViewModel.CommTypes[this.ViewModel.SelectedCommType] == "I2C")
                {
                    _messageService.ShowInformation(_localizationService.GetResourceString("FunctionViewPresenter.InitError.Message")
                        + "\nMake sure the sensor is configured for I2C and make sure that the I2C address is correct. Default I2C address = 24.", SeverityEnum.Medium, true);
                }
                else if (result == InitializationResults.MEMORY_READ_FAIL && this.ViewModel.CommTypes[this.ViewModel.SelectedCommType] == "SPI")
                {
                    _messageService.ShowInformation(_localizationService.GetResourceString("FunctionViewPresenter.InitError.Message")
                        + "\nNo response from the device", SeverityEnum.Medium, true);
                }
                else
                {
                    // The last branch appends the result's enum name, so for example WRONG_DEVICE
                    // appears in the message as "WRONG_DEVICE".
                    _messageService.ShowInformation(_localizationService.GetResourceString("FunctionViewPresenter.InitError.Message")
                        + "\n" + result.ToString(), SeverityEnum.Medium, true);
                }

                _loggerService.WriteDashes();
                this.HandleDisconnectCommand();
            }
        }

        /// <summary>
        /// Only SWR memory types are affected, and every other button keeps its visibility.
        /// </summary>
        private void DetermineVisibilityOfButtons()
        {
            // automatic sending is active
            // hide SWR write button
            if (_autoSWRWriteEnabled)
            {
                for (int i = 0; i < _boardMemoryService.ReadFileMemoryTypes.Count; i++)
                {
                    if (_boardMemoryService.ReadFileMemoryTypes[i].Name == "SWR")
                    {
                        _boardMemoryService.ReadFileMemoryTypes[i].ButtonIsVisible = false;
                    }
                }
            }
            else
            {
                for (int i = 0; i < _boardMemoryService.ReadFileMemoryTypes.Count; i++)
                {
                    if (_boardMemoryService.ReadFileMemoryTypes[i].Name == "SWR")
                    {
                        _boardMemoryService.ReadFileMemoryTypes[i].ButtonIsVisible = true;
                    }
                }
            }
        }

        private void readAllMemory_DoWork(object sender, DoWorkEventArgs e)
        {
            // This waits with no limit until both monitoring loops report Stopped.
            while (_communicationState.DiagMonitoringState != "Stopped" || _communicationState.AGCMonitoringState != "Stopped")
            {
                Thread.Sleep(5);
            }

            // The read flag and CanExecuteCommands are cleared on the worker thread once
            // monitoring has stopped. readAllMemory_RunWorkerCompleted sets them again.
            _communicationState.ReadingInCMDModeFinished = false;
            this.ViewModel.CanExecuteCommands = false;
            e.Result = this.ReadAllMemory();
        }

        private void readAllMemory_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The result is not checked, so command state is restored and monitoring turned on
            // even after a failed read.
            _communicationState.ReadingInCMDModeFinished = true;
            this.ViewModel.CanExecuteCommands = true;
            _eventAggregator.GetEvent<BackgroundMonitoringEvent>().Publish("enable");
        }

        private void reader_DoWork(object sender, DoWorkEventArgs e)
        {
            // The flags are cleared before reading and restored in reader_RunWorkerCompleted on
            // every path.
            _communicationState.ReadingInCMDModeFinished = false;
            this.ViewModel.CanExecuteCommands = false;

            // Returns false if any non-write-only register fails to read. The values already read
            // are not applied in that case.
            e.Result = this.MemoryRead(Convert.ToInt32(e.Argument));
        }

        private void reader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result != null)
            {
                // A false result shows a failure message, but the finished status and the
                // monitoring enable are still published.
                if (!Convert.ToBoolean(e.Result))
                {
                    _messageService.ShowInformation("Memory read failed!", SeverityEnum.Medium, true);
                }

                _eventAggregator.GetEvent<ShowStatusMessageEvent>().Publish(_localizationService.GetResourceString("FunctionViewPresenter.ReadMemoryFinished.Message"));
                _eventAggregator.GetEvent<BackgroundMonitoringEvent>().Publish("enable");
            }
            else
            {
                _messageService.ShowInformation(_localizationService.GetResourceString("FunctionViewPresenter.MemoryReadError.Message"), SeverityEnum.Medium, true);
            }

            _communicationState.ReadingInCMDModeFinished = true;
            this.ViewModel.CanExecuteCommands = true;

            // After each single read, the FTP AGC thresholds are checked as in ReadAllMemory. The
            // early return ends the handler, which has nothing after these checks anyway.
            if (_settingsService.CurrentSettings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2550)
            {
                var agcRange = _boardMemoryService.ReadFileMemoryTypes.Where(m => m.Name == "FTP").First().Registers.Where(r => r.Address == 0x000F).First();

                int lower = Int32.Parse(agcRange.Value, NumberStyles.HexNumber) & 0b11111;
                int upper = (Int32.Parse(agcRange.Value, NumberStyles.HexNumber) >> 5) & 0b11111;

                if (upper < lower)
                {
                    _dialogService.ShowMessageBox("The upper AGC threshold is lower than the lower threshold!", "AGC Thresholds mismatch",
                        DialogMessageBoxButton.OK);
                    return;
                }
            }
            else if (_settingsService.CurrentSettings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_RAA2P2551)
            {
                var agcRange = _boardMemoryService.ReadFileMemoryTypes.Where(m => m.Name == "FTP").First().Registers.Where(r => r.Address == 0x000F).First();

                int lower = Int32.Parse(agcRange.Value, NumberStyles.HexNumber) & 0b11111;
                int upper = (Int32.Parse(agcRange.Value, NumberStyles.HexNumber) >> 5) & 0b11111;

                if (upper < lower)
                {
                    _dialogService.ShowMessageBox("The upper AGC threshold is lower than the lower threshold!", "AGC Thresholds mismatch", DialogMessageBoxButton.OK);
                }
            }
        }

        private void writer_DoWork(object sender, DoWorkEventArgs e)
        {
            Console.WriteLine("FVP(writer_DoWork)");
            // The wait is about 20 polls of 5 ms, roughly 100 ms after the initial 30 ms.
            int counter = 20;
            Thread.Sleep(30);
            // This waits at most 20 polls for monitoring to stop, then continues anyway.
            while ((_communicationState.DiagMonitoringState != "Stopped" || _communicationState.AGCMonitoringState != "Stopped") && counter > 0)
            {
                counter--;
                Thread.Sleep(5);
            }

            _communicationState.ReadingInCMDModeFinished = false;
            this.ViewModel.CanExecuteCommands = false;

            // The memory type number arrives boxed from the shared Write command.
            int memType = Convert.ToInt32(e.Argument);

            int retValue = MemoryWrite(memType);
            // The memory type goes in bits 8 and up, so the completed handler can split the
            // result. For example, type 1 with status 2 gives 0x0102.
            retValue |= memType << 8;
            e.Result = retValue;
        }

        private void writer_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Console.WriteLine("FVP(write_DoWorkCompleted");
            int returnValue = 0;
            int memType = 0;

            if (e.Error == null && e.Result != null)
            {
                // Bits 7:0 hold MemoryWrite's status: 0 for success, 1 for a write or readback
                // failure, 2 for a verify mismatch.
                returnValue = (int)e.Result & 0xff;
                // This splits the result packed by writer_DoWork. 0x0102 gives status 2 and memory
                // type 1.
                memType = (int)e.Result >> 8 & 0xff;
                if (returnValue == 0)
                {
                    _eventAggregator.GetEvent<ShowStatusMessageEvent>().Publish(_localizationService.GetResourceString("FunctionViewPresenter.WriteMemoryFinished.Message"));
                }
                else if (returnValue == 1)
                {
                    _messageService.ShowInformation(_localizationService.GetResourceString("FunctionViewPresenter.MemoryWrteVerifyError.Message"), SeverityEnum.Medium, true);
                }
                else if (returnValue == 2)
                {
                    _messageService.ShowInformation(_localizationService.GetResourceString("FunctionViewPresenter.MemoryWrteVerifyMismatchError.Message"), SeverityEnum.Medium, true);
                }

                // WriteClickEvent is published for every status, including failed writes, but not
                // when the worker threw.
                _eventAggregator.GetEvent<WriteClickEvent>().Publish(memType);

                // An EEPROM write is followed by an IC reset, queued through the task field. The
                // reset handler restores the command state afterwards, so it is not restored here.
                if (memType == 0) // EEPROM write
                {
                    Console.WriteLine("FVP(write_DoWork: call resetIC"); // wait for running loop to stop
                    _communicationState.Task = "ResetIC";
                }
                else // SWR written
                {
                    this.ViewModel.CanExecuteCommands = true;
                    _communicationState.ReadingInCMDModeFinished = true;
                }
            }
            else //write Error
            {
                // The worker threw, for example on a non-hex register value. Command state is
                // restored, no WriteClickEvent is published and no reset is queued.
                this.ReadStatus();
                this.ViewModel.CanExecuteCommands = true;
                _communicationState.ReadingInCMDModeFinished = true;
            }
            Console.WriteLine("FVP(write_DoWork: monitoring start event");
        }

        private void GetChipOutputMode()
        {
            // Field 3 of the first register selects the output mode. Values 0 to 3 map to the four
            // mode events, and any other value publishes nothing.
            if (_boardMemoryService.ReadFileMemoryTypes[0].Registers[0].RegisterBits[3].Value == 0)
            {
                _eventAggregator.GetEvent<OutputModeChanged>().Publish("AnalogModeDifferentialModeWritten");
            }
            else if (_boardMemoryService.ReadFileMemoryTypes[0].Registers[0].RegisterBits[3].Value == 1)
            {
                _eventAggregator.GetEvent<OutputModeChanged>().Publish("AnalogSingleEndedModeWritten");
            }
            else if (_boardMemoryService.ReadFileMemoryTypes[0].Registers[0].RegisterBits[3].Value == 2)
            {
                _eventAggregator.GetEvent<OutputModeChanged>().Publish("QuadratureDifferentialModeWritten");
            }
            else if (_boardMemoryService.ReadFileMemoryTypes[0].Registers[0].RegisterBits[3].Value == 3)
            {
                _eventAggregator.GetEvent<OutputModeChanged>().Publish("QuadratureSingleModeWritten");
            }
        }

        /// <summary>
        /// The flags are cleared and restored inside the worker, so the command buttons are
        /// disabled only while ReadStatus runs.
        /// </summary>
        private void readstatus_DoWork(object sender, DoWorkEventArgs e)
        {
            this.ViewModel.CanExecuteCommands = false;
            _communicationState.ReadingInCMDModeFinished = false;

            this.ReadStatus();

            this.ViewModel.CanExecuteCommands = true;
            _communicationState.ReadingInCMDModeFinished = true;
        }

        private bool ReadStatus()
        {
            // Taking the lock makes this wait until any running MemoryRead or MemoryWrite has
            // released it.
            lock (_memoryAccessLock)
            {
                return true;
            }
        }

        private void writeSingleRegisterWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            this.ViewModel.CanExecuteCommands = false;
            _communicationState.ReadingInCMDModeFinished = false;

            string[] result = new string[] { "", "" };
            UInt32 iterationMemoryAddressWrite = 0;
            UInt32 iterationMemoryAddressRead = 0;
            string returnedValue = "";
            // The argument is the "field,address" pair built by HandleBoardMemoryChange, so
            // result[1] is the address text.
            result = e.Argument.ToString().Split(new string[] { "," }, 4, StringSplitOptions.None);
            this.ViewModel.CanExecuteCommands = false;
            _communicationState.ReadingInCMDModeFinished = false;

            {
                // The first two characters of the address field are dropped before it is parsed as
                // hex, so "0x4F" becomes 0x4F.
                result[1] = result[1].Remove(0, 2);
                iterationMemoryAddressWrite = Convert.ToUInt16(result[1], 16);
                // Both derived addresses are formatted with X2. For example, address 0x0F gives
                // 0x8F ("8F") and 0xCF ("CF"), and 0x4F gives 0xCF and 0x10F, which has three
                // digits ("10F").
                iterationMemoryAddressRead = 0x80 + iterationMemoryAddressWrite;
                var MasterAddressWrite = iterationMemoryAddressRead.ToString("X2");
                iterationMemoryAddressRead = 0xC0 + iterationMemoryAddressWrite;
                var MasterAddressRead = iterationMemoryAddressRead.ToString("X2");


                // Only memory type 1 is searched, and only the first register with a matching
                // address is changed.
                for (int i = 0; i < _boardMemoryService.ReadFileMemoryTypes[1].Registers.Count; i++)
                {
                    if (iterationMemoryAddressWrite == _boardMemoryService.ReadFileMemoryTypes[1].Registers[i].Address)
                    {
                        // returnedValue is still the empty string here, so the matching register's
                        // memory value is cleared.
                        _boardMemoryService.ReadFileMemoryTypes[1].Registers[i].MemoryValue = returnedValue;
                        break;
                    }
                }
            }

            this.ViewModel.CanExecuteCommands = true;
            _communicationState.ReadingInCMDModeFinished = true;
        }

        private void copySWRToEEPROMWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            this.ViewModel.CanExecuteCommands = false;
            // Only a read of memory type 0 is queued, and the result is always true.
            // HandleReadMemoryCommand starts its own worker and turns off background monitoring.
            _communicationState.ReadingInCMDModeFinished = false;
            // The result is set before the read is queued. The read runs on its own worker and
            // reports its own failures.
            e.Result = true;
            this.HandleReadMemoryCommand(0);
        }

        private void copySWRToEEPROMWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (Convert.ToBoolean(e.Result))
            {
                this.ViewModel.CanExecuteCommands = true;
                _communicationState.ReadingInCMDModeFinished = true;
            }
            else
            {
                // This branch shows the copy error only when the worker returned false.
                _messageService.ShowInformation(_localizationService.GetResourceString("FunctionViewPresenter.CopySWRToEEPROMError.Message"), SeverityEnum.Medium, true);
            }
        }
        /// <summary>
        /// Public and not called in this class. The register is written on the chip before the view
        /// is updated, so the view shows the checksum just sent.
        /// </summary>
        public void UpdateMemoryCRC()
        {
            // The checksum is written to register 0x10 of memory type 0 and also copied into
            // register 16 of the view, so both keep the same value.
            var currentMemoryChecksum = _boardMemoryService.GetMemoryCRC2551(true, 0x00);
            _zEvkitComm.WriteRegister(0, 0x10, currentMemoryChecksum);
            _boardMemoryService.ReadFileMemoryTypes[0].Registers[16].Value = currentMemoryChecksum.ToString("X4");
        }

        /// <summary>
        /// The _isICResetting flag drops any reset requested while another reset is running.
        /// resetic_RunWorkerCompleted clears the flag.
        /// </summary>
        private void ResetIC(bool ReReadAllMemory = false)
        {
            if (_isICResetting == false)
            {
                // The flag is set and read on the calling thread, and only
                // resetic_RunWorkerCompleted clears it. A reset whose worker is still running
                // drops further requests.
                _isICResetting = true;
                Console.WriteLine("FVP(resetIC)"); // wait for running loop to stop
                _loggerService.LogData("Reset IC");
                _resetic = new BackgroundWorker();
                _resetic.DoWork += this.resetic_DoWork;
                _resetic.RunWorkerCompleted += this.resetic_RunWorkerCompleted;
                _resetic.RunWorkerAsync(ReReadAllMemory);
            }
        }

        private void resetic_DoWork(object sender, DoWorkEventArgs e)
        {
            Console.WriteLine("FVP(resetIC_DoWork)");
            // The wait is at most 20 polls of 10 ms, about 200 ms after the initial 30 ms, and
            // then the reset goes ahead anyway.
            int counter = 20;
            Thread.Sleep(30);
            // This waits up to 20 polls of 10 ms each for the monitoring loops to stop.
            while ((_communicationState.DiagMonitoringState != "Stopped" || _communicationState.AGCMonitoringState != "Stopped") && counter > 0)
            {
                counter--;
                Thread.Sleep(10);
            }
            this.ViewModel.CanExecuteCommands = false;
            _communicationState.ReadingInCMDModeFinished = false;

            // The interfaces are closed before the reset and reinitialized after it, because the
            // reset breaks the link.
            _zEvkitComm.CloseInterfaces();
            // e.Result first holds ResetIC's bool, and the condition below uses that value to
            // decide whether to read memory again.
            e.Result = _zEvkitComm.ResetIC(this.ViewModel.SelectedModuleIndex);
            bool success = _zEvkitComm.Initialize(this.ViewModel.SelectedModuleIndex, this.ViewModel.SelectedCommType, this.ViewModel.SelectedVddIndex,
            this.ViewModel.PowerBothDevices, this.ViewModel.IsI2CAnalogChecked, this.ViewModel.IsI2C4WireChecked);
            // The same two writes as in initializer_DoWork come first, followed by one more write
            // of 0x200 to 0x68.
            _zEvkitComm.WriteRegister(2, 0x68, 0x40);
            _zEvkitComm.WriteRegister(2, 0x69, 0x100);
            _zEvkitComm.WriteRegister(2, 0x68, 0x200);
            // The memory is read again only when the caller asked for it and the reset succeeded.
            // Otherwise, a failed reinitialize throws, and the error reaches the completed
            // handler.
            if (e.Argument != null && (bool)e.Argument && (bool)e.Result)
            {
                Thread.Sleep(100);

                // Output-pin I2C gets an extra 150 ms after the reset before the memory read.
                if (this.ViewModel.IsI2CAnalogChecked) //IPS2550
                {
                    Thread.Sleep(150); //time for the in two pieces method
                }

                // e.Result is replaced by the read result. resetic_RunWorkerCompleted does not
                // read it, so a failed read is reported only by the message below.
                e.Result = this.ReadAllMemory();

                if (!(bool)e.Result)
                {
                    _messageService.ShowInformation("Memory read after reset failed!", SeverityEnum.Medium, true);
                }
            }
            else
            {
                // When no memory read was asked for, a failed reinitialize throws. The completed
                // handler then shows the message and disconnects.
                if (!success)
                {
                    throw new Exception("Could not connect to the IC!");
                }
            }
        }

        private void resetic_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Console.WriteLine("FVP(resetIC_DoWorkCompleted)");
            // Command state is restored and the pending-reset flag cleared on every outcome.
            // Background monitoring is not turned on here.
            this.ViewModel.CanExecuteCommands = true;
            _communicationState.ReadingInCMDModeFinished = true;
            _communicationState.PendingReset = false;
            Console.WriteLine("FVP(resetIC_DoWorkCompleted): monitoring event not started");
            _isICResetting = false;
            if (e.Error != null)
            {
                // A worker exception, such as the reinitialize failure, is shown with its message
                // and followed by a full disconnect.
                _messageService.ShowInformation(e.Error.Message, SeverityEnum.Medium, true);
                this.HandleDisconnectCommand();
            }
            // Publishes ResetICDone so other listeners know the reset is finished.
            // HandleRequestResetICEvent ignores this value, so it does not start another reset.
            _eventAggregator.GetEvent<RequestResetICEvent>().Publish("ResetICDone");
        }

        #endregion

        /// <summary>
        /// Runs initialization without a completed handler, so the result is not acted on. The
        /// argument is ignored.
        /// </summary>
        public void initialize(bool a)
        {
            this._initializer = new BackgroundWorker();
            this._initializer.DoWork += this.initializer_DoWork;
            this._initializer.RunWorkerAsync();
        }

        #region Event subscription mangement functions

        /// <summary>
        /// SubscribeAll runs from the constructor, and after Clean on every connect and board
        /// removal, so each handler (the view-model handler too) stays subscribed once.
        /// </summary>
        protected void SubscribeAll()
        {
            // The handler is attached with a new delegate each time. Clean removes it with an
            // equal delegate, so each Clean and SubscribeAll cycle leaves one subscription.
            this.ViewModel.PropertyChanged += new PropertyChangedEventHandler(this.ViewModel_PropertyChanged);
            _eventAggregator.GetEvent<SelectedDeviceEvent>().Subscribe(this.HandleButtonAccessability);
            // The bool payload of InitializeModuleOutputPins goes to initialize, which ignores it.
            _eventAggregator.GetEvent<InitializeModuleOutputPins>().Subscribe(this.initialize);

            _eventAggregator.GetEvent<ResetConnectionStateEvent>().Subscribe(this.HandleDisconnectEvent);
            _eventAggregator.GetEvent<CommunicationBusyEvent>().Subscribe(this.HandleCommunicationBusyEvent);
            
            _eventAggregator.GetEvent<ReadAllMemoryEvent>().Subscribe(this.HandleInitialMemoryreadEvent);

            _eventAggregator.GetEvent<EnableAutoSWRWriteEvent>().Subscribe(this.HandleEnableAutoSWRWriteEvent);
            _eventAggregator.GetEvent<ChangeViewEvent>().Subscribe(this.HandleChangeViewEvent);

            // These three subscriptions pass keepSubscriberReferenceAlive true, so Prism holds
            // strong references to them. The others use Prism's default weak reference.
            _eventAggregator.GetEvent<MonitoringStateEvent>().Subscribe(this.HandleMonitoringStateEvent, true);
            _eventAggregator.GetEvent<RequestResetICEvent>().Subscribe(this.HandleRequestResetICEvent, true);
            _eventAggregator.GetEvent<MeasurementsChangeState>().Subscribe(this.HandleMeasChangeState, true);
        }

        protected override void Clean()
        {
            // Each subscription made in SubscribeAll is removed here, but not the
            // EstablishConnectionEvent subscription from the constructor, so a connect request
            // still reaches HandleConnectEvent.
            _eventAggregator.GetEvent<SelectedDeviceEvent>().Unsubscribe(this.HandleButtonAccessability);
            _eventAggregator.GetEvent<InitializeModuleOutputPins>().Unsubscribe(this.initialize);

            _eventAggregator.GetEvent<ResetConnectionStateEvent>().Unsubscribe(this.HandleDisconnectEvent);
            _eventAggregator.GetEvent<CommunicationBusyEvent>().Unsubscribe(this.HandleCommunicationBusyEvent);
            
            _eventAggregator.GetEvent<ReadAllMemoryEvent>().Unsubscribe(this.HandleInitialMemoryreadEvent);

            _eventAggregator.GetEvent<EnableAutoSWRWriteEvent>().Unsubscribe(this.HandleEnableAutoSWRWriteEvent);
            _eventAggregator.GetEvent<ChangeViewEvent>().Unsubscribe(this.HandleChangeViewEvent);
            _eventAggregator.GetEvent<MonitoringStateEvent>().Unsubscribe(this.HandleMonitoringStateEvent);

            _eventAggregator.GetEvent<RequestResetICEvent>().Unsubscribe(this.HandleRequestResetICEvent);
            _eventAggregator.GetEvent<MeasurementsChangeState>().Unsubscribe(this.HandleMeasChangeState);


            this.ViewModel.PropertyChanged -= new PropertyChangedEventHandler(this.ViewModel_PropertyChanged);
        }
        #endregion
    }
}
