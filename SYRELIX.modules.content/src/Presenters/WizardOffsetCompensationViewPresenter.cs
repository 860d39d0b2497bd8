/*
 * Runs the offset compensation wizard step: a BackgroundWorker captures differential sin and cos
 * samples from the evaluation kit, measures their offsets and searches the device's two offset
 * fields by successive approximation. The constructor picks device-specific bit masks and register
 * addresses, which DoCalibration and UpdateRegisters then use for every write. Shared fields such
 * as Samplerate, NumberOfSamplesToRead, isMotorSetupSelected and runCalibration link the UI thread
 * and the worker. Clearing runCalibration makes the worker throw at its next check, and its catch
 * block restores the backed-up registers. All view-model updates are marshalled to the UI thread
 * through the WPF dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using SYRELIX.domain.Enums;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.wpf;
using SYRELIX.modules.content.ViewModels;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.services.Enums;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using EVKComLIB;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using SYRELIX.infrastructure.Interfaces;

namespace SYRELIX.modules.content.Presenters
{
   /// <summary>
   /// Presenter for the offset compensation view. It owns the calibration worker and the hardware
   /// register layout chosen for the connected device.
   /// </summary>
   public class WizardOffsetCompensationViewPresenter
      : PresenterDisposibleBase<IWizardOffsetCompensationView, WizardOffsetCompensationViewModel>
   {
      #region Fields

      #region Services

      private readonly IDialogService _dialogService;
      private readonly IEventAggregator _eventAggregator;
      private readonly ILocalizationService _localizationService;
      private readonly ILoggerService _loggerService;
      private readonly ICommunicationService _communicationService;
      private readonly IBoardMemoryService _boardMemoryService;
      /// <summary>
      /// Hardware channel for every register access and ADC capture here. Calls pass space 0
      /// together with NVM addresses, 1 with SRB addresses and 2 with the SFR address.
      /// </summary>
      private readonly IZEvkitComm _zEvkitComm;
      private readonly ICommunicationState _communicationState;
      private readonly IManager _manager;
      private readonly ICalibrationService _calibrationService;
      private readonly IMessageService _messageService;
      private readonly ISettingsService _settingsService;

      #endregion Services

      #region Private fields

      /// <summary>
      /// The four backups are the offset register words read before calibration starts. They are
      /// restored as they were on cancel or failure, and their bits outside OffsetCombinedBitMask
      /// are kept in every calibration write. The masks and OffsetMaxValue describe the offset
      /// field of the selected device.
      /// </summary>
      private ushort R1OffsetSRBBackup, R1OffsetNVMBackup, R2OffsetSRBBackup, R2OffsetNVMBackup, OffsetPolarityBitMask, OffsetValueBitMask, OffsetCombinedBitMask, OffsetMaxValue;
      /// <summary>
      /// These are resolved once in the constructor from the calibration service. They stay zero
      /// when the device name matches none of the three known devices.
      /// </summary>
      private ushort R1OffsetAddressSRB, R1OffsetAddressNVM, R2OffsetAddressSRB, R2OffsetAddressNVM, txCurrentAddressSRB, txCurrentAddressNVM;
      /// <summary>
      /// Set when DoCalibration switched AGC off. It is cleared before each re-enable, so the pair
      /// of AGC-on events is published only once, whichever exit path runs.
      /// </summary>
      private bool wasAgcOn;
      /// <summary>
      /// Filled by GetVDD as 5.0, 3.3 or 0.0.
      /// </summary>
      private double VDD;
      /// <summary>
      /// True for the rotating-target setup, in which offsets come from peak values and the period
      /// is detected. False for the static setup, in which offsets are sample averages. Set from
      /// SetupChosenEvent.
      /// </summary>
      bool isMotorSetupSelected = true;
      /// <summary>
      /// Shared capture length for ReadDifferentialBuffer and MeasureOffsets. DoCalibration resets
      /// it to 500, and PeriodToSamplerate may change it by reference.
      /// </summary>
      private uint NumberOfSamplesToRead = 1000;
      /// <summary>
      /// Loaded at the start of DoCalibration when the analog I2C interface is active. The module
      /// index selects the first or the second configured I2C address.
      /// </summary>
      private byte I2CAddress;
      private int I2CSpeed, moduleSelect;
      /// <summary>
      /// Shared ADC rate for all captures. DoCalibration starts it at MaxSamplerate,
      /// PeriodDetection advances it, and PeriodToSamplerate may replace it.
      /// </summary>
      private ADC_SAMPLERATES Samplerate = ADC_SAMPLERATES.SAMPLERATE_125K;
      /// <summary>
      /// Created once in the constructor. HandleCalibrationCommand starts it only when it is not
      /// busy, so one calibration runs at a time.
      /// </summary>
      private BackgroundWorker calibrator;
      /// <summary>
      /// Cooperative cancel flag. Start sets it, and Cancel, view changes, Clean and worker
      /// completion clear it. The worker polls it between hardware steps and throws when it is
      /// false.
      /// </summary>
      private bool runCalibration;
      /// <summary>
      /// Set in the constructor from GetSelectedModule: module 0 uses trigger mode 1, any other
      /// module uses mode 2.
      /// </summary>
      private ADC_TRIGGER_MODES triggerCh;
      /// <summary>
      /// Serializes appends to the SAR log file, so concurrent lines never interleave.
      /// </summary>
      private readonly object _sarLogLock = new object();

      /// <summary>
      /// Maps register names to addresses for the AGC and master gain accesses in DoCalibration.
      /// The values are read with .Value, so each entry needs a non-null address.
      /// </summary>
      private Dictionary<string, uint?> IpsVariables;

      #endregion Private fields

      #endregion Fields

      #region Constructors

      /// <summary>
      /// The subscriptions, command, worker and graph must exist before the view is used. The
      /// device branch runs last because later calibrations rely on the masks and addresses it
      /// assigns.
      /// </summary>
      public WizardOffsetCompensationViewPresenter(IWizardOffsetCompensationView view,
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
         IMessageService messageService,
         ISettingsService settingsService) : base(view)
      {
         // The settings service is assigned below but is not part of this null check.
         Watcher.AssertNotNull(() => eventAggregator, () => communicationService, () => loggerService, () => dialogService,
                                     () => localizationService, () => boardMemoryService, () => zEvkitComm,() => communicationState, () => manager,
                                     () => calibrationService, () => messageService);

         _eventAggregator = eventAggregator;
         _loggerService = loggerService;
         _localizationService = localizationService;
         _dialogService = dialogService;
         _communicationService = communicationService;
         _boardMemoryService = boardMemoryService;
         _zEvkitComm = zEvkitComm;
         _communicationState = communicationState;
         _manager = manager;
         _messageService = messageService;
         _settingsService = settingsService;
         _calibrationService = calibrationService;

         // SetupChosenEvent switches between motor and static setup. CurrentCalibrationViewEvent
         // resets this view or stops a running calibration when another view becomes current.
         _eventAggregator.GetEvent<SetupChosenEvent>().Subscribe(CalibrationSetupChosen);
         _eventAggregator.GetEvent<CurrentCalibrationViewEvent>().Subscribe(ExecuteClean);

         // The command argument selects the action. "Start" launches the worker, and any other
         // string requests cancellation.
         var command = new DelegateCommand<string>(HandleCalibrationCommand);
         ViewModel.CalibrationCommand = command;

         // Setup background worker for Calibration background process
         calibrator = new BackgroundWorker();
         // DoCalibration runs on a pool thread. The completed handler re-shows the start control
         // and clears the cancel flag.
         calibrator.DoWork += DoCalibration;
         calibrator.RunWorkerCompleted += Calibrator_RunWorkerCompleted;

         // Setup calibration values
         SetupGraph();
         // Periods is read back from the service, so the value survives view rebuilds.
         // HandlePropertyChanged writes user edits back to it.
         ViewModel.Periods = _calibrationService.Periods;
         ViewModel.PropertyChanged += HandlePropertyChanged;
         UpdateStartCalibrationVisibility(true);
         runCalibration = false;

         // Get initial point of pedriod if not set yet
         if (ViewModel.PointsPerPeriod == 0)
         {
            // 400 is the default points-per-period, used only while the view model still holds 0.
            UpdatePointsPerPeriod(400);
         }

         // Set the right active channel
         triggerCh = _zEvkitComm.GetSelectedModule() == 0 ? ADC_TRIGGER_MODES.ADC_TRIGGER_MODE_1 : ADC_TRIGGER_MODES.ADC_TRIGGER_MODE_2;

         // Both the IPS2550 and the RAA2P2551 branch load the second set of masks and addresses
         // from the calibration service. IPS2200 loads the first set. Any other device name leaves
         // all of them at zero.
         if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2550)
         {
            OffsetPolarityBitMask = _calibrationService.OffsetPolarityBitMask2;
            OffsetValueBitMask = _calibrationService.OffsetValueBitMask2;
            OffsetCombinedBitMask = _calibrationService.OffsetCombinedBitMask2;
            OffsetMaxValue = _calibrationService.OffsetMaxValue2;

            R1OffsetAddressSRB = _calibrationService.R1OffsetAddressSRB2;
            // Each address is formatted as decimal and parsed back as hex. A stored 1234 therefore
            // becomes 0x1234, which is 4660. Any five-digit value, such as 10000, parses to more
            // than 0xFFFF and throws an OverflowException from the constructor.
            string addrDec;
            addrDec = R1OffsetAddressSRB.ToString();
            R1OffsetAddressSRB = Convert.ToUInt16(addrDec, 16);
            R1OffsetAddressNVM = _calibrationService.R1OffsetAddressNVM2;
            addrDec = R1OffsetAddressNVM.ToString();
            R1OffsetAddressNVM = Convert.ToUInt16(addrDec, 16);

            R2OffsetAddressSRB = _calibrationService.R2OffsetAddressSRB2;
            addrDec = R2OffsetAddressSRB.ToString();
            R2OffsetAddressSRB = Convert.ToUInt16(addrDec, 16);
            R2OffsetAddressNVM = _calibrationService.R2OffsetAddressNVM2;
            addrDec = R2OffsetAddressNVM.ToString();
            R2OffsetAddressNVM = Convert.ToUInt16(addrDec, 16);

            txCurrentAddressSRB = _calibrationService.TXCurrentAddressSRB2;
            addrDec = txCurrentAddressSRB.ToString();
            txCurrentAddressSRB = Convert.ToUInt16(addrDec, 16);
            txCurrentAddressNVM = _calibrationService.TXCurrentAddressNVM2;
            addrDec = txCurrentAddressNVM.ToString();
            txCurrentAddressNVM = Convert.ToUInt16(addrDec, 16);
         }
         else if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_RAA2P2551)
         {
            // Identical to the IPS2550 branch, using the second set of calibration service values.
            OffsetPolarityBitMask = _calibrationService.OffsetPolarityBitMask2;
            OffsetValueBitMask = _calibrationService.OffsetValueBitMask2;
            OffsetCombinedBitMask = _calibrationService.OffsetCombinedBitMask2;
            OffsetMaxValue = _calibrationService.OffsetMaxValue2;

            R1OffsetAddressSRB = _calibrationService.R1OffsetAddressSRB2;
            string addrDec;
            addrDec = R1OffsetAddressSRB.ToString();
            R1OffsetAddressSRB = Convert.ToUInt16(addrDec, 16);
            R1OffsetAddressNVM = _calibrationService.R1OffsetAddressNVM2;
            addrDec = R1OffsetAddressNVM.ToString();
            R1OffsetAddressNVM = Convert.ToUInt16(addrDec, 16);

            R2OffsetAddressSRB = _calibrationService.R2OffsetAddressSRB2;
            addrDec = R2OffsetAddressSRB.ToString();
            R2OffsetAddressSRB = Convert.ToUInt16(addrDec, 16);
            R2OffsetAddressNVM = _calibrationService.R2OffsetAddressNVM2;
            addrDec = R2OffsetAddressNVM.ToString();
            R2OffsetAddressNVM = Convert.ToUInt16(addrDec, 16);

            txCurrentAddressSRB = _calibrationService.TXCurrentAddressSRB2;
            addrDec = txCurrentAddressSRB.ToString();
            txCurrentAddressSRB = Convert.ToUInt16(addrDec, 16);
            txCurrentAddressNVM = _calibrationService.TXCurrentAddressNVM2;
            addrDec = txCurrentAddressNVM.ToString();
            txCurrentAddressNVM = Convert.ToUInt16(addrDec, 16);
         }
         else if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2200)
         {
            // The IPS2200 branch uses the first set of calibration service values, with the same
            // decimal-to-hex address conversion.
            OffsetPolarityBitMask = _calibrationService.OffsetPolarityBitMask;
            OffsetValueBitMask = _calibrationService.OffsetValueBitMask;
            OffsetCombinedBitMask = _calibrationService.OffsetCombinedBitMask;
            OffsetMaxValue = _calibrationService.OffsetMaxValue;

            R1OffsetAddressSRB = _calibrationService.R1OffsetAddressSRB;
            string addrDec;
            addrDec = R1OffsetAddressSRB.ToString();
            R1OffsetAddressSRB = Convert.ToUInt16(addrDec, 16);
            R1OffsetAddressNVM = _calibrationService.R1OffsetAddressNVM;
            addrDec = R1OffsetAddressNVM.ToString();
            R1OffsetAddressNVM = Convert.ToUInt16(addrDec, 16);

            R2OffsetAddressSRB = _calibrationService.R2OffsetAddressSRB;
            addrDec = R2OffsetAddressSRB.ToString();
            R2OffsetAddressSRB = Convert.ToUInt16(addrDec, 16);
            R2OffsetAddressNVM = _calibrationService.R2OffsetAddressNVM;
            addrDec = R2OffsetAddressNVM.ToString();
            R2OffsetAddressNVM = Convert.ToUInt16(addrDec, 16);

            txCurrentAddressSRB = _calibrationService.TXCurrentAddressSRB;
            addrDec = txCurrentAddressSRB.ToString();
            txCurrentAddressSRB = Convert.ToUInt16(addrDec, 16);
            txCurrentAddressNVM = _calibrationService.TXCurrentAddressNVM;
            addrDec = txCurrentAddressNVM.ToString();
            txCurrentAddressNVM = Convert.ToUInt16(addrDec, 16);
         }

         // Rebuilt on every construction. Add would throw on a duplicate key, so each name appears
         // once.
         IpsVariables = new Dictionary<string, uint?>();
         IpsVariables.Add("AGCControlSRB(SysConf1)", 0x40);
         IpsVariables.Add("MasterGainSRB", 0x42);
         IpsVariables.Add("MasterGainSFR", 0x78);
      }

      #endregion Constructors

      #region Setups
      /// <summary>
      /// Builds an empty horizontal bar chart. A hidden category axis sits on the left, and a fixed
      /// value axis from -300 to 300 sits along the bottom, with zoom and pan disabled. Any
      /// exception is written to the console instead of being raised.
      /// </summary>
      public void SetupGraph()
      {
         try
         {
            ViewModel.PlotModel = new PlotModel();
            // The category axis is hidden and provides the bar slots. GapWidth 0.2 leaves a small
            // gap between the bars.
            var xAxis = new CategoryAxis()
            {
               Position = AxisPosition.Left,
               IsZoomEnabled = false,
               IsPanEnabled = false,
               IsAxisVisible = false,
               GapWidth = 0.2
            };

            // AbsoluteMinimum and AbsoluteMaximum pin the range, so offsets beyond ±300 draw
            // clipped and do not rescale the axis.
            var yAxis = new OxyPlot.Axes.LinearAxis()
            {
               Minimum = -300,
               Maximum = +300,
               AbsoluteMinimum = -300,
               AbsoluteMaximum = 300,
               Position = AxisPosition.Bottom,
               Title = "Offset",
               IsZoomEnabled = false,
               IsPanEnabled = false
            };

            // The axes are cleared before adding, because ExecuteClean calls this method again on
            // a new PlotModel.
            ViewModel.PlotModel.Axes.Clear();
            ViewModel.PlotModel.Axes.Add(yAxis);
            ViewModel.PlotModel.Axes.Add(xAxis);

            ViewModel.PlotModel.InvalidatePlot(true);
         }
         catch (Exception ex)
         {
            Console.WriteLine(ex.ToString());
         }
      }

      /// <summary>
      /// Replaces the chart with one cos bar and one sin bar labelled with two decimals. It is
      /// called from the worker, so the body runs synchronously on the UI thread.
      /// </summary>
      public void UpdateGraph(double sinOffset, double cosOffset)
      {
         // Invoke blocks the worker until the UI thread has rebuilt the series, so successive
         // updates never overlap.
         Application.Current.Dispatcher.Invoke(new Action(delegate
         {
            var sinSeries = new BarSeries
            {
               ItemsSource = new List<BarItem> { new BarItem { Value = sinOffset } },
               Title = "Sin",
               LabelPlacement = LabelPlacement.Inside,
               LabelFormatString = "{0:0.00}mV",
               FillColor = OxyColors.Crimson
            };

            var cosSeries = new BarSeries
            {
               ItemsSource = new List<BarItem> { new BarItem { Value = cosOffset } },
               Title = "Cos",
               LabelPlacement = LabelPlacement.Inside,
               LabelFormatString = "{0:0.00}mV",
               FillColor = OxyColors.DodgerBlue
            };

            // SyncRoot is the OxyPlot model lock. Clearing and adding under it keeps the renderer
            // from drawing a half-updated series list.
            lock (ViewModel.PlotModel.SyncRoot)
            {
               ViewModel.PlotModel.Series.Clear();
               try
               {
                  ViewModel.PlotModel.Series.Add(cosSeries);
                  ViewModel.PlotModel.Series.Add(sinSeries);
               }
               catch
               {
                  // When adding a series fails, the method returns before InvalidatePlot, and the
                  // chart keeps whatever the cleared list holds.
                  return;
               }
            }
            ViewModel.PlotModel.InvalidatePlot(true);
         }));
      }
      #endregion

      #region Utilities
      /// <summary>
      /// Maps the selected supply index 1 to 5.0 and 2 to 3.3. Any other index gives 0.0, which the
      /// clipping lookup in DoCalibration treats like 3.3 V.
      /// </summary>
      private void GetVDD()
      {
         int selectedVdd = _zEvkitComm.GetSelectedVdd();
         if (selectedVdd == 1)
         {
            VDD = 5.0;
         }
         else if (selectedVdd == 2)
         {
            VDD = 3.3;
         }
         else
         {
            VDD = 0.0;
         }
      }

      /// <summary>
      /// Start is ignored while the worker is busy. Cancel only clears the flag and shows a
      /// message; the worker stops at its next check of runCalibration.
      /// </summary>
      private void HandleCalibrationCommand(string action)
      {
         if (action == "Start") // Start command received
         {
            // runCalibration is set before RunWorkerAsync, so the worker's first checks see it as
            // true.
            if (!calibrator.IsBusy)
            {
               runCalibration = true;
               calibrator.RunWorkerAsync();
            }
            else
            {
               Console.WriteLine("Calibration bisy");
            }
         }
         else // Cancel command received
         {
            // No immediate stop happens here: DoCalibration throws at its next runCalibration
            // check and restores the registers in its catch block.
            UpdateAction("Calibration is being canceled...");
            runCalibration = false;
         }
      }

      /// <summary>
      /// BackgroundWorker raises this on the context that started the worker, normally the UI
      /// thread. It re-enables Start whether the run finished, failed or was canceled.
      /// </summary>
      private void Calibrator_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
      {
         UpdateStartCalibrationVisibility(true);
         runCalibration = false;
      }

      /// <summary>
      /// Each Update helper below writes one view-model property through a synchronous
      /// Dispatcher.Invoke. The worker therefore waits until the UI thread has applied the value.
      /// </summary>
      private void UpdateStartCalibrationVisibility(bool value)
      {
         Application.Current.Dispatcher.Invoke(new Action(delegate
         {
            ViewModel.StartCalibrationVisibility = value;
         }));
      }

      private void UpdateAction(string action)
      {
         Application.Current.Dispatcher.Invoke(new Action(delegate
         {
            ViewModel.CurrentAction = action;
         }));
      }

      /// <summary>
      /// Rounds to three decimals, away from zero at midpoints. 12.34567 is shown as 12.346.
      /// </summary>
      private void UpdateSinOffset(double value)
      {
         Application.Current.Dispatcher.Invoke(new Action(delegate
         {
            ViewModel.SinOffset = Math.Round(value, 3, MidpointRounding.AwayFromZero);
         }));
      }

      private void UpdateCosOffset(double value)
      {
         Application.Current.Dispatcher.Invoke(new Action(delegate
         {
            ViewModel.CosOffset = Math.Round(value, 3, MidpointRounding.AwayFromZero);
         }));
      }

      /// <summary>
      /// Shows the register magnitude with a sign from the polarity bits. Polarity 0 keeps the
      /// value positive, and any set bit makes it negative, so 20 with the polarity mask set is
      /// shown as -20.
      /// </summary>
      private void UpdateR1Offset(double value, UInt16 polarity)
      {
         Application.Current.Dispatcher.Invoke(new Action(delegate
         {
            ViewModel.R1Offset = (polarity == 0? 1: -1) * value;
         }));
      }

      private void UpdateR2Offset(double value, UInt16 polarity)
      {
         Application.Current.Dispatcher.Invoke(new Action(delegate
         {
            ViewModel.R2Offset = (polarity == 0 ? 1 : -1) * value;
         }));
      }

      /// <summary>
      /// Rounds to one decimal, so 402.25 is shown as 402.3.
      /// </summary>
      private void UpdatePointsPerPeriod(double value)
      {
         Application.Current.Dispatcher.Invoke(new Action(delegate
         {
            ViewModel.PointsPerPeriod = Math.Round(value, 1, MidpointRounding.AwayFromZero);
         }));
      }

      /// <summary>
      /// Captures data and asks the calibration service for the period, moving Samplerate to the
      /// next enum member until the period reaches 0.08. It also stops on reaching SAMPLERATE_1K6
      /// or on cancellation. Samplerate keeps the last rate tried, which the caller uses next.
      /// </summary>
      private void PeriodDetection(ref double periodTime, ref uint NumberOfSamplesToRead, ref double[] sin, ref double[] cos)
      {
         string action = "Detecting period length";
         
         // In 4-wire and analog I2C modes, the interfaces are closed and the IC is reset before
         // capturing. The matching re-initialization runs after the loop.
         if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
         {
            _zEvkitComm.CloseInterfaces();
            _zEvkitComm.ResetIC(_zEvkitComm.GetSelectedModule());
         }

         do
         {
            UpdateAction(action);
            Console.WriteLine($"Trying samplerate {Samplerate}");

            // The sin and cos arrays returned here are passed back to the caller through the ref
            // parameters.
            _calibrationService.ReadData(Samplerate, NumberOfSamplesToRead, out sin, out cos, triggerCh: triggerCh);

            // The comparison with 0.08 below treats anything shorter as not yet detected. A result
            // under that threshold moves to the next sample rate.
            periodTime = _calibrationService.GetPeriodTime(ref sin, Samplerate, false);

            // If period length is not yet detected, just increment the samplerate and restart the data collection
            if (periodTime >= 0.08)
            {
               Console.WriteLine($"Period Detected: {periodTime} | @ Samplerate {Samplerate}");
               break;
            }
            else
            {
               // Relies on the enum order. Once the incremented value reaches SAMPLERATE_1K6, the
               // loop ends with the last periodTime, even if it is below 0.08.
               Samplerate++;
               if (Samplerate >= ADC_SAMPLERATES.SAMPLERATE_1K6)
               {
                  break;
               }
               action += ".";
            }

            // Throwing here unwinds to the catch in DoCalibration, which restores the backups and
            // AGC state.
            if (!runCalibration)
            {
               throw new Exception("Calibration canceled!");
            }
         } while (runCalibration);

         // Re-initializes the interface that was closed before capturing. The last Initialize
         // argument is true for 4-wire and false for analog I2C, and 20 ms settle time follows.
         if (_zEvkitComm.GetIs4Wire())
         {
            _zEvkitComm.CloseInterfaces();
            _zEvkitComm.Initialize(_zEvkitComm.GetSelectedModule(), 0, _zEvkitComm.GetSelectedVdd(), false, true, true);
            System.Threading.Thread.Sleep(20);
         }
         else if (_zEvkitComm.GetIsAnalogI2c())
         {
            _zEvkitComm.CloseInterfaces();
            _zEvkitComm.Initialize(_zEvkitComm.GetSelectedModule(), 0, _zEvkitComm.GetSelectedVdd(), false, true, false);
            System.Threading.Thread.Sleep(20);
         }
      }

      /// <summary>
      /// Starts at 100K with 5000 samples and returns the detected period. It also gives a sample
      /// count of (Periods + 1.6) periods at the final rate. While that count would reach 5000, it
      /// moves to the next rate. It stops past SAMPLERATE_1K6 or throws on cancellation.
      /// </summary>
      private double PeriodDetectionNew(out uint samplesToRequest, out ADC_SAMPLERATES sampleRate)
      {
         Console.WriteLine($"PeriodDetectionNew starting");

         // Converts each rate enum to samples per second for the sample count formula. A rate
         // missing from this table would throw KeyNotFoundException at the lookup.
         Dictionary<ADC_SAMPLERATES, int> SamplerateInt = new Dictionary<ADC_SAMPLERATES, int>
         {
            {ADC_SAMPLERATES.SAMPLERATE_8M, 8000000 },
            {ADC_SAMPLERATES.SAMPLERATE_4M, 4000000 },
            {ADC_SAMPLERATES.SAMPLERATE_2M, 2000000 },
            {ADC_SAMPLERATES.SAMPLERATE_1M6, 1600000 },
            {ADC_SAMPLERATES.SAMPLERATE_1M, 1000000 },
            {ADC_SAMPLERATES.SAMPLERATE_800K, 800000 },
            {ADC_SAMPLERATES.SAMPLERATE_500K, 500000 },
            {ADC_SAMPLERATES.SAMPLERATE_400K, 400000 },
            {ADC_SAMPLERATES.SAMPLERATE_320K, 320000 },
            {ADC_SAMPLERATES.SAMPLERATE_250K, 250000 },
            {ADC_SAMPLERATES.SAMPLERATE_200K, 200000 },
            {ADC_SAMPLERATES.SAMPLERATE_160K, 160000 },
            {ADC_SAMPLERATES.SAMPLERATE_125K, 125000 },
            {ADC_SAMPLERATES.SAMPLERATE_100K, 100000 },
            {ADC_SAMPLERATES.SAMPLERATE_80K, 80000 },
            {ADC_SAMPLERATES.SAMPLERATE_64K, 64000 },
            {ADC_SAMPLERATES.SAMPLERATE_62K5, 62500 },
            {ADC_SAMPLERATES.SAMPLERATE_50K, 50000 },
            {ADC_SAMPLERATES.SAMPLERATE_40K, 40000 },
            {ADC_SAMPLERATES.SAMPLERATE_32K, 32000 },
            {ADC_SAMPLERATES.SAMPLERATE_31K25, 31250 },
            {ADC_SAMPLERATES.SAMPLERATE_25K, 25000 },
            {ADC_SAMPLERATES.SAMPLERATE_20K, 20000 },
            {ADC_SAMPLERATES.SAMPLERATE_16K, 16000 },
            {ADC_SAMPLERATES.SAMPLERATE_15K625, 15625 },
            {ADC_SAMPLERATES.SAMPLERATE_12K8, 12800 },
            {ADC_SAMPLERATES.SAMPLERATE_12K5, 12500 },
            {ADC_SAMPLERATES.SAMPLERATE_10K, 10000 },
            {ADC_SAMPLERATES.SAMPLERATE_8K, 8000 },
            {ADC_SAMPLERATES.SAMPLERATE_6K4, 6400 },
            {ADC_SAMPLERATES.SAMPLERATE_6K25, 6250 },
            {ADC_SAMPLERATES.SAMPLERATE_5K, 5000 },
            {ADC_SAMPLERATES.SAMPLERATE_4K, 4000 },
            {ADC_SAMPLERATES.SAMPLERATE_3K2, 3200 },
            {ADC_SAMPLERATES.SAMPLERATE_3K125, 3125 },
            {ADC_SAMPLERATES.SAMPLERATE_2K56, 2560 },
            {ADC_SAMPLERATES.SAMPLERATE_2K5, 2500 },
            {ADC_SAMPLERATES.SAMPLERATE_2K, 2000 },
            {ADC_SAMPLERATES.SAMPLERATE_1K6, 1600 },
            {ADC_SAMPLERATES.SAMPLERATE_1K28, 1280 },
            {ADC_SAMPLERATES.SAMPLERATE_1K25, 1250 },
            {ADC_SAMPLERATES.SAMPLERATE_1K, 1000 },
            {ADC_SAMPLERATES.SAMPLERATE_800, 800 },
            {ADC_SAMPLERATES.SAMPLERATE_640, 640 },
            {ADC_SAMPLERATES.SAMPLERATE_625, 625 },
            {ADC_SAMPLERATES.SAMPLERATE_512, 512 },
            {ADC_SAMPLERATES.SAMPLERATE_500, 500 },
            {ADC_SAMPLERATES.SAMPLERATE_400, 400 }
         };

         Console.WriteLine($"ADC samplerates set");

         double periodTime = 0.0;

         double[] sin, cos;

         // 5000 is both the capture length and the ceiling that samplesToRequest must stay below.
         uint numberOfSamplesToRead = 5000;
         samplesToRequest = 5000;

         ADC_SAMPLERATES samplerate = ADC_SAMPLERATES.SAMPLERATE_100K;//setting to 100k - any sampling should be good to find the periodTime

         string action = "Detecting period length";
         do
         {
            UpdateAction(action);
            Console.WriteLine($"Trying samplerate {samplerate}");

            Console.WriteLine("->ReadData");
            _calibrationService.ReadData(samplerate, numberOfSamplesToRead, out sin, out cos, triggerCh: triggerCh);
            // This check sits between the capture and the period calculation, so a cancel during a
            // slow capture is honoured before any result is used.
            if (!runCalibration)
            {
               throw new Exception("Calibration canceled!");
            }

            Console.WriteLine("<-ReadData");

            Console.WriteLine("->GetPeriodTime");
            periodTime = _calibrationService.GetPeriodTime(ref sin, samplerate, false);
            Console.WriteLine("<-GetPeriodTime");

            // If period length is not yet detected, just increment the samplerate and restart the data collection
            if (periodTime >= 0.08)
            {
               // The period is treated as milliseconds, since the rate is divided by 1000 to give
               // samples per ms. With Periods 4, a 10 ms period and 100K: 5.6 × 10 × 100 = 5600,
               // which is at least 5000, so the next rate is tried.
               samplesToRequest = (uint)((ViewModel.Periods+1.6) * periodTime * SamplerateInt[samplerate] / 1000);
               Console.WriteLine($"SamplesToRequest = {ViewModel.Periods + 1.6} periods * {periodTime}ms period time * {SamplerateInt[samplerate] / 1000} samples per ms");
               Console.WriteLine($"SamplesToRequest: {samplesToRequest}");
               if (samplesToRequest >= 5000)
               {
                  samplerate++;
                  action += ".";
               }
               else
               {
                  Console.WriteLine($"Period Detected: {periodTime} | @ Samplerate {samplerate}");
                  break;
               }
            }
            else
            {
               // Unlike PeriodDetection, the loop ends only once the rate has moved past
               // SAMPLERATE_1K6, so 1K6 itself is still tried.
               samplerate++;
               if (samplerate > ADC_SAMPLERATES.SAMPLERATE_1K6)
               {
                  break;
               }
               action += ".";
            }

            if (!runCalibration)
            {
               throw new Exception("Calibration canceled!");
            }
         } while (runCalibration);

         // sampleRate and samplesToRequest are only assigned here and at entry, so the caller gets
         // the last rate tried even when no period was found.
         sampleRate = samplerate;

         return periodTime;
      }

      /// <summary>
      /// Uses whole periods between rising zero crossings of sin and integrates both signals over
      /// that span with the trapezoid rule. Returns false when fewer than two crossings exist in
      /// either order, or the span is empty. On false, both offsets stay 0.0.
      /// </summary>
      private bool TryEstimateDifferentialOffset(double[] sin, double[] cos, out double sinOffset, out double cosOffset)
      {
         sinOffset = 0.0;
         cosOffset = 0.0;

         double[] sin2 = sin;
         double[] cos2 = cos;

         // At least two crossings are needed to bound one full period.
         var crossings = FindRisingZeroCrossings(sin2);
         if (crossings.Count < 2)
         {
            // Fallback: reverse the sample order when no rising crossings were found
            sin2 = sin.Reverse().ToArray();
            cos2 = cos.Reverse().ToArray();
            crossings = FindRisingZeroCrossings(sin2);

            if (crossings.Count < 2)
            {
               return false;
            }
         }

         // Uses the requested number of periods, but no more than the crossings allow. With 5
         // crossings and Periods 8, it integrates 4 periods from crossings[0] to crossings[4].
         int elecPeriods = Math.Min((int)ViewModel.Periods, crossings.Count - 1);
         int startIdx = crossings[0];
         int endIdx = crossings[elecPeriods];
         int span = endIdx - startIdx;

         // A zero span would make angleStep divide by zero.
         if (span <= 0)
         {
            return false;
         }

         // With a span of 1600 samples over 4 periods, the view shows 400 points per period.
         UpdatePointsPerPeriod(span / (double)elecPeriods);
         UpdateAction("Calculating offset");

         // angleStep is 2π divided by the total span. The trapezoid sum below therefore covers 2π
         // across the whole window, and the result is then divided by 2π times the period count.
         double angleStep = 2.0 * Math.PI / span;
         double sinIntegral = 0.0;
         double cosIntegral = 0.0;

         for (int i = startIdx + 1; i <= endIdx; i++)
         {
            sinIntegral += (sin2[i - 1] + sin2[i]) * (0.5 * angleStep);
            cosIntegral += (cos2[i - 1] + cos2[i]) * (0.5 * angleStep);
         }

         sinOffset = sinIntegral / (2.0 * Math.PI * elecPeriods);
         cosOffset = cosIntegral / (2.0 * Math.PI * elecPeriods);

         return true;
      }

      /// <summary>
      /// Returns every index i where the previous sample is negative and sample i is zero or above.
      /// For {-1, 0, 2, -3, 1}, it returns 1 and 4.
      /// </summary>
      private List<int> FindRisingZeroCrossings(double[] data)
      {
         var crossings = new List<int>();

         for (int i = 1; i < data.Length; i++)
         {
            if (data[i - 1] < 0.0 && data[i] >= 0.0)
            {
               crossings.Add(i);
            }
         }

         return crossings;
      }

      /// <summary>
      /// Captures one differential buffer and turns it into one offset per channel. The method the
      /// offset comes from depends on the selected setup.
      /// </summary>
      void MeasureOffsets(out double r1Offset, out double r2Offset)
      {
         ReadDifferentialBuffer(out double[] sin, out double[] cos);

         // For a rotating target, max plus min is twice the midpoint of the swing. sin between -90
         // and 110 gives 20. An all-zero buffer gives exactly 0, which DoCalibration treats as a
         // finished channel.
         if (isMotorSetupSelected)
         {
            r1Offset = sin.Max() + sin.Min();
            r2Offset = cos.Max() + cos.Min();
         }
         else
         {
            r1Offset = 0.0;
            r2Offset = 0.0;
            // Static setup: plain mean over NumberOfSamplesToRead samples, which must match the
            // array length created in ReadDifferentialBuffer.
            for (int i = 0; i < NumberOfSamplesToRead; i++)
            {
               r1Offset += sin[i];
               r2Offset += cos[i];
            }
            r1Offset /= NumberOfSamplesToRead;
            r2Offset /= NumberOfSamplesToRead;
         }
      }

      /// <summary>
      /// Captures NumberOfSamplesToRead differential samples at Samplerate and returns sin and cos
      /// as differences of the two ADCs' values after RawToMv. Both arrays stay all-zero when the
      /// read returns nothing or too few columns. The ADC is always returned to non-differential
      /// mode, and the interface is re-initialized.
      /// </summary>
      void ReadDifferentialBuffer(out double[] sin, out double[] cos)
      {
         // The interface is closed and the IC reset before differential capture in 4-wire and
         // analog I2C modes, followed by 30 ms to settle.
         if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
         {
            _zEvkitComm.CloseInterfaces();
            _zEvkitComm.ResetIC(_zEvkitComm.GetSelectedModule());
            System.Threading.Thread.Sleep(30);
         }
         // The ADC is stopped before differential mode is started, with short pauses between
         // steps.
         _zEvkitComm.StopADC();
         System.Threading.Thread.Sleep(5);

         // Differential mode must be running before the trigger. The wait below then lets at least
         // 32 samples arrive, giving up after 1000 yields and reading regardless.
         _zEvkitComm.DIFF_StartADC(false, true, false);
         System.Threading.Thread.Sleep(5);
         _zEvkitComm.TriggerADC(Samplerate, NumberOfSamplesToRead, triggerCh);
         int loopcounter = 0;
         while (_zEvkitComm.DIFF_GetSampleIndex() < 32 && loopcounter++ < 1000) Thread.Sleep(0);
         UpdateAction("Reading data");
         // Rows 0 and 1 hold sin and cos of ADC1, and rows 2 and 3 hold sin and cos of ADC0. Row 0
         // minus row 2 gives sin, and row 1 minus row 3 gives cos.
         ushort[,] result = _zEvkitComm.DIFF_ReadADC_ALL(NumberOfSamplesToRead);

         int length = (int)NumberOfSamplesToRead;
         // Store values for IPS2(AMR + AMR) to display
         sin = new double[length];
         cos = new double[length];
         // Arrays are sized before the check, so callers always get NumberOfSamplesToRead elements
         // even on a failed read.
         if (result != null && result.GetLength(1) >= length)
         {
            for (int i = 0; i < length; i++)
            {
               double valSinAdc1 = _calibrationService.RawToMv((short)result[0, i]);
               double valCosAdc1 = _calibrationService.RawToMv((short)result[1, i]);
               double valSinAdc0 = _calibrationService.RawToMv((short)result[2, i]);
               double valCosAdc0 = _calibrationService.RawToMv((short)result[3, i]);

               // Store differential signal maninting the polarity (polarity is inverted for the second measurement, but that's fixed by the way the measurements are conducted)
               sin[i] = (valSinAdc1 - valSinAdc0);
               cos[i] = (valCosAdc1 - valCosAdc0);
            }
         }

         // Reset the acquisiton to exit differential mode
         _zEvkitComm.TriggerADC(Samplerate, NumberOfSamplesToRead, ADC_TRIGGER_MODES.ADC_TRIGGER_MODE_NONE);
         // The second trigger with mode NONE and the stop end the differential acquisition before
         // the interface is re-initialized.
         _zEvkitComm.StopADC();
         // The same 4-wire or analog I2C re-initialization as in PeriodDetection, with 30 ms
         // settle time.
         if (_zEvkitComm.GetIs4Wire())
         {
            _zEvkitComm.CloseInterfaces();
            _zEvkitComm.Initialize(_zEvkitComm.GetSelectedModule(), 0, _zEvkitComm.GetSelectedVdd(), false, true, true);
            System.Threading.Thread.Sleep(30);
         }
         else if (_zEvkitComm.GetIsAnalogI2c())
         {
            _zEvkitComm.CloseInterfaces();
            _zEvkitComm.Initialize(_zEvkitComm.GetSelectedModule(), 0, _zEvkitComm.GetSelectedVdd(), false, true, false);
            System.Threading.Thread.Sleep(30);
         }
      }

      /// <summary>
      /// Formats one comma-separated line with step, measured R1 and R2 offsets, R1 value, R1 sign,
      /// R2 value and R2 sign. Polarity 0 is written as "+", and any other value as "-".
      /// </summary>
      void LogSarIteration(string filePath, string step, double r1Offset, double r2Offset, UInt16 r1OffsetValue, UInt16 r1OffsetPolarity, UInt16 r2OffsetValue, UInt16 r2OffsetPolarity)
      {
         string r1Sign = r1OffsetPolarity == 0 ? "+" : "-";
         string r2Sign = r2OffsetPolarity == 0 ? "+" : "-";
         string line = string.Format("{0},{1},{2},{3},{4},{5},{6}", step, r1Offset, r2Offset, r1OffsetValue, r1Sign, r2OffsetValue, r2Sign);
         AppendSarLogLine(filePath, line);
      }

      /// <summary>
      /// Opens the file in append mode for each line and flushes before closing.
      /// FileShare.ReadWrite lets other readers keep the file open, and failures are swallowed so
      /// they cannot interrupt calibration.
      /// </summary>
      void AppendSarLogLine(string filePath, string line)
      {
         lock (_sarLogLock)
         {
            FileStream fs = null;
            try
            {
               // FileMode.Append creates the file when it is missing. The StreamWriter is not
               // disposed, and the stream is closed in finally instead.
               fs = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
               StreamWriter sw = new StreamWriter(fs);
               sw.WriteLine(line);
               sw.Flush();
            }
            catch
            {
               // Ignore logging failures to avoid impacting wizard flow.
            }
            finally
            {
               if (fs != null)
               {
                  fs.Close();
               }
            }
         }
      }


      #endregion Utilities

      #region O/8 calibration

      /// <summary>
      /// Worker body. It prepares the interface and AGC, optionally sets the TX current, and
      /// detects the period for the motor setup. It then backs up the four offset registers, picks
      /// polarity from a zero-correction measurement and runs the SAR search with a final +1 trial.
      /// Results go to memory through UpdateRegisters. Any exception is handled as a cancellation,
      /// which restores the backups. AGC and the ADC are restored on every path.
      /// </summary>
      private void DoCalibration(object sender, DoWorkEventArgs e)
      {
         // For analog I2C, the module, I2C address and speed are loaded from settings, and the kit
         // is initialized before any register access.
         if (_zEvkitComm.GetIsAnalogI2c())
         {
            moduleSelect = _communicationService.ConnectedDevice.Module;
            I2CAddress = moduleSelect == 0 ? _settingsService.CurrentSettings.UserSettings.CommSettings.I2CAddress : _settingsService.CurrentSettings.UserSettings.CommSettings.I2CAddress2;
            I2CSpeed = _settingsService.CurrentSettings.UserSettings.CommSettings.I2CSpeed;
            _zEvkitComm.Initialize(moduleSelect, 0, _zEvkitComm.GetSelectedVdd(), false, true, _zEvkitComm.GetIs4Wire());
         }

         double[] sin, cos;
         double r1Offset, r2Offset, periodTime = 0;

         int result;
         bool writeSucceeded = false;
         UInt16 R1OffsetCurrentValue, R1OffsetPolarity, R2OffsetCurrentValue, R2OffsetPolarity;

         // backupsRead guards the restore in the catch block, so registers are only written back
         // once all four backups have been read.
         bool r1CalInProgress = false, r2CalInProgress = false, backupsRead = false;
         R1OffsetCurrentValue = 0;
         R2OffsetCurrentValue = 0;
         R1OffsetPolarity = 0;
         R2OffsetPolarity = 0;

         // Only the motor setup checks AGC. The static setup instead asks the user to remove the
         // target and waits on that message.
         if (isMotorSetupSelected)
         {
            wasAgcOn = false;
            // When bit 0x200 of the AGC control register in space 1 is clear, AGC counts as on. It
            // is then switched off via two events, each followed by 200 ms.
            if ((_zEvkitComm.ReadRegister(1, IpsVariables["AGCControlSRB(SysConf1)"].Value, out _) & 0x200) == 0)
            {
               wasAgcOn = true;

               Console.WriteLine("Gain Offset - Agc is on - Set to OFF");
               _eventAggregator.GetEvent<WizardSetOffAGCEvent>().Publish(true);
               Thread.Sleep(200);
               _eventAggregator.GetEvent<GainOffsetSetOffAGC>().Publish(true);
               Thread.Sleep(200);

               // Copies the low 7 bits of the SFR master gain into the SRB master gain and keeps
               // its upper bits. SRB 0x1A05 with SFR low bits 0x33 becomes 0x1A33.
               var MasterGainSFRValue = _zEvkitComm.ReadRegister(2, IpsVariables["MasterGainSFR"].Value, out _) & 0x7F;
               var MasterGainSRBValue = (uint)((_zEvkitComm.ReadRegister(1, IpsVariables["MasterGainSRB"].Value, out _) & ~(UInt64)0x7F) | MasterGainSFRValue);

               _zEvkitComm.WriteRegister(1, IpsVariables["MasterGainSRB"].Value, MasterGainSRBValue);

               Console.WriteLine("AGC has been turned off");
            }
            else
            {
               Console.WriteLine("AGC is off");
            }
         }
         else
         {
            _messageService.ShowInformation("Please remove the target from the sensor and click OK", SeverityEnum.Info);

         }



         r1Offset = 0.0;
         r2Offset = 0.0;

         UpdateStartCalibrationVisibility(false);

         GetVDD();

         double ClippingOutput = VDD == 5.0 ? _calibrationService.ClippingOutput5v0 : _calibrationService.ClippingOutput3v3;

         // These shared fields are reset on each run, so a previous run's detected rate and length
         // do not carry over.
         Samplerate = _calibrationService.MaxSamplerate;
         NumberOfSamplesToRead = 500;
         try
         {
            Console.WriteLine($"Start of calibration");
            UpdateAction("Calibration started");

            // Offers to set the TX current field when the calibration service reports it unset.
            // The same value goes into the NVM or FTP register and the SRB register.
            if (!_calibrationService.TXCurrentCalibrated)
            {// check if Tx current was written in this session
               if (_dialogService.ShowMessageBox("The TX Current was not configured yet.\nSet to initial value of 1mA?", "TX Current not configured", DialogMessageBoxButton.OKCancel) == DialogMessageBoxResult.OK)
               {
                  // Merged into the TX current field of each register through TXCurrentBitMask.
                  // For a mask of 0x00FF, 0x1234 would become 0x12DF.
                  const uint calibrationValue = 0xDF;
                  try
                  {
                     // The first memory type named NVM or FTP in list order is used. The in-memory
                     // value always changes, but the device is written only in 4-wire or analog
                     // I2C mode.
                     var memoryType = _boardMemoryService.ReadFileMemoryTypes.FirstOrDefault(mem => mem.Name == "NVM" || mem.Name == "FTP");
                     if (memoryType != null)
                     {
                        var register = memoryType.Registers.FirstOrDefault(reg => reg.Address == txCurrentAddressNVM);
                        if (register != null)
                        {
                           UInt16 val = Convert.ToUInt16(register.Value, 16);
                           val &= (UInt16)(~_calibrationService.TXCurrentBitMask);
                           val |= (UInt16)(calibrationValue & _calibrationService.TXCurrentBitMask);

                           register.Value = val.ToString("X4");

                           // MemoryValue is set only after a successful write, so it mirrors what
                           // the device holds.
                           if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
                           {
                              if (_zEvkitComm.WriteRegister(0, (uint)txCurrentAddressNVM, val))
                              {
                                 register.MemoryValue = register.Value;
                              }
                           }
                        }
                     }

                     // The SRB copy is written to the device in every interface mode.
                     var memoryTypeSRB = _boardMemoryService.ReadFileMemoryTypes.FirstOrDefault(mem => mem.Name == "SRB");
                     if (memoryTypeSRB != null)
                     {
                        var registerSRB = memoryTypeSRB.Registers.FirstOrDefault(reg => reg.Address == txCurrentAddressSRB);
                        if (registerSRB != null)
                        {
                           UInt16 valSRB = Convert.ToUInt16(registerSRB.Value, 16);
                           valSRB &= (UInt16)(~_calibrationService.TXCurrentBitMask);
                           valSRB |= (UInt16)(calibrationValue & _calibrationService.TXCurrentBitMask);

                           registerSRB.Value = valSRB.ToString("X4");

                           if (_zEvkitComm.WriteRegister(1, (uint)txCurrentAddressSRB, valSRB))
                           {
                              registerSRB.MemoryValue = registerSRB.Value;
                           }
                        }
                     }

                     // The flag is set and the read event published even when no register matched.
                     // The empty catch means TX current failures never stop the offset
                     // calibration.
                     _calibrationService.TxCurrentNotWritten = true;
                     _eventAggregator.GetEvent<ReadClickEvent>().Publish(1);
                  }
                  catch { }
               }
            }
            // Differential mode starts here before the rotation check reads data.
            _zEvkitComm.DIFF_StartADC(false, true, false);

            // Motor setup only: a rotation check, period detection and a dummy differential read
            // before any offset work. The static setup skips to the cancel check with periodTime
            // still 0.
            if (isMotorSetupSelected)
            {
               UpdateAction("Target rotation check");
               _calibrationService.ReadData(Samplerate, NumberOfSamplesToRead, out sin, out cos, triggerCh: triggerCh);
               // A failed rotation check only shows a message. Calibration continues, and period
               // detection decides whether the run can go on.
               if (!_calibrationService.DetectTargetRotation(ref sin))
               {
                  _messageService.ShowInformation("Please make sure that the target is rotating at a constant speed and click OK", SeverityEnum.Info);
                  UpdateAction("Target rotation check failed");
               }
               // Samplerate may have advanced inside PeriodDetection. The dummy trigger and read
               // below use that rate.
               PeriodDetection(ref periodTime, ref NumberOfSamplesToRead, ref sin, ref cos);

               // set differential feature adn dumby read to adjust buffer
               _zEvkitComm.DIFF_TriggerADC(Samplerate, NumberOfSamplesToRead, triggerCh);
               Thread.Sleep(30);
               // Waits for at least 32 samples or 1000 yields, as in ReadDifferentialBuffer, and
               // discards the data read.
               int loopCounter = 0;
               while (_zEvkitComm.DIFF_GetSampleIndex() < 32 && loopCounter++ < 1000) Thread.Sleep(0);
               _zEvkitComm.DIFF_ReadADC_ALL(NumberOfSamplesToRead);
               if (!runCalibration)
               {
                  throw new Exception("Calibration canceled!");
               }
            }

            if (!runCalibration)
            {
               UpdateAction("Calibration canceled");
               Console.WriteLine($"Calibration canceled");
               throw new Exception("Calibration canceled!");
            }

            // Any positive period passes. This includes one below 0.08 that PeriodDetection
            // returned after reaching its sample-rate limit.
            if (periodTime > 0.0 || !isMotorSetupSelected)
            {// Calibration is not canceled during target rotation check
               if (isMotorSetupSelected)
               {
                  Console.WriteLine($"Period to Samplerate calculation");
               }
               double pointsPerPeriod = 0;

               if (isMotorSetupSelected)
               {
                  // PeriodToSamplerate updates Samplerate, pointsPerPeriod and
                  // NumberOfSamplesToRead by reference. Its bool result reuses writeSucceeded, and
                  // false leads to the out-of-range message.
                  writeSucceeded = _calibrationService.PeriodToSamplerate(_calibrationService.Periods, (uint)ViewModel.PointsPerPeriod, periodTime, ref Samplerate, ref pointsPerPeriod, ref NumberOfSamplesToRead);
               }
               else
               {
                  writeSucceeded = true;
               }

               // In the static setup, pointsPerPeriod is still 0 here, and the view shows 0.
               if (writeSucceeded) // Sampling rate detection is successfull
               {
                  Console.WriteLine($"Samplerate: {Samplerate} | Timespan: {periodTime * _calibrationService.Periods} | Points per period: {Math.Round(pointsPerPeriod, 0, MidpointRounding.AwayFromZero)} | Points to read: {NumberOfSamplesToRead}");

                  UpdatePointsPerPeriod(pointsPerPeriod);

                  // The four backups are read in sequence, each only when the previous read
                  // returned result 0. A single failure skips the rest and ends in "Memory read
                  // failed".
                  UpdateAction("Register backup");
                  //backup
                  R1OffsetNVMBackup = (UInt16)_zEvkitComm.ReadRegister(0, R1OffsetAddressNVM, out result);
                  if (result == 0)
                  {
                     R1OffsetSRBBackup = (UInt16)_zEvkitComm.ReadRegister(1, R1OffsetAddressSRB, out result);
                  }
                  if (result == 0)
                  {
                     R2OffsetNVMBackup = (UInt16)_zEvkitComm.ReadRegister(0, R2OffsetAddressNVM, out result);
                  }
                  if (result == 0)
                  {
                     R2OffsetSRBBackup = (UInt16)_zEvkitComm.ReadRegister(1, R2OffsetAddressSRB, out result);
                  }
                  // Both channels start as searchable. backupsRead is set only here, after all
                  // four reads succeeded.
                  if (result == 0)
                  {
                     r1CalInProgress = true;
                     r2CalInProgress = true;
                     backupsRead = true;

                     // Both fields start at OffsetMinValue with positive polarity.
                     UpdateAction("Initializing the Offset registers");
                     // set the initial offset value
                     R1OffsetCurrentValue = _calibrationService.OffsetMinValue;
                     R2OffsetCurrentValue = _calibrationService.OffsetMinValue;
                     UpdateR1Offset(R1OffsetCurrentValue, R1OffsetPolarity);
                     UpdateR2Offset(R2OffsetCurrentValue, R2OffsetPolarity);

                     // 4-wire and analog I2C modes write the NVM register (space 0), and other
                     // modes write SRB (space 1). Bits outside OffsetCombinedBitMask come from the
                     // backup.
                     if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
                     {
                        writeSucceeded = _zEvkitComm.WriteRegister(0, R1OffsetAddressNVM, R1OffsetNVMBackup & (uint)~OffsetCombinedBitMask | R1OffsetCurrentValue | R1OffsetPolarity);
                     }
                     else
                     {
                        writeSucceeded = _zEvkitComm.WriteRegister(1, R1OffsetAddressSRB, R1OffsetSRBBackup & (uint)~OffsetCombinedBitMask | R1OffsetCurrentValue | R1OffsetPolarity);
                     }

                     if (writeSucceeded)
                     {
                        if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
                        {
                           writeSucceeded = _zEvkitComm.WriteRegister(0, R2OffsetAddressNVM, R2OffsetNVMBackup & (uint)~OffsetCombinedBitMask | R2OffsetCurrentValue | R2OffsetPolarity);
                        }
                        else
                        {
                           writeSucceeded = _zEvkitComm.WriteRegister(1, R2OffsetAddressSRB, R2OffsetSRBBackup & (uint)~OffsetCombinedBitMask | R2OffsetCurrentValue | R2OffsetPolarity);
                        }
                     }

                     // The R2 write is attempted only when the R1 write succeeded, so this flag
                     // covers both initial writes.
                     if (writeSucceeded) // Initialization of the Offset registers was successfull
                     {
                        // Read sin and cos offset values
                        UpdateAction("Reading data ");
                        UpdateAction("Offset Calculation");
                        // A measured offset of exactly 0, which also comes from an empty capture,
                        // marks that channel as finished. The search then leaves it alone.
                        MeasureOffsets(out r1Offset, out r2Offset);
                        // Detect if measurement results in satured measurement result and don't optimize matching polarity then negative or positive saturation level is reached.
                        if (r1Offset == 0)
                        {
                           r1CalInProgress = false;
                           Console.WriteLine($"R1 offset calibration FINISHED");
                        }
                        if (r2Offset == 0)
                        {
                           r2CalInProgress = false;
                           Console.WriteLine($"R2 offset calibration FINISHED");
                        }

                        Console.WriteLine($"## Offset calibration with SAR method started ##");
                        Console.WriteLine($"Setting R1 calibration value to 0");
                        // Both fields are cleared with the backup bits kept. The measurement that
                        // follows shows the uncorrected offset whose sign chooses the polarity.
                        // Only the last of these two writes sets writeSucceeded.
                        if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
                        {
                           writeSucceeded = _zEvkitComm.WriteRegister(0, R1OffsetAddressNVM, R1OffsetNVMBackup & (uint)~OffsetCombinedBitMask | 0x00 | 0x00);
                        }
                        else
                        {
                           writeSucceeded = _zEvkitComm.WriteRegister(1, R1OffsetAddressSRB, R1OffsetSRBBackup & (uint)~OffsetCombinedBitMask | 0x00 | 0x00);
                        }

                        Console.WriteLine($"Setting R2 calibration value to 0");
                        if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
                        {
                           writeSucceeded = _zEvkitComm.WriteRegister(0, R2OffsetAddressNVM, R2OffsetNVMBackup & (uint)~OffsetCombinedBitMask | 0x00 | 0x00);
                        }
                        else
                        {
                           writeSucceeded = _zEvkitComm.WriteRegister(1, R2OffsetAddressSRB, R2OffsetSRBBackup & (uint)~OffsetCombinedBitMask | 0x00 | 0x00);
                        }

                        UpdateAction("Reading data ");

                        UpdateAction("Offset Calculation");

                        // A zero reading here also stops the channel, even if the first
                        // measurement was non-zero.
                        MeasureOffsets(out r1Offset, out r2Offset);

                        if (r1Offset == 0)
                        {
                           r1CalInProgress = false;
                        }
                        if (r2Offset == 0)
                        {
                           r2CalInProgress = false;
                        }

                        Console.WriteLine($"R1 Offset: {r1Offset}");
                        Console.WriteLine($"R2 Offset: {r2Offset}");
                        UpdateR1Offset(0, 0);
                        UpdateR2Offset(0, 0);
                        UpdateSinOffset(r1Offset);
                        UpdateCosOffset(r2Offset);
                        UpdateGraph(r1Offset, r2Offset);

                        // Polarity stays 0, meaning positive, unless the uncorrected offset is
                        // negative. It does not change for the rest of the search.
                        if (r1Offset < 0)
                        {
                           // The polarity bit of the device's offset field. The magnitude below it
                           // ranges from 0 to OffsetMaxValue, which bounds the step table and the cap.
                           R1OffsetPolarity = OffsetPolarityBitMask; // set polarity to negative
                        }
                        if (r2Offset < 0)
                        {
                           R2OffsetPolarity = OffsetPolarityBitMask; // set polarity to negative
                        }
                        Console.WriteLine($"R1 calibration polarity: {R1OffsetPolarity}");
                        Console.WriteLine($"R2 calibration polarity: {R2OffsetPolarity}");

                        // Successive-approximation steps go from the top bit down. In the loop, a
                        // step is added, the residual is measured, and the step is removed again
                        // if the residual changed sign relative to the chosen polarity. The loop
                        // leaves at i == inc.Length - 1, so only the steps from the field's top
                        // magnitude step, (OffsetMaxValue + 1) / 2, down to 2 run here. The final
                        // step of 1 is then tried as a +1 in the last optimization.
                        UInt16[] inc = new UInt16[] { 64, 32, 16, 8, 4, 2, 1 }.Where(step => step <= (OffsetMaxValue + 1) / 2).ToArray();
                        // Before the first step, R1OffsetCurrentValue and R2OffsetCurrentValue
                        // still hold OffsetMinValue, so the first write is OffsetMinValue +
                        // inc[0]. With OffsetMaxValue 127, all seven steps qualify, and the loop
                        // runs 64 down to 2. With 63, the table starts at 32.
                        int i = 0;
                        do
                        {
                           // Only channels still in progress get a step added and written.
                           // Finished channels keep their last written value.
                           if (r1CalInProgress) // by this yet we search for the correct register vlaue
                           {
                              R1OffsetCurrentValue += inc[i];

                              if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
                              {
                                 writeSucceeded = _zEvkitComm.WriteRegister(0, R1OffsetAddressNVM, R1OffsetNVMBackup & (uint)~OffsetCombinedBitMask | R1OffsetCurrentValue | R1OffsetPolarity);
                              }
                              else
                              {
                                 writeSucceeded = _zEvkitComm.WriteRegister(1, R1OffsetAddressSRB, R1OffsetSRBBackup & (uint)~OffsetCombinedBitMask | R1OffsetCurrentValue | R1OffsetPolarity);
                              }
                           }
                           if (r2CalInProgress)
                           {
                              R2OffsetCurrentValue += inc[i];

                              if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
                              {
                                 writeSucceeded = _zEvkitComm.WriteRegister(0, R2OffsetAddressNVM, R2OffsetNVMBackup & (uint)~OffsetCombinedBitMask | R2OffsetCurrentValue | R2OffsetPolarity);
                              }
                              else
                              {
                                 writeSucceeded = _zEvkitComm.WriteRegister(1, R2OffsetAddressSRB, R2OffsetSRBBackup & (uint)~OffsetCombinedBitMask | R2OffsetCurrentValue | R2OffsetPolarity);
                              }
                           }
                           //read sin and cos offset values
                           UpdateAction("Reading data ");
                           UpdateAction("Offset Calculation");
                           // Both channels are measured together after both writes, so one capture
                           // serves the decisions for both.
                           MeasureOffsets(out r1Offset, out r2Offset);
                           if (r1CalInProgress)
                           {
                              Console.WriteLine($"R1 calibration value: {R1OffsetCurrentValue}");
                              Console.WriteLine($"R1 offset: {r1Offset}");
                              UpdateR1Offset(R1OffsetCurrentValue, R1OffsetPolarity);
                           }
                           if (r2CalInProgress)
                           {
                              Console.WriteLine($"R2 calibration value: {R2OffsetCurrentValue}");
                              Console.WriteLine($"R2 offset: {r2Offset}");
                              UpdateR2Offset(R2OffsetCurrentValue, R2OffsetPolarity);
                           }
                           UpdateSinOffset(r1Offset);
                           UpdateCosOffset(r2Offset);
                           UpdateGraph(r1Offset, r2Offset);
                           // With positive polarity, a negative residual after adding a step
                           // removes that step. With negative polarity, a positive residual
                           // removes it. For example, polarity 0 with residual -5 after +64 drops
                           // back, and residual +3 keeps it.
                           if (r1CalInProgress)
                           {
                              if (R1OffsetPolarity == 0 && r1Offset < 0)
                              {
                                 R1OffsetCurrentValue -= inc[i];
                              }
                              if (R1OffsetPolarity == OffsetPolarityBitMask && r1Offset > 0)
                              {
                                 R1OffsetCurrentValue -= inc[i];
                              }
                           }
                           if (r2CalInProgress)
                           {
                              if (R2OffsetPolarity == 0 && r2Offset < 0)
                              {
                                 R2OffsetCurrentValue -= inc[i];
                              }
                              if (R2OffsetPolarity == OffsetPolarityBitMask && r2Offset > 0)
                              {
                                 R2OffsetCurrentValue -= inc[i];
                              }
                           }
                           i++;

                           // After the last step above 1, this final block writes both chosen
                           // values and measures them. It then tries +1 on each field and keeps it
                           // only when the absolute offset did not grow. Then it leaves the loop.
                           if (i == inc.Length - 1)
                           {
                              r1CalInProgress = false;
                              r2CalInProgress = false;

                              // The final values are written for both channels, even one stopped
                              // earlier by a zero reading. writeSucceeded holds only the result of
                              // the last write.
                              if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
                              {
                                 writeSucceeded = _zEvkitComm.WriteRegister(0, R1OffsetAddressNVM, R1OffsetNVMBackup & (uint)~OffsetCombinedBitMask | R1OffsetCurrentValue | R1OffsetPolarity);
                              }
                              else
                              {
                                 writeSucceeded = _zEvkitComm.WriteRegister(1, R1OffsetAddressSRB, R1OffsetSRBBackup & (uint)~OffsetCombinedBitMask | R1OffsetCurrentValue | R1OffsetPolarity);
                              }

                              if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
                              {
                                 writeSucceeded = _zEvkitComm.WriteRegister(0, R2OffsetAddressNVM, R2OffsetNVMBackup & (uint)~OffsetCombinedBitMask | R2OffsetCurrentValue | R2OffsetPolarity);
                              }
                              else
                              {
                                 writeSucceeded = _zEvkitComm.WriteRegister(1, R2OffsetAddressSRB, R2OffsetSRBBackup & (uint)~OffsetCombinedBitMask | R2OffsetCurrentValue | R2OffsetPolarity);
                              }

                              //read sin and cos offset values
                              UpdateAction("Reading data ");

                              UpdateAction("Offset Calculation");

                              MeasureOffsets(out r1Offset, out r2Offset);

                              UpdateR1Offset(R1OffsetCurrentValue, R1OffsetPolarity);
                              UpdateR2Offset(R2OffsetCurrentValue, R2OffsetPolarity);
                              UpdateSinOffset(r1Offset);
                              UpdateCosOffset(r2Offset);
                              UpdateGraph(r1Offset, r2Offset);

                              //last optimization
                              double r1OffsetOld = r1Offset;
                              double r2OffsetOld = r2Offset;
                              // The pre-trial offsets and values are kept for comparison. A
                              // channel is reverted only when its new absolute offset is strictly
                              // larger, so equal results keep the +1.
                              UInt16 R1OffsetOldCurrentValue = R1OffsetCurrentValue;
                              UInt16 R2OffsetOldCurrentValue = R2OffsetCurrentValue;

                              // Incrementing is skipped at OffsetMaxValue so the magnitude cannot
                              // carry into the polarity bit.
                              if (R1OffsetCurrentValue != OffsetMaxValue)
                              {
                                 R1OffsetCurrentValue++;
                              }

                              if (R2OffsetCurrentValue != OffsetMaxValue)
                              {
                                 R2OffsetCurrentValue++;
                              }

                              if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
                              {
                                 writeSucceeded = _zEvkitComm.WriteRegister(0, R1OffsetAddressNVM, R1OffsetNVMBackup & (uint)~OffsetCombinedBitMask | R1OffsetCurrentValue | R1OffsetPolarity);
                              }
                              else
                              {
                                 writeSucceeded = _zEvkitComm.WriteRegister(1, R1OffsetAddressSRB, R1OffsetSRBBackup & (uint)~OffsetCombinedBitMask | R1OffsetCurrentValue | R1OffsetPolarity);
                              }

                              if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
                              {
                                 writeSucceeded = _zEvkitComm.WriteRegister(0, R2OffsetAddressNVM, R2OffsetNVMBackup & (uint)~OffsetCombinedBitMask | R2OffsetCurrentValue | R2OffsetPolarity);
                              }
                              else
                              {
                                 writeSucceeded = _zEvkitComm.WriteRegister(1, R2OffsetAddressSRB, R2OffsetSRBBackup & (uint)~OffsetCombinedBitMask | R2OffsetCurrentValue | R2OffsetPolarity);
                              }
                              //read sin and cos offset values
                              UpdateAction("Reading data ");

                              UpdateAction("Offset Calculation");

                              MeasureOffsets(out r1Offset, out r2Offset);
                              UpdateR1Offset(R1OffsetCurrentValue, R1OffsetPolarity);
                              UpdateR2Offset(R2OffsetCurrentValue, R2OffsetPolarity);
                              UpdateSinOffset(r1Offset);
                              UpdateCosOffset(r2Offset);
                              UpdateGraph(r1Offset, r2Offset);

                              Console.WriteLine($"# Last optimization #");
                              // For example, r1 of 0.8 before and -0.3 after keeps the increment,
                              // while 0.8 before and 1.1 after restores the old value.
                              if (Math.Abs(r1Offset) > Math.Abs(r1OffsetOld))
                              {
                                 R1OffsetCurrentValue = R1OffsetOldCurrentValue;
                              }
                              if (Math.Abs(r2Offset) > Math.Abs(r2OffsetOld))
                              {
                                 R2OffsetCurrentValue = R2OffsetOldCurrentValue;
                              }

                              // The chosen values are written again, so the device matches the
                              // kept values whether or not a channel was reverted.
                              if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
                              {
                                 writeSucceeded = _zEvkitComm.WriteRegister(0, R1OffsetAddressNVM, R1OffsetNVMBackup & (uint)~OffsetCombinedBitMask | R1OffsetCurrentValue | R1OffsetPolarity);
                              }
                              else
                              {
                                 writeSucceeded = _zEvkitComm.WriteRegister(1, R1OffsetAddressSRB, R1OffsetSRBBackup & (uint)~OffsetCombinedBitMask | R1OffsetCurrentValue | R1OffsetPolarity);
                              }

                              if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
                              {
                                 writeSucceeded = _zEvkitComm.WriteRegister(0, R2OffsetAddressNVM, R2OffsetNVMBackup & (uint)~OffsetCombinedBitMask | R2OffsetCurrentValue | R2OffsetPolarity);
                              }
                              else
                              {
                                 writeSucceeded = _zEvkitComm.WriteRegister(1, R2OffsetAddressSRB, R2OffsetSRBBackup & (uint)~OffsetCombinedBitMask | R2OffsetCurrentValue | R2OffsetPolarity);
                              }

                              UpdateAction("Offset Calculation");

                              MeasureOffsets(out r1Offset, out r2Offset);
                              UpdateR1Offset(R1OffsetCurrentValue, R1OffsetPolarity);
                              UpdateR2Offset(R2OffsetCurrentValue, R2OffsetPolarity);
                              UpdateSinOffset(r1Offset);
                              UpdateCosOffset(r2Offset);
                              UpdateGraph(r1Offset, r2Offset);
                              // This break exits the loop with runCalibration still true. The
                              // results block below then runs.
                              break;
                           }

                           // Cancellation during the search throws, so the catch block restores
                           // the four backups.
                           if (!runCalibration)
                           {
                              throw new Exception("Calibration canceled!");
                           }
                           // The loop also ends early when neither channel is still being
                           // searched, for example when both earlier measurements read 0.
                           if (!r1CalInProgress && !r2CalInProgress)
                           {
                              break;
                           }

                        } while (runCalibration);

                        // writeSucceeded here reflects the most recent register write in the loop.
                        if (runCalibration)
                        { // Calibration was not canceled
                           //if offset calibration was succesfull further update registers (FTP and SRB)
                           if (writeSucceeded)
                           {
                              // UpdateRegisters writes the final values into the memory model and
                              // device. Only its success sets the calibrated and not-written flags
                              // and re-enables AGC.
                              if (UpdateRegisters(R1OffsetCurrentValue, R1OffsetPolarity, R2OffsetCurrentValue, R2OffsetPolarity))
                              {
                                 UpdateAction("Calibration complete");
                                 _messageService.ShowInformation("Calibration complete!", SeverityEnum.Info);
                                 Console.WriteLine($"End of calibration");
                                 _calibrationService.OffsetCalibrated = true;
                                 _calibrationService.OffsetNotWritten = true;
                                 if (isMotorSetupSelected && wasAgcOn)
                                 {
                                    wasAgcOn = false;
                                    _eventAggregator.GetEvent<WizardSetOnAGCEvent>().Publish(true);
                                    Thread.Sleep(300);
                                    _eventAggregator.GetEvent<GainOffsetSetOnAGC>().Publish(true);
                                    Thread.Sleep(300);
                                 }
                              }
                              else
                              {
                                 UpdateAction("Memory write failed");
                                 _messageService.ShowInformation("Memory write failed!", SeverityEnum.Error);
                                 Console.WriteLine($"End of calibration - memory write failed");
                              }
                           }
                           else
                           {
                              UpdateAction("Memory write failed");
                              _messageService.ShowInformation("Memory write failed!", SeverityEnum.Error);
                              Console.WriteLine($"memory write failed");
                           }
                        }
                        else
                        { // Calibration was canceled
                           UpdateAction("Calibration canceled");
                           _messageService.ShowInformation("Calibration canceled.", SeverityEnum.Warning);
                        }
                     }
                     else
                     {
                        UpdateAction("Memory write failed");
                        _messageService.ShowInformation("Memory write failed!", SeverityEnum.Error);
                        Console.WriteLine($"memory write failed");
                     }
                  }
                  else
                  {
                     UpdateAction("Memory read failed");
                     _messageService.ShowInformation("Memory read failed!", SeverityEnum.Error);
                     Console.WriteLine($"memory read failed");
                  }
               }
               else
               {
                  UpdateAction("Number of points to read is out of range");
                  _messageService.ShowInformation("Specified combination of Points per Period and Number of Periods is out of range!", SeverityEnum.Error);
                  Console.WriteLine($"Could not calculate Samplerate or Points to Read for specified period time and points per period");
               }
            }
            else
            {
               UpdateAction("Unable to detect period length");
               _messageService.ShowInformation("Unable to detect period length.\nThe target rotation speed could be too low!", SeverityEnum.Error);
               Console.WriteLine($"Could not calculate period time or samples to request");
            }
         }
         catch
         { //catch calibration cancelation
            // Every exception from the try block ends here, including those thrown on cancel. The
            // backups are written to both NVM and SRB in any interface mode, each replacing the
            // last writeSucceeded.
            if (backupsRead)
            {
               writeSucceeded = _zEvkitComm.WriteRegister(0, R1OffsetAddressNVM, R1OffsetNVMBackup);
               writeSucceeded = _zEvkitComm.WriteRegister(1, R1OffsetAddressSRB, R1OffsetSRBBackup);
               writeSucceeded = _zEvkitComm.WriteRegister(0, R2OffsetAddressNVM, R2OffsetNVMBackup);
               writeSucceeded = _zEvkitComm.WriteRegister(1, R2OffsetAddressSRB, R2OffsetSRBBackup);
            }
            
            // wasAgcOn is cleared before publishing, so the check after the catch does not
            // re-enable AGC a second time.
            if (isMotorSetupSelected && wasAgcOn)
            {
               wasAgcOn = false;
               _eventAggregator.GetEvent<WizardSetOnAGCEvent>().Publish(true);
               Thread.Sleep(300);
               _eventAggregator.GetEvent<GainOffsetSetOnAGC>().Publish(true);
               Thread.Sleep(300);
            }

            UpdateAction("Calibration canceled");
            Console.WriteLine($"Calibration canceled");
            runCalibration = false;
         }

         // Re-enables AGC on paths that did not reach the success block or the catch, such as read
         // or write failures.
         if (isMotorSetupSelected && wasAgcOn)
         {
            wasAgcOn = false;
            _eventAggregator.GetEvent<WizardSetOnAGCEvent>().Publish(true);
            Thread.Sleep(300);
            _eventAggregator.GetEvent<GainOffsetSetOnAGC>().Publish(true);
            Thread.Sleep(300);
         }

         // The ADC is always left with trigger mode NONE and stopped, and the interface
         // re-initialized, on both success and cancel.
         _zEvkitComm.TriggerADC(ADC_SAMPLERATES.SAMPLERATE_1K6, 300, ADC_TRIGGER_MODES.ADC_TRIGGER_MODE_NONE);
         _zEvkitComm.StopADC();
         if (_zEvkitComm.GetIs4Wire())
         {
            _zEvkitComm.CloseInterfaces();
            _zEvkitComm.Initialize(_zEvkitComm.GetSelectedModule(), 0, _zEvkitComm.GetSelectedVdd(), false, true, true);
            System.Threading.Thread.Sleep(30);
         }
         else if (_zEvkitComm.GetIsAnalogI2c())
         {
            _zEvkitComm.CloseInterfaces();
            _zEvkitComm.Initialize(_zEvkitComm.GetSelectedModule(), 0, _zEvkitComm.GetSelectedVdd(), false, true, false);
            System.Threading.Thread.Sleep(30);
         }

         runCalibration = false;
      }

      /// <summary>
      /// Fits a line through (-127, offsetMin) and (127, offsetMax) and returns the x where it
      /// crosses zero, truncated to an integer. With -100 and 154, m is 1 and n is 27, giving -27.
      /// Equal inputs make m zero, and the division gives infinity or NaN before the cast.
      /// </summary>
      private double GetInitialOffset(double offsetMin, double offsetMax)
      {
         double x1 = -127, y1 = offsetMin, x2 = 127, y2 = offsetMax;

         double m = (y2 - y1) / (x2 - x1);
         double n = y1 - m * x1;

         return (int)((0.0 - n) / m);
      }

      /// <summary>
      /// Writes the final magnitude and polarity into the offset field of the NVM or FTP and SRB
      /// registers in the memory model and on the device. Other bits are kept. Returns false when a
      /// memory type or register is missing, a device write fails or any exception occurs. It keeps
      /// going after a failure so the remaining registers are still attempted.
      /// </summary>
      private bool UpdateRegisters(UInt16 R1OffsetCurrentValue, UInt16 R1OffsetPolarity, UInt16 R2OffsetCurrentValue, UInt16 R2OffsetPolarity)
      {
         bool result = true;

         UpdateAction("Prepairing the memory");
         try
         {
            // NVM values are merged into the stored register text. For mask 0x01FF, stored 1A7F
            // with value 20 and polarity 0x100 becomes 1B14.
            var memory = _boardMemoryService.ReadFileMemoryTypes.FirstOrDefault(mem => mem.Name == "FTP" || mem.Name == "NVM");
            if (memory != null)
            {
               var register = memory.Registers.FirstOrDefault(reg => reg.Address == R1OffsetAddressNVM);
               if (register != null)
               {
                  UInt16 val = Convert.ToUInt16(register.Value, 16);
                  val &= (UInt16)(~OffsetCombinedBitMask);
                  val |= (UInt16)((R1OffsetCurrentValue | R1OffsetPolarity) & OffsetCombinedBitMask);

                  register.Value = val.ToString("X4");

                  // Outside 4-wire and analog I2C, the NVM copy is changed only in the model and
                  // MemoryValue is left unchanged. That path does not count as a failure.
                  if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
                  {
                     if (_zEvkitComm.WriteRegister(0, R1OffsetAddressNVM, val))
                     {
                        register.MemoryValue = register.Value;
                     }
                     else
                     {
                        result = false;
                     }
                  }
               }
               else
               {
                  result = false;
               }

               // The R2 NVM register follows the same merge and write rules as R1.
               register = memory.Registers.FirstOrDefault(reg => reg.Address == R2OffsetAddressNVM);
               if (register != null)
               {
                  UInt16 val = Convert.ToUInt16(register.Value, 16);
                  val &= (UInt16)(~OffsetCombinedBitMask);
                  val |= (UInt16)((R2OffsetCurrentValue | R2OffsetPolarity) & OffsetCombinedBitMask);

                  register.Value = val.ToString("X4");

                  if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
                  {
                     if (_zEvkitComm.WriteRegister(0, R2OffsetAddressNVM, val))
                     {
                        register.MemoryValue = register.Value;
                     }
                     else
                     {
                        result = false;
                     }
                  }
               }
               else
               {
                  result = false;
               }
            }
            else
            {
               result = false;
            }

            // SRB registers are written to the device in every mode, so a failed write here always
            // makes the result false.
            var memory2 = _boardMemoryService.ReadFileMemoryTypes.FirstOrDefault(mem => mem.Name == "SRB");
            if (memory2 != null)
            {
               var register = memory2.Registers.FirstOrDefault(reg => reg.Address == R1OffsetAddressSRB);
               if (register != null)
               {
                  UInt16 val = Convert.ToUInt16(register.Value, 16);
                  val &= (UInt16)(~OffsetCombinedBitMask);
                  val |= (UInt16)((R1OffsetCurrentValue | R1OffsetPolarity) & OffsetCombinedBitMask);

                  register.Value = val.ToString("X4");

                  if (_zEvkitComm.WriteRegister(1, R1OffsetAddressSRB, val))
                  {
                     register.MemoryValue = register.Value;
                  }
                  else
                  {
                     result = false;
                  }
               }
               else
               {
                  result = false;
               }

               register = memory2.Registers.FirstOrDefault(reg => reg.Address == R2OffsetAddressSRB);
               if (register != null)
               {
                  UInt16 val = Convert.ToUInt16(register.Value, 16);
                  val &= (UInt16)(~OffsetCombinedBitMask);
                  val |= (UInt16)((R2OffsetCurrentValue | R2OffsetPolarity) & OffsetCombinedBitMask);

                  register.Value = val.ToString("X4");

                  if (_zEvkitComm.WriteRegister(1, R2OffsetAddressSRB, val))
                  {
                     register.MemoryValue = register.Value;
                  }
                  else
                  {
                     result = false;
                  }
               }
               else
               {
                  result = false;
               }
            }
            else
            {
               result = false;
            }
         }
         catch
         {
            // A stored register value that is not valid hex makes Convert.ToUInt16 throw. The
            // registers not yet processed are then skipped.
            result = false;
         }
         return result;
      }
      #endregion O/8 calibration

      #region Events
      /// <summary>
      /// Only Periods is forwarded. The service keeps the count across view rebuilds, and
      /// DoCalibration reads it there for PeriodToSamplerate.
      /// </summary>
      private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (e.PropertyName == "Periods")
         {
            _calibrationService.Periods = ViewModel.Periods;
         }
      }

      /// <summary>
      /// Runs whenever a calibration view becomes current. Every view name clears runCalibration,
      /// so a running worker stops at its next check.
      /// </summary>
      private void ExecuteClean(string obj)
      {
         // Only this view's own name resets the chart, reloads Periods and re-shows the start
         // control.
         if (obj.ToString()=="OffsetCompensationView")
         {
            SetupGraph();

            ViewModel.Periods = _calibrationService.Periods;

            if (ViewModel.PointsPerPeriod == 0)
            {
               UpdatePointsPerPeriod(400);
            }

            UpdateStartCalibrationVisibility(true);
            runCalibration = false;
         }
         else
         {
            runCalibration = false;
         }
      }
      #endregion

      #region CalibrationSetupChosen
      /// <summary>
      /// "1" selects the motor setup and shows the Periods input. Any other value selects the
      /// static setup, which hides it and measures offsets as averages.
      /// </summary>
      public void CalibrationSetupChosen(string obj)
      {
         if (obj == "1")
         {
            isMotorSetupSelected = true;
            ViewModel.PeriodsVisibility = true;
         }
         else
         {
            isMotorSetupSelected = false;
            ViewModel.PeriodsVisibility = false;
         }

      }
      #endregion

      #region Clean
      /// <summary>
      /// Unsubscribes the two events taken in the constructor and asks a running worker to stop.
      /// The worker keeps running until its next check.
      /// </summary>
      protected override void Clean()
      {
         _eventAggregator.GetEvent<CurrentCalibrationViewEvent>().Unsubscribe(ExecuteClean);
         _eventAggregator.GetEvent<SetupChosenEvent>().Unsubscribe(CalibrationSetupChosen);
         runCalibration = false;
      }
      #endregion
   }
}
