/*
 * Runs a gain stage calibration on the connected device. On Start it lowers the master gain
 * register step by step from its maximum until the sin/cos amplitude falls below the user's
 * voltage target, then keeps whichever of the last two gains is closer and stores it on the chip
 * and in the register view. The constructor wires the event aggregator subscriptions, the view
 * model's command and a BackgroundWorker whose DoWork is DoCalibration, and the worker reaches the
 * view only through the dispatcher-marshalled Update helpers. The runCalibration flag is shared
 * between the UI handlers and the worker: Start sets it, Stop, view changes and Clean clear it,
 * and the worker's loops test it. The AGC selections switch the view between the automatic target
 * and this manual calibration and publish the choice to other views.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SYRELIX.domain.Enums;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.infrastructure.wpf;
using SYRELIX.modules.content.ViewModels;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.services.Enums;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using EVKComLIB;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using MessageBox = System.Windows.MessageBox;

namespace SYRELIX.modules.content.Presenters
{
    /// <summary>
    /// State is kept in fields shared by the UI thread and the worker thread, and the worker relies
    /// on the addresses, mask and gain limits the constructor chose for the session's device.
    /// </summary>
    public class WizardGainStageCalibration2550ViewPresenter : PresenterDisposibleBase<IWizardGainStageCalibration2550View, WizardGainStageCalibration2550ViewModel>
    {
        private readonly IDialogService _dialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;
        private readonly ILoggerService _loggerService;
        private readonly ICommunicationService _communicationService;
        private readonly IBoardMemoryService _boardMemoryService;
        private readonly IZEvkitComm _zEvkitComm;
        private readonly ICommunicationState _communicationState;
        private readonly IManager _manager;
        private readonly ICalibrationService _calibrationService;
        private readonly IMessageService _messageService;
        /// <summary>
        /// Samplerate used by every ReadData call in a run. DoCalibration resets it to the
        /// service's MaxSamplerate, PeriodDetection steps it upward and PeriodToSamplerate receives
        /// it by reference, so this initial value holds only until the first run.
        /// </summary>
        ADC_SAMPLERATES Samplerate = ADC_SAMPLERATES.SAMPLERATE_24MHZ_TESTMODE1;
        /// <summary>
        /// After the constructor this holds 5000 when the kit reports selection 1, 3300 for
        /// selection 2, and 0 for any other selection or when the query throws.
        /// </summary>
        int VDD;

        /// <summary>
        /// Runs DoCalibration off the UI thread; its IsBusy check keeps a second Start from
        /// launching a parallel run.
        /// </summary>
        BackgroundWorker calibrator;
        /// <summary>
        /// Cooperative stop flag. Only a Start command sets it true; Stop, view change events,
        /// Clean and worker completion clear it, and the period detection loop and the gain search
        /// test it on each pass.
        /// </summary>
        private bool runCalibration;
        /// <summary>
        /// Stays true unless SetupChosenEvent delivers something other than "1". When false,
        /// DoCalibration skips the rotation check, period detection and samplerate calculation and
        /// searches with 50 samples at MaxSamplerate.
        /// </summary>
        bool isMotorSetupSelected = true;
        /// <summary>
        /// Raw master gain register words read before the search. Every gain write during the
        /// search merges the new gain into these words outside masterGainMask, and
        /// RestoreMasterGainBackup writes them back whole.
        /// </summary>
        UInt16 MasterGainSRBBackup;
        UInt16 MasterGainNVMBackup;
        private bool SamplerateCalcSuccess;
        private ADC_TRIGGER_MODES triggerCh;
        /// <summary>
        /// Device-specific register addresses, gain bit mask and gain limits, filled once by the
        /// constructor from the calibration service.
        /// </summary>
        private UInt16 masterGainAddressSRB;
        private UInt16 masterGainAddressNVM;
        private UInt16 masterGainMinValue;
        private UInt16 masterGainMaxValue;
        private UInt16 masterGainMask;
        private UInt16 txCurrentAddressSRB;
        private UInt16 txCurrentAddressNVM;
        /// <summary>
        /// Each dependency is asserted non-null before it is stored. The VDD query is wrapped in an
        /// empty catch so that a failing kit leaves VDD at its default 0 instead of aborting
        /// construction; the register read for the AGC mode below is not wrapped.
        /// </summary>
        public WizardGainStageCalibration2550ViewPresenter(
            IWizardGainStageCalibration2550View view,
            IEventAggregator eventAggregator,
            ICommunicationService communicationService,
            ILoggerService loggerService,
            IDialogService dialogService, 
            ILocalizationService localizationService,
            IBoardMemoryService boardMemoryService,
            IZEvkitComm zEvkitComm, 
            ICommunicationState communicationState,
            IManager manager, 
            ICalibrationService calibrationService,
            IMessageService messageService)
            : base(view)
        {

            Watcher.AssertNotNull(() => eventAggregator);
            Watcher.AssertNotNull(() => communicationService);
            Watcher.AssertNotNull(() => loggerService);
            Watcher.AssertNotNull(() => dialogService);
            Watcher.AssertNotNull(() => localizationService);
            Watcher.AssertNotNull(() => boardMemoryService);
            Watcher.AssertNotNull(() => zEvkitComm);
            Watcher.AssertNotNull(() => communicationState);
            Watcher.AssertNotNull(() => manager);
            Watcher.AssertNotNull(() => calibrationService);
            Watcher.AssertNotNull(() => messageService);

            _eventAggregator = eventAggregator;
            _loggerService = loggerService;
            _localizationService = localizationService;
            _dialogService = dialogService;
            _communicationService = communicationService;
            _boardMemoryService = boardMemoryService;
            _zEvkitComm = zEvkitComm;
            _communicationState = communicationState;
            _manager = manager;
            _calibrationService = calibrationService;
            _messageService = messageService;

            // The view change event prepares or stops the calibration, the setup event chooses
            // between motor and static mode, and the two GainOffset events keep this view's AGC
            // selection in step with the gain/offset view.
            _eventAggregator.GetEvent<CurrentCalibrationViewEvent>().Subscribe(ExecuteClean);
            _eventAggregator.GetEvent< SetupChosenEvent >().Subscribe(CalibrationSetupChosen);
            _eventAggregator.GetEvent<GainOffsetSetOnAGC>().Subscribe(UpdateComboBoxSelectionOn);
            _eventAggregator.GetEvent<GainOffsetSetOffAGC>().Subscribe(UpdateComboBoxSelectionOff);
            // HandleCalibrationCommand starts the worker for the parameter "Start" and treats
            // every other parameter as Stop.
            this.ViewModel.CalibrationCommand = new DelegateCommand<string>(this.HandleCalibrationCommand);
            calibrator = new BackgroundWorker();
            calibrator.DoWork += new DoWorkEventHandler(DoCalibration);
            // RunWorkerCompleted is raised after DoCalibration ends by any path, including its
            // early returns and caught exceptions, so the Start button and the flag are reset
            // there rather than in each exit branch.
            calibrator.RunWorkerCompleted += Calibrator_RunWorkerCompleted;
            try
            {
                VDD = _zEvkitComm.GetSelectedVdd();
                if (VDD == 1)
                    VDD = 5000;
                else if (VDD == 2)
                    VDD = 3300;
                else
                    VDD = 0;
            }
            catch { }
            ViewModel.CurrentAction = "";
            ViewModel.Periods = _calibrationService.Periods;
            ViewModel.PropertyChanged += HandlePropertyChanged;
            runCalibration = false;
            UpdateStartCalibrationVisibility(true);

            // If bit 0x02 of register 0x41 in bank 1 is set, the AGC mode index is 1; for example
            // a read of 0x03 gives index 1 and 0x01 gives index 0. HandlePropertyChanged is
            // already subscribed, so this assignment can publish WizardChangeAgcMode during
            // construction if the view model raises the change.
            if ((_zEvkitComm.ReadRegister(1, 0x41, out int readStatus) & 0x02) == 0)
                ViewModel.AgcModeControlIndex = 0;
            else
                ViewModel.AgcModeControlIndex = 1;

            // A PointsPerPeriod of 0 is treated as unset and replaced by the default 400, as
            // ExecuteClean also does.
            if (ViewModel.PointsPerPeriod == 0)
                UpdatePointsPerPeriod(400);

            // Module 0 triggers on the first edge and any other module on the second; every
            // ReadData call in a run uses this edge.
            triggerCh = 
                _zEvkitComm.GetSelectedModule() == 0
                ? ADC_TRIGGER_MODES.ADC_TRIGGER_ON_FIRST_EDGE
                : ADC_TRIGGER_MODES.ADC_TRIGGER_ON_SECOND_EDGE;

            // IPS2550 and RAA2P2551 share the second set of addresses, mask and limits, and every
            // other device name takes the first set. The addresses are parsed as hexadecimal text,
            // so a value whose text is "1A" becomes 26.
            if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2550)
            {
                this.masterGainAddressSRB   = Convert.ToUInt16(_calibrationService.MasterGainAddressSRB2.ToString(), 16);
                this.masterGainAddressNVM   = Convert.ToUInt16(_calibrationService.MasterGainAddressNVM2.ToString(), 16);
                this.txCurrentAddressSRB    = Convert.ToUInt16(_calibrationService.TXCurrentAddressSRB2.ToString(), 16);
                this.txCurrentAddressNVM    = Convert.ToUInt16(_calibrationService.TXCurrentAddressNVM2.ToString(), 16);
                this.masterGainMask         = _calibrationService.MasterGainBitMask2;
                this.masterGainMinValue     = _calibrationService.MasterGainMinValue2;
                this.masterGainMaxValue     = _calibrationService.MasterGainMaxValue2;
            }
            else if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_RAA2P2551)
            {
                this.masterGainAddressSRB    = Convert.ToUInt16(_calibrationService.MasterGainAddressSRB2.ToString(), 16);
                this.masterGainAddressNVM    = Convert.ToUInt16(_calibrationService.MasterGainAddressNVM2.ToString(), 16);
                this.txCurrentAddressSRB     = Convert.ToUInt16(_calibrationService.TXCurrentAddressSRB2.ToString(), 16);
                this.txCurrentAddressNVM     = Convert.ToUInt16(_calibrationService.TXCurrentAddressNVM2.ToString(), 16);
                this.masterGainMask          = _calibrationService.MasterGainBitMask2;
                this.masterGainMinValue      = _calibrationService.MasterGainMinValue2;
                this.masterGainMaxValue      = _calibrationService.MasterGainMaxValue2;
            }
            else
            {
                this.masterGainAddressSRB   = Convert.ToUInt16(_calibrationService.MasterGainAddressSRB.ToString(), 16);
                this.masterGainAddressNVM   = Convert.ToUInt16(_calibrationService.MasterGainAddressNVM.ToString(), 16);
                this.txCurrentAddressSRB    = Convert.ToUInt16(_calibrationService.TXCurrentAddressSRB.ToString(), 16);
                this.txCurrentAddressNVM    = Convert.ToUInt16(_calibrationService.TXCurrentAddressNVM.ToString(), 16);
                this.masterGainMask         = _calibrationService.MasterGainBitMask;
                this.masterGainMinValue     = _calibrationService.MasterGainMinValue;
                this.masterGainMaxValue     = _calibrationService.MasterGainMaxValue;
            }
        }

        /// <summary>
        /// Shows Start again, clears the flag and publishes ReadClickEvent with 1, the same event
        /// the TX current step publishes after it changes registers.
        /// </summary>
        void Calibrator_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            UpdateStartCalibrationVisibility(true);
            runCalibration = false;
            _eventAggregator.GetEvent<ReadClickEvent>().Publish(1);
        }
        /// <summary>
        /// Each Update helper makes one view model assignment through a blocking Dispatcher.Invoke.
        /// DoCalibration can therefore call them from the worker thread, and it continues only
        /// after the UI thread has applied the value.
        /// </summary>
        private void UpdateAction(string action)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                ViewModel.CurrentAction = action;
            });
        }
        private void UpdateSinVpkpk(double value)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                ViewModel.SinVpkpk = Math.Round(value * 1, 3, MidpointRounding.AwayFromZero);
            });
        }
        private void UpdateCosVpkpk(double value)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                ViewModel.CosVpkpk = Math.Round(value * 1, 3, MidpointRounding.AwayFromZero);
            });
        }
        private void UpdateMasterGain(double value)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                ViewModel.MasterGain = value;
            });
        }
        private void UpdatePointsPerPeriod(double value)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // The value is rounded to whole points with midpoints away from zero, so 399.5
                // becomes 400 and 399.4 becomes 399.
                ViewModel.PointsPerPeriod = Math.Round(value, 0, MidpointRounding.AwayFromZero);
            });
        }

        private void UpdateOptimalVpkpk(double value)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                ViewModel.OptimalVpkpk = value;
            });
        }
        /// <summary>
        /// The Start button stays hidden for the whole run: DoCalibration hides it on entry and
        /// RunWorkerCompleted shows it again.
        /// </summary>
        private void UpdateStartCalibrationVisibility(bool value)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                ViewModel.StartCalibrationVisibility = value;
            });
        }
        private void UpdateStopCalibrationVisibility(bool value)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                ViewModel.StopCalibrationVisibility = value;
            });
        }
        /// <summary>
        /// The GainOffset handlers call this to switch AgcControlIndex from outside this view.
        /// </summary>
        private void UpdateAGC(int value)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                ViewModel.AgcControlIndex = value;
            });
        }
        
        /// <summary>
        /// "Start" shows the Stop button and launches the worker only when it is idle, so a second
        /// Start during a run only logs "Calibration busy". Any other parameter shows Start, hides
        /// Stop and clears runCalibration. The worker sees the cleared flag at its next loop test,
        /// so stopping is not immediate, and any register restore happens inside DoCalibration.
        /// </summary>
        private void HandleCalibrationCommand(string parameter)
        {
            if (parameter == "Start")
            {
                UpdateStopCalibrationVisibility(true);
                if (!calibrator.IsBusy)
                {
                    runCalibration = true;
                    Console.WriteLine("Start calibration");
                    calibrator.RunWorkerAsync();
                }
                else
                    Console.WriteLine("Calibration busy");
            }
            else
            {
                UpdateStartCalibrationVisibility(true);
                UpdateStopCalibrationVisibility(false);
                Console.WriteLine("Stop calibration");
                runCalibration = false;
            }
        }
        /// <summary>
        /// Reads a block at the current Samplerate and asks the service for the period time,
        /// stepping Samplerate up while the result is below 0.08. The last measured period and the
        /// sample arrays return through the ref parameters, Samplerate is updated in place, and
        /// NumberOfSamplesToRead is read but not changed.
        /// </summary>
        private void PeriodDetection(ref double periodTime, ref UInt32 NumberOfSamplesToRead, ref double[] sin, ref double[] cos)
        {
            string actionText = "Detecting period length";
            // On a 4-wire or analog I2C link the interfaces are closed and the IC reset before the
            // ADC reads, with a 30 ms pause after the reset; the matching Initialize calls at the
            // end reopen the link.
            if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
            {
                _zEvkitComm.CloseInterfaces();
                _zEvkitComm.ResetIC(_zEvkitComm.GetSelectedModule());
                Thread.Sleep(30);
            }
            do
            {
                UpdateAction(actionText);
                Console.WriteLine($"Trying samplerate {Samplerate.ToString()}");
                _calibrationService.ReadData(Samplerate, NumberOfSamplesToRead, out sin, out cos, 0, triggerCh);
                periodTime = _calibrationService.GetPeriodTime(ref sin, Samplerate, false);
                // A period below 0.08 counts as not detected. For example, a result of 0.05 moves
                // Samplerate to the next enum value, adds a dot to the status text and tries
                // again.
                if (periodTime < 0.08)
                {
                    Samplerate += 1;
                    // Stepping stops once the enum's integer value reaches 38. The loop then ends
                    // with periodTime holding the last short result, and DoCalibration rejects a
                    // period only when it is zero or negative.
                    if ((int)Samplerate < 38)
                    {
                        actionText += ".";
                        // In a do-while, continue jumps to the while test, so a cleared
                        // runCalibration ends the stepping between attempts.
                        continue;
                    }
                    break;
                }

                Console.WriteLine($"Period Detected: {periodTime.ToString()} | @ Samplerate {Samplerate.ToString()}");

                break;
            } while (runCalibration);
            // Reopens the link closed above. The two Initialize calls differ only in their last
            // argument, which is true for 4-wire and false for analog I2C.
            if (_zEvkitComm.GetIs4Wire())
            {
                _zEvkitComm.CloseInterfaces();
                _zEvkitComm.Initialize(
                    _zEvkitComm.GetSelectedModule(),
                    0,
                    _zEvkitComm.GetSelectedVdd(),
                    false,
                    true,
                    true
                    );
                Thread.Sleep(20);
            }
            else if (_zEvkitComm.GetIsAnalogI2c())
            {
                _zEvkitComm.CloseInterfaces();
                _zEvkitComm.Initialize(
                    _zEvkitComm.GetSelectedModule(),
                    0,
                    _zEvkitComm.GetSelectedVdd(),
                    false,
                    true,
                    false
                    );
                Thread.Sleep(20);
            }
        }
       

        /// <summary>
        /// Worker body, run in this order: optional TX current setup, then for a motor setup the
        /// rotation check and period detection, then the samplerate calculation, a backup of both
        /// master gain registers, the write of the maximum gain and the downward search. Failures
        /// before the backup simply return, and failures after the first gain write restore the
        /// backup. Exceptions are caught and reported as an internal error, and the finally block
        /// stops the ADC on every exit.
        /// </summary>
        private void DoCalibration(object sender, DoWorkEventArgs e)
        {
            // A static setup keeps these 50 samples, while for a motor setup PeriodToSamplerate
            // receives the count by reference. The search reads sample index 25, so the count must
            // stay at least 26.
            UInt32 NumberOfSamplesToRead = 50;

            // Sign reference for the deviation. It is never changed from true, so the search
            // continues while the amplitude is at or above the target and stops at the first
            // reading below it.
            Boolean tempAgeTargetResult = true;
            Boolean resultAgeTarget;

            double[] cos;
            double[] sin;
            double periodTime = 0;
            int readStatus = 0;

            double ageTargetDeviation;
            bool result = false;

            ushort MasterGainCurrentValue = 0;

            // Each run starts from the service's maximum samplerate, whatever an earlier run or
            // PeriodDetection left in the field.
            Samplerate = _calibrationService.MaxSamplerate;

            // Gain value from the previous iteration and, in previousDeviation, its deviation; when
            // the comparison flips, the gain with the smaller deviation is written as the result.
            UInt32 Temp = 0;
            double previousDeviation = double.MaxValue;

            // Hide Start Calibration Button
            UpdateStartCalibrationVisibility(false);

            try
            {
                Console.WriteLine("Start of calibration");
                UpdateAction("Calibration started");

                // The question is asked on each run while the service reports the TX current as
                // not calibrated. Answering No skips the write, and the calibration goes on in
                // both cases.
                if (_calibrationService.TXCurrentCalibrated == false)
                {
                    if (_dialogService.ShowMessageBox("The TX Current was not configured yet.\nSet to initial value of 1mA?", "TX Current not configured", DialogMessageBoxButton.YesNo) == DialogMessageBoxResult.Yes)
                    {
                        UInt32 txCurrentValue = 0xDF;   // Initial value of 1mA
                        // Any exception in this block is swallowed, and the calibration continues
                        // with the TX current registers unchanged or only partly changed.
                        try
                        {
                            MemoryTypeViewModel memory;
                            // The NVM-type memory may be named FTP or NVM; the first match is
                            // used.
                            memory = _boardMemoryService.ReadFileMemoryTypes.FirstOrDefault(mem => mem.Name == "FTP" || mem.Name == "NVM");
                            if (memory != null)
                            {
                                var reg = memory.Registers.FirstOrDefault(reg2 => reg2.Address == txCurrentAddressNVM);

                                if (reg != null)
                                {
                                    UInt16 newValue;
                                    // This is a read-modify-write of the view's hex text. For
                                    // example, "0123" with a mask of 0x00FF becomes 0x0100 | (0xDF
                                    // & 0xFF) = 0x01DF, which is stored as "01DF".
                                    newValue = Convert.ToUInt16(reg.Value, 16);
                                    newValue &= (UInt16)~(UInt16)_calibrationService.TXCurrentBitMask;
                                    newValue |= (UInt16)(txCurrentValue & _calibrationService.TXCurrentBitMask);
                                    reg.Value = newValue.ToString("X4");
                                    // The NVM register is written to the chip only over 4-wire or
                                    // analog I2C; otherwise only the view value changes.
                                    // MemoryValue follows Value only after a successful write, so
                                    // the two differ when a write fails.
                                    if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
                                    {
                                        if (_zEvkitComm.WriteRegister(0x00, (UInt32)txCurrentAddressNVM, (UInt32)newValue))
                                            reg.MemoryValue = reg.Value;
                                    }
                                }
                            }

                            memory = _boardMemoryService.ReadFileMemoryTypes.FirstOrDefault(mem => mem.Name == "SRB");
                            if (memory != null)
                            {
                                var reg = memory.Registers.FirstOrDefault(reg2 => reg2.Address == txCurrentAddressSRB);
                                if (reg != null)
                                {
                                    UInt16 newValue;
                                    newValue = Convert.ToUInt16(reg.Value, 16);
                                    newValue &= (UInt16)~(UInt16)_calibrationService.TXCurrentBitMask;
                                    newValue |= (UInt16)(txCurrentValue & _calibrationService.TXCurrentBitMask);
                                    reg.Value = newValue.ToString("X4");
                                    if (_zEvkitComm.WriteRegister(0x01, (UInt32)txCurrentAddressSRB, (UInt32)newValue))
                                        reg.MemoryValue = reg.Value;
                                }
                            }
                            // TxCurrentNotWritten is set even when neither memory type nor
                            // register was found, as long as nothing threw.
                            _calibrationService.TxCurrentNotWritten = true;
                            _eventAggregator.GetEvent<ReadClickEvent>().Publish(1);
                        }
                        catch
                        { }
                    }
                }

                // Static setups skip this block and leave periodTime at 0, which is why the period
                // check below applies only to motor setups.
                if (isMotorSetupSelected)
                {
                    if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
                    {
                        _zEvkitComm.CloseInterfaces();
                        _zEvkitComm.ResetIC(_zEvkitComm.GetSelectedModule());
                        Thread.Sleep(30);
                    }
                    // The ADC is started here only for motor setups, but the finally block stops
                    // it on every run.
                    _zEvkitComm.StartADC(false, true, false);
                    UpdateAction("Target rotation check");
                    _calibrationService.ReadData(Samplerate, NumberOfSamplesToRead, out sin, out cos, 0, triggerCh);
                    // A failed rotation check only shows a warning; the run does not return here,
                    // and period detection follows.
                    if (_calibrationService.DetectTargetRotation(ref sin) == false)
                    {
                        _messageService.ShowInformation("Please make sure that the target is rotating at a constant speed and click OK", SeverityEnum.Warning, false);
                        UpdateAction("Target rotation check failed");
                    }
                    PeriodDetection(ref periodTime, ref NumberOfSamplesToRead, ref sin, ref cos);
                }

                // A stop during period detection ends the run here, before any master gain
                // register was written, so nothing needs restoring.
                if (runCalibration == false)
                {
                    UpdateAction("Calibration canceled");
                    Console.WriteLine("Calibration canceled");
                    return;
                }

                if (periodTime <= 0 && isMotorSetupSelected)
                {
                    UpdateAction("Unable to detect period length");
                    _messageService.ShowInformation("Unable to detect period length.\nThe target rotation speed could be too low!", SeverityEnum.Warning, true);
                    Console.WriteLine("Could not calculate period time or samples to request");
                    return;
                }

                double numberOfSamplesPerPeriod = 0;
                if (isMotorSetupSelected)
                {
                    Console.WriteLine("Period to Samplerate calculation");
                    // The detected period, the requested number of periods and the points per
                    // period go in; Samplerate, the points per period and NumberOfSamplesToRead
                    // come back through the ref arguments.
                    SamplerateCalcSuccess = _calibrationService.PeriodToSamplerate(_calibrationService.Periods, (uint)ViewModel.PointsPerPeriod, periodTime, ref Samplerate, ref numberOfSamplesPerPeriod, ref NumberOfSamplesToRead);
                }
                else
                {
                    // Static setups keep MaxSamplerate and 50 samples, and
                    // numberOfSamplesPerPeriod stays 0, so the displayed points per period becomes
                    // 0 below.
                    SamplerateCalcSuccess = true;
                }
                

                if (SamplerateCalcSuccess == false)
                {
                    UpdateAction("Number of points to read is out of range");
                    _messageService.ShowInformation("Specified combination of Points per Period and Number of Periods is out of range!", SeverityEnum.Warning, true);
                    Console.WriteLine("Could not calculate Samplerate or Points to Read for specified period time and points per period");
                    return;
                }

                Console.WriteLine($"Samplerate: {Samplerate.ToString()} | Timespan: {periodTime * _calibrationService.Periods} | Points per period: {Math.Round(numberOfSamplesPerPeriod, 0, MidpointRounding.AwayFromZero)} | Points to read: {NumberOfSamplesToRead}");

                UpdatePointsPerPeriod(numberOfSamplesPerPeriod);

                UpdateAction("Register backup");



                //Read the Master Gain Value
                MasterGainNVMBackup = (ushort)_zEvkitComm.ReadRegister(0, masterGainAddressNVM, out readStatus);
                // Bank 0 is used with the NVM address and bank 1 with the SRB address throughout.
                // A nonzero status aborts before any gain write, so no restore is needed on this
                // path.
                if (readStatus != 0)
                {
                    UpdateAction("Memory read failed");
                    _messageService.ShowInformation("Memory read failed!", SeverityEnum.Warning, true);
                    Console.WriteLine("memory read failed");
                    return;
                }
                MasterGainSRBBackup = (ushort)_zEvkitComm.ReadRegister(1, masterGainAddressSRB, out readStatus);
                if (readStatus != 0)
                {
                    UpdateAction("Memory read failed");
                    _messageService.ShowInformation("Memory read failed!", SeverityEnum.Warning, true);
                    Console.WriteLine("memory read failed");
                    return;
                }

                UpdateAction("Initializing the Master Gain register");
                // The search starts at the maximum gain and moves down one step per reading, so
                // the first gain whose amplitude falls below the target ends it.
                MasterGainCurrentValue = masterGainMaxValue;

                // The new gain is ORed into the backup word after its mask bits are cleared; for
                // example, backup 0x1234 with mask 0x00FF and gain 0x20 gives 0x1220. When NVM is
                // also written, result reflects only that second write.
                result = _zEvkitComm.WriteRegister(1, (uint)masterGainAddressSRB, (uint)(MasterGainSRBBackup & ~masterGainMask | (uint)MasterGainCurrentValue));

                if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
                    result = _zEvkitComm.WriteRegister(0, (uint)masterGainAddressNVM, (uint)(MasterGainNVMBackup & ~masterGainMask | (uint)MasterGainCurrentValue));

                // Both backups are restored here, because the SRB write may already have changed
                // the chip even when the later NVM write failed.
                if (result == false)
                {
                    UpdateAction("Memory write failed");
                    _messageService.ShowInformation("Memory write failed!", SeverityEnum.Warning, true);
                    Console.WriteLine("memory write failed");
                    RestoreMasterGainBackup();
                    return;
                }

                do
                {
                    UpdateAction("Reading Data");
                    _calibrationService.ReadData(Samplerate, NumberOfSamplesToRead, out sin, out cos, 0, triggerCh);
                    // The samples are averaged using the service's Average setting before the
                    // amplitude is read.
                    _calibrationService.FilterData(ref sin, ref cos, _calibrationService.Average);

                    // The amplitude is sqrt(sin² + cos²) at sample 25, and the view model's target
                    // is multiplied by 1000 to match the data. For example, sin 600 and cos 800
                    // give 1000, which against a target of 0.9 gives a deviation of 100.
                    ageTargetDeviation = Math.Sqrt(Math.Pow(sin[25], 2) + Math.Pow(cos[25], 2)) -
                                         ViewModel.UserSelectedVoltageTarget * 1000;

                    // The sign goes into resultAgeTarget and the magnitude stays in
                    // ageTargetDeviation, so the two gains on either side of the crossing can be
                    // compared by distance.
                    if (ageTargetDeviation < 0)
                    {
                        ageTargetDeviation = -ageTargetDeviation;
                        resultAgeTarget = false; // Negative result of comparison
                    }
                    else
                        resultAgeTarget = true;

                    // Detect when the comparison result toggles state (positive, negative)
                    if (resultAgeTarget != tempAgeTargetResult)
                    {
                        // Temp holds the previous gain value here; the gain with the smaller
                        // deviation in millivolts is kept in both Temp and MasterGainCurrentValue,
                        // and the register is then written with Temp.
                        if (previousDeviation > ageTargetDeviation)
                            Temp = MasterGainCurrentValue;
                        else
                            MasterGainCurrentValue = (ushort)Temp;
                        
                        // Example: gain 10 reads 950 against a target of 900 (50 above) and gain 9
                        // reads 880 (20 below); since 50 > 20, gain 9 is written. Had gain 9 read
                        // 820 (80 below), gain 10 would be written instead. If even the maximum
                        // gain reads below target, previousDeviation is still double.MaxValue and
                        // the maximum is kept. Only SRB is written at this point; UpdateRegisters
                        // writes both registers afterwards.
                        result = _zEvkitComm.WriteRegister(1, (uint)masterGainAddressSRB, (uint)(MasterGainSRBBackup & ~masterGainMask | (uint)Temp));
                        break;
                    }
                    else
                    {
                        // The gain just measured and its deviation are recorded before stepping
                        // down, so the crossing branch can compare against them.
                        Temp = MasterGainCurrentValue;
                        previousDeviation = ageTargetDeviation;
                        // At masterGainMinValue the search cannot go lower. The warning is shown
                        // and the loop ends with result from the last write, so if that write
                        // succeeded the minimum gain is stored as the outcome.
                        if (MasterGainCurrentValue > masterGainMinValue)
                        {
                            UpdateAction("Reducing Master Gain");
                            MasterGainCurrentValue--;
                            result = _zEvkitComm.WriteRegister(1, (uint)masterGainAddressSRB, (uint)(MasterGainSRBBackup & ~masterGainMask | (uint)MasterGainCurrentValue));

                            if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
                                result = _zEvkitComm.WriteRegister(0, (uint)masterGainAddressNVM, (uint)(MasterGainNVMBackup & ~masterGainMask | (uint)MasterGainCurrentValue));

                            UpdateMasterGain(MasterGainCurrentValue);
                            // A failed write ends the search, and with result false the code after
                            // the loop restores the backup.
                            if (result == false)
                            {
                                break;
                            }
                        }
                        else
                        {
                            _messageService.ShowInformation("Warning: Master Gain register low limit reached!", SeverityEnum.Warning, false);

                            Console.WriteLine("Can't reduce master gain");
                            UpdateAction("Can't reduce Master Gain");
                            break;
                        }
                    }
                } while (runCalibration);

                // A stop during the search skips storing the result, and the backed-up master gain
                // is written back.
                if (runCalibration)
                {
                    // result holds the outcome of the last gain write in the search, or of the
                    // initial write when the loop ended without writing.
                    if (result)
                    {
                        // Update new calibrated gain value to Registers TAB
                        if (UpdateRegisters(MasterGainCurrentValue))
                        {
                            UpdateAction("Calibration complete");
                            UpdateStopCalibrationVisibility(false);
                            UpdateStartCalibrationVisibility(true);
                            _messageService.ShowInformation("Calibration complete!", SeverityEnum.Warning, false);
                            Console.WriteLine("End of calibration");
                            // Both service flags are set only when the register update succeeds.
                            _calibrationService.GainStageCalibrated = true;
                            _calibrationService.GainStageNotWritten = true;
                        }
                        else
                        {
                            UpdateAction("Memory write failed");
                            _messageService.ShowInformation("Memory write failed!", SeverityEnum.Warning, true);
                            Console.WriteLine("End of calibration - memory write failed");
                        }
                    }
                    else
                    {
                        UpdateAction("Memory write failed");
                        _messageService.ShowInformation("Memory write failed!", SeverityEnum.Warning, true);
                        Console.WriteLine("memory write failed");
                        RestoreMasterGainBackup();
                    }
                }
                else
                {
                    RestoreMasterGainBackup();
                    UpdateAction("Calibration canceled");
                    _messageService.ShowInformation("Calibration canceled.", SeverityEnum.Information, false);
                }
            }
            catch
            {
                UpdateAction("Internal error");
                _messageService.ShowInformation("Calibration stopped due to internal error!", SeverityEnum.Warning, true);
            }
            finally
            {
                // This runs on every exit, including the early returns above: ADC triggering is
                // switched off before the ADC is stopped.
                _zEvkitComm.TriggerADC(ADC_SAMPLERATES.SAMPLERATE_10KHZ, 300, ADC_TRIGGER_MODES.ADC_TRIGGER_OFF);
                _zEvkitComm.StopADC();
            }
        }

        /// <summary>
        /// Writes the master gain read before the search back to SRB, and to NVM where the search
        /// also wrote it.
        /// </summary>
        private void RestoreMasterGainBackup()
        {
            // The whole backup words are written rather than masked merges, so every bit in these
            // registers returns to its state from before the search. The results of the writes are
            // not checked.
            _zEvkitComm.WriteRegister(1, (uint)masterGainAddressSRB, (uint)MasterGainSRBBackup);
            if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
                _zEvkitComm.WriteRegister(0, (uint)masterGainAddressNVM, (uint)MasterGainNVMBackup);
        }

        /// <summary>
        /// Merges the chosen gain into the view values of the NVM-type register (named NVM or FTP)
        /// and the SRB register under masterGainMask, and writes them to the chip. Returns false
        /// when either memory type or register is missing or anything throws. A failed chip write
        /// only leaves MemoryValue unchanged and does not make the result false.
        /// </summary>
        private Boolean UpdateRegisters(ushort MasterGainCurrentValue)
        {
            Boolean result = true;
            Console.WriteLine("Writing Master Gain Value: " + MasterGainCurrentValue.ToString("X2"));
            try
            {
                var memory = _boardMemoryService.ReadFileMemoryTypes.FirstOrDefault(mem => mem.Name == "NVM" || mem.Name == "FTP");
                if (memory != null)
                {
                    var reg = memory.Registers.FirstOrDefault(reg2 => reg2.Address == masterGainAddressNVM);
                    if (reg != null)
                    {
                        UInt16 newValue;
                        newValue = Convert.ToUInt16(reg.Value, 16);
                        newValue &= (UInt16)~masterGainMask;
                        // For example, view value "ABCD" with mask 0x00FF and gain 0x20 gives
                        // 0xAB20, which is stored as "AB20".
                        newValue |= (UInt16)(MasterGainCurrentValue & masterGainMask);
                        reg.Value = newValue.ToString("X4");
                        // The NVM chip write happens only over 4-wire or analog I2C, while the SRB
                        // write below always goes to the chip.
                        if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
                            if (_zEvkitComm.WriteRegister(0x00, (UInt32)masterGainAddressNVM, (UInt32)newValue))
                                reg.MemoryValue = reg.Value;
                    }
                    else
                        result = false;
                }
                else
                    result = false;

                memory = _boardMemoryService.ReadFileMemoryTypes.FirstOrDefault(mem => mem.Name == "SRB");
                if (memory != null)
                {
                    var reg = memory.Registers.FirstOrDefault(reg2 => reg2.Address == masterGainAddressSRB);
                    if (reg != null)
                    {
                        UInt16 newValue;
                        newValue = Convert.ToUInt16(reg.Value, 16);
                        newValue &= (UInt16)~masterGainMask;
                        newValue |= (UInt16)(MasterGainCurrentValue & masterGainMask);
                        reg.Value = newValue.ToString("X4");
                        if (_zEvkitComm.WriteRegister(0x01, (UInt32)masterGainAddressSRB, (UInt32)newValue))
                            reg.MemoryValue = reg.Value;
                    }
                    else
                        result = false;
                }
                else
                    result = false;
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Keeps the service's Periods in step with the view and applies the AGC selections.
        /// AgcControlIndex 0 hides both calibration buttons and the gain/status area, shows the AGC
        /// voltage target and publishes WizardSetOnAGCEvent. Any other index shows Start, the
        /// gain/status area and the custom target and publishes WizardSetOffAGCEvent.
        /// </summary>
        private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(this.ViewModel.Periods))
            {
                _calibrationService.Periods = this.ViewModel.Periods;
            }

            if (e.PropertyName == nameof(this.ViewModel.AgcControlIndex))
            {
                if (ViewModel.AgcControlIndex == 0)
                {
                    // Both branches pause 100 ms on the thread that raised the change before
                    // updating visibility.
                    System.Threading.Thread.Sleep(100);
                    UpdateStartCalibrationVisibility(false);
                    UpdateStopCalibrationVisibility(false);
                    ViewModel.MasterGainAndStatusVisibility = false;
                    ViewModel.AgcVoltageTargetVisibility = true;
                    ViewModel.CustomVoltageTargetVisibility = false;
                    _eventAggregator.GetEvent<WizardSetOnAGCEvent>().Publish(true);
                }
                else
                {
                    System.Threading.Thread.Sleep(100);
                    UpdateStartCalibrationVisibility(true);
                    UpdateStopCalibrationVisibility(false);
                    ViewModel.MasterGainAndStatusVisibility = true;
                    ViewModel.StartCalibrationVisibility = true;
                    ViewModel.StopCalibrationVisibility = false;
                    ViewModel.AgcVoltageTargetVisibility = false;
                    ViewModel.CustomVoltageTargetVisibility = true;
                    _eventAggregator.GetEvent<WizardSetOffAGCEvent>().Publish(true);
                }
            }

            if (e.PropertyName == nameof(this.ViewModel.AgcModeControlIndex))
            {
                
                // Mode index 0 publishes the 0.9 V peak selection and any other index the 1.5 V
                // peak selection.
                if (ViewModel.AgcModeControlIndex == 0)
                    _eventAggregator.GetEvent<WizardChangeAgcMode>().Publish("Select0p9Vpeak");
                else
                    _eventAggregator.GetEvent<WizardChangeAgcMode>().Publish("Select1p5Vpeak");
            }

        }

        /// <summary>
        /// Handles CurrentCalibrationViewEvent. When this view is shown, it sets the optimal
        /// peak-to-peak value for the supply, defaults PointsPerPeriod, reloads Periods and sets
        /// the buttons by AGC state. Any other view name only clears runCalibration, so a running
        /// calibration stops at its next check and, during the gain search, restores the backup.
        /// </summary>
        private void ExecuteClean(string obj)
        {

            if (obj.ToString() == "GainStageCalibrationView")
            {

                // VDD values other than 3300, including the 0 left by a failed or unknown query,
                // take the 5 V ideal value.
                if (VDD == 3300)
                    UpdateOptimalVpkpk(_calibrationService.IdealPkPk3v3);
                else
                    UpdateOptimalVpkpk(_calibrationService.IdealPkPk5v0);

                if (ViewModel.PointsPerPeriod == 0)
                    UpdatePointsPerPeriod(400);

                ViewModel.Periods = _calibrationService.Periods;
                // Showing this view also clears the flag, so a calibration running when this event
                // arrives stops as well.
                runCalibration = false;

                if (ViewModel.AgcControlIndex == 0)
                {
                    ViewModel.CustomVoltageTargetVisibility = false;
                    ViewModel.AgcVoltageTargetVisibility = true;
                    UpdateStartCalibrationVisibility(false);
                    UpdateStopCalibrationVisibility(false);

                }
                else
                {
                    ViewModel.CustomVoltageTargetVisibility = true;
                    ViewModel.AgcVoltageTargetVisibility = false;
                    UpdateStartCalibrationVisibility(true);
                    UpdateStopCalibrationVisibility(false);
                }
            }
            else
            {
                runCalibration = false;

            }
        }

        /// <summary>
        /// Reacts to AGC being turned on from the gain/offset view; the bool argument is not used.
        /// If the last known index was 1, it shows Start, the gain/status area and the AGC target
        /// and sets AgcControlIndex to 0, which reaches HandlePropertyChanged if the view model
        /// raises the change. Otherwise it hides both buttons and shows the custom target.
        /// </summary>
        public void UpdateComboBoxSelectionOn(bool a)
        {
            if (ViewModel.LastKnownAgcControlIndex == 1)
            {
                UpdateStartCalibrationVisibility(true);
                UpdateStopCalibrationVisibility(false);
                ViewModel.AgcVoltageTargetVisibility = true;
                ViewModel.CustomVoltageTargetVisibility = false;
                ViewModel.MasterGainAndStatusVisibility = true;
                UpdateAGC(0);

            }
            else
            {
                UpdateStartCalibrationVisibility(false);
                UpdateStopCalibrationVisibility(false);
                ViewModel.AgcVoltageTargetVisibility = false;
                ViewModel.CustomVoltageTargetVisibility = true;
                ViewModel.MasterGainAndStatusVisibility = false;
            }
        }
        /// <summary>
        /// Reacts to AGC being turned off from the gain/offset view. If the last known index was 0,
        /// it hides both buttons, shows the custom target and sets AgcControlIndex to 1, which can
        /// then run HandlePropertyChanged's non-zero branch. Otherwise AGC was already off and only
        /// the visibility is set.
        /// </summary>
        public void UpdateComboBoxSelectionOff(bool a)
        {

            if (ViewModel.LastKnownAgcControlIndex == 0)
            {
                UpdateStartCalibrationVisibility(false);
                UpdateStopCalibrationVisibility(false);
                ViewModel.AgcVoltageTargetVisibility = false;
                ViewModel.CustomVoltageTargetVisibility = true;
               


                Console.WriteLine("Changing AGC to OFF through GainOffsetView input");
                UpdateAGC(1);
            }
            else
            {
                UpdateStartCalibrationVisibility(true);
                UpdateStopCalibrationVisibility(false);
                ViewModel.AgcVoltageTargetVisibility = true;
                ViewModel.CustomVoltageTargetVisibility = false;
                Console.WriteLine("AGC was already OFF so GainOffsetView input doesn't matter");
            }

        }

        /// <summary>
        /// Any value other than "1", null included, selects the static setup for the next run; a
        /// run already in progress has read the flag at its start.
        /// </summary>
        public void CalibrationSetupChosen(string obj)
        {

            if (obj == "1")
            {
                this.isMotorSetupSelected = true;
            }
            else
            {
                this.isMotorSetupSelected = false;
            }
        }
        /// <summary>
        /// Clears runCalibration so a running worker stops at its next check, then unsubscribes the
        /// view change and setup handlers.
        /// </summary>
        protected override void Clean()
        {

            runCalibration = false;
            _eventAggregator.GetEvent<CurrentCalibrationViewEvent>().Unsubscribe(ExecuteClean);
            _eventAggregator.GetEvent<SetupChosenEvent>().Unsubscribe(CalibrationSetupChosen);
            return;
        }
    }
}
