/*
 * Runs a four-step calibration wizard. It resolves one child presenter per step and shows the
 * chosen step's view in the view model when a numbered button is pressed. Each change of step is
 * announced through CurrentCalibrationViewEvent. The sample rate and averaging values go from the
 * view model to ICalibrationService through the PropertyChanged handler. For IPS2550 and RAA2P2551
 * devices, bit 0x200 of SRB register 0x40 decides whether moving forward skips the gain step.
 * Calibration results are written to NVM from the write command, after the last step, or when the
 * wizard window closes. Each path checks the service's CalibrationNotWritten flag, and every
 * register written is read back and compared.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SYRELIX.domain.Enums;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.modules.content.ViewModels;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.services.Enums;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using EVKComLIB;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Unity;
using System.Windows;
using System.Globalization;

namespace SYRELIX.modules.content.Presenters
{
    public class CalibrationWizardViewPresenter : PresenterDisposibleBase<ICalibrationWizardView, CalibrationWizardViewModel>
    {
        #region Fields
        private readonly IEventAggregator _eventAggregator;
        private readonly ICalibrationService _calibrationService;
        private readonly IUnityContainer _unityContainer;
        private readonly IManager _manager;
        /// <summary>
        /// The four step presenters are resolved once in the constructor and reused.
        /// WizardButtonPress only swaps their View into CalibrationViewControl, so any state a step
        /// holds lasts until the presenter is disposed.
        /// </summary>
        IPresenter<IView, ViewModelBase> TXCurrentSetup;
        IPresenter<IView, ViewModelBase> GainStage;
        IPresenter<IView, ViewModelBase> OffsetCompensation;
        IPresenter<IView, ViewModelBase> MismatchCompensation;
        private IDialogService _dialogService;
        private IMessageService _messageService;
        private IZEvkitComm _zEvkitComm;
        private IBoardMemoryService _boardMemoryService;
        private ICommunicationService _communicationService;
        /// <summary>
        /// Holds 1 when the agc_dis bit (0x200) is set in SRB register 0x40, and 0 otherwise. It is
        /// only assigned for IPS2550 and RAA2P2551, so for other devices it keeps its default of 0.
        /// The "next" step logic only reads it together with one of those two device names.
        /// </summary>
        private int agcControlIndex;
        #endregion

        #region Constructors
        public CalibrationWizardViewPresenter(
            ICalibrationWizardView view,
            IUnityContainer unityContainer,
            IEventAggregator eventAggregator,
            ICalibrationService calibrationService,
            IDialogService dialogService,
            IZEvkitComm zEvkitComm,
            IBoardMemoryService boardMemoryService,
            IMessageService messageService,
            IManager manager,
            ICommunicationService communicationService)
            : base(view)
        {
            // Every dependency is checked before any field is assigned or event subscribed, so a
            // missing service fails before the presenter reaches a partial state.
            Watcher.AssertNotNull(() => eventAggregator, () => calibrationService, () => unityContainer, () => dialogService, () => zEvkitComm, () => boardMemoryService,()=> messageService,()=>manager, () => communicationService);
            _unityContainer = unityContainer;
            _calibrationService = calibrationService;
            _eventAggregator = eventAggregator;
            _dialogService = dialogService;
            _zEvkitComm = zEvkitComm;
            _boardMemoryService = boardMemoryService;
            _messageService = messageService;
            _manager = manager;
            _communicationService = communicationService;
            // Pushbuttons
            DelegateCommand<string> wizardButtonPress = new DelegateCommand<string>(this.WizardButtonPress);
            // Button presses arrive as string parameters: "0" to "4", "next" or "close". See
            // WizardButtonPress for how each one is routed.
            ViewModel.WizardButtonPressCommand = wizardButtonPress;
            DelegateCommand writeCalibrationCmd = new DelegateCommand(this.WriteCalibrationCommandHandler);
            ViewModel.WriteCalibrationCommand = writeCalibrationCmd;
            // Resolve and set child views
            TXCurrentSetup = unityContainer.Resolve<IPresenter<IWizardTXCurrentSetupView, WizardTXCurrentSetupViewModel>>();
            GainStage = unityContainer.Resolve<IPresenter<IWizardGainStageCalibrationView, WizardGainStageCalibrationViewModel>>();
            OffsetCompensation = unityContainer.Resolve<IPresenter<IWizardOffsetCompensationView, WizardOffsetCompensationViewModel>>();
            MismatchCompensation = unityContainer.Resolve<IPresenter<IWizardMismatchCompensationView, WizardMismatchCompensationViewModel>>();
            // Set initial values
            ViewModel.Samplerates = new List<string>();
            // The service's rates are turned into strings to fill the view's list. The rate
            // actually applied is held separately in MaxSamplerate.
            foreach (uint item in _calibrationService.Samplerates)
            {
                ViewModel.Samplerates.Add(item.ToString());
            }
            // These values are assigned before PropertyChanged is subscribed below, so they are
            // not pushed back into the calibration service by HandlePropertyChanged.
            ViewModel.MaxSamplerate = (uint)ADC_SAMPLERATES._125kHz;
            ViewModel.Average = _calibrationService.Average;
            // Subscribe to events
            ViewModel.PropertyChanged += HandlePropertyChanged;
            // The subscription is removed either in WindowClosingEventHandler, when the wizard
            // window closes, or in Clean.
            _eventAggregator.GetEvent<WindowClosingEvent>().Subscribe(WindowClosingEventHandler);
            _eventAggregator.GetEvent<ChangeViewEvent>().Publish("CalibrationWizard");
            if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2550)
            {
                ViewModel.IpsVersion = "IPS2550 Calibration Wizard";
                int agcAddress = 0x40;// Decimal 64
                uint agcDisBitmask = 0x200;//0b1000000000
                // Parses the SRB register's hex string value and tests bit 9. Example: "0200"
                // gives 0x200 & 0x200 = 0x200, so the index is 1. "01FF" gives 0, so the index is
                // 0. First throws if no SRB memory type or no register at 0x40 exists, and
                // int.Parse throws on a value that is not hex.
                agcControlIndex = (int.Parse((_boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "SRB").Registers.First(r => r.Address == agcAddress)).Value, NumberStyles.HexNumber) & agcDisBitmask) == agcDisBitmask ? 1 : 0;
                if (agcControlIndex == 0)
                {
                    // With AGC on (agc_dis clear), the gain step is preselected.
                    ViewModel.SelectedCalibrationIndex = 2;
                    ViewModel.AgcOnToGainEnable = true;
                }
                
            }
            else if(_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_RAA2P2551)
            {
                // Same AGC detection as the IPS2550 branch, with the same preselection of the gain
                // step when agc_dis is clear.
                ViewModel.IpsVersion = "RAA2P2551 Calibration Wizard";
                int agcAddress = 0x40;// Decimal 64
                uint agcDisBitmask = 0x200;//0b1000000000
                agcControlIndex = (int.Parse((_boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "SRB").Registers.First(r => r.Address == agcAddress)).Value, NumberStyles.HexNumber) & agcDisBitmask) == agcDisBitmask ? 1 : 0;
                if (agcControlIndex == 0)
                {
                    ViewModel.SelectedCalibrationIndex = 2;
                    ViewModel.AgcOnToGainEnable = true;
                }

            }
            else if(_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2200)
            {
                // IPS2200 only gets a title. The AGC bit is not read, and the "next" step logic
                // never skips the gain step for this device.
                ViewModel.IpsVersion = "IPS2200 Calibration Wizard";
            }
        }
        #endregion

        #region Background methodes
        private void WriteCalibrationCommandHandler()
        {
            // Without pending calibration data, the write is not attempted and only an information
            // message is shown.
            if (_calibrationService.CalibrationNotWritten)
            {
                if (WriteCalibrationToNVM())
                {
                    _messageService.ShowInformation("NVM write complete!", SeverityEnum.Monitor,false);
                    // The flag is cleared only after a write that returns true, so a failed or
                    // partial write leaves it set and the user is asked again on close.
                    _calibrationService.CalibrationNotWritten = false;
                }
            }
            else
            {
                _messageService.ShowInformation("Nothing to write.\nPlease perform the calibration first!", SeverityEnum.Monitor,false);
            }
        }
        #endregion

        #region Event handlers
        private void WindowClosingEventHandler(string windowTitle)
        {
            // Matches any window title that contains the phrase, so this handler reacts to the
            // wizard window whatever device prefix the title carries.
            if (windowTitle.Contains("Calibration Wizard"))
            {
                // Runs before the open flag is cleared and the handler unsubscribed. Its result is
                // ignored, so the window closes whether or not the user writes to NVM.
                CheckAndAskUserNVMWrite();
                _communicationService.CalibrationWizardIsOpen = false;
                // unsubscribe from events
                _eventAggregator.GetEvent<WindowClosingEvent>().Unsubscribe(WindowClosingEventHandler);
            }
        }
        #endregion

        #region Writing to NVM on close?
        private bool CheckAndAskUserNVMWrite()
        {
            bool retVal = false;
            // The Yes/No prompt only appears when data is pending. Choosing No returns false and
            // leaves CalibrationNotWritten set.
            if (_calibrationService.CalibrationNotWritten)
            {
                if (_dialogService.ShowMessageBox("Would you like to write the new calibration data to NVM?", "Write to NVM?", DialogMessageBoxButton.YesNo) == DialogMessageBoxResult.Yes)
                {
                    retVal = WriteCalibrationToNVM();
                    if (retVal)
                    {
                        _messageService.ShowInformation("NVM write complete!", SeverityEnum.Monitor,false);
                        _calibrationService.CalibrationNotWritten = false;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Writes the six calibration registers in order: TX current, master gain, R1 and R2 gain,
        /// R1 and R2 offset. A register is skipped when its value already matches what is in
        /// memory. Each write is read back and compared. The first failure, mismatch or missing
        /// register stops the loop. It returns true if at least one register was written and
        /// verified and no register failed. Any exception is reported and gives false.
        /// </summary>
        private bool WriteCalibrationToNVM()
        {
            bool retVal = false;
            try
            {
                int fault;
                // The order of this array is the write order, and a failure stops the loop at that
                // entry. Registers after a failing one are not written, while those before it stay
                // written and keep their updated MemoryValue.
                uint[] NVMAddreses = new uint[]
                {
                    _calibrationService.TXCurrentAddressNVM2, _calibrationService.MasterGainAddressNVM2, _calibrationService.R1GainAddressNVM2, _calibrationService.R2GainAddressNVM2,
                    _calibrationService.R1OffsetAddressNVM2, _calibrationService.R2OffsetAddressNVM2
                };
                // Uses the first memory type named "NVM" or "FTP", whichever comes first in
                // ReadFileMemoryTypes.
                MemoryTypeViewModel mem = _boardMemoryService.ReadFileMemoryTypes.FirstOrDefault(m => m.Name == "NVM"|| m.Name=="FTP");
                if (mem != null)
                {
                    foreach (uint address in NVMAddreses )
                    {
                        RegisterViewModel reg = mem.Registers.FirstOrDefault(r => r.Address == address);
                        if (reg != null)
                        {
                            // Compares the edited string value with the value last known to be in
                            // memory. Equal strings mean the register is skipped without any
                            // device access.
                            if (reg.Value!= reg.MemoryValue)
                            {
                                Console.WriteLine( "Writing {0} to reg {1}",reg.Value, address.ToString("X2"));
                                UInt16 regval;
                                // The register string is parsed as hex into 16 bits. Example:
                                // "1A2B" becomes 6699. A value above FFFF or one that is not hex
                                // throws, and the catch below turns that into false.
                                regval = UInt16.Parse(reg.Value, NumberStyles.HexNumber);
                                if (_zEvkitComm.WriteRegister(0, address, regval))
                                {
                                    // Reads the same address back on the same first argument (0)
                                    // used for the write. A nonzero fault, or a value that differs
                                    // from what was written, counts as a failed check.
                                    uint returned_val = _zEvkitComm.ReadRegister(0, address, out fault);
                                    if (fault != 0 || returned_val != regval)
                                    {
                                        _messageService.ShowInformation("NVM write check failed at address: " + address.ToString("X2"), SeverityEnum.Monitor,true);
                                        retVal = false;
                                        break;
                                    }
                                    else
                                    {
                                        // Recording the written value as the memory value lets a
                                        // later call skip this register, unless it is edited
                                        // again.
                                        reg.MemoryValue = reg.Value;
                                        retVal = true;
                                    }
                                }
                                else
                                {
                                    _messageService.ShowInformation("NVM write failed at address: " + address.ToString("X2"), SeverityEnum.Monitor,true);
                                    retVal = false;
                                    break;
                                }
                            }
                            else
                            {
                                Console.WriteLine("Reg {0} skipped",address.ToString("X2"));
                            }
                        }
                        else 
                        {
                            _messageService.ShowInformation("NVM reg " + address.ToString("X2") + " not found!", SeverityEnum.Monitor,true);
                            retVal = false;
                            break;
                        }
                    }
                    
                }
                else
                {
                    _messageService.ShowInformation("NVM memory error!", SeverityEnum.Monitor,true);
                }
            }
            catch 
            {
                // Any exception, including a parse error or a failure inside the device
                // communication calls, ends the write with false after a message.
                _messageService.ShowInformation("NVM write error!", SeverityEnum.Monitor,true);
                retVal = false;
            }
            return retVal;
        }
        #endregion

        #region Property change handlers
        private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MaxSamplerate")
            {
                // MaxSamplerate is stored as a uint in the view model and cast back to
                // ADC_SAMPLERATES for the service.
                _calibrationService.MaxSamplerate = (ADC_SAMPLERATES)ViewModel.MaxSamplerate;
            }
            else if (e.PropertyName == "Average")
            {
                _calibrationService.Average = ViewModel.Average;
            }
        }
        #endregion

        #region Command handlers
        private void WizardButtonPress(string parameter)
        {
            // Each numbered case sets the view, the selected index and the visibility, then
            // publishes the step's name. "next" routes back into this method with a computed
            // number.
            switch (parameter)
            {
                case "0": // Nothing
                    Console.WriteLine("change to nothing");
                    // Step "0" clears the hosted view and hides the area, and other modules are
                    // told that no step is active.
                    ViewModel.CalibrationViewControl = null;
                    ViewModel.SelectedCalibrationIndex = 0;
                    ViewModel.CalibrationViewVisibility = false;
                    _eventAggregator.GetEvent<CurrentCalibrationViewEvent>().Publish("Nothing");
                    break;

                case "1": // TX_Current
                    Console.WriteLine("change to current");
                    ViewModel.CalibrationViewControl = TXCurrentSetup.View;
                    ViewModel.SelectedCalibrationIndex = 1;
                    ViewModel.CalibrationViewVisibility = true;
                    _eventAggregator.GetEvent<CurrentCalibrationViewEvent>().Publish("TXCurrentSetupView");
                    break;

                case "2": // Gain
                    Console.WriteLine("change to gain");
                    ViewModel.CalibrationViewControl = GainStage.View;
                    ViewModel.SelectedCalibrationIndex = 2;
                    ViewModel.CalibrationViewVisibility = true;
                    _eventAggregator.GetEvent<CurrentCalibrationViewEvent>().Publish("GainStageCalibrationView");
                    break;

                case "3": // Offset
                    Console.WriteLine("change to offset");
                    ViewModel.CalibrationViewControl = OffsetCompensation.View;
                    ViewModel.SelectedCalibrationIndex = 3;
                    ViewModel.CalibrationViewVisibility = true;
                    _eventAggregator.GetEvent<CurrentCalibrationViewEvent>().Publish("OffsetCompensationView");
                    break;

                case "4": // Mismatch
                    Console.WriteLine("change to mismatch");
                    ViewModel.CalibrationViewControl = MismatchCompensation.View;
                    ViewModel.SelectedCalibrationIndex = 4;
                    ViewModel.CalibrationViewVisibility = true;
                    _eventAggregator.GetEvent<CurrentCalibrationViewEvent>().Publish("MismatchCompensationView");
                    break;

                case "next":
                    Console.WriteLine("change to next");
                    // From the last step (index 4 or above), the user may be prompted to write
                    // NVM, and the wizard then returns to "0" instead of going further.
                    if (ViewModel.SelectedCalibrationIndex >= 4)
                    {
                        CheckAndAskUserNVMWrite();
                        WizardButtonPress("0");
                    }
                    else if(agcControlIndex == 0 && ViewModel.SelectedCalibrationIndex + 1 == 2 && _manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2550)
                    {
                        // With AGC on, moving to step 2 is skipped. Example: from index 1, 1+1 ==
                        // 2, so "3" (offset) is pressed instead of "2" (gain).
                        this.WizardButtonPress((ViewModel.SelectedCalibrationIndex+2).ToString());
                    }
                    else if (agcControlIndex == 0 && ViewModel.SelectedCalibrationIndex + 1 == 2 && _manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_RAA2P2551)
                    {
                        this.WizardButtonPress((ViewModel.SelectedCalibrationIndex + 2).ToString());
                    }
                    else
                    {
                        // Example: from index 0 this presses "1". From index 2 it presses "3".
                        this.WizardButtonPress((ViewModel.SelectedCalibrationIndex + 1).ToString());
                    }
                    break;

                case "close":
                    Console.WriteLine("close");
                    _eventAggregator.GetEvent<CurrentCalibrationViewEvent>().Publish("Nothing");
                    _communicationService.CalibrationWizardIsOpen = false;
                    // Searches the open windows for one whose content is a ContentControl named
                    // "CalibrationWizardWindow", closes the first match, and stops. Exceptions
                    // raised while checking or closing a window are swallowed, and the search goes
                    // on.
                    foreach (Window window in Application.Current.Windows)
                    {
                        try
                        {
                            if (window != null)
                                if (window.Content != null)
                                    if (window.Content is System.Windows.Controls.ContentControl)
                                        if ((window.Content as System.Windows.Controls.ContentControl).Name != null)
                                            if ((window.Content as System.Windows.Controls.ContentControl).Name == "CalibrationWizardWindow")
                                            {
                                                window.Close();
                                                break;
                                            }
                        }
                        catch
                        {
                          
                        }
                    }
                    // These are published after the window loop, whether or not a matching window
                    // was found.
                    _eventAggregator.GetEvent<BackgroundMonitoringEvent>().Publish("enable");
                    _eventAggregator.GetEvent<ConnectEvent>().Publish("connect");
                    break;

                default:
                    // Any other parameter is only logged, and the wizard state is left unchanged.
                    Console.WriteLine("unknown button");
                    break;
            }
        }
        #endregion
        #region clean
        protected override void Clean()
        {
            // Removes the closing subscription in case the presenter is cleaned up without the
            // wizard window ever raising WindowClosingEvent.
            _eventAggregator.GetEvent<WindowClosingEvent>().Unsubscribe(WindowClosingEventHandler);
        }
        #endregion

    }
}
