using System;
using System.Collections.Generic;
using System.Linq;
using SYRELIX.infrastructure;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.modules.content.ViewModels;
using SYRELIX.services.Interfaces;
using SYRELIX.infrastructure.wpf;
using Microsoft.Practices.Prism.Events;
using System.Windows;
using SYRELIX.services.Events;
using Microsoft.Practices.Prism.Commands;
using System.Threading;
using System.Globalization;
using System.ComponentModel;
using SYRELIX.infrastructure.Interfaces;

namespace SYRELIX.modules.content.Presenters
{
    /// <summary>
    /// Clean, at the end of the class, undoes every event subscription and the PropertyChanged hook
    /// made in the constructor, and disposes the AGC worker.
    /// </summary>
    public class GainOffsetViewPresenter : PresenterDisposibleBase<IGainOffsetView, GainOffsetViewModel>
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IBoardMemoryService _boardMemoryService;
        private readonly IZEvkitComm _zEvkitComm;
        private readonly IManager _manager;
        private readonly ICommunicationState _communicationState;
        private readonly IMessageService _messageService;
        private readonly ICommunicationService _communicationService;
        /// <summary>
        /// Re-entrancy guard for ViewModel_PropertyChanged. Each case sets sibling properties (Dec,
        /// Hex, Bin, Slider), and those raise further notifications. While this flag is true they
        /// are ignored, so each case must set every representation itself rather than rely on a
        /// cascade of handler calls.
        /// </summary>
        private bool _propertyChangedLock = false;
        /// <summary>
        /// True only while InitializeValues copies cached register values into the view model.
        /// Every Update* method, GetTXFrequencyCommand and WizardUpdateAgcMode return at once while
        /// it is set. Loading values for display therefore never writes them back to the chip.
        /// </summary>
        private bool _memoryWriteLock = false;
        /// <summary>
        /// Set at the end of the first InitializeValues. Until then, edits always take the
        /// direct-write path instead of being deferred, the NVM writes for master gain and TX
        /// current are skipped, and no Update* method touches BtnState.
        /// </summary>
        private bool _isInitialized = false;
        /// <summary>
        /// Only consulted on the 2200. It selects between the two register layouts set in
        /// InitializeDeviceDependentVariables.
        /// </summary>
        private bool _revA = false;
        /// <summary>
        /// Bit 9 of the SysConf1 word. A set bit corresponds to AgcControlIndex 1 and a clear bit
        /// to index 0, both when InitializeValues reads it and when UpdateAgcControl writes it.
        /// </summary>
        private readonly uint _agcControlMask = 0x200; //Calibration bit 9
        /// <summary>
        /// 0x7F on the 2200 and 0xFF on the other devices. It fixes the offset table size (mask + 1
        /// entries), the slider position (mask + 1) / 2 where positive offsets begin, and the bits
        /// that UpdateOffsetR1/R2 replace.
        /// </summary>
        private uint _coilOffsetMask;
        /// <summary>
        /// 0xF on the 2200 and 0x7F on the 2550/2551. It masks master gain codes read from SRB and
        /// the AGC gain read from MasterGainSFR.
        /// </summary>
        private uint _masterGainMask;
        /// <summary>
        /// Handoff between ViewModel_PropertyChanged and the Update* methods: the register code
        /// computed from the last edit. A deferred write reads it only when it finally runs, so it
        /// writes whichever code was stored last.
        /// </summary>
        private int _intVal;
        /// <summary>
        /// Gain factor per master gain code. It is rebuilt when the boost option changes, and the
        /// boost table starts at twice the unboosted first entry.
        /// </summary>
        private double[] _masterGainvalues;
        /// <summary>
        /// Fine gain per 7-bit code: index i holds i * 0.5, so 128 entries span 0 to 63.5.
        /// </summary>
        private double[] _fineGainValues;
        /// <summary>
        /// Offset per slider position, not per register code. See GenerateAvailableValues for the
        /// layout and the offset cases in ViewModel_PropertyChanged for the slider-to-code mapping.
        /// </summary>
        private double[] _offsetValues;
        /// <summary>
        /// "2200", "2550" or "2551", chosen from the session's device name. All later device
        /// branching compares against these strings.
        /// </summary>
        private string _ipsVersion;
        /// <summary>
        /// Every TX current the 8-bit code can express, sorted ascending without duplicates. Typed
        /// values snap to the nearest entry, and the step commands move one entry at a time.
        /// </summary>
        private List<double> _txCurrentValues;
        /// <summary>
        /// Logical register name mapped to an address for the current device. A null value marks a
        /// register the device lacks. Some keys are only added for some devices, and Dictionary's
        /// indexer throws KeyNotFoundException for a key that was never added.
        /// </summary>
        private Dictionary<string, uint?> _ipsVariables;
        /// <summary>
        /// Polls the AGC gain in the background while AGC is on. It is started only when idle and
        /// AGC is selected, and cancelled on disconnect, on leaving the main view, when monitoring
        /// is disabled and when AGC is switched off.
        /// </summary>
        private readonly BackgroundWorker _reportAgc;
        /// <summary>
        /// Text formats CheckInput understands. Double is declared, but CheckInput returns false
        /// for it.
        /// </summary>
        enum ValueType
        {
            Dec, Hex, Bin, Double
        }

        public GainOffsetViewPresenter(IGainOffsetView view, IEventAggregator eventAggregator, ICommunicationService communicationService, ILoggerService loggerService,
            IDialogService dialogService, ILocalizationService localizationService, IBoardMemoryService boardMemoryService, IZEvkitComm zEvkitComm, 
            ICommunicationState communicationState, IManager manager, IMessageService messageService)
            : base(view)
        {
            Watcher.AssertNotNull(() => eventAggregator, () => communicationService, () => loggerService, () => dialogService, () => localizationService, () => boardMemoryService, () => zEvkitComm, () => communicationState,
                () => manager, () => messageService);

            _eventAggregator = eventAggregator;
            _boardMemoryService = boardMemoryService;
            _zEvkitComm = zEvkitComm;
            _manager = manager;
            _communicationState = communicationState;
            _messageService = messageService;
            _communicationService = communicationService;

            // CancelAsync is called from several handlers and only works because
            // WorkerSupportsCancellation is true. Progress reporting is how each AGC reading
            // leaves the worker thread. BackgroundWorker raises ProgressChanged and
            // RunWorkerCompleted through the synchronization context captured when RunWorkerAsync
            // is called.
            _reportAgc = new BackgroundWorker();
            _reportAgc.DoWork += ReportAgc_DoWork;
            _reportAgc.RunWorkerCompleted += ReportAgc_DoWorkCompleted;
            _reportAgc.ProgressChanged += ReportAgc_ProgressChanged;
            _reportAgc.WorkerReportsProgress = true;
            _reportAgc.WorkerSupportsCancellation = true;

            // Most of these commands only move a view-model property by one step. The
            // property-changed handler then does the conversion and the register write, so the
            // buttons share one write path with typed input.
            ViewModel.TxCurrentIncrementCommand = new DelegateCommand(TxCurrentIncrementCommand);
            ViewModel.TxCurrentDecrementCommand = new DelegateCommand(TxCurrentDecrementCommand);
            ViewModel.MasterGainIncrementCommand = new DelegateCommand(MasterGainIncrementCommand);
            ViewModel.MasterGainDecrementCommand = new DelegateCommand(MasterGainDecrementCommand);
            ViewModel.RefreshAgcCommand = new DelegateCommand(RefreshAgcCommand);
            ViewModel.IntCyclesIncrementCommand = new DelegateCommand(IntCyclesIncrementCommand);
            ViewModel.IntCyclesDecrementCommand = new DelegateCommand(IntCyclesDecrementCommand);
            ViewModel.FineGainR1IncrementCommand = new DelegateCommand(FineGainR1IncrementCommand);
            ViewModel.FineGainR1DecrementCommand = new DelegateCommand(FineGainR1DecrementCommand);
            ViewModel.OffsetR1IncrementCommand = new DelegateCommand(OffsetR1IncrementCommand);
            ViewModel.OffsetR1DecrementCommand = new DelegateCommand(OffsetR1DecrementCommand);
            ViewModel.FineGainR2IncrementCommand = new DelegateCommand(FineGainR2IncrementCommand);
            ViewModel.FineGainR2DecrementCommand = new DelegateCommand(FineGainR2DecrementCommand);
            ViewModel.OffsetR2IncrementCommand = new DelegateCommand(OffsetR2IncrementCommand);
            ViewModel.OffsetR2DecrementCommand = new DelegateCommand(OffsetR2DecrementCommand);
            ViewModel.GetTXFrequencyCommand = new DelegateCommand(HandleGetTXFrequencyCommand);
            ViewModel.SinCompensationIncrementCommand = new DelegateCommand(SinCompenstaionIncrementCommand);
            ViewModel.SinCompensationDecrementCommand = new DelegateCommand(SinCompenstaionDecrementCommand);
            ViewModel.CosCompensationIncrementCommand = new DelegateCommand(CosCompenstaionIncrementCommand);
            ViewModel.CosCompensationDecrementCommand = new DelegateCommand(CosCompenstaionDecrementCommand);
            ViewModel.SinCompensationTextBoxChangedCommand = new DelegateCommand(SinCompensationTextBoxChangedCommand);
            ViewModel.CosCompensationTextBoxChangedCommand = new DelegateCommand(CosCompensationTextBoxChangedCommand);

            // The subscriptions and the PropertyChanged hook come before device setup, so
            // view-model assignments inside the three setup calls already pass through
            // ViewModel_PropertyChanged. With _isInitialized still false, those take the
            // direct-write path, and _memoryWriteLock stops most of them inside InitializeValues.
            SubscribeAll();
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // The order matters. InitializeDeviceDependentVariables sets _ipsVersion and
            // _coilOffsetMask, which size and fill the tables in GenerateAvailableValues. Those
            // tables must exist before InitializeValues sets sliders, because the slider cases
            // index into them. An unsupported device throws here and ends construction.
            InitializeDeviceDependentVariables();
            GenerateAvailableValues();
            InitializeValues();

            // Set last, so the property handlers during construction see whatever value the view
            // model started with; _isInitialized being false already forces direct writes.
            ViewModel.MeasurementNotRunning = true;
        }
        /// <summary>
        /// Fills _ipsVariables, the masks and the device-specific visibility, tooltips and
        /// compensation values. Each branch assigns every key it uses, with null for registers that
        /// device does not have. A device name matching none of the three configured names throws
        /// NotSupportedException.
        /// </summary>
        private void InitializeDeviceDependentVariables()
        {
            _ipsVariables = new Dictionary<string, uint?>();
            // The 2200 branch first assigns one layout, then remaps part of it when the SFR check
            // below says the chip is not _revA.
            if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2200) //2200
            {
                _ipsVersion = "2200";
                _ipsVariables["TXCurrentSRB"] = 0x27;
                _ipsVariables["TXCurrentNVM"] = 0x7;
                _ipsVariables["AgcPlauseCfg"] = null;
                _ipsVariables["ChargePumpSRB"] = 0x21;
                _ipsVariables["ChargePumpNVM"] = 0x1;
                _ipsVariables["IntegrationCyclesSRB"] = 0x22;
                _ipsVariables["IntegrationCyclesNVM"] = 0x2;
                _ipsVariables["MasterGainSRB"] = 0x42;
                _ipsVariables["MasterGainNVM"] = 0x2;
                _ipsVariables["R1FineGainSRB"] = 0x23;
                _ipsVariables["R1FineGainNVM"] = 0x3;
                _ipsVariables["R2FineGainSRB"] = 0x25;
                _ipsVariables["R2FineGainNVM"] = 0x5;
                _ipsVariables["R1CoilOffsetSRB"] = 0x24;
                _ipsVariables["R1CoilOffsetNVM"] = 0x4;
                _ipsVariables["R2CoilOffsetSRB"] = 0x26;
                _ipsVariables["R2CoilOffsetNVM"] = 0x6;
                _ipsVariables["R1AltGainSRB(SysConf3)"] = null;
                _ipsVariables["R1AltGainNVM(SysConf3)"] = null;
                _ipsVariables["R2AltGainSRB(SysConf4)"] = null;
                _ipsVariables["R2AltGainNVM(SysConf4)"] = null;
                _ipsVariables["TXFrequencySRBWrite015E"] = 0x28;
                _ipsVariables["TXFrequencySRBRead"] = 0x38;
                _ipsVariables["ProductVersionSRB"] = 0x3D;
                _ipsVariables["AGCControlSRB(SysConf1)"] = null;
                _ipsVariables["AGCControlNVM(SysConf1)"] = null;
                // A 7-bit coil offset gives a 128-entry offset table centred on index 64. The
                // master gain on this device is a 4-bit field.
                _coilOffsetMask = 0x7F;
                _masterGainMask = 0xF; //4 bit

                // Reads the cached SFR word at address 0x3D as hex and tests bits 7..4; all clear
                // means _revA. Example: "0005" gives 0x05 & 0xF0 = 0, so _revA is true, while
                // "0015" gives 0x10, so it is false. A missing SFR memory or register, or
                // unparsable text, lands in the catch and also gives false.
                try
                {
                    if ((Convert.ToUInt16(_boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "SFR").Registers.FirstOrDefault(r => r.Address == 0x3D).Value, 16) & 0xF0) == 0x00)
                    {
                        _revA = true;
                    }
                    else
                    {
                        _revA = false;
                    }
                }
                catch 
                {
                    _revA = false;
                }

                // Moves master gain, fine gain and coil offset to other addresses and fills the
                // four alt-gain entries that were null above. R1 coil offset now uses 0x26/0x6 and
                // R2 uses 0x24/0x4, the reverse of the default layout.
                if (!_revA)
                {
                    _ipsVariables["MasterGainSRB"] = 0x22;
                    _ipsVariables["R1FineGainSRB"] = 0x32;
                    _ipsVariables["R1FineGainNVM"] = 0x12;
                    _ipsVariables["R2FineGainSRB"] = 0x33;
                    _ipsVariables["R2FineGainNVM"] = 0x13;
                    _ipsVariables["R1CoilOffsetSRB"] = 0x26;
                    _ipsVariables["R1CoilOffsetNVM"] = 0x6;
                    _ipsVariables["R2CoilOffsetSRB"] = 0x24;
                    _ipsVariables["R2CoilOffsetNVM"] = 0x4;
                    _ipsVariables["R1AltGainSRB(SysConf3)"] = 0x23;
                    _ipsVariables["R1AltGainNVM(SysConf3)"] = 0x3;
                    _ipsVariables["R2AltGainSRB(SysConf4)"] = 0x25;
                    _ipsVariables["R2AltGainNVM(SysConf4)"] = 0x5;
                }

                // The 2200 has no AGC section or sin/cos compensation controls in this view, and
                // its TX current buttons start enabled.
                ViewModel.AgcControlVisibility = false;
                ViewModel.SinCosOffsetVisibility = false;
                ViewModel.TxCurrentIncrementIsEnabled = true;
                ViewModel.TxCurrentDecrementIsEnabled = true;
            }
            else if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2550) //2750, 2700 & 2550
            {
                // Compared with the 2200, every SRB address is 0x20 higher in this range, and
                // charge pump and integration cycles are absent (null). Two SysConf words are
                // added for AGC control and mode, plus the SFR register read for the live AGC
                // gain.
                _ipsVersion = "2550";
                _ipsVariables["TXCurrentSRB"] = 0x47;
                _ipsVariables["TXCurrentNVM"] = 0x7;
                _ipsVariables["AgcPlauseCfg"] = 0xF;
                _ipsVariables["ChargePumpSRB"] = null;
                _ipsVariables["ChargePumpNVM"] = null;
                _ipsVariables["IntegrationCyclesSRB"] = null;
                _ipsVariables["IntegrationCyclesNVM"] = null;
                _ipsVariables["MasterGainSRB"] = 0x42;
                _ipsVariables["MasterGainNVM"] = 0x2;
                _ipsVariables["R1FineGainSRB"] = 0x43;
                _ipsVariables["R1FineGainNVM"] = 0x3;
                _ipsVariables["R2FineGainSRB"] = 0x45;
                _ipsVariables["R2FineGainNVM"] = 0x5;
                _ipsVariables["R1CoilOffsetSRB"] = 0x44;
                _ipsVariables["R1CoilOffsetNVM"] = 0x4;
                _ipsVariables["R2CoilOffsetSRB"] = 0x46;
                _ipsVariables["R2CoilOffsetNVM"] = 0x6;
                _ipsVariables["R1AltGainSRB(SysConf3)"] = null;
                _ipsVariables["R1AltGainNVM(SysConf3)"] = null;
                _ipsVariables["R2AltGainSRB(SysConf4)"] = null;
                _ipsVariables["R2AltGainNVM(SysConf4)"] = null;
                _ipsVariables["TXFrequencySRBWrite015E"] = 0x48;
                _ipsVariables["TXFrequencySRBRead"] = 0x6E;
                _ipsVariables["ProductVersionSRB"] = 0x73;
                _ipsVariables["AGCControlNVM(SysConf1)"] = 0x0;
                _ipsVariables["AGCControlSRB(SysConf1)"] = 0x40;
                _ipsVariables["AGCControlNVM(SysConf2)"] = 0x1;
                _ipsVariables["AGCControlSRB(SysConf2)"] = 0x41;
                // Read from memory index 2 by the AGC poller and by RefreshAgc to show the gain
                // AGC has reached. InitializeValues reads its cached copy from the SFR memory
                // type.
                _ipsVariables["MasterGainSFR"] = 0x78;
                // An 8-bit coil offset gives a 256-entry offset table centred on index 128, and
                // the master gain field is 7 bits.
                _coilOffsetMask = 0xFF;
                _masterGainMask = 0x7F; //7 bit

                //Turn off SIN_CP,COS_CP 
                if (_zEvkitComm.GetIsAnalogI2c() && _manager.Settings.UserSettings.CommSettings.IsCOSP_SINP == true)
                {
                    ViewModel.SinCosOffsetVisibility = false;
                }

                //Turn on AGC Control and the Master Gain sections
                ViewModel.AgcControlVisibility = true;
                // The 2550 shows the live AGC gain value next to the AGC control.
                ViewModel.AgcValueVisibility = true;

                ViewModel.MasterGainBoostVisiblity = true;
                
                ViewModel.TxCurrentIncrementIsEnabled = true;
                ViewModel.TxCurrentDecrementIsEnabled = true;
                ViewModel.R1FineGainToolTip = "0x03 [6:0] R1 Gain calibration";
                ViewModel.R1CoilOffsetToolTip = "0x04 [7:0] R1 Offset calibration";
                ViewModel.R2FineGainToolTip = "0x05 [6:0] R2 Gain calibration";
                ViewModel.R2CoilOffsetToolTip = "0x06 [7:0] R2 Offset calibration";
                ViewModel.TxCurrentToolTip = "0x07 [7:0] Emitter calibration - LC oscillator bias current setting base and multiplication factor. IBIAS = mult. * base";
                ViewModel.AGCValueToolTip = "0x78 [6:0] AGC observation registers";
                ViewModel.MasterGainToolTip = "0x02 [6:0] Overal gain configuration for receiver 1 and 2";

                // The compensation values come from the session settings. Assigning them reaches
                // the SinCompensationDec/CosCompensationDec cases, which publish them as events;
                // nothing here writes a register.
                ViewModel.SinCompensationDec = _manager.Settings.SessionSettings.sinOffset;
                ViewModel.CosCompensationDec = _manager.Settings.SessionSettings.cosOffset;

            }
            else if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_RAA2P2551) //2751 
            {
                // Same addresses as the 2550, except that AgcPlauseCfg and MasterGainSFR are null
                // and a CurrentLCTrimCode(SFR) entry is added. With MasterGainSFR null,
                // UpdateAgcControl skips copying the AGC gain into the master gain.
                _ipsVersion = "2551";
                _ipsVariables["TXCurrentSRB"] = 0x47;
                _ipsVariables["TXCurrentNVM"] = 0x7;
                _ipsVariables["AgcPlauseCfg"] = null;
                _ipsVariables["ChargePumpSRB"] = null;
                _ipsVariables["ChargePumpNVM"] = null;
                _ipsVariables["IntegrationCyclesSRB"] = null;
                _ipsVariables["IntegrationCyclesNVM"] = null;
                _ipsVariables["MasterGainSRB"] = 0x42;
                _ipsVariables["MasterGainNVM"] = 0x2;
                _ipsVariables["R1FineGainSRB"] = 0x43;
                _ipsVariables["R1FineGainNVM"] = 0x3;
                _ipsVariables["R2FineGainSRB"] = 0x45;
                _ipsVariables["R2FineGainNVM"] = 0x5;
                _ipsVariables["R1CoilOffsetSRB"] = 0x44;
                _ipsVariables["R1CoilOffsetNVM"] = 0x4;
                _ipsVariables["R2CoilOffsetSRB"] = 0x46;
                _ipsVariables["R2CoilOffsetNVM"] = 0x6;
                _ipsVariables["R1AltGainSRB(SysConf3)"] = null;
                _ipsVariables["R1AltGainNVM(SysConf3)"] = null;
                _ipsVariables["R2AltGainSRB(SysConf4)"] = null;
                _ipsVariables["R2AltGainNVM(SysConf4)"] = null;
                _ipsVariables["TXFrequencySRBWrite015E"] = 0x48;
                _ipsVariables["TXFrequencySRBRead"] = 0x6E;
                _ipsVariables["ProductVersionSRB"] = 0x73;

                _ipsVariables["AGCControlNVM(SysConf1)"] = 0x0;
                _ipsVariables["AGCControlSRB(SysConf1)"] = 0x40;
                _ipsVariables["AGCControlNVM(SysConf2)"] = 0x1;
                _ipsVariables["AGCControlSRB(SysConf2)"] = 0x41;
                _ipsVariables["CurrentLCTrimCode(SFR)"] = 0x6F;
                _ipsVariables["MasterGainSFR"] = null;
                _coilOffsetMask = 0xFF;
                _masterGainMask = 0x7F; //7 bit

                //Turn off SIN_CP,COS_CP 
                if (_zEvkitComm.GetIsAnalogI2c() && _manager.Settings.UserSettings.CommSettings.IsCOSP_SINP == true)
                {
                    ViewModel.SinCosOffsetVisibility = false;
                }

                //Turn on AGC Control and the Master Gain boost section
                ViewModel.AgcControlVisibility = true;
                // On the 2551 AGC starts selected (index 0) with both the AGC value and the master
                // gain slider hidden. Setting AgcControlIndex here already runs through the
                // property handler.
                ViewModel.AgcValueVisibility = false;
                ViewModel.AgcControlIndex = 0x0;
                ViewModel.AgcEnabled = false;

                ViewModel.MasterGainBoostVisiblity = true;
                ViewModel.MasterGainVisibility = false;
                
                ViewModel.R1FineGainToolTip = "0x03 [6:0] R1 gain calibration";
                ViewModel.R1CoilOffsetToolTip = "0x04 [7:0] R1 offset calibration";
                ViewModel.R2FineGainToolTip = "0x05 [6:0] R2 gain calibration";
                ViewModel.R2CoilOffsetToolTip = "0x06 [7:0] R2 offset calibration";
                ViewModel.TxCurrentToolTip = "0x07 [7:0] TX coil calibration";

                ViewModel.SinCompensationDec = _manager.Settings.SessionSettings.sinOffset;
                ViewModel.CosCompensationDec = _manager.Settings.SessionSettings.cosOffset;
            }

            else //None of the supported devices
            {
                // Thrown from the constructor, so no presenter exists for a device that is not one
                // of the three configured names.
                throw new NotSupportedException("Device not supported!");
            }
            // The view model receives the coil offset mask, 0x7F or 0xFF, for the device just
            // selected.
            ViewModel.Mask = _coilOffsetMask;
        }

        /// <summary>
        /// Handles MeasurementsChangeState messages. "Starting" and "Stopping" flip
        /// MeasurementNotRunning, which switches the property handlers between direct and deferred
        /// writes. Every other recognised name runs the matching write on the calling thread, using
        /// whatever code is in _intVal at that moment. Unrecognised strings are ignored.
        /// </summary>
        private void HandleMeasChangeState(string obj)
        {
            if (obj == "Starting")
            {
                Console.WriteLine("GOVP(HandleMeasChangeState): Starting");
                ViewModel.MeasurementNotRunning = false;
                // The manual refresh button appears only when AGC is on (index 0), the output
                // presenter is not trigger-driven and the link is analog I2C.
                if (ViewModel.AgcControlIndex == 0 && !_manager.Settings.UserSettings.OutputPresenter.UseTrigger && _zEvkitComm.GetIsAnalogI2c())
                {
                    ViewModel.RefreshAgcVisibility = true;
                }
            }
            else if (obj == "Stopping")
            {
                Console.WriteLine("GOVP(HandleMeasChangeState): Stopping");
                ViewModel.RefreshAgcVisibility = false;
                ViewModel.MeasurementNotRunning = true;
            }
            else if (obj == "UpdateOffsetR1")
            {
                UpdateOffsetR1();
            }
            else if (obj == "UpdateOffsetR2")
            {
                UpdateOffsetR2();
            }
            else if (obj == "UpdateFineGainR1")
            {
                UpdateFineGainR1();
            }
            else if (obj == "UpdateFineGainR2")
            {
                UpdateFineGainR2();
            }
            else if (obj == "UpdateTxCurrent")
            {
                UpdateTxCurrent();
            }
            else if (obj == "UpdateTxCurrentButton")
            {
                UpdateTxCurrentButton();
            }
            else if (obj == "UpdateMasterGain")
            {
                UpdateMasterGain();
            }
            else if (obj == "UpdateAgcControl")
            {
                UpdateAgcControl();
                
            }
            else if (obj == "GetTXFrequencyCommand")
            {
                GetTXFrequencyCommand();
            }
            else if (obj == "RefreshAgc")
            {
                RefreshAgc();
            }
        }

        /// <summary>
        /// UserState is the masked AGC value boxed by the worker. It is shown as decimal text, and
        /// the AgcDec case then fills in the hex and binary forms.
        /// </summary>
        private void ReportAgc_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            ViewModel.AgcDec = e.UserState.ToString();
        }
        /// <summary>
        /// Polls every 200 ms while AgcControlIndex stays 0 and no cancellation is pending. Only on
        /// the IPS2550 device does it read MasterGainSFR from memory index 2, mask it and report
        /// it, and a failed read (comStatus not 0) is dropped. On other devices the loop only
        /// sleeps. Switching AGC off ends the loop without setting e.Cancel.
        /// </summary>
        private void ReportAgc_DoWork(object sender, DoWorkEventArgs e)
        {
            Console.WriteLine("ADVP(ReportAgc_DoWork)");
            int count = 0;

            BackgroundWorker worker = sender as BackgroundWorker;

            // Marked Running at entry; both the cancel paths and the completed handler set it back
            // to Stopped.
            _communicationState.AGCMonitoringState = "Running";

            if (worker.CancellationPending == true)
            {
                e.Cancel = true;
                _communicationState.AGCMonitoringState = "Stopped";
            }
            else
            {
                
                // The loop condition reads the view model from the worker thread. Setting
                // AgcControlIndex to any non-zero value is therefore a second way to stop polling.
                while (ViewModel.AgcControlIndex == 0)
                {
                    if (worker.CancellationPending == true)
                    {
                        e.Cancel = true;
                        _communicationState.AGCMonitoringState = "Stopped";
                        break;
                    }

                    // The sleep comes before the read, so the first value arrives about 200 ms
                    // after start, and a cancel is noticed within one period.
                    Thread.Sleep(200);
                    count++;

                    if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2550) //2700 & 2750
                    {
                        uint mem = 0x2;
                        uint value;
                        int comStatus;
                        // Example: a raw word of 0x00A5 masked with 0x7F gives 0x25, reported as
                        // 37.
                        value = _zEvkitComm.ReadRegister(mem, (uint)_ipsVariables["MasterGainSFR"], out comStatus) & _masterGainMask;
                        if (comStatus == 0)
                        {
                            _reportAgc.ReportProgress(count, value);
                        }
                    }
                }
            }

            
        }
        /// <summary>
        /// Runs for normal completion and for cancellation alike, so the monitoring state always
        /// ends as Stopped once the worker finishes.
        /// </summary>
        private void ReportAgc_DoWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Console.WriteLine("ADVP(ReportAgc_DoWorkCompleted)");
            _communicationState.AGCMonitoringState = "Stopped";
        }
        /// <summary>
        /// Shared by ConnectEvent and DisconnectEvent. On "connect" it reloads the sin/cos
        /// compensation text from the session. On "disconnect" it requests cancellation of the AGC
        /// poller, which has no effect when the poller is idle. Other strings do nothing.
        /// </summary>
        private void SetConnectProperty(string obj)
        {
            if (obj == "connect")
            {
                ViewModel.SinCompensationDec = _manager.Settings.SessionSettings.sinOffset;
                ViewModel.CosCompensationDec = _manager.Settings.SessionSettings.cosOffset;
                if (_zEvkitComm.GetIsAnalogI2c() && _manager.Settings.UserSettings.CommSettings.IsCOSP_SINP == true)
                {
                    ViewModel.SinCosOffsetVisibility = false;
                }
                else
                {
                    ViewModel.SinCosOffsetVisibility = false;
                }
            }
            else if (obj == "disconnect")
            {
                _reportAgc.CancelAsync();
                Console.WriteLine("AGC stop SetConnectProperty");
            }
        }

        /// <summary>
        /// Any string other than "enable" is treated as disable.
        /// </summary>
        private void HandleBackgroundMonitoringEvents(string obj)
        {
            if (obj == "enable")
            {
                Console.WriteLine("GOVP(HandleBackgroundMonitoringEvents): enable");
                ViewModel.AGCMonitoringEnabled = true;
                // The worker is started only when idle (RunWorkerAsync throws if already busy),
                // when AGC is on and when the calibration wizard is closed.
                if (!_reportAgc.IsBusy && ViewModel.AgcControlIndex == 0)
                {
                    if (!_communicationService.CalibrationWizardIsOpen)
                    {
                        _reportAgc.RunWorkerAsync();
                    }
                    Console.WriteLine("   AGC start HandleBackgroundMonitoringEvents");
                }
                // Set to Running even when the worker was not started because it was busy, AGC was
                // off or the wizard was open.
                _communicationState.AGCMonitoringState = "Running";
            }
            else
            {
                Console.WriteLine("GOVP(HandleBackgroundMonitoringEvents): disable");
                ViewModel.AGCMonitoringEnabled = false;
                // A busy worker sets Stopped itself in its completed handler; an idle one has
                // nothing to cancel, so the state is set here.
                if (_reportAgc.IsBusy)
                {
                    _reportAgc.CancelAsync();
                }
                else
                {
                    _communicationState.AGCMonitoringState = "Stopped";
                }
                Console.WriteLine("   AGC stop HandleBackgroundMonitoringEvents");
            }
        }
        /// <summary>
        /// While a measurement runs after initialization, the frequency read is only queued on the
        /// communication state; otherwise it runs immediately on this thread.
        /// </summary>
        private void HandleGetTXFrequencyCommand()
        {
            if (_isInitialized && !ViewModel.MeasurementNotRunning)
            {
                _communicationState.Task = "ButtonTask.GetTXFrequencyCommand"; //running in advp on the communication thread
            }
            else
            {
                GetTXFrequencyCommand();
            }
        }
        /// <summary>
        /// Writes the fixed word 00AF to the TX frequency write register when the cached chip value
        /// differs, then reads the TX frequency register and shows 2 * result / 100. A failed read
        /// leaves TxFrequency unchanged. It throws NotSupportedException if either address is null,
        /// but the shown device maps set both for all three devices.
        /// </summary>
        private void GetTXFrequencyCommand()
        {
            if (_memoryWriteLock)
            {
                return;
            }
            if (_ipsVariables["TXFrequencySRBWrite015E"] != null)
            {
                if (_ipsVariables["TXFrequencySRBRead"] != null)
                {
                    RegisterViewModel txFreqWrite = _boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "SRB"). Registers.First(r => r.Address == _ipsVariables["TXFrequencySRBWrite015E"]);
                    // Setting Value changes only the cached model. The chip is written only if
                    // that differs from MemoryValue, which is then synced so later calls skip the
                    // write.
                    txFreqWrite.Value = "00AF";
                    if (txFreqWrite.MemoryValue != txFreqWrite.Value)
                    {
                        _zEvkitComm.WriteRegister(1, (uint)(_ipsVariables["TXFrequencySRBWrite015E"]), uint.Parse(txFreqWrite.Value, NumberStyles.HexNumber));
                        txFreqWrite.MemoryValue = txFreqWrite.Value;
                    }

                    int comStatus;
                    uint mem = 1;
                    var result = _zEvkitComm.ReadRegister(mem, (uint)_ipsVariables["TXFrequencySRBRead"], out comStatus);
                    if (comStatus == 0)
                    {
                        // Computed in double arithmetic, so odd results keep their fraction.
                        // Example: a read of 4999 shows 99.98.
                        ViewModel.TxFrequency = (2.0 * result) / 100.0;
                    }
                }
                else
                {
                    throw new NotSupportedException("TX frequency register addresses not defined!");
                }
            }
            else
            {
                throw new NotSupportedException("TX frequency register addresses not defined!");
            }
            // BtnState is reported only after initialization, and only when the pending task is
            // exactly "Button".
            if (_isInitialized)
            {
                if (_communicationState.Task == "Button")
                {
                    _communicationState.BtnState = "Finished";
                }
            }
        }
        /// <summary>
        /// Builds the value tables that the sliders index into and that typed values snap to. It
        /// depends on _ipsVersion and _coilOffsetMask, so it must run after
        /// InitializeDeviceDependentVariables.
        /// </summary>
        private void GenerateAvailableValues()
        {
            _txCurrentValues = new List<double>();
            // j runs 0, 0.5 … 31.5 (64 steps) and is multiplied by 1, 4, 16 and 64. These
            // multipliers match the four settings of bits 7..6 decoded in the TxCurrent cases,
            // with the 6-bit base code times 0.5 giving j. Halves are exact in binary, so Distinct
            // removes true duplicates such as 4 (4*1 and 1*4). The sorted list runs from 0 to
            // 2016.
            for (double j = 0; j <= 31.5; j = j + .5)
            {
                _txCurrentValues.Add(j * 1);
                _txCurrentValues.Add(j * 4);
                _txCurrentValues.Add(j * 16);
                _txCurrentValues.Add(j * 64);
            }
            _txCurrentValues = _txCurrentValues.Distinct().ToList();
            _txCurrentValues.Sort();
            // The 2200 table doubles every two steps: 1, √2, 2, 2√2 … up to 64√2, fourteen
            // entries.
            double p = Math.Sqrt(2);
            if (_ipsVersion == "2200")
            {
                _masterGainvalues = new double[] { 1, 1 * p, 2, 2 * p, 4, 4 * p, 8, 8 * p, 16, 16 * p, 32, 32 * p, 64, 64 * p, };
            }
            else if (_ipsVersion == "2550")
            {
                // Chosen by the boost index the view model holds at construction. InitializeValues
                // reads the real boost bit afterwards, and the MasterGainBoostIndex case swaps the
                // table whenever that index changes.
                if (ViewModel.MasterGainBoostIndex == 0)
                {
                    _masterGainvalues = new double[] { 1.274, 1.331, 1.385, 1.447, 1.517, 1.585, 1.633, 1.707, 1.769, 1.849, 1.930, 2.017, 2.123, 2.219, 2.275, 2.377, 2.548, 2.663, 2.770, 2.894, 3.033, 3.170, 3.267, 3.414, 3.539, 3.698, 3.861, 4.034, 4.247, 4.438, 4.550, 4.755, 5.096, 5.325, 5.539, 5.788, 6.067, 6.340, 6.533, 6.827, 7.078, 7.396, 7.721, 8.069, 8.493, 8.876, 9.100, 9.510, 10.192, 10.651, 11.078, 11.577, 12.133, 12.679, 13.067, 13.655, 14.156, 14.793, 15.442, 16.137, 16.987, 17.751, 18.200, 19.019, 20.384, 21.301, 22.157, 23.154, 24.267, 25.359, 26.133, 27.309, 28.311, 29.585, 30.885, 32.275, 33.973, 35.502, 36.400, 38.038, 40.768, 42.603, 44.313, 46.307, 48.533, 50.717, 52.267, 54.619, 56.622, 59.170, 61.770, 64.549, 67.947, 71.004, 72.800, 76.076 };
                }
                else
                {
                    _masterGainvalues = new double[] { 2.548, 2.663, 2.770, 2.894, 3.033, 3.170, 3.267, 3.414, 3.539, 3.698, 3.861, 4.034, 4.247, 4.438, 4.550, 4.755, 5.096, 5.325, 5.539, 5.788, 6.067, 6.340, 6.533, 6.827, 7.078, 7.396, 7.721, 8.069, 8.493, 8.876, 9.100, 9.510, 10.192, 10.651, 11.078, 11.577, 12.133, 12.679, 13.067, 13.655, 14.156, 14.793, 15.442, 16.137, 16.987, 17.751, 18.200, 19.019, 20.384, 21.301, 22.157, 23.154, 24.267, 25.359, 26.133, 27.309, 28.311, 29.585, 30.885, 32.275, 33.973, 35.502, 36.400, 38.038, 40.768, 42.603, 44.313, 46.307, 48.533, 50.717, 52.267, 54.619, 56.622, 59.170, 61.770, 64.549, 67.947, 71.004, 72.800, 76.076, 81.536 , 85.205 , 88.626 , 92.614 , 97.067 , 101.43 , 104.53 , 109.23 , 113.24 , 118.34 , 123.53 , 129.09 , 135.89 , 142, 145.6 , 152.15 };
                }

            }
            else if (_ipsVersion == "2551")
            {
                if (ViewModel.MasterGainBoostIndex == 0)
                {
                    _masterGainvalues = new double[] { 1.274, 1.331, 1.385, 1.447, 1.517, 1.585, 1.633, 1.707, 1.769, 1.849, 1.930, 2.017, 2.123, 2.219, 2.275, 2.377, 2.548, 2.663, 2.770, 2.894, 3.033, 3.170, 3.267, 3.414, 3.539, 3.698, 3.861, 4.034, 4.247, 4.438, 4.550, 4.755, 5.096, 5.325, 5.539, 5.788, 6.067, 6.340, 6.533, 6.827, 7.078, 7.396, 7.721, 8.069, 8.493, 8.876, 9.100, 9.510, 10.192, 10.651, 11.078, 11.577, 12.133, 12.679, 13.067, 13.655, 14.156, 14.793, 15.442, 16.137, 16.987, 17.751, 18.200, 19.019, 20.384, 21.301, 22.157, 23.154, 24.267, 25.359, 26.133, 27.309, 28.311, 29.585, 30.885, 32.275, 33.973, 35.502, 36.400, 38.038, 40.768, 42.603, 44.313, 46.307, 48.533, 50.717, 52.267, 54.619, 56.622, 59.170, 61.770, 64.549, 67.947, 71.004, 72.800, 76.076 };
                }
                else
                {
                    _masterGainvalues = new double[] { 2.548, 2.663, 2.770, 2.894, 3.033, 3.170, 3.267, 3.414, 3.539, 3.698, 3.861, 4.034, 4.247, 4.438, 4.550, 4.755, 5.096, 5.325, 5.539, 5.788, 6.067, 6.340, 6.533, 6.827, 7.078, 7.396, 7.721, 8.069, 8.493, 8.876, 9.100, 9.510, 10.192, 10.651, 11.078, 11.577, 12.133, 12.679, 13.067, 13.655, 14.156, 14.793, 15.442, 16.137, 16.987, 17.751, 18.200, 19.019, 20.384, 21.301, 22.157, 23.154, 24.267, 25.359, 26.133, 27.309, 28.311, 29.585, 30.885, 32.275, 33.973, 35.502, 36.400, 38.038, 40.768, 42.603, 44.313, 46.307, 48.533, 50.717, 52.267, 54.619, 56.622, 59.170, 61.770, 64.549, 67.947, 71.004, 72.800, 76.076, 81.536 , 85.205 , 88.626 , 92.614 , 97.067 , 101.43 , 104.53 , 109.23 , 113.24 , 118.34 , 123.53 , 129.09 , 135.89 , 142, 145.6 , 152.15 };
                }

            }
            // Fixed at 95 for every device. The increment command and adjustMasterGainDec clamp
            // master gain codes to it.
            ViewModel.MasterGainSliderMax = 95;

            // Fine gain is a 7-bit code on every device, so the table has 128 entries and code i
            // maps to i * 0.5.
            _fineGainValues = new double[128];
            for (int i = 0; i < _fineGainValues.Count(); i++)
            {
                _fineGainValues[i] = (i) * 0.5;
            }

            // Sized mask + 1: 128 entries on the 2200 and 256 on the others. Entries the loops
            // below do not set stay 0.
            _offsetValues = new double[_coilOffsetMask + 1];
            if (_ipsVersion == "2200")
            {
                // 2200 layout: index 64 + i holds i * 0.5 and index 64 - i holds -i * 0.5 for i up
                // to 63. Index 0 is then set to -32. Example: index 70 is 3.0, index 60 is -2.0,
                // index 127 is 31.5.
                for (int i = 0; i < _offsetValues.Count() / 2; i++)
                {
                    _offsetValues[64 + i] = i * .5;
                    _offsetValues[64 - i] = i * -.5;
                }
                _offsetValues[0] = -32;
            }
            else if (_ipsVersion == "2550")
            {
                // 2550 layout: index 128 + i holds i * 0.25 and 128 - i holds -i * 0.25 for i
                // 1..127. Index 128 keeps its default 0, and index 0 is set to -32. Example: 130
                // is 0.5, 126 is -0.5, 255 is 31.75.
                for (int i = 1; i < _offsetValues.Count() / 2; i++)
                {
                    _offsetValues[128 + i] = i * .25;
                    _offsetValues[128 - i] = i * -.25;
                }
                _offsetValues[0] = -32;
            }
            else if (_ipsVersion == "2551")
            {
                for (int i = 1; i < _offsetValues.Count() / 2; i++)
                {
                    _offsetValues[128 + i] = i * .25;
                    _offsetValues[128 - i] = i * -.25;
                }
                _offsetValues[0] = -32;
            }

            // 31.5 and -32 on the 2200, 31.75 and -32 on the 2550/2551.
            ViewModel.OffsetMax = _offsetValues.Max();
            ViewModel.OffsetMin = _offsetValues.Min();
        }
        /// <summary>
        /// Loads every control from the cached SRB registers while _memoryWriteLock is set, so the
        /// property handlers convert values for display but the Update* methods return without
        /// writing. It runs at construction and again for each ReadClickEvent for memory 1. Any
        /// exception in the register block is logged and swallowed, leaving later controls
        /// unchanged. The lock is released after the catch on both paths.
        /// </summary>
        private void InitializeValues()//after initializing the first reading
        {
            if (_ipsVersion == "2550" || _ipsVersion == "2551")
            {
                ViewModel.MasterGainBoostVisiblity = true;
            }
            else
            {
                ViewModel.MasterGainBoostVisiblity = false;
            }
            // Every view-model assignment inside the try reaches ViewModel_PropertyChanged, which
            // returns early in each Update* call because of this flag.
            _memoryWriteLock = true;
            try
            {
                //Master Gain
                int masterGainCode = int.Parse(_boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "SRB").Registers.First(r => r.Address == _ipsVariables["MasterGainSRB"]).Value, NumberStyles.HexNumber) & (int)_masterGainMask;
                // Example: a cached word of 0x00A5 with the 7-bit mask gives slider 0x25 = 37, and
                // bit 7 is set, so the boost index below becomes 1. On the 2200 the 4-bit mask
                // gives 5.
                ViewModel.MasterGainSlider = masterGainCode;

                if ((int.Parse(_boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "SRB").Registers.First(r => r.Address == _ipsVariables["MasterGainSRB"]).Value, NumberStyles.HexNumber) & 0x80) > 0x0)//0x80: Gain boost on bit [7]
                {
                    ViewModel.MasterGainBoostIndex = 0x01;
                }
                else
                {
                    ViewModel.MasterGainBoostIndex = 0x00;
                }

                //TX current
                int txCurrent = int.Parse(_boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "SRB").Registers.First(r => r.Address == _ipsVariables["TXCurrentSRB"]).Value, NumberStyles.HexNumber) & 0xFF;
                // Only the low byte is shown; setting the hex text lets the TxCurrentHex case
                // derive the decimal and binary forms.
                ViewModel.TxCurrentHex = txCurrent.ToString("X");
                //The TX current value calculation is handled in detail in PropertyChanged event
                //Charge Pump
                if (_ipsVersion == "2200")
                {
                    // Charge pump is bit 4 of its word. Example: 0x0150 & 0x10 = 0x10 gives index
                    // 1.
                    int chargePump = (int.Parse(_boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "SRB").Registers.First(r => r.Address == _ipsVariables["ChargePumpSRB"]).Value, NumberStyles.HexNumber) & 0x10) == 0x10 ? 1 : 0;
                    ViewModel.ChargePumpIndex = chargePump;
                    //Integration Cycles
                    int Integrationcycles = (int.Parse(_boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "SRB").Registers.First(r => r.Address == _ipsVariables["IntegrationCyclesSRB"]).Value, NumberStyles.HexNumber) & 0x1F0) >> 4;
                    // Integration cycles are bits 8..4. Example: 0x0150 & 0x1F0 = 0x150, shifted
                    // right by 4, gives 0x15 = 21.
                    ViewModel.IntCyclesHex = Integrationcycles.ToString("X");//The conversion to binary is handled in PropertyChanged event
                }
                else
                {
                    // Hidden for the 2550/2551, which makes the IntCycles and ChargePump cases
                    // skip their writes.
                    ViewModel.ChargePumpAndCycleVisibility = false;
                }
                //R1 fine gain
                int fineGainR1 = int.Parse(_boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "SRB").Registers.First(r => r.Address == _ipsVariables["R1FineGainSRB"]).Value, NumberStyles.HexNumber) & 0x7F;
                // Fine gain codes are the low 7 bits of the word. Setting the hex text moves the
                // slider through the FineGainR1Hex case.
                ViewModel.FineGainR1Hex = fineGainR1.ToString("X");//The conversion to binary is handled in PropertyChanged event

                //R2 fine gain
                int fineGainR2 = int.Parse(_boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "SRB").Registers.First(r => r.Address == _ipsVariables["R2FineGainSRB"]).Value, NumberStyles.HexNumber) & 0x7F;
                ViewModel.FineGainR2Hex = fineGainR2.ToString("X");//The conversion to binary is handled in PropertyChanged event

                //R1 coil offset
                int coilOffsetR1 = int.Parse(_boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "SRB").Registers.First(r => r.Address == _ipsVariables["R1CoilOffsetSRB"]).Value, NumberStyles.HexNumber) & (int)_coilOffsetMask;
                // The raw register code goes in as hex, and the OffsetR1Hex case maps it to a
                // slider position. Example on the 2550: 0x81 gives slider 126, which is -0.5.
                ViewModel.OffsetR1Hex = coilOffsetR1.ToString("X");//The conversion to binary is handled in PropertyChanged event

                //R2 coil offset
                int coilOffsetR2 = int.Parse(_boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "SRB").Registers.First(r => r.Address == _ipsVariables["R2CoilOffsetSRB"]).Value, NumberStyles.HexNumber) & (int)_coilOffsetMask;
                ViewModel.OffsetR2Hex = coilOffsetR2.ToString("X");//The conversion to binary is handled in PropertyChanged event
            }
            catch 
            {
                Console.WriteLine("GainOffsetViewPresenter: Exception at InitializeValues()");
            }
            // Released before the AGC block, so the AgcControlIndex assignment below goes through
            // the handler's full path, including UpdateAgcControl and its register writes, as does
            // GetTXFrequencyCommand.
            _memoryWriteLock = false;
            //AGC Control
            if (ViewModel.AgcControlVisibility)
            {
                if (_ipsVersion == "2550" || _ipsVersion == "2551")
                {
                    // A poller still running from an earlier session is asked to stop before the
                    // AGC state is re-read.
                    if (_reportAgc.IsBusy) //May have not done
                    {
                        _reportAgc.CancelAsync();
                    }
                    int agcControlIndex = 0;
                    // The 2551 always starts with index 0 (AGC on). The 2550 reads bit 9 of
                    // SysConf1 in SRB, where a set bit gives 1.
                    if (_ipsVersion != "2551")
                        agcControlIndex = (int.Parse(_boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "SRB").Registers.First(r => r.Address == _ipsVariables["AGCControlSRB(SysConf1)"]).Value, NumberStyles.HexNumber) & (int)_agcControlMask) == _agcControlMask ? 1 : 0;
                    ViewModel.AgcControlIndex = agcControlIndex;

                    if (ViewModel.AgcControlIndex == 0)
                    {
                        ViewModel.MasterGainVisibility = false;
                      
                        if (_ipsVersion == "2551")
                        {
                            ViewModel.AgcValueVisibility = false;
                        }
                        else
                        {
                            ViewModel.AgcValueVisibility = true;
                        }

                        if (_ipsVersion != "2551")
                        {
                            // Takes the bit field at StartBit 0x0 of the cached MasterGainSFR
                            // register, masks it and writes the masked value back into the cached
                            // field before showing it as decimal.
                            var masterGain = _boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "SFR").Registers.First(r => r.Address == _ipsVariables["MasterGainSFR"]).RegisterBits.First(b => b.StartBit == "0x0");
                            masterGain.Value = masterGain.Value & (int)_masterGainMask;
                            ViewModel.AgcDec = masterGain.Value.ToString();
                        }
                    }
                    else
                    {
                        ViewModel.MasterGainVisibility = true;
                        ViewModel.AgcValueVisibility = false;
                    }
                }
            }

            // Reads the TX frequency once more; because the write lock is already off, this may
            // also write the TX frequency register.
            GetTXFrequencyCommand();

            // From here on, edits made during a measurement are deferred, and NVM writes for
            // master gain and TX current are allowed.
            _isInitialized = true;
        }


        /// <summary>
        /// Function for setting TX_BIAS/CRYSTAL_OSC_BIAS value Read Only and the CP_ENABLE with the auto calibrated 
        /// </summary>
        private void SetAutocalibratedTXBias()
        {
            uint multiplier = 0;
            uint valueFullRead;
            int ignoreComStatus;
            // Memory index 2, address 0x6F holds the trim code that the read-only display decodes
            // below. The communication status of both reads is not checked.
            valueFullRead = _zEvkitComm.ReadRegister(0x2, 0x6F, out ignoreComStatus);//0x6F is CLOSC_TRIM_CODE_READ register
            // Bit 9 of word 0 in memory index 0 selects the mode. When it is clear, the current is
            // shown from the trim code and every input is locked. When it is set, the inputs and
            // buttons are enabled again.
            if (((_zEvkitComm.ReadRegister(0x0, 0x0, out ignoreComStatus) & 0x200) >> 0x9) == 0x0)//if the state is OFF
            {
                //show the value read from CLOSC_TRIM_CODE_READ,
                //THIS CALIBRATION (0X7) is READ-ONLY!
                uint multiplierIndex = ((valueFullRead & 0xC0) >> 6);
                // Bits 7..6 of the trim code select the multiplier, using the same four values as
                // the TxCurrentHex case.
                switch (multiplierIndex)
                {
                    case 0:
                        multiplier = 1;//Code 10
                        break;
                    case 1:
                        multiplier = 4;//Code 25
                        break;
                    case 2:
                        multiplier = 16;//Code 60
                        break;
                    case 3:
                        multiplier = 64;//Code 65
                        break;
                }
                // Same decoding as the TxCurrentHex case: base = (code & 0x3F) * 0.5. Example:
                // 0x85 gives multiplier index 2 (16) and base 5 * 0.5 = 2.5, so 40 is shown.
                double baseValueForCurrentJustEntered = ((valueFullRead & 0x3F) * 0.5) * 1;
                // If this runs outside the property handler's lock, the TxCurrentDec case snaps
                // this value and writes it through UpdateTxCurrent. Inside the lock only the text
                // changes.
                ViewModel.TxCurrentDec = (multiplier * baseValueForCurrentJustEntered).ToString();
                ViewModel.TxCurrentBinIsReadOnly = true;
                ViewModel.TxCurrentDecIsReadOnly = true;
                ViewModel.TxCurrentHexIsReadOnly = true;

                ViewModel.TxCurrentIncrementIsEnabled = false;
                ViewModel.TxCurrentDecrementIsEnabled = false;

                ViewModel.TxCurrentToolTip = "0x6F [7:0] Current value of the LC oscillator trim code";
            }
            else
            {
                //only turn back on if EMIT CURRENT SET STATIC bit turned off (Static Mode SRB @0)
                ViewModel.TxCurrentBinIsReadOnly = false;
                ViewModel.TxCurrentDecIsReadOnly = false;
                ViewModel.TxCurrentHexIsReadOnly = false;

                ViewModel.TxCurrentIncrementIsEnabled = true;
                ViewModel.TxCurrentDecrementIsEnabled = true;

                ViewModel.TxCurrentToolTip = "0x07 [7:0] TX coil calibration";
            }
        }
        
        /// <summary>
        /// Parses input as decimal, hex or binary into converted. Any parse exception returns false
        /// with converted left at 0. Convert.ToInt32 with base 16 or 2 reads the digits as a 32-bit
        /// pattern, so an input with bit 31 set yields a negative number.
        /// </summary>
        private bool CheckInput(string input, ValueType type, out int converted)
        {
            converted = 0;
            if (type == ValueType.Dec)
            {
                try
                {
                    converted = Convert.ToInt32(input);
                }
                catch
                {
                    return false;
                }
            }
            else if (type == ValueType.Hex)
            {
                try
                {
                    converted = Convert.ToInt32(input, 16);
                }
                catch
                {
                    return false;
                }
            }
            else if (type == ValueType.Bin)
            {
                try
                {
                    converted = Convert.ToInt32(input, 2);
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Only a read of memory index 1 reloads the controls; reads of other memories are ignored.
        /// </summary>
        private void HandleMemoryReadEvent(int memory)
        {
            if (memory == 1) //Determine if this is the right memory index
            {
                InitializeValues();
            }
        }

        /// <summary>
        /// Steps to the next entry of the sorted TX current list. The current text must match an
        /// entry within 0.000005; otherwise nothing changes. The loop stops one short of the end,
        /// so the top value 2016 stays put. Text that double.Parse cannot read throws out of the
        /// command.
        /// </summary>
        private void TxCurrentIncrementCommand()
        {
            double value = double.Parse(ViewModel.TxCurrentDec, CultureInfo.InvariantCulture);
            for (int i = 0; i < _txCurrentValues.Count() - 1; i++)
            {
                if (Math.Abs(_txCurrentValues[i] - value) < 0.000005)
                {
                    ViewModel.TxCurrentDec = _txCurrentValues[i + 1].ToString();
                    break;
                }
            }
        }
        /// <summary>
        /// Steps to the previous list entry. The loop stops at index 1, so 0 has no predecessor and
        /// stays put.
        /// </summary>
        private void TxCurrentDecrementCommand()
        {
            double value = double.Parse(ViewModel.TxCurrentDec, CultureInfo.InvariantCulture);

            for (int i = _txCurrentValues.Count() - 1; i > 0; i--)
            {
                if (Math.Abs(_txCurrentValues[i] - value) < 0.000005)
                {
                    ViewModel.TxCurrentDec = _txCurrentValues[i - 1].ToString();
                    break;
                }
            }
        }

        /// <summary>
        /// Capped at MasterGainSliderMax (95); the new slider value drives the write through the
        /// MasterGainSlider case.
        /// </summary>
        private void MasterGainIncrementCommand()
        {
            if (ViewModel.MasterGainSlider < ViewModel.MasterGainSliderMax)
            {
                ViewModel.MasterGainSlider = ViewModel.MasterGainSlider + 1;
            }
        }
        /// <summary>
        /// The second check pulls a slider that is still at or above the maximum down to it.
        /// Example: 97 drops to 96 and is then set to 95.
        /// </summary>
        private void MasterGainDecrementCommand()
        {
            if (ViewModel.MasterGainSlider > 0)
            {
                ViewModel.MasterGainSlider = ViewModel.MasterGainSlider - 1;
            }
            if (ViewModel.MasterGainSlider >= ViewModel.MasterGainSliderMax)
            {
                ViewModel.MasterGainSlider = (int)ViewModel.MasterGainSliderMax;
            }
        }
        /// <summary>
        /// Only queues "ButtonTask.RefreshAgc" on the communication state. The read happens in
        /// RefreshAgc when HandleMeasChangeState receives "RefreshAgc".
        /// </summary>
        private void RefreshAgcCommand()
        {
            _communicationState.Task = "ButtonTask.RefreshAgc";
        }
        /// <summary>
        /// Reads MasterGainSFR from memory index 2, masks it and shows it as decimal. It reports
        /// the button finished even when the read fails.
        /// </summary>
        private void RefreshAgc()
        {
            uint mem = 0x2;
            uint value;
            int comStatus;
            value = _zEvkitComm.ReadRegister(mem, (uint)_ipsVariables["MasterGainSFR"], out comStatus) & _masterGainMask;
            ViewModel.AgcDec = value.ToString();
            _communicationState.BtnState = "Finished";
        }

        /// <summary>
        /// The value is set only while it stays below 32, the limit of a 5-bit field. Unparsable
        /// text throws from int.Parse.
        /// </summary>
        private void IntCyclesIncrementCommand()
        {
            int value = int.Parse(ViewModel.IntCyclesDec, CultureInfo.InvariantCulture) + 1;
            if (value < 32)//32 is the max because the 5 bit IntegrationCyclesSRB
            {
                ViewModel.IntCyclesDec = value.ToString();
            }
        }
        /// <summary>
        /// The value is set only while it stays above 4.
        /// </summary>
        private void IntCyclesDecrementCommand()
        {
            int value = int.Parse(ViewModel.IntCyclesDec, CultureInfo.InvariantCulture) - 1;
            if (value > 4)//4 is the min becase only integer value > 3
            {
                ViewModel.IntCyclesDec = value.ToString();
            }
        }

        /// <summary>
        /// Upper bound 127, the last index of the 128-entry fine gain table.
        /// </summary>
        private void FineGainR1IncrementCommand()
        {
            if (ViewModel.FineGainR1Slider < _fineGainValues.Count() - 1)
            {
                ViewModel.FineGainR1Slider = ViewModel.FineGainR1Slider + 1;
            }
        }
        private void FineGainR1DecrementCommand()
        {
            if (ViewModel.FineGainR1Slider > 0)
            {
                ViewModel.FineGainR1Slider = ViewModel.FineGainR1Slider - 1;
            }
        }
        private void FineGainR2IncrementCommand()
        {
            if (ViewModel.FineGainR2Slider < _fineGainValues.Count() - 1)
            {
                ViewModel.FineGainR2Slider = ViewModel.FineGainR2Slider + 1;
            }
        }
        private void FineGainR2DecrementCommand()
        {
            if (ViewModel.FineGainR2Slider > 0)
            {
                ViewModel.FineGainR2Slider = ViewModel.FineGainR2Slider - 1;
            }
        }

        /// <summary>
        /// Upper bound is the last offset index: 127 on the 2200 and 255 on the other devices.
        /// </summary>
        private void OffsetR1IncrementCommand()
        {
            if (ViewModel.OffsetR1Slider < _offsetValues.Count() - 1)
            {
                ViewModel.OffsetR1Slider = ViewModel.OffsetR1Slider + 1;
            }
        }
        private void OffsetR1DecrementCommand()
        {
            if (ViewModel.OffsetR1Slider > 0)
            {
                ViewModel.OffsetR1Slider = ViewModel.OffsetR1Slider - 1;
            }
        }
        private void OffsetR2IncrementCommand()
        {
            if (ViewModel.OffsetR2Slider < _offsetValues.Count() - 1)
            {
                ViewModel.OffsetR2Slider = ViewModel.OffsetR2Slider + 1;

            }
        }
        private void OffsetR2DecrementCommand()
        {
            if (ViewModel.OffsetR2Slider > 0)
            {
                ViewModel.OffsetR2Slider = ViewModel.OffsetR2Slider - 1;
            }

        }

        /// <summary>
        /// Adds one and saves the new text in the session settings. The SinCompensationDec case
        /// publishes it. Unparsable text throws from int.Parse.
        /// </summary>
        private void SinCompenstaionIncrementCommand()
        {
            int value = int.Parse(ViewModel.SinCompensationDec, CultureInfo.InvariantCulture) + 1;
            ViewModel.SinCompensationDec = value.ToString();

            _manager.Settings.SessionSettings.sinOffset = ViewModel.SinCompensationDec;
        }
        private void SinCompenstaionDecrementCommand()
        {
            int value = int.Parse(ViewModel.SinCompensationDec, CultureInfo.InvariantCulture) - 1;
            ViewModel.SinCompensationDec = value.ToString();
            _manager.Settings.SessionSettings.sinOffset = ViewModel.SinCompensationDec;
        }

        /// <summary>
        /// Mirrors the sine version for the cosine compensation value.
        /// </summary>
        private void CosCompenstaionIncrementCommand()
        {
            int value = int.Parse(ViewModel.CosCompensationDec, CultureInfo.InvariantCulture) + 1;
            ViewModel.CosCompensationDec = value.ToString();
            _manager.Settings.SessionSettings.cosOffset = ViewModel.CosCompensationDec;        
        }
        private void CosCompenstaionDecrementCommand()
        {
            int value = int.Parse(ViewModel.CosCompensationDec, CultureInfo.InvariantCulture) - 1;
            ViewModel.CosCompensationDec = value.ToString();
            _manager.Settings.SessionSettings.cosOffset = ViewModel.CosCompensationDec;
        }

        /// <summary>
        /// Normalises the text through int.Parse; for example, " 007" becomes "7". Non-integer text
        /// is logged and kept as typed. Either way, the text now in the view model is saved to the
        /// session.
        /// </summary>
        private void SinCompensationTextBoxChangedCommand()//Validate Sin and Cos when textbox value is submiitteed
        {
            try
            {
                int value = int.Parse(ViewModel.SinCompensationDec, CultureInfo.InvariantCulture);
                ViewModel.SinCompensationDec = value.ToString();
            }
            catch (FormatException fe)//When string is not in Integer format
            {
                Console.WriteLine("GainOffsetViewPresenter: Exception at SinCompensationTextBoxChangedCommand()");
            }
            _manager.Settings.SessionSettings.sinOffset = ViewModel.SinCompensationDec;
        }

        /// <summary>
        /// Mirrors the sine version: normalise if possible, then save whatever text remains.
        /// </summary>
        private void CosCompensationTextBoxChangedCommand()//When textbox value is submiitteed
        {
            try
            {
                int value = int.Parse(ViewModel.CosCompensationDec, CultureInfo.InvariantCulture);
                ViewModel.CosCompensationDec = value.ToString();
            }
            catch (FormatException fe)//When string is not in Integer format
            {
                Console.WriteLine("GainOffsetViewPresenter: Exception at CosCompensationTextBoxChangedCommand()");
            }
            _manager.Settings.SessionSettings.cosOffset = ViewModel.CosCompensationDec;
        }

        /// <summary>
        /// Parses MasterGainDec, clamps it to the slider maximum and syncs slider, hex and binary,
        /// then writes directly or queues the write. Example: "120" becomes 95, shown as hex "5F".
        /// It is called inside the handler's lock, so the slider change raises no second write.
        /// Parse errors propagate to the MasterGainDec case, which swallows them.
        /// </summary>
        private void adjustMasterGainDec()
        {
            _intVal = int.Parse(ViewModel.MasterGainDec);
            if (_intVal > ViewModel.MasterGainSliderMax)
            {
                _intVal = (int)ViewModel.MasterGainSliderMax;
            }
            ViewModel.MasterGainSlider = _intVal;
            ViewModel.MasterGainHex = ViewModel.MasterGainSlider.ToString("X");
            ViewModel.MasterGainBin = Convert.ToString(ViewModel.MasterGainSlider, 2).PadLeft(4, '0');

            if (_isInitialized && !ViewModel.MeasurementNotRunning)//called from the running app
            {
                _communicationState.Task = "ButtonTask.UpdateMasterGain";
            }
            else
            {
                UpdateMasterGain(true);
            }
        }

        #region Functions SubscribeAll(), ViewModel_PropertyChanged(), UpdateMasterGain(), UpdateTxCurrent(), new: UpdateTxCurrentButton()
        /// <summary>
        /// The true flag makes Prism keep strong references to these handlers, so they stay
        /// subscribed until Clean removes them; the three wizard events use the default weak
        /// reference. Handlers run on the publishing thread.
        /// </summary>
        protected void SubscribeAll()
        {
            _eventAggregator.GetEvent<ReadClickEvent>().Subscribe(HandleMemoryReadEvent, true);
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(SetConnectProperty, true);
            _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(SetConnectProperty, true);
            _eventAggregator.GetEvent<ChangeViewEvent>().Subscribe(GetViewChange, true);
            _eventAggregator.GetEvent<BackgroundMonitoringEvent>().Subscribe(HandleBackgroundMonitoringEvents, true);
            _eventAggregator.GetEvent<MeasurementsChangeState>().Subscribe(HandleMeasChangeState, true);
            
            //Subscribe the AGC mode invoker so that when it is chosen from CalibrationWizard Agc Method, automatically update the presenters model
            _eventAggregator.GetEvent<WizardSetOnAGCEvent>().Subscribe(WizardChangeAGCControlIndexON);
            _eventAggregator.GetEvent<WizardSetOffAGCEvent>().Subscribe(WizardChangeAGCControlIndexOFF);

            _eventAggregator.GetEvent<WizardChangeAgcMode>().Subscribe(WizardUpdateAgcMode);

        }
        /// <summary>
        /// Central conversion and write path for all editable fields. Each case parses or snaps the
        /// edited form, fills every sibling form and stores the register code in _intVal. It then
        /// either writes through the matching Update* method or, during a running measurement after
        /// initialization, queues "ButtonTask.&lt;name&gt;". The lock makes nested notifications
        /// from these assignments no-ops.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_propertyChangedLock)
            {
                return;
            }
            _propertyChangedLock = true;
            try
            {
            // Scratch values shared by the cases below; each case assigns the ones it uses before
            // reading them.
            int intVal = 0;
            double baseValueForCurrentJustEntered = 0;
            int multiplierIndex = 0;
            double multiplier = 0;
            int valueIn7BitInDefaultHWsettingStandards = 0;
            switch (e.PropertyName)
            {
                // The three AGC cases only normalise the display, and nothing is written. Example:
                // hex "1f" becomes Dec "31", Hex "1F" and Bin "11111". Invalid text is left as
                // typed.
                case "AgcDec":
                    if (CheckInput(ViewModel.AgcDec, ValueType.Dec, out intVal))
                    {
                        ViewModel.AgcHex = intVal.ToString("X");
                        ViewModel.AgcDec = intVal.ToString();
                        ViewModel.AgcBin = Convert.ToString(intVal, 2);
                    }
                    break;
                case "AgcHex":
                    if (CheckInput(ViewModel.AgcHex, ValueType.Hex, out intVal))
                    {
                        ViewModel.AgcHex = intVal.ToString("X");
                        ViewModel.AgcDec = intVal.ToString();
                        ViewModel.AgcBin = Convert.ToString(intVal, 2);
                    }
                    break;
                case "AgcBin":
                    if (CheckInput(ViewModel.AgcBin, ValueType.Bin, out intVal))
                    {
                        ViewModel.AgcHex = intVal.ToString("X");
                        ViewModel.AgcDec = intVal.ToString();
                        ViewModel.AgcBin = Convert.ToString(intVal, 2);
                    }
                    break;
                // Snaps the typed current to the nearest list entry, then encodes it as multiplier
                // bits 7..6 and a 6-bit base. Text that is not a number is ignored by the empty
                // catch.
                case "TxCurrentDec":
                    try
                    {
                        double closestHealthyValue = _txCurrentValues[0];
                        baseValueForCurrentJustEntered = double.Parse(ViewModel.TxCurrentDec, CultureInfo.InvariantCulture);
                        foreach (var txCurVal in _txCurrentValues)
                        {
                            // Strict less-than keeps the earlier entry on a tie, and the list is
                            // ascending, so ties snap downward. Example: 1.25 lies midway between
                            // 1.0 and 1.5 and becomes 1.0.
                            if (Math.Abs(baseValueForCurrentJustEntered - txCurVal) < Math.Abs(baseValueForCurrentJustEntered - closestHealthyValue))
                            {
                                closestHealthyValue = txCurVal;//The value that made 2 and 5 bit calibrate best
                            }
                        }

                        int coil = 0;

                        // The ranges match the four multipliers: 0.5 steps up to 31.5, 2 steps up
                        // to 126, 8 steps up to 504 and 32 steps up to 2016. Example: 130 snaps to
                        // 128, which falls in the third range, giving 128 / 8 = 16 with index 2.
                        if (closestHealthyValue <= 31.5)//between 0~31.5
                        {
                            multiplierIndex = 0x0;
                            valueIn7BitInDefaultHWsettingStandards = (int)(closestHealthyValue / 0.5);
                        }
                        else if (closestHealthyValue <= 126.0)//between 32~126
                        {
                            multiplierIndex = 0x1;
                            valueIn7BitInDefaultHWsettingStandards = (int)(closestHealthyValue / 2.0);
                        }
                        else if (closestHealthyValue <= 504.0)//between 128~504
                        {
                            multiplierIndex = 0x2;
                            valueIn7BitInDefaultHWsettingStandards = (int)(closestHealthyValue / 8.0);
                        }
                        else //between 512~2016
                        {
                            multiplierIndex = 0x3;
                            valueIn7BitInDefaultHWsettingStandards = (int)(closestHealthyValue / 32.0);
                        }
                        
                        ViewModel.TxCurrentDec = closestHealthyValue.ToString();
                        // Example: 100 falls in the second range, so 100 / 2 = 50 (0x32) and the
                        // code is 1 << 6 | 0x32 = 0x72, binary 01110010.
                        coil = multiplierIndex << 6 | (valueIn7BitInDefaultHWsettingStandards & 0x3F);
                        ViewModel.TxCurrentHex = coil.ToString("X2");
                        ViewModel.TxCurrentBin = Convert.ToString(coil, 2).PadLeft(8, '0');//Completes with sufficient preceding zeros

                        _intVal = coil;
                        if (_isInitialized && !ViewModel.MeasurementNotRunning) //called from the running app
                        {
                            _communicationState.Task = "ButtonTask.UpdateTxCurrent";
                        }
                        else
                        {
                            UpdateTxCurrent();
                        }
                    }
                    catch //When string is not in Double format
                    {
                    }
                    break;
                // Decodes a typed code into a current. Example: 0x90 has bits 7..6 = 10
                // (multiplier 16) and base 0x10 = 16 * 0.5 = 8, giving 128. Codes above 0xFF pass
                // through, but UpdateTxCurrent keeps only the low byte.
                case "TxCurrentHex":
                    if (CheckInput(ViewModel.TxCurrentHex, ValueType.Hex, out intVal))
                    {
                        if ((intVal & 0xC0) == 0x00)
                        {
                            multiplier = 1.0;
                        }
                        else if ((intVal & 0xC0) == 0x40)
                        {
                            multiplier = 4.0;
                        }
                        else if ((intVal & 0xC0) == 0x80)
                        {
                            multiplier = 16.0;
                        }
                        else
                        {
                            multiplier = 64.0;
                        }

                        valueIn7BitInDefaultHWsettingStandards = intVal & 0x3F;//compensating the multiplication factor encoded in 0xC0

                        baseValueForCurrentJustEntered = valueIn7BitInDefaultHWsettingStandards * 0.5;

                        ViewModel.TxCurrentDec = (multiplier * baseValueForCurrentJustEntered).ToString();
                        ViewModel.TxCurrentBin = Convert.ToString(intVal, 2).PadLeft(8, '0');//Completes with sufficient preceding zeros
                        _intVal = intVal;
                        if (_isInitialized && !ViewModel.MeasurementNotRunning) //called from the running app
                        {
                            _communicationState.Task = "ButtonTask.UpdateTxCurrent";
                        }
                        else
                        {
                            UpdateTxCurrent();
                        }
                    }
                    break;
                // Same decoding as the hex case, starting from binary text.
                case "TxCurrentBin":
                    if (CheckInput(ViewModel.TxCurrentBin, ValueType.Bin, out intVal))
                    {
                        if ((intVal & 0xC0) == 0x00)
                        {
                            multiplier = 1.0;
                        }
                        else if ((intVal & 0xC0) == 0x40)
                        {
                            multiplier = 4.0;
                        }
                        else if ((intVal & 0xC0) == 0x80)
                        {
                            multiplier = 16.0;
                        }
                        else
                        {
                            multiplier = 64.0;
                        }

                        valueIn7BitInDefaultHWsettingStandards = intVal & 0x3F;//compensating the multiplication factor encoded in 0xC0

                        baseValueForCurrentJustEntered = valueIn7BitInDefaultHWsettingStandards * 0.5;

                        ViewModel.TxCurrentDec = (multiplier * baseValueForCurrentJustEntered).ToString();
                        ViewModel.TxCurrentHex = intVal.ToString("X2");
                        _intVal = intVal;
                        if (_isInitialized && !ViewModel.MeasurementNotRunning) //called from the running app
                        {
                            _communicationState.Task = "ButtonTask.UpdateTxCurrent";
                        }
                        else
                        {
                            UpdateTxCurrent();
                        }
                    }
                    break;
                // The slider position is the register code itself; the decimal text is looked up
                // in the fine gain table.
                case "FineGainR1Slider":
                    ViewModel.FineGainR1Dec = _fineGainValues[ViewModel.FineGainR1Slider].ToString();
                    ViewModel.FineGainR1Hex = ViewModel.FineGainR1Slider.ToString("X2");
                    ViewModel.FineGainR1Bin = Convert.ToString(ViewModel.FineGainR1Slider, 2).PadLeft(7, '0');
                    _intVal = ViewModel.FineGainR1Slider;

                    if (_isInitialized && !ViewModel.MeasurementNotRunning) //called from the running app
                    {
                        _communicationState.Task = "ButtonTask.UpdateFineGainR1";
                    }
                    else
                    {
                        UpdateFineGainR1();
                    }
                    break;
                // Snaps the typed gain to the nearest table entry; ties keep the lower index.
                // Example: 3.3 is 0.2 from 3.5 and 0.3 from 3.0, so it becomes index 7, shown as
                // "07" and "0000111". Values past 63.5 snap to index 127. Unparsable text is
                // ignored.
                case "FineGainR1Dec":
                    try
                    {
                        int closestIndex = 0;
                        double closestHealthyValue = _fineGainValues[0];
                        try
                        {
                            baseValueForCurrentJustEntered = double.Parse(ViewModel.FineGainR1Dec, CultureInfo.InvariantCulture);
                            for (int j = 0; j < _fineGainValues.Count(); j++)
                            {
                                if (Math.Abs(baseValueForCurrentJustEntered - _fineGainValues[j]) < Math.Abs(baseValueForCurrentJustEntered - closestHealthyValue))
                                {
                                    closestHealthyValue = _fineGainValues[j];
                                    closestIndex = j;
                                }
                            }
                            ViewModel.FineGainR1Slider = closestIndex;
                            ViewModel.FineGainR1Dec = _fineGainValues[ViewModel.FineGainR1Slider].ToString();
                            ViewModel.FineGainR1Hex = ViewModel.FineGainR1Slider.ToString("X2");
                            ViewModel.FineGainR1Bin = Convert.ToString(ViewModel.FineGainR1Slider, 2).PadLeft(7, '0');
                            _intVal = ViewModel.FineGainR1Slider;

                            if (_isInitialized && !ViewModel.MeasurementNotRunning) //called from the running app
                            {
                                _communicationState.Task = "ButtonTask.UpdateFineGainR1";
                            }
                            else
                            {
                                UpdateFineGainR1();
                            }
                        }
                        catch //When string is not in Double format
                        {

                        }
                    }
                    catch
                    {
                    }
                    break;
                case "FineGainR1Bin":
                    // The typed code is used directly as the table index. A code of 128 or more
                    // throws; the handler's finally still releases the lock.
                    if (CheckInput(ViewModel.FineGainR1Bin, ValueType.Bin, out intVal))
                    {
                        ViewModel.FineGainR1Slider = intVal;
                        ViewModel.FineGainR1Dec = _fineGainValues[ViewModel.FineGainR1Slider].ToString();
                        ViewModel.FineGainR1Hex = intVal.ToString("X2");
                        _intVal = intVal;
                        if (_isInitialized && !ViewModel.MeasurementNotRunning)//called from the running app
                        {
                            _communicationState.Task = "ButtonTask.UpdateFineGainR1";
                        }
                        else
                        {
                            UpdateFineGainR1();
                        }
                    }
                    break;
                // As in the binary case, the typed code becomes the slider index, so only codes
                // 0..127 have a table entry.
                case "FineGainR1Hex":
                    if (CheckInput(ViewModel.FineGainR1Hex, ValueType.Hex, out intVal))
                    {
                        ViewModel.FineGainR1Slider = intVal;
                        ViewModel.FineGainR1Dec = _fineGainValues[ViewModel.FineGainR1Slider].ToString();
                        ViewModel.FineGainR1Bin = Convert.ToString(intVal, 2).PadLeft(7, '0');
                        _intVal = intVal;
                        if (_isInitialized && !ViewModel.MeasurementNotRunning)//called from the running app
                        {
                            _communicationState.Task = "ButtonTask.UpdateFineGainR1";
                        }
                        else
                        {
                            UpdateFineGainR1();
                        }

                    }

                    break;
                // R2 cases mirror the R1 cases above, writing through UpdateFineGainR2.
                case "FineGainR2Slider":
                    ViewModel.FineGainR2Dec = _fineGainValues[ViewModel.FineGainR2Slider].ToString();
                    ViewModel.FineGainR2Hex = ViewModel.FineGainR2Slider.ToString("X2");
                    ViewModel.FineGainR2Bin = Convert.ToString(ViewModel.FineGainR2Slider, 2).PadLeft(7, '0');
                    _intVal = ViewModel.FineGainR2Slider;

                    if (_isInitialized && !ViewModel.MeasurementNotRunning) //called from the running app
                    {
                        _communicationState.Task = "ButtonTask.UpdateFineGainR2";
                    }
                    else
                    {
                        UpdateFineGainR2();
                    }
                    break;
                case "FineGainR2Dec":
                    try
                    {
                        int closestIndex = 0;
                        double closestHealthyValue = _fineGainValues[0];
                        try
                        {
                            baseValueForCurrentJustEntered = double.Parse(ViewModel.FineGainR2Dec, CultureInfo.InvariantCulture);
                            for (int j = 0; j < _fineGainValues.Count(); j++)
                            {
                                if (Math.Abs(baseValueForCurrentJustEntered - _fineGainValues[j]) < Math.Abs(baseValueForCurrentJustEntered - closestHealthyValue))
                                {
                                    closestHealthyValue = _fineGainValues[j];
                                    closestIndex = j;
                                }
                            }
                            ViewModel.FineGainR2Slider = closestIndex;
                            ViewModel.FineGainR2Dec = _fineGainValues[ViewModel.FineGainR2Slider].ToString();
                            ViewModel.FineGainR2Hex = ViewModel.FineGainR2Slider.ToString("X2");
                            ViewModel.FineGainR2Bin = Convert.ToString(ViewModel.FineGainR2Slider, 2).PadLeft(7, '0');
                            _intVal = ViewModel.FineGainR2Slider;

                            if (_isInitialized && !ViewModel.MeasurementNotRunning) //called from the running app
                            {
                                _communicationState.Task = "ButtonTask.UpdateFineGainR2";
                            }
                            else
                            {
                                UpdateFineGainR2();
                            }
                        }
                        catch //When string is not in Double format
                        {

                        }
                    }
                    catch
                    {
                    }
                    break;
                case "FineGainR2Bin":
                    if (CheckInput(ViewModel.FineGainR2Bin, ValueType.Bin, out intVal))
                    {
                        ViewModel.FineGainR2Slider = intVal;
                        ViewModel.FineGainR2Dec = _fineGainValues[ViewModel.FineGainR2Slider].ToString();
                        ViewModel.FineGainR2Hex = intVal.ToString("X2");
                        _intVal = intVal;
                        if (_isInitialized && !ViewModel.MeasurementNotRunning)//called from the running app
                        {
                            _communicationState.Task = "ButtonTask.UpdateFineGainR2";
                        }
                        else
                        {
                            UpdateFineGainR2();
                        }
                    }
                    break;
                case "FineGainR2Hex":
                    if (CheckInput(ViewModel.FineGainR2Hex, ValueType.Hex, out intVal))
                    {
                        ViewModel.FineGainR2Slider = intVal;
                        ViewModel.FineGainR2Dec = _fineGainValues[ViewModel.FineGainR2Slider].ToString();
                        ViewModel.FineGainR2Bin = Convert.ToString(intVal, 2).PadLeft(7, '0');
                        _intVal = intVal;
                        if (_isInitialized && !ViewModel.MeasurementNotRunning)//called from the running app
                        {
                            _communicationState.Task = "ButtonTask.UpdateFineGainR2";
                        }
                        else
                        {
                            UpdateFineGainR2();
                        }
                    }
                    break;
                // Slider positions at or above the midpoint give a code with the top bit clear:
                // slider & (mask >> 1). Lower positions give the bitwise complement within the
                // mask, which has the top bit set. Example on the 2550: slider 130 (+0.5) gives
                // 0x02, slider 126 (-0.5) gives 0x81 and slider 0 (-32) gives 0xFF.
                case "OffsetR1Slider":
                    ViewModel.OffsetR1Dec = _offsetValues[ViewModel.OffsetR1Slider].ToString();
                    if (ViewModel.OffsetR1Slider >= (_coilOffsetMask + 1) / 2)
                    {
                        ViewModel.OffsetR1Hex = (ViewModel.OffsetR1Slider & (_coilOffsetMask >> 1)).ToString("X2");
                        ViewModel.OffsetR1Bin = Convert.ToString(ViewModel.OffsetR1Slider & (_coilOffsetMask >> 1), 2).PadLeft(_ipsVersion == "2200" ? 7 : 8, '0');
                        _intVal = ViewModel.OffsetR1Slider & ((int)(_coilOffsetMask) >> 1);
                    }
                    else
                    {
                        ViewModel.OffsetR1Hex = ((~ViewModel.OffsetR1Slider) & _coilOffsetMask).ToString("X2");
                        ViewModel.OffsetR1Bin = Convert.ToString((~ViewModel.OffsetR1Slider) & _coilOffsetMask, 2).PadLeft(_ipsVersion == "2200" ? 7 : 8, '0');
                        _intVal = (~(ViewModel.OffsetR1Slider)) & (int)(_coilOffsetMask);
                    }

                    //call the UpdateOffsetR1 for real SRB-NVM memory writing
                    if (_isInitialized && !ViewModel.MeasurementNotRunning)//called from the running app
                    {
                        _communicationState.Task = "ButtonTask.UpdateOffsetR1";
                    }
                    else
                    {
                        UpdateOffsetR1();
                    }
                    break;
                // Snaps the typed offset to the nearest table value, then encodes the slider
                // position exactly as the slider case does. Example on the 2200: 2.2 snaps to
                // index 68 (2.0), giving code 4. Unparsable text is ignored.
                case "OffsetR1Dec":
                    try
                    {
                        int closestIndex = 0;
                        double closestHealthyValue = _offsetValues[0];
                        try
                        {
                            baseValueForCurrentJustEntered = double.Parse(ViewModel.OffsetR1Dec, CultureInfo.InvariantCulture);
                            for (int j = 0; j < _offsetValues.Count(); j++)
                            {
                                if (Math.Abs(baseValueForCurrentJustEntered - _offsetValues[j]) < Math.Abs(baseValueForCurrentJustEntered - closestHealthyValue))
                                {
                                    closestHealthyValue = _offsetValues[j];
                                    closestIndex = j;
                                }
                            }
                            ViewModel.OffsetR1Slider = closestIndex;
                            ViewModel.OffsetR1Dec = _offsetValues[ViewModel.OffsetR1Slider].ToString();
                            if (ViewModel.OffsetR1Slider >= (_coilOffsetMask + 1) / 2)
                            {
                                ViewModel.OffsetR1Hex = (ViewModel.OffsetR1Slider & (_coilOffsetMask >> 1)).ToString("X2");
                                ViewModel.OffsetR1Bin = Convert.ToString(ViewModel.OffsetR1Slider & (_coilOffsetMask >> 1), 2).PadLeft(_ipsVersion == "2200" ? 7 : 8, '0');
                                _intVal = ViewModel.OffsetR1Slider & ((int)(_coilOffsetMask) >> 1);
                            }
                            else
                            {
                                ViewModel.OffsetR1Hex = ((~ViewModel.OffsetR1Slider) & _coilOffsetMask).ToString("X2");
                                ViewModel.OffsetR1Bin = Convert.ToString((~ViewModel.OffsetR1Slider) & _coilOffsetMask, 2).PadLeft(_ipsVersion == "2200" ? 7 : 8, '0');
                                _intVal = (~(ViewModel.OffsetR1Slider)) & (int)(_coilOffsetMask);
                            }

                            //call the UpdateOffsetR1 for real SRB-NVM memory writing
                            if (_isInitialized && !ViewModel.MeasurementNotRunning)//called from the running app
                            {
                                _communicationState.Task = "ButtonTask.UpdateOffsetR1";
                            }
                            else
                            {
                                UpdateOffsetR1();
                            }
                        }
                        catch //When string is not in Double format
                        {

                        }
                    }
                    catch
                    {
                    }
                    break;
                // Inverse of the slider encoding. A code with the top bit set maps to mask - code,
                // any other code to code + midpoint. Example on the 2550: 0x81 gives 255 - 129 =
                // 126 (-0.5) and 0x02 gives 130 (+0.5). On the 2200, 0x40 gives 127 - 64 = 63
                // (-0.5).
                case "OffsetR1Bin":
                    if (CheckInput(ViewModel.OffsetR1Bin, ValueType.Bin, out intVal))
                    {
                        if (intVal >= (_coilOffsetMask + 1) / 2)
                        {
                            ViewModel.OffsetR1Slider = (int)(_coilOffsetMask) - intVal;

                        }
                        else
                        {
                            ViewModel.OffsetR1Slider = intVal + (int)((_coilOffsetMask + 1) / 2);
                        }
                        ViewModel.OffsetR1Dec = _offsetValues[ViewModel.OffsetR1Slider].ToString();
                        ViewModel.OffsetR1Hex = intVal.ToString("X2");
                        _intVal = intVal;

                        //call the UpdateOffsetR1 for real SRB-NVM memory writing
                        if (_isInitialized && !ViewModel.MeasurementNotRunning)//called from the running app
                        {
                            _communicationState.Task = "ButtonTask.UpdateOffsetR1";
                        }
                        else
                        {
                            UpdateOffsetR1();
                        }
                    }
                    break;
                // Same inverse mapping as the binary case, starting from hex text.
                case "OffsetR1Hex":
                    if (CheckInput(ViewModel.OffsetR1Hex, ValueType.Hex, out intVal))
                    {
                        if (intVal >= (_coilOffsetMask + 1) / 2)
                        {
                            ViewModel.OffsetR1Slider = (int)(_coilOffsetMask) - intVal;
                        }
                        else
                        {
                            ViewModel.OffsetR1Slider = (int)((_coilOffsetMask + 1) / 2) + intVal;
                        }
                        ViewModel.OffsetR1Dec = _offsetValues[ViewModel.OffsetR1Slider].ToString();
                        ViewModel.OffsetR1Bin = Convert.ToString(intVal, 2).PadLeft(_ipsVersion == "2200" ? 7 : 8, '0');
                        _intVal = intVal;

                        //call the UpdateOffsetR1 for real SRB-NVM memory writing
                        if (_isInitialized && !ViewModel.MeasurementNotRunning)//called from the running app
                        {
                            _communicationState.Task = "ButtonTask.UpdateOffsetR1";
                        }
                        else
                        {
                            UpdateOffsetR1();
                        }
                    }
                    break;
                // R2 offset cases mirror the R1 cases, writing through UpdateOffsetR2.
                case "OffsetR2Slider":
                    ViewModel.OffsetR2Dec = _offsetValues[ViewModel.OffsetR2Slider].ToString();
                    if (ViewModel.OffsetR2Slider >= (_coilOffsetMask + 1) / 2)
                    {
                        ViewModel.OffsetR2Hex = (ViewModel.OffsetR2Slider & (_coilOffsetMask >> 1)).ToString("X2");
                        ViewModel.OffsetR2Bin = Convert.ToString(ViewModel.OffsetR2Slider & (_coilOffsetMask >> 1), 2).PadLeft(_ipsVersion == "2200" ? 7 : 8, '0');
                        _intVal = ViewModel.OffsetR2Slider & ((int)(_coilOffsetMask) >> 1);
                    }
                    else
                    {
                        ViewModel.OffsetR2Hex = ((~ViewModel.OffsetR2Slider) & _coilOffsetMask).ToString("X2");
                        ViewModel.OffsetR2Bin = Convert.ToString((~ViewModel.OffsetR2Slider) & _coilOffsetMask, 2).PadLeft(_ipsVersion == "2200" ? 7 : 8, '0');
                        _intVal = (~(ViewModel.OffsetR2Slider)) & (int)(_coilOffsetMask);
                    }

                    //call the UpdateOffsetR2 for real SRB-NVM memory writing
                    if (_isInitialized && !ViewModel.MeasurementNotRunning)//called from the running app
                    {
                        _communicationState.Task = "ButtonTask.UpdateOffsetR2";
                    }
                    else
                    {
                        UpdateOffsetR2();
                    }
                    break;
                case "OffsetR2Dec":
                    try
                    {
                        int closestIndex = 0;
                        double closestHealthyValue = _offsetValues[0];
                        try
                        {
                            baseValueForCurrentJustEntered = double.Parse(ViewModel.OffsetR2Dec, CultureInfo.InvariantCulture);
                            for (int j = 0; j < _offsetValues.Count(); j++)
                            {
                                if (Math.Abs(baseValueForCurrentJustEntered - _offsetValues[j]) < Math.Abs(baseValueForCurrentJustEntered - closestHealthyValue))
                                {
                                    closestHealthyValue = _offsetValues[j];
                                    closestIndex = j;
                                }
                            }
                            ViewModel.OffsetR2Slider = closestIndex;
                            ViewModel.OffsetR2Dec = _offsetValues[ViewModel.OffsetR2Slider].ToString();
                            if (ViewModel.OffsetR2Slider >= (_coilOffsetMask + 1) / 2)
                            {
                                ViewModel.OffsetR2Hex = (ViewModel.OffsetR2Slider & (_coilOffsetMask >> 1)).ToString("X2");
                                ViewModel.OffsetR2Bin = Convert.ToString(ViewModel.OffsetR2Slider & (_coilOffsetMask >> 1), 2).PadLeft(_ipsVersion == "2200" ? 7 : 8, '0');
                                _intVal = ViewModel.OffsetR2Slider & ((int)(_coilOffsetMask) >> 1);
                            }
                            else
                            {
                                ViewModel.OffsetR2Hex = ((~ViewModel.OffsetR2Slider) & _coilOffsetMask).ToString("X2");
                                ViewModel.OffsetR2Bin = Convert.ToString((~ViewModel.OffsetR2Slider) & _coilOffsetMask, 2).PadLeft(_ipsVersion == "2200" ? 7 : 8, '0');
                                _intVal = (~(ViewModel.OffsetR2Slider)) & (int)(_coilOffsetMask);
                            }

                            //call the UpdateOffsetR2 for real SRB-NVM memory writing
                            if (_isInitialized && !ViewModel.MeasurementNotRunning)//called from the running app
                            {
                                _communicationState.Task = "ButtonTask.UpdateOffsetR2";
                            }
                            else
                            {
                                UpdateOffsetR2();
                            }
                        }
                        catch //When string is not in Double format
                        {

                        }
                    }
                    catch
                    {
                    }
                    break;
                case "OffsetR2Bin":
                    if (CheckInput(ViewModel.OffsetR2Bin, ValueType.Bin, out intVal))
                    {
                        if (intVal >= (_coilOffsetMask + 1) / 2)
                        {
                            ViewModel.OffsetR2Slider = (int)(_coilOffsetMask) - intVal;

                        }
                        else
                        {
                            ViewModel.OffsetR2Slider = intVal + (int)((_coilOffsetMask + 1) / 2);
                        }
                        ViewModel.OffsetR2Dec = _offsetValues[ViewModel.OffsetR2Slider].ToString();
                        ViewModel.OffsetR2Hex = intVal.ToString("X2");
                        _intVal = intVal;

                        //call the UpdateOffsetR2 for real SRB-NVM memory writing
                        if (_isInitialized && !ViewModel.MeasurementNotRunning)//called from the running app
                        {
                            _communicationState.Task = "ButtonTask.UpdateOffsetR2";
                        }
                        else
                        {
                            UpdateOffsetR2();
                        }
                    }
                    break;
                case "OffsetR2Hex":
                    if (CheckInput(ViewModel.OffsetR2Hex, ValueType.Hex, out intVal))
                    {
                        if (intVal >= (_coilOffsetMask + 1) / 2)
                        {
                            ViewModel.OffsetR2Slider = (int)(_coilOffsetMask) - intVal;
                        }
                        else
                        {
                            ViewModel.OffsetR2Slider = (int)((_coilOffsetMask + 1) / 2) + intVal;
                        }
                        ViewModel.OffsetR2Dec = _offsetValues[ViewModel.OffsetR2Slider].ToString();
                        ViewModel.OffsetR2Bin = Convert.ToString(intVal, 2).PadLeft(_ipsVersion == "2200" ? 7 : 8, '0');
                        _intVal = intVal;

                        //call the UpdateOffsetR2 for real SRB-NVM memory writing
                        if (_isInitialized && !ViewModel.MeasurementNotRunning)//called from the running app
                        {
                            _communicationState.Task = "ButtonTask.UpdateOffsetR2";
                        }
                        else
                        {
                            UpdateOffsetR2();
                        }
                    }
                    break;
                // Integration cycle edits are handled only when the charge pump/cycle section is
                // visible, which InitializeValues turns off for the 2550/2551. Writes are never
                // deferred.
                case "IntCyclesDec":
                    if (ViewModel.ChargePumpAndCycleVisibility == true)
                    {
                        if (CheckInput(ViewModel.IntCyclesDec, ValueType.Dec, out intVal))
                        {
                            ViewModel.IntCyclesHex = intVal.ToString("X1");
                            ViewModel.IntCyclesBin = Convert.ToString(intVal, 2).PadLeft(5, '0');
                            UpdateIntCycles(intVal);
                        }
                    }
                    break;
                case "IntCyclesHex":
                    if (ViewModel.ChargePumpAndCycleVisibility == true)
                    {
                        if (CheckInput(ViewModel.IntCyclesHex, ValueType.Hex, out intVal))
                        {
                            ViewModel.IntCyclesDec = intVal.ToString();
                            ViewModel.IntCyclesBin = Convert.ToString(intVal, 2).PadLeft(5, '0');
                            UpdateIntCycles(intVal);
                        }
                    }
                    break;
                case "IntCyclesBin":
                    if (ViewModel.ChargePumpAndCycleVisibility == true)
                    {
                        if (CheckInput(ViewModel.IntCyclesBin, ValueType.Bin, out intVal))
                        {
                            ViewModel.IntCyclesDec = intVal.ToString();
                            ViewModel.IntCyclesHex = intVal.ToString("X1");
                            UpdateIntCycles(intVal);
                        }
                    }
                    break;
                // Charge pump writes also go straight to the chip, even during a measurement.
                case "ChargePumpIndex":
                    if (ViewModel.ChargePumpAndCycleVisibility == true)
                    {
                        UpdateChargePump(ViewModel.ChargePumpIndex);
                    }
                    break;
                // Any exception from adjustMasterGainDec, such as non-numeric text, is swallowed,
                // leaving the other forms unchanged.
                case "MasterGainDec":
                    try
                    {
                        adjustMasterGainDec();
                    }
                    catch
                    {
                    }
                    break;

                // Compensation values are only published to other modules; no register is written
                // here.
                case "SinCompensationDec":
                    try
                    {
                        UpdateSinCompensation(int.Parse(ViewModel.SinCompensationDec));

                    }
                    catch (FormatException fe)//When string is not in Integer format
                    {
                    }
                    break;
                case "CosCompensationDec":
                    try
                    {
                        UpdateCosCompensation(int.Parse(ViewModel.CosCompensationDec));
                    }
                    catch (FormatException fe)//When string is not in Integer format
                    {
                    }
                    break;
                // The AGC indicators are published first, on every change, even if the control is
                // hidden. Index 0 means AGC on.
                case "AgcControlIndex":
                    if (ViewModel.AgcControlIndex == 0) //Turned the agc on
                    {
                        _eventAggregator.GetEvent<SetIndicatorOnAGC>().Publish(true);
                    }
                    else
                    {
                        _eventAggregator.GetEvent<SetIndicatorOffAGC>().Publish(true);
                    }
                    if (ViewModel.AgcControlVisibility == true)
                    {
                        _intVal = ViewModel.AgcControlIndex;

                        if (_isInitialized && !ViewModel.MeasurementNotRunning)//called from the running app; uontil now there has been only first write made by initializevalues func
                        {
                            _communicationState.Task = "ButtonTask.UpdateAgcControl";
                        }
                        else
                        {
                            UpdateAgcControl();
                        }
                    }
                    break;
                // Writes NVM word 0 from its cached value through UpdateTxCurrentButton, or queues
                // that write during a measurement.
                case "TxCurrentButtonIsChecked":
                    if (_isInitialized && !ViewModel.MeasurementNotRunning)//called from the running app
                    {
                        _communicationState.Task = "ButtonTask.UpdateTxCurrentButton";
                    }
                    else
                    {
                        UpdateTxCurrentButton();
                    }
                    break;
                // Swaps between the unboosted and boosted gain tables, then rewrites the current
                // slider code so that UpdateMasterGain sets or clears bit 7 to match the new
                // index.
                case "MasterGainBoostIndex":
                    if (ViewModel.MasterGainBoostIndex == 1)
                    {
                        _masterGainvalues = new double[] { 2.548, 2.663, 2.770, 2.894, 3.033, 3.170, 3.267, 3.414, 3.539, 3.698, 3.861, 4.034, 4.247, 4.438, 4.550, 4.755, 5.096, 5.325, 5.539, 5.788, 6.067, 6.340, 6.533, 6.827, 7.078, 7.396, 7.721, 8.069, 8.493, 8.876, 9.100, 9.510, 10.192, 10.651, 11.078, 11.577, 12.133, 12.679, 13.067, 13.655, 14.156, 14.793, 15.442, 16.137, 16.987, 17.751, 18.200, 19.019, 20.384, 21.301, 22.157, 23.154, 24.267, 25.359, 26.133, 27.309, 28.311, 29.585, 30.885, 32.275, 33.973, 35.502, 36.400, 38.038, 40.768, 42.603, 44.313, 46.307, 48.533, 50.717, 52.267, 54.619, 56.622, 59.170, 61.770, 64.549, 67.947, 71.004, 72.800, 76.076, 81.536 , 85.205 , 88.626 , 92.614 , 97.067 , 101.43 , 104.53 , 109.23 , 113.24 , 118.34 , 123.53 , 129.09 , 135.89 , 142, 145.6 , 152.15 };
                    }
                    else
                    {
                        _masterGainvalues = new double[] { 1.274, 1.331, 1.385, 1.447, 1.517, 1.585, 1.633, 1.707, 1.769, 1.849, 1.930, 2.017, 2.123, 2.219, 2.275, 2.377, 2.548, 2.663, 2.770, 2.894, 3.033, 3.170, 3.267, 3.414, 3.539, 3.698, 3.861, 4.034, 4.247, 4.438, 4.550, 4.755, 5.096, 5.325, 5.539, 5.788, 6.067, 6.340, 6.533, 6.827, 7.078, 7.396, 7.721, 8.069, 8.493, 8.876, 9.100, 9.510, 10.192, 10.651, 11.078, 11.577, 12.133, 12.679, 13.067, 13.655, 14.156, 14.793, 15.442, 16.137, 16.987, 17.751, 18.200, 19.019, 20.384, 21.301, 22.157, 23.154, 24.267, 25.359, 26.133, 27.309, 28.311, 29.585, 30.885, 32.275, 33.973, 35.502, 36.400, 38.038, 40.768, 42.603, 44.313, 46.307, 48.533, 50.717, 52.267, 54.619, 56.622, 59.170, 61.770, 64.549, 67.947, 71.004, 72.800, 76.076 };
                    }
                    ViewModel.MasterGainDec = ViewModel.MasterGainSlider.ToString();
                    ViewModel.MasterGainHex = ViewModel.MasterGainSlider.ToString("X");
                    ViewModel.MasterGainBin = Convert.ToString(ViewModel.MasterGainSlider, 2).PadLeft(4, '0');
                    _intVal = ViewModel.MasterGainSlider;

                    if (_isInitialized && !ViewModel.MeasurementNotRunning) //called from the running app
                    {
                        _communicationState.Task = "ButtonTask.UpdateMasterGain";
                    }
                    else
                    {
                        UpdateMasterGain(true);
                    }
                    break;
                // Slider moves refresh every text form and write the slider position as the master
                // gain code.
                case "MasterGainSlider"://after  cursor click
                    ViewModel.MasterGainDec = ViewModel.MasterGainSlider.ToString();
                    ViewModel.MasterGainHex = ViewModel.MasterGainSlider.ToString("X");
                    ViewModel.MasterGainBin = Convert.ToString(ViewModel.MasterGainSlider, 2).PadLeft(4, '0');
                    _intVal = ViewModel.MasterGainSlider;

                    if (_isInitialized && !ViewModel.MeasurementNotRunning)//called from the running app
                    {
                        _communicationState.Task = "ButtonTask.UpdateMasterGain";
                    }
                    else
                    {
                        UpdateMasterGain(true);
                    }
                    break;
                // The typed code becomes the slider value directly; unlike adjustMasterGainDec,
                // this path does not clamp it to the slider maximum.
                case "MasterGainHex"://after first write
                    if (CheckInput(ViewModel.MasterGainHex, ValueType.Hex, out intVal))
                    {
                        ViewModel.MasterGainSlider = intVal; //calling cursor item from VM
                        ViewModel.MasterGainDec = ViewModel.MasterGainSlider.ToString();
                        ViewModel.MasterGainBin = Convert.ToString(ViewModel.MasterGainSlider, 2).PadLeft(4, '0');
                        _intVal = ViewModel.MasterGainSlider;

                        if (_isInitialized && !ViewModel.MeasurementNotRunning)//called from the running app
                        {
                            _communicationState.Task = "ButtonTask.UpdateMasterGain";//write the value in the reg
                        }
                        else
                        {
                            UpdateMasterGain(true);//write the value in the reg
                        }
                    }
                    break;
                // The binary text is also rewritten in its own padded form, since the lock stops
                // this assignment from re-entering the handler.
                case "MasterGainBin":
                    if (CheckInput(ViewModel.MasterGainBin, ValueType.Bin, out intVal))
                    {
                        ViewModel.MasterGainSlider = intVal;
                        ViewModel.MasterGainDec = ViewModel.MasterGainSlider.ToString();
                        ViewModel.MasterGainHex = ViewModel.MasterGainSlider.ToString("X");
                        ViewModel.MasterGainBin = Convert.ToString(ViewModel.MasterGainSlider, 2).PadLeft(4, '0');
                        _intVal = ViewModel.MasterGainSlider;

                        if (_isInitialized && !ViewModel.MeasurementNotRunning)//called from the running app
                        {
                            _communicationState.Task = "ButtonTask.UpdateMasterGain";
                        }
                        else
                        {
                            UpdateMasterGain(true);
                        }
                    }
                    break;


                default:
                    break;

            }
            }
            finally
            {
                // Released in finally, so an exception inside any case cannot leave later
                // notifications ignored.
                _propertyChangedLock = false;
            }
        }

        /// <summary>
        /// Writes _intVal as the master gain code to SRB and, where allowed, to NVM. isButtonCall
        /// is false only from UpdateAgcControl, which suppresses the BtnState report.
        /// </summary>
        private void UpdateMasterGain(bool isButtonCall = true)
        {
            if (_memoryWriteLock)
            {
                return;
            }
            RegisterViewModel masterGainNVM = _boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "NVM" || m.Name == "FTP").Registers.First(r => r.Address == _ipsVariables["MasterGainNVM"]);
            RegisterViewModel masterGainSRB = _boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "SRB").Registers.First(r => r.Address == _ipsVariables["MasterGainSRB"]);
            if (_ipsVersion == "2200")
            {
                // The 2200 stores the code through the named "Gain stage" bit field of each cached
                // register.
                masterGainSRB.RegisterBits.First(b => b.Name == "Gain stage").Value = _intVal;
                masterGainNVM.RegisterBits.First(b => b.Name == "Gain stage").Value = _intVal;
            }
            else if (_ipsVersion == "2550")
            {
                // Keeps bits 15..8 of the old word, clears bit 7 (boost off) and puts the code in
                // bits 6..0. Example: code 0x25 with an old word of 0x01A3 gives 0x0125; with
                // boost on, the same inputs give 0x01A5.
                if (ViewModel.MasterGainBoostIndex == 0)
                {
                    masterGainNVM.Value = (_intVal & _masterGainMask | ((uint.Parse(masterGainNVM.Value, NumberStyles.HexNumber) & 0xFF80)) & ~(1 << 0x7)).ToString("X4");
                    masterGainSRB.Value = (_intVal & _masterGainMask | ((uint.Parse(masterGainSRB.Value, NumberStyles.HexNumber) & 0xFF80)) & ~(1 << 0x7)).ToString("X4");

                }
                if (ViewModel.MasterGainBoostIndex == 1)
                {
                    masterGainNVM.Value = ((_intVal & 0x7F) | (int.Parse(masterGainNVM.Value, NumberStyles.HexNumber) & 0xFF80) | (1 << 0x7)).ToString("X4");
                    masterGainSRB.Value = ((_intVal & 0x7F) | (int.Parse(masterGainSRB.Value, NumberStyles.HexNumber) & 0xFF80) | (1 << 0x7)).ToString("X4");

                }
            }
            else if (_ipsVersion == "2551")
            {
                if (ViewModel.MasterGainBoostIndex == 0)
                {
                    masterGainNVM.Value = (_intVal & _masterGainMask | ((uint.Parse(masterGainNVM.Value, NumberStyles.HexNumber) & 0xFF80)) & ~(1 << 0x7)).ToString("X4");
                    masterGainSRB.Value = (_intVal & _masterGainMask | ((uint.Parse(masterGainSRB.Value, NumberStyles.HexNumber) & 0xFF80)) & ~(1 << 0x7)).ToString("X4");

                }
                if (ViewModel.MasterGainBoostIndex == 1)
                {
                    masterGainNVM.Value = ((_intVal & 0x7F) | (int.Parse(masterGainNVM.Value, NumberStyles.HexNumber) & 0xFF80) | (1 << 0x7)).ToString("X4");
                    masterGainSRB.Value = ((_intVal & 0x7F) | (int.Parse(masterGainSRB.Value, NumberStyles.HexNumber) & 0xFF80) | (1 << 0x7)).ToString("X4");

                }
            }

            // SRB is written only when the new word differs from the value cached for the chip.
            if (masterGainSRB.MemoryValue != masterGainSRB.Value)
            {
                _zEvkitComm.WriteRegister(1, (uint)_ipsVariables["MasterGainSRB"], uint.Parse(masterGainSRB.Value, NumberStyles.HexNumber));
                masterGainSRB.MemoryValue = masterGainSRB.Value;
            }

            // NVM is written only on 4-wire or analog I2C links, and only after initialization.
            if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
            {
                if (_isInitialized && masterGainNVM.MemoryValue != masterGainNVM.Value)
                {
                    _zEvkitComm.WriteRegister(0, (uint)_ipsVariables["MasterGainNVM"], uint.Parse(masterGainNVM.Value, NumberStyles.HexNumber));
                    masterGainNVM.MemoryValue = masterGainNVM.Value;
                }
            }
            // Reported regardless of the current task name, unlike the other Update* methods.
            if (isButtonCall && _isInitialized)//Initializ-Value's segements should be bypassed
            {
                _communicationState.BtnState = "Finished";
            }
        }

        /// <summary>
        /// Replaces the low byte of the TX current words and keeps the high byte. Example: code
        /// 0x72 with an old word of 0x1234 gives 0x1272.
        /// </summary>
        private void UpdateTxCurrent()
        {
            if (_memoryWriteLock)
            {
                return;
            }
            RegisterViewModel txCurrentNVM = _boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "NVM" || m.Name == "FTP").Registers.First(r => r.Address == _ipsVariables["TXCurrentNVM"]);
            RegisterViewModel txCurrentSRB = _boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "SRB").Registers.First(r => r.Address == _ipsVariables["TXCurrentSRB"]);
            txCurrentSRB.Value = ((_intVal & 0xFF) | int.Parse(txCurrentSRB.Value, NumberStyles.HexNumber) & 0xFF00).ToString("X4");        
            txCurrentNVM.Value = ((_intVal & 0xFF) | int.Parse(txCurrentNVM.Value, NumberStyles.HexNumber) & 0xFF00).ToString("X4");

            if (txCurrentSRB.MemoryValue != txCurrentSRB.Value)
            {
                _zEvkitComm.WriteRegister(1, (uint)_ipsVariables["TXCurrentSRB"], uint.Parse(txCurrentSRB.Value, NumberStyles.HexNumber));
                txCurrentSRB.MemoryValue = txCurrentSRB.Value;
            }

            if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
            {
                if (_isInitialized && txCurrentNVM.MemoryValue != txCurrentNVM.Value)
                {
                    _zEvkitComm.WriteRegister(0, (uint)_ipsVariables["TXCurrentNVM"], uint.Parse(txCurrentNVM.Value, NumberStyles.HexNumber));
                    txCurrentNVM.MemoryValue = txCurrentNVM.Value;
                }
            }
            // BtnState is reported only after initialization, and only when the pending task is
            // exactly "Button".
            if (_isInitialized)
            {
                if (_communicationState.Task == "Button")
                {
                    _communicationState.BtnState = "Finished";
                }
            }
        }
        /// <summary>
        /// Writes NVM word 0 from its cached value, which this method does not change. After a
        /// write it refreshes the memory CRC, requests an IC reset and re-evaluates whether TX
        /// current is editable.
        /// </summary>
        private void UpdateTxCurrentButton()
        {
            if (_memoryWriteLock)
            {
                return;
            }
            RegisterViewModel txOptionsNVM = _boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "NVM" || m.Name == "FTP").Registers.First(r => r.Address == 0x0);
            if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
            {
                if (_isInitialized && txOptionsNVM.MemoryValue != txOptionsNVM.Value)
                {
                    _zEvkitComm.WriteRegister(0, 0x0, uint.Parse(txOptionsNVM.Value, NumberStyles.HexNumber));
                    txOptionsNVM.MemoryValue = txOptionsNVM.Value;
                    // The CRC is written to the chip and to the cached models before the reset
                    // task is queued.
                    UpdateMemoryCRC();
                    _communicationState.Task = "ResetIC";

                    // After the reset request, the TX current controls are switched between live
                    // read-only and editable according to bit 9 of word 0.
                    SetAutocalibratedTXBias();
                }
            }

            if (_isInitialized)
            {
                if (_communicationState.Task == "Button")
                {
                    _communicationState.BtnState = "Finished";
                }
            }
        }

        /// <summary>
        /// Sets the "Emitter cp enable" bit field in both cached registers, but writes only the SRB
        /// word to the chip. It throws NotSupportedException when either address is null, which on
        /// the 2550/2551 cannot happen through the handler because the section is hidden.
        /// </summary>
        private void UpdateChargePump(int value)
        {
            if (_memoryWriteLock)
            {
                return;
            }
            if (_ipsVariables["ChargePumpNVM"] != null)
            {
                if (_ipsVariables["ChargePumpSRB"] != null)
                {
                    RegisterViewModel chargePumpRegNVM = _boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "NVM" || m.Name == "FTP").Registers.First(r => r.Address == _ipsVariables["ChargePumpNVM"]);
                    RegisterViewModel chargePumpRegSRB = _boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "SRB").Registers.First(r => r.Address == _ipsVariables["ChargePumpSRB"]);
                    chargePumpRegSRB.RegisterBits.First(b => b.Name == "Emitter cp enable").Value = value;
                    chargePumpRegNVM.RegisterBits.First(b => b.Name == "Emitter cp enable").Value = value;

                    if (chargePumpRegSRB.MemoryValue != chargePumpRegSRB.Value)
                    {
                        _zEvkitComm.WriteRegister(1, (uint)_ipsVariables["ChargePumpSRB"], uint.Parse(chargePumpRegSRB.Value, NumberStyles.HexNumber));
                        chargePumpRegSRB.MemoryValue = chargePumpRegSRB.Value;
                    }
                }
                else
                {
                    throw new NotSupportedException("Charge Pump register addresses not defined!");
                }
            }
            else
            {
                throw new NotSupportedException("Charge Pump register addresses not defined!");
            }
        }

        //Function for updating mode changed by external function
        private void WizardUpdateAgcMode(string obj)
        {
            // Switches the AGC mode bit in NVM SysConf2 at the wizard's request. The SysConf2 keys
            // are added only for the 2550 and 2551 maps.
            if (_memoryWriteLock)
            {
                return;
            }
            // Bit 1 of SysConf2 selects the mode: clear for "Select0p9Vpeak", set for
            // "Select1p5Vpeak".
            uint agcModeMask = 0x2;
            uint value;
            int comStatus;
            // The current word is read from the chip, not from the cache, and the read status is
            // not checked.
            value = _zEvkitComm.ReadRegister(0x0, (uint)_ipsVariables["AGCControlNVM(SysConf2)"], out comStatus);

            if (obj == "Select0p9Vpeak")
            {
                if ((value & agcModeMask) == 0)
                {
                    Console.WriteLine("Do Nothing - Agc_Mode");
                }
                else
                {
                    Console.WriteLine("Agc_Mode - Change to Select0p9Vpeak");
                    // Example: 0x0006 with bit 1 cleared gives 0x0004. Only the cached Value is
                    // updated, not MemoryValue.
                    uint newValueNVM = value & ~(agcModeMask);

                    _boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "NVM" || m.Name == "FTP").Registers.First(r => r.Address == _ipsVariables["AGCControlNVM(SysConf2)"]).Value = (value & ~(agcModeMask)).ToString("X4");

                    _zEvkitComm.WriteRegister(0, (uint)_ipsVariables["AGCControlNVM(SysConf2)"], newValueNVM);
                    // An IC reset is requested right after the NVM write, and the SRB copy is read
                    // back only for logging.
                    _communicationState.Task = "ResetIC"; //this counts as a write, no need to do another write then
                    
                    value = _zEvkitComm.ReadRegister(0x1, (uint)_ipsVariables["AGCControlSRB(SysConf2)"], out comStatus);
                    
                    Console.WriteLine("AGC MODE CHANGED TO:" + (value | agcModeMask).ToString());
                }
            }
            if (obj == "Select1p5Vpeak")
            {
                if ((value & agcModeMask) != 0)
                {
                    Console.WriteLine("Do Nothing - Agc_Mode");
                }
                else
                {
                    Console.WriteLine("Agc_Mode - Change to Select1p5Vpeak");
                    // Example: 0x0004 with bit 1 set gives 0x0006.
                    uint newValueNVM = value | (agcModeMask);

                    _boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "NVM" || m.Name == "FTP").Registers.First(r => r.Address == _ipsVariables["AGCControlNVM(SysConf2)"]).Value = (value | (agcModeMask)).ToString("X4");

                    _zEvkitComm.WriteRegister(0, (uint)_ipsVariables["AGCControlNVM(SysConf2)"], newValueNVM);
                    _communicationState.Task = "ResetIC"; //this counts as a write, no need to do another write then
                   
                    value = _zEvkitComm.ReadRegister(0x1, (uint)_ipsVariables["AGCControlSRB(SysConf2)"], out comStatus);
                    
                    Console.WriteLine("AGC MODE CHANGED TO:" + (value | agcModeMask).ToString());
                }
            }
        }
        /// <summary>
        /// Writes AGC on/off (bit 9 of SysConf1) to both SRB and NVM, using _intVal as the index (0
        /// = on, 1 = off). Turning AGC off also copies the chip's current AGC gain (MasterGainSFR,
        /// where the device has one) into the master gain. Manual gain then starts from the value
        /// AGC had reached.
        /// </summary>
        private void UpdateAgcControl()
        {
            // The AGC bit is written only when the cached SRB word actually changes.
            if (_memoryWriteLock)
            {
                return;
            }
            if (_ipsVariables["AGCControlNVM(SysConf1)"] != null)
            {
                if (_ipsVariables["AGCControlSRB(SysConf1)"] != null)
                {
                    // Index 0 hides the master gain slider; the 2550 shows the live AGC value,
                    // while the 2551 has no gain readout.
                    if (ViewModel.AgcControlIndex == 0)
                    {
                        ViewModel.MasterGainVisibility = false;
                        if (_ipsVersion == "2551")
                        {
                            ViewModel.AgcValueVisibility = false;
                        }
                        else
                        {
                            ViewModel.AgcValueVisibility = true;
                        }
                    }
                    else
                    {
                        ViewModel.MasterGainVisibility = true;
                        ViewModel.AgcValueVisibility = false;
                        // The poller is cancelled before the final gain is read, so the value
                        // shown afterwards comes from this read.
                        _reportAgc.CancelAsync();
                        Console.WriteLine("AGC stop UpdateAgcControl");
                        if (_ipsVariables["MasterGainSFR"] != null)
                        {
                            uint mem = 0x2;
                            int gainDec;
                            // _intVal holds the AGC index here and is needed again below for the
                            // bit 9 write, so it is saved before the gain code temporarily
                            // replaces it.
                            int oldIntVal = _intVal;
                            int comStatus;
                            gainDec = (int)_zEvkitComm.ReadRegister(mem, (uint)_ipsVariables["MasterGainSFR"], out comStatus) & (int)_masterGainMask;
                            // A failed read returns before the AGC bit is written and without
                            // reporting BtnState.
                            if (comStatus != 0)
                            {
                                return;
                            }
                            //After turning off, if the Master Gain values are updated using UpdateMasterGain fct then following PropertyChanged will be signiciantly delayed 
                            //and then PropertyChanged won't be able to turn to correct state except restarting EVKIT
                            _intVal = gainDec;
                            // The gain code AGC had reached goes into the master gain registers
                            // with the current boost bit; passing false keeps this inner call from
                            // reporting the button finished.
                            UpdateMasterGain(false);
                            _intVal = oldIntVal;

                            RegisterViewModel masterGainNVM = _boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "NVM" || m.Name == "FTP").Registers.First(r => r.Address == _ipsVariables["MasterGainNVM"]);
                            // NVM master gain is written here unconditionally, independent of
                            // UpdateMasterGain's link and change checks.
                            _zEvkitComm.WriteRegister(0x0, (uint)_ipsVariables["MasterGainNVM"], uint.Parse(masterGainNVM.Value, NumberStyles.HexNumber));
                            // When this runs inside the property handler's lock, these assignments
                            // only update the display and start no second write.
                            ViewModel.MasterGainDec = gainDec.ToString();
                            ViewModel.MasterGainSlider = gainDec;
                        }
                    }
                    RegisterViewModel agcControlNVM = _boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "NVM" || m.Name == "FTP").Registers.First(r => r.Address == _ipsVariables["AGCControlNVM(SysConf1)"]);
                    RegisterViewModel agcControlSRB = _boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "SRB").Registers.First(r => r.Address == _ipsVariables["AGCControlSRB(SysConf1)"]);
                    // Example: index 1 with an old word of 0x0013 gives 0x0213; index 0 clears bit
                    // 9 again. Only bit 9 changes.
                    agcControlSRB.Value = (((uint)_intVal << 9 & _agcControlMask) | (uint.Parse(agcControlSRB.Value, NumberStyles.HexNumber) & ~_agcControlMask)).ToString("X4"); 
                    agcControlNVM.Value = (((uint)_intVal << 9 & _agcControlMask) | (uint.Parse(agcControlNVM.Value, NumberStyles.HexNumber) & ~_agcControlMask)).ToString("X4");
                    // A single change check on the SRB word gates writes to both SRB and NVM.
                    if (agcControlSRB.MemoryValue != agcControlSRB.Value)
                    {
                        _zEvkitComm.WriteRegister(1, (uint)_ipsVariables["AGCControlSRB(SysConf1)"], uint.Parse(agcControlSRB.Value, NumberStyles.HexNumber));
                        _zEvkitComm.WriteRegister(0, (uint)_ipsVariables["AGCControlNVM(SysConf1)"], uint.Parse(agcControlSRB.Value, NumberStyles.HexNumber));
                        agcControlSRB.MemoryValue = agcControlSRB.Value;
                        agcControlNVM.MemoryValue = agcControlNVM.Value;
                        // An IC reset is requested after both writes; this replaces a separate
                        // write request.
                        _communicationState.Task = "ResetIC"; //this counts as a write, no need to do another write then
                    }
                }
                else
                {
                    throw new NotSupportedException("AGC control register addresses not defined!");
                }
            }
            else
            {
                throw new NotSupportedException("AGC control register addresses not defined!");
            }
            if (_isInitialized)
            {
                if (_communicationState.Task == "Button")
                {
                    _communicationState.BtnState = "Finished";
                }
            }
        }
        /// <summary>
        /// Sets the "Integration cycles" bit field in both cached registers but writes only the SRB
        /// word to the chip. It throws NotSupportedException when either address is null.
        /// </summary>
        private void UpdateIntCycles(int value)
        {
            if (_memoryWriteLock)
            {
                return;
            }
            if (_ipsVariables["IntegrationCyclesNVM"] != null)
            {
                if (_ipsVariables["IntegrationCyclesSRB"] != null)
                {
                    RegisterViewModel IntegrationCyclesNVM = _boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "NVM" || m.Name == "FTP").Registers.First(r => r.Address == _ipsVariables["IntegrationCyclesNVM"]);
                    RegisterViewModel IntegrationCyclesSRB = _boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "SRB").Registers.First(r => r.Address == _ipsVariables["IntegrationCyclesSRB"]);
                    IntegrationCyclesSRB.RegisterBits.First(b => b.Name == "Integration cycles").Value = value;
                    IntegrationCyclesNVM.RegisterBits.First(b => b.Name == "Integration cycles").Value = value;

                    if (IntegrationCyclesSRB.MemoryValue != IntegrationCyclesSRB.Value)
                    {
                        _zEvkitComm.WriteRegister(1, (uint)_ipsVariables["IntegrationCyclesSRB"], uint.Parse(IntegrationCyclesSRB.Value, NumberStyles.HexNumber));
                        IntegrationCyclesSRB.MemoryValue = IntegrationCyclesSRB.Value;
                    }
                }
                else
                {
                    throw new NotSupportedException("Integration Cycles register addresses not defined!");
                }
            }
            else
            {
                throw new NotSupportedException("Integration Cycles register addresses not defined!");
            }
        }
        /// <summary>
        /// Replaces bits 6..0 of the R1 fine gain words. NVM is written on 4-wire or analog I2C
        /// links whenever it differs, without the _isInitialized check used for master gain and TX
        /// current.
        /// </summary>
        private void UpdateFineGainR1()
        {
            if (_memoryWriteLock)
            {
                return;
            }
            RegisterViewModel fineGainR1NVM = _boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "NVM" || m.Name == "FTP").Registers.First(r => r.Address == _ipsVariables["R1FineGainNVM"]);
            RegisterViewModel fineGainR1SRB = _boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "SRB").Registers.First(r => r.Address == _ipsVariables["R1FineGainSRB"]);
            // Example: code 0x07 with an old word of 0x1280 gives 0x1287.
            fineGainR1SRB.Value = ((_intVal & 0x7F) | (int.Parse(fineGainR1SRB.Value, NumberStyles.HexNumber) & 0xFF80)).ToString("X4");
            fineGainR1NVM.Value = ((_intVal & 0x7F) | (int.Parse(fineGainR1NVM.Value, NumberStyles.HexNumber) & 0xFF80)).ToString("X4");
            if (fineGainR1SRB.MemoryValue != fineGainR1SRB.Value)
            {
                _zEvkitComm.WriteRegister(1, (uint)_ipsVariables["R1FineGainSRB"], uint.Parse(fineGainR1SRB.Value, NumberStyles.HexNumber));
                fineGainR1SRB.MemoryValue = fineGainR1SRB.Value;
            }

            if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
            {
                if (fineGainR1NVM.MemoryValue != fineGainR1NVM.Value)
                {
                    _zEvkitComm.WriteRegister(0, (uint)_ipsVariables["R1FineGainNVM"], uint.Parse(fineGainR1NVM.Value, NumberStyles.HexNumber));
                    fineGainR1NVM.MemoryValue = fineGainR1NVM.Value;
                }
            }
            if (_isInitialized)
            {
                if (_communicationState.Task == "Button")
                {
                    _communicationState.BtnState = "Finished";
                }
            }
        }
        /// <summary>
        /// Mirrors UpdateFineGainR1 for the R2 registers.
        /// </summary>
        private void UpdateFineGainR2()
        {
            if (_memoryWriteLock)
            {
                return;
            }
            RegisterViewModel fineGainR2NVM = _boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "NVM" || m.Name == "FTP").Registers.First(r => r.Address == _ipsVariables["R2FineGainNVM"]);
            RegisterViewModel fineGainR2SRB = _boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "SRB").Registers.First(r => r.Address == _ipsVariables["R2FineGainSRB"]);
            fineGainR2SRB.Value = ((_intVal & 0x7F) | (int.Parse(fineGainR2SRB.Value, NumberStyles.HexNumber) & 0xFF80)).ToString("X4");
            fineGainR2NVM.Value = ((_intVal & 0x7F) | (int.Parse(fineGainR2NVM.Value, NumberStyles.HexNumber) & 0xFF80)).ToString("X4");
            if (fineGainR2SRB.MemoryValue != fineGainR2SRB.Value)
            {
                _zEvkitComm.WriteRegister(1, (uint)_ipsVariables["R2FineGainSRB"], uint.Parse(fineGainR2SRB.Value, NumberStyles.HexNumber));
                fineGainR2SRB.MemoryValue = fineGainR2SRB.Value;
            }

            if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
            {
                if (fineGainR2NVM.MemoryValue != fineGainR2NVM.Value)
                {
                    _zEvkitComm.WriteRegister(0, (uint)_ipsVariables["R2FineGainNVM"], uint.Parse(fineGainR2NVM.Value, NumberStyles.HexNumber));
                    fineGainR2NVM.MemoryValue = fineGainR2NVM.Value;
                }
            }
            if (_isInitialized)
            {
                if (_communicationState.Task == "Button")
                {
                    _communicationState.BtnState = "Finished";
                }
            }
        }
        /// <summary>
        /// Replaces the coil offset bits (7 on the 2200, 8 otherwise) and keeps the rest. NVM
        /// follows the same link check as the fine gain methods.
        /// </summary>
        private void UpdateOffsetR1()
        {
            if (_memoryWriteLock)
            {
                return;
            }
            RegisterViewModel offsetR1NVM = _boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "NVM" || m.Name == "FTP").Registers.First(r => r.Address == _ipsVariables["R1CoilOffsetNVM"]);
            RegisterViewModel offsetR1SRB = _boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "SRB").Registers.First(r => r.Address == _ipsVariables["R1CoilOffsetSRB"]);
            // Example on the 2550: code 0x81 with an old word of 0x1234 gives 0x1281.
            offsetR1SRB.Value = ((_intVal & _coilOffsetMask) | (int.Parse(offsetR1SRB.Value, NumberStyles.HexNumber) & ~(_coilOffsetMask))).ToString("X4");
            offsetR1NVM.Value = ((_intVal & _coilOffsetMask) | (int.Parse(offsetR1NVM.Value, NumberStyles.HexNumber) & ~(_coilOffsetMask))).ToString("X4");
            if (offsetR1SRB.MemoryValue != offsetR1SRB.Value)
            {
                _zEvkitComm.WriteRegister(1, (uint)_ipsVariables["R1CoilOffsetSRB"], uint.Parse(offsetR1SRB.Value, NumberStyles.HexNumber));
                offsetR1SRB.MemoryValue = offsetR1SRB.Value;
            }

            if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
            {
                if (offsetR1NVM.MemoryValue != offsetR1NVM.Value)
                {
                    _zEvkitComm.WriteRegister(0, (uint)_ipsVariables["R1CoilOffsetNVM"], uint.Parse(offsetR1NVM.Value, NumberStyles.HexNumber));
                    offsetR1NVM.MemoryValue = offsetR1NVM.Value;
                }
            }

            if (_isInitialized)
            {
                if (_communicationState.Task == "Button")
                {
                    _communicationState.BtnState = "Finished";
                }
            }
        }
        /// <summary>
        /// Mirrors UpdateOffsetR1 for the R2 registers and addresses.
        /// </summary>
        private void UpdateOffsetR2()
        {
            if (_memoryWriteLock)
            {
                return;
            }
            RegisterViewModel offsetR2NVM = _boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "NVM" || m.Name == "FTP").Registers.First(r => r.Address == _ipsVariables["R2CoilOffsetNVM"]);
            RegisterViewModel offsetR2SRB = _boardMemoryService.ReadFileMemoryTypes.First(m => m.Name == "SRB").Registers.First(r => r.Address == _ipsVariables["R2CoilOffsetSRB"]);
            offsetR2SRB.Value = ((_intVal & _coilOffsetMask) | (int.Parse(offsetR2SRB.Value, NumberStyles.HexNumber) & ~(_coilOffsetMask))).ToString("X4");
            offsetR2NVM.Value = ((_intVal & _coilOffsetMask) | (int.Parse(offsetR2NVM.Value, NumberStyles.HexNumber) & ~(_coilOffsetMask))).ToString("X4");
            if (offsetR2SRB.MemoryValue != offsetR2SRB.Value)
            {
                _zEvkitComm.WriteRegister(1, (uint)_ipsVariables["R2CoilOffsetSRB"], uint.Parse(offsetR2SRB.Value, NumberStyles.HexNumber));
                offsetR2SRB.MemoryValue = offsetR2SRB.Value;
            }

            if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
            {
                if (offsetR2NVM.MemoryValue != offsetR2NVM.Value)
                {
                    _zEvkitComm.WriteRegister(0, (uint)_ipsVariables["R2CoilOffsetNVM"], uint.Parse(offsetR2NVM.Value, NumberStyles.HexNumber));
                    offsetR2NVM.MemoryValue = offsetR2NVM.Value;
                }
            }
            if (_isInitialized)
            {
                if (_communicationState.Task == "Button")
                {
                    _communicationState.BtnState = "Finished";
                }
            }
        }

        /// <summary>
        /// Hands the compensation value to subscribers of the event; this presenter writes no
        /// register for it.
        /// </summary>
        private void UpdateSinCompensation(int value)
        {
            _eventAggregator.GetEvent<GetSinCompensationEvent>().Publish(value);
        }
        private void UpdateCosCompensation(int value)
        {
            _eventAggregator.GetEvent<GetCosCompensationEvent>().Publish(value);
        }
        #endregion

        
        #region Functions AGC
        /// <summary>
        /// Writes the memory checksum CRC
        /// </summary>
        public void UpdateMemoryCRC()
        {
            // The checksum is computed by the board memory service and written to address 0x10 of
            // memory index 0.
            ushort crc = _boardMemoryService.GetMemoryCRC2551(true, 0);
            _zEvkitComm.WriteRegister(0, 0x10, crc);
            // The cached copies are addressed by list position 0x10 in the first two memory types,
            // and both Value and MemoryValue are set so neither shows as a pending change.
            _boardMemoryService.ReadFileMemoryTypes[0].Registers[0x10].Value = crc.ToString("X4");
            _boardMemoryService.ReadFileMemoryTypes[0].Registers[0x10].MemoryValue = crc.ToString("X4");
            _boardMemoryService.ReadFileMemoryTypes[1].Registers[0x10].Value = crc.ToString("X4");
            _boardMemoryService.ReadFileMemoryTypes[1].Registers[0x10].MemoryValue = crc.ToString("X4");
        }
        #endregion
        //Functions triggered from events off of IEventAgg specified in the properties that the button triggers
        private void GetViewChange(string obj)
        {
            // Leaving the main view always requests cancellation. Returning restarts polling only
            // if monitoring is enabled, AGC is on, the worker is idle and the wizard is closed.
            if (obj != "MainView")
            {
                _reportAgc.CancelAsync();
                Console.WriteLine("AGC stop GetViewChange");
            }
            else if(!_reportAgc.IsBusy && ViewModel.AGCMonitoringEnabled && ViewModel.AgcControlIndex == 0)
            {
                if (!_communicationService.CalibrationWizardIsOpen)
                {
                    _reportAgc.RunWorkerAsync();
                }
                Console.WriteLine("AGC start GetViewChange");
            }
        }

        /// <summary>
        /// Switches AGC on only when the last known index was 1. The new index goes through the
        /// AgcControlIndex case, which publishes the indicators and writes or queues the AGC
        /// control change.
        /// </summary>
        public void WizardChangeAGCControlIndexON(bool a)
        {
            if (ViewModel.LastKnownAgcControlIndex == 1)
            {
                Console.WriteLine("Changing AGC to ON through wizard input");
                ViewModel.AgcControlIndex = 0;
            }
            else
            {
                Console.WriteLine("AGC was already OFF so wizard input doesn't matter");
            }
        }

        /// <summary>
        /// Switches AGC off only when the last known index was 0, using the same AgcControlIndex
        /// path.
        /// </summary>
        public void WizardChangeAGCControlIndexOFF(bool a)
        {
            if (ViewModel.LastKnownAgcControlIndex == 0)
            {
                Console.WriteLine("Changing AGC to OFF through wizard input");
                ViewModel.AgcControlIndex = 1;
            }
            else
            {
                Console.WriteLine("AGC was already OFF so wizard input doesn't matter");
            }
        }
        
        /// <summary>
        /// Removes every event subscription made in SubscribeAll. This matters most for the
        /// strongly held ones, which would otherwise keep the presenter reachable.
        /// </summary>
        protected override void Clean()
        {
            _eventAggregator.GetEvent<ReadClickEvent>().Unsubscribe(HandleMemoryReadEvent);
            _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(SetConnectProperty);
            _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(SetConnectProperty);
            _eventAggregator.GetEvent<ChangeViewEvent>().Unsubscribe(GetViewChange);
            _eventAggregator.GetEvent<BackgroundMonitoringEvent>().Unsubscribe(HandleBackgroundMonitoringEvents);
            _eventAggregator.GetEvent<MeasurementsChangeState>().Unsubscribe(HandleMeasChangeState);
            _eventAggregator.GetEvent<WizardSetOnAGCEvent>().Unsubscribe(WizardChangeAGCControlIndexON);
            _eventAggregator.GetEvent<WizardSetOffAGCEvent>().Unsubscribe(WizardChangeAGCControlIndexOFF);
            _eventAggregator.GetEvent<WizardChangeAgcMode>().Unsubscribe(WizardUpdateAgcMode);
            // The worker is disposed and the PropertyChanged hook removed after the
            // unsubscriptions.
            _reportAgc.Dispose();
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }
    }
}
