/*
 * Drives a five-step calibration wizard. The presenter resolves one child presenter per step from
 * the Unity container and swaps their views into a single content slot on its view model. It
 * publishes the name of the shown step on CurrentCalibrationViewEvent. Which steps count depends
 * on the setup chosen through SetupChosenEvent: setup 1 runs through step 5, any other through
 * step 4. When the calibration service flags unsaved calibration, finishing, closing the window or
 * the write command writes the changed calibration registers to the board's NVM or FTP memory and
 * reads each one back to verify it.
 */
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.modules.content.ViewModels;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.services;
using SYRELIX.services.Enums;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using EVKComLIB;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Unity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace SYRELIX.modules.content.Presenters
{
    /// <summary>
    /// Keeps the wizard's navigation state in its view model: SelectedCalibrationIndex holds the
    /// current step number (1 to 5) and SetupChosen holds 0 or 1. Both are read back when "next" is
    /// pressed to decide where to go.
    /// </summary>
    public class CalibrationWizard2550ViewPresenter : PresenterDisposibleBase<ICalibrationWizard2550View, CalibrationWizard2550ViewModel>
    {
        #region Fields

        private readonly IEventAggregator _eventAggregator;
        private readonly ICalibrationService _calibrationService;
        private readonly IUnityContainer _unityContainer;
        private readonly IManager _manager;

        /// <summary>
        /// One child presenter per wizard step, resolved once in the constructor and kept for the
        /// presenter's life. Only their View is used here, assigned to CalibrationViewControl to
        /// switch steps.
        /// </summary>
        private IPresenter<IView, ViewModelBase> SelectSetup;
        private IPresenter<IView, ViewModelBase> TXCurrentSetup;
        private IPresenter<IView, ViewModelBase> GainStage;
        private IPresenter<IView, ViewModelBase> OffsetCompensation;
        private IPresenter<IView, ViewModelBase> MismatchCompensation;
        private IDialogService _dialogService;
        private IMessageService _messageService;

        /// <summary>
        /// Link to the evaluation kit. Every register read and write below passes 0 as its first
        /// argument.
        /// </summary>
        private IZEvkitComm _zEvkitComm;

        private IBoardMemoryService _boardMemoryService;
        private ICommunicationService _communicationService;
        #endregion

        #region Constructor
        /// <summary>
        /// Commands and the SetupChosenEvent subscription are set up before the step presenters are
        /// resolved. The initial step view is assigned last, after ChangeViewEvent announces the
        /// wizard, so the first step name published is SelectSetupView.
        /// </summary>
        public CalibrationWizard2550ViewPresenter(
            ICalibrationWizard2550View view,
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
            Watcher.AssertNotNull(() => eventAggregator);
            Watcher.AssertNotNull(() => calibrationService);
            Watcher.AssertNotNull(() => unityContainer);
            Watcher.AssertNotNull(() => dialogService);
            Watcher.AssertNotNull(() => zEvkitComm);
            Watcher.AssertNotNull(() => boardMemoryService);
            Watcher.AssertNotNull(() => messageService);
            Watcher.AssertNotNull(() => manager);

            _unityContainer = unityContainer;
            _calibrationService = calibrationService;
            _eventAggregator = eventAggregator;
            _dialogService = dialogService;
            _zEvkitComm = zEvkitComm;
            _boardMemoryService = boardMemoryService;
            _messageService = messageService;
            _manager = manager;
            _communicationService = communicationService;

            // Init
            ViewModel.SelectSetupButtonContent = "1. Select Setup";
            ViewModel.TXCurrentSetupButtonContent = "2. TX Current Setup";
            ViewModel.GainStageCalibrationButtonContent = "3. Gain Stage Calibration";
            ViewModel.OffsetCompensationButtonContent = "4. Offset Compensation";
            ViewModel.MismatchCompensationButtonContent = "5. Mismatch Compensation";

            // All five step buttons start visible. Later, only the Mismatch button's Enabled state
            // changes, in CalibrationSetupChosen.
            ViewModel.SelectSetupButtonVisibility = true;
            ViewModel.TXCurrentSetupButtonVisibility = true;
            ViewModel.GainStageCalibrationButtonVisibility = true;
            ViewModel.OffsetCompensationButtonVisibility = true;
            ViewModel.MismatchCompensationButtonVisibility = true;

            _eventAggregator.GetEvent<SetupChosenEvent>().Subscribe(CalibrationSetupChosen);
            ViewModel.WizardButtonPressCommand = new DelegateCommand<string>(WizardButtonPress);
            ViewModel.WriteCalibrationCommand = new DelegateCommand(WriteCalibrationCommandHandler);
            ViewModel.CalibrationSetupChosenCommand = new DelegateCommand(CalibrationSetupChosenCommand);

            // Create the views
            SelectSetup = unityContainer.Resolve<IPresenter<IWizardSelectSetupView, WizardSelectSetupViewModel>>();
            TXCurrentSetup = unityContainer.Resolve<IPresenter<IWizardTXCurrentSetupView, WizardTXCurrentSetupViewModel>>();
            GainStage = unityContainer.Resolve<IPresenter<IWizardGainStageCalibration2550View, WizardGainStageCalibration2550ViewModel>>();
            OffsetCompensation = unityContainer.Resolve<IPresenter<IWizardOffsetCompensationView, WizardOffsetCompensationViewModel>>();
            MismatchCompensation = unityContainer.Resolve<IPresenter<IWizardMismatchCompensationView, WizardMismatchCompensationViewModel>>();

            // Setup viewmodel values
            ViewModel.Samplerates = new List<string>();
            // Sample rates are exposed to the view as decimal strings, in the order the
            // calibration service returns them.
            foreach (uint samplerate in _calibrationService.Samplerates)
                ViewModel.Samplerates.Add(samplerate.ToString());
            // These two values are set before the PropertyChanged handler is attached, so they are
            // not pushed back to the calibration service. MaxSamplerate holds the numeric value of
            // the ADC_SAMPLERATES member, and HandlePropertyChanged casts it back to the enum.
            ViewModel.MaxSamplerate = (uint)ADC_SAMPLERATES._125kHz;
            ViewModel.Average = _calibrationService.Average;

            // Subscribe to changes in viewmodel
            ViewModel.PropertyChanged += HandlePropertyChanged;

            // Closing the wizard window triggers the unsaved-NVM prompt. The handler unsubscribes
            // itself after the first matching close.
            _eventAggregator.GetEvent<WindowClosingEvent>().Subscribe(WindowClosingEventHandler);

            // Start by publishing
            _eventAggregator.GetEvent<ChangeViewEvent>().Publish("CalibrationWizard");

            // Same state as WizardButtonPress("1"), set inline so the wizard opens on step 1.
            ViewModel.CalibrationViewControl = SelectSetup.View;
            ViewModel.SelectedCalibrationIndex = 1;
            ViewModel.CalibrationViewVisibility = true;
            _eventAggregator.GetEvent<CurrentCalibrationViewEvent>().Publish("SelectSetupView");
           
        }

     
        #endregion

        #region Methods

        #region MenuCommands

        /// <summary>
        /// Writes only when the calibration service reports unsaved changes. The flag is cleared
        /// only when at least one register was written and verified and none failed.
        /// </summary>
        private void WriteCalibrationCommandHandler()
        {
            if (_calibrationService.CalibrationNotWritten)
            {
                // WriteCalibrationToNVM shows its own failure messages, so a false result here
                // shows nothing more and leaves the unsaved flag set.
                if (WriteCalibrationToNVM())
                {
                    _messageService.ShowInformation("NVM write complete!", SYRELIX.domain.Enums.SeverityEnum.Information, false);
                    _calibrationService.CalibrationNotWritten = false;
                }
            }
            else
                _messageService.ShowInformation("Nothing to write.\nPlease perform the calibration first!", SYRELIX.domain.Enums.SeverityEnum.Information, false);
        }

   

        /// <summary>
        /// Receives every WindowClosingEvent, so it filters by title: any title containing
        /// "Calibration Wizard" counts.
        /// </summary>
        private void WindowClosingEventHandler(string windowTitle)
        {
            if (windowTitle.Contains("Calibration Wizard"))
            {
                CheckAndAskUserNVMWrite();
                _communicationService.CalibrationWizardIsOpen = false;
                _eventAggregator.GetEvent<WindowClosingEvent>().Unsubscribe(WindowClosingEventHandler);
            }
        }

        /// <summary>
        /// Prompts only when calibration is unsaved. On Yes it writes, then clears the unsaved flag
        /// and closes the wizard through WizardButtonPress("close") whatever the write result was.
        /// The success message appears only if the write returned true. Returns false when nothing
        /// was unsaved or the user chose No.
        /// </summary>
        private bool CheckAndAskUserNVMWrite()
        {
            bool retVal = false;
            if (_calibrationService.CalibrationNotWritten)
            {
                DialogMessageBoxResult result = _dialogService.ShowMessageBox("Would you like to write the new calibration data to NVM?", "Write to NVM?", DialogMessageBoxButton.YesNo);
                if (result == DialogMessageBoxResult.Yes)
                {
                    retVal = WriteCalibrationToNVM();
                    _calibrationService.CalibrationNotWritten = false;
                    _communicationService.CalibrationWizardIsOpen = false;

                    // Closing here also re-enables background monitoring and publishes a connect
                    // request, as the "close" branch does.
                    WizardButtonPress("close");
                    if (retVal)
                    {
                    _messageService.ShowInformation("NVM write complete!", SYRELIX.domain.Enums.SeverityEnum.Information, false);
                    }

                    
                }
            }

            return retVal;
        }

        /// <summary>
        /// Writes each calibration register whose edited value differs from the value known to be
        /// in memory, then reads it back to verify. Returns true if at least one register was
        /// written and verified and none failed. Unchanged registers alone give false.
        /// </summary>
        private bool WriteCalibrationToNVM()
        {
            bool success = false;
            try
            {
                int retValue = 0;
                // A fixed set of six NVM2 addresses, processed in this order: TX current, master
                // gain, R1 and R2 gain, R1 and R2 offset. The loop stops at the first failure, so
                // the registers after it stay unwritten.
                uint[] writeAddresses = new uint[] { _calibrationService.TXCurrentAddressNVM2, _calibrationService.MasterGainAddressNVM2, _calibrationService.R1GainAddressNVM2, _calibrationService.R2GainAddressNVM2, _calibrationService.R1OffsetAddressNVM2, _calibrationService.R2OffsetAddressNVM2 };
                // Uses the first memory type named NVM or FTP in the loaded register file. Its
                // registers carry both the edited Value and the last known MemoryValue as hex
                // strings.
                MemoryTypeViewModel nvmMemory = _boardMemoryService.ReadFileMemoryTypes.FirstOrDefault(mem =>
                    mem.Name == "NVM" ||
                    mem.Name == "FTP"
                );
                if(nvmMemory != null)
                {
                    foreach (uint addr in writeAddresses)
                    {
                        RegisterViewModel reg = nvmMemory.Registers.FirstOrDefault(r => r.Address == addr);
                        if(reg != null)
                        {
                            // The comparison is on the strings, so for example "1A" and "001A"
                            // count as different and the register is written.
                            if(reg.Value != reg.MemoryValue)
                            {
                                Console.WriteLine("Writing {0} to reg {1}", reg.Value, addr.ToString("X2"));
                                // Value is parsed as hex into 16 bits, so "1F4" becomes 500. A
                                // non-hex string, or one above FFFF, throws, and the catch below
                                // reports it as a write error.
                                ushort regValue = UInt16.Parse(reg.Value, NumberStyles.HexNumber);
                                bool result = _zEvkitComm.WriteRegister(0, addr, regValue);
                                if (result)
                                {
                                    // Read-back check: a nonzero status in retValue or a value
                                    // that differs from the one written stops the loop with
                                    // failure.
                                    uint readRegVal = _zEvkitComm.ReadRegister(0, addr, out retValue);
                                    if (retValue != 0 || readRegVal != regValue)
                                    {
                                        _messageService.ShowInformation("NVM write check failed at address: " + addr.ToString("X2"), SYRELIX.domain.Enums.SeverityEnum.Information, true);
                                        success = false;
                                        break;
                                    }
                                    // Marks the register as matching memory, so a later write
                                    // skips it.
                                    reg.MemoryValue = reg.Value;
                                    success = true;
                                }
                                else
                                {
                                    _messageService.ShowInformation("NVM write failed at address: " + addr.ToString("X2"), SYRELIX.domain.Enums.SeverityEnum.Information, true);
                                    success = false;
                                    break;
                                }
                            }
                            else
                            {
                                // Skipped registers leave success as it was, so success reflects
                                // the outcome of the last register actually written.
                                Console.WriteLine("Reg {0} skipped", addr.ToString("X2"));
                            }
                        }
                        else
                        {
                            // A missing address stops the remaining writes.
                            _messageService.ShowInformation("NVM reg " + addr.ToString("X2") + " not found!", SYRELIX.domain.Enums.SeverityEnum.Information, true);
                            success = false;
                            break;
                        }
                    }
                }
                else
                {
                    // success stays false on this path.
                    _messageService.ShowInformation("NVM memory error!", SYRELIX.domain.Enums.SeverityEnum.Information, true);
                }
            }
            catch
            {
                // Any exception ends up here, including a hex parse error. Registers written
                // before it keep their updated MemoryValue.
                _messageService.ShowInformation("NVM write error!", SYRELIX.domain.Enums.SeverityEnum.Information, true);
                success = false;
            }
            return success;
        }

        #endregion


        /// <summary>
        /// Only these two properties reach the calibration service. Other view-model changes are
        /// ignored here.
        /// </summary>
        private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MaxSamplerate")
                _calibrationService.MaxSamplerate = (ADC_SAMPLERATES)ViewModel.MaxSamplerate;
            else if (e.PropertyName == "Average")
                _calibrationService.Average = ViewModel.Average;
        }

        /// <summary>
        /// Dispatches on the command parameter: "0" to "5" show a step, "next" advances, "close"
        /// closes the wizard window, and anything else only logs. Each step branch sets the shown
        /// view and SelectedCalibrationIndex together and publishes the step's name.
        /// </summary>
        private void WizardButtonPress(string parameter)
        {
            // "0" shows step 1 like "1" does, but leaves CalibrationViewVisibility as it is.
            if (parameter == "0")
            {
                // Nothing selected
                Console.WriteLine("change to nothing");
                ViewModel.CalibrationViewControl = SelectSetup.View;
                ViewModel.SelectedCalibrationIndex = 1;
                _eventAggregator.GetEvent<CurrentCalibrationViewEvent>().Publish("SelectSetupView");
                return;
            }
            if (parameter == "1")
            {
                // SelectSetup
                Console.WriteLine("change to select setup");
                ViewModel.CalibrationViewControl = SelectSetup.View;
                ViewModel.SelectedCalibrationIndex = 1;
                ViewModel.CalibrationViewVisibility = true;
                _eventAggregator.GetEvent<CurrentCalibrationViewEvent>().Publish("SelectSetupView");
                return;
            }
            if (parameter == "2")
            {
                // TXCurrent
                Console.WriteLine("change to current");
                ViewModel.CalibrationViewControl = TXCurrentSetup.View;
                ViewModel.SelectedCalibrationIndex = 2;
                ViewModel.CalibrationViewVisibility = true;
                _eventAggregator.GetEvent<CurrentCalibrationViewEvent>().Publish("TXCurrentSetupView");
                return;
            }
            if (parameter == "3")
            {
                // Gain stage
                Console.WriteLine("change to gain");
                ViewModel.CalibrationViewControl = GainStage.View;
                ViewModel.SelectedCalibrationIndex = 3;
                ViewModel.CalibrationViewVisibility = true;
                _eventAggregator.GetEvent<CurrentCalibrationViewEvent>().Publish("GainStageCalibrationView");
                return;
            }
            if (parameter == "4")
            {
                Console.WriteLine("change to offset");
                // Offset Compensation
                ViewModel.CalibrationViewControl = OffsetCompensation.View;
                ViewModel.SelectedCalibrationIndex = 4;
                // With setup 0, step 4 is the last, so the proceed button is relabelled. Nothing
                // in this method sets the label back for setup 1.
                if (ViewModel.SetupChosen == 0)
                    ViewModel.ProceedButtonText = "Finish Calibration";

                ViewModel.CalibrationViewVisibility = true;
                _eventAggregator.GetEvent<CurrentCalibrationViewEvent>().Publish("OffsetCompensationView");
                return;
            }
            if (parameter == "5")
            {
                // Mismatch Compensation
                Console.WriteLine("change to mismatch");
                ViewModel.CalibrationViewControl = MismatchCompensation.View;
                ViewModel.SelectedCalibrationIndex = 5;
                ViewModel.CalibrationViewVisibility = true;
                _eventAggregator.GetEvent<CurrentCalibrationViewEvent>().Publish("MismatchCompensationView");
                return;
            }
            if (parameter == "next")
            {
                Console.WriteLine("change to next");
                // Setup 1 has five steps, any other value four. For example, setup 0 on step 3
                // goes to step 4, and on step 4 it offers the NVM write and returns to step 1
                // through "0". Setup 1 on step 4 goes on to step 5.
                if (ViewModel.SetupChosen == 1)
                {
                    if (ViewModel.SelectedCalibrationIndex >= 5)
                    {
                        CheckAndAskUserNVMWrite();
                        WizardButtonPress("0");
                    }
                    else
                    {
                        // Calling back into the numbered branches keeps one place that sets the
                        // view, the index and the published name.
                        int next = ViewModel.SelectedCalibrationIndex + 1;
                        WizardButtonPress(next.ToString());
                    }
                }
                else
                {
                    if (ViewModel.SelectedCalibrationIndex >= 4)
                    {
                        CheckAndAskUserNVMWrite();
                        WizardButtonPress("0");
                    }
                    else
                    {
                        int next = ViewModel.SelectedCalibrationIndex + 1;
                        WizardButtonPress(next.ToString());
                    }
                }
                return;
            }
            if (parameter == "close")
            {
                Console.WriteLine("close");
                _eventAggregator.GetEvent<CurrentCalibrationViewEvent>().Publish("Nothing");
                _communicationService.CalibrationWizardIsOpen = false;
                // Finds the wizard window by the Name of its ContentControl content and closes
                // only the first match. Exceptions for a single window are swallowed, so the
                // search goes on through the rest.
                foreach (System.Windows.Window window in System.Windows.Application.Current.Windows)
                {
                    try
                    {
                        if (window != null)
                        {
                            if (window.Content != null)
                            {
                                if (window.Content is System.Windows.Controls.ContentControl)
                                {
                                    if ((window.Content as System.Windows.Controls.ContentControl).Name != null)
                                    {
                                        if ((window.Content as System.Windows.Controls.ContentControl).Name == "CalibrationWizardWindow")
                                        {
                                            window.Close();
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                }

                // After the window closes, background monitoring is re-enabled and then a connect
                // request is published.
                _eventAggregator.GetEvent<BackgroundMonitoringEvent>().Publish("enable");

                _eventAggregator.GetEvent<ConnectEvent>().Publish("connect");

                return;
            }

            Console.WriteLine("unknown button");
        }

        /// <summary>
        /// Shows the TX current step but sets SelectedCalibrationIndex to 1. A following "next"
        /// therefore computes 2 and shows the same TX current view again.
        /// </summary>
        public void CalibrationSetupChosenCommand()
        {
            // TXCurrent
            Console.WriteLine("change to current");
            ViewModel.CalibrationViewControl = TXCurrentSetup.View;
            ViewModel.SelectedCalibrationIndex = 1;
            ViewModel.CalibrationViewVisibility = true;
            _eventAggregator.GetEvent<CurrentCalibrationViewEvent>().Publish("TXCurrentSetupView");
        }

        /// <summary>
        /// "0" selects setup 0 and disables the Mismatch step. Any other string selects setup 1
        /// with Mismatch enabled. Both paths enable proceeding and show the step area.
        /// </summary>
        public void CalibrationSetupChosen(string obj)
        {
            if (obj == "0")
            {
                ViewModel.ProceedButtonEnabled = true;
                ViewModel.SetupChosen = 0;
                ViewModel.MismatchCompensationButtonEnabled = false;
                ViewModel.CalibrationViewVisibility = true;
            }
            else
            {
                ViewModel.ProceedButtonEnabled = true;
                ViewModel.SetupChosen = 1;
                ViewModel.MismatchCompensationButtonEnabled = true;
                ViewModel.CalibrationViewVisibility = true;
            }
        }

        /// <summary>
        /// Gets a CRC from the board memory service and writes it to register 0x10 over the kit
        /// link. It then mirrors the CRC as four hex digits into the register at list index 0x10 of
        /// the first memory type, for example 0x1F4 shows as "01F4".
        /// </summary>
        public void UpdateMemoryCRC()
        {
            ushort CRC = _boardMemoryService.GetMemoryCRC2551(true, 0);
            _zEvkitComm.WriteRegister(0, 0x10, CRC);

            // Update memory tab
            _boardMemoryService.ReadFileMemoryTypes[0].Registers[0x10].Value = CRC.ToString("X4");

        }

        #endregion

        #region IPresenter implementation
        /// <summary>
        /// Drops the two event subscriptions made in the constructor, so the event aggregator stops
        /// calling into this presenter.
        /// </summary>
        protected override void Clean()
        {
            _eventAggregator.GetEvent<WindowClosingEvent>().Unsubscribe(WindowClosingEventHandler);
            _eventAggregator.GetEvent<SetupChosenEvent>().Unsubscribe(CalibrationSetupChosen);
        } 
        #endregion
    }
}
