/*
 * Runs a fine-gain calibration that equalises the sin and cos amplitudes of a rotating-target
 * sensor, and shows the result as a bar on an OxyPlot chart. The view's command starts a
 * BackgroundWorker whose DoCalibration may switch AGC off, detects the signal period, fits the
 * sample rate, backs up four gain registers, zeroes both fine gains and checks for clipping. It
 * then steps one fine gain at a time through CalibrationLoop until the sin/cos ratio reaches 1 or
 * overshoots, and commits the values to the board memory images through UpdateRegisters. The
 * runCalibration field is the shared cancel signal: the stop command and page changes clear it,
 * the worker throws when it sees it cleared, and the catch in DoCalibration writes the backed-up
 * words back. All view-model updates go through Application.Current.Dispatcher.Invoke, so the
 * worker waits for each UI update to finish.
 */
using SYRELIX.domain.Enums;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.wpf;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.modules.content.ViewModels;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.ComponentModel;
using SYRELIX.services.Enums;
using System.Linq;
using System.Collections.Concurrent;
using SYRELIX.infrastructure.Interfaces;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using EVKComLIB;
using Unity;
using System.Windows.Input;

//https://fr.oxyplot.org/Documentation

namespace SYRELIX.modules.content.Presenters
{
    /// <summary>
    /// Holds the calibration state in fields that both the UI thread and the worker touch. Only one
    /// run exists at a time, because HandleCalibrationCommand starts the worker only when it is not
    /// busy.
    /// </summary>
    public class WizardMismatchCompensationViewPresenter : PresenterDisposibleBase<IWizardMismatchCompensationView, WizardMismatchCompensationViewModel>
    {
        #region Fields
        private readonly IDialogService _dialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;
        private readonly ILoggerService _loggerService;
        private readonly ICommunicationService _communicationService;
        private readonly IBoardMemoryService _boardMemoryService;
        /// <summary>
        /// The only path to the hardware: register reads and writes, ADC start, trigger and stop,
        /// and interface resets. Within this class, memory type 0 is used with the NVM addresses, 1
        /// with the SRB addresses and 2 with the SFR address.
        /// </summary>
        private readonly IZEvkitComm _zEvkitComm;
        private readonly ICommunicationState _communicationState;
        private readonly IManager _manager;
        private readonly ICalibrationService _calibrationService;
        private readonly IMessageService _messageService;

        /// <summary>
        /// Full register words read before any fine-gain write. WriteRegisterR1Gain and
        /// WriteRegisterR2Gain merge new fine gains into these words, and the rollback writes them
        /// back unchanged. They keep the previous run's values until a read in the current run
        /// succeeds.
        /// </summary>
        private ushort R1GainSRBBackup;
        private ushort R1GainNVMBackup;

        private ushort R2GainSRBBackup;
        private ushort R2GainNVMBackup;

        /// <summary>
        /// Defaults to true and is changed only by CalibrationSetupChosen. When true, DoCalibration
        /// checks and switches off AGC and later restores it. When false, it only asks the user to
        /// remove the target.
        /// </summary>
        bool isMotorSetupSelected = true;


        //  IPS2200 /IPS2550/ RAA2P2551
        private ushort R1GainAddressSRB;
        /// <summary>
        /// Filled once in the constructor from the calibration service, according to the device
        /// name. If no device name matches, all six addresses stay 0.
        /// </summary>
        private ushort R1GainAddressNVM;
        private ushort R2GainAddressSRB;
        private ushort R2GainAddressNVM;
        private ushort txCurrentAddressSRB;
        private ushort txCurrentAddressNVM;

        /// <summary>
        /// Buffers filled through out parameters by every ReadData call in the run, then read by
        /// GetMismatch and the clipping check. Several methods have locals or parameters with the
        /// same names that hide these fields.
        /// </summary>
        double[] sin;
        double[] cos;
        /// <summary>
        /// A value of 0 after a ReadRegister call counts as success in the backup chain of
        /// DoCalibration.
        /// </summary>
        int readStatus;
        /// <summary>
        /// Holds the result of the last fine-gain write in CalibrationLoop. DoCalibration reads it
        /// after the loops to decide whether to commit the registers.
        /// </summary>
        bool writeStatus;
        static List<DataPoint> _sin1Data = new List<DataPoint>();
        static List<DataPoint> _cos1Data = new List<DataPoint>();
        /// <summary>
        /// Latest measured ratio. The lambdas passed to Dispatcher.Invoke read it while the worker
        /// waits, so they see the value that was just measured.
        /// </summary>
        double mismatch;
        /// <summary>
        /// Tolerance for treating the ratio as exactly 1: for example, 1.000000005 counts as ideal
        /// and 1.00000002 does not.
        /// </summary>
        private static readonly double VerySmallValue = 0.00000001;
        private static readonly double idealMismatch = 1.0;
        /// <summary>
        /// Set at the start of each run from VDD. It is compared with the absolute peak of the
        /// filtered sin and cos buffers, in the units ReadData returns.
        /// </summary>
        private double ClippingOutputValue;
        /// <summary>
        /// Reset to 0 each run and passed by ref into CalibrationLoop, so the loops' final values
        /// are what UpdateRegisters commits.
        /// </summary>
        private ushort R1GainCurrentValue;
        private ushort R2GainCurrentValue;
        /// <summary>
        /// True only when this run switched AGC off. Each restore block clears it, so AGC is
        /// switched on again at most once per run.
        /// </summary>
        bool wasAgcOn;
        /// <summary>
        /// Counts loop passes that end with neither an ideal nor an overshoot result, across both
        /// CalibrationLoop calls. It is reset to 0 at the start of each run.
        /// </summary>
        private int iteration;
        /// <summary>
        /// Ratio measured with both fine gains at 0. The wiring check in CalibrationLoop compares
        /// later readings against it.
        /// </summary>
        private double firstMismatch;
        /// <summary>
        /// Set by GetVDD to 5, 3.3 or 0.
        /// </summary>
        private double VDD;



        /// <summary>
        /// Created once and reused for every run. DoWork runs DoCalibration off the UI thread, and
        /// RunWorkerCompleted resets the start button and the flag once that work returns.
        /// </summary>
        private BackgroundWorker calibrator;
        /// <summary>
        /// Set true only by HandleCalibrationCommand, just before the worker starts. It is cleared
        /// by the stop command, by ExecuteClean, by the wiring check and at the end of every run.
        /// </summary>
        private bool runCalibration;
        /// <summary>
        /// Fixed once in the constructor from the module selected at that time. Every ReadData and
        /// TriggerADC call in the run uses it.
        /// </summary>
        private ADC_TRIGGER_MODES triggerCh;
        /// <summary>
        /// Maps label strings to fixed register addresses used by the AGC step. The values are
        /// nullable, but every lookup uses .Value on keys that the constructor always sets.
        /// </summary>
        private Dictionary<string, uint?> IpsVariables;
        private string _sarLogPath;



        /// <summary>
        /// The check fires on the old value, so it runs on the 11th non-ideal, non-overshoot pass.
        /// Counting starts at 0, and it fires when the pre-increment value is 10.
        /// </summary>
        private int iterationThreshold = 10;
        /// <summary>
        /// Reset to 500 at the start of each run, then possibly changed through ref by
        /// PeriodDetection and PeriodToSamplerate.
        /// </summary>
        private uint NumberOfSamplesToRead = 500;
        /// <summary>
        /// Reset each run to the service's MaxSamplerate. PeriodDetection steps it slower,
        /// PeriodToSamplerate may replace it, and ReadDifferentialBuffer also reads it.
        /// </summary>
        private ADC_SAMPLERATES Samplerate = ADC_SAMPLERATES.ADC_SR_125K;

        #endregion

        #region Constructors
        /// <summary>
        /// Wires the presenter in a fixed order: it stores the services, subscribes to events,
        /// binds the command and worker, builds the graph, initialises view-model values and then
        /// resolves the register addresses for the active device. ViewModel is usable here because
        /// the base constructor has already run with the view.
        /// </summary>
        public WizardMismatchCompensationViewPresenter(IWizardMismatchCompensationView view, IEventAggregator eventAggregator, ICommunicationService communicationService, ILoggerService loggerService,
            IDialogService dialogService, ILocalizationService localizationService, IBoardMemoryService boardMemoryService, IZEvkitComm zEvkitComm, ICommunicationState communicationState, IManager manager,
            ICalibrationService calibrationService, IMessageService messageService) : base(view)
        {
            #region Watchers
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
            #endregion

            #region Constructors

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



            //subscribe to current page event if it is mismatch compensation page
            _eventAggregator.GetEvent<CurrentCalibrationViewEvent>().Subscribe(ExecuteClean);
            // Both subscriptions are removed in Clean. The setup choice is read only when a run
            // starts and when AGC is restored.
            _eventAggregator.GetEvent<SetupChosenEvent>().Subscribe(CalibrationSetupChosen);

            #region View commands

            // The view passes "Start" to begin a run; any other parameter stops it.
            DelegateCommand<string> calibrationCommand = new DelegateCommand<string>(HandleCalibrationCommand);
            ViewModel.CalibrationCommand = calibrationCommand;

            #endregion
            // Handlers are attached once; repeated runs reuse the same worker instance.
            calibrator = new BackgroundWorker();
            calibrator.DoWork += DoCalibration;
            calibrator.RunWorkerCompleted += Calibrator_RunWorkerCompleted;

            // Must run before any UpdateGraph call, because UpdateGraph locks on and clears the
            // series of the PlotModel created here.
            SetupGraph();
            // Assigned before PropertyChanged is hooked, so this initial copy is not written back
            // to the service by HandlePropertyChanged.
            ViewModel.Periods = _calibrationService.Periods;

            ViewModel.PropertyChanged += HandlePropertyChanged;

            // Goes through Application.Current.Dispatcher, so construction needs a running WPF
            // application.
            UpdateStartCalibrationVisibility(true);

            runCalibration = false;
            // A zero points-per-period value is replaced by 400, the default that
            // PeriodToSamplerate later receives.
            if (ViewModel.PointsPerPeriod == 0)
            {
                UpdatePointsPerPeriod(400);
            }

            // Module 0 triggers on channel 1; every other module triggers on channel 3.
            triggerCh = _zEvkitComm.GetSelectedModule() == 0 ? ADC_TRIGGER_MODES.ADC_TRIGGER_CH1 : ADC_TRIGGER_MODES.ADC_TRIGGER_CH3;

            // Device names are compared as strings. The first two branches read the service
            // properties with the 2 suffix, and the last branch reads the unsuffixed ones; all
            // three apply the same decimal-digits-as-hex reparse.
            if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2550)
            {
                R1GainAddressSRB = _calibrationService.R1GainAddressSRB2;
                string valueToConvert = R1GainAddressSRB.ToString();
                // Each address is reinterpreted as hex: its decimal digits are reparsed base 16,
                // so 40 becomes 0x40. Any digit sequence that overflows a ushort would throw here.
                R1GainAddressSRB = Convert.ToUInt16(valueToConvert, 16);
                R1GainAddressNVM = _calibrationService.R1GainAddressNVM2;
                valueToConvert = R1GainAddressNVM.ToString();
                R1GainAddressNVM = Convert.ToUInt16(valueToConvert, 16);
                R2GainAddressSRB = _calibrationService.R2GainAddressSRB2;
                valueToConvert = R2GainAddressSRB.ToString();
                R2GainAddressSRB = Convert.ToUInt16(valueToConvert, 16);
                R2GainAddressNVM = _calibrationService.R2GainAddressNVM2;
                valueToConvert = R2GainAddressNVM.ToString();
                R2GainAddressNVM = Convert.ToUInt16(valueToConvert, 16);
                txCurrentAddressSRB = _calibrationService.TXCurrentAddressSRB2;
                valueToConvert = txCurrentAddressSRB.ToString();
                txCurrentAddressSRB = Convert.ToUInt16(valueToConvert, 16);
                txCurrentAddressNVM = _calibrationService.TXCurrentAddressNVM2;
                valueToConvert = txCurrentAddressNVM.ToString();
                txCurrentAddressNVM = Convert.ToUInt16(valueToConvert, 16);
            }
            else if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_RAA2P2551)
            {
                R1GainAddressSRB = _calibrationService.R1GainAddressSRB2;
                string valueToConvert = R1GainAddressSRB.ToString();
                R1GainAddressSRB = Convert.ToUInt16(valueToConvert, 16);
                R1GainAddressNVM = _calibrationService.R1GainAddressNVM2;
                valueToConvert = R1GainAddressNVM.ToString();
                R1GainAddressNVM = Convert.ToUInt16(valueToConvert, 16);
                R2GainAddressSRB = _calibrationService.R2GainAddressSRB2;
                valueToConvert = R2GainAddressSRB.ToString();
                R2GainAddressSRB = Convert.ToUInt16(valueToConvert, 16);
                R2GainAddressNVM = _calibrationService.R2GainAddressNVM2;
                valueToConvert = R2GainAddressNVM.ToString();
                R2GainAddressNVM = Convert.ToUInt16(valueToConvert, 16);
                txCurrentAddressSRB = _calibrationService.TXCurrentAddressSRB2;
                valueToConvert = txCurrentAddressSRB.ToString();
                txCurrentAddressSRB = Convert.ToUInt16(valueToConvert, 16);
                txCurrentAddressNVM = _calibrationService.TXCurrentAddressNVM2;
                valueToConvert = txCurrentAddressNVM.ToString();
                txCurrentAddressNVM = Convert.ToUInt16(valueToConvert, 16);
            }
            else if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2200)
            {
                // For example, an unsuffixed service value of 120 is reparsed as 0x120, which is
                // 288.
                R1GainAddressSRB = _calibrationService.R1GainAddressSRB;
                string valueToConvert = R1GainAddressSRB.ToString();
                R1GainAddressSRB = Convert.ToUInt16(valueToConvert, 16);
                R1GainAddressNVM = _calibrationService.R1GainAddressNVM;
                valueToConvert = R1GainAddressNVM.ToString();
                R1GainAddressNVM = Convert.ToUInt16(valueToConvert, 16);
                R2GainAddressSRB = _calibrationService.R2GainAddressSRB;
                valueToConvert = R2GainAddressSRB.ToString();
                R2GainAddressSRB = Convert.ToUInt16(valueToConvert, 16);
                R2GainAddressNVM = _calibrationService.R2GainAddressNVM;
                valueToConvert = R2GainAddressNVM.ToString();
                R2GainAddressNVM = Convert.ToUInt16(valueToConvert, 16);
                txCurrentAddressSRB = _calibrationService.TXCurrentAddressSRB;
                valueToConvert = txCurrentAddressSRB.ToString();
                txCurrentAddressSRB = Convert.ToUInt16(valueToConvert, 16);
                txCurrentAddressNVM = _calibrationService.TXCurrentAddressNVM;
                valueToConvert = txCurrentAddressNVM.ToString();
                txCurrentAddressNVM = Convert.ToUInt16(valueToConvert, 16);
            }

            // These three addresses are the same for every device. The AGC step reads the first
            // two from memory type 1 and the third from memory type 2.
            IpsVariables = new Dictionary<string, uint?>();

            IpsVariables["AGCControlSRB(SysConf1)"] = 0x40U;
            IpsVariables["MasterGainSRB"] = 0x42U;
            IpsVariables["MasterGainSFR"] = 0x78;

            // Only the peak-to-peak readouts are shown. GetMismatch fills them, while the RMS
            // readouts are set only by EstimateDifferentialGainMismatch.
            ViewModel.ShowVpkpkFields = true;
            ViewModel.ShowRmsFields = false;
            #endregion

        }
        #endregion

        #region Private methods

        /// <summary>
        /// Runs after both success and rollback; republishing ReadClickEvent refreshes the memory
        /// view with the written or restored registers.
        /// </summary>
        private void Calibrator_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Clearing the flag here means the next Start sets it fresh, even if the run ended
            // through an exception.
            UpdateStartCalibrationVisibility(true);
            runCalibration = false;
            _eventAggregator.GetEvent<ReadClickEvent>().Publish(1);
        }
        private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Periods is mirrored to the service, where DoCalibration's PeriodToSamplerate
            // call reads it; other property changes are ignored.
            if (e.PropertyName == "Periods")
            {
                _calibrationService.Periods = ViewModel.Periods;
            }
        }

        /// <summary>
        /// Builds a fresh PlotModel with a horizontal visible axis fixed at 0.9 to 1.1 and a hidden
        /// horizontal axis fixed at -0.1 to 0.1. Both axes span 0.2, so they line up. UpdateGraph
        /// plots mismatch - 1 against the hidden axis keyed "x", so the end of the bar falls on the
        /// true ratio on the visible scale. For example, a ratio of 1.05 becomes a bar value of
        /// 0.05, drawn where 1.05 sits on the visible axis.
        /// </summary>
        public void SetupGraph()
        {
            try
            {
                ViewModel.PlotModel = new PlotModel();

                var xAxis = new LinearAxis()
                {
                    Minimum = -0.1,
                    Maximum = 0.1,
                    AbsoluteMinimum = -0.1,
                    AbsoluteMaximum = 0.1,
                    Position = AxisPosition.Top,
                    IsAxisVisible = false,
                    IsZoomEnabled = false,
                    IsPanEnabled = false,
                    Key = "x"
                };

                var yAxis = new LinearAxis
                {
                    Minimum = 0.9,
                    Maximum = 1.1,
                    AbsoluteMinimum = 0.9,
                    AbsoluteMaximum = 1.1,
                    Position = AxisPosition.Bottom,
                    IsZoomEnabled = false,
                    IsPanEnabled = false,
                    Title = "Mismatch"
                };

                // The hidden category axis on the left holds the single bar; GapWidth sets its
                // thickness.
                var barAxis = new CategoryAxis()
                {
                    Position = AxisPosition.Left,
                    IsZoomEnabled = false,
                    IsPanEnabled = false,
                    IsAxisVisible = false,
                    GapWidth = 0.4,
                };
                ViewModel.PlotModel.Axes.Clear();
                ViewModel.PlotModel.Axes.Add(yAxis);
                ViewModel.PlotModel.Axes.Add(xAxis);
                ViewModel.PlotModel.Axes.Add(barAxis);
                ViewModel.PlotModel.InvalidatePlot(true);
            }
            catch (System.Exception ex)
            {
                // A failure here is only written to the console, and construction continues with
                // whatever axes were added.
                Console.WriteLine(ex.ToString());
            }
        }

        public void UpdateGraph(double mismatch)
        {
            // CalibrationLoop and DoCalibration already call this from inside a Dispatcher.Invoke,
            // so this inner Invoke is reached on the UI thread.
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                // A new series is built for each reading rather than updating the old bar. A ratio
                // outside 0.9 to 1.1 gives a bar value outside the hidden axis's fixed range.
                var barSeries = new BarSeries
                {
                    ItemsSource = new List<BarItem>
                    {
                        new BarItem {Value = (mismatch - 1)},
                    },
                    LabelPlacement = LabelPlacement.Inside,
                    Selectable = false,
                    TrackerFormatString = "Mismatch",
                    FillColor = OxyColors.Green,
                    Title = "",
                    XAxisKey = "x",
                };

                // The series is swapped under the plot's SyncRoot so rendering never sees an empty
                // or half-built series list.
                lock (ViewModel.PlotModel.SyncRoot)
                {
                    ViewModel.PlotModel.Series.Clear();
                    try
                    {
                        ViewModel.PlotModel.Series.Add(barSeries);
                    }
                    catch
                    {
                        // If Add throws, the method returns before InvalidatePlot, and the plot is
                        // left with no series.
                        return;
                    }
                }

                ViewModel.PlotModel.InvalidatePlot(true);
            }));
        }

        /// <summary>
        /// Any selection code other than the two handled ones gives VDD 0, which DoCalibration then
        /// treats like the 3.3 V case.
        /// </summary>
        private void GetVDD()
        {
            switch (_zEvkitComm.GetSelectedVdd())
            {
                case 1: //VDD5V
                    VDD = 5;
                    break;
                case 2://VDD3V3
                    VDD = 3.3;
                    break;
                default:
                    VDD = 0;
                    break;
            }
        }
        /// <summary>
        /// Set to false when a run starts and back to true in RunWorkerCompleted, so the start
        /// control is hidden while the worker runs.
        /// </summary>
        private void UpdateStartCalibrationVisibility(bool value)
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                ViewModel.StartCalibrationVisibility = value;
            }));
        }
        /// <summary>
        /// Handles commands coming from view
        /// </summary>
        private void HandleCalibrationCommand(string parameter)
        {
            // Stopping only clears the flag. The worker notices it at its next check and throws,
            // so a read or write already in progress finishes first. A Start while the worker is
            // busy is ignored.
            if (parameter == "Start")
            {
                if (!calibrator.IsBusy)
                {
                    // Set before RunWorkerAsync so that the worker's first check of the flag
                    // already sees true.
                    runCalibration = true;
                    Console.WriteLine("Start calibration");
                    calibrator.RunWorkerAsync();
                }
                else
                {
                    Console.WriteLine("Calibration bisy");
                    return;
                }
            }
            else
            {
                // Any non-"Start" parameter, including null, takes this path.
                UpdateAction("Calibration is being canceled...");
                Console.WriteLine("Stop calibration");
                runCalibration = false;
            }
        }
        /// <summary>
        /// Invoke blocks the worker until the UI has applied the text, so status messages appear in
        /// the order they are sent.
        /// </summary>
        private void UpdateAction(string action)
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                ViewModel.CurrentAction = action;
            }));
        }
        /// <summary>
        /// Display values are rounded to three decimals; for example, 1.23456 is shown as 1.235.
        /// </summary>
        private void UpdateSinVpkpk(double value)
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                ViewModel.SinVpkpk = Math.Round(value, 3, MidpointRounding.AwayFromZero);
            }));
        }
        private void UpdateCosVpkpk(double value)
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                ViewModel.CosVpkpk = Math.Round(value, 3, MidpointRounding.AwayFromZero);
            }));
        }
        private void UpdateSinRms(double value)
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                ViewModel.SinRms = Math.Round(value, 3, MidpointRounding.AwayFromZero);
            }));
        }
        private void UpdateCosRms(double value)
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                ViewModel.CosRms = Math.Round(value, 3, MidpointRounding.AwayFromZero);
            }));
        }

        /// <summary>
        /// Six decimals can hide a gap larger than VerySmallValue: a ratio of 1.0000004 is shown as
        /// 1 but is 4e-7 from it, so it is not treated as ideal.
        /// </summary>
        private void UpdateMismatch(double value)
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                ViewModel.Mismatch = Math.Round(value, 6, MidpointRounding.AwayFromZero);
            }));
        }
        /// <summary>
        /// The gain readouts are shown unrounded, as the raw register steps.
        /// </summary>
        private void UpdateR1Gain(double value)
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                ViewModel.R1Gain = value;
            }));
        }
        private void UpdateR2Gain(double value)
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                ViewModel.R2Gain = value;
            }));
        }
        /// <summary>
        /// Rounded to one decimal; for example, 133.33 points per period is shown as 133.3.
        /// </summary>
        private void UpdatePointsPerPeriod(double value)
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                ViewModel.PointsPerPeriod = Math.Round(value, 1, MidpointRounding.AwayFromZero);
            }));
        }
        /// <summary>
        /// Returns the device write result and does not touch the view model; callers update the
        /// readouts after a successful write. The base word is the backup read at the start of the
        /// run, so any change made to that register since then, other than the fine-gain field, is
        /// overwritten.
        /// </summary>
        private bool WriteRegisterR1Gain(ushort value)
        {
            bool writeStatus;

            if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
            {
                // Only the fine-gain bits change: the backup word keeps all other bits, so value
                // must already fit inside FineGainBitMask or it would also set bits outside the
                // field. With 4-wire or analog I2C the write goes to memory type 0 at the NVM
                // address, otherwise to type 1 at the SRB address.
                writeStatus = _zEvkitComm.WriteRegister(0, R1GainAddressNVM, (uint)((R1GainNVMBackup & (~_calibrationService.FineGainBitMask)) | value));
            }
            else
            {
                writeStatus = _zEvkitComm.WriteRegister(1, R1GainAddressSRB, (uint)((R1GainSRBBackup & (~_calibrationService.FineGainBitMask)) | value));
            }

            return writeStatus;
        }
        /// <summary>
        /// Same merge and connection rules as WriteRegisterR1Gain, using the R2 addresses and
        /// backups.
        /// </summary>
        private bool WriteRegisterR2Gain(ushort value)
        {
            bool writeStatus;

            if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
            {
                writeStatus = _zEvkitComm.WriteRegister(0, R2GainAddressNVM, (uint)((R2GainNVMBackup & (~_calibrationService.FineGainBitMask)) | value));
            }
            else
            {
                writeStatus = _zEvkitComm.WriteRegister(1, R2GainAddressSRB, (uint)((R2GainSRBBackup & (~_calibrationService.FineGainBitMask)) | value));
            }
            return writeStatus;
        }

        /// <summary>
        /// Works on the field buffers from the most recent ReadData. For example, a sin swing of
        /// 2.0 and a cos swing of 2.5 give 0.8. LINQ Max and Min throw on an empty buffer.
        /// </summary>
        private double GetMismatch()
        {
            double sinVpkpk = sin.Max() - sin.Min();
            double cosVpkpk = cos.Max() - cos.Min();
            // The mismatch is the sin/cos peak-to-peak ratio, where 1.0 means the two amplitudes
            // are equal. A flat cos buffer divides by zero and yields infinity or NaN.
            double amplitudeRatio = (sin.Max() - sin.Min()) / (cos.Max() - cos.Min());

            UpdateSinVpkpk(sinVpkpk);
            UpdateCosVpkpk(cosVpkpk);
            UpdateMismatch(amplitudeRatio);
            return amplitudeRatio;
        }
        /// <summary>
        /// Based on default calibration UI parameters make a first reading to detect period in samples
        /// repeats while timestamp of request is < 80 ms
        /// </summary>
        /// <param name="samplesToRequest"></param>
        /// <param name="sampleRate"></param>
        /// <returns></returns>

        private double PeriodDetectionNew(out uint samplesToRequest, out ADC_SAMPLERATES sampleRate)
        {
            // Map to store sample rates and their corresponding factors
            var sampleRateFactors = new Dictionary<ADC_SAMPLERATES, int>
        {
            {ADC_SAMPLERATES.ADC_SR_8000K, 8000000},
            {ADC_SAMPLERATES.ADC_SR_4000K, 4000000},
            {ADC_SAMPLERATES.ADC_SR_2000K, 2000000},
            {ADC_SAMPLERATES.ADC_SR_1600K, 1600000},
            {ADC_SAMPLERATES.ADC_SR_1000K, 1000000},
            {ADC_SAMPLERATES.ADC_SR_800K, 800000},
            {ADC_SAMPLERATES.ADC_SR_500K, 500000},
            {ADC_SAMPLERATES.ADC_SR_400K, 400000},
            {ADC_SAMPLERATES.ADC_SR_320K, 320000},
            {ADC_SAMPLERATES.ADC_SR_250K, 250000},
            {ADC_SAMPLERATES.ADC_SR_200K, 200000},
            {ADC_SAMPLERATES.ADC_SR_160K, 160000},
            {ADC_SAMPLERATES.ADC_SR_125K, 125000},
            {ADC_SAMPLERATES.ADC_SR_100K, 100000},
            {ADC_SAMPLERATES.ADC_SR_80K, 80000},
            {ADC_SAMPLERATES.ADC_SR_64K, 64000},
            {ADC_SAMPLERATES.ADC_SR_62500 , 62500},
            {ADC_SAMPLERATES.ADC_SR_50K, 50000},
            {ADC_SAMPLERATES.ADC_SR_40K, 40000},
            {ADC_SAMPLERATES.ADC_SR_32K, 32000},
            {ADC_SAMPLERATES.ADC_SR_31250, 31250},
            {ADC_SAMPLERATES.ADC_SR_25K, 25000},
            {ADC_SAMPLERATES.ADC_SR_20K, 20000},
            {ADC_SAMPLERATES.ADC_SR_16K, 16000},
            {ADC_SAMPLERATES.ADC_SR_15625, 15625},
            {ADC_SAMPLERATES.ADC_SR_12800, 12800},
            {ADC_SAMPLERATES.ADC_SR_12500, 12500},
            {ADC_SAMPLERATES.ADC_SR_10K, 10000},
            {ADC_SAMPLERATES.ADC_SR_8000, 8000},
            {ADC_SAMPLERATES.ADC_SR_6400, 6400},
            {ADC_SAMPLERATES.ADC_SR_6250, 6250},
            {ADC_SAMPLERATES.ADC_SR_5000, 5000},
            {ADC_SAMPLERATES.ADC_SR_4000, 4000},
            {ADC_SAMPLERATES.ADC_SR_3200, 3200},
            {ADC_SAMPLERATES.ADC_SR_3125, 3125},
            {ADC_SAMPLERATES.ADC_SR_2560, 2560},
            {ADC_SAMPLERATES.ADC_SR_2500, 2500},
            {ADC_SAMPLERATES.ADC_SR_2000, 2000},
            {ADC_SAMPLERATES.ADC_SR_1600, 1600},
            {ADC_SAMPLERATES.ADC_SR_1280, 1280 },
            {ADC_SAMPLERATES.ADC_SR_1250, 1250 },
            {ADC_SAMPLERATES.ADC_SR_1000, 1000 },
            {ADC_SAMPLERATES.ADC_SR_800, 800 },
            {ADC_SAMPLERATES.ADC_SR_640, 640 },
            {ADC_SAMPLERATES.ADC_SR_625, 625 },
            {ADC_SAMPLERATES.ADC_SR_512, 512 },
            {ADC_SAMPLERATES.ADC_SR_500, 500 },
            {ADC_SAMPLERATES.ADC_SR_400, 400 }
           };

            // Tries rates from ADC_SR_100K with 5000-sample reads into local buffers. A period of
            // at most 0.08 s moves to a slower rate, and a request of 5000 or more samples also
            // moves on. The loop ends when a smaller request is found, when the rate passes
            // ADC_SR_1600, or when runCalibration clears.
            double periodTime = 0;
            double[] sin, cos;
            // These defaults are what the caller receives if the loop ends before a sample count
            // is computed.
            samplesToRequest = 5000;
            sampleRate = ADC_SAMPLERATES.ADC_SR_100K;
            string text = "Detecting period length";
            do
            {
                UpdateAction(text);
                Console.WriteLine("Trying samplerate " + sampleRate.ToString());
                uint readSize = 5000;
                _calibrationService.ReadData(sampleRate, readSize, out sin, out cos, 0, triggerCh);
                periodTime = _calibrationService.GetPeriodTime(ref sin, sampleRate);
                // Unlike PeriodDetection, a period of exactly 0.08 s also counts as too short
                // here.
                if (periodTime <= 0.08)
                {
                    sampleRate++;
                    // The check is strictly greater than, so a read at ADC_SR_1600 itself is still
                    // made before the search stops.
                    if (sampleRate > ADC_SAMPLERATES.ADC_SR_1600)
                    {
                        // No suitable sample rate found
                        break;
                    }
                    text += ".";
                    if (!runCalibration) throw new Exception("Calibration canceled!");
                    continue;
                }
                // Ensure 'samplesToRequest' covers a sufficient # of revolutions (calib_periods)
                samplesToRequest = (uint)(((ViewModel.Periods + 1.6) * periodTime * sampleRateFactors[sampleRate] / 1000));
                // For example, with Periods = 10 and a 0.1 s period at ADC_SR_100K, (10 + 1.6) ×
                // 0.1 × 100000 / 1000 = 116 samples, which is below 5000 and ends the search.
                Console.WriteLine("SamplesToRequest: " + samplesToRequest);
                // This branch does not check the flag itself; the loop condition stops it on
                // cancel.
                if (samplesToRequest >= 5000)
                {
                    sampleRate++; // Move to next sample rate if too many samples are required
                    text += ".";
                    continue;
                }
                Console.WriteLine("Period Detected: " + periodTime.ToString() + " | @ Samplerate " + sampleRate);
                // Sufficient samples collected
                break;
            } while (runCalibration);
            return periodTime;
        }

        /// <summary>
        /// Returns the index of the first non-negative sample after a negative one. For example,
        /// [-1, -0.2, 0.3, 0.5, -0.1, 0] gives 2 and 5. A zero that follows another zero is not
        /// counted, and arrays shorter than two samples give an empty list.
        /// </summary>
        private List<int> FindRisingZeroCrossings(double[] data)
        {
            var zeroCrossings = new List<int>();
            for (int i = 1; i < data.Length; i++)
            {
                if (data[i - 1] < 0 && data[i] >= 0)
                {
                    zeroCrossings.Add(i);
                }
            }
            return zeroCrossings;
        }

        /// <summary>
        /// Reads NumberOfSamplesToRead samples at the field Samplerate into new arrays that hide
        /// the field buffers. For 4-wire or analog I2C it resets the IC before the read and
        /// reinitialises the interface after it, with waits of 30 ms around those steps and 5 ms
        /// between the ADC steps.
        /// </summary>
        private void ReadDifferentialBuffer(out double[] sin, out double[] cos)
        {
            if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
            {
                // reset the board if we are using an I2C/4wire connection
                _zEvkitComm.CloseInterfaces();
                _zEvkitComm.ResetIC(_zEvkitComm.GetSelectedModule());
                Thread.Sleep(30);
            }

            // The ADC is stopped before differential mode starts, so the capture begins from a
            // stopped state.
            _zEvkitComm.StopADC();
            Thread.Sleep(5);

            // diff channel1 (sin+/sin-), channel 2 (cos+/cos-), NOT 4wire, NOT scanmode
            _zEvkitComm.DIFF_StartADC(false, true, false);
            Thread.Sleep(5);
            // call trigerADC, to activate SPI control over MSF (to start sampling)
            // trigger channel for singlechannel reading, SE1 is sin, SE3 is cos
            _zEvkitComm.TriggerADC(Samplerate, NumberOfSamplesToRead, triggerCh);
            // wait for samplebuffer to fill
            int IndexErrCor = 0;
            // Waits for at least 32 samples, bounded to 1000 yields so a stalled ADC cannot hang
            // the worker.
            while (_zEvkitComm.DIFF_GetSampleIndex() < 32 && IndexErrCor++ < 1000)
                Thread.Sleep(0);

            // The result is indexed as [channel, sample]; GetLength(1) is the sample count checked
            // below.
            ushort[,] bufferReceived = _zEvkitComm.DIFF_ReadADC_ALL(NumberOfSamplesToRead);

            // The arrays are always allocated at the requested size, so a null or short buffer
            // yields all-zero data rather than shorter arrays.
            int n = (int)NumberOfSamplesToRead;
            sin = new double[n];
            cos = new double[n];
            if (bufferReceived != null)
            {
                // If fewer than n samples arrive, the arrays are left at zero rather than partly
                // filled.
                if (bufferReceived.GetLength(1) >= n)// validate received sample count
                {
                    for (int i = 0; i < n; i++)
                    {
                        // Buffer row order is sin+, cos+, sin-, cos-; each channel's difference
                        // gives the differential signal.
                        double s_pos = _calibrationService.RawToMv((short)bufferReceived[0, i]);
                        double c_pos = _calibrationService.RawToMv((short)bufferReceived[1, i]);
                        double s_neg = _calibrationService.RawToMv((short)bufferReceived[2, i]);
                        double c_neg = _calibrationService.RawToMv((short)bufferReceived[3, i]);
                        // Differential: sin[i] = s_pos - s_neg; cos[i] = c_pos - c_neg;
                        sin[i] = s_pos - s_neg;
                        cos[i] = c_pos - c_neg;
                    }
                }
            }

            // The trigger is released and the ADC stopped after every read, matching the end of
            // DoCalibration.
            _zEvkitComm.TriggerADC(Samplerate, NumberOfSamplesToRead, ADC_TRIGGER_MODES.ADC_TRIGGER_NONE);
            _zEvkitComm.StopADC();
            // If both connection flags are true, the 4-wire branch wins. The two reinitialisations
            // differ only in their last argument.
            if (_zEvkitComm.GetIs4Wire())
            {
                _zEvkitComm.CloseInterfaces();
                _zEvkitComm.Initialize(_zEvkitComm.GetSelectedModule(), 0, _zEvkitComm.GetSelectedVdd(), false, true, true);
                Thread.Sleep(30);
            }
            else if (_zEvkitComm.GetIsAnalogI2c())
            {
                _zEvkitComm.CloseInterfaces();
                _zEvkitComm.Initialize(_zEvkitComm.GetSelectedModule(), 0, _zEvkitComm.GetSelectedVdd(), false, true, false);
                Thread.Sleep(30);
            }
        }

        /// <summary>
        /// Estimates the ratio from RMS values over whole sin periods instead of peak-to-peak
        /// values, and also shows the RMS readouts and points per period. It returns false, leaving
        /// mismatch at 1.0, when fewer than two rising crossings exist or the span or cos energy is
        /// zero. For example, crossings [12, 112, 212, 312] with Periods = 2 give periodsUse 2,
        /// start 12, end 212, span 200 and 100 points per period.
        /// </summary>
        private bool EstimateDifferentialGainMismatch(double[] sin, double[] cos, out double mismatch)
        {
            mismatch = idealMismatch;

            // 1) Zero crossings                                                  ┐
            var crossRising = FindRisingZeroCrossings(sin);                        // │  ① find stable rising‑edge indices
            // With fewer than two rising crossings the buffers are reversed and scanned again,
            // because a falling edge in the original order becomes a rising edge once reversed.
            if (crossRising.Count < 2)                                             // │
            {                                                                      // │
                // cos is reversed along with sin so that each sample pair still comes from the
                // same instant; later indices refer to the reversed arrays.
                sin = sin.Reverse().ToArray();                                     // │  ② fallback: reversed buffer
                cos = cos.Reverse().ToArray();                                     // │
                crossRising = FindRisingZeroCrossings(sin);                        // │
                if (crossRising.Count < 2) return false;                           // ┘
            }                                                                      

            int periodsAvail = crossRising.Count - 1;
            // Averages over at most the number of whole periods between the detected crossings;
            // periodsUse must be at least 1, or the end edge equals the start edge and span
            // becomes 0.
            int periodsUse = Math.Min((int)ViewModel.Periods, periodsAvail);   // ③ how many cycles to average

            int start = crossRising[0];                                            // start edge
            int end = crossRising[periodsUse];                                     // end edge
            int span = end - start;                                            // inclusive of end edge
            if (span <= 0) return false;

            // Points per period now that the span is final
            UpdatePointsPerPeriod((double)span / periodsUse);

            // 2) Numeric RMS via discretised ∫x² dt
            double dt = 2.0 * Math.PI / span;          // one cycle = 2π
            double sum_sin2 = 0.0, sum_cos2 = 0.0;

            for (int i = start + 1; i <= end; ++i)
            {
                sum_sin2 += Math.Pow(sin[i], 2) * dt;
                sum_cos2 += Math.Pow(cos[i], 2) * dt;
            }

            // A flat cos segment with a sum of 0 returns false before the division.
            if (sum_cos2 <= 0 || sum_sin2 < 0) return false;
            

            // 3) Mismatch
            mismatch = Math.Sqrt(sum_sin2) / Math.Sqrt(sum_cos2);


            // Because dt is 2π/span, dividing by 2π gives the mean of the squares over the span. A
            // sine swinging ±2 therefore yields about 1.414, in the units of the input buffers.
            double sinRms_V = Math.Sqrt(sum_sin2 / (2.0 * Math.PI));
            double cosRms_V = Math.Sqrt(sum_cos2 / (2.0 * Math.PI));



            UpdateSinRms(sinRms_V);
            UpdateCosRms(cosRms_V);
            UpdateMismatch(mismatch);

            return true;
        }
        /// <summary>
        /// Each call makes one full ADC read at the current rate and sample count, filters it with
        /// the service's Average setting, updates PgaVariable and returns the peak-to-peak ratio.
        /// CalibrationLoop calls it after every gain write.
        /// </summary>
        private double MeasureMismatch()
        {
            _calibrationService.ReadData(Samplerate, NumberOfSamplesToRead, out sin, out cos,0, triggerCh);
            _calibrationService.FilterData(ref sin, ref cos, _calibrationService.Average);

            _calibrationService.PgaVariable = _calibrationService.CheckGain();
            return GetMismatch();
        }

        /// <summary>
        /// CSV columns in order: step label, mismatch, the view model's sin and cos RMS values,
        /// then the current R1 and R2 fine gains.
        /// </summary>
        private void LogSarIteration(string filePath, string step, double mismatchValue)
        {
            string csvLine = $"{step},{mismatchValue},{ViewModel.SinRms},{ViewModel.CosRms},{R1GainCurrentValue},{R2GainCurrentValue}";
            AppendSarLogLine(filePath, csvLine);
        }

        /// <summary>
        /// A per-instance lock, so appends from this presenter never interleave inside one line.
        /// </summary>
        private readonly object _sarLogLock = new object();

        private void AppendSarLogLine(string filePath, string line)
        {
            lock (_sarLogLock)
            {
                FileStream fs = null;
                try
                {
                    // Append mode creates the file if it is missing, and FileShare.ReadWrite lets
                    // other handles keep it open. Any failure drops the line silently.
                    fs = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    StreamWriter log = new StreamWriter(fs);
                    log.WriteLine(line);
                    // Flushed before the finally block closes the stream, so the buffered text
                    // reaches the file.
                    log.Flush();
                }
                catch { /* logging must never throw‑cause */ }
                finally { fs?.Close(); }
            }
        }

        /// <summary>
        /// Based on default calibration UI parameters make a first reading to detect period in samples
        /// repeats while timestamp of request is < 80 ms
        /// </summary>
        /// <param name="periodTime"></param>
        /// <param name="NumberOfSamplesToRead"></param>
        /// <param name="sin"></param>
        /// <param name="cos"></param>
        private void PeriodDetection(ref double periodTime, ref uint NumberOfSamplesToRead, ref double[] sin, ref double[] cos)
        {
            // Steps through slower sample rates while a period takes less than 0.08 s, stopping at
            // ADC_SR_1600. It relies on the ADC_SAMPLERATES enum values being ordered fastest to
            // slowest, so ++ means slower.
            string text = "Detecting period length";
            // Writes through the ref parameters. DoCalibration passes the field buffers and the
            // field sample count, so those fields hold the last read when the loop ends.
            do
            {
                UpdateAction(text);
                Console.WriteLine("Trying samplerate " + Samplerate.ToString());
                _calibrationService.ReadData(Samplerate, NumberOfSamplesToRead, out sin, out cos, 0, triggerCh);
                periodTime = _calibrationService.GetPeriodTime(ref sin, Samplerate);
                // For example, a measured 0.05 s moves to the next slower rate, and 0.1 s ends the
                // search at the current rate.
                if (periodTime < 0.08)
                {
                    Samplerate++;
                    // Reaching ADC_SR_1600 ends the search with the last measured periodTime. A
                    // non-positive result sends DoCalibration to the "unable to detect period
                    // length" branch.
                    if (Samplerate >= ADC_SAMPLERATES.ADC_SR_1600) break;
                    text += ".";
                    // Cancellation is checked only on the retry path. A successful detection
                    // breaks out, and DoCalibration's own flag test handles a stop that arrived
                    // meanwhile.
                    if (!runCalibration) throw new Exception("Calibration canceled!");
                    continue;
                }
                Console.WriteLine("Period Detected: " + periodTime.ToString() + " | @ Samplerate " + Samplerate.ToString());
                break;
            } while (runCalibration);
        }
        /// <summary>
        /// Steps one gain register by one unit per pass in the given direction, re-measuring after
        /// each write. Returns true when the mismatch is within VerySmallValue of 1 or after an
        /// overshoot has been resolved; returns false when the register hits its limit, a write
        /// fails, or the wiring check trips. Cancelling throws.
        /// </summary>
        private bool CalibrationLoop(ref ushort currentValue, bool increase, bool modifyR1)
        {
            // Keeps the averaged reading taken right after the ratio crossed 1, for comparison
            // with the reading one step back.
            double overshootMismatch = 0;

            do
            {
                // At a limit the method returns false before measuring, so the register stays at
                // the last value written in the previous pass.
                if ((!increase && currentValue > _calibrationService.FineGainMinValue) || (increase && currentValue < _calibrationService.FineGainMaxValue))
                {
                    // The cast and compound assignment wrap in 16 bits in the default unchecked
                    // context: for example, 5 + (ushort)(-1) gives 5 + 65535 = 65540, which
                    // truncates to 4.
                    currentValue = currentValue += (ushort)(increase ? 1 : -1);
                    Console.WriteLine((modifyR1 ? "R1" : "R2") + "Gain " + (increase ? "++ -> " : "-- -> ") + currentValue.ToString());
                    // The shared writeStatus field is set here, and DoCalibration reads it after
                    // the loops.
                    writeStatus = modifyR1 ? WriteRegisterR1Gain(currentValue) : WriteRegisterR2Gain(currentValue);

                    if (writeStatus)
                    {
                        if (modifyR1) UpdateR1Gain(currentValue);
                        else UpdateR2Gain(currentValue);
                    }
                    else
                    {
                        Console.WriteLine("memory write failed");
                        return false;
                    }
                }
                else
                {
                    Console.WriteLine("Can't change " + (modifyR1 ? "R1" : "R2") + " gain anymore");
                    return false;
                }

                // Every step costs one full read, filter and ratio computation through
                // MeasureMismatch.
                UpdateAction("Reading data ");
                mismatch = MeasureMismatch();

                Console.WriteLine("Mismatch: {0}", mismatch);

                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    UpdateGraph(mismatch);
                }));

                // Tested before the overshoot test, so an exact hit returns true without stepping
                // back.
                if (Math.Abs(mismatch - idealMismatch) < VerySmallValue)
                {
                    Console.WriteLine("Mismatch is ideal");
                    return true;
                }

                // An overshoot means the mismatch has crossed 1 for this register and direction;
                // for example, lowering R1 that drives the ratio below 1. The pairs are symmetric,
                // because raising R1 and lowering R2 move the ratio the same way.
                if ((!increase && modifyR1 && mismatch < idealMismatch) || //decrease loop
                    (increase && !modifyR1 && mismatch < idealMismatch) || //decrease loop
                    (!increase && !modifyR1 && mismatch > idealMismatch) || //increase loop
                    (increase && modifyR1 && mismatch > idealMismatch)) //increase loop
                {
                    Console.WriteLine("Overshoot, reading current mismatch with averaging");
                    UpdateAction("Reading data ");
                    mismatch = MeasureMismatch();
                    UpdateMismatch(mismatch);
                    Console.WriteLine("Averaged Mismatch after overshoot: {0}", mismatch);
                    Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        UpdateGraph(mismatch);
                    }));

                    // For example, if raising R1 from 6 to 7 pushes the ratio above 1, this holds
                    // the reading at 7 before the loop steps back to 6.
                    overshootMismatch = mismatch;
                    Console.WriteLine("Going back one step and reading with averaging");
                    // Steps back one unit so the value before the crossing can be measured and
                    // compared with the overshoot reading.
                    currentValue = currentValue += (ushort)(increase ? -1 : 1);
                    Console.WriteLine((modifyR1 ? "R1" : "R2") + (increase ? "-- -> " : "++ ->") + currentValue.ToString());
                    writeStatus = modifyR1 ? WriteRegisterR1Gain(currentValue) : WriteRegisterR2Gain(currentValue);

                    if (writeStatus)
                    {
                        if (modifyR1) UpdateR1Gain(currentValue);
                        else UpdateR2Gain(currentValue);
                    }
                    else
                    {
                        Console.WriteLine("memory write failed");
                        return false;
                    }

                    UpdateAction("Reading data ");
                    mismatch = MeasureMismatch();
                    UpdateMismatch(mismatch);
                    Console.WriteLine("Averaged Mismatch before overshoot: {0}", mismatch);
                    Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        UpdateGraph(mismatch);
                    }));

                    // Keeps whichever of the two neighbouring values lands closer to 1; on a tie
                    // the pre-overshoot value is kept.
                    if (Math.Abs(idealMismatch - overshootMismatch) < Math.Abs(idealMismatch - mismatch))
                    {
                        // For example, readings of 1.002 after the overshoot and 0.995 before it
                        // give 0.002 < 0.005, so the register moves forward again to the overshoot
                        // value.
                        currentValue = currentValue += (ushort)(increase ? 1 : -1);
                        Console.WriteLine("Mismatch after overshoot is better, " + (modifyR1 ? "R1" : "R2") + (increase ? "-- -> " : "++ -> ") + currentValue.ToString());
                        writeStatus = modifyR1 ? WriteRegisterR1Gain(currentValue) : WriteRegisterR2Gain(currentValue);

                        if (writeStatus)
                        {
                            if (modifyR1) UpdateR1Gain(currentValue);
                            else UpdateR2Gain(currentValue);
                        }
                        else
                        {
                            Console.WriteLine("memory write failed");
                            return false;
                        }
                    }
                    else Console.WriteLine("Mismatch before overshoot is better");
                    // True here means the better of two neighbouring steps was kept, not that the
                    // ratio is within VerySmallValue of 1.
                    return true;
                }
                else
                {
                    // iteration is shared across both loop calls and is checked only when it
                    // equals iterationThreshold, so the wiring check runs once per calibration. If
                    // the mismatch is then further from 1 than the first reading, the register has
                    // been moving the ratio the wrong way.
                    if (iteration++ == iterationThreshold)
                    {
                        if (Math.Abs(idealMismatch - firstMismatch) < Math.Abs(idealMismatch - mismatch))
                        {
                            runCalibration = false;
                            _messageService.ShowInformation(@"Possible wiring issue detected!" + "\n" + @"Please check the wiring of the SIN and COS signal pins and repeat the calibration!", SeverityEnum.Warning, true);
                            return false;
                        }
                    }
                }
                // Throwing lands in DoCalibration's catch, which writes the backed-up register
                // words back.
                if (!runCalibration) throw new Exception("Calibration canceled!");
            } while (runCalibration);

            // Reached only when the flag clears after this pass's cancellation check but before
            // the loop condition reads it.
            return false;
        }

        /// <summary>
        /// Runs on the worker thread in a fixed order: AGC handling, state reset, clipping limit,
        /// optional TX current setup, ADC start, rotation check, period detection, rate fitting,
        /// backups, zeroed gains, clipping check, baseline reading, gain loops and commit. Any
        /// exception, including a cancel, goes to the catch, which restores the backups if they
        /// were read. AGC restore and ADC shutdown then run whether or not an exception occurred.
        /// </summary>
        private void DoCalibration(object sender, DoWorkEventArgs e)
        {
            if (isMotorSetupSelected == true)
            {

                wasAgcOn = false;
                uint data;

                // check if AGC is on
                if ((_zEvkitComm.ReadRegister(1, IpsVariables["AGCControlSRB(SysConf1)"].Value, out readStatus) & 0x0200) == 0)
                {
                    // AGC counts as on when bit 0x0200 of the word at the AGCControl address, read
                    // from memory type 1, is clear.
                    wasAgcOn = true;
                    Console.WriteLine("Gain Offset - Agc is on - Set to OFF");
                    // Switching AGC off is left to the subscribers of these two events, and the
                    // worker waits 200 ms after publishing each one.
                    _eventAggregator.GetEvent<WizardSetOffAGCEvent>().Publish(true);
                    Thread.Sleep(200);
                    _eventAggregator.GetEvent<GainOffsetSetOffAGC>().Publish(true);
                    Thread.Sleep(200);

                    // Only the low 7 bits are copied, and the other SRB bits are kept. For
                    // example, an SFR value of 0x1A5 gives 0x25, and an SRB word of 0x3C80 becomes
                    // 0x3CA5.
                    uint valueSFR = _zEvkitComm.ReadRegister(2, IpsVariables["MasterGainSFR"].Value, out readStatus) & 0x007F; //load val in SFR master

                    data = (uint)((_zEvkitComm.ReadRegister(1, IpsVariables["MasterGainSRB"].Value, out readStatus) & ~0x7FUL) | valueSFR); // load val in SRB
                    _zEvkitComm.WriteRegister(1, IpsVariables["MasterGainSRB"].Value, data);
                    Console.WriteLine("AGC has been turned off");

                }

                else
                {
                    Console.WriteLine("AGC is off");
                }

            }
            else
            {
                // In the non-motor setup, AGC is not checked, and the run continues after the
                // message.
                _messageService.ShowInformation(@"Please remove the target from the sensor and click OK", SeverityEnum.Warning, false);
            }



            // backupsRead starts false, so a failure before the backups are read makes the catch
            // skip every register restore.
            R1GainCurrentValue = 0;
            R2GainCurrentValue = 0;
            iteration = 0;
            bool result = false;
            bool backupsRead = false;
            UpdateStartCalibrationVisibility(false);
            GetVDD();//5v or 3v3

            // Any VDD other than 5 V, including an unknown supply mapped to 0, uses the 3.3 V
            // clipping limit.
            ClippingOutputValue = VDD == 5.0 ? _calibrationService.ClippingOutput5v0 : _calibrationService.ClippingOutput3v3;

            double periodTime = 0;
            // Restarting from MaxSamplerate keeps a slower rate found in a previous run from
            // carrying over.
            Samplerate = _calibrationService.MaxSamplerate;
            NumberOfSamplesToRead = 500;  // 500 is at max sample rate, to read 1 full period + 1 extra



            try
            {
                Console.WriteLine("Start of calibration");
                UpdateAction("Calibration started");
                // Answering No, or a service already marked as configured, skips straight to the
                // measurement.
                if (!_calibrationService.TXCurrentCalibrated)
                {

                    if (_dialogService.ShowMessageBox("The TX Current was not configured yet.\n" +
                         "Set to initial value of 1mA?", "TX Current not configured", DialogMessageBoxButton.YesNo) ==
                        DialogMessageBoxResult.Yes)
                    {

                        try
                        {
                            // The new value is masked with TXCurrentBitMask, so only the TX
                            // current field of each register changes.
                            uint txCurrentValue = 223;

                            // Update the TX Current register in memory
                            var nvmType = _boardMemoryService.ReadFileMemoryTypes.FirstOrDefault(mem => mem.Name == "FTP" || mem.Name == "NVM");
                            // The first memory type named "FTP" or "NVM" is used, and the register
                            // is matched by the reparsed address. Its Value string is parsed as
                            // hex, so a non-hex string throws and is swallowed by the enclosing
                            // catch.
                            if (nvmType != null)
                            {
                                var register = nvmType.Registers.FirstOrDefault(reg => reg.Address == txCurrentAddressNVM);
                                if (register != null)
                                {
                                    var memoryValue = Convert.ToUInt16(register.Value, 16);
                                    memoryValue &= (ushort)(~_calibrationService.TXCurrentBitMask);
                                    // For example, with a mask of 0x00F0, a stored 0x1234 and a
                                    // new field value of 0x0050, the result is 0x1254.
                                    memoryValue |= (ushort)(txCurrentValue & _calibrationService.TXCurrentBitMask);

                                    // Value always takes the merged word as four uppercase hex
                                    // digits. MemoryValue is copied only after a successful device
                                    // write, so the two differ when no write happened or a write
                                    // failed.
                                    register.Value = memoryValue.ToString("X4");
                                    // The NVM copy is written to the device only over 4-wire or
                                    // analog I2C; otherwise only the in-memory register value is
                                    // updated and MemoryValue stays unchanged.
                                    if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
                                    {
                                        if (_zEvkitComm.WriteRegister(0x0000, txCurrentAddressNVM, memoryValue))
                                        {
                                            register.MemoryValue = register.Value;
                                        }
                                    }
                                }
                            }

                            // The SRB copy is written to the device on every connection type,
                            // unlike the NVM copy.
                            var srbType = _boardMemoryService.ReadFileMemoryTypes.FirstOrDefault(mem => mem.Name == "SRB");
                            if (srbType != null)
                            {
                                var register = srbType.Registers.FirstOrDefault(reg => reg.Address == txCurrentAddressSRB);
                                if (register != null)
                                {
                                    var memoryValue = Convert.ToUInt16(register.Value, 16);
                                    memoryValue &= (ushort)(~_calibrationService.TXCurrentBitMask);
                                    memoryValue |= (ushort)(txCurrentValue & _calibrationService.TXCurrentBitMask);

                                    register.Value = memoryValue.ToString("X4");
                                    if (_zEvkitComm.WriteRegister(0x0001, txCurrentAddressSRB, memoryValue))
                                    {
                                        register.MemoryValue = register.Value;
                                    }
                                }
                            }

                            // Set after the block whether or not either register was found or
                            // written. Any exception here is swallowed, and the calibration goes
                            // on.
                            _calibrationService.TxCurrentNotWritten = true;
                            // Publishing ReadClickEvent refreshes the memory view with the
                            // register values just changed.
                            _eventAggregator.GetEvent<ReadClickEvent>().Publish(1);
                        }
                        catch
                        {
                        }
                    }
                }





                _zEvkitComm.StartADC(false, true, false); //start ADC, not 4wire, notscanmode

                //check if target is rotating
                UpdateAction("Target rotation check");
                // Reads the initial 500 samples at the maximum rate into the field buffers.
                _calibrationService.ReadData(Samplerate, NumberOfSamplesToRead, out sin, out cos,0, triggerCh);
                if (!_calibrationService.DetectTargetRotation(ref sin))
                {
                    // A failed rotation check only shows this message and status; period detection
                    // still follows.
                    _messageService.ShowInformation(@"Please make sure that the target is rotating at a constant speed and click OK", SeverityEnum.Warning, false);
                    UpdateAction("Target rotation check failed");
                }

                // May slow Samplerate, and leaves the field buffers holding the last detection
                // read.
                PeriodDetection(ref periodTime, ref NumberOfSamplesToRead, ref sin, ref cos);

                // A cleared flag here means the stop came during detection; the else branch throws
                // so that the run ends through the catch.
                if (runCalibration)
                {
                    // Only a non-positive period is refused, so a period below 0.08 s that stopped
                    // the search at the rate limit still goes on to rate fitting.
                    if (periodTime > 0)
                    {
                        Console.WriteLine("Period to Samplerate calculation");
                        double pointsPerPeriod = 0;



                        // Calculate new sample rate to fit 400PPR
                        if (_calibrationService.PeriodToSamplerate(_calibrationService.Periods, (uint)ViewModel.PointsPerPeriod, periodTime, ref Samplerate, ref pointsPerPeriod, ref NumberOfSamplesToRead))
                        {
                            // PeriodToSamplerate has updated Samplerate, pointsPerPeriod and
                            // NumberOfSamplesToRead through ref. The logged timespan is periodTime
                            // × Periods; for example, 0.1 s × 10 = 1 s.
                            Console.WriteLine("Samplerate: " + Samplerate + " | Timespan: " + periodTime * _calibrationService.Periods + " | Points per period: " + Math.Round(pointsPerPeriod, 0, MidpointRounding.AwayFromZero) + " | Points to read: " + NumberOfSamplesToRead);
                            UpdatePointsPerPeriod(pointsPerPeriod);

                            // The four gain registers are backed up before any fine-gain write;
                            // readStatus must be 0 after each read for the next to run, so a
                            // failed read leaves later backups at their previous values and skips
                            // the whole calibration.
                            R1GainNVMBackup = (ushort)_zEvkitComm.ReadRegister(0, R1GainAddressNVM, out readStatus);
                            if (readStatus == 0) R1GainSRBBackup = (ushort)_zEvkitComm.ReadRegister(1, R1GainAddressSRB, out readStatus);
                            if (readStatus == 0) R2GainNVMBackup = (ushort)_zEvkitComm.ReadRegister(0, R2GainAddressNVM, out readStatus);
                            if (readStatus == 0) R2GainSRBBackup = (ushort)_zEvkitComm.ReadRegister(1, R2GainAddressSRB, out readStatus);

                            if (readStatus == 0)      //memory read success
                            {
                                // Set only when all four reads succeeded; from here on, the catch
                                // writes these words back.
                                backupsRead = true;

                                // Both fine gains start from 0 so the loops always step from a
                                // known origin.
                                R1GainCurrentValue = 0;
                                R2GainCurrentValue = 0;
                                // Merging 0 into the backup words also returns every other bit of
                                // these registers to its backed-up value.
                                WriteRegisterR1Gain(R1GainCurrentValue);
                                WriteRegisterR2Gain(R2GainCurrentValue);
                                UpdateR1Gain(R1GainCurrentValue);
                                UpdateR2Gain(R2GainCurrentValue);

                                UpdateAction("Reading data");

                                // A fresh, filtered read taken after zeroing both gains; the
                                // clipping checks below use these buffers.
                                _calibrationService.ReadData(Samplerate, NumberOfSamplesToRead, out sin, out cos,0, triggerCh);
                                _calibrationService.FilterData(ref sin, ref cos, _calibrationService.Average);

                                UpdateAction("Output clipping check");

                                // Clipping is checked with both fine gains at 0; a clipped peak
                                // would distort the peak-to-peak ratio, so the user is sent to
                                // gain calibration and no fine-gain stepping happens.
                                if (Math.Max(Math.Abs(sin.Max()), Math.Abs(sin.Min())) > ClippingOutputValue)
                                {
                                    Console.WriteLine("Sin clipping!");
                                    UpdateAction("Sin clipping detected");

                                    _messageService.ShowInformation(@"Output clipping detected!" + "\n" + @"Please perform the Gain calibration first.", SeverityEnum.Warning, true);

                                }
                                else if (Math.Max(Math.Abs(cos.Max()), Math.Abs(cos.Min())) > ClippingOutputValue)
                                {
                                    Console.WriteLine("Cos clipping!");
                                    UpdateAction("Cos clipping detected");

                                    _messageService.ShowInformation(@"Output clipping detected!" + "\n" + "Please perform the Gain calibration first.", SeverityEnum.Warning, true);
                                }
                                else
                                {
                                    // Reads again, so the baseline ratio comes from its own
                                    // capture rather than from the buffers used for the clipping
                                    // check.
                                    mismatch = MeasureMismatch();
                                    Console.WriteLine("Mismatch: {0}", mismatch);
                                    Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                    {
                                        UpdateGraph(mismatch);
                                    }));


                                    firstMismatch = mismatch;

                                    // The step direction depends on the device: IPS2550 and
                                    // RAA2P2551 step upward, IPS2200 steps downward. Any other
                                    // device keeps the IPS2200 direction.
                                    bool increase = false; //if r1
                                    if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2550)
                                    {
                                        increase = true;
                                    }
                                    else if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_RAA2P2551)
                                    {
                                        increase = true;
                                    }
                                    else if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2200)
                                    {
                                        increase = false;
                                    }

                                    // When the ratio is already ideal, no loop runs and result
                                    // stays false.
                                    if (Math.Abs(mismatch - idealMismatch) < VerySmallValue)
                                    {
                                        Console.WriteLine("Mismatch is already ideal, no need to calibrate");
                                    }
                                    else if (mismatch < idealMismatch)
                                    {
                                        // A ratio below 1 means sin is smaller than cos: R1 is
                                        // tried first, and if that loop ends without reaching 1,
                                        // R2 is moved in the opposite direction to close the
                                        // remaining gap.
                                        if (!CalibrationLoop(ref R1GainCurrentValue, increase, true))
                                        {
                                            if (CalibrationLoop(ref R2GainCurrentValue, !increase, false))
                                            {
                                                Console.WriteLine("Calibration completed successfully");
                                                result = true;
                                            }
                                            else
                                            {
                                                Console.WriteLine("Calibration completed with residual mismatch");
                                                result = false;
                                            }
                                        }
                                        else
                                        {
                                            Console.WriteLine("Calibration completed successfully");
                                            result = true;
                                        }
                                    }
                                    else
                                    {
                                        // A ratio above 1 means sin is larger than cos. R2 is
                                        // stepped first in the device's direction, then R1 in the
                                        // opposite one; for example, with increase true and a
                                        // ratio of 1.03, R2 rises until it overshoots or reaches
                                        // its maximum, after which R1 falls.
                                        if (!CalibrationLoop(ref R2GainCurrentValue, increase, false))
                                        {
                                            if (CalibrationLoop(ref R1GainCurrentValue, !increase, true))
                                            {
                                                Console.WriteLine("Calibration completed successfully");
                                                result = true;
                                            }
                                            else
                                            {
                                                Console.WriteLine("Calibration completed with residual mismatch");
                                                result = false;
                                            }
                                        }
                                        else
                                        {
                                            Console.WriteLine("Calibration completed successfully");
                                            result = true;
                                        }
                                    }

                                    // A cleared flag at this point, from a stop, a page change or
                                    // the wiring check, skips the commit and reports a cancel
                                    // without throwing.
                                    if (runCalibration)
                                    {
                                        // writeStatus holds the result of the last register write
                                        // made in CalibrationLoop; when no loop ran because the
                                        // mismatch was already ideal, it keeps its value from an
                                        // earlier run.
                                        if (writeStatus)
                                        {
                                            // Commits the final fine gains into the NVM and SRB
                                            // memory images and the device; on failure, no flags
                                            // are set and the registers keep their calibrated
                                            // values.
                                            if (UpdateRegisters(R1GainCurrentValue, R2GainCurrentValue))
                                            {
                                                if (result)
                                                {
                                                    UpdateAction("Calibration complete");
                                                    _messageService.ShowInformation(@"Calibration complete!", SeverityEnum.Warning, false);
                                                    Console.WriteLine("End of calibration");

                                                    // Restore AGC to On if it was on before
                                                    if (isMotorSetupSelected == true & wasAgcOn == true)
                                                    {
                                                        // Cleared here so that the restore block after the
                                                        // try does not publish the AGC-on events a second
                                                        // time.
                                                        wasAgcOn = false;
                                                        _eventAggregator.GetEvent<WizardSetOnAGCEvent>().Publish(true);
                                                        Thread.Sleep(300);
                                                        _eventAggregator.GetEvent<GainOffsetSetOnAGC>().Publish(true);
                                                        Thread.Sleep(300);

                                                    }

                                                }

                                                else
                                                {
                                                    UpdateAction("Calibration complete with residual mismatch");
                                                    _messageService.ShowInformation(@"Calibration ended with residual mismatch!", SeverityEnum.Warning, false);
                                                    Console.WriteLine("End of calibration");

                                                }

                                                // set the correct mismatch memory state
                                                _calibrationService.MismatchCalibrated = true;
                                                // Both service flags are set after any successful
                                                // commit, whether or not a residual mismatch
                                                // remained.
                                                _calibrationService.MismatchNotWritten = true;

                                            }
                                            else
                                            {
                                                UpdateAction("Memory write failed");
                                                _messageService.ShowInformation(@"Memory write failed!", SeverityEnum.Warning, true);
                                                Console.WriteLine("End of calibration - memory write failed");
                                            }
                                            // A stop that arrives during UpdateRegisters throws
                                            // here, so the catch writes the backups back over the
                                            // registers that were just committed.
                                            if (!runCalibration) throw new Exception("Calibration canceled!");
                                        }
                                        else
                                        {
                                            // A false writeStatus means the last gain write
                                            // failed. Nothing is committed, and since no exception
                                            // occurs, the registers stay at their last
                                            // successfully written values.
                                            UpdateAction("Memory write failed");
                                            _messageService.ShowInformation(@"Memory write failed!", SeverityEnum.Warning, true);
                                            Console.WriteLine("memory write failed");
                                        }
                                    }
                                    else
                                    {
                                        UpdateAction("Calibration canceled");
                                        _messageService.ShowInformation(@"Calibration canceled.", SeverityEnum.Information, false);
                                    }
                                }
                            }
                            else
                            {
                                UpdateAction("Memory read failed");
                                _messageService.ShowInformation(@"Memory read failed!", SeverityEnum.Warning, true);
                                Console.WriteLine("memory read failed");
                            }
                        }
                        else
                        {
                            UpdateAction("Number of points to read is out of range");
                            _messageService.ShowInformation(@"Specified combination of Points per Period and Number of Periods is out of range!", SeverityEnum.Warning, true);
                            Console.WriteLine("Could not calculate Samplerate or Points to Read for specified period time and points per period");
                        }
                    }
                    else
                    {

                        // Only for the device named in this comparison, the last detection read's
                        // peak-to-peak values are shown before the message.
                        if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2200)
                        {
                            UpdateSinVpkpk(sin.Max() - sin.Min());
                            UpdateCosVpkpk(cos.Max() - cos.Min());
                        }

                        UpdateAction("Unable to detect period length");
                        _messageService.ShowInformation(@"Unable to detect period length." + "\n" + "The target rotation speed could be too low!", SeverityEnum.Warning, true);
                        Console.WriteLine("Could not calculate period time or samples to request");

                    }
                }
                else
                {
                    // Throwing here lets the catch set the status; backupsRead is still false, so
                    // no register is written.
                    if (!runCalibration) throw new Exception("Calibration canceled!");

                    UpdateAction("Calibration canceled");
                    Console.WriteLine("Calibration canceled");
                }
                Console.WriteLine("End of Calibration");
                UpdateAction("Calibration ended");

            }
            catch
            {
                try
                {
                    // Starting from true means writeStatus ends true only if every restore write
                    // succeeded; with no backups read, it stays true.
                    writeStatus = true;
                    // Restores the full backed-up words, not just the fine-gain bits, so every
                    // field of the four gain registers returns to its pre-calibration value; each
                    // write is ANDed so one failure leaves writeStatus false.
                    if (backupsRead)
                    {
                        writeStatus &= _zEvkitComm.WriteRegister(0, R1GainAddressNVM, R1GainNVMBackup);
                        writeStatus &= _zEvkitComm.WriteRegister(1, R1GainAddressSRB, R1GainSRBBackup);
                        writeStatus &= _zEvkitComm.WriteRegister(0, R2GainAddressNVM, R2GainNVMBackup);
                        writeStatus &= _zEvkitComm.WriteRegister(1, R2GainAddressSRB, R2GainSRBBackup);
                    }

                    // This status appears for any exception, including hardware or parsing errors,
                    // not only a user stop.
                    UpdateAction("Calibration canceled");
                }
                catch
                {
                }

            }
            // AGC is turned on again after a failure or cancel too, if this run turned it off.
            if (isMotorSetupSelected == true & wasAgcOn == true)
            {
                wasAgcOn = false;
                _eventAggregator.GetEvent<WizardSetOnAGCEvent>().Publish(true);
                Thread.Sleep(300);
                _eventAggregator.GetEvent<GainOffsetSetOnAGC>().Publish(true);
                Thread.Sleep(300);
            }
            // The ADC trigger is always released and the ADC stopped, whether the run succeeded,
            // failed or was cancelled.
            _zEvkitComm.TriggerADC(ADC_SAMPLERATES.ADC_SR_1600, 300, ADC_TRIGGER_MODES.ADC_TRIGGER_NONE);
            // After this the ADC stays stopped until the next run calls StartADC.
            _zEvkitComm.StopADC();

            //Calibration complete 
            runCalibration = false;
        }

        /// <summary>
        /// Merges the fine-gain values into the NVM and SRB register images and writes them out.
        /// Returns false if a memory type or register is missing, a write fails, or a register
        /// value is not valid hex. Over a plain connection the NVM images change without a device
        /// write and still count as success.
        /// </summary>
        private bool UpdateRegisters(ushort R1GainCurrentValue, ushort R2GainCurrentValue)
        {
            // Starts at true and is set false on each missing item or failed write; later
            // registers are still attempted after an earlier failure.
            bool status = true;
            UpdateAction("Preparing Memory");

            try
            {
                // NVM registers
                var type_memory = _boardMemoryService.ReadFileMemoryTypes.FirstOrDefault(mem => mem.Name == "FTP" || mem.Name == "NVM");
                // The first memory type named "FTP" or "NVM" is used, matching the lookup in the
                // TX current setup.
                if (type_memory != null)
                {

                    var currentRegister = type_memory.Registers.FirstOrDefault(reg => reg.Address == R1GainAddressNVM);
                    if (currentRegister != null)
                    {
                        // For example, with a stored "3A7F", a mask of 0x001F and an R1 value of
                        // 0x12: 0x3A7F & ~0x1F = 0x3A60, OR 0x12 gives 0x3A72, stored as "3A72".
                        // Unlike WriteRegisterR1Gain, the new value is masked here, so bits
                        // outside the field are dropped.
                        var assigned_value = Convert.ToUInt16(currentRegister.Value, 16);
                        assigned_value &= (ushort)(~_calibrationService.FineGainBitMask);
                        assigned_value |= (ushort)(R1GainCurrentValue & _calibrationService.FineGainBitMask);
                        currentRegister.Value = assigned_value.ToString("X4");
                        // Over other connections only the image changes; status stays true, and
                        // MemoryValue is not updated.
                        if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
                        {
                            if (_zEvkitComm.WriteRegister(0x0000, R1GainAddressNVM, assigned_value))
                            {
                                currentRegister.MemoryValue = currentRegister.Value;
                            }
                            else
                            {
                                status = false;
                            }
                        }
                    }
                    else
                    {
                        // A missing R1 register makes the result false, but R2 is still processed.
                        status = false;
                    }

                    currentRegister = type_memory.Registers.FirstOrDefault(reg => reg.Address == R2GainAddressNVM);
                    if (currentRegister != null)
                    {
                        var assigned_value = Convert.ToUInt16(currentRegister.Value, 16);
                        assigned_value &= (ushort)(~_calibrationService.FineGainBitMask);
                        assigned_value |= (ushort)(R2GainCurrentValue & _calibrationService.FineGainBitMask);
                        currentRegister.Value = assigned_value.ToString("X4");
                        if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
                        {
                            if (_zEvkitComm.WriteRegister(0x0000, R2GainAddressNVM, assigned_value))
                            {
                                currentRegister.MemoryValue = currentRegister.Value;
                            }
                            else
                            {
                                status = false;
                            }
                        }
                    }
                    else
                    {
                        status = false;
                    }
                }
                else
                {
                    status = false;
                }

                // SRB registers
                type_memory = _boardMemoryService.ReadFileMemoryTypes.FirstOrDefault(mem => mem.Name == "SRB");
                // SRB registers are written to the device on every connection type, and each
                // failure makes the result false.
                if (type_memory != null)
                {

                    var currentRegister = type_memory.Registers.FirstOrDefault(reg => reg.Address == R1GainAddressSRB);
                    if (currentRegister != null)
                    {
                        var assigned_value = Convert.ToUInt16(currentRegister.Value, 16);
                        assigned_value &= (ushort)(~_calibrationService.FineGainBitMask);
                        assigned_value |= (ushort)(R1GainCurrentValue & _calibrationService.FineGainBitMask);
                        currentRegister.Value = assigned_value.ToString("X4");
                        // MemoryValue follows Value only after the device accepts the word.
                        if (_zEvkitComm.WriteRegister(0x0001, R1GainAddressSRB, assigned_value))
                        {
                            currentRegister.MemoryValue = currentRegister.Value;
                        }
                        else
                        {
                            status = false;
                        }
                    }
                    else
                    {
                        status = false;
                    }

                    currentRegister = type_memory.Registers.FirstOrDefault(reg => reg.Address == R2GainAddressSRB);
                    if (currentRegister != null)
                    {
                        var assigned_value = Convert.ToUInt16(currentRegister.Value, 16);
                        assigned_value &= (ushort)(~_calibrationService.FineGainBitMask);
                        assigned_value |= (ushort)(R2GainCurrentValue & _calibrationService.FineGainBitMask);
                        currentRegister.Value = assigned_value.ToString("X4");
                        if (_zEvkitComm.WriteRegister(0x0001, R2GainAddressSRB, assigned_value))
                        {
                            currentRegister.MemoryValue = currentRegister.Value;
                        }
                        else
                        {
                            status = false;
                        }
                    }
                    else
                    {
                        status = false;
                    }
                }
                else
                {
                    status = false;
                }

            }
            catch
            {
                // An exception, such as a non-hex Value string, stops all later registers, while
                // images already changed keep their new values.
                status = false;
            }

            return status;
        }



        private void ExecuteClean(string obj)
        {
            // Reopening this page resets the graph and state; switching to any other page clears
            // runCalibration, which makes a running calibration throw and roll back.
            if (obj.ToString() == "MismatchCompensationView")
            {
                // A new PlotModel replaces the old one, so the previous bar disappears.
                SetupGraph();
                ViewModel.Periods = _calibrationService.Periods;


                // Reopening this page also stops a calibration that is still running.
                runCalibration = false;
                UpdateStartCalibrationVisibility(true);
                if (ViewModel.PointsPerPeriod == 0)
                {
                    UpdatePointsPerPeriod(400);
                }
            }
            else
            {
                runCalibration = false;
            }
        }
        /// <summary>
        /// Only the string "1" selects the motor setup; any other value, including null, selects
        /// the other. Changing it during a run affects the AGC restore at the end of that run.
        /// </summary>
        public void CalibrationSetupChosen(string obj)
        {
            if (obj == "1")
            {
                isMotorSetupSelected = true;
            }
            else
            {
                isMotorSetupSelected = false;
            }

        }




        #endregion


        #region Overrides

        /// <summary>
        /// Performs clean up if it is required
        /// </summary>
        protected override void Clean()
        {
            // After these calls, page changes no longer reach ExecuteClean, so they can no longer
            // clear runCalibration.
            _eventAggregator.GetEvent<CurrentCalibrationViewEvent>().Unsubscribe(ExecuteClean);
            _eventAggregator.GetEvent<SetupChosenEvent>().Unsubscribe(CalibrationSetupChosen);
        }

        #endregion
    }
}
