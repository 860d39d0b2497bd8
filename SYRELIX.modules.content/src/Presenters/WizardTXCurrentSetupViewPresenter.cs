/*
 * Drives the TX current step of a calibration wizard, turning coil and supply parameters, a
 * hardware sweep or an external prediction into a TX bias current and its 8-bit register code. The
 * constructor reads per-device addresses and defaults from the calibration service and session
 * settings, binds the view model commands and builds the current table whose index equals the
 * register code. CalculateCommand dispatches on the selected mode: Manual calls CalculateTX
 * directly, Automatic runs a background sweep of the emitter code against ADC readings, and
 * Prediction runs an external predictor in a background worker and feeds its IBIAS into
 * CalculateTX. Both workers poll the shared runCalibration flag, which the stop command,
 * ExecuteClean and Clean clear to end a run. Results go to the device through the kit interface
 * and are mirrored in the board memory register view models.
 */
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.infrastructure.wpf;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.domain.Enums;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace SYRELIX.modules.content.Presenters
{
    public class WizardTXCurrentSetupViewPresenter : PresenterDisposibleBase<IWizardTXCurrentSetupView, ViewModels.WizardTXCurrentSetupViewModel>
    {
        private const string ipsVersion = "IPS2550";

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
        /// Divisor factors in the Ibias formula of CalculateTX: 35 when ViewModel.SingleModule is
        /// true, 50 otherwise, so a dual setup gets 35/50 = 0.7 times the bias of a single one for
        /// the same inputs.
        /// </summary>
        private static readonly int SingleModuleCoefficient = 35;
        private static readonly int DualModuleCoefficient = 50;

        /// <summary>
        /// One worker per long-running mode. Their DoWork and RunWorkerCompleted handlers are
        /// attached only in the Device_IPS2550 branch of the constructor, and the IsBusy checks in
        /// CalculateCommand keep each worker to one run at a time.
        /// </summary>
        BackgroundWorker automaticTXcalibratorWorker = new BackgroundWorker();
        BackgroundWorker predictionTXcalibratorWorker = new BackgroundWorker();

        /// <summary>
        /// Table of selectable TX bias currents. After construction it holds the GenerateValueList
        /// layout, where an entry's index equals its register code; CalculateTX and the automatic
        /// sweep both rely on that.
        /// </summary>
        private List<double> _txCurrentValues;

        /// <summary>
        /// Last code computed by CalculateTX, two range bits above six step bits; only the bits in
        /// TXCurrentBitMask reach the registers.
        /// </summary>
        int regValue;

        private Dictionary<string, uint?> IpsVariables;

        // IPS2550 or IPS2200
        // Master Gain
        ushort masterGainAddressSRB;       // Master Gain SRB address
        ushort masterGainAddressNVM;       // Master Gain NVM address
        ushort masterGainMinValue;         // Master Gain Min Value
        ushort masterGainMaxValue;         // Master Gain Max Value
        ushort masterGainMask;             // Master Gain Mask

        // TX Current
        ushort txCurrentAddressSRB;        // Emitter Calibration SRB Address
        ushort txCurrentAddressNVM;        // Emitter Calibration NVM Address
        ushort txCurrentMaxValue;          // Emitter Calibration Max Value
        ushort R1OffsetSRBBackup;          // OSC Calibration SRB Backup
        ushort R1OffsetNVMBackup;          // OSC Calibration NVM Backup
        ushort R2OffsetSRBBackup;          // OSC Calibration SRB Backup
        ushort R2OffsetNVMBackup;          // OSC Calibration NVM Backup
        ushort OffsetPolarityBitMask;      // OSC R1 Polarity Bit Position
        ushort OffsetValueBitMask;         // OSC R1 Polarity Bit Position
        ushort OffsetCombinedBitMask;      // OSC R1 Combined Bitmask
        ushort OffsetMaxValue;         // OSC Max Value
        ushort R1OffsetAddressSRB;       // OSC R1 SRB address
        ushort R1OffsetAddressNVM;       // OSC R1 NVM address
        ushort R2OffsetAddressSRB;       // OSC R2 SRB address
        ushort R2OffsetAddressNVM;       // OSC R2 NVM address


        /// <summary>
        /// Shared between the UI thread and the workers. It is set true only when a worker is
        /// started and cleared by the stop command, ExecuteClean and Clean; the workers poll it
        /// instead of using BackgroundWorker cancellation.
        /// </summary>
        bool runCalibration = false;

        /// <summary>
        /// Set by CalibrationSetupChosen; it selects the longer start prompt in the automatic run
        /// and removes Automatic from the mode list.
        /// </summary>
        bool isMotorSetupSelected = false;

        /// <summary>
        /// Asserts every dependency, subscribes to wizard events, binds commands, then applies
        /// per-device defaults and addresses. If the device matches none of the three branches, no
        /// defaults are set, so CalculateTX later finds qm = 0 and does nothing.
        /// </summary>
        public WizardTXCurrentSetupViewPresenter(IWizardTXCurrentSetupView view, IEventAggregator eventAggregator,
            ICommunicationService communicationService, ILoggerService loggerService, IDialogService dialogService,
            ILocalizationService localizationService, IBoardMemoryService boardMemoryService,
            IZEvkitComm zEvkitComm, ICommunicationState communicationState,
            ICalibrationService calibrationService,
            IManager manager,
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
            Watcher.AssertNotNull(() => calibrationService);
            Watcher.AssertNotNull(() => manager);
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

            // CurrentCalibrationViewEvent routes to ExecuteClean, which stops a running
            // calibration, and SetupChosenEvent rebuilds the mode list; Clean removes both
            // subscriptions.
            _eventAggregator.GetEvent<CurrentCalibrationViewEvent>().Subscribe(ExecuteClean);

            _eventAggregator.GetEvent<SetupChosenEvent>().Subscribe(CalibrationSetupChosen);

            var calculateCommand = new DelegateCommand<string>(CalculateCommand);
            ViewModel.CalculateButtonCommand = calculateCommand;

            var writeCommand = new DelegateCommand(WriteCommand);
            ViewModel.WriteButtonCommand = writeCommand;

            var changeTXCurrentSetupMode = new DelegateCommand(ChangeTXCurrentSetupModeCommand);
            ViewModel.ChangeTXCurrentSetupModeCommand = changeTXCurrentSetupMode;

            // The start button is shown and the stop button hidden until a calculation begins;
            // UpdateCalibrationButtonVisibility swaps them.
            ViewModel.CalculateTxCurrentButtonVisibility = true;
            ViewModel.StopTXCalibrationButtonVisibility = false;

            GenerateAvailableTXCurrentBiasValues();

            if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2550)
            {
                automaticTXcalibratorWorker.DoWork += DoAutomaticTXCalibration;
                automaticTXcalibratorWorker.RunWorkerCompleted += AutomaticTXCalibration_RunWorkerCompleted;

                predictionTXcalibratorWorker.DoWork += DoPredictionTXCalibration;
                predictionTXcalibratorWorker.RunWorkerCompleted += PredictionTXCalibration_RunWorkerCompleted;

                // With these defaults CalculateTX derives qm = (1/2)·√(1.6e-6 / 550e-12) ≈ 26.97,
                // the same value the Device_IPS2200 branch assigns to Q directly.
                ViewModel.QVisibility = false;
                ViewModel.R_CVisibility = true;
                ViewModel.L = 1.6;
                ViewModel.R = 2;
                ViewModel.C = 550;
                ViewModel.Fexc = 3;
                // IPS2550 TX Current and Master Gain addresses
                txCurrentAddressSRB = _calibrationService.TXCurrentAddressSRB2;
                // The stored number is reinterpreted: its decimal digits are parsed as
                // hexadecimal, so a stored 42 becomes 0x42 = 66. Any stored value of 10000 or more
                // has five digits, goes past 0xFFFF and makes Convert.ToUInt16 throw.
                String txCurrentSRB = (txCurrentAddressSRB.ToString());
                txCurrentAddressSRB = Convert.ToUInt16(txCurrentSRB, 16);     // SRB address

                txCurrentAddressNVM = _calibrationService.TXCurrentAddressNVM2;
                String txCurrentNVM = (txCurrentAddressNVM.ToString());
                txCurrentAddressNVM = Convert.ToUInt16(txCurrentNVM, 16);     // NVM address

                // Masks and limits are copied as they are, without the decimal-as-hex conversion
                // applied to the addresses.
                masterGainMask = _calibrationService.MasterGainBitMask2;
                masterGainMinValue = _calibrationService.MasterGainMinValue2;
                masterGainMaxValue = _calibrationService.MasterGainMaxValue2;

                masterGainAddressSRB = _calibrationService.MasterGainAddressSRB2;
                String mgainsrbstr = (masterGainAddressSRB.ToString());
                masterGainAddressSRB = Convert.ToUInt16(mgainsrbstr, 16);     // SRB address

                masterGainAddressNVM = _calibrationService.MasterGainAddressNVM2;
                String mgainnvmstr = (masterGainAddressNVM.ToString());
                masterGainAddressNVM = Convert.ToUInt16(mgainnvmstr, 16);     // NVM address

                // IPS2550 addresses
                OffsetPolarityBitMask = _calibrationService.OffsetPolarityBitMask2;
                OffsetValueBitMask = _calibrationService.OffsetValueBitMask2;
                OffsetCombinedBitMask = _calibrationService.OffsetCombinedBitMask2;
                OffsetMaxValue = _calibrationService.OffsetMaxValue2;

                R1OffsetAddressSRB = _calibrationService.R1OffsetAddressSRB2;
                String R1srb = (R1OffsetAddressSRB.ToString());
                R1OffsetAddressSRB = Convert.ToUInt16(R1srb, 16);     // SRB address

                R1OffsetAddressNVM = _calibrationService.R1OffsetAddressNVM2;
                String R1nvm = (R1OffsetAddressNVM.ToString());
                R1OffsetAddressNVM = Convert.ToUInt16(R1nvm, 16);     // NVM address

                R2OffsetAddressSRB = _calibrationService.R2OffsetAddressSRB2;
                String R2srb = (R2OffsetAddressSRB.ToString());
                R2OffsetAddressSRB = Convert.ToUInt16(R2srb, 16);     // SRB address

                R2OffsetAddressNVM = _calibrationService.R2OffsetAddressNVM2;
                String R2nvm = (R2OffsetAddressNVM.ToString());
                R2OffsetAddressNVM = Convert.ToUInt16(R2nvm, 16);     // NVM address
            }
            else if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_RAA2P2551)
            {
                ViewModel.QVisibility = false;
                ViewModel.R_CVisibility = true;
                ViewModel.L = 1.6;
                ViewModel.R = 2;
                ViewModel.C = 550;
                ViewModel.Fexc = 3;
            }
            else if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2200)
            {
                ViewModel.L = 1.6;
                ViewModel.Q = 26.97;
                ViewModel.Fexc = 3;
                // The IPS2200 wizard has no setup stage, and Manual is its only calculation.
                ViewModel.TXCalibrationModeComboBoxItemSource = new ObservableCollection<string>
                {
                    "Manual",
                };
                ViewModel.SelectModeIndex = 0;
            }

            // Called last so the starting SelectModeName shows its panel. GenerateValueList runs
            // after GenerateAvailableTXCurrentBiasValues, so the index-equals-code table is the
            // one the rest of the class sees. GetVDD supplies the VDD used by the Ibias formula.
            ChangeTXCurrentSetupModeCommand();
            GenerateValueList();
            GetVDD();
            GetSytemType();
        }

        /// <summary>
        /// Shows exactly one of the three mode panels based on SelectModeName; an unknown or empty
        /// name leaves the panel flags unchanged. Choosing Automatic also rebuilds the plot that
        /// UpdateGraph later draws into.
        /// </summary>
        private void ChangeTXCurrentSetupModeCommand()
        {
            // Update mode visibility
            ViewModel.SelectModeVisibilty = true;

            switch (ViewModel.SelectModeName)
            {
                case "Automatic":
                    ViewModel.AutomaticModeVisibility = true;
                    ViewModel.PredictionModeVisibility = false;
                    ViewModel.ManualModeVisibility = false;
                    SetupGraph();
                    break;
                case "Prediction":
                    ViewModel.AutomaticModeVisibility = false;
                    ViewModel.PredictionModeVisibility = true;
                    ViewModel.ManualModeVisibility = false;
                    break;
                case "Manual":
                    ViewModel.AutomaticModeVisibility = false;
                    ViewModel.PredictionModeVisibility = false;
                    ViewModel.ManualModeVisibility = true;
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Builds 256 entries in four blocks of 64, with steps of 0.5, 2, 8 and 32. Block b starts
        /// at index 64·b, so an entry's index equals the code (range &lt;&lt; 6) | step that
        /// CalculateTX packs: index 84 is block 1, step 20, value 40 and code 0x54. The list is
        /// unsorted and repeats small values, so the search in CalculateTX stops in the finest
        /// block that reaches the target. The top entry is 63 × 32 = 2016 at index 255.
        /// </summary>
        private void GenerateValueList()
        {
            _txCurrentValues = new List<double>();

            for (double i = 0; i <= 63; i++)
                _txCurrentValues.Add(i * 0.5);
            for (double i = 0; i <= 63; i++)
                _txCurrentValues.Add(i * 2);
            for (double i = 0; i <= 63; i++)
                _txCurrentValues.Add(i * 8);
            for (double i = 0; i <= 63; i++)
                _txCurrentValues.Add(i * 32);
        }

        /// <summary>
        /// Maps the kit's supply selector to volts: 1 gives 5, 2 gives 3.3, anything else 0. With
        /// 0, CalculateTX computes Ibias = 0, which selects index 0 and code 0.
        /// </summary>
        private void GetVDD()
        {
            int vdd = _zEvkitComm.GetSelectedVdd();

            if (vdd == 1)
            {
                ViewModel.VDD = 5;
            }
            else if (vdd == 2)
            {
                ViewModel.VDD = 3.3;
            }
            else
            {
                ViewModel.VDD = 0;
            }
        }

        private void GetSytemType()
        {
            ViewModel.DualModule = _zEvkitComm.GetPowerBothDevices();
        }

        /// <summary>
        /// The parameter "Start" launches the selected mode's worker. Any other value only clears
        /// runCalibration, and the worker reacts at its next check of the flag. Starting while the
        /// worker is busy still swaps the buttons but launches nothing. Manual ignores the
        /// parameter and computes on the calling thread.
        /// </summary>
        private void CalculateCommand(string parameter)
        {
            switch (ViewModel.SelectModeName)
            {
                case "Automatic":
                    if (parameter == "Start")
                    {
                        UpdateCalibrationButtonVisibility(true);

                        if (!automaticTXcalibratorWorker.IsBusy)
                        {
                            runCalibration = true;
                            Console.WriteLine("Start calibration");
                            automaticTXcalibratorWorker.RunWorkerAsync();
                        }
                        else
                        {
                            Console.WriteLine("Calibration busy");
                        }
                    }
                    else
                    {
                        UpdateCalibrationButtonVisibility(false);
                        Console.WriteLine("Stop calibration");
                        runCalibration = false;
                    }

                    break;
                case "Prediction":

                    if (parameter == "Start")
                    {
                        UpdateCalibrationButtonVisibility(true);

                        if (!predictionTXcalibratorWorker.IsBusy)
                        {
                            runCalibration = true;
                            Console.WriteLine("Start calibration");
                            predictionTXcalibratorWorker.RunWorkerAsync();
                        }
                        else
                        {
                            Console.WriteLine("Calibration busy");
                        }
                    }
                    else
                    {
                        UpdateCalibrationButtonVisibility(false);
                        Console.WriteLine("Stop calibration");
                        runCalibration = false;
                    }
                    break;
                case "Manual":
                    CalculateTX();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Derives the bias current from VDD, module type, L, Fexc and the quality factor qm,
        /// rounds it up to the next table current and packs that into a register code. It then
        /// writes the code into the TX current bits of the NVM/FTP and SRB registers. The
        /// prediction worker also calls it, with Ibias already holding the predicted value.
        /// </summary>
        private void CalculateTX()
        {
            // These locals shadow the address fields of the same names, and each device branch
            // recomputes them with the same decimal-as-hex conversion. If no branch matches, both
            // addresses and qm stay 0.
            ushort txCurrentAddressSRB = 0, txCurrentAddressNVM = 0;
            double qm = 0;
            if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2550)
            {
                // IPS2550 / RAA2P2551 TX Current addresses
                txCurrentAddressSRB = _calibrationService.TXCurrentAddressSRB2;
                String IPS2550_txCurrentSRB = (txCurrentAddressSRB.ToString());
                txCurrentAddressSRB = Convert.ToUInt16(IPS2550_txCurrentSRB, 16);     // SRB address

                txCurrentAddressNVM = _calibrationService.TXCurrentAddressNVM2;
                String IPS2550_txCurrentNVM = (txCurrentAddressNVM.ToString());
                txCurrentAddressNVM = Convert.ToUInt16(IPS2550_txCurrentNVM, 16);     // NVM address
                // qm = √(L/C) / R, with L scaled by 1e-6 and C by 1e-12; for L = 1.6, C = 550, R =
                // 2 it is about 26.97. R = 0 makes qm infinite, which passes the guard below and
                // gives Ibias = 0.
                qm = ((1 / ViewModel.R) * Math.Sqrt((ViewModel.L * 1e-6) / (ViewModel.C * 1e-12)));
            }
            else if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_RAA2P2551)
            {
                // IPS2550 / RAA2P2551 TX Current addresses
                txCurrentAddressSRB = _calibrationService.TXCurrentAddressSRB2;
                String IPS2550_txCurrentSRB = (txCurrentAddressSRB.ToString());
                txCurrentAddressSRB = Convert.ToUInt16(IPS2550_txCurrentSRB, 16);     // SRB address

                txCurrentAddressNVM = _calibrationService.TXCurrentAddressNVM2;
                String IPS2550_txCurrentNVM = (txCurrentAddressNVM.ToString());
                txCurrentAddressNVM = Convert.ToUInt16(IPS2550_txCurrentNVM, 16);     // NVM address
                qm = ((1 / ViewModel.R) * Math.Sqrt((ViewModel.L * 1e-6) / (ViewModel.C * 1e-12)));
            }
            else if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2200)
            {
                // IPS2200 TX Current addresses
                txCurrentAddressSRB = Convert.ToUInt16(_calibrationService.TXCurrentAddressSRB.ToString(), 16);     // SRB address
                txCurrentAddressNVM = Convert.ToUInt16(_calibrationService.TXCurrentAddressNVM.ToString(), 16);     // NVM address
                qm = ViewModel.Q;
            }

            // Nothing is computed or written unless L, qm and Fexc are all nonzero. In Prediction
            // mode this check still applies, even though Ibias comes from the predictor.
            if ((ViewModel.L != 0) && (qm != 0) && (ViewModel.Fexc != 0))
            {
                // Only calculate Ibias if not running prediction (already calculated in thread), else skip
                if (ViewModel.SelectModeName != "Prediction")
                {
                    // Ibias = VDD / (k·L·qm·Fexc) × 1e6 with k = 35 or 50, rounded to six
                    // decimals. Example: VDD 5, single module, L 1.6, qm 26.968, Fexc 3 gives 5 /
                    // 4530.6 × 1e6 ≈ 1103.6.
                    ViewModel.Ibias = Math.Round(ViewModel.VDD / ((ViewModel.SingleModule ? SingleModuleCoefficient : DualModuleCoefficient) * ViewModel.L * qm * ViewModel.Fexc) * 1e6, 6, MidpointRounding.AwayFromZero);
                }

                try
                {
                    int i = 0;
                    // The first entry at or above Ibias wins, and the bound Count - 1 keeps i
                    // valid. For 1103.6 the first three blocks top out at 31.5, 126 and 504, so
                    // the match is 35 × 32 = 1120 at index 227.
                    for (i = 0; i < _txCurrentValues.Count - 1; i++)
                    {
                        if (_txCurrentValues[i] >= ViewModel.Ibias)
                        {
                            break;
                        }
                    }

                    // The chosen current is never below Ibias unless Ibias exceeds 2016, in which
                    // case the last entry, 2016, is used.
                    ViewModel.TXCurrent = _txCurrentValues[i];

                    int range;
                    int calvalue;
                    // The range follows the block limits 31.5, 126 and 504, and calvalue is the
                    // step count within that block. Because the search stops in the finest block
                    // that reaches Ibias, range and calvalue reproduce the table index: 1120 gives
                    // range 3 and calvalue 35.
                    if (_txCurrentValues[i] <= 31.5)
                    {
                        range = 0;
                        calvalue = (int)(_txCurrentValues[i] / 0.5);
                    }
                    else if (_txCurrentValues[i] <= 126)// (31.5 * 4)
                    {
                        range = 1;
                        calvalue = (int)(_txCurrentValues[i] / 2);
                    }
                    else if (_txCurrentValues[i] <= 504)// (31.5 * 16)
                    {
                        range = 2;
                        calvalue = (int)(_txCurrentValues[i] / 8);
                    }
                    else
                    {
                        range = 3;
                        calvalue = (int)(_txCurrentValues[i] / 32);
                    }

                    // (3 << 6) | 35 = 0xE3 = 227, which is the same as the table index of 1120.
                    regValue = ((range << 6) & 0xC0) | calvalue & 0x3F;

                    ViewModel.WriteButtonIsEnabled = true;
                }
                catch
                {
                    ViewModel.TXCurrent = 0;
                    ViewModel.WriteButtonIsEnabled = false;
                }

                try
                {
                    // NVM Write
                    var memory = _boardMemoryService.ReadFileMemoryTypes.FirstOrDefault(mem => mem.Name == "NVM" || mem.Name == "FTP");
                    if (memory != null)
                    {
                        var register = memory.Registers.FirstOrDefault(reg => reg.Address == txCurrentAddressNVM);
                        if (register != null)
                        {
                            // register.Value holds hex text. Only the bits in TXCurrentBitMask are
                            // replaced and the rest are kept; with a mask of 0x00FF, text 12AB and
                            // code 0xE3 would become 12E3.
                            UInt16 value = Convert.ToUInt16(register.Value, 16);
                            value &= (UInt16)~_calibrationService.TXCurrentBitMask;
                            value |= (UInt16)(regValue & _calibrationService.TXCurrentBitMask);
                            register.Value = value.ToString("X4");
                            // The NVM register reaches the kit only over 4-wire or analog I2C; on
                            // other interfaces only the view model text changes. The first
                            // WriteRegister argument is 0 with the NVM address here and 1 with the
                            // SRB address below.
                            if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
                            {
                                if (_zEvkitComm.WriteRegister(0, (UInt32)txCurrentAddressNVM, value))
                                {
                                    // MemoryValue follows Value only after a successful device
                                    // write, so the two differ when the write fails.
                                    register.MemoryValue = register.Value;
                                }
                            }
                        }
                    }

                    // SRB / Working Memory Write
                    memory = _boardMemoryService.ReadFileMemoryTypes.FirstOrDefault(mem => mem.Name == "SRB");
                    if (memory != null)
                    {
                        var register = memory.Registers.FirstOrDefault(reg => reg.Address == txCurrentAddressSRB);
                        if (register != null)
                        {
                            UInt16 value = Convert.ToUInt16(register.Value, 16);
                            value &= (UInt16)~_calibrationService.TXCurrentBitMask;
                            value |= (UInt16)(regValue & _calibrationService.TXCurrentBitMask);
                            register.Value = value.ToString("X4");
                            // Unlike the NVM write, the SRB write is attempted on every interface.
                            if (_zEvkitComm.WriteRegister(1, (UInt32)txCurrentAddressSRB, value))
                            {
                                register.MemoryValue = register.Value;
                            }
                        }
                    }

                    _calibrationService.TxCurrentNotWritten = true;

                    _eventAggregator.GetEvent<ReadClickEvent>().Publish(1);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// true shows Stop and hides Calculate; false does the reverse. Each change is posted
        /// through the application dispatcher, so callers need not be on the UI thread, and on the
        /// UI thread Invoke runs inline.
        /// </summary>
        private void UpdateCalibrationButtonVisibility(bool v)
        {
            if (v)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(
                    new Action(() => ViewModel.CalculateTxCurrentButtonVisibility = false));
                System.Windows.Application.Current.Dispatcher.Invoke(
                    new Action(() => ViewModel.StopTXCalibrationButtonVisibility = true));
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(
                    new Action(() => ViewModel.CalculateTxCurrentButtonVisibility = true));
                System.Windows.Application.Current.Dispatcher.Invoke(
                    new Action(() => ViewModel.StopTXCalibrationButtonVisibility = false));
            }
        }


        /// <summary>
        /// Sweeps the emitter code down from 0xFF, reading the ADC after each step. The sweep ends
        /// when the signal magnitude falls to 70% of the first reading, the code reaches 0 or
        /// runCalibration is cleared. Beforehand it saves the timing and calibration registers,
        /// forces AGC off and disables background monitoring. Afterwards it reinitialises the
        /// interface, stores either the code it found or the saved 0x07 value, and restores the
        /// saved registers.
        /// </summary>
        private void DoAutomaticTXCalibration(object sender, DoWorkEventArgs e)
        {
            String startMessageDialogBox;
            if (isMotorSetupSelected)
            {
                startMessageDialogBox = "The automatic mode will require you to remove the target. Use the manual mode if this is not possible.\n\nPlease remove the target from the sensor and click OK";
            }
            else
            {
                startMessageDialogBox = "Please remove the target from the sensor and click OK";
            }

            _messageService.ShowInformation(startMessageDialogBox, SeverityEnum.Info);

            uint burstTime;
            uint measurementInterval;
            uint emitterOn;
            uint oscOnTime;
            uint timeOffset;
            uint mode;
            uint emitterCalibrated;
            uint oscCalibration;
            uint agcDisabled;
            uint oscCalibrationMaxValue;
            uint emitterOffAddValue;
            int shortRead;
            int[] data;
            double differential;
            double pseudoSensorDifferential;
            double magnitude;
            double magnitudeThreshold;
            uint halfVdd = 0;

            // Snapshot of the registers the sweep overwrites, written back at the end. 0x07 is
            // read here but left out of the final restore; it is written instead with either the
            // result or this saved value.
            burstTime = _zEvkitComm.ReadRegister(0, 0x00, out shortRead);         // Burst_Settings
            emitterOn = _zEvkitComm.ReadRegister(0, 0x02, out shortRead);         // Emitter_On_Time;
            timeOffset = _zEvkitComm.ReadRegister(0, 0x04, out shortRead);            // Emitter_Off_Time;
            oscOnTime = _zEvkitComm.ReadRegister(0, 0x06, out shortRead);         // Osc_On_Time;
            measurementInterval = _zEvkitComm.ReadRegister(0, 0x07, out shortRead);   // Measurement_Interval;
            mode = _zEvkitComm.ReadRegister(1, 0x42, out shortRead);                  // OperatingMode
            emitterCalibrated = _zEvkitComm.ReadRegister(0, 0x44, out shortRead);         // Emitter Calibration Address
            oscCalibration = _zEvkitComm.ReadRegister(0, 0x46, out shortRead);         // Osc Address
            _zEvkitComm.ReadRegister(1, 0x47, out shortRead);          // Osc2 Address

            if (_zEvkitComm.GetSelectedVdd() == 1)
            {
                halfVdd = 2500;
            }
            else if (_zEvkitComm.GetSelectedVdd() == 2)
            {
                halfVdd = 1650;
            }

            // Bit 9 of register 0x00 is agc_dis, set when the AGC is off. AGC is forced off
            // before measuring. When it started on (bit clear), it is turned on again at the end.
            agcDisabled = (_zEvkitComm.ReadRegister(0, 0x00, out shortRead) >> 9) & 0x01;
            // When AGC started off, it is switched on here for a second. The unconditional off
            // below then applies in both cases, and because the end-of-run check acts only when
            // AGC started on, it stays off.
            if (agcDisabled == 1)
            {
                _eventAggregator.GetEvent<WizardSetOnAGCEvent>().Publish(true);
                System.Threading.Thread.Sleep(1000);
            }
            // The offset registers are set to OffsetMaxValue, and the emitter code starts at 0xFF,
            // the top of the 256-entry table (2016).
            _zEvkitComm.WriteRegister(1, 0x44, OffsetMaxValue);
            _zEvkitComm.WriteRegister(1, 0x46, OffsetMaxValue);

            emitterOffAddValue = 0xFF;
            _zEvkitComm.WriteRegister(1, 0x47, emitterOffAddValue);   // IPS2550 Emitter offset sensing current add
            // The low seven bits of 0x78 replace the low seven bits of the 0x02 value written
            // below; its upper nine bits are kept.
            oscCalibrationMaxValue = _zEvkitComm.ReadRegister(0, 0x78, out shortRead) & 0x007F;   // OscADC MaxValue
            _eventAggregator.GetEvent<WizardSetOffAGCEvent>().Publish(true);
            System.Threading.Thread.Sleep(1000);
            _eventAggregator.GetEvent<BackgroundMonitoringEvent>().Publish("disable");
            System.Threading.Thread.Sleep(100);

            // 4-wire and analog I2C write the setup to bank 0 addresses; other interfaces write
            // the same values to bank 1 registers 0x44, 0x46, 0x42 and 0x47.
            if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
            {
                _zEvkitComm.WriteRegister(0, 0x04, OffsetMaxValue);
                _zEvkitComm.WriteRegister(0, 0x06, OffsetMaxValue);

                _zEvkitComm.WriteRegister(0, 0x02, emitterOn & 0xFF80 | (oscCalibrationMaxValue & 0x007F));       // Set for Max Amp with highest offset current
                _zEvkitComm.WriteRegister(0, 0x07, emitterOffAddValue);   // IPS2550 Emitter offset sensing current add
            }
            else
            {
                _zEvkitComm.WriteRegister(1, 0x44, OffsetMaxValue);
                _zEvkitComm.WriteRegister(1, 0x46, OffsetMaxValue);

                _zEvkitComm.WriteRegister(1, 0x42, emitterOn & 0xFF80 | (oscCalibrationMaxValue & 0x007F));       // Set for Max Amp with highest offset current
                _zEvkitComm.WriteRegister(1, 0x47, emitterOffAddValue);   // IPS2550 Emitter offset sensing current add
            }

            //If firmware not ready, need to reset the IC.
            if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
            {
                _zEvkitComm.WriteRegister(0, 0x07, emitterOffAddValue);   // Start at 0xFF so will step down to 0x00 and cover entire range)
                Thread.Sleep(30);
                _zEvkitComm.CloseInterfaces();
                _zEvkitComm.ResetIC(_zEvkitComm.GetSelectedModule());         // Reset is required because firmware coming out of reset is not ready in 4-Wire.
                Thread.Sleep(30);
            }

            // Reference reading with the code at 0xFF. The magnitude √(d0² + d1²) sets the
            // threshold at 70%: in 4-wire at 5 V, readings 3000 and 2500 give d = 500 and 0,
            // magnitude 500, threshold 350. ReadADC must return at least two values.
            _zEvkitComm.StartADC(false, false, false);
            data = _zEvkitComm.ReadADC();
            _zEvkitComm.StopADC();

            // Account for error bias in the ADC readings.
            if (_zEvkitComm.GetIs4Wire())
            {
                // In 4-wire the ADC outputs are offset by half the supply (2500 at 5 V, 1650 at
                // 3.3 V), which is subtracted here. halfVdd stays 0 for any other supply selection.
                differential = data[0] - halfVdd;
                pseudoSensorDifferential = data[1] - halfVdd;
            }
            else
            {
                differential = data[0];
                pseudoSensorDifferential = data[1];
            }
            magnitude = Math.Sqrt(Math.Pow(pseudoSensorDifferential, 2) + Math.Pow(differential, 2));
            magnitudeThreshold = magnitude * 0.7;

            // If a stop arrived during setup, the sweep is skipped, but the reinitialisation and
            // restore below still run.
            if (runCalibration)
            {
                try
                {
                    // The condition holds whenever the reference magnitude is above 0, so the
                    // first pass measures again at 0xFF; a zero reference skips the loop and
                    // leaves the code at 0xFF. Each pass draws, applies and measures the current
                    // code, then decrements. On exit the code is one below the code whose reading
                    // ended the loop, or 0 when the range ran out.
                    while (((magnitude > magnitudeThreshold) && (emitterOffAddValue > 0x00)) && runCalibration)
                    {
                        // The cast index stays within 0..255, matching the 256-entry table.
                        // UpdateGraph needs the PlotModel that SetupGraph creates.
                        UpdateGraph(_txCurrentValues[(int)emitterOffAddValue]);
                        if (_zEvkitComm.GetIs4Wire())
                        {
                            // The interfaces are reopened before each write; the last Initialize
                            // argument is true for 4-wire and false for analog I2C.
                            _zEvkitComm.CloseInterfaces();
                            _zEvkitComm.Initialize(_zEvkitComm.GetSelectedModule(), 0, _zEvkitComm.GetSelectedVdd(), false, true, true);
                            Thread.Sleep(20);
                        }
                        else if (_zEvkitComm.GetIsAnalogI2c())
                        {
                            _zEvkitComm.CloseInterfaces();
                            _zEvkitComm.Initialize(_zEvkitComm.GetSelectedModule(), 0, _zEvkitComm.GetSelectedVdd(), false, true, false);
                            Thread.Sleep(20);
                        }

                        // Depending on IC we need to update the value differently
                        if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
                        {
                            // On 4-wire and analog I2C the new code goes to bank 0 0x07 with an IC
                            // reset before measuring; other interfaces write bank 1 0x47 without a
                            // reset.
                            _zEvkitComm.WriteRegister(0, 0x07, emitterOffAddValue);     // Update emitter with new value
                            Thread.Sleep(30);

                            _zEvkitComm.CloseInterfaces();
                            _zEvkitComm.ResetIC(_zEvkitComm.GetSelectedModule());         // Reset is required to update Emitter so we use new value on next analysis run
                            Thread.Sleep(30);
                        }
                        else
                        {
                            _zEvkitComm.WriteRegister(1, 0x47, emitterOffAddValue);
                        }

                        _zEvkitComm.StartADC(false, false, false);
                        data = _zEvkitComm.ReadADC();
                        _zEvkitComm.StopADC();

                        if (_zEvkitComm.GetIs4Wire())
                        {
                            differential = data[0] - halfVdd;
                            pseudoSensorDifferential = data[1] - halfVdd;
                        }
                        else
                        {
                            differential = data[0];
                            pseudoSensorDifferential = data[1];
                        }
                        magnitude = Math.Sqrt(Math.Pow(pseudoSensorDifferential, 2) + Math.Pow(differential, 2));

                        emitterOffAddValue--;
                    }

                    UpdateGraph(_txCurrentValues[(int)emitterOffAddValue]);
                }
                catch
                {
                    // An exception during the sweep is reported here, and the reinitialisation and
                    // restore steps below still run.
                    string result = "ERROR: Exception thrown during TX Automatic Current calibration";
                    _messageService.ShowInformation(result, SeverityEnum.Info, true);
                }
            }

            // Reset interfaces in case of early terminatation so we always get interface back
            if (_zEvkitComm.GetIs4Wire())
            {
                _zEvkitComm.CloseInterfaces();
                _zEvkitComm.Initialize(_zEvkitComm.GetSelectedModule(), 0, _zEvkitComm.GetSelectedVdd(), false, true, true);
                Thread.Sleep(20);
            }
            else if (_zEvkitComm.GetIsAnalogI2c())
            {
                _zEvkitComm.CloseInterfaces();
                _zEvkitComm.Initialize(_zEvkitComm.GetSelectedModule(), 0, _zEvkitComm.GetSelectedVdd(), false, true, false);
                Thread.Sleep(20);
            }

            // With the run still active, the code found is written to 0x07 and 0x47. It is also
            // set as both Value and MemoryValue of the emitter_calib register in the FTP and SRB
            // view models.
            if (runCalibration)
            {
                _zEvkitComm.WriteRegister(0, 0x07, emitterOffAddValue);     //   Write new value but do not reset for 4W, still results are not correct from firmware after stop
                _zEvkitComm.WriteRegister(0, 0x47, emitterOffAddValue);     //   Write new value for NVM

                // First() throws if there is no FTP or SRB memory, or no emitter_calib register;
                // the worker then ends with that error, which the completion handler reports.
                var registerViewModel = _boardMemoryService.ReadFileMemoryTypes.First(mem => mem.Name == "FTP").Registers.First(r => r.Name == "emitter_calib");
                registerViewModel.Value = emitterOffAddValue.ToString("X4");

                var registerViewModel2 = _boardMemoryService.ReadFileMemoryTypes.First(mem => mem.Name == "SRB").Registers.First(r => r.Name == "emitter_calib");
                registerViewModel2.Value = emitterOffAddValue.ToString("X4");

                registerViewModel.MemoryValue = emitterOffAddValue.ToString("X4");
                registerViewModel2.MemoryValue = emitterOffAddValue.ToString("X4");
            }
            else        // Stopped, Write original values
            {
                _zEvkitComm.WriteRegister(0, 0x07, measurementInterval);     //   Write original value but do not reset for 4W, still results are not correct from firmware after stop
                _zEvkitComm.WriteRegister(0, 0x47, measurementInterval);     //   Write original value for NVM

                var registerViewModel = _boardMemoryService.ReadFileMemoryTypes.First(mem => mem.Name == "FTP").Registers.First(r => r.Name == "emitter_calib");
                registerViewModel.Value = measurementInterval.ToString("X4");

                var registerViewModel2 = _boardMemoryService.ReadFileMemoryTypes.First(mem => mem.Name == "SRB").Registers.First(r => r.Name == "emitter_calib");
                registerViewModel2.Value = measurementInterval.ToString("X4");

                registerViewModel.MemoryValue = measurementInterval.ToString("X4");
                registerViewModel2.MemoryValue = measurementInterval.ToString("X4");
            }

            // Set the registers back to what we know.
            _zEvkitComm.WriteRegister(0, 0x00, burstTime);                      // Burst_Settings
            _zEvkitComm.WriteRegister(0, 0x02, emitterOn);                      // Emitter_On_Time
            _zEvkitComm.WriteRegister(0, 0x04, timeOffset);                     // Emitter_Off_Time
            _zEvkitComm.WriteRegister(0, 0x06, oscOnTime);                      // Osc_On_Time
            _zEvkitComm.WriteRegister(1, 0x42, mode);                          // OperatingMode
            _zEvkitComm.WriteRegister(1, 0x44, emitterCalibrated);              // Emitter Calibration Address
            _zEvkitComm.WriteRegister(1, 0x46, oscCalibration);                 // Osc Address

            // This turns AGC on only when it was on at the start (agc_dis clear), which reverses
            // the earlier forced state.
            if (agcDisabled == 0)
            {
                _eventAggregator.GetEvent<WizardSetOnAGCEvent>().Publish(true);
                System.Threading.Thread.Sleep(300);
            }
        }

        private void AutomaticTXCalibration_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Completion runs after DoWork returns or throws, so the re-read request is published
            // in every case.
            _eventAggregator.GetEvent<ReadClickEvent>().Publish(1);
            // A worker exception is reported as an error. Otherwise runCalibration still being true
            // means the run was not stopped, so the result is reported as complete.
            if (e.Error != null)
            {
                _messageService.ShowInformation("ERROR: Exception thrown during TX Automatic Current calibration", SeverityEnum.Info, true);
            }
            else if (runCalibration)
            {
                _messageService.ShowInformation("Calibration complete!", SeverityEnum.Info);
            }
            else
            {
                _messageService.ShowInformation("Calibration canceled!", SeverityEnum.Info);
            }
            UpdateCalibrationButtonVisibility(false);
        }

        /// <summary>
        /// True when every character is a letter, digit, '.', ',', '-', '+' or space; an empty
        /// string also returns true. Characters such as &amp;, | or &gt; are rejected because the
        /// string becomes part of a line typed into cmd.exe. char.IsLetterOrDigit also accepts
        /// non-ASCII letters and digits.
        /// </summary>
        private static bool IsSafeCommandArgument(string argument)
        {
            return argument.All(c => char.IsLetterOrDigit(c) || c == '.' || c == ',' || c == '-' || c == '+' || c == ' ');
        }

        /// <summary>
        /// Builds an argument line from the view model's text fields and runs the predictor through
        /// cmd.exe in a folder under the user's application data. It then reads IBIAS from the JSON
        /// the predictor writes. A valid nonzero result becomes Ibias and is applied by CalculateTX
        /// on this worker thread; a stop request while the predictor ran discards it.
        /// </summary>
        private void DoPredictionTXCalibration(object sender, DoWorkEventArgs e)
        {
            // Each argument carries a leading space, and L and Fexc get a unit suffix: LStr 1.6
            // becomes " 1.6e-6" and FexcStr 3 becomes " 3e6". R_LStr and DeltaVIStr pass through
            // as typed.
            string L = " " + ViewModel.LStr + "e-6";
            string R = " " + ViewModel.R_LStr;
            string Fexc = " " + ViewModel.FexcStr + "e6";
            string dVI = " " + ViewModel.DeltaVIStr;

            if (!new[] { L, R, Fexc, dVI }.All(IsSafeCommandArgument))
            {
                _messageService.ShowInformation("Invalid prediction parameters", SeverityEnum.Info);
                return;
            }

            // cmd.exe starts in this folder, so the relative executable, model and output names
            // all resolve there.
            string preParFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Elmerex\\IPS2550\\PreParTX";
            string sCommand = "prepartx.exe -p model_tx_v1.sav" + L + R + Fexc + dVI;

            string outputFile = preParFolder + "\\output.json";
            try
            {
                // Deleting the old output first means any file found afterwards came from this
                // run. If the folder is missing, the exception is swallowed and the existence
                // check below reports no output.
                File.Delete(outputFile);
                Process cmd = new Process();
                cmd.StartInfo.WorkingDirectory = preParFolder;
                cmd.StartInfo.FileName = "cmd.exe";
                cmd.StartInfo.RedirectStandardOutput = true;
                cmd.StartInfo.RedirectStandardInput = true;
                cmd.StartInfo.UseShellExecute = false;
                cmd.StartInfo.CreateNoWindow = true;
                cmd.Start();

                // The command goes in through standard input. Closing the input makes cmd.exe exit
                // after running the line, which lets WaitForExit return.
                cmd.StandardInput.WriteLine(sCommand);
                cmd.StandardInput.Close();
                cmd.WaitForExit();
                cmd.Kill();
            }
            catch (Exception)
            {
            }

            if (!File.Exists(outputFile))
            {
                _messageService.ShowInformation("Prediction program produced no output", SeverityEnum.Info);
                return;
            }

            // The IBIAS entry is read as the text after the "IBIAS":{"0": key with braces and
            // quotes trimmed. A missing key makes IndexOf return -1, so reading starts near the
            // start of the file and the number fails to parse.
            string myvalue = File.ReadAllText(outputFile);
            int idx = myvalue.IndexOf("\"IBIAS\":{\"0\":");
            string IBIAS = myvalue.Substring(idx + ("\"IBIAS\":{\"0\":").Length).Trim(new char[] { '}', '\"' });
            double IBIASValue = 0;
            string IBIASNull = "";
            // Example: {"IBIAS":{"0":812.5}} leaves 812.5, parsed with invariant culture as 812.5.
            // A null entry leaves the text null, which fails to parse and is kept in IBIASNull.
            // Trim strips only the ends, so any keys after the entry make parsing fail, leaving
            // IBIASValue at 0 and showing the no-IBIAS message.
            try
            {
                IBIASValue = Convert.ToDouble(IBIAS, CultureInfo.InvariantCulture);
            }
            catch
            {
                IBIASNull = IBIAS;
            }

            // A stop during the predictor run ends here without a message; the completion handler
            // then reports the cancel.
            if(!runCalibration) return;

            if (IBIASValue == 0 || IBIASNull == "null")
            {
                _messageService.ShowInformation("No IBIAS found. Parallel resistance too low or DVTX / DITX too high", SeverityEnum.Info);
            }
            else
            {
                // CalculateTX sees mode Prediction and keeps this Ibias instead of recomputing it.
                ViewModel.Ibias = IBIASValue;
                CalculateTX();
            }
        }

        private void PredictionTXCalibration_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _eventAggregator.GetEvent<ReadClickEvent>().Publish(1);
            if (e.Error != null)
            {
                _messageService.ShowInformation("ERROR: Exception thrown during TX Prediction calibration", SeverityEnum.Info, true);
            }
            else if (runCalibration)
            {
                _messageService.ShowInformation("Calibration complete!", SeverityEnum.Info);
            }
            else
            {
                _messageService.ShowInformation("Calibration canceled!", SeverityEnum.Info);
            }
            UpdateCalibrationButtonVisibility(false);
        }



        /// <summary>
        /// Replaces PlotModel with a horizontal bar chart. A hidden category axis on the left holds
        /// the single bar and GapWidth 0 lets it fill the height. The bottom axis is fixed at
        /// 0..2016, the highest table current, in six steps of 336, with zoom and pan disabled.
        /// </summary>
        public void SetupGraph()
        {

            try
            {
                // Sets up the plot area for the TX bias current
                ViewModel.PlotModel = new PlotModel();

                var categoryAxis = new CategoryAxis
                {
                    Position = AxisPosition.Left,
                    IsZoomEnabled = false,
                    IsPanEnabled = false,
                    IsAxisVisible = false,
                    GapWidth = 0,
                };

                var linearAxis1 = new LinearAxis
                {
                    Minimum = 0,
                    Maximum = 2016,
                    MajorStep = 336,
                    AbsoluteMinimum = 0,
                    AbsoluteMaximum = 2016,
                    Position = AxisPosition.Bottom,
                    Title = "Tx Bias Current [µA]",
                    IsZoomEnabled = false,
                    IsPanEnabled = false,
                };

                ViewModel.PlotModel.Axes.Clear();
                ViewModel.PlotModel.Axes.Add(linearAxis1);
                ViewModel.PlotModel.Axes.Add(categoryAxis);
                ViewModel.PlotModel.InvalidatePlot(true);
            }
            catch (Exception e)
            {

                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Collects i, 4i, 16i and 64i for i from 0 to 31.5 in steps of 0.5, then removes
        /// duplicates and sorts ascending. This gives the same set of currents as
        /// GenerateValueList, but in this order an index does not equal a register code.
        /// </summary>
        private void GenerateAvailableTXCurrentBiasValues()
        {
            _txCurrentValues = new List<double>();
            for (double i = 0; i <= 31.5; i += 0.5)
            {
                _txCurrentValues.Add(i);
                _txCurrentValues.Add(i * 4);
                _txCurrentValues.Add(i * 16);
                _txCurrentValues.Add(i * 64);
            }

            _txCurrentValues = _txCurrentValues.Distinct().ToList();
            _txCurrentValues.Sort();
        }

        /// <summary>
        /// Runs on the UI dispatcher and blocks the caller until the update has run. Under
        /// PlotModel.SyncRoot, the lock OxyPlot holds while rendering, the old series is cleared
        /// and one bar with the given current is added. The label rounds to whole numbers, so 1120
        /// shows as 1120 uA. If adding fails, the lambda returns before InvalidatePlot.
        /// </summary>
        public void UpdateGraph(double txCurrent)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(
            new Action(() =>
            {
                var bar = new BarSeries()
                {
                    ItemsSource = new List<BarItem> { new BarItem { Value = txCurrent } },
                    LabelPlacement = LabelPlacement.Inside,
                    LabelFormatString = "{0:0} uA ",
                    TextColor = OxyColors.White,
                    FillColor = OxyColors.Navy,
                };
                
                lock (ViewModel.PlotModel.SyncRoot)
                {
                    ViewModel.PlotModel.Series.Clear();
                    try
                    {
                        ViewModel.PlotModel.Series.Add(bar);
                    }
                    catch
                    {
                        return;
                    }
                }
                ViewModel.PlotModel.InvalidatePlot(true);
            }));
        }



        /// <summary>
        /// Only the string "1" marks motor setup; any other value clears the flag. The mode list is
        /// rebuilt and index 0 selected, which is Prediction for motor setup and Automatic
        /// otherwise. The new list replaces whatever list the constructor set.
        /// </summary>
        public void CalibrationSetupChosen(string obj)
        {
            if (obj == "1")
            {
                isMotorSetupSelected = true;
                ViewModel.AutomaticTXNoticeVisibility = true;
            }
            else
            {
                isMotorSetupSelected = false;
                ViewModel.AutomaticTXNoticeVisibility = false;
            }

            if (isMotorSetupSelected)
            {
                // Motor Setup remove automatic option
                ViewModel.TXCalibrationModeComboBoxItemSource = new ObservableCollection<string>
                {
                    "Prediction",
                    "Manual",
                };
                ViewModel.SelectModeIndex = 0;
            }
            else
            {
                ViewModel.TXCalibrationModeComboBoxItemSource = new ObservableCollection<string>
                {
                    "Automatic",
                    "Prediction",
                    "Manual",
                };
                ViewModel.SelectModeIndex = 0;
            }
        }

        private void WriteCommand()
        {

        }

        /// <summary>
        /// Any message disables the write button and clears runCalibration, so a running worker
        /// stops at its next check. Only "TXCurrentSetupView" also restores the start button. A
        /// null argument throws at ToString.
        /// </summary>
        private void ExecuteClean(string obj)
        {
            ViewModel.WriteButtonIsEnabled = false;
            if (obj.ToString() == "TXCurrentSetupView")
            {
                UpdateCalibrationButtonVisibility(false);
                runCalibration = false;
            }
            else
            {
                runCalibration = false;
            }
        }

        /// <summary>
        /// Removes the two constructor subscriptions and clears runCalibration, so a sweep still
        /// running leaves its loop at the next check.
        /// </summary>
        protected override void Clean()
        {
            _eventAggregator.GetEvent<CurrentCalibrationViewEvent>().Unsubscribe(ExecuteClean);
            _eventAggregator.GetEvent<SetupChosenEvent>().Unsubscribe(CalibrationSetupChosen);

            runCalibration = false;
        }

    }
}
