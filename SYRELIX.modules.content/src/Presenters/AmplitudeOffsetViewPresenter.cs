/*
 * Drives a two-channel offset calibration screen: a background worker samples paired sine and
 * cosine values from the board, plots them live, and turns their midpoints into R1/R2
 * multiplication factors and offsets. Register values start in the in-memory board collections
 * (GetValuesFromCollections), flow into the view model, and go back packed into the register at
 * address 0x0008 through SetValuesToAllCollections. When the user edits an overall value,
 * ViewModel_PropertyChanged splits it into a factor and an offset. The _enablePropertyChangeEvent
 * gate stops the presenter's own writes from re-entering that handler. The worker and the UI share
 * the sample lists under _pointsLock, and session settings keep the last capture so a rebuilt view
 * redraws it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SYRELIX.services.Events;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.modules.content.ViewModels;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Commands;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using OxyPlot.Legends;
using SYRELIX.infrastructure;
using SYRELIX.services.Enums;
using SYRELIX.services.Interfaces;
using SYRELIX.infrastructure.wpf;
using SYRELIX.domain.Enums;
using SYRELIX.infrastructure.Interfaces;
using System.Globalization;

namespace SYRELIX.modules.content.Presenters
{
    public class AmplitudeOffsetViewPresenter : PresenterDisposibleBase<IAmplitudeOffsetView, AmplitudeOffsetViewModel>
    {
		/// <summary>
		/// Single worker for both calibration and continuous reads. Initilize replaces it, and the
		/// argument string passed to RunWorkerAsync selects the mode in Worker_DoWork.
		/// </summary>
		private BackgroundWorker _worker;
		
	    private readonly IDialogService _dialogService;
	
	    private readonly IEventAggregator _eventAggregator;

        private readonly ILocalizationService _localizationService;
        private readonly ILoggerService _loggerService;
        private readonly ICommunicationService _communicationService;
        private readonly IBoardMemoryService _boardMemoryService;
        private readonly IZEvkitComm _zEvkitComm;
        private readonly IMessageService _messageService;
        private readonly ICommunicationState _communicationState;
        private readonly IManager _manager;

        /// <summary>
        /// True when the Swap_rc_amp bit is zero. It decides which channel the sine midpoint feeds
        /// in CalculateOffsetCoeficients and which coefficient each dashed line in DrawSeries
        /// shows. The default false holds until GetValuesFromCollections finds that bit.
        /// </summary>
        private bool _R1AndR2NotSwapped;

        #region "Parameters"

        /// <summary>
        /// Signed samples, one per loop pass in Worker_DoWork, so both lists grow in step. The
        /// writes in Worker_DoWork and the reads in DrawSeries take _pointsLock.
        /// </summary>
        private List<int> _sinePoints = new List<int>();
        private List<int> _cosinePoints = new List<int>();
        private readonly object _pointsLock = new object();
        /// <summary>
        /// Index of the last sample, used as the right end of the dashed offset lines; with 20
        /// samples it is 19.
        /// </summary>
        private double _horizontalAxisMax;
        /// <summary>
        /// Gate for ViewModel_PropertyChanged. It is cleared while the presenter writes overall
        /// values itself, so those writes are not split again. It is left false after a capture
        /// with too few points.
        /// </summary>
        private bool _enablePropertyChangeEvent;
        #endregion

        #region Constructor
        /// <summary>
        /// ChangeViewEvent is subscribed here rather than in Initilize. It therefore survives the
        /// unsubscriptions in ExecuteClean and can later trigger a re-initialisation.
        /// </summary>
        public AmplitudeOffsetViewPresenter(IAmplitudeOffsetView view,
            IEventAggregator eventAggregator,
            ICommunicationService communicationService,
            IZEvkitComm zEvkitComm,
            ILoggerService loggerService,
            IDialogService dialogService,
            ILocalizationService localizationService,
            IBoardMemoryService boardMemoryService,
            IMessageService messageService,
            ICommunicationState communicationState,
            IManager manager)
			: base(view)
        {
            Watcher.AssertNotNull(() => eventAggregator);
            Watcher.AssertNotNull(() => communicationService);
            Watcher.AssertNotNull(() => loggerService);
            Watcher.AssertNotNull(() => dialogService);
            Watcher.AssertNotNull(() => localizationService);
            Watcher.AssertNotNull(() => boardMemoryService);
            Watcher.AssertNotNull(() => zEvkitComm);
            Watcher.AssertNotNull(() => messageService);
            Watcher.AssertNotNull(() => communicationState);
            Watcher.AssertNotNull(() => manager);

            _eventAggregator = eventAggregator;
            _loggerService = loggerService;
            _localizationService = localizationService;
            _dialogService = dialogService;
            _communicationService = communicationService;
            _boardMemoryService = boardMemoryService;
            _zEvkitComm = zEvkitComm;
            _messageService = messageService;
            _communicationState = communicationState;
            _manager = manager;

            //Publish Current View
            _eventAggregator.GetEvent<CurrentViewEvent>().Publish("AmplitudeOffset");

            //Clean  
            _eventAggregator.GetEvent<ChangeViewEvent>().Subscribe(ExecuteClean);

            Initilize();

		}
		#endregion
	
        #region Private Methods

        /// <summary>
        /// Order matters here. Button state and register values are loaded before the stored
        /// samples. SetupGraph must create the PlotModel before DrawSeries adds series to it.
        /// PropertyChanged is attached last, so none of these setup writes reaches
        /// ViewModel_PropertyChanged.
        /// </summary>
        private void Initilize()
        {
            _worker = new BackgroundWorker();
            _worker.DoWork += Worker_DoWork;
            _worker.RunWorkerCompleted += Worker_RunWorkerCompleted;

            _eventAggregator.GetEvent<ReadClickEvent>().Subscribe(GetValuesFromCollections);
            _eventAggregator.GetEvent<WriteClickEvent>().Subscribe(GetValuesFromCollections);
            _eventAggregator.GetEvent<CommunicationBusyEvent>().Subscribe(HandleCommunicationBusyEvent);
            DelegateCommand _startCalibration = new DelegateCommand(ExecuteStartCalibration);
            ViewModel.StartCalibration = _startCalibration;
            DelegateCommand _continuousRead = new DelegateCommand(ExecuteContinuousRead);
            ViewModel.ContinuousRead = _continuousRead;
            ViewModel.ContinuousReadLabel = _localizationService.GetResourceString("AmplitudeOffsetView.Button.Content.ContinuousRead");
            // Applies the current communication state at once instead of waiting for the first
            // CommunicationBusyEvent.
            HandleCommunicationBusyEvent("");

            // Loads factors, offsets and the swap flag from the board collections; this call also
            // ends with _enablePropertyChangeEvent set to true.
            GetValuesFromCollections(1);
            RestoreLastConfigurationValues();

            SetupGraph();
            DrawSeries();

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

		/// <summary>
		/// Three states, with the string payload ignored. If everything is finished, the board is
		/// in command mode and the tab is idle, both buttons are enabled. The same conditions
		/// without an idle tab (ReadingInCMDModeTabFinished false while a capture runs) allow only
		/// Read. Anything else disables both.
		/// </summary>
		private void HandleCommunicationBusyEvent(string nothing)
        {
            if (_communicationState.ReadingNotInCMDModeFinished && _communicationState.ReadingInCMDModeFinished &&
                _communicationState.InCMDMode && _communicationState.ReadingInCMDModeTabFinished)
            {
                ViewModel.EnableCalibrationButton = true;
                ViewModel.EnableReadButton = true;
            }
            else 
            {
                if (_communicationState.ReadingNotInCMDModeFinished && _communicationState.ReadingInCMDModeFinished &&
                    _communicationState.InCMDMode)                
                {
                    ViewModel.EnableCalibrationButton = false;
                    ViewModel.EnableReadButton = true;
                }
                else
                {
                    ViewModel.EnableCalibrationButton = false;
                    ViewModel.EnableReadButton = false;
                }
            }       
        }
        /// <summary>
        /// Clamps to an inclusive range: (80, -63, 63) gives 63 and (-70, -63, 63) gives -63.
        /// </summary>
        private int LimitToRange(int value, int inclusiveMinimum, int inclusiveMaximum)
        {
            if (value < inclusiveMinimum) {
                return inclusiveMinimum;
            }
            else 
            {
                if (value > inclusiveMaximum) {
                    return inclusiveMaximum;
                }
                else
                {
                    return value;
                }
            }
            
        }

        /// <summary>
        /// Splits a user-entered overall value into a factor and an offset. |v| ≤ 126 uses factor
        /// 2, |v| ≤ 252 uses factor 4, and beyond that the offset saturates at ±63. Math.Round
        /// rounds halves to even, so 101 gives 50.5, then 50, and the overall value snaps back to
        /// 100. 300 gives factor 4, offset 63 and overall 252.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_enablePropertyChangeEvent)
            {
                if (e.PropertyName == "R2OverallValue")
                {
                    if (ViewModel.R2OverallValue <= 126 && ViewModel.R2OverallValue >= -126)
                    {
                        ViewModel.R2MultiplicationFactorValue = 2;
                        ViewModel.R2AmplitudeOffsetValue = (int)Math.Round(ViewModel.R2OverallValue / 2.0, 0);
                    }
                    else if (ViewModel.R2OverallValue <= 252 && ViewModel.R2OverallValue >= -252)
                    {
                        ViewModel.R2MultiplicationFactorValue = 4;
                        ViewModel.R2AmplitudeOffsetValue = (int)Math.Round(ViewModel.R2OverallValue / 4.0, 0);
                    }
                    else if (ViewModel.R2OverallValue > 252)
                    {
                        ViewModel.R2MultiplicationFactorValue = 4;
                        ViewModel.R2AmplitudeOffsetValue = 63;
                    }
                    else
                    {
                        ViewModel.R2MultiplicationFactorValue = 4;
                        ViewModel.R2AmplitudeOffsetValue = -63;
                    }

                    // The stored offset carries the phase-inversion sign, but the overall value
                    // shown to the user does not; the recomputation below multiplies the sign back
                    // out. For example, 100 with R2 inverted stores offset -50 and still shows
                    // 100.
                    if (CheckForInvertedR2())
                    {
                        ViewModel.R2AmplitudeOffsetValue *= -1;
                    }

                    // The gate is dropped so that writing the rounded overall value back does not
                    // run this handler again. An unchanged value raises no notification in the
                    // view model anyway.
                    _enablePropertyChangeEvent = false;
                    ViewModel.R2OverallValue = ViewModel.R2MultiplicationFactorValue * ViewModel.R2AmplitudeOffsetValue * (CheckForInvertedR2() ? -1 : 1);
                    _enablePropertyChangeEvent = true;
                    // The graph is rebuilt and the new coefficients are packed straight into the
                    // register at address 0x0008.
                    SetupGraph();
                    DrawSeries();
                    SetValuesToAllCollections();
                }

                // Same split as for R2, using the R1 phase-inversion table.
                if (e.PropertyName == "R1OverallValue")
                {
                    if (ViewModel.R1OverallValue <= 126 && ViewModel.R1OverallValue >= -126)
                    {
                        ViewModel.R1MultiplicationFactorValue = 2;
                        ViewModel.R1AmplitudeOffsetValue = (int)Math.Round(ViewModel.R1OverallValue / 2.0, 0);
                    }
                    else if (ViewModel.R1OverallValue <= 252 && ViewModel.R1OverallValue >= -252)
                    {
                        ViewModel.R1MultiplicationFactorValue = 4;
                        ViewModel.R1AmplitudeOffsetValue = (int)Math.Round(ViewModel.R1OverallValue / 4.0, 0);
                    }
                    else if (ViewModel.R1OverallValue > 252)
                    {
                        ViewModel.R1MultiplicationFactorValue = 4;
                        ViewModel.R1AmplitudeOffsetValue = 63;
                    }
                    else
                    {
                        ViewModel.R1MultiplicationFactorValue = 4;
                        ViewModel.R1AmplitudeOffsetValue = -63;
                    }

                    if (CheckForInvertedR1())
                    {
                        ViewModel.R1AmplitudeOffsetValue *= -1;
                    }

                    _enablePropertyChangeEvent = false;
                    ViewModel.R1OverallValue = ViewModel.R1MultiplicationFactorValue * ViewModel.R1AmplitudeOffsetValue * (CheckForInvertedR1() ? -1 : 1);
                    _enablePropertyChangeEvent = true;
                    SetupGraph();
                    DrawSeries();
                    SetValuesToAllCollections();
                }
            }
           
        }

        /// <summary>
        /// Brings back the samples and axis width saved by the last successful capture, so the
        /// graph reappears when the view is built again.
        /// </summary>
        private void RestoreLastConfigurationValues()
        {
            _sinePoints = _manager.Settings.SessionSettings.AmplitudeOffsetPresenter.sinePoints;
            _cosinePoints = _manager.Settings.SessionSettings.AmplitudeOffsetPresenter.cosinePoints;
            _horizontalAxisMax = _manager.Settings.SessionSettings.AmplitudeOffsetPresenter.horizontalAxisMax;
         }

        /// <summary>
        /// Shows the first instruction dialog, then marks the tab busy and starts a 20-sample
        /// capture. RunWorkerAsync throws InvalidOperationException if the worker is still running.
        /// </summary>
        private void ExecuteStartCalibration()
        {
            _loggerService.LogData("Amplitude Offset calibration started");

            _dialogService.ShowMessageBox(_localizationService.GetResourceString("AmplitudeOffsetViewPresenter.ShowMessageBox.Message.Step1"),
                                          _localizationService.GetResourceString("AmplitudeOffsetViewPresenter.ShowMessageBox.Caption.Step1"),
                                          DialogMessageBoxButton.OK);

            _communicationState.ReadingInCMDModeTabFinished = false;
            _worker.RunWorkerAsync("CalibrationMode");
        }

        /// <summary>
        /// Toggles continuous reading. A start is refused while another capture runs. A stop only
        /// clears _startContinuousRead; the loop in Worker_DoWork sees this after its next sample
        /// and ends.
        /// </summary>
        private void ExecuteContinuousRead()
        {
            if (!_startContinuousRead && _worker.IsBusy)
                return;

            _startContinuousRead = !_startContinuousRead;

            if (_startContinuousRead)
            {
                _communicationState.ReadingInCMDModeTabFinished = false;
                ViewModel.ContinuousReadLabel = _localizationService.GetResourceString("AmplitudeOffsetView.Button.Content.ContinuousReadStop");
                _worker.RunWorkerAsync("ContinuousMode");
            }
        }

        /// <summary>
        /// Runs on the worker thread. Each pass holds internal measurement with DPUHOLD, reads
        /// three registers from D3, appends one sine and one cosine sample, resumes with DPURUN and
        /// redraws. The loop stops at numberOfSamples, when continuous reading is switched off, or
        /// on any communication failure, which sets Result to "Error".
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Continuous mode also ends after 2000 samples if it is never stopped; calibration
            // lowers this to 20.
            int numberOfSamples = 2000;
            int diffbuf = 0;
            int sense = 0;
            int hall1x1 = 0;
            int hall2x1 = 0;
            int agc_modeValue = 0;

            bool readSuccessful = false;
            uint diff_ctrlValue;
            
            ViewModel.SineMax = 0;
            ViewModel.SineMin = 0;
            ViewModel.CosineMax = 0;
            ViewModel.CosineMin = 0;

            // Result starts as the mode string so the completion handler can tell calibration from
            // continuous reading; the error paths overwrite it.
            e.Result = e.Argument;
            lock (_pointsLock)
            {
                _sinePoints.Clear();
                _cosinePoints.Clear();
            }
            _horizontalAxisMax = 0;

            // Clears bits 12 and 13 (the SET_TO_ZERO_AGC_MODE mask) of the value read from CD and
            // writes it to 8D. The next call mirrors the same change in the in-memory AGC1
            // register.
            diff_ctrlValue = (uint)_zEvkitComm.ReadRegister("CD", "uint") & 0xCFFF;
           
            _zEvkitComm.WriteRegister("8D", diff_ctrlValue.ToString("X4"));
            SetAgcModeValueToSWRCollection(0);

            if (e.Argument.ToString() == "CalibrationMode")
            {
                //Write in Register 88h the register agc_mode = 0 and reset all other values, 88 = 0000.
                agc_modeValue = (int)_zEvkitComm.ReadRegister("C8", "int");
                // The value read from C8 just before this write is written back to 88 after the
                // loop. The break on an error also reaches that restore.
                _zEvkitComm.WriteRegister("88", "0000");

                //Disable Read button
                ViewModel.EnableReadButton = false;

                // Calibration needs only 20 samples to find the midpoints.
                numberOfSamples = 20;
            }
            

            while(true)
            {
                diffbuf = 0;
                hall1x1 = 0;

                if (_zEvkitComm.SendCommand("DPUHOLD"))
                {
                    // hallValues[0] holds the sign bits (bit 0 for sine, bit 1 for cosine); [1]
                    // and [2] hold the 13-bit sine and cosine magnitudes.
                    object[] hallValues = _zEvkitComm.ReadRegisters("D3", "uint", 3, out readSuccessful);

                    if (readSuccessful)
                    {
                        uint sense_hall1X1 = 0;
                        sense_hall1X1 = (uint)hallValues[0];
                        diffbuf = Convert.ToInt32(hallValues[1]) & 0x1FFF;
                        // The mask leaves 0 or 1, and sense * 2 - 1 maps that to -1 or +1. With
                        // magnitude 300, sense 0 stores -300 and sense 1 stores +300. The 13-bit
                        // magnitude matches the ±8192 y-axis.
                        sense = (int)sense_hall1X1 & 0x0001;

                        if(sense == 0 || sense == 1)
                            lock (_pointsLock) { _sinePoints.Add((sense * 2 - 1) * diffbuf); }
                        else
                            _messageService.ShowInformation(_localizationService.GetResourceString("AmplitudeOffsetViewPresenter.Message.Error.Reading"),
                                                            SeverityEnum.ERROR, true);

                        hall1x1 = Convert.ToInt32(hallValues[2]) & 0x1FFF;
                        hall2x1 = (int)sense_hall1X1 & 0x0002;
                        // Shifting bit 1 down leaves 0 or 1, which uses the same sign rule as the
                        // sine.
                        hall2x1 = hall2x1 >> 1;

                        if (hall2x1 == 0 || hall2x1 == 1)
                            lock (_pointsLock) { _cosinePoints.Add((hall2x1 * 2 - 1) * hall1x1); }
                        else
                            _messageService.ShowInformation(_localizationService.GetResourceString("AmplitudeOffsetViewPresenter.Message.Error.Reading"),
                                                            SeverityEnum.ERROR, true);

                        //Resume Internal Measurement
                        if (!_zEvkitComm.SendCommand("DPURUN"))
                        {
                            _messageService.ShowInformation(_localizationService.GetResourceString("AmplitudeOffsetViewPresenter.Message.Error.StartingInternalMeasurement"),
                                                            SeverityEnum.ERROR, true);
                            e.Result = "Error";
                            break;
                        }
                    }
                    else
                    {
                        // Measurement is resumed even though the read failed, so the device does
                        // not stay on hold before the loop ends.
                        _zEvkitComm.SendCommand("DPURUN");
                        _messageService.ShowInformation(_localizationService.GetResourceString("AmplitudeOffsetViewPresenter.Message.Error.Reading"),
                                                        SeverityEnum.ERROR, true);
                        e.Result = "Error";
                        break;
                    }
                }
                else
                {
                    _messageService.ShowInformation(_localizationService.GetResourceString("AmplitudeOffsetViewPresenter.Message.Error.StoppingInternalMeasurement"),
                                                    SeverityEnum.ERROR, true);
                    e.Result = "Error";
                    break;
                }

                // The axis end follows the sample count (20 samples give 19), and the plot is
                // redrawn from the worker thread after every sample.
                _horizontalAxisMax = _sinePoints.Count() - 1;
                DrawSeries();

                //Check for ending this process
                if ((_sinePoints.Count() >= numberOfSamples) || 
                    ((_startContinuousRead == false && e.Argument.ToString() != "CalibrationMode")))
                    break;
            }

            //Write in Register 88h the register agc_mode with original valure.
            if (e.Argument.ToString() == "CalibrationMode")
            {
                // Restores the value saved from C8, formatted as four hex digits.
                _zEvkitComm.WriteRegister("88", agc_modeValue.ToString("X4"));
            }
        }

        /// <summary>
        /// Runs after the worker ends. It always frees the tab, resets the button label and
        /// re-enables Read. On success it stores the samples in the session settings and derives
        /// the midpoints. In calibration mode it turns those midpoints into coefficients before
        /// publishing them to the register collections.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            double averageSine = 0;
            double averageCosine = 0;
            
            _communicationState.ReadingInCMDModeTabFinished = true;
            ViewModel.ContinuousReadLabel = _localizationService.GetResourceString("AmplitudeOffsetView.Button.Content.ContinuousRead");

            // Error is tested first because reading Result after the worker threw raises an
            // exception.
            if (e.Error == null && e.Result.ToString() != "Error")
            {
                _manager.Settings.SessionSettings.AmplitudeOffsetPresenter.sinePoints = _sinePoints;
                _manager.Settings.SessionSettings.AmplitudeOffsetPresenter.cosinePoints = _cosinePoints;

                // Max and Min return int, so the sum is divided as an integer before it becomes
                // double: max 301 and min -100 give 201 / 2 = 100, not 100.5.
                averageSine = (_sinePoints.Max() + _sinePoints.Min()) / 2;
                averageCosine = (_cosinePoints.Max() + _cosinePoints.Min()) / 2;

                if (e.Result.ToString() == "CalibrationMode")
                {
                    CalculateOffsetCoeficients(averageSine, averageCosine);

                    _dialogService.ShowMessageBox(String.Format(_localizationService.GetResourceString("AmplitudeOffsetViewPresenter.ShowMessageBox.Message.Step2"), Environment.NewLine),
                                                  _localizationService.GetResourceString("AmplitudeOffsetViewPresenter.ShowMessageBox.Caption.Step2"),
                                                  DialogMessageBoxButton.OK);
                    _loggerService.LogData("Amplitude Offset calibration ended");
                }

                
                // At least two points per channel are needed to draw and publish the result.
                // Otherwise the edit gate stays closed, so overall edits are not written.
                if (_sinePoints.Count > 1 && _cosinePoints.Count > 1)
                {
                    _manager.Settings.SessionSettings.AmplitudeOffsetPresenter.horizontalAxisMax = _horizontalAxisMax;
                    DrawSeries();
                    SetValuesToAllCollections();
                    ViewModel.MeasurementComplete = true;
                    _enablePropertyChangeEvent = true;
                }
                else
                {
                    _messageService.ShowInformation(_localizationService.GetResourceString("AmplitudeOffsetViewPresenter.ShowMessageBox.Message.NotEnoughPoints"),
                                                    SeverityEnum.ERROR, true);
                    _enablePropertyChangeEvent = false;
                }

            }
            else
            {
                // After a failure continuous reading is switched off, so the next button press
                // starts a fresh capture.
                _startContinuousRead = false;
            }

            ViewModel.EnableReadButton = true;
        }

        /// <summary>
        /// Takes the low four bits of the register at address 0x0009 in memory type 1, parsed as
        /// hex. R1 counts as inverted for 1, 3, 4, 5, 8, 9, D and F. First throws if that register
        /// is absent. The text "0013" gives 3, which inverts both channels.
        /// </summary>
        private bool CheckForInvertedR1()
        {
            uint rx_phaseVal = 15U & uint.Parse(_boardMemoryService.ReadFileMemoryTypes[1].Registers.First(r => r.Address == 0x0009).MemoryValue, NumberStyles.HexNumber);

            switch(rx_phaseVal)
            {
                case 0x1: 
                case 0x3:
                case 0x4:
                case 0x5:
                case 0x8:
                case 0x9:
                case 0xD:
                case 0xF:
                    return true;
                default:
                    return false;
            }

        }

        /// <summary>
        /// Uses the same field as CheckForInvertedR1, but R2 counts as inverted for 2, 3, 4, 6, 8,
        /// A, E and F; 3, 4, 8 and F invert both channels.
        /// </summary>
        private bool CheckForInvertedR2()
        {
            uint rx_phaseVal = 15U & uint.Parse(_boardMemoryService.ReadFileMemoryTypes[1].Registers.First(r => r.Address == 0x0009).MemoryValue, NumberStyles.HexNumber);

            switch (rx_phaseVal)
            {
                case 0x2:
                case 0x3:
                case 0x4:
                case 0x6:
                case 0x8:
                case 0xA:
                case 0xE:
                case 0xF:
                    return true;
                default:
                    return false;
            }

        }

        /// <summary>
        /// Turns the two midpoints into coefficients. A midpoint under 127 in magnitude gets factor
        /// 2, otherwise factor 4. The offset is the negated midpoint divided by the factor,
        /// truncated toward zero and clamped to ±63. Midpoint 100 gives 2 and -50, -101 gives 2 and
        /// 50, and 600 gives 4 and -150 clamped to -63.
        /// </summary>
        private void CalculateOffsetCoeficients(double averageSine, double averageCosine)
        {
            int r1MultiplicationFactor = 0;
            int r1AmplitudeOffsetValue = 0;
            int r2MultiplicationFactor = 0;
            int r2AmplitudeOffsetValue = 0;

            // Same inversion tables as CheckForInvertedR1 and CheckForInvertedR2, evaluated once
            // here.
            uint rx_phaseVal = 15U & uint.Parse(_boardMemoryService.ReadFileMemoryTypes[1].Registers.First(r => r.Address == 0x0009).MemoryValue, NumberStyles.HexNumber);
            bool R1_phaseInverted = rx_phaseVal == 0x1 || rx_phaseVal == 0x3 || rx_phaseVal == 0x4 || rx_phaseVal == 0x5 || rx_phaseVal == 0x8 || rx_phaseVal == 0x9 || rx_phaseVal == 0xD || rx_phaseVal == 0xF;
            bool R2_phaseInverted = rx_phaseVal == 0x2 || rx_phaseVal == 0x3 || rx_phaseVal == 0x4 || rx_phaseVal == 0x6 || rx_phaseVal == 0x8 || rx_phaseVal == 0xA || rx_phaseVal == 0xE || rx_phaseVal == 0xF;

            // When not swapped, the sine midpoint drives R2 and the cosine midpoint drives R1;
            // when swapped it is the other way round.
            if (_R1AndR2NotSwapped)
            {
                if (averageSine > -127 && averageSine < 127)
                {
                    r2MultiplicationFactor = 2;
                    r2AmplitudeOffsetValue = (int)(averageSine * -1 / 2.0);
                    r2AmplitudeOffsetValue = LimitToRange(r2AmplitudeOffsetValue, -63, 63);
                }
                else
                {
                    r2MultiplicationFactor = 4;
                    r2AmplitudeOffsetValue = (int)(averageSine * -1 / 4.0);
                    r2AmplitudeOffsetValue = LimitToRange(r2AmplitudeOffsetValue, -63, 63);
                }
                
                if (averageCosine > -127 && averageCosine < 127)
                {
                    r1MultiplicationFactor = 2;
                    r1AmplitudeOffsetValue = (int)(averageCosine * -1 / 2.0);
                    r1AmplitudeOffsetValue = LimitToRange(r1AmplitudeOffsetValue, -63, 63);
                }
                else
                {
                    r1MultiplicationFactor = 4;
                    r1AmplitudeOffsetValue = (int)(averageCosine * -1 / 4.0);
                    r1AmplitudeOffsetValue = LimitToRange(r1AmplitudeOffsetValue, -63, 63);
                }
            }
            else
            {
                if (averageSine > -127 && averageSine < 127)
                {
                    r1MultiplicationFactor = 2;
                    r1AmplitudeOffsetValue = (int)(averageSine * -1 / 2.0);
                    r1AmplitudeOffsetValue = LimitToRange(r1AmplitudeOffsetValue, -63, 63);
                }
                else
                {
                    r1MultiplicationFactor = 4;
                    r1AmplitudeOffsetValue = (int)(averageSine * -1 / 4.0);
                    r1AmplitudeOffsetValue = LimitToRange(r1AmplitudeOffsetValue, -63, 63);
                }
                
                if (averageCosine > -127 && averageCosine < 127)
                {
                    r2MultiplicationFactor = 2;
                    r2AmplitudeOffsetValue = (int)(averageCosine * -1 / 2.0);
                    r2AmplitudeOffsetValue = LimitToRange(r2AmplitudeOffsetValue, -63, 63);
                }
                else
                {
                    r2MultiplicationFactor = 4;
                    r2AmplitudeOffsetValue = (int)(averageCosine * -1 / 4.0);
                    r2AmplitudeOffsetValue = LimitToRange(r2AmplitudeOffsetValue, -63, 63);
                }
            }
            
            

            // The register offset carries the inversion sign: offset -50 on an inverted R1 becomes
            // 50.
            if (R1_phaseInverted)
                r1AmplitudeOffsetValue *= -1;
            if (R2_phaseInverted)
                r2AmplitudeOffsetValue *= -1;

            // The gate is closed before the overall values are written, so these writes are not
            // split again, and it stays closed until the completion handler reopens it. The
            // overall value cancels the inversion sign: offset 50 on an inverted R1 with factor 2
            // shows -100.
            _enablePropertyChangeEvent = false;

            ViewModel.R1OverallValue = r1MultiplicationFactor * r1AmplitudeOffsetValue * (CheckForInvertedR1() ? -1 : 1);
            ViewModel.R2OverallValue = r2MultiplicationFactor * r2AmplitudeOffsetValue * (CheckForInvertedR2() ? -1 : 1);
            ViewModel.R2MultiplicationFactorValue = r2MultiplicationFactor;
            ViewModel.R2AmplitudeOffsetValue = r2AmplitudeOffsetValue;
            ViewModel.R1MultiplicationFactorValue = r1MultiplicationFactor;
            ViewModel.R1AmplitudeOffsetValue = r1AmplitudeOffsetValue;
        }

        /// <summary>
        /// Builds a fresh PlotModel with an automatic x-axis and a y-axis fixed to ±8192, the range
        /// of a 13-bit signed sample. Assigning it drops the series of the previous model, so
        /// DrawSeries must follow.
        /// </summary>
        private void SetupGraph()
        {
            var xAxis = new LinearAxis
            {
                Position = AxisPosition.Bottom,
                IsZoomEnabled = false,
                Title = _localizationService.GetResourceString("AmplitudeOffsetViewPresenter.LinearAxis.Title.Points"),
                MajorGridlineStyle = LineStyle.Dot,
            };

            var yAxis = new LinearAxis
            {
                AbsoluteMinimum = -8192,
                AbsoluteMaximum = 8192,
                Position = AxisPosition.Left,
                IsZoomEnabled = false,
                Title = "Raw Data",
                MajorStep = 1024,
                MinorStep = 512,
                MajorGridlineStyle = LineStyle.Dot
            };

            ViewModel.PlotModel = new PlotModel();
            ViewModel.PlotModel.Axes.Clear();
            ViewModel.PlotModel.IsLegendVisible = true;
            ViewModel.PlotModel.Legends.Add(new Legend());
            ViewModel.PlotModel.Axes.Add(xAxis);
            ViewModel.PlotModel.Axes.Add(yAxis);
        }

        /// <summary>
        /// Rebuilds all four series from the current samples and coefficients. It is called from
        /// the UI paths and, during a capture, from the worker thread.
        /// </summary>
        private void DrawSeries()
        {
            var sinePointList = new List<DataPoint>();
            var cosinePointList = new List<DataPoint>();
            int r1AmplitudeOffsetValue = 0;
            int r2AmplitudeOffsetValue = 0;
            var r1LinesPoints = new List<DataPoint>();
            var r2LinesPoints = new List<DataPoint>();

            sinePointList.Clear();
            cosinePointList.Clear();

            // The salmon line sits beside the red sine and the green line beside the green cosine.
            // Each shows the coefficient that its channel feeds: R2 for sine when not swapped, R1
            // otherwise. Each line is drawn at factor × offset, so factor 4 and offset -10 sit at
            // -40.
            if (_R1AndR2NotSwapped)
            {
                r1AmplitudeOffsetValue = ViewModel.R2AmplitudeOffsetValue * ViewModel.R2MultiplicationFactorValue;
                r2AmplitudeOffsetValue = ViewModel.R1AmplitudeOffsetValue * ViewModel.R1MultiplicationFactorValue;
            }
            else
            {
                r1AmplitudeOffsetValue = ViewModel.R1AmplitudeOffsetValue * ViewModel.R1MultiplicationFactorValue;
                r2AmplitudeOffsetValue = ViewModel.R2AmplitudeOffsetValue * ViewModel.R2MultiplicationFactorValue;
            }

            // Samples are copied under the lock so the worker cannot add to the lists while they
            // are walked. The readouts are updated only when both channels have data.
            lock (_pointsLock)
            {
                for (int i = 0; i < _sinePoints.Count; i++)
                {
                   sinePointList.Add(new DataPoint(i,_sinePoints[i]));
                }

                for (int i = 0; i < _cosinePoints.Count; i++)
                {
                   cosinePointList.Add(new DataPoint(i,_cosinePoints[i]));
                }

                if (sinePointList.Count > 0 && cosinePointList.Count > 0)
                {
                    ViewModel.SineValue = _sinePoints.Last();
                    ViewModel.CosineValue = _cosinePoints.Last();
                    ViewModel.SineMax = _sinePoints.Max();
                    ViewModel.SineMin = _sinePoints.Min();
                    ViewModel.CosineMax = _cosinePoints.Max();
                    ViewModel.CosineMin = _cosinePoints.Min();
                }
            }

            r1LinesPoints.Clear();
            r2LinesPoints.Clear();
            // Each offset line runs horizontally from x 0 to the last sample index.
            r1LinesPoints.Add(new DataPoint(0, r1AmplitudeOffsetValue));
            r1LinesPoints.Add(new DataPoint(_horizontalAxisMax, r1AmplitudeOffsetValue));
            r2LinesPoints.Add(new DataPoint(0, r2AmplitudeOffsetValue));
            r2LinesPoints.Add(new DataPoint(_horizontalAxisMax, r2AmplitudeOffsetValue));

            var r1Lines = new LineSeries
            {
                Color = OxyColors.LightSalmon,
                StrokeThickness = 2,
                LineStyle = LineStyle.Dash,
                CanTrackerInterpolatePoints = false
            };
            r1Lines.Points.AddRange(r1LinesPoints);

            var r2Lines = new LineSeries
            {
                Color = OxyColors.LightGreen,
                StrokeThickness = 2,
                LineStyle = LineStyle.Dash,
                CanTrackerInterpolatePoints = false
            };
            r2Lines.Points.AddRange(r2LinesPoints);

            var sineSeries = new LineSeries
            {
                Title = "Sine",
                Color = OxyColors.Red,
                StrokeThickness = 2
            };
            sineSeries.Points.AddRange(sinePointList);

            var cosineSeries = new LineSeries
            {
                Title = "Cosine",
                Color = OxyColors.Green,
                StrokeThickness = 2
            };
            cosineSeries.Points.AddRange(cosinePointList);

            var plotModel = ViewModel.PlotModel;

            // Series are swapped under the model's SyncRoot so a render in progress does not see a
            // half-filled list. InvalidatePlot(true) then makes the plot reread the new data.
            lock (plotModel.SyncRoot)
            {
                plotModel.Series.Clear();
                plotModel.Series.Add(r1Lines);
                plotModel.Series.Add(r2Lines);
                plotModel.Series.Add(sineSeries);
                plotModel.Series.Add(cosineSeries);
             }

            plotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Loads the R1/R2 factors, offsets and the swap flag from memory type 1, whatever
        /// memoryType holds. A Mult bit of 0 maps to factor 2 and anything else to 4. Offsets are
        /// 7-bit sign-magnitude with sign bit 64, so 0x3F gives 63. The scan stops once all five
        /// values are found.
        /// </summary>
        private void GetValuesFromCollections(int memoryType)
        {
            int numberOfValuesRetrieved = 0;
            int currentView = 1;
            // Closed so the overall writes at the end do not trigger a split; it is reopened after
            // them.
            _enablePropertyChangeEvent = false;

            for (int i = 0; i < _boardMemoryService.ReadFileMemoryTypes[currentView].Registers.Count; i++)
            {
                //Get values from Coil_offset
                if (_boardMemoryService.ReadFileMemoryTypes[currentView].Registers[i].Name == "Coil_offset")
                {
                    for (int j = 0; j < _boardMemoryService.ReadFileMemoryTypes[currentView].Registers[i].RegisterBits.Count; j++)
                    {
                        if (_boardMemoryService.ReadFileMemoryTypes[currentView].Registers[i].RegisterBits[j].Name == "Mult_R1")
                        {
                            if (_boardMemoryService.ReadFileMemoryTypes[currentView].Registers[i].RegisterBits[j].Value == 0)
                                ViewModel.R1MultiplicationFactorValue = 2;
                            else
                                ViewModel.R1MultiplicationFactorValue = 4;

                            numberOfValuesRetrieved++;
                        }
                        if (_boardMemoryService.ReadFileMemoryTypes[currentView].Registers[i].RegisterBits[j].Name == "Offset_R1")
                        {
                            ViewModel.R1AmplitudeOffsetValue = SignMagnitudeToInt((_boardMemoryService.ReadFileMemoryTypes[currentView].Registers[i].RegisterBits[j].Value & 0x7F), 64); ;
                            numberOfValuesRetrieved++;
                        }
                        if (_boardMemoryService.ReadFileMemoryTypes[currentView].Registers[i].RegisterBits[j].Name == "Mult_R2")
                        {
                            if (_boardMemoryService.ReadFileMemoryTypes[currentView].Registers[i].RegisterBits[j].Value == 0)
                                ViewModel.R2MultiplicationFactorValue = 2;
                            else
                                ViewModel.R2MultiplicationFactorValue = 4;

                            numberOfValuesRetrieved++;
                        }
                        if (_boardMemoryService.ReadFileMemoryTypes[currentView].Registers[i].RegisterBits[j].Name == "Offset_R2")
                        {
                            ViewModel.R2AmplitudeOffsetValue = SignMagnitudeToInt((_boardMemoryService.ReadFileMemoryTypes[currentView].Registers[i].RegisterBits[j].Value & 0x7F), 64); ;
                            numberOfValuesRetrieved++;
                        }
                    }
                }

                //Get values from Cal_mode
                if (_boardMemoryService.ReadFileMemoryTypes[currentView].Registers[i].Name == "Cal_mode")
                {
                    for (int j = 0; j < _boardMemoryService.ReadFileMemoryTypes[currentView].Registers[i].RegisterBits.Count; j++)
                    {
                        if (_boardMemoryService.ReadFileMemoryTypes[currentView].Registers[i].RegisterBits[j].Name == "Swap_rc_amp")
                        {
                            // A nonzero Swap_rc_amp means swapped. The labels then name sine for
                            // R1 and cosine for R2, and R1Color is true.
                            _R1AndR2NotSwapped = !Convert.ToBoolean(_boardMemoryService.ReadFileMemoryTypes[currentView].Registers[i].RegisterBits[j].Value);
                            string r1Label;
                            string r2Label;

                            if (_R1AndR2NotSwapped)
                            {
                                r1Label = " (Cosine)";
                                r2Label = " (Sine)";
                            }
                            else
                            {
                                r1Label = " (Sine)";
                                r2Label = " (Cosine)";
                            }

                            ViewModel.R1Color = !_R1AndR2NotSwapped;
                            ViewModel.R1Label = _localizationService.GetResourceString("AmplitudeOffsetView.TextBlock.Text.R1AmplitudeOffset") + r1Label;
                            ViewModel.R2Color = _R1AndR2NotSwapped;
                            ViewModel.R2Label = _localizationService.GetResourceString("AmplitudeOffsetView.TextBlock.Text.R2AmplitudeOffset") + r2Label;
                            numberOfValuesRetrieved++;
                        }
                    }
                }

                if (numberOfValuesRetrieved == 5)
                    break;
            }

            
            // Overall values are recomputed with the inversion sign removed, as in the other
            // paths.
            ViewModel.R1OverallValue = ViewModel.R1MultiplicationFactorValue * ViewModel.R1AmplitudeOffsetValue * (CheckForInvertedR1() ? -1 : 1);
            ViewModel.R2OverallValue = ViewModel.R2MultiplicationFactorValue * ViewModel.R2AmplitudeOffsetValue * (CheckForInvertedR2() ? -1 : 1);
            _enablePropertyChangeEvent = true;
        }

        /// <summary>
        /// Sets the Agc_mode field of AGC1 in memory type 1 to the argument. It then rewrites the
        /// register's MemoryValue as its Value with bits 12 and 13 cleared, in unpadded hex: "F123"
        /// becomes "C123".
        /// </summary>
        private void SetAgcModeValueToSWRCollection(int agc_modeValue)
        {
            int memType = 1;
            
            for (int i = 0; i < _boardMemoryService.ReadFileMemoryTypes[memType].Registers.Count; i++)
            {
                if (_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].Name == "AGC1")
                {
                    for (int j = 0; j < _boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits.Count; j++)
                    {
                        if (_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Name == "Agc_mode")
                        {
                            _boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].MemoryValue = agc_modeValue;
                            _boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Value = agc_modeValue;
                            _boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].MemoryValue = (Convert.ToInt32(_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].Value, 16) & SET_TO_ZERO_AGC_MODE).ToString("X");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears bits 12 and 13 of a 16-bit word: 0x3ABC &amp; 0xCFFF is 0x0ABC.
        /// </summary>
        private const int SET_TO_ZERO_AGC_MODE = 0xCFFF;
        /// <summary>
        /// Serialises old_SetValuesToAllCollections so two callers do not write the collections at
        /// the same time.
        /// </summary>
        private object _lockSetValuesToCollections = new object();
        /// <summary>
        /// Writes the view model's coefficients into the Coil_offset fields of every memory type in
        /// turn, under the lock.
        /// </summary>
        private void old_SetValuesToAllCollections()
        {
            lock (_lockSetValuesToCollections)
            {
                for (int i = 0; i < _boardMemoryService.ReadFileMemoryTypes.Count; i++)
                {
                    SetValuesToCollections(i);
                }
            }
        }
       
        /// <summary>
        /// Inverse of GetValuesFromCollections for one memory type. Factor 2 writes Mult bit 0 and
        /// any other factor writes 1, and offsets become 7-bit sign-magnitude. The break after four
        /// fields ends the scan once Coil_offset is done.
        /// </summary>
        private void SetValuesToCollections(int memType)
        {
            int numberOfValuesSet = 0;

            for (int i = 0; i < _boardMemoryService.ReadFileMemoryTypes[memType].Registers.Count; i++)
            {
                //Set values to Coil_offset
                if (_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].Name == "Coil_offset")
                {
                    for (int j = 0; j < _boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits.Count; j++)
                    {
                        if (_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Name == "Mult_R1")
                        {
                            if (ViewModel.R1MultiplicationFactorValue == 2)
                                _boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Value = 0;
                            else
                                _boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Value = 1;

                            numberOfValuesSet++;
                        }
                        if (_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Name == "Offset_R1")
                        {
                            _boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Value = IntToSignMagnitude(ViewModel.R1AmplitudeOffsetValue, 64);
                            numberOfValuesSet++;
                        }
                        if (_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Name == "Mult_R2")
                        {
                            if (ViewModel.R2MultiplicationFactorValue == 2)
                                _boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Value = 0;
                            else
                                _boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Value = 1;

                            numberOfValuesSet++;
                        }
                        if (_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Name == "Offset_R2")
                        {
                            _boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Value = IntToSignMagnitude(ViewModel.R2AmplitudeOffsetValue, 64);
                            numberOfValuesSet++;
                        }

                        
                    }
                    if (numberOfValuesSet == 4)
                        break;
                }
            }
        }

        /// <summary>
        /// Packs both coefficients into one 16-bit word. Bits 15 and 7 are set for factor 4 on R1
        /// and R2, and bits 14–8 and 6–0 hold the sign-magnitude offsets. R1 factor 4 offset -5 and
        /// R2 factor 2 offset 10 give 0x8000 | 0x4500 | 0x000A, so "C50A" goes to address 0x0008 in
        /// memory types 0 and 1.
        /// </summary>
        private void SetValuesToAllCollections()
        {
            uint amplitudeOffsetValue;

            amplitudeOffsetValue = (uint)(((ViewModel.R1MultiplicationFactorValue == 2) ? 0x0000 : 0x8000)
                                        | ((ViewModel.R2MultiplicationFactorValue == 2) ? 0x0000 : 0x0080)
                                        | ((IntToSignMagnitude(ViewModel.R1AmplitudeOffsetValue, 64) & 0x7F) << 8)
                                        | (IntToSignMagnitude(ViewModel.R2AmplitudeOffsetValue, 64) & 0x7F));

            _boardMemoryService.ReadFileMemoryTypes[0].Registers.First(r => r.Address == 0x0008).Value = amplitudeOffsetValue.ToString("X4");
            _boardMemoryService.ReadFileMemoryTypes[1].Registers.First(r => r.Address == 0x0008).Value = amplitudeOffsetValue.ToString("X4");
        }

        /// <summary>
        /// Decodes sign-magnitude. When the sign bit is set, the low bits are taken as the
        /// magnitude. For example, (0x45, 64) gives -5.
        /// </summary>
        private int SignMagnitudeToInt(int signMagnitude, int positionOfSignBit)
        {
            if ((signMagnitude & positionOfSignBit) == 0)
            {
                return signMagnitude;
            }
            else
            {
                return (-1) * ((signMagnitude & (positionOfSignBit - 1)));
            }
        }

        /// <summary>
        /// Encodes sign-magnitude. A negative input becomes its magnitude OR'd with the sign bit.
        /// For example, (-5, 64) gives 0x45. Magnitudes must stay below the sign bit, or the
        /// result is wrong.
        /// </summary>
        private int IntToSignMagnitude(int number, int positionOfSignBit)
        {
            if (number < 0)
            {
                // ~number + 1 negates in two's complement: ~(-5) is 4, which after masking and
                // adding one gives the magnitude 5, before the sign bit is OR'd in.
                return ((~number & (positionOfSignBit - 1)) + 1) | positionOfSignBit;
            }
            else
            {
                return number;
            }
        }

        /// <summary>
        /// _alreadyExecuted makes the leaving branch of ExecuteClean run once per visit;
        /// _startContinuousRead is true while a continuous capture is wanted.
        /// </summary>
        private bool _alreadyExecuted;
        private bool _startContinuousRead;

        /// <summary>
        /// Handles view changes. The payload "AmplitudeOffsetVew" resets the flag and re-runs
        /// Initilize, which builds a new worker and resubscribes. Any other payload, the first
        /// time, drops the subscriptions and stops a running continuous read by toggling it off.
        /// </summary>
        private void ExecuteClean(string obj)
        {
            if (obj.ToString() == "AmplitudeOffsetVew")
            {
                _alreadyExecuted = false;
                Initilize();
            }
            else if (!_alreadyExecuted)
            {
                _eventAggregator.GetEvent<ReadClickEvent>().Unsubscribe(GetValuesFromCollections);
                _eventAggregator.GetEvent<WriteClickEvent>().Unsubscribe(GetValuesFromCollections);
                _eventAggregator.GetEvent<CommunicationBusyEvent>().Unsubscribe(HandleCommunicationBusyEvent);
                ViewModel.PropertyChanged -= ViewModel_PropertyChanged;

                if (_startContinuousRead)
                {
                    ExecuteContinuousRead();
                }

                _alreadyExecuted = true;
            }
        }
        #endregion

		#region Overrides of PresenterBase
		/// <summary>
		/// Final teardown. Unlike ExecuteClean it also drops the ChangeViewEvent subscription, so
		/// the presenter stops reacting to view changes.
		/// </summary>
		protected override void Clean()
		{
            _eventAggregator.GetEvent<ChangeViewEvent>().Unsubscribe(ExecuteClean);
            _eventAggregator.GetEvent<ReadClickEvent>().Unsubscribe(GetValuesFromCollections);
            _eventAggregator.GetEvent<WriteClickEvent>().Unsubscribe(GetValuesFromCollections);
            _eventAggregator.GetEvent<CommunicationBusyEvent>().Unsubscribe(HandleCommunicationBusyEvent);
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }
		
		
		#endregion
	}
}
