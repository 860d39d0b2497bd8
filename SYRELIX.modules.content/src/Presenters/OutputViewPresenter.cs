/*
 * Drives the output view: it reads sine, cosine and angle samples from one or two sensor modules
 * through _zEvkitComm, turns them into OxyPlot series and numeric readouts, and can write them to
 * a CSV file. A start only sets a communication task, and a later MeasurementsChangeState event
 * carrying "StartWorkers" launches three things: one reader worker, chosen by firmware string,
 * trigger mode, module count and output mode; the DataPrepare_DoWork worker; and the draw timer.
 * Readers replace _graphBuffer under its lock and raise _newDataToProcess. DataPrepare_DoWork
 * copies that frame, computes readouts or per-frame peak-to-peak figures, fills the point lists
 * under the _sin1Data lock and raises _newDataToDraw, and Timer_Tick then moves those lists into
 * the series on the dispatcher thread. Worker loops run while ViewModel.MeasurementNotRunning is
 * false. The scrolling readers also queue points in _logBuffer, which Logger_DoWork drains to the
 * file until the run has stopped and the buffer is empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using SYRELIX.domain.Enums;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.infrastructure.wpf;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.services;
using SYRELIX.services.Data;
using SYRELIX.services.Enums;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using EVKComLIB;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace SYRELIX.modules.content.Presenters
{
    /// <summary>
    /// Provides the presenter for the view models.
    /// </summary>
    /// <seealso cref="SYRELIX.infrastructure.PresenterDisposibleBase{SYRELIX.modules.content.Views.Interfaces.IOutputView, SYRELIX.modules.content.ViewModels.OutputViewModel}" />
    public class OutputViewPresenter : PresenterDisposibleBase<IOutputView, ViewModels.OutputViewModel>
    {
        // ApplicationServices
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Every subscription in SubscribeAll goes through this aggregator, and Clean removes the
        /// same set again, so a new event handler must be added in both places.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Supplies the localized start and stop labels and tooltips and the save-dialog strings;
        /// HandleMeasChangeState writes literal labels instead.
        /// </summary>
        private readonly ILocalizationService _localizationService;

        // Services
        private readonly ILoggerService _loggerService;
        /// <summary>
        /// Supplies IsConnected for the initial button state and the firmware string of the
        /// selected device, which StartMeasurementWorkers uses to choose between the two reader
        /// families.
        /// </summary>
        private readonly ICommunicationService _communicationService;
        /// <summary>
        /// Read only when the log header is built, where its memory dump string is passed to the
        /// logger service together with the column line.
        /// </summary>
        private readonly IBoardMemoryService _boardMemoryService;
        /// <summary>
        /// Hardware interface called directly by every reader, the register checks and the setup
        /// steps. It also reports the selected module, interface, supply and wiring flags that
        /// steer most branches in this class, so its answers can change between two calls in the
        /// same method.
        /// </summary>
        private readonly IZEvkitComm _zEvkitComm;
        /// <summary>
        /// Shared with the communication layer: its Task string requests starts and stops, its two
        /// CMD-mode flags gate the start button, and ReadingNotInCMDModeFinished is cleared when
        /// workers start and set again by each reader's completion handler.
        /// </summary>
        private readonly ICommunicationState _communicationState;
        /// <summary>
        /// Gives access to the persisted user settings and the device-name constants;
        /// ViewModel_PropertyChanged writes most view flags back through it.
        /// </summary>
        private readonly IManager _manager;
        private readonly ILockedContentService _lockedContentService;
        /// <summary>
        /// Provides the raw-to-mV conversion, the period detection and sample-rate choice for the
        /// triggered readers, the table of sample rates indexed by the rate enum, and the
        /// calibrated maximum outputs drawn as range lines.
        /// </summary>
        private readonly ICalibrationService _calibrationService;
        /// <summary>
        /// Shows the warnings for a period that cannot be detected and for a log file that cannot
        /// be opened; the triggered readers call it from their worker thread.
        /// </summary>
        private readonly IMessageService _messageService;

        private readonly IFunctionView _functionView;
        /// <summary>
        /// Runs Logger_DoWork. Unlike the reader and the prepare worker it is created once in the
        /// constructor and reused for every run, guarded only by IsBusy.
        /// </summary>
        private readonly BackgroundWorker _logger;

        // Commands
        private readonly DelegateCommand _delegateStartMeasurement;
        private readonly DelegateCommand _delegateClearValue;
        private readonly DelegateCommand _delegateSelectMeasurementSaveFileCommand;

        // Background Workers
        private BackgroundWorker _dataPrepare;
        /// <summary>
        /// Replaced by a new worker on each start, so exactly one DoWork handler for the chosen
        /// mode is attached; the instance made in the constructor never gets a handler.
        /// </summary>
        private BackgroundWorker _reader;

        /// <summary>
        /// The two values 0 and 1 are compared as ints with the result of DetectDirection, which
        /// can also return 2 when no direction is found.
        /// </summary>
        public enum Direction { Clockwise, CounterClockwise };
        /// <summary>
        /// Queue between the scrolling readers, which put one point per frame and wait while it is
        /// full, and Logger_DoWork, which takes points out and writes them; ClearValues empties it.
        /// </summary>
        private CircularBuffer _logBuffer;

        /// <summary>
        /// Holds the newest frame from the running reader. Readers replace its whole contents under
        /// lock (_graphBuffer), DataPrepare_DoWork copies it under the same lock, and the list
        /// itself is the lock object.
        /// </summary>
        private List<LogDataPoint> _graphBuffer;
        /// <summary>
        /// Row number for trigger-mode file output; StartMeasurementWorkers sets it to 0 and
        /// Timer_Tick increments it after each row is written.
        /// </summary>
        private ulong _logIndex;
        /// <summary>
        /// Voltage axis limits read by SetupGraph; UpdateGraphType replaces both when the output
        /// mode changes, for example to plus and minus 5000.
        /// </summary>
        private double _yAxisMin = 0;
        private double _yAxisMax = 5;
        /// <summary>
        /// Current x range. SetupGraph sets it to 0 and 360 in trigger mode or to -timespan and 0
        /// in scrolling mode; the scrolling readers trim old points against _xAxisMin, and the
        /// range lines are drawn between these two values.
        /// </summary>
        private double _xAxisMin = 0;
        private double _xAxisMax = 360;
        /// <summary>
        /// Capacity of the per-frame copy array in DataPrepare_DoWork and the cap on the scrolling
        /// history length.
        /// </summary>
        private static readonly int s_maxPoints = 3000;

        /// <summary>
        /// Handshake flag: DataPrepare_DoWork sets it after filling the point lists, Timer_Tick
        /// clears it after a full redraw, and StartMeasurementWorkers clears it so a new run does
        /// not first redraw old points.
        /// </summary>
        private bool _newDataToDraw = false;
        /// <summary>
        /// Set by the readers after each published frame. Nothing in this class sets it back to
        /// false, so once the first frame has arrived DataPrepare_DoWork processes the current
        /// buffer on every pass, paced by its 20 ms pause.
        /// </summary>
        private bool _newDataToProcess = false;

        /// <summary>
        /// Calibrated maximum outputs for the two supplies, read in the constructor and again at
        /// each worker start; SetupOperationRangeLines draws them as plus and minus lines.
        /// </summary>
        private double _operationRange3v3;
        private double _operationRange5v0;

        /// <summary>
        /// Trigger-mode metrics for device 1, computed per frame in DataPrepare_DoWork:
        /// peak-to-peak values in volts, offsets in mV from half VDD, and the sin to cos amplitude
        /// ratio. Timer_Tick copies them to the view model.
        /// </summary>
        private double _sinVpp, _cosVpp, _sinnVpp, _cosnVpp, _sinOffset, _cosOffset, _ampMismatch;
        /// <summary>
        /// The same metrics for device 2, filled when device 2 is shown or two modules are present.
        /// </summary>
        private double _sinVpp2, _cosVpp2, _sinnVpp2, _cosnVpp2, _sinOffset2, _cosOffset2, _ampMismatch2;

        /// <summary>
        /// Newest sample values in volts and angles in degrees, taken from the last point of each
        /// frame; Timer_Tick shows the voltages as mV readouts in scrolling mode.
        /// </summary>
        private double _sin1, _sin2, _cos1, _cos2, _sinn1, _sinn2, _cosn1, _cosn2, _pos1, _pos2;

        /// <summary>
        /// Timing summary written by the triggered readers and cleared by the scrolling readers;
        /// Timer_Tick appends the measured draw period and shows the result.
        /// </summary>
        private string _debugText = "";
        /// <summary>
        /// Result of DetectDirection for the current triggered frame; only the CounterClockwise
        /// value makes DataPrepare_DoWork reverse the frame before unrolling the angle.
        /// </summary>
        private int _rotationDirection = (int)Direction.Clockwise;

        /// <summary>
        /// Point lists built by DataPrepare_DoWork and copied into the line series by Timer_Tick.
        /// All ten lists are guarded by locking _sin1Data, so any new code touching them must take
        /// that same lock.
        /// </summary>
        private List<DataPoint> _sin1Data = new List<DataPoint>();
        private List<DataPoint> _cos1Data = new List<DataPoint>();
        private List<DataPoint> _sinn1Data = new List<DataPoint>();
        private List<DataPoint> _cosn1Data = new List<DataPoint>();
        private List<DataPoint> _position1Data = new List<DataPoint>();

        /// <summary>
        /// Device 2 lists, filled only when device 2 is in play; they share the _sin1Data lock with
        /// the device 1 lists.
        /// </summary>
        private List<DataPoint> _sin2Data = new List<DataPoint>();
        private List<DataPoint> _cos2Data = new List<DataPoint>();
        private List<DataPoint> _sinn2Data = new List<DataPoint>();
        private List<DataPoint> _cosn2Data = new List<DataPoint>();
        private List<DataPoint> _position2Data = new List<DataPoint>();

        /// <summary>
        /// Device 1 and device 2 use separate colour sets so the traces of both can share one plot
        /// and legend.
        /// </summary>
        private static readonly OxyColor s_sin1GraphColor = OxyColor.Parse("#FF1744");
        private static readonly OxyColor s_sinn1GraphColor = OxyColor.Parse("#8B0000");
        private static readonly OxyColor s_cos1GraphColor = OxyColor.Parse("#00C853");
        private static readonly OxyColor s_cosn1GraphColor = OxyColor.Parse("#006400");

        private static readonly OxyColor s_sin2GraphColor = OxyColor.Parse("#AB47BC");
        private static readonly OxyColor s_sinn2GraphColor = OxyColor.Parse("#4A148C");
        private static readonly OxyColor s_cos2GraphColor = OxyColor.Parse("#FFD600");
        private static readonly OxyColor s_cosn2GraphColor = OxyColor.Parse("#FFB300");

        private static readonly OxyColor s_position1GraphColor = OxyColor.Parse("#2979FF");
        private static readonly OxyColor s_position2GraphColor = OxyColor.Parse("#26C6DA");

        /// <summary>
        /// Each series is created once and reused; only its Points are replaced per frame. Voltage
        /// series use the y axis keyed "Raw" and angle series the one keyed "Deg", matching the
        /// axis keys set in SetupGraph.
        /// </summary>
        private LineSeries _lineSeriesSin1 = new LineSeries
        {
            StrokeThickness = 2,
            Color = s_sin1GraphColor,
            CanTrackerInterpolatePoints = false,
            Title = "Sin",
            YAxisKey = "Raw",
            XAxisKey = "X"
        };
        private LineSeries _lineSeriesCos1 = new LineSeries
        {
            StrokeThickness = 2,
            Color = s_cos1GraphColor,
            CanTrackerInterpolatePoints = false,
            Title = "Cos",
            YAxisKey = "Raw",
            XAxisKey = "X"
        };
        private LineSeries _lineSeriesSinn1 = new LineSeries
        {
            StrokeThickness = 2,
            Color = s_sinn1GraphColor,
            CanTrackerInterpolatePoints = false,
            Title = "Sinn",
            YAxisKey = "Raw",
            XAxisKey = "X"
        };
        private LineSeries _lineSeriesCosn1 = new LineSeries
        {
            StrokeThickness = 2,
            Color = s_cosn1GraphColor,
            CanTrackerInterpolatePoints = false,
            Title = "Cosn",
            YAxisKey = "Raw",
            XAxisKey = "X"
        };
        /// <summary>
        /// Angle series use the right-hand "Deg" axis; in trigger mode SetupGraph removes them and
        /// Timer_Tick does not add them back.
        /// </summary>
        private LineSeries _lineSeriesPos1 = new LineSeries
        {
            StrokeThickness = 2,
            Color = s_position1GraphColor,
            CanTrackerInterpolatePoints = false,
            Title = "Angle",
            YAxisKey = "Deg",
            XAxisKey = "X"
        };

        /// <summary>
        /// Device 2 series mirror device 1's but carry their own titles, so both devices can be
        /// told apart in one legend.
        /// </summary>
        private LineSeries _lineSeriesSin2 = new LineSeries
        {
            StrokeThickness = 2,
            Color = s_sin2GraphColor,
            CanTrackerInterpolatePoints = false,
            Title = "Sin2",
            YAxisKey = "Raw",
            XAxisKey = "X"
        };
        private LineSeries _lineSeriesCos2 = new LineSeries
        {
            StrokeThickness = 2,
            Color = s_cos2GraphColor,
            CanTrackerInterpolatePoints = false,
            Title = "Cos2",
            YAxisKey = "Raw",
            XAxisKey = "X"
        };
        private LineSeries _lineSeriesSinn2 = new LineSeries
        {
            StrokeThickness = 2,
            Color = s_sinn2GraphColor,
            CanTrackerInterpolatePoints = false,
            Title = "Sinn2",
            YAxisKey = "Raw",
            XAxisKey = "X"
        };
        private LineSeries _lineSeriesCosn2 = new LineSeries
        {
            StrokeThickness = 2,
            Color = s_cosn2GraphColor,
            CanTrackerInterpolatePoints = false,
            Title = "Cosn2",
            YAxisKey = "Raw",
            XAxisKey = "X"
        };
        private LineSeries _lineSeriesPos2 = new LineSeries
        {
            StrokeThickness = 2,
            Color = s_position2GraphColor,
            CanTrackerInterpolatePoints = false,
            Title = "Angle2",
            YAxisKey = "Deg",
            XAxisKey = "X"
        };

        private static readonly OxyColor s_operationRangeColor = OxyColors.DarkRed;

        /// <summary>
        /// Dashed line at the calibrated maximum output; SetupOperationRangeLines gives it two
        /// points spanning the current x range.
        /// </summary>
        private LineSeries _lineSeriesOperationRangeTop = new LineSeries
        {
            StrokeThickness = 3,
            Color = s_operationRangeColor,
            CanTrackerInterpolatePoints = false,
            Selectable = false,
            Title = "Operation Range",
            YAxisKey = "Raw",
            XAxisKey = "X",
            LineStyle = LineStyle.Dash,
            RenderInLegend = false
        };

        /// <summary>
        /// Matching line at the negative maximum, filled in the same call as the top line.
        /// </summary>
        private LineSeries _lineSeriesOperationRangeBottom = new LineSeries
        {
            StrokeThickness = 3,
            Color = s_operationRangeColor,
            CanTrackerInterpolatePoints = false,
            Selectable = false,
            Title = "Operation Range",
            YAxisKey = "Raw",
            XAxisKey = "X",
            LineStyle = LineStyle.Dash,
            RenderInLegend = false
        };

        /// <summary>
        /// Calls Timer_Tick on the dispatcher thread that created it; it is started in
        /// StartMeasurementWorkers and stopped in StopMeasurement.
        /// </summary>
        private DispatcherTimer _drawTimer;
        /// <summary>
        /// Draw timer period in ms; 25 ms allows up to 40 ticks per second, and ticks with no new
        /// prepared data do nothing.
        /// </summary>
        private static uint s_bestDrawTimerInterval = 25;

        /// <summary>
        /// While true, ViewModel_PropertyChanged ignores every change;
        /// RestoreLastConfigurationValues sets it around its bulk assignments.
        /// </summary>
        private bool _propertyChangeLock = false;
        private bool _isAnalog = true;
        /// <summary>
        /// Chooses single-ended or differential handling: which reader runs, whether the negative
        /// channels are logged and read out, and whether SetupGraph drops the negative series.
        /// OutputModeChecker2550 sets it from register 0 and UpdateGraphType sets it per mode.
        /// </summary>
        private bool _isSingleEnded = false;

        /// <summary>
        /// Token of the MeasurementsChangeState subscription, kept so SubscribeAll can drop the
        /// earlier subscription before making a new one.
        /// </summary>
        private SubscriptionToken _token;

        /// <summary>
        /// Smallest period in ms that counts as detected; a shorter result makes period detection
        /// try the next sample rate, and the single-module readers stop the run if none passes.
        /// </summary>
        private const double PeriodThreshold = 0.08;

        /// <summary>
        /// Keeps a running count, mean and sum of squared deviations so the sample and population
        /// standard deviations can be read at any time without storing the samples.
        /// </summary>
        public class StandardDeviationClass
        {
            /// <summary>
            /// This is Welford's running update: the mean and the sum of squared deviations are
            /// updated per sample without storing the samples. For example, samples 2, 4 and 6 give
            /// mean 4, M2 8, and a sample deviation of 2.
            /// </summary>
            public void AddSample(double x)
            {
                // The count is raised first because the mean update divides by the new count; for
                // the first sample this makes Mean exactly x and M2 zero.
                Count++;

                // The previous mean is kept because M2 multiplies the deviation from the old mean
                // by the deviation from the new one.
                MeanOld = Mean;
                Mean = Mean + (x - Mean) / Count;
                M2 = M2 + (x - MeanOld) * (x - Mean);
            }

            public long Count { get; private set; }
            public double Mean { get; private set; }
            public double MeanOld { get; private set; }
            public double M2 { get; private set; }

            public double StandardDeviation
            {
                get
                {
                    // At least two samples are needed for the sample standard deviation, which
                    // divides by Count - 1.
                    if (Count <= 1)
                        return 0;

                    return Math.Sqrt(M2 / (Count - 1));
                }
            }

            public double PopulationStandardDeviation
            {
                get
                {
                    // With no samples the spread is 0 instead of a division by zero.
                    if (Count <= 0)
                        return 0;

                    return Math.Sqrt(M2 / Count);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OutputViewPresenter"/> class.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="communicationService">The communication service.</param>
        /// <param name="loggerService">The logger service.</param>
        /// <param name="dialogService">The dialog service.</param>
        /// <param name="localizationService">The localization service.</param>
        /// <param name="boardMemoryService">The board memory service.</param>
        /// <param name="zEvkitComm">The z evkit comm.</param>
        /// <param name="communicationState">The communication state.</param>
        /// <param name="lockedContentService">The locked content service.</param>
        /// <param name="manager">The manager.</param>
        /// <param name="calibrationService">The calibration service.</param>
        public OutputViewPresenter(IOutputView view, IEventAggregator eventAggregator, ICommunicationService communicationService,
            ILoggerService loggerService, IDialogService dialogService, ILocalizationService localizationService,
            IBoardMemoryService boardMemoryService, IZEvkitComm zEvkitComm, ICommunicationState communicationState,
            ILockedContentService lockedContentService, IManager manager, ICalibrationService calibrationService, IMessageService messageService, IFunctionView functionView)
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
            Watcher.AssertNotNull(() => lockedContentService);
            Watcher.AssertNotNull(() => manager);
            Watcher.AssertNotNull(() => calibrationService);
            Watcher.AssertNotNull(() => messageService);
            Watcher.AssertNotNull(() => functionView);

            _eventAggregator = eventAggregator;
            _loggerService = loggerService;
            _communicationService = communicationService;
            _dialogService = dialogService;
            _localizationService = localizationService;
            _boardMemoryService = boardMemoryService;
            _zEvkitComm = zEvkitComm;
            _communicationState = communicationState;
            _lockedContentService = lockedContentService;
            _manager = manager;
            _calibrationService = calibrationService;
            _messageService = messageService;

            _functionView = functionView;

            // Interface index 0 is the PIO tab. This early state does not last: the
            // HandleCommunicationBusyEvent call at the end of the constructor decides the final
            // enabled state.
            if (_zEvkitComm.GetSelectedInterface == 0)
            {
                // PIO tab - disable start button
                ViewModel.StartStopButtonEnabled = false;
            }

            // Subscriptions are made before the plot model and workers exist; Clean removes the
            // same set.
            SubscribeAll();

            // The plot model must exist before SetupGraph and ClearValues, which both change its
            // axes, annotations and series.
            ViewModel.PlotModel = new PlotModel();

            // Created once; ClearValues empties this buffer but never replaces it, so the logger
            // and readers always share the same instance.
            _logBuffer = new CircularBuffer();

            // Restore GUI value from last session
            RestoreLastConfigurationValues();

            // These first worker instances are never run; StartMeasurementWorkers builds new ones
            // before each start.
            _dataPrepare = new BackgroundWorker();
            _dataPrepare.DoWork += DataPrepare_DoWork;

            _reader = new BackgroundWorker();

            // The timer belongs to the dispatcher of the constructing thread, so Timer_Tick can
            // change the plot model and view model without marshalling.
            _drawTimer = new DispatcherTimer();
            _drawTimer.Interval = TimeSpan.FromMilliseconds(s_bestDrawTimerInterval);
            _drawTimer.Tick += Timer_Tick;

            _logger = new BackgroundWorker();
            _logger.DoWork += Logger_DoWork;

            // Attached only after the restore above, so restoring during construction neither
            // writes settings back nor calls SetupGraph; later restores through ExecuteClean do
            // reach this handler once the lock is released.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // One command both starts and stops; StartStopMeasurement decides by
            // MeasurementNotRunning.
            _delegateStartMeasurement = new DelegateCommand(StartStopMeasurement);
            ViewModel.StartMeasurement = _delegateStartMeasurement;

            _delegateClearValue = new DelegateCommand(ClearValues);
            ViewModel.ClearValue = _delegateClearValue;

            _delegateSelectMeasurementSaveFileCommand = new DelegateCommand(SelectMeasurementSaveFileCommand);
            ViewModel.SelectMeasurementSaveFileCommand = _delegateSelectMeasurementSaveFileCommand;

            // Created before any worker can run, since every reader and DataPrepare_DoWork lock on
            // this list.
            _graphBuffer = new List<LogDataPoint>();
            // The range limits are read here for the first graph and read again at each worker
            // start.
            _operationRange3v3 = _calibrationService.MaxOutput3v3;
            _operationRange5v0 = _calibrationService.MaxOutput5v0;

            try
            {
                // If the query for both powered devices throws, the view falls back to a single
                // module and skips Initialize.
                ViewModel.IsDualModule = _zEvkitComm.GetPowerBothDevices();
                // Initialize reads IsDualModule, so the assignment just above must stay before it.
                Initialize();
            }
            catch
            {
                ViewModel.IsDualModule = false;
            }
            // The output mode is read after the module state is known, so SetupGraph below can
            // drop the negative series if needed.
            OutputModeChecker2550();

            // The axes are built last, after the output mode and the saved BufferSize are known,
            // because both shape the x and y axes.
            SetupGraph();

            // The start label comes from resources here, while HandleMeasChangeState later writes
            // the literal texts "Start" and "Stop".
            ViewModel.StartStopButtonLabel = _localizationService.GetResourceString("OutputView.Button.Content.Start");
            ViewModel.EnOutputText = _localizationService.GetResourceString("OutputView.Percent.Header.Label");
            ViewModel.StartStopButtonEnabled = _communicationService.IsConnected;
            ViewModel.MeasurementNotRunning = true;
            if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_RAA2P2551)
            {
                ViewModel.TriggerBorderVisibility = true; //statische Triggerdarstellung für RAA2P2551
            }
            else if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2550)
            {
                ViewModel.TriggerBorderVisibility = true; //statische Triggerdarstellung für IPS2550
            }
            // This overrides the per-device choice above, so only the module count decides the
            // trigger border.
            if (ViewModel.IsDualModule)
            {
                ViewModel.TriggerBorderVisibility = false; //statische Triggerdarstellung beim Dual Modul version verbergen
            }
            else if (!ViewModel.IsDualModule)
            {
                ViewModel.TriggerBorderVisibility = true; //statische Triggerdarstellung beim Single Modul version darstellen
            }
            // The timing text is hidden by default, even though Timer_Tick keeps updating
            // DebugText while a run is drawn.
            ViewModel.DebugTextVisibility = false;
            // Called once with an empty argument so the start button reflects the current CMD-mode
            // reading state and interface from the start.
            HandleCommunicationBusyEvent("");
        }

        /// <summary>
        /// Rebuilds the axes and range lines; its string argument is ignored.
        /// </summary>
        private void ICRestartedHandler(string obj)
        {
            SetupGraph();
        }

        /// <summary>
        /// Reads register 0 through ReadRegister and sets only _isSingleEnded. It runs at
        /// construction and again just before each start, so the reader chosen later matches the
        /// chip's current output setting.
        /// </summary>
        private void OutputModeChecker2550()
        {
            int error;
            uint value = _zEvkitComm.ReadRegister(0, 0, out error);
            if (error == 0)
            {
                // Bit 1 of register 0 selects single-ended output. A read error leaves the current
                // mode unchanged.
                if ((value & 0x0000_0002) >> 1 == 0)
                {
                    _isSingleEnded = false;
                }
                else
                {
                    _isSingleEnded = true;
                }
            }
        }

        /// <summary>
        /// Unlike OutputModeChecker2550, this decodes a two-bit setting into the analog,
        /// single-ended and quadrature flags and also updates the view-model visibility flags; a
        /// read error leaves everything unchanged.
        /// </summary>
        private void OutputModeChecker2200()
        {
            int error;
            uint value = _zEvkitComm.ReadRegister(0, 0, out error);
            if (error == 0)
            {
                // Bits 2 and 3 of register 0 give the output setting. Settings 0 and 1 are analog,
                // 2 is quadrature with both channels, and 3 is single-channel quadrature.
                uint setting = (value & 0x0000_000C) >> 2;
                // Settings 0 and 1 produce identical state.
                if (setting == 0)
                {
                    _isSingleEnded = false;
                    _isAnalog = true;
                    ViewModel.isAnalog = true;
                    ViewModel.DrawAngle2 = true;
                    ViewModel.ShowSignalB = true;
                }
                else if (setting == 1)
                {
                    _isSingleEnded = false;
                    _isAnalog = true;
                    ViewModel.isAnalog = true;
                    ViewModel.DrawAngle2 = true;
                    ViewModel.ShowSignalB = true;
                }
                else if (setting == 2)
                {
                    _isSingleEnded = false;
                    _isAnalog = false;
                    _quadratureOutputModeVariation = 0;
                    ViewModel.isAnalog = false;
                    ViewModel.DrawAngle2 = false;
                    ViewModel.ShowSignalB = true;
                }
                else if (setting == 3)
                {
                    _isSingleEnded = true;
                    _isAnalog = false;
                    _quadratureOutputModeVariation = 1;
                    ViewModel.isAnalog = false;
                    ViewModel.DrawAngle2 = false;
                    ViewModel.ShowSignalB = false;
                    // In the single-channel quadrature setting the cos trace of device 1 is
                    // switched off along with signal B.
                    ViewModel.DrawCos1 = false;
                }
            }
        }

        /// <summary>
        /// Records the quadrature variant last set: 0 for both channels, 1 for a single channel.
        /// OutputModeChecker2200 and UpdateGraphType write it.
        /// </summary>
        private int _quadratureOutputModeVariation = 0;

        /// <summary>
        /// This folds by repeated add or subtract, so the cost grows with how far the value is from
        /// the range. A value exactly equal to m stays m rather than becoming 0.
        /// </summary>
        private double Modulo(double value, uint m)
        {
            // For example, -90 becomes 270 after one add, and 725 becomes 365 and then 5 after two
            // subtractions.
            while (value > m)
            {
                value -= m;
            } // mod

            while (value < 0)
            {
                value += m;
            } // mod in base umgerechnet

            return value;
        }

        /// <summary>
        /// Measures the time between redraws in Timer_Tick. It is first started by the first
        /// redraw, so that redraw reports 0 ms, and it keeps running between runs.
        /// </summary>
        private Stopwatch _sw_draw = new Stopwatch();

        /// <summary>
        /// Offset corrections in mV received through the sin and cos compensation events; only the
        /// two dual-module triggered readers add them to each converted sample.
        /// </summary>
        private int _sinOffsetCompensationValue = 0;
        private int _cosOffsetCompensationValue = 0;

        /// <summary>
        /// Stores the value from the sin compensation event; a running dual triggered reader picks
        /// it up with the next sample it converts.
        /// </summary>
        private void SetSinOffsetCompensation(int obj)
        {
            _sinOffsetCompensationValue = obj;
        }

        /// <summary>
        /// Stores the value from the cos compensation event, used the same way as the sin value.
        /// </summary>
        private void SetCosOffsetCompensation(int obj)
        {
            _cosOffsetCompensationValue = obj;
        }

        /// <summary>
        /// Builds the CSV column line for the active mode and hands it, with the board memory dump
        /// string, to the logger service to write as the file header. The trigger branch must stay
        /// in step with WriteMeasurementResultsToFile and the scrolling branch with Logger_DoWork,
        /// so any column change has to be made in both places.
        /// </summary>
        private void WriteLoggerHeader()
        {
            StringBuilder sb = new StringBuilder();
            string memoryDump = _boardMemoryService.MemoryDumpString;

            // The index column comes first in both modes; the separator is read from application
            // settings each time it is appended.
            sb.Append("Index"); sb.Append(Properties.Settings.Default.CsvSeperator);
            if (ViewModel.UseTrigger)
            {
                // Device 1 columns appear with two modules or when module 0 is selected, device 2
                // columns with two modules or when module 1 is selected, so a single module gets
                // one group.
                if (ViewModel.IsDualModule || _zEvkitComm.GetSelectedModule() == 0)
                {
                    // In trigger mode each device gets seven columns: four peak-to-peak voltages,
                    // two offsets and the mismatch ratio, in the same order as the rows.
                    sb.Append("Sin Vpkpk[V]"); sb.Append(Properties.Settings.Default.CsvSeperator);
                    sb.Append("Cos Vpkpk[V]"); sb.Append(Properties.Settings.Default.CsvSeperator);
                    sb.Append("Sinn Vpkpk[V]"); sb.Append(Properties.Settings.Default.CsvSeperator);
                    sb.Append("Cosn Vpkpk[V]"); sb.Append(Properties.Settings.Default.CsvSeperator);
                    sb.Append("Sin Offset[V]"); sb.Append(Properties.Settings.Default.CsvSeperator);
                    sb.Append("Cos Offset[V]"); sb.Append(Properties.Settings.Default.CsvSeperator);
                    sb.Append("Amplitude Mismatch");
                }
                // With two modules, one separator joins the device 1 and device 2 column groups.
                // This matches the data rows below.
                if (ViewModel.IsDualModule) { sb.Append(Properties.Settings.Default.CsvSeperator); }
                if (ViewModel.IsDualModule || _zEvkitComm.GetSelectedModule() == 1)
                {
                    sb.Append("Sin2 Vpkpk[V]"); sb.Append(Properties.Settings.Default.CsvSeperator);
                    sb.Append("Cos2 Vpkpk[V]"); sb.Append(Properties.Settings.Default.CsvSeperator);
                    sb.Append("Sinn2 Vpkpk[V]"); sb.Append(Properties.Settings.Default.CsvSeperator);
                    sb.Append("Cosn2 Vpkpk[V]"); sb.Append(Properties.Settings.Default.CsvSeperator);
                    sb.Append("Sin2 Offset[V]"); sb.Append(Properties.Settings.Default.CsvSeperator);
                    sb.Append("Cos2 Offset[V]"); sb.Append(Properties.Settings.Default.CsvSeperator);
                    sb.Append("Amplitude Mismatch 2");
                }
            }
            else
            {
                // In scrolling mode each device group starts with its time column, followed by the
                // voltages and then the angle.
                if (ViewModel.IsDualModule || _zEvkitComm.GetSelectedModule() == 0)
                {
                    sb.Append("Time Device 1[ms]"); sb.Append(Properties.Settings.Default.CsvSeperator);
                    sb.Append("Sin[V]"); sb.Append(Properties.Settings.Default.CsvSeperator);
                    sb.Append("Cos[V]");
                    // The negative-channel columns are included only in differential mode,
                    // matching the logger rows.
                    if (!_isSingleEnded)
                    {
                        sb.Append(Properties.Settings.Default.CsvSeperator);
                        sb.Append("Sinn[V]"); sb.Append(Properties.Settings.Default.CsvSeperator);
                        sb.Append("Cosn[V]");
                    }
                    sb.Append(Properties.Settings.Default.CsvSeperator);
                    sb.Append("Angle[Degrees]");
                }
                if (ViewModel.IsDualModule) { sb.Append(Properties.Settings.Default.CsvSeperator); }
                if (ViewModel.IsDualModule || _zEvkitComm.GetSelectedModule() == 1)
                {
                    sb.Append("Time Device 2[ms]"); sb.Append(Properties.Settings.Default.CsvSeperator);
                    sb.Append("Sin2[V]"); sb.Append(Properties.Settings.Default.CsvSeperator);
                    sb.Append("Cos2[V]");
                    if (!_isSingleEnded)
                    {
                        sb.Append(Properties.Settings.Default.CsvSeperator);
                        sb.Append("Sinn2[V]"); sb.Append(Properties.Settings.Default.CsvSeperator);
                        sb.Append("Cosn2[V]");
                    }
                    sb.Append(Properties.Settings.Default.CsvSeperator);
                    sb.Append("Angle2[Degrees]");
                }
            }

            _loggerService.WriteCSVHeader(ViewModel.DestinationPath, memoryDump, sb.ToString());
        }

        /// <summary>
        /// Writes one trigger-mode row from the metrics already copied to the view model, so it
        /// must run after Timer_Tick has updated them. index is passed by ref but not changed here;
        /// Timer_Tick increments it afterwards.
        /// </summary>
        private void WriteMeasurementResultsToFile(ref ulong index)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(index).ToString();
            sb.Append(Properties.Settings.Default.CsvSeperator);
            // The same module test as the header decides which groups are written, so a row lines
            // up with the header as long as the module selection is unchanged during the run.
            if (ViewModel.IsDualModule || _zEvkitComm.GetSelectedModule() == 0)
            {
                // The view model holds mV, and the file gets volts. For example, 2150 becomes
                // 2.15. The mismatch is a ratio and is written as it is.
                sb.Append((ViewModel.SinVpp1 / 1000).ToString()); sb.Append(Properties.Settings.Default.CsvSeperator);
                sb.Append((ViewModel.CosVpp1 / 1000).ToString()); sb.Append(Properties.Settings.Default.CsvSeperator);
                sb.Append((ViewModel.SinnVpp1 / 1000).ToString()); sb.Append(Properties.Settings.Default.CsvSeperator);
                sb.Append((ViewModel.CosnVpp1 / 1000).ToString()); sb.Append(Properties.Settings.Default.CsvSeperator);
                sb.Append((ViewModel.SinOffset1 / 1000).ToString()); sb.Append(Properties.Settings.Default.CsvSeperator);
                sb.Append((ViewModel.CosOffset1 / 1000).ToString()); sb.Append(Properties.Settings.Default.CsvSeperator);
                sb.Append(ViewModel.AmpMismatch1.ToString());
            }
            if (ViewModel.IsDualModule) { sb.Append(Properties.Settings.Default.CsvSeperator); }
            if (ViewModel.IsDualModule || _zEvkitComm.GetSelectedModule() == 1)
            {
                sb.Append((ViewModel.SinVpp2 / 1000).ToString()); sb.Append(Properties.Settings.Default.CsvSeperator);
                sb.Append((ViewModel.CosVpp2 / 1000).ToString()); sb.Append(Properties.Settings.Default.CsvSeperator);
                sb.Append((ViewModel.SinnVpp2 / 1000).ToString()); sb.Append(Properties.Settings.Default.CsvSeperator);
                sb.Append((ViewModel.CosnVpp2 / 1000).ToString()); sb.Append(Properties.Settings.Default.CsvSeperator);
                sb.Append((ViewModel.SinOffset2 / 1000).ToString()); sb.Append(Properties.Settings.Default.CsvSeperator);
                sb.Append((ViewModel.CosOffset2 / 1000).ToString()); sb.Append(Properties.Settings.Default.CsvSeperator);
                sb.Append(ViewModel.AmpMismatch2.ToString());
            }

            // Each row goes through the logger service to DestinationPath; this path is separate
            // from the StreamWriter that Logger_DoWork uses in scrolling mode.
            _loggerService.LogData(sb.ToString(), null, LogDestination.File, ViewModel.DestinationPath);
        }

        /// <summary>
        /// Appends the footer through the logger service; it is called when the logger worker
        /// finishes, or from StopMeasurement in trigger mode.
        /// </summary>
        private void WriteLoggerFooter()
        {
            _loggerService.WriteCSVFooter(ViewModel.DestinationPath);
        }

        /// <summary>
        /// Resets the readouts, empties every buffer and series and redraws an empty plot. A
        /// running reader or DataPrepare_DoWork can refill them with its next frame.
        /// </summary>
        private void ClearValues()
        {
            // The reader and log buffers are emptied along with the plotted points so that no
            // stale frame is redrawn after a clear.
            _graphBuffer.Clear();
            _logBuffer.Clear();

            // Only the scrolling readouts are zeroed; the trigger-mode peak-to-peak, offset and
            // mismatch values keep their last values.
            ViewModel.Position1 = 0;
            ViewModel.Position2 = 0;
            ViewModel.Magnitude1 = 0;
            ViewModel.Magnitude2 = 0;
            ViewModel.Sin1 = 0;
            ViewModel.Cos1 = 0;
            ViewModel.Sinn1 = 0;
            ViewModel.Cosn1 = 0;
            ViewModel.Sin2 = 0;
            ViewModel.Cos2 = 0;
            ViewModel.Sinn2 = 0;
            ViewModel.Cosn2 = 0;

            // The point lists are cleared under the same lock that DataPrepare_DoWork and
            // Timer_Tick use for them.
            lock (_sin1Data)
            {
                _sin1Data.Clear();
                _sin2Data.Clear();
                _cos1Data.Clear();
                _cos2Data.Clear();
                _sinn1Data.Clear();
                _sinn2Data.Clear();
                _cosn1Data.Clear();
                _cosn2Data.Clear();
                _position1Data.Clear();
                _position2Data.Clear();
            }
            _lineSeriesSin1.Points.Clear();
            _lineSeriesSin2.Points.Clear();
            _lineSeriesCos1.Points.Clear();
            _lineSeriesCos2.Points.Clear();
            _lineSeriesSinn1.Points.Clear();
            _lineSeriesSinn2.Points.Clear();
            _lineSeriesCosn1.Points.Clear();
            _lineSeriesCosn2.Points.Clear();
            _lineSeriesPos1.Points.Clear();
            _lineSeriesPos2.Points.Clear();
            // The range lines are emptied as well, so they stay empty until SetupGraph or the next
            // worker start calls SetupOperationRangeLines.
            _lineSeriesOperationRangeBottom.Points.Clear();
            _lineSeriesOperationRangeTop.Points.Clear();
            // The series list is cleared under SyncRoot to avoid racing a render.
            lock (ViewModel.PlotModel.SyncRoot)
                ViewModel.PlotModel.Series.Clear();
            // Redraws the now empty plot; the axes and failure bands from SetupGraph remain in
            // place.
            ViewModel.PlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Sets which device is shown and which one drives the trigger from the selected module,
        /// then the draw flags and the visibility of the live-value controls. The optional argument
        /// lets it serve as the SelectedModuleIndexChangeEvent handler; the value is ignored.
        /// </summary>
        private void Initialize(string obj = null)
        {
            // Module 0 selects device 1 and any other index device 2; the trigger device follows
            // the shown one.
            if (_zEvkitComm.GetSelectedModule() == 0)
            {
                ViewModel.ShowDevice1 = true;
                ViewModel.ShowDevice2 = false;
                ViewModel.TriggerDevice1 = true;
                ViewModel.TriggerDevice2 = false;
            }
            else
            {
                ViewModel.ShowDevice1 = false;
                ViewModel.ShowDevice2 = true;
                ViewModel.TriggerDevice1 = false;
                ViewModel.TriggerDevice2 = true;
            }

            // With one module, all traces of the shown device are enabled and all of the other
            // device's disabled. If the view model reports these changes,
            // ViewModel_PropertyChanged also saves them to the user settings.
            if (!ViewModel.IsDualModule)
            {
                if (ViewModel.ShowDevice1)
                {
                    ViewModel.DrawAngle1 = true;
                    ViewModel.DrawSin1 = true;
                    ViewModel.DrawCos1 = true;
                    ViewModel.DrawSinn1 = true;
                    ViewModel.DrawCosn1 = true;

                    ViewModel.DrawAngle2 = false;
                    ViewModel.DrawSin2 = false;
                    ViewModel.DrawCos2 = false;
                    ViewModel.DrawSinn2 = false;
                    ViewModel.DrawCosn2 = false;
                }
                else
                {
                    ViewModel.DrawAngle2 = true;
                    ViewModel.DrawSin2 = true;
                    ViewModel.DrawCos2 = true;
                    ViewModel.DrawSinn2 = true;
                    ViewModel.DrawCosn2 = true;

                    ViewModel.DrawAngle1 = false;
                    ViewModel.DrawSin1 = false;
                    ViewModel.DrawCos1 = false;
                    ViewModel.DrawSinn1 = false;
                    ViewModel.DrawCosn1 = false;
                }
            }
            else
            {
                ViewModel.ShowDevice1 = true;
                ViewModel.ShowDevice2 = true;
                ViewModel.DrawAngle1 = true;
                ViewModel.DrawSin1 = true;
                ViewModel.DrawCos1 = true;
                ViewModel.DrawSinn1 = true;
                ViewModel.DrawCosn1 = true;
                ViewModel.DrawAngle2 = true;
                ViewModel.DrawSin2 = true;
                ViewModel.DrawCos2 = true;
                ViewModel.DrawSinn2 = true;
                ViewModel.DrawCosn2 = true;

                // A software trigger is not offered with two modules, so it is switched off before
                // the visibility block below reads it.
                if (ViewModel.UseTrigger)
                    ViewModel.UseTrigger = false; //disable software trigger in dual modul version
            }

            // In trigger mode the live value labels, checkboxes and text boxes are hidden, since
            // Timer_Tick then fills peak-to-peak figures instead of live values; scrolling mode
            // shows them all.
            if (ViewModel.UseTrigger)
            {
                ViewModel.R1LabelVisibility = false;
                ViewModel.R2LabelVisibility = false;
                ViewModel.R1NLabelVisibility = false;
                ViewModel.R2NLabelVisibility = false;
                ViewModel.AngleLabelVisibility = false;

                ViewModel.R1CheckBoxVisibility = false;
                ViewModel.R2CheckBoxVisibility = false;
                ViewModel.R1NCheckBoxVisibility = false;
                ViewModel.R2NCheckBoxVisibility = false;
                ViewModel.AngleCheckBoxVisibility = false;
                ViewModel.AngleCheckBoxVisibility2 = false;

                ViewModel.R1TextBoxVisibility = false;
                ViewModel.R2TextBoxVisibility = false;
                ViewModel.R1NTextBoxVisibility = false;
                ViewModel.R2NTextBoxVisibility = false;
                ViewModel.AngleTextBoxVisibility = false;
                ViewModel.AngleTextBoxVisibility2 = false;
            }
            else
            {
                ViewModel.R1LabelVisibility = true;
                ViewModel.R2LabelVisibility = true;
                ViewModel.R1NLabelVisibility = true;
                ViewModel.R2NLabelVisibility = true;
                ViewModel.AngleLabelVisibility = true;

                ViewModel.R1CheckBoxVisibility = true;
                ViewModel.R2CheckBoxVisibility = true;
                ViewModel.R1NCheckBoxVisibility = true;
                ViewModel.R2NCheckBoxVisibility = true;
                ViewModel.AngleCheckBoxVisibility = true;
                ViewModel.AngleCheckBoxVisibility2 = true;

                ViewModel.R1TextBoxVisibility = true;
                ViewModel.R2TextBoxVisibility = true;
                ViewModel.R1NTextBoxVisibility = true;
                ViewModel.R2NTextBoxVisibility = true;
                ViewModel.AngleTextBoxVisibility = true;
                ViewModel.AngleTextBoxVisibility2 = true;
            }
        }

        /// <summary>
        /// Recomputes the start button state when the communication layer reports a busy change;
        /// the string argument is ignored.
        /// </summary>
        private void HandleCommunicationBusyEvent(string nothing)
        {
            // The start button is enabled only when both CMD mode reads have finished and the
            // interface is not the PIO tab.
            if (_communicationState.ReadingInCMDModeFinished && _communicationState.ReadingInCMDModeTabFinished && _zEvkitComm.GetSelectedInterface != 0)
            {
                // PIO tab - enable start button
                ViewModel.StartStopButtonEnabled = true;
            }
            else
            {
                ViewModel.StartStopButtonEnabled = false;
            }
        }

        /// <summary>
        /// Handles the MeasurementsChangeState event; strings other than the two handled values are
        /// ignored.
        /// </summary>
        private void HandleMeasChangeState(string obj)
        {
            // "StartWorkers" arrives after StartMeasurement has set the task, and launches the
            // background workers.
            if (obj == "StartWorkers")
            {
                Console.WriteLine("OVVP(HandleMeasChangeState): StartWorkers");

                ViewModel.MeasurementNotRunning = false;
                // Workers are launched only here, after the communication layer has answered the
                // task set in StartMeasurement.
                StartMeasurementWorkers();
                ViewModel.StartStopButtonLabel = "Stop";
            }
            else if (obj == "Stop")
            {
                Console.WriteLine("OVVP(HandleMeasChangeState): Stop");

                // Setting this flag is what ends every worker loop, and the logger then drains its
                // remaining queue.
                ViewModel.MeasurementNotRunning = true;
                ViewModel.StartStopButtonLabel = "Start";
            }
        }

        /// <summary>
        /// Handles both connect and disconnect events. "connect" re-reads the module configuration
        /// and enables the start button for the CMD tab; any other status resets the button and run
        /// flag.
        /// </summary>
        private void ConnectionChanged(string status)
        {
            if (status == "connect")
            {
                // A fresh connection starts with no run active, which also ends any worker loop
                // still polling the flag.
                ViewModel.MeasurementNotRunning = true;

                if (_zEvkitComm.GetSelectedInterface == 0)
                {
                    // PIO tab - disable start button
                    ViewModel.StartStopButtonEnabled = false;
                }
                else
                {
                    // CMD tab - enable start button
                    ViewModel.StartStopButtonEnabled = true;
                }

                try
                {
                    ViewModel.IsDualModule = _zEvkitComm.GetPowerBothDevices();
                }
                catch
                {
                    ViewModel.IsDualModule = false;
                }

                // The hardware is queried again here, instead of using IsDualModule, so a throwing
                // call in the try above would throw here too.
                if (_zEvkitComm.GetPowerBothDevices())
                {
                    ViewModel.TriggerBorderVisibility = false; //statische Triggerdarstellung verbergen
                }

                else if (!_zEvkitComm.GetPowerBothDevices())
                {
                    ViewModel.TriggerBorderVisibility = true; //statische Triggerdarstellung darstellen
                }

            }
            else
            {
                // The button is disabled and reset to its start label for the disconnected state.
                ViewModel.StartStopButtonEnabled = false;
                ViewModel.StartStopButtonLabel = _localizationService.GetResourceString("OutputView.Button.Content.Start");
                ViewModel.StartStopButtonTooltip = _localizationService.GetResourceString("OutputView.Button.Content.Start.Tooltip");
                ViewModel.MeasurementNotRunning = true;

                // After a disconnect, a short pause comes before Initialize queries the module
                // selection again.
                Thread.Sleep(50);
            }
            // Initialize runs for both statuses, so the shown devices follow the selected module
            // after every connection change.
            Initialize();
        }

        /// <summary>
        /// Single toggle behind the start and stop command, also invoked through the dispatcher by
        /// the triggered readers when period detection fails. Starting clears the graph buffer and
        /// re-reads the output mode before StartMeasurement, so the reader chosen later matches the
        /// chip.
        /// </summary>
        private void StartStopMeasurement()
        {
            if (!ViewModel.MeasurementNotRunning)
            {
                _loggerService.LogData("Output: Stopping measurement");
                StopMeasurement();
            }
            else
            {
                _loggerService.LogData("Output: Starting measurement");
                _graphBuffer.Clear();
                OutputModeChecker2550();
                StartMeasurement();
            }
        }

        /// <summary>
        /// Saves view settings to the user settings and rebuilds the axes when the window, period
        /// count or trigger mode changes. Property names not listed fall to default and are
        /// ignored.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_propertyChangeLock)
            {
                return;
            }

            switch (e.PropertyName)
            {
                // BufferSize is the time window of the scrolling view, so the axes are rebuilt
                // whenever it changes.
                case "BufferSize":
                    SetupGraph();
                    _manager.Settings.UserSettings.OutputPresenter.TimeSpan = ViewModel.BufferSize;
                    break;
                // The period count sets the trigger-mode x range, so the axes are rebuilt; the
                // count is not saved to the user settings here.
                case "NumOfPeriods":
                    SetupGraph();
                    break;
                // Switching trigger mode changes both the axes and which controls are visible, so
                // SetupGraph and Initialize both run. With two modules Initialize turns UseTrigger
                // off, which, if the view model reports it, comes back through this same case.
                case "UseTrigger":
                    SetupGraph();
                    Initialize();
                    _manager.Settings.UserSettings.OutputPresenter.UseTrigger = ViewModel.UseTrigger;
                    break;
                case "UseHighRez":
                    break;
                // Each draw flag is saved as soon as it changes; because Initialize and
                // UpdateGraphType set these flags too, their choices are saved the same way.
                case "DrawSin1":
                    _manager.Settings.UserSettings.OutputPresenter.ShowSin1 = ViewModel.DrawSin1;
                    break;
                case "DrawSin2":
                    _manager.Settings.UserSettings.OutputPresenter.ShowSin2 = ViewModel.DrawSin2;
                    break;
                case "DrawCos1":
                    _manager.Settings.UserSettings.OutputPresenter.ShowCos1 = ViewModel.DrawCos1;
                    break;
                case "DrawCos2":
                    _manager.Settings.UserSettings.OutputPresenter.ShowCos2 = ViewModel.DrawCos2;
                    break;
                case "DrawSinn1":
                    _manager.Settings.UserSettings.OutputPresenter.ShowSinn1 = ViewModel.DrawSinn1;
                    break;
                case "DrawSinn2":
                    _manager.Settings.UserSettings.OutputPresenter.ShowSinn2 = ViewModel.DrawSinn2;
                    break;
                case "DrawCosn1":
                    _manager.Settings.UserSettings.OutputPresenter.ShowCosn1 = ViewModel.DrawCosn1;
                    break;
                case "DrawCosn2":
                    _manager.Settings.UserSettings.OutputPresenter.ShowCosn2 = ViewModel.DrawCosn2;
                    break;
                case "DrawAngle1":
                    _manager.Settings.UserSettings.OutputPresenter.ShowPos1 = ViewModel.DrawAngle1;
                    break;
                case "DrawAngle2":
                    _manager.Settings.UserSettings.OutputPresenter.ShowPos2 = ViewModel.DrawAngle2;
                    break;
                case "DestinationPath":
                    _manager.Settings.UserSettings.OutputPresenter.DestinationPath = ViewModel.DestinationPath;
                    break;
                case "SaveToFileBool":
                    _manager.Settings.UserSettings.OutputPresenter.SaveToFileBool = ViewModel.SaveToFileBool;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Restores the last configuration values.
        /// </summary>
        private void RestoreLastConfigurationValues()
        {
            // Property change handling is suppressed while settings are restored, so the restored
            // values are not written straight back, and SetupGraph does not run on a half-restored
            // state.
            _propertyChangeLock = true;
            // The save choice and path are restored first; UseTrigger is saved by the handler but
            // not restored here.
            ViewModel.SaveToFileBool = _manager.Settings.UserSettings.OutputPresenter.SaveToFileBool;
            ViewModel.DestinationPath = _manager.Settings.UserSettings.OutputPresenter.DestinationPath;
            ViewModel.DrawSin1 = _manager.Settings.UserSettings.OutputPresenter.ShowSin1;
            ViewModel.DrawSin2 = _manager.Settings.UserSettings.OutputPresenter.ShowSin2;
            ViewModel.DrawCos1 = _manager.Settings.UserSettings.OutputPresenter.ShowCos1;
            ViewModel.DrawCos2 = _manager.Settings.UserSettings.OutputPresenter.ShowCos2;
            ViewModel.DrawSinn1 = _manager.Settings.UserSettings.OutputPresenter.ShowSinn1;
            ViewModel.DrawSinn2 = _manager.Settings.UserSettings.OutputPresenter.ShowSinn2;
            ViewModel.DrawCosn1 = _manager.Settings.UserSettings.OutputPresenter.ShowCosn1;
            ViewModel.DrawCosn2 = _manager.Settings.UserSettings.OutputPresenter.ShowCosn2;
            ViewModel.DrawAngle1 = _manager.Settings.UserSettings.OutputPresenter.ShowPos1;
            ViewModel.DrawAngle2 = _manager.Settings.UserSettings.OutputPresenter.ShowPos2;
            // TimeSpan holds the saved window in ms, the width of the scrolling x axis.
            ViewModel.BufferSize = _manager.Settings.UserSettings.OutputPresenter.TimeSpan;
            _propertyChangeLock = false;

            // BufferSize is checked after the lock is released, so the fallback of 100 is also
            // saved back to the settings and rebuilds the graph.
            if (ViewModel.BufferSize == 0)
                ViewModel.BufferSize = 100;
        }

        /// <summary>
        /// Selects the measurement save file command.
        /// </summary>
        private void SelectMeasurementSaveFileCommand()
        {
            SaveFileDialogResult results = _dialogService.ShowSaveFileDialog(_localizationService.GetResourceString("OutputViewPresenter.ExecuteSelectMeasurementSaveFileCommand.SaveDialogMeasurementFileFilter"),
                "csv", _localizationService.GetResourceString("OutputViewPresenter.GroupBox.Header.OpenMeaurementLogFileDialogTitle"), "OutputMeasurements", 4);
            // Result is a nullable bool, and only an explicit true stores the chosen path; a
            // cancelled or closed dialog keeps the old one.
            if (results.Result != null)
            {
                if (results.Result.Value)
                {
                    ViewModel.DestinationPath = results.FileName;
                    // The path is also saved directly, so it is stored even while the property
                    // handler is suppressed.
                    _manager.Settings.UserSettings.OutputPresenter.DestinationPath = ViewModel.DestinationPath;

                }
            }
        }

        /// <summary>
        /// Setup Oxyplot Graphs
        /// </summary>
        private void SetupGraph(int customTimespan = 0)
        {
            // Rebuilds the axes, failure bands and range lines from the current mode. The readers
            // call it through the dispatcher with a detected window; since they do so in trigger
            // mode, that window then only affects x_steps and the font size. Exceptions are only
            // written to the console.
            try
            {
                // New axis and annotation objects are built on every call and swapped in at the
                // end, so the old ones stay on screen until the swap.
                var x = new LinearAxis();
                var y = new LinearAxis();
                var deg = new LinearAxis();
                var oor = new RectangleAnnotation();
                var ulr = new RectangleAnnotation();

                // The grey bands are drawn below the axes so they do not cover axis lines and
                // labels.
                oor.Layer = AnnotationLayer.BelowAxes;
                ulr.Layer = AnnotationLayer.BelowAxes;

                // A non-zero customTimespan comes from period detection and overrides the user's
                // window.
                int timespan = customTimespan == 0 ? ViewModel.BufferSize : customTimespan;
                // There are ten x divisions. For example, a 100 ms window gives a 10 ms step.
                // Windows under 1 ms round to 0 and are raised to 0.1.
                double x_steps = Math.Round(timespan / 10.0, 0, MidpointRounding.AwayFromZero);

                if (x_steps < 0.1)
                    x_steps = 0.1;

                // In single-ended mode the negative series are dropped from the plot here, not in
                // the draw loop.
                if (_isSingleEnded)
                {
                    // Timer_Tick rebuilds the series list on every draw, so this removal only
                    // affects what is shown until the next draw.
                    ViewModel.PlotModel.Series.Remove(_lineSeriesSinn1);
                    ViewModel.PlotModel.Series.Remove(_lineSeriesCosn1);
                }

                // In trigger mode the x axis is the angle itself, so the separate angle traces are
                // removed and the Deg axis is hidden.
                if (ViewModel.UseTrigger)
                {
                    ViewModel.PlotModel.Series.Remove(_lineSeriesPos1);
                    ViewModel.PlotModel.Series.Remove(_lineSeriesPos2);

                    deg.IsAxisVisible = false;
                    // _xAxisMin and _xAxisMax hold one period, 0 to 360; the axis below scales
                    // them by NumOfPeriods.
                    _xAxisMin = 0;
                    _xAxisMax = 360;

                    x.Position = AxisPosition.Bottom;
                    // In trigger mode the x axis is electrical degrees across NumOfPeriods
                    // periods. For example, 3 periods span 0 to 1080 with a step of 135.
                    x.Minimum = _xAxisMin * ViewModel.NumOfPeriods;
                    x.Maximum = _xAxisMax * ViewModel.NumOfPeriods;
                    x.AbsoluteMinimum = _xAxisMin * ViewModel.NumOfPeriods;
                    x.AbsoluteMaximum = _xAxisMax * ViewModel.NumOfPeriods;
                    x.IsZoomEnabled = false;
                    x.IsPanEnabled = false;
                    x.Key = "X";
                    x.Title = "Position (electrical °)";
                    x.MajorGridlineStyle = LineStyle.None;
                    x.MinorGridlineStyle = LineStyle.None;
                    // For example, with 2 periods both steps are 90 electrical degrees on a 0 to
                    // 720 axis.
                    x.MajorStep = 45 * ViewModel.NumOfPeriods;
                    x.MinorStep = 45 * ViewModel.NumOfPeriods;

                    y.Position = AxisPosition.Left;
                    // The voltage axis uses the range from _yAxisMin and _yAxisMax, 0 to 5 unless
                    // UpdateGraphType has changed it.
                    y.Minimum = _yAxisMin;
                    y.Maximum = _yAxisMax;
                    y.AbsoluteMinimum = _yAxisMin;
                    y.AbsoluteMaximum = _yAxisMax;
                    y.IsZoomEnabled = false;
                    y.IsPanEnabled = false;
                    y.Key = "Raw";
                    y.Title = "Voltage (volts)";
                    // Labels use the value's default ToString, so the current culture decides the
                    // decimal mark.
                    y.LabelFormatter = (val) => val.ToString();
                    y.MajorGridlineStyle = LineStyle.None;
                    y.MinorGridlineStyle = LineStyle.None;
                    // Ten divisions up to the top value; a top of 5 gives a step of 0.5, and 5000
                    // after a mode change gives 500.
                    y.MajorStep = _yAxisMax / 10;
                    y.MinorStep = _yAxisMax / 10;

                    // The failure bands are fixed at 4.8 to 5 V and 0 to 0.2 V.
                    oor.MaximumY = 5;
                    oor.MinimumY = 4.8;
                    // The bands stretch across all NumOfPeriods periods of the x axis.
                    oor.MinimumX = _xAxisMin * ViewModel.NumOfPeriods;
                    oor.MaximumX = _xAxisMax * ViewModel.NumOfPeriods;
                    oor.Fill = OxyColors.LightGray;
                    oor.Text = "High Failure Band";

                    ulr.MaximumY = 0.2;
                    ulr.MinimumY = 0;
                    ulr.MinimumX = _xAxisMin * ViewModel.NumOfPeriods;
                    ulr.MaximumX = _xAxisMax * ViewModel.NumOfPeriods;
                    ulr.Fill = OxyColors.LightGray;
                    ulr.Text = "Low Failure Band";
                }
                else
                {
                    // In scrolling mode the x axis runs from -timespan to 0 with the newest sample
                    // at 0, and the scrolling readers trim points older than this new _xAxisMin.
                    _xAxisMin = -timespan;
                    _xAxisMax = 0;
                    x.Position = AxisPosition.Bottom;
                    x.Minimum = _xAxisMin;
                    x.Maximum = _xAxisMax;
                    x.AbsoluteMinimum = _xAxisMin;
                    x.AbsoluteMaximum = _xAxisMax;
                    x.IsZoomEnabled = false;
                    x.IsPanEnabled = false;
                    x.Key = "X";
                    x.Title = "Time (ms)";
                    x.MajorGridlineStyle = LineStyle.None;
                    x.MinorGridlineStyle = LineStyle.None;
                    x.MajorStep = x_steps;
                    x.MinorStep = x_steps;

                    y.Position = AxisPosition.Left;
                    y.Minimum = _yAxisMin;
                    y.Maximum = _yAxisMax;
                    y.AbsoluteMinimum = _yAxisMin;
                    y.AbsoluteMaximum = _yAxisMax;
                    y.IsZoomEnabled = false;
                    y.IsPanEnabled = false;
                    y.Key = "Raw";
                    y.Title = "Voltage (volts)";
                    y.LabelFormatter = (val) => val.ToString();
                    y.MajorGridlineStyle = LineStyle.None;
                    y.MinorGridlineStyle = LineStyle.None;
                    y.MajorStep = _yAxisMax / 10;
                    y.MinorStep = _yAxisMax / 10;

                    // The right-hand angle axis is fixed at 0 to 360 in 90 degree steps and serves
                    // only the series keyed "Deg".
                    deg.Position = AxisPosition.Right;
                    deg.Minimum = 0;
                    deg.Maximum = 360;
                    deg.AbsoluteMinimum = 0;
                    deg.AbsoluteMaximum = 360;
                    deg.IsZoomEnabled = false;
                    deg.IsPanEnabled = false;
                    deg.Key = "Deg";
                    deg.Title = "Deg";
                    // Angle labels are truncated to whole degrees.
                    deg.LabelFormatter = (val) => ((int)val).ToString();
                    deg.MajorStep = 90;
                    deg.MinorStep = 90;
                    deg.IsAxisVisible = true;

                    oor.MaximumY = 5;
                    oor.MinimumY = 4.8;
                    oor.MinimumX = _xAxisMin;
                    oor.MaximumX = _xAxisMax;
                    oor.Fill = OxyColors.LightGray;
                    oor.Text = "High Failure Band";

                    ulr.MaximumY = 0.2;
                    ulr.MinimumY = 0;
                    ulr.MinimumX = _xAxisMin;
                    ulr.MaximumX = _xAxisMax;
                    ulr.Fill = OxyColors.LightGray;
                    ulr.Text = "Low Failure Band";
                }

                // The range lines use _xAxisMin and _xAxisMax, so they must be set up after both
                // branches above.
                SetupOperationRangeLines();

                // All three axes are always added; in trigger mode the deg axis gets no key and is
                // hidden, and Timer_Tick leaves the angle series out.
                ViewModel.PlotModel.Axes.Clear();
                ViewModel.PlotModel.Axes.Add(x);
                ViewModel.PlotModel.Axes.Add(y);
                ViewModel.PlotModel.Axes.Add(deg);
                ViewModel.PlotModel.Annotations.Clear();
                ViewModel.PlotModel.Annotations.Add(oor);
                ViewModel.PlotModel.Annotations.Add(ulr);

                // A 0.1 step means a very short window with dense labels, so a smaller font is
                // used.
                if (x_steps == 0.1)
                {
                    ViewModel.PlotModel.DefaultFontSize = 8;
                }
                else
                {
                    ViewModel.PlotModel.DefaultFontSize = 12;
                }


                // InvalidatePlot(true) asks OxyPlot to refresh the data as well as redraw.
                ViewModel.PlotModel.InvalidatePlot(true);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Called by SetupGraph and at the start of DataPrepare_DoWork, which runs on a worker
        /// thread.
        /// </summary>
        private void SetupOperationRangeLines()
        {
            // The range lines span the current x axis at plus and minus the calibrated maximum
            // output for the selected supply. Other supply values leave the previous points in
            // place.
            if (_zEvkitComm.GetSelectedVdd() == (int)Vdd.Value3v3)
            {
                _lineSeriesOperationRangeTop.Points.Clear();
                // For example, with a calibrated maximum of 2.0 and an x range of -100 to 0, the
                // top line runs from (-100, 2.0) to (0, 2.0) and the bottom line at -2.0.
                _lineSeriesOperationRangeTop.Points.Add(new DataPoint(_xAxisMin, _operationRange3v3));
                _lineSeriesOperationRangeTop.Points.Add(new DataPoint(_xAxisMax, _operationRange3v3));
                _lineSeriesOperationRangeBottom.Points.Clear();
                _lineSeriesOperationRangeBottom.Points.Add(new DataPoint(_xAxisMin, -_operationRange3v3));
                _lineSeriesOperationRangeBottom.Points.Add(new DataPoint(_xAxisMax, -_operationRange3v3));
            }
            else if (_zEvkitComm.GetSelectedVdd() == (int)Vdd.Value5v0)
            {
                _lineSeriesOperationRangeTop.Points.Clear();
                _lineSeriesOperationRangeTop.Points.Add(new DataPoint(_xAxisMin, _operationRange5v0));
                _lineSeriesOperationRangeTop.Points.Add(new DataPoint(_xAxisMax, _operationRange5v0));
                _lineSeriesOperationRangeBottom.Points.Clear();
                _lineSeriesOperationRangeBottom.Points.Add(new DataPoint(_xAxisMin, -_operationRange5v0));
                _lineSeriesOperationRangeBottom.Points.Add(new DataPoint(_xAxisMax, -_operationRange5v0));
            }
        }

        /// <summary>
        /// Finds the signal period for the single-module triggered readers, starting at
        /// ADC_SAMPLERATE_781_25kHz and stepping the rate enum on each failed try. It returns the
        /// last value from GetPeriodTime, and callers compare that against PeriodThreshold
        /// themselves.
        /// </summary>
        private double PeriodDetection(ADC_TRIGGER_MODES triggerCh)
        {
            double periodTime = -1;
            // Only the first output of each read is analysed; the second is discarded.
            double[] signal, waste;
            // Each try reads 300 samples, so stepping to a slower rate stretches the same count
            // over a longer time and can resolve a longer period.
            uint sample_count = 300;
            ADC_SAMPLERATES current_samplerate = ADC_SAMPLERATES.ADC_SAMPLERATE_781_25kHz;

            // Updates to the spinner go through the dispatcher, because this method runs on a
            // worker thread.
            Application.Current.Dispatcher.Invoke(new Action(() => ViewModel.ShowPeriodDetectCircle = true));
            do //check periodTime for all samplerates
            {
                Console.WriteLine("Trying samplerate " + current_samplerate.ToString());
                _calibrationService.ReadData(current_samplerate, sample_count, out signal, out waste, 0, triggerCh);

                // An all-zero start is logged only; detection still runs on it.
                if (signal[0] == 0 && signal[1] == 0 && signal[2] == 0 && signal[3] == 0)
                    Console.WriteLine("Period detection: sinRaw is 0s");

                periodTime = _calibrationService.GetPeriodTime(ref signal, current_samplerate, false);
                // Each step raises the enum to the next rate until a usable period is found or the
                // slowest listed rate has been tried. The loop also exits when the measurement is
                // stopped, and then returns the last measured value.
                if (periodTime <= PeriodThreshold) //Period time too low for current samplerate -> try next samplerate
                {
                    current_samplerate++;
                    if (current_samplerate <= ADC_SAMPLERATES.ADC_SAMPLERATE_48_828125kHz)
                        continue;
                    else
                        break;
                }
                else
                {
                    Console.WriteLine("Period Detected: " + periodTime + " | @ Samplerate " + current_samplerate);
                    break;
                }
            } while (!ViewModel.MeasurementNotRunning);
            // The spinner is hidden on every exit from the loop, including a stop.
            Application.Current.Dispatcher.Invoke(new Action(() => ViewModel.ShowPeriodDetectCircle = false));

            return periodTime;
        }

        /// <summary>
        /// Triggered reader for one module with differential output. It detects the period, sizes
        /// the window and sample rate from it, then repeatedly arms an edge trigger, reads a
        /// four-channel frame and replaces _graphBuffer with one point per processed sample. Times
        /// are in ms from the first sample, and only the shown device's fields are filled.
        /// </summary>
        private void Reader_Single_HighRes_Differential_DoWork(object sender, DoWorkEventArgs e)
        {
            uint sample_count = 0, processed_samples = 0;
            // Becomes the sample spacing in ms once the sample rate is chosen below.
            double period = 1;
            double periodTime;
            int halfVDD, timespan = 0;
            halfVDD = GetHalfVDD();
            uint rel_trig = 0;
            // Copied once, so the whole run writes into one device's fields even if the selection
            // changes.
            bool showdevice1 = ViewModel.ShowDevice1;
            ushort[,] res;
            ADC_SAMPLERATES samplerate = ADC_SAMPLERATES.ADC_SAMPLERATE_781_25kHz;
            // Device 1 triggers on a rising edge and device 2 on a falling edge, following
            // TriggerDevice1.
            ADC_TRIGGER_MODES trigMode = ViewModel.TriggerDevice1 ? ADC_TRIGGER_MODES.RISING_EDGE : ADC_TRIGGER_MODES.FALLING_EDGE;
            List<LogDataPoint> buffer = new List<LogDataPoint>();

            // The selected module is routed before the ADC starts, passing the analog I2C flag
            // along.
            _zEvkitComm.SelectModule(_zEvkitComm.GetSelectedModule(), _zEvkitComm.GetIsAnalogI2c());
            _zEvkitComm.DIFF_StartADC(false, true, _isSingleEnded);

            periodTime = PeriodDetection(trigMode);
            // The stop button may be pressed during period detection. Returning here skips
            // hardware setup, and the finally-style cleanup below is not reached on this path.
            if (ViewModel.MeasurementNotRunning) //cancel if measurement was stopped in meantime
            {
                return;
            }

            // A period above PeriodThreshold counts as detected, matching the test inside
            // PeriodDetection.
            if (periodTime > PeriodThreshold) //stop if period detection failed
            {
                // The window spans NumOfPeriods plus two periods and is rounded up to whole ms.
                // For example, a 3.2 ms period with 2 periods gives ceil(3.2 * 4) = 13 ms. The two
                // extra periods leave room to find a wrap point on both sides of the plotted span.
                timespan = (int)Math.Ceiling(periodTime * (ViewModel.NumOfPeriods + 2));
                // Invoke waits until SetupGraph has finished on the UI thread, so the axes are
                // ready before the sample rate is chosen.
                Application.Current.Dispatcher.Invoke(new Action(() => SetupGraph(timespan)));
            }
            else
            {
                // On failure the measurement is toggled off through the UI thread so the button
                // state and communication task stay consistent.
                _messageService.ShowInformation("Can't detect period time!", SeverityEnum.Warning, true);
                Application.Current.Dispatcher.Invoke(new Action(() => StartStopMeasurement()));
                return;
            }

            // OptimalSamplerate picks a rate between the two given bounds for the window and fills
            // rel_trig for TriggerADC, sample_count for the read and processed_samples for the
            // conversion loop below.
            samplerate = _calibrationService.OptimalSamplerate(timespan, 300, ADC_SAMPLERATES.ADC_SAMPLERATE_48_828125kHz, ADC_SAMPLERATES.ADC_SAMPLERATE_781_25kHz,
                ref rel_trig, ref sample_count, ref processed_samples);
            // This is the sample spacing in ms. For example, a table entry of 781250 Hz gives
            // 0.00128 ms per sample.
            period = (double)1000 / (double)_calibrationService.Samplerates[(int)samplerate];

            Stopwatch sw1 = new Stopwatch();
            // Holds the trigger wait of the current capture for the timing summary.
            long triggerWait = 0;

            // In 4-wire or analog I2C mode the interfaces are closed and the IC reset before
            // triggered reads. The matching Initialize calls after the loop bring the interface
            // back.
            if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
            {
                _zEvkitComm.CloseInterfaces();
                _zEvkitComm.ResetIC(_zEvkitComm.GetSelectedModule());
                Thread.Sleep(30);
            }

            while (!ViewModel.MeasurementNotRunning)
            {
                // Each pass times two phases, the wait for the trigger and the data read, and both
                // appear in _debugText.
                sw1.Restart();
                try
                {
                    // Arms the ADC for one triggered capture at the chosen rate and trigger
                    // position.
                    _zEvkitComm.TriggerADC(samplerate, rel_trig, trigMode);
                    Thread.Sleep(5);
                    while (_zEvkitComm.GetSampleIndex() < 32 && !ViewModel.MeasurementNotRunning) Thread.Sleep(0);
                    triggerWait = sw1.ElapsedMilliseconds;

                    sw1.Restart();
                    // Returns channels by samples; rows 0 to 3 are read below as sin, cos, sinn
                    // and cosn.
                    res = _zEvkitComm.DIFF_ReadADC_ALL(sample_count);
                    sw1.Stop();
                    // This summary is shown by the next redraw in Timer_Tick.
                    _debugText = samplerate.ToString() + " | ProcessedSamples: " + processed_samples.ToString() + " | TriggerWaitTime: " + triggerWait.ToString() + " | DataReadTime: " + sw1.ElapsedMilliseconds.ToString() + " | TotalTime: " + (sw1.ElapsedMilliseconds + triggerWait).ToString();

                    // Only frames with at least processed_samples columns are used. A null or
                    // short frame leaves the previous graph data in place.
                    if (res != null && res.GetLength(1) >= processed_samples)
                    {
                        Console.WriteLine("SamplesToProcess" + processed_samples.ToString());

                        // The local list is reused for each frame and copied into _graphBuffer, so
                        // the reader never hands out its own list.
                        buffer.Clear();

                        // Only processed_samples columns are converted, even though sample_count
                        // columns were read.
                        for (int i = 0; i < processed_samples; i++)
                        {
                            // Raw words are reinterpreted as signed 16-bit before conversion, then
                            // rounded to whole mV.
                            double sinp = Math.Round(_calibrationService.RawToMv((short)res[0, i]), 0, MidpointRounding.AwayFromZero);
                            double cosp = Math.Round(_calibrationService.RawToMv((short)res[1, i]), 0, MidpointRounding.AwayFromZero);
                            double sinnp = Math.Round(_calibrationService.RawToMv((short)res[2, i]), 0, MidpointRounding.AwayFromZero);
                            double cosnp = Math.Round(_calibrationService.RawToMv((short)res[3, i]), 0, MidpointRounding.AwayFromZero);
                            // The angle is taken from the rounded mV values, so it matches the
                            // plotted voltages.
                            double angle = CalculateDifferentialPosition(sinp, cosp, sinnp, cosnp);

                            if (showdevice1)
                            {
                                buffer.Add(new LogDataPoint
                                {
                                    Sin1 = sinp / 1000.0,
                                    Cos1 = cosp / 1000.0,
                                    Sinn1 = sinnp / 1000.0,
                                    Cosn1 = cosnp / 1000.0,
                                    Pos1 = angle,
                                    Time1 = period * i,
                                });
                            }
                            else
                            {
                                buffer.Add(new LogDataPoint
                                {
                                    Sin2 = sinp / 1000.0,
                                    Cos2 = cosp / 1000.0,
                                    Sinn2 = sinnp / 1000.0,
                                    Cosn2 = cosnp / 1000.0,
                                    Pos2 = angle,
                                    Time2 = period * i,
                                });
                            }
                        }
                        // The lock is held only for the copy, after the whole frame has been
                        // converted.
                        lock (_graphBuffer)
                        {
                            _graphBuffer.Clear();
                            _graphBuffer.AddRange(buffer);
                        }

                        // The flag is raised after the copy, so DataPrepare_DoWork never sees it
                        // before the frame is complete.
                        _newDataToProcess = true;
                    }
                }
                catch (Exception ex)
                {
                    // A failed capture is printed and the loop arms the next trigger.
                    Console.WriteLine(ex.ToString());
                }
            }
            // The ADC is returned to free-running mode before stopping, so the next start does not
            // wait for a trigger edge.
            _zEvkitComm.TriggerADC(samplerate, rel_trig, ADC_TRIGGER_MODES.FREE_RUNNING);
            _zEvkitComm.StopADC();

            // Each wiring flag that is set closes the interfaces and reinitialises the selected
            // module at the current supply; the two calls differ only in their last argument.
            if (_zEvkitComm.GetIs4Wire())
            {
                _zEvkitComm.CloseInterfaces();
                _zEvkitComm.Initialize(_zEvkitComm.GetSelectedModule(), 0, _zEvkitComm.GetSelectedVdd(), false, true, true);
                Thread.Sleep(30);
            }

            if (_zEvkitComm.GetIsAnalogI2c())
            {
                _zEvkitComm.CloseInterfaces();
                _zEvkitComm.Initialize(_zEvkitComm.GetSelectedModule(), 0, _zEvkitComm.GetSelectedVdd(), false, true, false);
                Thread.Sleep(30);
            }
        }

        /// <summary>
        /// Prints why the reader ended and sets ReadingNotInCMDModeFinished for the communication
        /// layer. Error is checked before Cancelled and Result, since reading Result after an error
        /// throws.
        /// </summary>
        private void Reader_Single_HighRes_Differential_DoWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Console.WriteLine("OVP(reader_DoWorkCompleted)");
            string reason = "";
            if (e.Error != null)
            {
                reason = e.Error.Message;
            }
            else if (e.Cancelled)
            {
                reason = "Canceled";
            }
            else if (e.Result != null)
            {
                reason = e.Result.ToString();
            }
            Console.WriteLine("reader_complete_reason: " + reason);

            _communicationState.ReadingNotInCMDModeFinished = true;
        }

        /// <summary>
        /// Triggered reader for two modules. It detects the period on the trigger device's half of
        /// an interleaved read, then captures frames where even samples belong to device 1 and odd
        /// ones to device 2 and pairs them into one point per pair. Only rows 0 and 1 are
        /// converted, the angle uses CalculatePosition with half VDD, and the negative-channel
        /// fields are not assigned.
        /// </summary>
        private void Reader_Dual_HighRes_Differential_DoWork(object sender, DoWorkEventArgs e)
        {
            // id receives the number of samples to convert from OptimalSamplerate.
            uint id = 0, rel_trig = 0;
            double sin1 = 0, cos1 = 0, device1Sin = 0, device1Cos = 0, position1 = 0;
            double lastPosition1 = 0;
            double periodTime, period = 1;
            // During detection, 600 interleaved samples give 300 per device.
            uint sample_count_wait = 600;
            double deltadatetime1 = 0;
            // Starts as the user's window and is replaced only if a period is detected.
            int timespan = ViewModel.BufferSize;
            int halfVDD = GetHalfVDD();
            int i = 0;
            // Fixed at 1, so the detection block always runs.
            int analog = 1;
            ushort[,] res;
            // Detection here starts from ADC_SAMPLERATE_12_20703125kHz instead of the
            // single-module starting rate.
            ADC_SAMPLERATES samplerate = ADC_SAMPLERATES.ADC_SAMPLERATE_12_20703125kHz;
            List<LogDataPoint> buffer = new List<LogDataPoint>();
            uint[] samplerates = _calibrationService.Samplerates;
            ADC_TRIGGER_MODES trigMode = ViewModel.TriggerDevice1 ? ADC_TRIGGER_MODES.RISING_EDGE : ADC_TRIGGER_MODES.FALLING_EDGE;

            _zEvkitComm.DIFF_StartADC(true, true, _isSingleEnded);

            if (analog == 1)
            {
                try
                {
                    Application.Current.Dispatcher.Invoke(new Action(() => ViewModel.ShowPeriodDetectCircle = true));
                    do //check periodTime for all samplerates
                    {
                        // Each try restarts the ADC before reading, pausing 5 ms after the stop
                        // and after the start.
                        _zEvkitComm.StopADC();
                        Thread.Sleep(5);
                        _zEvkitComm.DIFF_StartADC(false, true, _isSingleEnded);
                        Thread.Sleep(5);
                        Console.WriteLine("Trying samplerate " + samplerate.ToString());
                        // Only s is used; n is discarded.
                        _calibrationService.ReadData(samplerate, sample_count_wait, out double[] s, out double[] n, 0, trigMode);

                        // The interleaved calibration read is split into the two devices' sample
                        // streams, so the period can be measured on the device that drives the
                        // trigger.
                        double[] signalShortened = new double[s.Count() / 2];
                        double[] signalShortened2 = new double[s.Count() / 2];
                        // For example, samples s0, s1, s2, s3 become {s0, s2} for device 1 and
                        // {s1, s3} for device 2.
                        for (i = 0; i < s.Count(); i++)
                        {
                            if (i % 2 == 0)
                                signalShortened[i / 2] = s[i];
                            else
                                signalShortened2[i / 2] = s[i];
                        }
                        // The stream of the device that drives the trigger is analysed, since that
                        // device defines the capture start.
                        if (ViewModel.TriggerDevice1)
                            periodTime = _calibrationService.GetPeriodTime(ref signalShortened, samplerate, true);
                        else
                            periodTime = _calibrationService.GetPeriodTime(ref signalShortened2, samplerate, true);

                        // A period at or below PeriodThreshold is too short to resolve at this
                        // rate. The sample rate enum is stepped to the next value, up to
                        // ADC_SAMPLERATE_48_828125kHz, before giving up.
                        if (periodTime < PeriodThreshold) //Period time too low for current samplerate -> try next samplerate
                        {
                            samplerate++;
                            if (samplerate <= ADC_SAMPLERATES.ADC_SAMPLERATE_48_828125kHz)
                                continue;
                            else
                                break;
                        }
                        else
                        {
                            Console.WriteLine("Period Detected: " + periodTime + " | @ Samplerate " + samplerate);
                            break;
                        }
                    } while (!ViewModel.MeasurementNotRunning);

                    Application.Current.Dispatcher.Invoke(new Action(() => ViewModel.ShowPeriodDetectCircle = false));
                    // A stop during detection skips the axis update and the warning, but the code
                    // still selects a sample rate before the acquisition loop checks the flag.
                    if (!ViewModel.MeasurementNotRunning)
                    {
                        // A failed detection still leaves timespan at BufferSize, so acquisition
                        // continues with the user's window after the warning.
                        if (periodTime > 0)
                        {
                            timespan = (int)Math.Ceiling(periodTime * (ViewModel.NumOfPeriods + 2));
                            Application.Current.Dispatcher.Invoke(new Action(() => SetupGraph(timespan)));
                        }
                        else
                        {
                            _messageService.ShowInformation("Can't detect period time!", SeverityEnum.Warning, true);
                        }
                    }
                }
                catch
                {
                    // Any exception during detection hides the spinner, warns and toggles the run
                    // off through the UI thread; execution then continues with the sample-rate
                    // selection below.
                    Application.Current.Dispatcher.Invoke(new Action(() => ViewModel.ShowPeriodDetectCircle = false));
                    _messageService.ShowInformation("Can't detect period time!", SeverityEnum.Warning, true);
                    Application.Current.Dispatcher.Invoke(new Action(() => StartStopMeasurement()));
                }
            }

            samplerate = _calibrationService.OptimalSamplerate(timespan, 300, ADC_SAMPLERATES.ADC_SAMPLERATE_48_828125kHz, ADC_SAMPLERATES.ADC_SAMPLERATE_12_20703125kHz,
                ref rel_trig, ref sample_count_wait, ref id);
            // Spacing between consecutive interleaved samples in ms; one device's own samples are
            // two spacings apart.
            period = (double)1000 / (double)samplerates[(int)samplerate];

            Stopwatch sw1 = new Stopwatch();
            long triggerWait = 0;
            while (!ViewModel.MeasurementNotRunning)
            {
                sw1.Restart();
                try
                {
                    _zEvkitComm.TriggerADC(samplerate, rel_trig, trigMode);
                    while (_zEvkitComm.GetSampleIndex() < 32 && !ViewModel.MeasurementNotRunning) Thread.Sleep(0);
                    triggerWait = sw1.ElapsedMilliseconds;

                    sw1.Restart();

                    // Reads sample_count_wait samples as set by OptimalSamplerate.
                    res = _zEvkitComm.DIFF_ReadADC_ALL(sample_count_wait);
                    sw1.Stop();
                    _debugText = samplerate.ToString() + " | ProcessedSamples: " + id.ToString() + " | TriggerWaitTime: " + triggerWait.ToString() + " | DataReadTime: " + sw1.ElapsedMilliseconds.ToString() + " | TotalTime: " + (sw1.ElapsedMilliseconds + triggerWait).ToString();

                    // A short frame is skipped and the trigger is rerun, because indexing up to id
                    // would read past the returned columns.
                    if (res.GetLength(1) < id) //sometimes irregular size of res. (quick fix)
                        continue; //continue BackgroundWorker if res isn't the correct size.

                    buffer.Clear();
                    // An odd id leaves the last even sample without a point.
                    for (i = 0; i < id; i++)
                    {
                        // Each 16-bit word is converted to mV and rounded, and the received
                        // compensation is added before the angle is taken.
                        sin1 = Math.Round(_calibrationService.RawToMv((short)res[0, i]), 0, MidpointRounding.AwayFromZero);
                        sin1 += _sinOffsetCompensationValue;
                        cos1 = Math.Round(_calibrationService.RawToMv((short)res[1, i]), 0, MidpointRounding.AwayFromZero);
                        cos1 += _cosOffsetCompensationValue;

                        // The angle is computed for every sample, but only kept as lastPosition1
                        // on even indices or used as Pos2 on odd ones.
                        position1 = CalculatePosition(sin1, cos1, halfVDD);

                        // Triggered dual reads interleave the two devices sample by sample: even
                        // indices belong to device 1, odd ones to device 2. One point is emitted
                        // per odd index, paired with the preceding even sample, so the buffer
                        // holds half of id.
                        if (i % 2 == 0) //even index. even index -> Device 1. From now Device 1        //even
                        {
                            device1Sin = sin1;
                            device1Cos = cos1;
                            lastPosition1 = position1;
                            // For example, with 0.08 ms spacing, samples 4 and 5 give Time1 0.32
                            // and Time2 0.40.
                            deltadatetime1 = period * i;
                        }
                        else //odd index. odd index -> Device 2. From now Device 2                              //odd
                        {
                            buffer.Add(new LogDataPoint
                            {
                                Sin1 = device1Sin,
                                Cos1 = device1Cos,
                                Pos1 = lastPosition1,
                                Sin2 = sin1,
                                Cos2 = cos1,
                                Pos2 = position1,
                                Time1 = deltadatetime1,
                                Time2 = period * i,
                            });
                        }
                    }
                    lock (_graphBuffer)
                    {
                        _graphBuffer.Clear();
                        _graphBuffer.AddRange(buffer);
                    }
                    _newDataToProcess = true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
            // The ADC is set back to free-running and stopped; this reader does not reinitialise
            // the interfaces afterwards.
            _zEvkitComm.TriggerADC(samplerate, rel_trig, ADC_TRIGGER_MODES.FREE_RUNNING);
            _zEvkitComm.StopADC();
        }

        /// <summary>
        /// Same completion reporting as the other readers.
        /// </summary>
        private void Reader_Dual_HighRes_Differential_DoWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Console.WriteLine("OVP(reader_DoWorkCompleted)");
            string reason = "";
            if (e.Error != null)
            {
                reason = e.Error.Message;
            }
            else if (e.Cancelled)
            {
                reason = "Canceled";
            }
            else if (e.Result != null)
            {
                reason = e.Result.ToString();
            }
            Console.WriteLine("reader_complete_reason: " + reason);

            _communicationState.ReadingNotInCMDModeFinished = true;
        }

        /// <summary>
        /// Free-running reader for scrolling mode with differential output. Each pass reads one
        /// frame of channel values and sample counters, computes angles, appends a point to a local
        /// history trimmed to the visible window and capped at s_maxPoints, publishes a copy to
        /// _graphBuffer and, when saving, queues a point for the logger. Frame values are divided
        /// by 1000 to store volts.
        /// </summary>
        private void Reader_Combined_Lowres_Scrolling_Differential_DoWork(object sender, DoWorkEventArgs e)
        {
            double sin1 = 0; double cos1 = 0; double sinn1 = 0; double cosn1 = 0; double position1 = 0;
            double sin2 = 0; double cos2 = 0; double sinn2 = 0; double cosn2 = 0; double position2 = 0;
            double datetime1 = 0;
            double datetime2 = 0;
            int halfVDD = GetHalfVDD();
            int i;
            // These settings are sampled once at start. Changing the path, the save flag or the
            // module while running does not affect this run.
            bool saveData = (!string.IsNullOrEmpty(ViewModel.DestinationPath) && !ViewModel.MeasurementNotRunning && ViewModel.SaveToFileBool);
            // The flag is copied once so the whole run stays on one device even if the selection
            // changes.
            bool showdevice1 = ViewModel.ShowDevice1; //we need an atomic true/false value
            // Copied once like showdevice1, so the frame layout chosen below stays fixed for the
            // run.
            bool isDualModule = ViewModel.IsDualModule;

            List<LogDataPoint> buffer = new List<LogDataPoint>();
            // Both last counters start at 0, so the first frame adds the counter's raw reading to
            // the time.
            byte currentSampleCounter1 = 0, lastSampleCounter1 = 0;
            byte currentSampleCounter2 = 0, lastSampleCounter2 = 0;
            byte deltaByteCounter = 0;

            // With one module only the selected module is routed; with two, both channels are
            // powered at the selected supply.
            if (!isDualModule)
            {
                _zEvkitComm.SelectModule(_zEvkitComm.GetSelectedModule(), _zEvkitComm.GetIsAnalogI2c());
            }
            else
            {
                _zEvkitComm.PowerControl(Channels.CH0, (byte)_zEvkitComm.GetSelectedVdd(), true);
                _zEvkitComm.PowerControl(Channels.CH1, (byte)_zEvkitComm.GetSelectedVdd(), true);
            }
            _zEvkitComm.DIFF_StartADC(isDualModule, false, _isSingleEnded);

            Thread.Sleep(5);

            // The scrolling readers report no timing, so the debug text is cleared once at start.
            _debugText = "";

            while (!ViewModel.MeasurementNotRunning)
            {
                try
                {
                    int[] result = _zEvkitComm.DIFF_ReadADC();

                    // A null frame is skipped without the yield at the end of the pass and the
                    // loop reads again at once.
                    if (result == null)
                        continue;

                    if (isDualModule)
                    {
                        // In the scrolling frame, cos comes before sin in each pair. Device 1 uses
                        // indices 0 to 3, device 2 uses 6 to 9, and the sample counters are at 12
                        // and 13.
                        sin1 = result[1];
                        cos1 = result[0];
                        sinn1 = result[3];
                        cosn1 = result[2];
                        position1 = CalculateDifferentialPosition(sin1, cos1, sinn1, cosn1);

                        sin2 = result[7];
                        cos2 = result[6];
                        sinn2 = result[9];
                        cosn2 = result[8];
                        position2 = CalculateDifferentialPosition(sin2, cos2, sinn2, cosn2);
                    }
                    else if (showdevice1)
                    {
                        sin1 = result[1];
                        cos1 = result[0];
                        sinn1 = result[3];
                        cosn1 = result[2];

                        position1 = CalculateDifferentialPosition(sin1, cos1, sinn1, cosn1);
                    }
                    else
                    {
                        sin2 = result[1];
                        cos2 = result[0];
                        sinn2 = result[3];
                        cosn2 = result[2];

                        position2 = CalculateDifferentialPosition(sin2, cos2, sinn2, cosn2);
                    }

                    currentSampleCounter1 = (byte)result[12];
                    if (currentSampleCounter1 > lastSampleCounter1)
                    {
                        // A strictly greater reading means no wrap, so the plain difference is the
                        // number of ticks since the last sample.
                        deltaByteCounter = (byte)(currentSampleCounter1 - lastSampleCounter1);
                    }
                    else
                    {
                        // The counter is a byte that wraps at 256, so a smaller or equal reading
                        // means it wrapped. For example, last 250 and current 4 gives 256 - 250 +
                        // 4 = 10 ticks. An equal reading counts as a full 256 ticks, not zero.
                        deltaByteCounter = (byte)(256 - lastSampleCounter1 + currentSampleCounter1);
                    }
                    // Time1 grows by counter ticks, not milliseconds. The scrolling x axis treats
                    // these accumulated ticks as its time base.
                    datetime1 += deltaByteCounter;
                    // The last counter moves on every frame, so the next delta is measured from
                    // this reading.
                    lastSampleCounter1 = currentSampleCounter1;

                    // The second counter is tracked on its own with the same wrap rule, so device
                    // 2 keeps its own time base even when only device 1 is shown.
                    currentSampleCounter2 = (byte)result[13];
                    if (currentSampleCounter2 > lastSampleCounter2)
                    {
                        deltaByteCounter = (byte)(currentSampleCounter2 - lastSampleCounter2);
                    }
                    else
                    {
                        deltaByteCounter = (byte)(256 - lastSampleCounter2 + currentSampleCounter2);
                    }
                    datetime2 += deltaByteCounter;
                    lastSampleCounter2 = currentSampleCounter2;


                    // In a one-module run the other device's fields stay 0 for the whole run,
                    // since their locals are never assigned.
                    LogDataPoint graphPoint = new LogDataPoint
                    {
                        Sin1 = sin1 / 1000.0,
                        Cos1 = cos1 / 1000.0,
                        Sinn1 = sinn1 / 1000.0,
                        Cosn1 = cosn1 / 1000.0,
                        Pos1 = position1,
                        Sin2 = sin2 / 1000.0,
                        Cos2 = cos2 / 1000.0,
                        Sinn2 = sinn2 / 1000.0,
                        Cosn2 = cosn2 / 1000.0,
                        Pos2 = position2,
                        Time1 = datetime1,
                        Time2 = datetime2,
                    };

                    buffer.Add(graphPoint);
                    // This caps the scrolling history at s_maxPoints, which is also the size of
                    // tempbuffer in DataPrepare_DoWork. A larger buffer would overflow that copy.
                    if (buffer.Count() > s_maxPoints)
                        buffer.RemoveAt(0);

                    // This trims points older than the visible window. _xAxisMin is -timespan, so
                    // a point is kept once its time minus the newest time is at least -timespan.
                    // Each removal shifts the list, so the index moves ahead by one and every
                    // other stale point is checked on a pass; the next sample trims further.
                    for (i = 1; i < buffer.Count(); i++)
                    {
                        if (buffer[i].Time1 - datetime1 >= _xAxisMin)
                        {
                            break;
                        }
                        // For example, with _xAxisMin -100, newest time 500 and the second point
                        // at 390, 390 - 500 = -110 is below -100, so the first point is dropped.
                        buffer.RemoveAt(i - 1);
                    }

                    lock (_graphBuffer)
                    {
                        _graphBuffer.Clear();
                        // The graph buffer is replaced as a whole under its lock, so
                        // DataPrepare_DoWork never sees a half-written frame.
                        _graphBuffer.InsertRange(0, buffer);
                    }


                    // The flag is raised after the swap, so DataPrepare_DoWork only sees complete
                    // frames.
                    _newDataToProcess = true;

                    if (saveData)
                    {
                        // A separate point object is queued, so the logger never shares an
                        // instance with the graph history.
                        LogDataPoint loggerPoint = new LogDataPoint
                        {
                            Sin1 = sin1 / 1000.0,
                            Cos1 = cos1 / 1000.0,
                            Sinn1 = sinn1 / 1000.0,
                            Cosn1 = cosn1 / 1000.0,
                            Pos1 = position1,
                            Sin2 = sin2 / 1000.0,
                            Cos2 = cos2 / 1000.0,
                            Sinn2 = sinn2 / 1000.0,
                            Cosn2 = cosn2 / 1000.0,
                            Pos2 = position2,
                            Time1 = datetime1,
                            Time2 = datetime2,
                        };

                        // When the log buffer is full, the reader waits here instead of dropping
                        // samples. A slow logger therefore throttles acquisition.
                        while (!_logBuffer.Put(loggerPoint))
                        {
                            Console.WriteLine("Log buffer full");
                            Thread.Sleep(5);
                        }

                    }

                }
                catch (Exception ex)
                {
                    // A failing pass is printed and the loop keeps reading until the run stops.
                    Console.WriteLine("Reader exception: " + ex.ToString());
                }
                Thread.Sleep(0); // Give resources to other threads

            }
            // Only stops the ADC; this reader never armed a trigger.
            _zEvkitComm.StopADC();
        }

        /// <summary>
        /// Same completion reporting as the other readers.
        /// </summary>
        private void Reader_Combined_Lowres_Scrolling_Differential_DoWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Console.WriteLine("OVP(reader_DoWorkCompleted)");
            string reason = "";
            if (e.Error != null)
            {
                reason = e.Error.Message;
            }
            else if (e.Cancelled)
            {
                reason = "Canceled";
            }
            else if (e.Result != null)
            {
                reason = e.Result.ToString();
            }
            Console.WriteLine("reader_complete_reason: " + reason);

            _communicationState.ReadingNotInCMDModeFinished = true;
        }

        /// <summary>
        /// Same flow as the single-module differential triggered reader, but only rows 0 and 1 are
        /// converted and the angle is taken around half VDD with CalculatePosition.
        /// </summary>
        private void Reader_Single_HighRes_SingleEnded_DoWork(object sender, DoWorkEventArgs e)
        {
            uint sample_count = 0, processed_samples = 0;
            double period = 1;
            double periodTime;
            int halfVDD, timespan = 0;
            halfVDD = GetHalfVDD();
            uint rel_trig = 0;
            bool showdevice1 = ViewModel.ShowDevice1;
            ushort[,] res;
            ADC_SAMPLERATES samplerate = ADC_SAMPLERATES.ADC_SAMPLERATE_781_25kHz;
            ADC_TRIGGER_MODES trigMode = ViewModel.TriggerDevice1 ? ADC_TRIGGER_MODES.RISING_EDGE : ADC_TRIGGER_MODES.FALLING_EDGE;
            List<LogDataPoint> buffer = new List<LogDataPoint>();

            _zEvkitComm.SelectModule(_zEvkitComm.GetSelectedModule(), _zEvkitComm.GetIsAnalogI2c());
            _zEvkitComm.DIFF_StartADC(false, true, _isSingleEnded);

            periodTime = PeriodDetection(trigMode);
            if (ViewModel.MeasurementNotRunning) //cancel if measurement was stopped in meantime
            {
                return;
            }

            if (periodTime > PeriodThreshold) //stop if period detection failed
            {
                timespan = (int)Math.Ceiling(periodTime * (ViewModel.NumOfPeriods + 2));
                Application.Current.Dispatcher.Invoke(new Action(() => SetupGraph(timespan)));
            }
            else
            {
                _messageService.ShowInformation("Can't detect period time!", SeverityEnum.Warning, true);
                Application.Current.Dispatcher.Invoke(new Action(() => StartStopMeasurement()));
                return;
            }

            samplerate = _calibrationService.OptimalSamplerate(timespan, 300, ADC_SAMPLERATES.ADC_SAMPLERATE_48_828125kHz, ADC_SAMPLERATES.ADC_SAMPLERATE_781_25kHz,
                ref rel_trig, ref sample_count, ref processed_samples);
            period = (double)1000 / (double)_calibrationService.Samplerates[(int)samplerate];

            Stopwatch sw1 = new Stopwatch();
            long triggerWait = 0;

            // Same interface reset as the differential single-module reader; the interfaces are
            // restored after the loop.
            if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
            {
                _zEvkitComm.CloseInterfaces();
                _zEvkitComm.ResetIC(_zEvkitComm.GetSelectedModule());
                Thread.Sleep(30);
            }

            while (!ViewModel.MeasurementNotRunning)
            {
                sw1.Restart();
                try
                {
                    _zEvkitComm.TriggerADC(samplerate, rel_trig, trigMode);
                    Thread.Sleep(5);
                    while (_zEvkitComm.GetSampleIndex() < 32 && !ViewModel.MeasurementNotRunning) Thread.Sleep(0);
                    triggerWait = sw1.ElapsedMilliseconds;

                    sw1.Restart();
                    res = _zEvkitComm.DIFF_ReadADC_ALL(sample_count);
                    sw1.Stop();
                    _debugText = samplerate.ToString() + " | ProcessedSamples: " + processed_samples.ToString() + " | TriggerWaitTime: " + triggerWait.ToString() + " | DataReadTime: " + sw1.ElapsedMilliseconds.ToString() + " | TotalTime: " + (sw1.ElapsedMilliseconds + triggerWait).ToString();

                    // A null or short frame is skipped, leaving the previous graph data in place.
                    if (res != null && res.GetLength(1) >= processed_samples)
                    {
                        Console.WriteLine("SamplesToProcess" + processed_samples.ToString());

                        buffer.Clear();

                        for (int i = 0; i < processed_samples; i++)
                        {
                            double sinp = Math.Round(_calibrationService.RawToMv((short)res[0, i]), 0, MidpointRounding.AwayFromZero);
                            double cosp = Math.Round(_calibrationService.RawToMv((short)res[1, i]), 0, MidpointRounding.AwayFromZero);

                            // For example, at 3.3 V sin 1650 and cos 2650 centre to 0 and 1000,
                            // giving 0 degrees.
                            double angle = CalculatePosition(sinp, cosp, halfVDD);

                            if (showdevice1)
                            {
                                buffer.Add(new LogDataPoint
                                {
                                    Sin1 = sinp / 1000.0,
                                    Cos1 = cosp / 1000.0,
                                    Pos1 = angle,
                                    Time1 = period * i,
                                });
                            }
                            else
                            {
                                buffer.Add(new LogDataPoint
                                {
                                    Sin2 = sinp / 1000.0,
                                    Cos2 = cosp / 1000.0,
                                    Pos2 = angle,
                                    Time2 = period * i,
                                });
                            }
                        }
                        lock (_graphBuffer)
                        {
                            _graphBuffer.Clear();
                            _graphBuffer.AddRange(buffer);
                        }

                        _newDataToProcess = true;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
            _zEvkitComm.TriggerADC(samplerate, rel_trig, ADC_TRIGGER_MODES.FREE_RUNNING);
            _zEvkitComm.StopADC();
            if (_zEvkitComm.GetIs4Wire())
            {
                _zEvkitComm.CloseInterfaces();
                _zEvkitComm.Initialize(_zEvkitComm.GetSelectedModule(), 0, _zEvkitComm.GetSelectedVdd(), false, true, true);
                Thread.Sleep(30);
            }

            if (_zEvkitComm.GetIsAnalogI2c())
            {
                _zEvkitComm.CloseInterfaces();
                _zEvkitComm.Initialize(_zEvkitComm.GetSelectedModule(), 0, _zEvkitComm.GetSelectedVdd(), false, true, false);
                Thread.Sleep(30);
            }
        }

        /// <summary>
        /// Same completion reporting as the other readers.
        /// </summary>
        private void Reader_Single_HighRes_SingleEnded_DoWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Console.WriteLine("OVP(reader_DoWorkCompleted)");
            string reason = "";
            if (e.Error != null)
            {
                reason = e.Error.Message;
            }
            else if (e.Cancelled)
            {
                reason = "Canceled";
            }
            else if (e.Result != null)
            {
                reason = e.Result.ToString();
            }
            Console.WriteLine("reader_complete_reason: " + reason);

            _communicationState.ReadingNotInCMDModeFinished = true;
        }

        /// <summary>
        /// Follows the same steps as the dual differential triggered reader: split detection,
        /// interleaved capture and pairing into one point per odd sample. The output mode reaches
        /// the hardware only through _isSingleEnded in the ADC start calls.
        /// </summary>
        private void Reader_Dual_HighRes_SingleEnded_DoWork(object sender, DoWorkEventArgs e)
        {
            uint id = 0, rel_trig = 0;
            double sin1 = 0, device1Sin = 0, cos1 = 0, device1Cos = 0, position1 = 0;
            double lastPosition1 = 0;
            double periodTime, period = 1;
            uint sample_count_wait = 600;
            double deltadatetime1 = 0;
            int timespan = ViewModel.BufferSize;
            int halfVDD = GetHalfVDD();
            int i = 0;
            int analog = 1;
            ushort[,] res;
            ADC_SAMPLERATES samplerate = ADC_SAMPLERATES.ADC_SAMPLERATE_12_20703125kHz;
            List<LogDataPoint> buffer = new List<LogDataPoint>();
            uint[] samplerates = _calibrationService.Samplerates;
            ADC_TRIGGER_MODES trigMode = ViewModel.TriggerDevice1 ? ADC_TRIGGER_MODES.RISING_EDGE : ADC_TRIGGER_MODES.FALLING_EDGE;

            _zEvkitComm.DIFF_StartADC(true, true, _isSingleEnded);

            if (analog == 1)
            {
                try
                {
                    Application.Current.Dispatcher.Invoke(new Action(() => ViewModel.ShowPeriodDetectCircle = true));
                    do //check periodTime for all samplerates
                    {
                        _zEvkitComm.StopADC();
                        Thread.Sleep(5);
                        _zEvkitComm.DIFF_StartADC(false, true, _isSingleEnded);
                        Thread.Sleep(5);
                        Console.WriteLine("Trying samplerate " + samplerate.ToString());
                        _calibrationService.ReadData(samplerate, sample_count_wait, out double[] s, out double[] n, 0, trigMode);

                        double[] signalShortened = new double[s.Count() / 2];
                        double[] signalShortened2 = new double[s.Count() / 2];
                        for (i = 0; i < s.Count(); i++)
                        {
                            if (i % 2 == 0)
                                signalShortened[i / 2] = s[i];
                            else
                                signalShortened2[i / 2] = s[i];
                        }
                        if (ViewModel.TriggerDevice1)
                            periodTime = _calibrationService.GetPeriodTime(ref signalShortened, samplerate, true);
                        else
                            periodTime = _calibrationService.GetPeriodTime(ref signalShortened2, samplerate, true);

                        if (periodTime < PeriodThreshold) //Period time too low for current samplerate -> try next samplerate
                        {
                            samplerate++;
                            if (samplerate <= ADC_SAMPLERATES.ADC_SAMPLERATE_48_828125kHz)
                                continue;
                            else
                                break;
                        }
                        else
                        {
                            Console.WriteLine("Period Detected: " + periodTime + " | @ Samplerate " + samplerate);
                            break;
                        }
                    } while (!ViewModel.MeasurementNotRunning);

                    Application.Current.Dispatcher.Invoke(new Action(() => ViewModel.ShowPeriodDetectCircle = false));
                    if (!ViewModel.MeasurementNotRunning)
                    {
                        if (periodTime > 0)
                        {
                            timespan = (int)Math.Ceiling(periodTime * (ViewModel.NumOfPeriods + 2));
                            Application.Current.Dispatcher.Invoke(new Action(() => SetupGraph(timespan)));
                        }
                        else
                        {
                            _messageService.ShowInformation("Can't detect period time!", SeverityEnum.Warning, true);
                        }
                    }
                }
                catch
                {
                    Application.Current.Dispatcher.Invoke(new Action(() => ViewModel.ShowPeriodDetectCircle = false));
                    _messageService.ShowInformation("Can't detect period time!", SeverityEnum.Warning, true);
                    Application.Current.Dispatcher.Invoke(new Action(() => StartStopMeasurement()));
                }
            }

            samplerate = _calibrationService.OptimalSamplerate(timespan, 300, ADC_SAMPLERATES.ADC_SAMPLERATE_48_828125kHz, ADC_SAMPLERATES.ADC_SAMPLERATE_12_20703125kHz,
                ref rel_trig, ref sample_count_wait, ref id);
            period = (double)1000 / (double)samplerates[(int)samplerate];

            Stopwatch sw1 = new Stopwatch();
            long triggerWait = 0;
            while (!ViewModel.MeasurementNotRunning)
            {
                sw1.Restart();
                try
                {
                    _zEvkitComm.TriggerADC(samplerate, rel_trig, trigMode);
                    while (_zEvkitComm.GetSampleIndex() < 32 && !ViewModel.MeasurementNotRunning) Thread.Sleep(0);
                    triggerWait = sw1.ElapsedMilliseconds;

                    sw1.Restart();

                    res = _zEvkitComm.DIFF_ReadADC_ALL(sample_count_wait);
                    sw1.Stop();
                    _debugText = samplerate.ToString() + " | ProcessedSamples: " + id.ToString() + " | TriggerWaitTime: " + triggerWait.ToString() + " | DataReadTime: " + sw1.ElapsedMilliseconds.ToString() + " | TotalTime: " + (sw1.ElapsedMilliseconds + triggerWait).ToString();

                    if (res.GetLength(1) < id) //sometimes irregular size of res. (quick fix)
                        continue; //continue BackgroundWorker if res isn't the correct size.

                    buffer.Clear();
                    for (i = 0; i < id; i++)
                    {
                        sin1 = Math.Round(_calibrationService.RawToMv((short)res[0, i]), 0, MidpointRounding.AwayFromZero);
                        sin1 += _sinOffsetCompensationValue;
                        cos1 = Math.Round(_calibrationService.RawToMv((short)res[1, i]), 0, MidpointRounding.AwayFromZero);
                        cos1 += _cosOffsetCompensationValue;


                        position1 = CalculatePosition(sin1, cos1, halfVDD);

                        // Even samples are held for device 1 and each odd sample completes a
                        // point, as in the differential dual reader.
                        if (i % 2 == 0) //even index. even index -> Device 1. From now Device 1        //even
                        {
                            device1Sin = sin1;
                            device1Cos = cos1;
                            lastPosition1 = position1;
                            deltadatetime1 = period * i;
                        }
                        else //odd index. odd index -> Device 2. From now Device 2                              //odd
                        {
                            buffer.Add(new LogDataPoint
                            {
                                Sin1 = device1Sin,
                                Cos1 = device1Cos,
                                Pos1 = lastPosition1,
                                Sin2 = sin1,
                                Cos2 = cos1,
                                Pos2 = position1,
                                Time1 = deltadatetime1,
                                Time2 = period * i,
                            });
                        }
                    }
                    lock (_graphBuffer)
                    {
                        _graphBuffer.Clear();
                        _graphBuffer.AddRange(buffer);
                    }
                    _newDataToProcess = true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
            // Returns the ADC to free-running and stops it, without reinitialising the interfaces.
            _zEvkitComm.TriggerADC(samplerate, rel_trig, ADC_TRIGGER_MODES.FREE_RUNNING);
            _zEvkitComm.StopADC();
        }

        /// <summary>
        /// Same completion reporting as the other readers.
        /// </summary>
        private void Reader_Dual_HighRes_SingleEnded_DoWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Console.WriteLine("OVP(reader_DoWorkCompleted)");
            string reason = "";
            if (e.Error != null)
            {
                reason = e.Error.Message;
            }
            else if (e.Cancelled)
            {
                reason = "Canceled";
            }
            else if (e.Result != null)
            {
                reason = e.Result.ToString();
            }
            Console.WriteLine("reader_complete_reason: " + reason);

            _communicationState.ReadingNotInCMDModeFinished = true;
        }

        /// <summary>
        /// Scrolling reader for single-ended output, following the differential scrolling reader
        /// but reading only sin and cos and taking angles around half VDD.
        /// </summary>
        private void Reader_Combined_Lowres_Scrolling_SingleEnded_DoWork(object sender, DoWorkEventArgs e)
        {
            double sin1 = 0; double cos1 = 0; double position1 = 0;
            double sin2 = 0; double cos2 = 0; double position2 = 0;
            double datetime1 = 0;
            double datetime2 = 0;
            int halfVDD = GetHalfVDD();
            int i;
            // The save flag, shown device and module count are captured once, as in the
            // differential scrolling reader.
            bool saveData = (!string.IsNullOrEmpty(ViewModel.DestinationPath) && !ViewModel.MeasurementNotRunning && ViewModel.SaveToFileBool);
            bool showdevice1 = ViewModel.ShowDevice1; //we need an atomic true/false value
            bool isDualModule = ViewModel.IsDualModule;

            List<LogDataPoint> buffer = new List<LogDataPoint>();
            byte currentSampleCounter1 = 0, lastSampleCounter1 = 0;
            byte currentSampleCounter2 = 0, lastSampleCounter2 = 0;
            byte deltaByteCounter = 0;

            if (!isDualModule)
            {
                _zEvkitComm.SelectModule(_zEvkitComm.GetSelectedModule(), _zEvkitComm.GetIsAnalogI2c());
            }
            else
            {
                _zEvkitComm.PowerControl(Channels.CH0, (byte)_zEvkitComm.GetSelectedVdd(), true);
                _zEvkitComm.PowerControl(Channels.CH1, (byte)_zEvkitComm.GetSelectedVdd(), true);
            }
            _zEvkitComm.DIFF_StartADC(isDualModule, false, _isSingleEnded);

            _debugText = "";

            while (!ViewModel.MeasurementNotRunning)
            {
                try
                {
                    int[] result = _zEvkitComm.DIFF_ReadADC();

                    if (result == null)
                        continue;

                    if (isDualModule)
                    {
                        // With two modules, only the currently selected module's channels are
                        // refreshed per frame, and the other keeps its last values.
                        if (_zEvkitComm.GetSelectedModule() == 0)
                        {
                            sin1 = result[1];
                            cos1 = result[0];
                            position1 = CalculatePosition(sin1, cos1, halfVDD);
                        }
                        else if (_zEvkitComm.GetSelectedModule() == 1)
                        {
                            sin2 = result[7];
                            cos2 = result[6];
                            position2 = CalculatePosition(sin2, cos2, halfVDD);
                        }
                    }
                    else if (showdevice1)
                    {
                        sin1 = result[1];
                        cos1 = result[0];
                        position1 = CalculatePosition(sin1, cos1, halfVDD);
                    }
                    else
                    {
                        sin2 = result[1];
                        cos2 = result[0];
                        position2 = CalculatePosition(sin2, cos2, halfVDD);
                    }

                    // Counter and wrap handling match the differential scrolling reader.
                    currentSampleCounter1 = (byte)result[12];
                    if (currentSampleCounter1 > lastSampleCounter1)
                    {
                        deltaByteCounter = (byte)(currentSampleCounter1 - lastSampleCounter1);
                    }
                    else
                    {
                        deltaByteCounter = (byte)(256 - lastSampleCounter1 + currentSampleCounter1);
                    }
                    datetime1 += deltaByteCounter;
                    lastSampleCounter1 = currentSampleCounter1;

                    currentSampleCounter2 = (byte)result[13];
                    if (currentSampleCounter2 > lastSampleCounter2)
                    {
                        deltaByteCounter = (byte)(currentSampleCounter2 - lastSampleCounter2);
                    }
                    else
                    {
                        deltaByteCounter = (byte)(256 - lastSampleCounter2 + currentSampleCounter2);
                    }
                    datetime2 += deltaByteCounter;
                    lastSampleCounter2 = currentSampleCounter2;


                    // The negative-channel fields stay unset in this mode.
                    LogDataPoint graphPoint = new LogDataPoint
                    {
                        Sin1 = sin1 / 1000.0,
                        Cos1 = cos1 / 1000.0,
                        Pos1 = position1,
                        Sin2 = sin2 / 1000.0,
                        Cos2 = cos2 / 1000.0,
                        Pos2 = position2,
                        Time1 = datetime1,
                        Time2 = datetime2,
                    };

                    buffer.Add(graphPoint);
                    if (buffer.Count() > s_maxPoints)
                        buffer.RemoveAt(0);

                    // Old points are trimmed against _xAxisMin exactly as in the differential
                    // scrolling reader.
                    for (i = 1; i < buffer.Count(); i++)
                    {
                        if (buffer[i].Time1 - datetime1 >= _xAxisMin)
                        {
                            break;
                        }
                        buffer.RemoveAt(i - 1);
                    }

                    lock (_graphBuffer)
                    {
                        _graphBuffer.Clear();
                        _graphBuffer.InsertRange(0, buffer);
                    }


                    _newDataToProcess = true;

                    if (saveData)
                    {
                        LogDataPoint loggerPoint = new LogDataPoint
                        {
                            Sin1 = sin1 / 1000.0,
                            Cos1 = cos1 / 1000.0,
                            Pos1 = position1,
                            Sin2 = sin2 / 1000.0,
                            Cos2 = cos2 / 1000.0,
                            Pos2 = position2,
                            Time1 = datetime1,
                            Time2 = datetime2,
                        };

                        while (!_logBuffer.Put(loggerPoint))
                        {
                            Console.WriteLine("Log buffer full");
                            Thread.Sleep(5);
                        }

                    }

                }
                catch (Exception ex)
                {
                    Console.WriteLine("Reader exception: " + ex.ToString());
                }
                Thread.Sleep(0); // Give resources to other threads
            }
            _zEvkitComm.StopADC();
        }

        /// <summary>
        /// Same completion reporting as the other readers.
        /// </summary>
        private void Reader_Combined_Lowres_Scrolling_SingleEnded_DoWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Console.WriteLine("OVP(reader_DoWorkCompleted)");
            string reason = "";
            if (e.Error != null)
            {
                reason = e.Error.Message;
            }
            else if (e.Cancelled)
            {
                reason = "Canceled";
            }
            else if (e.Result != null)
            {
                reason = e.Result.ToString();
            }
            Console.WriteLine("reader_complete_reason: " + reason);

            _communicationState.ReadingNotInCMDModeFinished = true;
        }

        /// <summary>
        /// Scrolling reader selected by the firmware string. It uses StartADC and ReadADC instead
        /// of the DIFF calls, reads only sin and cos, and shifts them so plotted voltages sit
        /// around half VDD whatever the wiring.
        /// </summary>
        private void Reader_Combined_Lowres_Scrolling_HW2_4_DoWork(object sender, DoWorkEventArgs e)
        {
            double sin1 = 0; double cos1 = 0; double position1 = 0;
            double sin2 = 0; double cos2 = 0; double position2 = 0;
            double datetime1 = 0;
            double datetime2 = 0;
            int halfVDD = GetHalfVDD();
            int i;
            bool saveData = (!string.IsNullOrEmpty(ViewModel.DestinationPath) && !ViewModel.MeasurementNotRunning && ViewModel.SaveToFileBool);
            bool showdevice1 = ViewModel.ShowDevice1; //we need an atomic true/false value
            bool isDualModule = ViewModel.IsDualModule;
            // Read once at start, so a wiring change during the run does not take effect.
            bool isDifferential = _zEvkitComm.GetIs4Wire();

            List<LogDataPoint> buffer = new List<LogDataPoint>();
            byte currentSampleCounter1 = 0, lastSampleCounter1 = 0;
            byte currentSampleCounter2 = 0, lastSampleCounter2 = 0;
            byte deltaByteCounter = 0;

            if (!isDualModule)
            {
                _zEvkitComm.SelectModule(_zEvkitComm.GetSelectedModule(), _zEvkitComm.GetIsAnalogI2c());
            }
            else
            {
                _zEvkitComm.PowerControl(Channels.CH0, (byte)_zEvkitComm.GetSelectedVdd(), true);
                _zEvkitComm.PowerControl(Channels.CH1, (byte)_zEvkitComm.GetSelectedVdd(), true);
            }
            _zEvkitComm.StartADC(isDualModule, false, _isSingleEnded);

            _debugText = "";

            while (!ViewModel.MeasurementNotRunning)
            {
                try
                {
                    // The HW2.4 scrolling frame uses the same layout: cos before sin, device 2 at
                    // 6 and 7, and counters at 12 and 13.
                    int[] result = _zEvkitComm.ReadADC();

                    if (result == null)
                        continue;

                    if (isDualModule)
                    {
                        sin1 = result[1];
                        cos1 = result[0];
                        sin2 = result[7];
                        cos2 = result[6];
                        // Both channels are halved together, which leaves the atan2 angle
                        // unchanged; for example 1200 and -800 become 600 and -400 with the same
                        // angle.
                        if (!_isSingleEnded)
                        {
                            sin1 /= 2;
                            cos1 /= 2;
                            sin2 /= 2;
                            cos2 /= 2;
                        }

                        // In the HW2.4 path, dual-module values are used as already centred. The
                        // angle is taken before halving and before adding half VDD back for
                        // display.
                        position1 = Modulo(Math.Atan2(sin1, cos1) * (180 / Math.PI), 360);
                        position2 = Modulo(Math.Atan2(sin2, cos2) * (180 / Math.PI), 360);

                        // Half VDD is added after the angle; at 5 V a value of 600 becomes 3100.
                        sin1 += halfVDD;
                        cos1 += halfVDD;
                        sin2 += halfVDD;
                        cos2 += halfVDD;
                    }
                    else if (showdevice1)
                    {
                        // One-module frames carry that module at indices 0 and 1.
                        sin1 = result[1];
                        cos1 = result[0];

                        if (isDifferential)
                        {
                            // In 4-wire mode the reading carries a half-VDD ground offset, which
                            // is removed before the angle is computed.
                            sin1 -= halfVDD; // Perform correct subtraction of gnd "pseudo" differential offset
                            cos1 -= halfVDD;
                        }

                        position1 = Modulo(Math.Atan2(sin1, cos1) * (180 / Math.PI), 360);

                        // Differential readings that are not 4-wire are halved after the angle is
                        // taken. The angle only depends on the sin/cos ratio, so halving changes
                        // the display level, not the angle.
                        if (!_isSingleEnded && !isDifferential)
                        {
                            sin1 /= 2;
                            cos1 /= 2;
                        }

                        // Half VDD is added back so the plotted voltage is centred like a
                        // single-ended output.
                        sin1 += halfVDD;
                        cos1 += halfVDD;
                    }
                    else
                    {
                        sin2 = result[1];
                        cos2 = result[0];

                        if (isDifferential)
                        {
                            sin2 -= halfVDD; // Perform correct subtraction of gnd "pseudo" differential offset
                            cos2 -= halfVDD;
                        }

                        position2 = Modulo(Math.Atan2(sin2, cos2) * (180 / Math.PI), 360);

                        if (!_isSingleEnded && !isDifferential)
                        {
                            sin2 /= 2;
                            cos2 /= 2;
                        }

                        sin2 += halfVDD;
                        cos2 += halfVDD;
                    }

                    // Counter and wrap handling match the other scrolling readers.
                    currentSampleCounter1 = (byte)result[12];
                    if (currentSampleCounter1 > lastSampleCounter1)
                    {
                        deltaByteCounter = (byte)(currentSampleCounter1 - lastSampleCounter1);
                    }
                    else
                    {
                        deltaByteCounter = (byte)(256 - lastSampleCounter1 + currentSampleCounter1);
                    }
                    datetime1 += deltaByteCounter;
                    lastSampleCounter1 = currentSampleCounter1;

                    currentSampleCounter2 = (byte)result[13];
                    if (currentSampleCounter2 > lastSampleCounter2)
                    {
                        deltaByteCounter = (byte)(currentSampleCounter2 - lastSampleCounter2);
                    }
                    else
                    {
                        deltaByteCounter = (byte)(256 - lastSampleCounter2 + currentSampleCounter2);
                    }
                    datetime2 += deltaByteCounter;
                    lastSampleCounter2 = currentSampleCounter2;


                    LogDataPoint graphPoint = new LogDataPoint
                    {
                        Sin1 = sin1 / 1000.0,
                        Cos1 = cos1 / 1000.0,
                        Pos1 = position1,
                        Sin2 = sin2 / 1000.0,
                        Cos2 = cos2 / 1000.0,
                        Pos2 = position2,
                        Time1 = datetime1,
                        Time2 = datetime2,
                    };

                    buffer.Add(graphPoint);
                    if (buffer.Count() > s_maxPoints)
                        buffer.RemoveAt(0);

                    for (i = 1; i < buffer.Count(); i++)
                    {
                        if (buffer[i].Time1 - datetime1 >= _xAxisMin)
                        {
                            break;
                        }
                        buffer.RemoveAt(i - 1);
                    }

                    lock (_graphBuffer)
                    {
                        _graphBuffer.Clear();
                        _graphBuffer.InsertRange(0, buffer);
                    }


                    _newDataToProcess = true;

                    if (saveData)
                    {
                        LogDataPoint loggerPoint = new LogDataPoint
                        {
                            Sin1 = sin1 / 1000.0,
                            Cos1 = cos1 / 1000.0,
                            Pos1 = position1,
                            Sin2 = sin2 / 1000.0,
                            Cos2 = cos2 / 1000.0,
                            Pos2 = position2,
                            Time1 = datetime1,
                            Time2 = datetime2,
                        };

                        while (!_logBuffer.Put(loggerPoint))
                        {
                            Console.WriteLine("Log buffer full");
                            Thread.Sleep(5);
                        }

                    }

                }
                catch (Exception ex)
                {
                    Console.WriteLine("Reader exception: " + ex.ToString());
                }
                Thread.Sleep(0); // Give resources to other threads
            }
            _zEvkitComm.StopADC();
        }

        /// <summary>
        /// Same completion reporting as the other readers.
        /// </summary>
        private void Reader_Combined_Lowres_Scrolling_HW2_4_DoWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Console.WriteLine("OVP(reader_DoWorkCompleted)");
            string reason = "";
            if (e.Error != null)
            {
                reason = e.Error.Message;
            }
            else if (e.Cancelled)
            {
                reason = "Canceled";
            }
            else if (e.Result != null)
            {
                reason = e.Result.ToString();
            }
            Console.WriteLine("reader_complete_reason: " + reason);

            _communicationState.ReadingNotInCMDModeFinished = true;
        }

        /// <summary>
        /// Triggered single-module reader for the same firmware path: period detection and trigger
        /// loop as in the other single-module triggered readers, but with StartADC and ReadADC_ALL.
        /// Each sample is centred, turned into an angle, optionally halved and shifted back by half
        /// VDD.
        /// </summary>
        private void Reader_Single_HighRes_HW_2_4_DoWork(object sender, DoWorkEventArgs e)
        {
            uint sample_count = 0, processed_samples = 0;
            double period = 1;
            double periodTime;
            int halfVDD, timespan = 0;
            halfVDD = GetHalfVDD();
            uint rel_trig = 0;
            bool showdevice1 = ViewModel.ShowDevice1;
            // Read once at start; it decides the offset removal and the halving for every sample.
            bool isDifferential = _zEvkitComm.GetIs4Wire();
            ushort[,] res;
            ADC_SAMPLERATES samplerate = ADC_SAMPLERATES.ADC_SAMPLERATE_781_25kHz;
            ADC_TRIGGER_MODES trigMode = ViewModel.TriggerDevice1 ? ADC_TRIGGER_MODES.RISING_EDGE : ADC_TRIGGER_MODES.FALLING_EDGE;
            List<LogDataPoint> buffer = new List<LogDataPoint>();

            _zEvkitComm.SelectModule(_zEvkitComm.GetSelectedModule(), _zEvkitComm.GetIsAnalogI2c());
            _zEvkitComm.StartADC(false, true, _isSingleEnded);

            periodTime = PeriodDetection(trigMode);
            if (ViewModel.MeasurementNotRunning) //cancel if measurement was stopped in meantime
            {
                return;
            }

            if (periodTime > PeriodThreshold) //stop if period detection failed
            {
                timespan = (int)Math.Ceiling(periodTime * (ViewModel.NumOfPeriods + 2));
                Application.Current.Dispatcher.Invoke(new Action(() => SetupGraph(timespan)));
            }
            else
            {
                _messageService.ShowInformation("Can't detect period time!", SeverityEnum.Warning, true);
                Application.Current.Dispatcher.Invoke(new Action(() => StartStopMeasurement()));
                return;
            }

            samplerate = _calibrationService.OptimalSamplerate(timespan, 300, ADC_SAMPLERATES.ADC_SAMPLERATE_48_828125kHz, ADC_SAMPLERATES.ADC_SAMPLERATE_781_25kHz,
                ref rel_trig, ref sample_count, ref processed_samples);
            period = (double)1000 / (double)_calibrationService.Samplerates[(int)samplerate];

            Stopwatch sw1 = new Stopwatch();
            long triggerWait = 0;

            if (_zEvkitComm.GetIs4Wire() || _zEvkitComm.GetIsAnalogI2c())
            {
                _zEvkitComm.CloseInterfaces();
                _zEvkitComm.ResetIC(_zEvkitComm.GetSelectedModule());
                Thread.Sleep(30);
            }

            while (!ViewModel.MeasurementNotRunning)
            {
                sw1.Restart();
                try
                {
                    _zEvkitComm.TriggerADC(samplerate, rel_trig, trigMode);
                    Thread.Sleep(5);
                    while (_zEvkitComm.GetSampleIndex() < 32 && !ViewModel.MeasurementNotRunning) Thread.Sleep(0);
                    triggerWait = sw1.ElapsedMilliseconds;

                    sw1.Restart();
                    res = _zEvkitComm.ReadADC_ALL(sample_count);
                    sw1.Stop();
                    _debugText = samplerate.ToString() + " | ProcessedSamples: " + processed_samples.ToString() + " | TriggerWaitTime: " + triggerWait.ToString() + " | DataReadTime: " + sw1.ElapsedMilliseconds.ToString() + " | TotalTime: " + (sw1.ElapsedMilliseconds + triggerWait).ToString();

                    if (res != null && res.GetLength(1) >= processed_samples)
                    {
                        Console.WriteLine("SamplesToProcess" + processed_samples.ToString());

                        buffer.Clear();

                        for (int i = 0; i < processed_samples; i++)
                        {
                            double sinp = Math.Round(_calibrationService.RawToMv((short)res[0, i]), 0, MidpointRounding.AwayFromZero);
                            double cosp = Math.Round(_calibrationService.RawToMv((short)res[1, i]), 0, MidpointRounding.AwayFromZero);

                            // For example, at 5 V a 4-wire reading of 3500 becomes 1000 once the
                            // offset is removed.
                            if (isDifferential)
                            {
                                sinp -= halfVDD; // Perform correct subtraction of gnd "pseudo" differential offset
                                cosp -= halfVDD;
                            }

                            // The angle uses the centred values, before halving and re-offsetting
                            // for the plot.
                            double angle = Modulo(Math.Atan2(sinp, cosp) * (180 / Math.PI), 360); //calculate angle based on sin and cos

                            // For example, a non-4-wire differential value of 2000 becomes 1000,
                            // then 3500 after half VDD is added at 5 V.
                            if (!_isSingleEnded && !isDifferential)
                            {
                                sinp = sinp / 2;
                                cosp = cosp / 2;
                            }

                            // Every sample is shifted back by half VDD for display; at 3.3 V a
                            // centred 0 plots at 1650 mV.
                            sinp += halfVDD;
                            cosp += halfVDD;

                            if (showdevice1)
                            {
                                buffer.Add(new LogDataPoint
                                {
                                    Sin1 = sinp / 1000.0,
                                    Cos1 = cosp / 1000.0,
                                    Pos1 = angle,
                                    Time1 = period * i,
                                });
                            }
                            else
                            {
                                buffer.Add(new LogDataPoint
                                {
                                    Sin2 = sinp / 1000.0,
                                    Cos2 = cosp / 1000.0,
                                    Pos2 = angle,
                                    Time2 = period * i,
                                });
                            }
                        }
                        lock (_graphBuffer)
                        {
                            _graphBuffer.Clear();
                            _graphBuffer.AddRange(buffer);
                        }

                        _newDataToProcess = true;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
            _zEvkitComm.TriggerADC(samplerate, rel_trig, ADC_TRIGGER_MODES.FREE_RUNNING);
            _zEvkitComm.StopADC();

            if (_zEvkitComm.GetIs4Wire())
            {
                _zEvkitComm.CloseInterfaces();
                _zEvkitComm.Initialize(_zEvkitComm.GetSelectedModule(), 0, _zEvkitComm.GetSelectedVdd(), false, true, true);
                Thread.Sleep(30);
            }

            if (_zEvkitComm.GetIsAnalogI2c())
            {
                _zEvkitComm.CloseInterfaces();
                _zEvkitComm.Initialize(_zEvkitComm.GetSelectedModule(), 0, _zEvkitComm.GetSelectedVdd(), false, true, false);
                Thread.Sleep(30);
            }
        }

        /// <summary>
        /// Same completion reporting as the other readers.
        /// </summary>
        private void Reader_Single_HighRes_HW_2_4_DoWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Console.WriteLine("OVP(reader_DoWorkCompleted)");
            string reason = "";
            if (e.Error != null)
            {
                reason = e.Error.Message;
            }
            else if (e.Cancelled)
            {
                reason = "Canceled";
            }
            else if (e.Result != null)
            {
                reason = e.Result.ToString();
            }
            Console.WriteLine("reader_complete_reason: " + reason);

            _communicationState.ReadingNotInCMDModeFinished = true;
        }

        /// <summary>
        /// Logger Background Worker main
        /// </summary>
        private void Logger_DoWork(object sender, DoWorkEventArgs e)
        {
            // The builder is cleared and reused for each row.
            StringBuilder sb = new StringBuilder();
            LogDataPoint data_entry = null;
            string seperator = Properties.Settings.Default.CsvSeperator;
            // Row numbers start at 0 for each logger run.
            ulong index = 0;

            // The header is written through the logger service before this writer opens the same
            // file in append mode, so the rows follow the header.
            WriteLoggerHeader();

            // The writer appends with a 65536-character buffer, so rows may stay buffered until it
            // flushes or is disposed at the end of the loop.
            using (StreamWriter logWriter = new StreamWriter(ViewModel.DestinationPath, true, Encoding.UTF8, 65536))
            {
                // The logger keeps draining after the stop until the circular buffer is empty, so
                // samples already queued still reach the file.
                while (!ViewModel.MeasurementNotRunning || _logBuffer.CanGet())
                {
                    try
                    {
                        // Rows are written only in scrolling mode; in trigger mode Timer_Tick
                        // writes rows instead.
                        if (!ViewModel.UseTrigger)
                        {
                            data_entry = (LogDataPoint)_logBuffer.Get();

                            // A null from Get is treated as an empty queue.
                            if (data_entry != null)
                            {
                                sb.Clear();
                                // The index is written before it is incremented, so the first row
                                // is 0.
                                sb.Append(index++);
                                sb.Append(seperator);

                                // The column order matches the scrolling branch of
                                // WriteLoggerHeader.
                                if (ViewModel.IsDualModule || _zEvkitComm.GetSelectedModule() == 0)
                                {
                                    sb.Append(data_entry.Time1);
                                    sb.Append(seperator);
                                    sb.Append(data_entry.Sin1);
                                    sb.Append(seperator);
                                    sb.Append(data_entry.Cos1);
                                    if (!_isSingleEnded)
                                    {
                                        sb.Append(seperator);
                                        sb.Append(data_entry.Sinn1);
                                        sb.Append(seperator);
                                        sb.Append(data_entry.Cosn1);
                                    }
                                    sb.Append(seperator);
                                    // Angles are written with three decimals; voltages use the
                                    // default formatting.
                                    sb.Append(data_entry.Pos1.ToString("F3"));
                                }

                                if (ViewModel.IsDualModule) { sb.Append(seperator); }
                                if (ViewModel.IsDualModule || _zEvkitComm.GetSelectedModule() == 1)
                                {
                                    sb.Append(data_entry.Time1);
                                    sb.Append(seperator);
                                    sb.Append(data_entry.Sin2);
                                    sb.Append(seperator);
                                    sb.Append(data_entry.Cos2);
                                    if (!_isSingleEnded)
                                    {
                                        sb.Append(seperator);
                                        sb.Append(data_entry.Sinn2);
                                        sb.Append(seperator);
                                        sb.Append(data_entry.Cosn2);
                                    }
                                    sb.Append(seperator);
                                    sb.Append(data_entry.Pos2.ToString("F3"));
                                }

                                logWriter.WriteLine(sb.ToString());
                            }
                            else
                            {
                                // When the buffer is empty, the logger backs off for 200 ms
                                // instead of spinning.
                                Thread.Sleep(200);
                            }
                        }

                    }
                    catch
                    {
                    }
                }

            }
            // The footer is written only after the writer has been disposed, so the two never hold
            // the file at once.
            WriteLoggerFooter();
        }

        /// <summary>
        /// Probes the destination before a run, so a locked or invalid path becomes a warning
        /// instead of an error inside the logger worker. Specific exception types get specific
        /// messages; any other shows its own message.
        /// </summary>
        private bool CanLogFileOpen()
        {
            try
            {
                // This opens and closes the file in append mode to check for access problems, such
                // as a lock by another program, before anything starts. The file is created if it
                // is missing.
                new StreamWriter(ViewModel.DestinationPath, true, Encoding.UTF8, 65536).Close();
                return true;
            }
            catch (FileNotFoundException)
            {
                _messageService.ShowInformation("Please set a valid logging path first!", SeverityEnum.Warning, true);
                return false;
            }
            catch (IOException ex)
            {
                _messageService.ShowInformation(ex.Message + "\n\nPlease make sure the log file is closed before starting the measurement!", SeverityEnum.Warning, true);
                return false;
            }
            catch (Exception ex)
            {
                _messageService.ShowInformation(ex.Message, SeverityEnum.Warning, true);
                return false;
            }
        }

        /// <summary>
        /// Turns the newest reader frame into plot points and readouts until the run stops. In
        /// trigger mode it computes per-frame metrics and lays whole electrical periods along an
        /// unrolled angle axis; in scrolling mode it plots every sample against time relative to
        /// the newest. Results go to the shared point lists and numeric fields, and _newDataToDraw
        /// hands them to Timer_Tick.
        /// </summary>
        private void DataPrepare_DoWork(object sender, DoWorkEventArgs e) //loop with 20ms sleep
        {
            int i = 0;
            int delay = 20; //roll every x ms
            int itemCount = 0;

            double sinMin = 0, sinMax = 0, cosMin = 0, cosMax = 0, sinnMin = 0, sinnMax = 0, cosnMin = 0, cosnMax = 0;
            double sinMin2 = 0, sinMax2 = 0, cosMin2 = 0, cosMax2 = 0, sinnMin2 = 0, sinnMax2 = 0, cosnMin2 = 0, cosnMax2 = 0;

            // In trigger mode a fresh array is used per frame, so the slots past itemCount are
            // null and mark the end of the frame.
            LogDataPoint[] tempbuffer = new LogDataPoint[s_maxPoints];
            // Mode flags are read once per run; a change of module count, shown device, trigger
            // mode or high resolution during the run does not reach this loop.
            bool isDualModule = ViewModel.IsDualModule;
            bool showDevice2 = ViewModel.ShowDevice2;
            bool useTrigger = ViewModel.UseTrigger;
            bool useHighRezTrigger = ViewModel.UseHighRes;
            bool drawSin1 = ViewModel.DrawSin1;
            bool drawSin2 = ViewModel.DrawSin2;
            bool drawCos1 = ViewModel.DrawCos1;
            bool drawCos2 = ViewModel.DrawCos2;
            bool drawSinn1 = ViewModel.DrawSinn1;
            bool drawSinn2 = ViewModel.DrawSinn2;
            bool drawCosn1 = ViewModel.DrawCosn1;
            bool drawCosn2 = ViewModel.DrawCosn2;
            bool drawPosition1 = ViewModel.DrawAngle1;
            bool drawPosition2 = ViewModel.DrawAngle2;
            // True when device 2 is in play; in trigger mode it makes the whole frame use device
            // 2's fields.
            bool somethingDrawn2 = (isDualModule || showDevice2);
            int amountOfLines = 0;
            int indexLastMaximumLine = 0;
            int indexLastLine = 0;

            // The range lines are refreshed for the supply selected at start.
            SetupOperationRangeLines();

            while (!ViewModel.MeasurementNotRunning)
            {
                try
                {
                    // This loop spins without sleeping while no new data is flagged. The 20 ms
                    // pause only follows a processed frame.
                    if (!_newDataToProcess || _graphBuffer.Count() == 0)
                        continue;

                    lock (_graphBuffer)
                    {
                        // The buffer is copied under the lock so that processing and drawing never
                        // hold the reader's lock. itemCount never exceeds s_maxPoints, because the
                        // scrolling readers cap the list there.
                        itemCount = _graphBuffer.Count();
                        i = 0;
                        while (i < itemCount)
                        {
                            tempbuffer[i] = _graphBuffer[i];
                            i++;
                        }
                    }

                    // In trigger mode each frame gives peak-to-peak values from min and max. Both
                    // start at the first sample, so a one-sample frame yields zero peak-to-peak.
                    if (useTrigger) //calculate Vpp for triggerd readings
                    {
                        sinMin = sinMax = tempbuffer[0].Sin1;
                        sinMin2 = sinMax2 = tempbuffer[0].Sin2;
                        cosMin = cosMax = tempbuffer[0].Cos1;
                        cosMin2 = cosMax2 = tempbuffer[0].Cos2;
                        sinnMin = sinnMax = tempbuffer[0].Sinn1;
                        sinnMin2 = sinnMax2 = tempbuffer[0].Sinn2;
                        cosnMin = cosnMax = tempbuffer[0].Cosn1;
                        cosnMin2 = cosnMax2 = tempbuffer[0].Cosn2;
                        if (itemCount > 1)
                        {
                            for (i = 1; i < itemCount; i++)
                            {
                                if (tempbuffer[i].Sin1 > sinMax)
                                    sinMax = tempbuffer[i].Sin1;
                                if (tempbuffer[i].Sin1 < sinMin)
                                    sinMin = tempbuffer[i].Sin1;
                                if (tempbuffer[i].Cos1 > cosMax)
                                    cosMax = tempbuffer[i].Cos1;
                                if (tempbuffer[i].Cos1 < cosMin)
                                    cosMin = tempbuffer[i].Cos1;
                                if (tempbuffer[i].Sinn1 > sinnMax)
                                    sinnMax = tempbuffer[i].Sinn1;
                                if (tempbuffer[i].Sinn1 < sinnMin)
                                    sinnMin = tempbuffer[i].Sinn1;
                                if (tempbuffer[i].Cosn1 > cosnMax)
                                    cosnMax = tempbuffer[i].Cosn1;
                                if (tempbuffer[i].Cosn1 < cosnMin)
                                    cosnMin = tempbuffer[i].Cosn1;

                                // Device 2 extremes are tracked only when device 2 is in play;
                                // otherwise they stay at the first sample.
                                if (somethingDrawn2)
                                {
                                    if (tempbuffer[i].Sin2 > sinMax2)
                                        sinMax2 = tempbuffer[i].Sin2;
                                    if (tempbuffer[i].Sin2 < sinMin2)
                                        sinMin2 = tempbuffer[i].Sin2;
                                    if (tempbuffer[i].Cos2 > cosMax2)
                                        cosMax2 = tempbuffer[i].Cos2;
                                    if (tempbuffer[i].Cos2 < cosMin2)
                                        cosMin2 = tempbuffer[i].Cos2;
                                    if (tempbuffer[i].Sinn2 > sinnMax2)
                                        sinnMax2 = tempbuffer[i].Sinn2;
                                    if (tempbuffer[i].Sinn2 < sinnMin2)
                                        sinnMin2 = tempbuffer[i].Sinn2;
                                    if (tempbuffer[i].Cosn2 > cosnMax2)
                                        cosnMax2 = tempbuffer[i].Cosn2;
                                    if (tempbuffer[i].Cosn2 < cosnMin2)
                                        cosnMin2 = tempbuffer[i].Cosn2;
                                }
                            }
                        }

                        // The supply sets the mid-level for the offsets, 2500 mV at 5 V and 1650
                        // mV at 3.3 V, the same values GetHalfVDD returns; other supplies leave
                        // the metrics unchanged.
                        if (_zEvkitComm.GetSelectedVdd() == (int)Vdd.Value5v0) //5V
                        {
                            // Only one device's metrics are updated per frame. When device 2 is
                            // shown or the module is dual, the device 1 figures keep their last
                            // values.
                            if (!somethingDrawn2)
                            {
                                _sinVpp = sinMax - sinMin;
                                _cosVpp = cosMax - cosMin;
                                _sinnVpp = sinnMax - sinnMin;
                                _cosnVpp = cosnMax - cosnMin;
                                // The offset is the distance of the mid-level from half VDD, in
                                // mV. For example, a max of 3.5 V and a min of 1.3 V give a
                                // midpoint of 2400 mV and an offset of 2500 - 2400 = 100 mV.
                                _sinOffset = ((sinMax + sinMin) / 2) * 1000;
                                _sinOffset = 2500 - _sinOffset;
                                _cosOffset = ((cosMax + cosMin) / 2) * 1000;
                                _cosOffset = 2500 - _cosOffset;
                                // A flat cos channel would divide by zero, so the mismatch is
                                // reported as 0 instead.
                                if (_cosVpp == 0)
                                {
                                    _ampMismatch = 0;
                                }
                                else
                                {
                                    // The mismatch is the ratio of sin to cos peak-to-peak. For
                                    // example, 2.0 / 2.5 = 0.8, and 1.0 means the amplitudes
                                    // match.
                                    _ampMismatch = _sinVpp / _cosVpp;
                                }
                            }
                            else
                            {
                                _sinVpp2 = sinMax2 - sinMin2;
                                _cosVpp2 = cosMax2 - cosMin2;
                                _sinnVpp2 = sinnMax2 - sinnMin2;
                                _cosnVpp2 = cosnMax2 - cosnMin2;
                                _sinOffset2 = ((sinMax2 + sinMin2) / 2) * 1000;
                                _sinOffset2 = 2500 - _sinOffset2;
                                _cosOffset2 = ((cosMax2 + cosMin2) / 2) * 1000;
                                _cosOffset2 = 2500 - _cosOffset2;
                                if (_cosVpp2 == 0)
                                {
                                    _ampMismatch2 = 0;
                                }
                                else
                                {
                                    _ampMismatch2 = _sinVpp2 / _cosVpp2;
                                }
                            }
                        }
                        else if (_zEvkitComm.GetSelectedVdd() == (int)Vdd.Value3v3) //3V
                        {
                            if (!somethingDrawn2)
                            {
                                _sinVpp = sinMax - sinMin;
                                _cosVpp = cosMax - cosMin;
                                _sinnVpp = sinnMax - sinnMin;
                                _cosnVpp = cosnMax - cosnMin;
                                _sinOffset = ((sinMax + sinMin) / 2) * 1000;
                                // For example, a max of 2.6 V and a min of 0.6 V give a midpoint
                                // of 1600 mV and an offset of 50 mV.
                                _sinOffset = 1650 - _sinOffset;
                                _cosOffset = ((cosMax + cosMin) / 2) * 1000;
                                _cosOffset = 1650 - _cosOffset;
                                if (_cosVpp == 0)
                                {
                                    _ampMismatch = 0;
                                }
                                else
                                {
                                    _ampMismatch = _sinVpp / _cosVpp;
                                }
                            }
                            else
                            {
                                _sinVpp2 = sinMax2 - sinMin2;
                                _cosVpp2 = cosMax2 - cosMin2;
                                _sinnVpp2 = sinnMax2 - sinnMin2;
                                _cosnVpp2 = cosnMax2 - cosnMin2;
                                _sinOffset2 = ((sinMax2 + sinMin2) / 2) * 1000;
                                _sinOffset2 = 1650 - _sinOffset2;
                                _cosOffset2 = ((cosMax2 + cosMin2) / 2) * 1000;
                                _cosOffset2 = 1650 - _cosOffset2;
                                if (_cosVpp2 == 0)
                                {
                                    _ampMismatch2 = 0;
                                }
                                else
                                {
                                    _ampMismatch2 = _sinVpp2 / _cosVpp2;
                                }
                            }
                        }
                    }

                    // In single-ended mode the negative-channel fields keep their previous values,
                    // and only the devices in play are updated.
                    if (isDualModule)
                    {
                        if (_isSingleEnded)
                        {
                            // The newest sample in the frame feeds the numeric readouts.
                            _sin1 = tempbuffer[itemCount - 1].Sin1;
                            _cos1 = tempbuffer[itemCount - 1].Cos1;
                            _pos1 = tempbuffer[itemCount - 1].Pos1;
                            _sin2 = tempbuffer[itemCount - 1].Sin2;
                            _cos2 = tempbuffer[itemCount - 1].Cos2;
                            _pos2 = tempbuffer[itemCount - 1].Pos2;
                        }
                        else
                        {
                            _sin1 = tempbuffer[itemCount - 1].Sin1;
                            _cos1 = tempbuffer[itemCount - 1].Cos1;
                            _sinn1 = tempbuffer[itemCount - 1].Sinn1;
                            _cosn1 = tempbuffer[itemCount - 1].Cosn1;
                            _pos1 = tempbuffer[itemCount - 1].Pos1;
                            _sin2 = tempbuffer[itemCount - 1].Sin2;
                            _cos2 = tempbuffer[itemCount - 1].Cos2;
                            _sinn2 = tempbuffer[itemCount - 1].Sinn2;
                            _cosn2 = tempbuffer[itemCount - 1].Cosn2;
                            _pos2 = tempbuffer[itemCount - 1].Pos2;
                        }
                    }
                    else if (!somethingDrawn2)
                    {
                        if (_isSingleEnded)
                        {
                            _sin1 = tempbuffer[itemCount - 1].Sin1;
                            _cos1 = tempbuffer[itemCount - 1].Cos1;
                            _pos1 = tempbuffer[itemCount - 1].Pos1;
                        }
                        else
                        {
                            _sin1 = tempbuffer[itemCount - 1].Sin1;
                            _cos1 = tempbuffer[itemCount - 1].Cos1;
                            _sinn1 = tempbuffer[itemCount - 1].Sinn1;
                            _cosn1 = tempbuffer[itemCount - 1].Cosn1;
                            _pos1 = tempbuffer[itemCount - 1].Pos1;
                        }
                    }
                    else
                    {
                        if (_isSingleEnded)
                        {
                            _sin2 = tempbuffer[itemCount - 1].Sin2;
                            _cos2 = tempbuffer[itemCount - 1].Cos2;
                            _pos2 = tempbuffer[itemCount - 1].Pos2;
                        }
                        else
                        {
                            _sin2 = tempbuffer[itemCount - 1].Sin2;
                            _cos2 = tempbuffer[itemCount - 1].Cos2;
                            _sinn2 = tempbuffer[itemCount - 1].Sinn2;
                            _cosn2 = tempbuffer[itemCount - 1].Cosn2;
                            _pos2 = tempbuffer[itemCount - 1].Pos2;
                        }
                    }

                    // The draw flags are re-read every frame so checkbox changes apply while
                    // running. The other mode flags were captured at start and stay fixed.
                    drawSin1 = ViewModel.DrawSin1;
                    drawSin2 = ViewModel.DrawSin2;
                    drawCos1 = ViewModel.DrawCos1;
                    drawCos2 = ViewModel.DrawCos2;
                    drawSinn1 = ViewModel.DrawSinn1;
                    drawSinn2 = ViewModel.DrawSinn2;
                    drawCosn1 = ViewModel.DrawCosn1;
                    drawCosn2 = ViewModel.DrawCosn2;
                    drawPosition1 = ViewModel.DrawAngle1;
                    drawPosition2 = ViewModel.DrawAngle2;

                    // x value of each scrolling point: its time minus the newest time. For
                    // example, times 380 and 480 with the newest at 480 give -100 and 0.
                    double deltaDataPoints = 0;

                    double time1 = 0;

                    if (!useHighRezTrigger)
                    {
                        // Scrolling x values are made relative to the newest sample, so the latest
                        // point lands at 0 and older ones fall toward -timespan.
                        time1 = tempbuffer[itemCount - 1].Time1;
                    }

                    // Only the lists for the devices in play are cleared; the other device's lists
                    // keep their last points.
                    lock (_sin1Data)
                    {
                        if (isDualModule)
                        {
                            _sin1Data.Clear();
                            _cos1Data.Clear();
                            _sinn1Data.Clear();
                            _cosn1Data.Clear();
                            _position1Data.Clear();
                            _sin2Data.Clear();
                            _cos2Data.Clear();
                            _sinn2Data.Clear();
                            _cosn2Data.Clear();
                            _position2Data.Clear();
                        }
                        else if (!somethingDrawn2)
                        {
                            _sin1Data.Clear();
                            _cos1Data.Clear();
                            _sinn1Data.Clear();
                            _cosn1Data.Clear();
                            _position1Data.Clear();

                        }
                        else if (somethingDrawn2)
                        {
                            _sin2Data.Clear();
                            _cos2Data.Clear();
                            _sinn2Data.Clear();
                            _cosn2Data.Clear();
                            _position2Data.Clear();
                        }
                        if (useTrigger)
                        {
                            // A counter-clockwise rotation is detected from the falling angle, and
                            // the buffer is then reversed so the angle rises along the array.
                            // Reversing moves the unused null tail of tempbuffer to the front,
                            // which the null checks below skip.
                            _rotationDirection = DetectDirection(tempbuffer, somethingDrawn2);

                            // The period bookkeeping starts from zero for each frame.
                            indexLastMaximumLine = 0;
                            indexLastLine = 0;
                            amountOfLines = 0;

                            // Device 1's angle drives the unrolling when device 2 is not in play,
                            // otherwise device 2's.
                            if (!somethingDrawn2)
                            {
                                if (_rotationDirection == (int)Direction.CounterClockwise)
                                {
                                    Array.Reverse(tempbuffer);
                                }

                                // The first wrap, where the angle drops from near 360 back toward
                                // 0, marks the start of a full electrical period.
                                for (int j = 0; j < tempbuffer.Length - 1; j++)
                                {
                                    if (tempbuffer[j] != null && tempbuffer[j + 1] != null && tempbuffer[j].Pos1 > tempbuffer[j + 1].Pos1)
                                    {
                                        indexLastMaximumLine = j + 1;
                                        break;
                                    }
                                }

                                for (int j = indexLastMaximumLine; j < tempbuffer.Length - 1; j++)
                                {
                                    if (tempbuffer[j] != null && tempbuffer[j + 1] != null)
                                    {
                                        // Each later wrap adds another 360, which unrolls the
                                        // angle into a continuous x coordinate across several
                                        // periods. For example, 10° after the second wrap becomes
                                        // 370°.
                                        tempbuffer[j].Pos1 = amountOfLines * 360 + tempbuffer[j].Pos1;
                                        if (tempbuffer[j].Pos1 > amountOfLines * 360 + tempbuffer[j + 1].Pos1)
                                        {
                                            // indexLastLine records the last sample before the
                                            // most recent wrap, so only complete periods get
                                            // plotted.
                                            indexLastLine = j;
                                            amountOfLines++;
                                        }
                                    }
                                }
                            }
                            else if (somethingDrawn2)
                            {
                                if (_rotationDirection == (int)Direction.CounterClockwise)
                                {
                                    Array.Reverse(tempbuffer);
                                }

                                for (int j = 0; j < tempbuffer.Length - 1; j++)
                                {
                                    if (tempbuffer[j] != null && tempbuffer[j + 1] != null && tempbuffer[j].Pos2 > tempbuffer[j + 1].Pos2)
                                    {
                                        indexLastMaximumLine = j + 1;
                                        break;
                                    }
                                }

                                for (int j = indexLastMaximumLine; j < tempbuffer.Length - 1; j++)
                                {
                                    if (tempbuffer[j] != null && tempbuffer[j + 1] != null)
                                    {
                                        tempbuffer[j].Pos2 = amountOfLines * 360 + tempbuffer[j].Pos2;
                                        if (tempbuffer[j].Pos2 > amountOfLines * 360 + tempbuffer[j + 1].Pos2)
                                        {
                                            indexLastLine = j;
                                            amountOfLines++;
                                        }
                                    }
                                }
                            }

                            // Samples from the first wrap up to the last sample before the final
                            // wrap are plotted. For example, a first wrap between 40 and 41 and
                            // later wraps after 400 and 760 plot samples 41 to 760, two full
                            // periods.
                            for (int j = indexLastMaximumLine; j <= indexLastLine; j++)
                            {
                                // A null slot marks the end of the frame in forward order.
                                if (tempbuffer[j] == null)
                                {
                                    break;
                                }

                                // Only the device that drives the unrolling is plotted in trigger
                                // mode, and no angle points are added here.
                                if (!somethingDrawn2)
                                {
                                    if (_isSingleEnded)
                                    {
                                        if (drawSin1)
                                        {
                                            _sin1Data.Add(new DataPoint(tempbuffer[j].Pos1, tempbuffer[j].Sin1));
                                        }
                                        if (drawCos1)
                                        {
                                            _cos1Data.Add(new DataPoint(tempbuffer[j].Pos1, tempbuffer[j].Cos1));
                                        }
                                    }
                                    else
                                    {
                                        if (drawSin1)
                                        {
                                            _sin1Data.Add(new DataPoint(tempbuffer[j].Pos1, tempbuffer[j].Sin1));
                                        }
                                        if (drawCos1)
                                        {
                                            _cos1Data.Add(new DataPoint(tempbuffer[j].Pos1, tempbuffer[j].Cos1));
                                        }
                                        if (drawSinn1)
                                        {
                                            _sinn1Data.Add(new DataPoint(tempbuffer[j].Pos1, tempbuffer[j].Sinn1));
                                        }
                                        if (drawCosn1)
                                        {
                                            _cosn1Data.Add(new DataPoint(tempbuffer[j].Pos1, tempbuffer[j].Cosn1));
                                        }
                                    }
                                }
                                else if (somethingDrawn2)
                                {
                                    if (_isSingleEnded)
                                    {
                                        if (drawSin2)
                                        {
                                            _sin2Data.Add(new DataPoint(tempbuffer[j].Pos2, tempbuffer[j].Sin2));
                                        }
                                        if (drawCos2)
                                        {
                                            _cos2Data.Add(new DataPoint(tempbuffer[j].Pos2, tempbuffer[j].Cos2));
                                        }
                                    }
                                    else
                                    {
                                        if (drawSin2)
                                        {
                                            _sin2Data.Add(new DataPoint(tempbuffer[j].Pos2, tempbuffer[j].Sin2));
                                        }
                                        if (drawCos2)
                                        {
                                            _cos2Data.Add(new DataPoint(tempbuffer[j].Pos2, tempbuffer[j].Cos2));
                                        }
                                        if (drawSinn2)
                                        {
                                            _sinn2Data.Add(new DataPoint(tempbuffer[j].Pos2, tempbuffer[j].Sinn2));
                                        }
                                        if (drawCosn2)
                                        {
                                            _cosn2Data.Add(new DataPoint(tempbuffer[j].Pos2, tempbuffer[j].Cosn2));
                                        }
                                    }
                                }
                            }

                            if (!somethingDrawn2)
                            {
                                if (_isSingleEnded)
                                {
                                    if (drawSin1)
                                    {
                                        // The sample just before the first wrap is prepended at a
                                        // negative x, for example 350° becomes -10°. This lets the
                                        // trace start at the left edge instead of at the first
                                        // post-wrap sample.
                                        _sin1Data.Insert(0, new DataPoint(-(360 - tempbuffer[indexLastMaximumLine - 1].Pos1), tempbuffer[indexLastMaximumLine - 1].Sin1));
                                    }
                                    if (drawCos1)
                                    {
                                        _cos1Data.Insert(0, new DataPoint(-(360 - tempbuffer[indexLastMaximumLine - 1].Pos1), tempbuffer[indexLastMaximumLine - 1].Cos1));
                                    }
                                }
                                else
                                {
                                    if (drawSin1)
                                    {
                                        _sin1Data.Insert(0, new DataPoint(-(360 - tempbuffer[indexLastMaximumLine - 1].Pos1), tempbuffer[indexLastMaximumLine - 1].Sin1));
                                    }
                                    if (drawCos1)
                                    {
                                        _cos1Data.Insert(0, new DataPoint(-(360 - tempbuffer[indexLastMaximumLine - 1].Pos1), tempbuffer[indexLastMaximumLine - 1].Cos1));
                                    }
                                    if (drawSinn1)
                                    {
                                        _sinn1Data.Insert(0, new DataPoint(-(360 - tempbuffer[indexLastMaximumLine - 1].Pos1), tempbuffer[indexLastMaximumLine - 1].Sinn1));
                                    }
                                    if (drawCosn1)
                                    {
                                        _cosn1Data.Insert(0, new DataPoint(-(360 - tempbuffer[indexLastMaximumLine - 1].Pos1), tempbuffer[indexLastMaximumLine - 1].Cosn1));
                                    }
                                }
                            }
                            else if (somethingDrawn2)
                            {
                                if (_isSingleEnded)
                                {
                                    if (drawSin2)
                                    {
                                        _sin2Data.Insert(0, new DataPoint(-(360 - tempbuffer[indexLastMaximumLine - 1].Pos2), tempbuffer[indexLastMaximumLine - 1].Sin2));
                                    }
                                    if (drawCos2)
                                    {
                                        _cos2Data.Insert(0, new DataPoint(-(360 - tempbuffer[indexLastMaximumLine - 1].Pos2), tempbuffer[indexLastMaximumLine - 1].Cos2));
                                    }
                                }
                                else
                                {
                                    if (drawSin2)
                                    {
                                        _sin2Data.Insert(0, new DataPoint(-(360 - tempbuffer[indexLastMaximumLine - 1].Pos2), tempbuffer[indexLastMaximumLine - 1].Sin2));
                                    }
                                    if (drawCos2)
                                    {
                                        _cos2Data.Insert(0, new DataPoint(-(360 - tempbuffer[indexLastMaximumLine - 1].Pos2), tempbuffer[indexLastMaximumLine - 1].Cos2));
                                    }
                                    if (drawSinn2)
                                    {
                                        _sinn2Data.Insert(0, new DataPoint(-(360 - tempbuffer[indexLastMaximumLine - 1].Pos2), tempbuffer[indexLastMaximumLine - 1].Sinn2));
                                    }
                                    if (drawCosn2)
                                    {
                                        _cosn2Data.Insert(0, new DataPoint(-(360 - tempbuffer[indexLastMaximumLine - 1].Pos2), tempbuffer[indexLastMaximumLine - 1].Cosn2));
                                    }
                                }
                            }

                            // A fresh array is allocated because the in-place reverse and angle
                            // unrolling altered the old one, and the next frame expects forward
                            // order with null tails.
                            tempbuffer = new LogDataPoint[s_maxPoints];
                        }
                        else if (!useTrigger)
                        {
                            // All three branches compute the offset from Time1, so both devices
                            // share device 1's time base on the x axis.
                            for (i = 0; i <= itemCount - 1; i++)
                            {
                                if (isDualModule)
                                    deltaDataPoints = (tempbuffer[i].Time1 - time1);
                                else if (!somethingDrawn2)
                                {
                                    deltaDataPoints = (tempbuffer[i].Time1 - time1);
                                }
                                else if (somethingDrawn2)
                                {
                                    deltaDataPoints = (tempbuffer[i].Time1 - time1);
                                }

                                // Device 1 points are added with two modules or when device 2 is
                                // not in play, device 2 points with two modules or when it is.
                                if (isDualModule || !somethingDrawn2)
                                {
                                    if (_isSingleEnded)
                                    {
                                        if (drawSin1)
                                        {
                                            _sin1Data.Add(new DataPoint(deltaDataPoints, tempbuffer[i].Sin1));
                                        }

                                        if (drawCos1)
                                        {
                                            _cos1Data.Add(new DataPoint(deltaDataPoints, tempbuffer[i].Cos1));
                                        }
                                        if (drawPosition1)
                                        {
                                            _position1Data.Add(new DataPoint(deltaDataPoints, tempbuffer[i].Pos1));
                                        }
                                    }
                                    else
                                    {
                                        if (drawSin1)
                                        {
                                            _sin1Data.Add(new DataPoint(deltaDataPoints, tempbuffer[i].Sin1));
                                        }

                                        if (drawCos1)
                                        {
                                            _cos1Data.Add(new DataPoint(deltaDataPoints, tempbuffer[i].Cos1));
                                        }
                                        if (drawSinn1)
                                        {
                                            _sinn1Data.Add(new DataPoint(deltaDataPoints, tempbuffer[i].Sinn1));
                                        }

                                        if (drawCosn1)
                                        {
                                            _cosn1Data.Add(new DataPoint(deltaDataPoints, tempbuffer[i].Cosn1));
                                        }
                                        if (drawPosition1)
                                        {
                                            _position1Data.Add(new DataPoint(deltaDataPoints, tempbuffer[i].Pos1));
                                        }
                                    }
                                }

                                if (somethingDrawn2 || isDualModule)
                                {
                                    if (_isSingleEnded)
                                    {
                                        if (drawSin2)
                                        {
                                            _sin2Data.Add(new DataPoint(deltaDataPoints, tempbuffer[i].Sin2));
                                        }

                                        if (drawCos2)
                                        {
                                            _cos2Data.Add(new DataPoint(deltaDataPoints, tempbuffer[i].Cos2));
                                        }
                                        if (drawPosition2)
                                        {
                                            _position2Data.Add(new DataPoint(deltaDataPoints, tempbuffer[i].Pos2));
                                        }
                                    }
                                    else
                                    {
                                        if (drawSin2)
                                        {
                                            _sin2Data.Add(new DataPoint(deltaDataPoints, tempbuffer[i].Sin2));
                                        }

                                        if (drawCos2)
                                        {
                                            _cos2Data.Add(new DataPoint(deltaDataPoints, tempbuffer[i].Cos2));
                                        }

                                        if (drawSinn2)
                                        {
                                            _sinn2Data.Add(new DataPoint(deltaDataPoints, tempbuffer[i].Sinn2));
                                        }
                                        if (drawCosn2)
                                        {
                                            _cosn2Data.Add(new DataPoint(deltaDataPoints, tempbuffer[i].Cosn2));
                                        }
                                        if (drawPosition2)
                                        {
                                            _position2Data.Add(new DataPoint(deltaDataPoints, tempbuffer[i].Pos2));
                                        }
                                    }
                                }
                            }
                        }

                        // This flag hands the prepared point lists to Timer_Tick. The points are
                        // built under the _sin1Data lock, which also guards the other nine lists.
                        _newDataToDraw = true;
                        // The pause limits frame processing to at most about 50 frames per second.
                        Thread.Sleep(delay);
                    }
                }
                catch (Exception ex)
                {
                    // A failing pass is printed and the loop goes on with the next frame.
                    Console.WriteLine(ex.ToString());
                }
            }

        }

        /// <summary>
        /// Runs on the dispatcher thread. When new points are ready it copies them into the line
        /// series, rebuilds the plot's series list from the draw flags and redraws, then updates
        /// the readouts, or in trigger mode the metrics and the optional file row.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            if (_newDataToDraw)
            {
                // Uses the same conditions as the workers, so a row is written only while a saving
                // run is active.
                bool writeToFile = (!string.IsNullOrEmpty(ViewModel.DestinationPath) && !ViewModel.MeasurementNotRunning && ViewModel.SaveToFileBool);
                // The point lists are shared with DataPrepare_DoWork. Holding the same lock that
                // guards their filling prevents a half-built frame from being copied into the
                // series.
                lock (_sin1Data)
                {
                    _lineSeriesSin1.Points.Clear();
                    _lineSeriesSinn1.Points.Clear();
                    // Each series is cleared before refilling, so a trace whose flag is off or
                    // whose list is empty is drawn empty.
                    if (ViewModel.DrawSin1 && _sin1Data.Count > 0)
                    {
                        _lineSeriesSin1.Points.AddRange(_sin1Data);
                    }
                    if (ViewModel.DrawSinn1 && _sinn1Data.Count > 0)
                    {
                        _lineSeriesSinn1.Points.AddRange(_sinn1Data);
                    }
                    _lineSeriesCos1.Points.Clear();
                    _lineSeriesCosn1.Points.Clear();
                    if (ViewModel.DrawCos1 && _cos1Data.Count > 0)
                    {
                        _lineSeriesCos1.Points.AddRange(_cos1Data);
                    }
                    if (ViewModel.DrawCosn1 && _cosn1Data.Count > 0)
                    {
                        _lineSeriesCosn1.Points.AddRange(_cosn1Data);
                    }
                    _lineSeriesPos1.Points.Clear();
                    if (ViewModel.DrawAngle1 && _position1Data.Count > 0 && !ViewModel.UseTrigger)
                    {
                        _lineSeriesPos1.Points.AddRange(_position1Data);
                    }

                    // Device 2 series are refreshed only when device 2 is in play; otherwise they
                    // keep their old points and are not added below.
                    if (ViewModel.IsDualModule || ViewModel.ShowDevice2)
                    {
                        _lineSeriesSin2.Points.Clear();
                        _lineSeriesSinn2.Points.Clear();
                        if (ViewModel.DrawSin2 && _sin2Data.Count > 0)
                        {
                            _lineSeriesSin2.Points.AddRange(_sin2Data);
                        }
                        if (ViewModel.DrawSinn2 && _sinn2Data.Count > 0)
                        {
                            _lineSeriesSinn2.Points.AddRange(_sinn2Data);
                        }
                        _lineSeriesCos2.Points.Clear();
                        _lineSeriesCosn2.Points.Clear();
                        if (ViewModel.DrawCos2 && _cos2Data.Count >= 0)
                        {
                            _lineSeriesCos2.Points.AddRange(_cos2Data);
                        }
                        if (ViewModel.DrawCosn2 && _cosn2Data.Count >= 0)
                        {
                            _lineSeriesCosn2.Points.AddRange(_cosn2Data);
                        }
                        _lineSeriesPos2.Points.Clear();
                        if (ViewModel.DrawAngle2 && _position2Data.Count > 0)
                        {
                            _lineSeriesPos2.Points.AddRange(_position2Data);
                        }
                    }
                }
                // The series are rebuilt under the plot's SyncRoot so OxyPlot does not render
                // while the collection is changing.
                lock (ViewModel.PlotModel.SyncRoot) //raises exception sometimes
                {
                    ViewModel.PlotModel.Series.Clear();
                    try
                    {
                        // The series list follows the flags at draw time, so a checkbox change
                        // shows on the next tick even before DataPrepare_DoWork rebuilds the
                        // points.
                        if (ViewModel.IsDualModule || ViewModel.ShowDevice1)
                        {
                            if (ViewModel.DrawSin1)
                                ViewModel.PlotModel.Series.Add(_lineSeriesSin1);
                            if (ViewModel.DrawSinn1)
                                ViewModel.PlotModel.Series.Add(_lineSeriesSinn1);
                            if (ViewModel.DrawCos1)
                                ViewModel.PlotModel.Series.Add(_lineSeriesCos1);
                            if (ViewModel.DrawCosn1)
                                ViewModel.PlotModel.Series.Add(_lineSeriesCosn1);
                            if (ViewModel.DrawAngle1 && !ViewModel.UseTrigger)
                                ViewModel.PlotModel.Series.Add(_lineSeriesPos1);
                        }
                        if (ViewModel.IsDualModule || ViewModel.ShowDevice2)
                        {
                            if (ViewModel.DrawSin2)
                                ViewModel.PlotModel.Series.Add(_lineSeriesSin2);
                            if (ViewModel.DrawSinn2)
                                ViewModel.PlotModel.Series.Add(_lineSeriesSinn2);
                            if (ViewModel.DrawCos2)
                                ViewModel.PlotModel.Series.Add(_lineSeriesCos2);
                            if (ViewModel.DrawCosn2)
                                ViewModel.PlotModel.Series.Add(_lineSeriesCosn2);
                            if (ViewModel.DrawAngle2 && !ViewModel.UseTrigger)
                                ViewModel.PlotModel.Series.Add(_lineSeriesPos2);
                        }
                    }
                    catch
                    {
                        // If rebuilding fails, this tick is abandoned. _newDataToDraw stays set,
                        // so the next tick retries.
                        return;
                    }
                }
                ViewModel.PlotModel.InvalidatePlot(true);

                if (!ViewModel.UseTrigger)
                {
                    // The prepared values are in volts; the readouts are shown in mV.
                    ViewModel.Sin1 = _sin1 * 1000;
                    ViewModel.Cos1 = _cos1 * 1000;
                    ViewModel.Sinn1 = _sinn1 * 1000;
                    ViewModel.Cosn1 = _cosn1 * 1000;
                    // Angles are shown in degrees without scaling.
                    ViewModel.Position1 = _pos1;

                    if (ViewModel.IsDualModule || ViewModel.ShowDevice2)
                    {
                        ViewModel.Sin2 = _sin2 * 1000;
                        ViewModel.Cos2 = _cos2 * 1000;
                        ViewModel.Sinn2 = _sinn2 * 1000;
                        ViewModel.Cosn2 = _cosn2 * 1000;
                        ViewModel.Position2 = _pos2;
                    }
                }
                else
                {
                    // Peak-to-peak values go from volts to mV, while the offsets are already in mV
                    // and the ratio has no unit.
                    ViewModel.SinVpp1 = _sinVpp * 1000;
                    ViewModel.CosVpp1 = _cosVpp * 1000;
                    ViewModel.SinnVpp1 = _sinnVpp * 1000;
                    ViewModel.CosnVpp1 = _cosnVpp * 1000;
                    ViewModel.SinOffset1 = _sinOffset;
                    ViewModel.CosOffset1 = _cosOffset;
                    ViewModel.AmpMismatch1 = _ampMismatch;

                    if (ViewModel.IsDualModule || ViewModel.ShowDevice2)
                    {
                        ViewModel.SinVpp2 = _sinVpp2 * 1000;
                        ViewModel.CosVpp2 = _cosVpp2 * 1000;
                        ViewModel.SinnVpp2 = _sinnVpp2 * 1000;
                        ViewModel.CosnVpp2 = _cosnVpp2 * 1000;
                        ViewModel.SinOffset2 = _sinOffset2;
                        ViewModel.CosOffset2 = _cosOffset2;
                        ViewModel.AmpMismatch2 = _ampMismatch2;
                    }

                    // In trigger mode, results are written to the file from the UI tick, one row
                    // per drawn frame. The logger worker is not started for this mode.
                    if (writeToFile)
                    {
                        WriteMeasurementResultsToFile(ref _logIndex);
                        _logIndex++;
                    }
                }
                // The draw period is the time between actual redraws, measured by the stopwatch
                // restarted right after.
                ViewModel.DebugText = _debugText + " | DrawPeriod: " + _sw_draw.ElapsedMilliseconds.ToString();
                _sw_draw.Restart();

                _newDataToDraw = false;
            }
        }

        /// <summary>
        /// Returns the mid-supply level in mV for the selected supply: 2500 at 5 V and 1650 at 3.3
        /// V.
        /// </summary>
        private int GetHalfVDD()
        {
            int selectedVdd = _zEvkitComm.GetSelectedVdd();
            if (selectedVdd == (int)Vdd.Value5v0) // 5V
            {
                return 2500;
            }
            else if (selectedVdd == (int)Vdd.Value3v3) // 3V
            {
                return 1650;
            }

            // An unrecognised VDD yields int.MaxValue. Subtracting it pushes both signals equally
            // far, so atan2 gives the angle of two large equal negatives instead of the signal
            // angle.
            return int.MaxValue;
        }

        /// <summary>
        /// Used by the single-ended readers and the dual-module triggered readers.
        /// </summary>
        private double CalculatePosition(double sin, double cos, int halfVDD)
        {
            // Single-ended outputs sit on half VDD, so it is removed first to centre the signals
            // on zero before atan2. For example, sin 2500 and cos 3500 at 5 V give atan2(0, 1000)
            // = 0°.
            sin -= halfVDD; // Perform correct subtraction of gnd "pseudo" differential offset
            cos -= halfVDD;

            // Math.Atan2 returns -180 to 180 degrees, and Modulo folds it into 0 to 360. For
            // example, -90 becomes 270.
            return Modulo(Math.Atan2(sin, cos) * (180 / Math.PI), 360);
        }

        /// <summary>
        /// For example, sinp 3000, sinn 2000, cosp 2000 and cosn 3000 give sin 1000 and cos -1000,
        /// so atan2 gives 135 degrees.
        /// </summary>
        private double CalculateDifferentialPosition(double sinp, double cosp, double sinn, double cosn)
        {
            // The differential signal is the positive output minus the negative one, so no
            // half-VDD offset is needed.
            double sin = sinp - sinn;
            double cos = cosp - cosn;

            return Modulo(Math.Atan2(sin, cos) * (180 / Math.PI), 360);
        }

        /// <summary>
        /// The method scans for three consecutive samples moving in the same direction and returns
        /// 2 when none are found. Two equal neighbours count as not rising.
        /// </summary>
        private int DetectDirection(LogDataPoint[] tempbuffer, bool processDevice2)
        {
            // The result decides whether DataPrepare_DoWork reverses the frame; any value other
            // than CounterClockwise, including 2, keeps forward order.
            if (!processDevice2)
            {
                // Scanning device1 angle rotation: falling angle -> result = 1, rising angle -> result = 0
                for (int i = 0; i < tempbuffer.Count(); i++)
                {
                    // The XOR is false only when both steps have the same sign, so a lone wrap
                    // from 360 to 0 does not decide the direction.
                    if (tempbuffer[i + 1] != null && tempbuffer[i + 2] != null && !(tempbuffer[i].Pos1 > tempbuffer[i + 1].Pos1 ^ tempbuffer[i + 1].Pos1 > tempbuffer[i + 2].Pos1))
                    {
                        if (tempbuffer[i].Pos1 > tempbuffer[i + 1].Pos1 && tempbuffer[i + 1].Pos1 > tempbuffer[i + 2].Pos1)
                        {
                            return (int)Direction.CounterClockwise;
                        }
                        else if (tempbuffer[i].Pos1 < tempbuffer[i + 1].Pos1 && tempbuffer[i + 1].Pos1 < tempbuffer[i + 2].Pos1)
                        {
                            return (int)Direction.Clockwise;
                        }
                    }
                }
            }
            else
            {
                // Scanning device2 angle rotation: falling angle -> result = 1, rising angle -> result = 0
                for (int i = 0; i < tempbuffer.Count(); i++)
                {
                    if (tempbuffer[i + 1] != null && tempbuffer[i + 2] != null && !(tempbuffer[i].Pos2 > tempbuffer[i + 1].Pos2 ^ tempbuffer[i + 1].Pos2 > tempbuffer[i + 2].Pos2))
                    {
                        if (tempbuffer[i].Pos2 > tempbuffer[i + 1].Pos2 && tempbuffer[i + 1].Pos2 > tempbuffer[i + 2].Pos2)
                        {
                            return (int)Direction.CounterClockwise;
                        }
                        else if (tempbuffer[i].Pos2 < tempbuffer[i + 1].Pos2 && tempbuffer[i + 1].Pos2 < tempbuffer[i + 2].Pos2)
                        {
                            return (int)Direction.Clockwise;
                        }
                    }
                }

            }
            return 2; // no direction detected
        }

        /// <summary>
        /// Stops the measurement.
        /// </summary>
        private void StopMeasurement(bool runMonitoring = true)
        {
            // The button stays disabled until HandleCommunicationBusyEvent enables it again, and
            // the workers run on until the "Stop" event sets MeasurementNotRunning.
            ViewModel.StartStopButtonEnabled = false;

            // Stopping the timer first means no further trigger-mode rows are written, so the
            // footer written at the end of this method follows the last row.
            _drawTimer.Stop();

            ViewModel.StartStopButtonLabel = _localizationService.GetResourceString("OutputView.Button.Content.Start");
            ViewModel.StartStopButtonTooltip = _localizationService.GetResourceString("OutputView.Button.Content.Start.Tooltip");
            // The save option is unlocked again; StartMeasurement locks it for the run.
            ViewModel.SaveToFileIsEnabled = true;

            // The task string tells the communication layer whether to resume monitoring after the
            // stop.
            if (runMonitoring)
                _communicationState.Task = "StopMeasRunMon";
            else
                _communicationState.Task = "StopMeasurements";

            // The trigger-mode file gets its footer here, because no logger worker exists to write
            // it.
            if (ViewModel.UseTrigger && !string.IsNullOrEmpty(ViewModel.DestinationPath) && ViewModel.SaveToFileBool)
            {
                WriteLoggerFooter();
            }
        }

        /// <summary>
        /// Starts the measurement.
        /// </summary>
        private void StartMeasurement()
        {
            // A log file that cannot be opened aborts the start before any state changes, so the
            // button still reads Start.
            if (ViewModel.SaveToFileBool && !CanLogFileOpen())
            {
                return;
            }

            ViewModel.StartStopButtonEnabled = false;

            // The flag is cleared before any worker exists, so the worker loops see a running
            // state as soon as they start.
            ViewModel.MeasurementNotRunning = false;
            ViewModel.StartStopButtonLabel = _localizationService.GetResourceString("OutputView.Button.Content.Stop");
            ViewModel.StartStopButtonTooltip = _localizationService.GetResourceString("OutputView.Button.Content.Stop.Tooltip");
            // The save option is locked so the choice captured by the workers at start stays valid
            // for the run.
            ViewModel.SaveToFileIsEnabled = false;

            // Setting the task hands off the start. The workers themselves start only when a
            // MeasurementsChangeState event with "StartWorkers" arrives.
            _communicationState.Task = "StartMeasurements";
        }

        /// <summary>
        /// Called on the "StartWorkers" event. It picks and launches the reader, starts
        /// DataPrepare_DoWork and the draw timer, and begins file output for the chosen mode. The
        /// reader is chosen by firmware string first, then trigger mode, module count and
        /// _isSingleEnded.
        /// </summary>
        private void StartMeasurementWorkers()
        {
            Console.WriteLine("OVP: StartMeasurementWorkers");
            // Cleared before the reader starts; each reader's completion handler sets it back to
            // true.
            _communicationState.ReadingNotInCMDModeFinished = false;

            _operationRange3v3 = _calibrationService.MaxOutput3v3;
            _operationRange5v0 = _calibrationService.MaxOutput5v0;
            // Cleared so Timer_Tick does not redraw points left from the previous run before the
            // first new frame.
            _newDataToDraw = false;

            // A reader still running from a previous run is not replaced. A new worker is created
            // each time so event handlers are not attached twice.
            if (!_reader.IsBusy)
            {
                _reader = new BackgroundWorker();
                _dataPrepare = new BackgroundWorker();

                // The firmware string picks the HW2.4 readers, which use the non-DIFF ADC calls.
                if (_communicationService.SelectedDevice.FirmwareVersion == "3.4.5") // HW2.4
                {
                    if (ViewModel.UseTrigger)
                    {
                        _reader.DoWork += Reader_Single_HighRes_HW_2_4_DoWork;
                        _reader.RunWorkerCompleted += Reader_Single_HighRes_HW_2_4_DoWorkCompleted;
                    }
                    else
                    {
                        _reader.DoWork += Reader_Combined_Lowres_Scrolling_HW2_4_DoWork;
                        _reader.RunWorkerCompleted += Reader_Combined_Lowres_Scrolling_HW2_4_DoWorkCompleted;
                    }
                }
                else if (ViewModel.UseTrigger)
                {
                    // Trigger mode chooses the single or dual triggered reader by IsSingleModule,
                    // while the scrolling readers read IsDualModule themselves.
                    if (ViewModel.IsSingleModule)
                    {
                        if (_isSingleEnded)
                        {
                            _reader.DoWork += Reader_Single_HighRes_SingleEnded_DoWork;
                            _reader.RunWorkerCompleted += Reader_Single_HighRes_SingleEnded_DoWorkCompleted;
                        }
                        else
                        {
                            _reader.DoWork += Reader_Single_HighRes_Differential_DoWork;
                            _reader.RunWorkerCompleted += Reader_Single_HighRes_Differential_DoWorkCompleted;
                        }
                    }
                    else
                    {
                        if (_isSingleEnded)
                        {
                            _reader.DoWork += Reader_Dual_HighRes_SingleEnded_DoWork;
                            _reader.RunWorkerCompleted += Reader_Dual_HighRes_SingleEnded_DoWorkCompleted;
                        }
                        else
                        {
                            _reader.DoWork += Reader_Dual_HighRes_Differential_DoWork;
                            _reader.RunWorkerCompleted += Reader_Dual_HighRes_Differential_DoWorkCompleted;
                        }
                    }
                }
                else
                {
                    // Scrolling mode uses one reader for one or two modules, split only by output
                    // mode.
                    if (_isSingleEnded)
                    {
                        _reader.DoWork += Reader_Combined_Lowres_Scrolling_SingleEnded_DoWork;
                        _reader.RunWorkerCompleted += Reader_Combined_Lowres_Scrolling_SingleEnded_DoWorkCompleted;
                    }
                    else
                    {
                        _reader.DoWork += Reader_Combined_Lowres_Scrolling_Differential_DoWork;
                        _reader.RunWorkerCompleted += Reader_Combined_Lowres_Scrolling_Differential_DoWorkCompleted;
                    }
                }
                _reader.RunWorkerAsync();
            }

            if (!_dataPrepare.IsBusy)
            {
                _dataPrepare = new BackgroundWorker();
                _dataPrepare.DoWork += DataPrepare_DoWork;
                _dataPrepare.RunWorkerAsync();
            }

            // The log index restarts for each run, so trigger-mode rows are numbered from zero.
            _logIndex = 0;
            _drawTimer.Start();

            if (!string.IsNullOrEmpty(ViewModel.DestinationPath) && !ViewModel.MeasurementNotRunning && ViewModel.SaveToFileBool)
            {
                // In trigger mode no logger worker runs. Only the header is written here, and rows
                // come from Timer_Tick.
                if (!ViewModel.UseTrigger) //If triggerMode, LoggingWorker not necessary (Extremely long loading times with high buffersizes)
                {
                    // If the logger from a previous run is still draining, it is not restarted,
                    // and new points go to the same buffer it reads.
                    if (!_logger.IsBusy)
                        _logger.RunWorkerAsync();
                }
                else
                {
                    WriteLoggerHeader();
                }
            }
        }

        /// <summary>
        /// Executes the clean.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void ExecuteClean(string obj)
        {
            // This runs only when the view changes to "MainView", and the saved GUI values are
            // then reapplied.
            if (!(obj.ToString() != "MainView"))
            {
                // Restore GUI value from last session
                RestoreLastConfigurationValues();
            }
        }

        /// <summary>
        /// Applies an output mode change named by a string. It re-reads whether both devices are
        /// powered, sets the shown and trigger devices, then the y range, mode flags, labels and
        /// draw flags for the named mode, and rebuilds the axes. Unknown strings stop after the
        /// device selection.
        /// </summary>
        public void UpdateGraphType(string obj)
        {
            int selectedModule = _zEvkitComm.GetSelectedModule();
            // Unlike in the constructor and ConnectionChanged, this call is not wrapped in try, so
            // an exception reaches the caller.
            ViewModel.IsDualModule = _zEvkitComm.GetPowerBothDevices();

            if (!ViewModel.IsDualModule)
            {
                if (selectedModule == 0)
                {
                    ViewModel.ShowDevice1 = true;
                    ViewModel.ShowDevice2 = false;
                    ViewModel.TriggerDevice1 = true;
                    ViewModel.TriggerDevice2 = false;
                }
                else
                {
                    ViewModel.ShowDevice1 = false;
                    ViewModel.ShowDevice2 = true;
                    ViewModel.TriggerDevice1 = false;
                    ViewModel.TriggerDevice2 = true;
                }
            }
            else
            {
                ViewModel.ShowDevice1 = true;
                ViewModel.ShowDevice2 = true;
                // With two modules both devices are marked as trigger devices; the triggered
                // readers only look at TriggerDevice1.
                ViewModel.TriggerDevice1 = true;
                ViewModel.TriggerDevice2 = true;
            }

            // Each mode string sets the labels and draw flags for the selected module. Dual
            // modules show both devices with the same flags.
            if (obj == "AnalogModeDifferentialModeWritten")
            {
                Console.WriteLine("CHANGE GRAPH TO ANALOG DIFFERENTIAL AND ADC MODE TO DIF");
                // The analog differential mode sets the y range to plus or minus 5000.
                _yAxisMin = -5000;
                _yAxisMax = 5000;
                _isAnalog = true;
                _isSingleEnded = false;
                ViewModel.isAnalog = true;
                ViewModel.R1Label = "R1 (SIN) [mV]";
                ViewModel.R2Label = "R2 (COS) [mV]";
                ViewModel.ShowSignalB = true;

                if (!ViewModel.IsDualModule)
                {
                    if (selectedModule == 0)
                    {
                        ViewModel.ShowDevice1 = true;
                        ViewModel.ShowDevice2 = false;
                        ViewModel.DrawAngle1 = true;
                        ViewModel.DrawSin1 = true;
                        ViewModel.DrawCos1 = true;
                        ViewModel.DrawSinn1 = true;
                        ViewModel.DrawCosn1 = true;

                        ViewModel.DrawAngle2 = false;
                        ViewModel.DrawSin2 = false;
                        ViewModel.DrawCos2 = false;
                        ViewModel.DrawSinn2 = false;
                        ViewModel.DrawCosn2 = false;
                    }
                    else
                    {
                        ViewModel.ShowDevice1 = false;
                        ViewModel.ShowDevice2 = true;
                        ViewModel.DrawAngle1 = false;
                        ViewModel.DrawSin1 = false;
                        ViewModel.DrawCos1 = false;
                        ViewModel.DrawSinn1 = false;
                        ViewModel.DrawCosn1 = false;

                        ViewModel.DrawAngle2 = true;
                        ViewModel.DrawSin2 = true;
                        ViewModel.DrawCos2 = true;
                        ViewModel.DrawSinn2 = true;
                        ViewModel.DrawCosn2 = true;
                    }
                }
                else
                {
                    ViewModel.ShowDevice1 = true;
                    ViewModel.ShowDevice2 = true;
                    ViewModel.DrawAngle1 = true;
                    ViewModel.DrawSin1 = true;
                    ViewModel.DrawCos1 = true;
                    ViewModel.DrawSinn1 = true;
                    ViewModel.DrawCosn1 = true;

                    ViewModel.DrawAngle2 = true;
                    ViewModel.DrawSin2 = true;
                    ViewModel.DrawCos2 = true;
                    ViewModel.DrawSinn2 = true;
                    ViewModel.DrawCosn2 = true;
                }

                SetupGraph();
            }
            else if (obj == "AnalogSingleEndedModeWritten")
            {
                Console.WriteLine("CHANGE GRAPH TO ANALOG SINGLE ENDED AND ADC MODE TO SINGLE");
                _yAxisMin = -5000;
                _yAxisMax = 5000;
                _isAnalog = true;
                _isSingleEnded = false;
                ViewModel.isAnalog = true;
                ViewModel.R1Label = "R1 (SIN) [mV]";
                ViewModel.R2Label = "R2 (COS) [mV]";
                ViewModel.ShowSignalB = true;

                // In this mode only the sin, cos and angle flags are set; the negative-channel
                // flags keep their earlier values.
                if (!ViewModel.IsDualModule)
                {
                    if (selectedModule == 0)
                    {
                        ViewModel.ShowDevice1 = true;
                        ViewModel.ShowDevice2 = false;
                        ViewModel.DrawAngle1 = true;
                        ViewModel.DrawSin1 = true;
                        ViewModel.DrawCos1 = true;

                        ViewModel.DrawAngle2 = false;
                        ViewModel.DrawSin2 = false;
                        ViewModel.DrawCos2 = false;
                    }
                    else
                    {
                        ViewModel.ShowDevice1 = false;
                        ViewModel.ShowDevice2 = true;
                        ViewModel.DrawAngle1 = false;
                        ViewModel.DrawSin1 = false;
                        ViewModel.DrawCos1 = false;

                        ViewModel.DrawAngle2 = true;
                        ViewModel.DrawSin2 = true;
                        ViewModel.DrawCos2 = true;
                    }
                }
                else
                {
                    ViewModel.ShowDevice1 = true;
                    ViewModel.ShowDevice2 = true;
                    ViewModel.DrawAngle1 = true;
                    ViewModel.DrawSin1 = true;
                    ViewModel.DrawCos1 = true;

                    ViewModel.DrawAngle2 = true;
                    ViewModel.DrawSin2 = true;
                    ViewModel.DrawCos2 = true;
                }

                SetupGraph();
            }

            else if (obj == "QuadratureDifferentialModeWritten")
            {
                Console.WriteLine("CHANGE GRAPH TO QUADRATURE DIFFERENTIAL AND ADC MODE TO DIF");
                // The quadrature modes use plus or minus 11000 and clear the operation range
                // lines, which apply only to analog output.
                _yAxisMin = -11000;
                _yAxisMax = 11000;

                _isSingleEnded = false;
                _isAnalog = false;
                _lineSeriesOperationRangeTop.Points.Clear();
                _lineSeriesOperationRangeBottom.Points.Clear();
                // Variation 0 marks two-channel quadrature.
                _quadratureOutputModeVariation = 0;
                ViewModel.isAnalog = false;
                ViewModel.R1Label = "Channel A";
                ViewModel.R2Label = "Channel B";
                ViewModel.ShowSignalB = true;

                if (!ViewModel.IsDualModule)
                {
                    if (selectedModule == 0)
                    {
                        ViewModel.ShowDevice1 = true;
                        ViewModel.ShowDevice2 = false;
                        ViewModel.DrawAngle1 = false;
                        ViewModel.DrawSin1 = true;
                        ViewModel.DrawCos1 = true;

                        ViewModel.DrawAngle2 = false;
                        ViewModel.DrawSin2 = false;
                        ViewModel.DrawCos2 = false;
                    }
                    else
                    {
                        ViewModel.ShowDevice1 = false;
                        ViewModel.ShowDevice2 = true;
                        ViewModel.DrawAngle1 = false;
                        ViewModel.DrawSin1 = false;
                        ViewModel.DrawCos1 = false;

                        ViewModel.DrawAngle2 = false;
                        ViewModel.DrawSin2 = true;
                        ViewModel.DrawCos2 = true;
                    }
                }
                else
                {
                    ViewModel.ShowDevice1 = true;
                    ViewModel.ShowDevice2 = true;
                    ViewModel.DrawAngle1 = false;
                    ViewModel.DrawSin1 = true;
                    ViewModel.DrawCos1 = true;

                    ViewModel.DrawAngle2 = false;
                    ViewModel.DrawSin2 = true;
                    ViewModel.DrawCos2 = true;
                }

                SetupGraph();
            }
            else if (obj == "QuadratureSingleModeWritten")
            {
                Console.WriteLine("CHANGE GRAPH TO QUADRATURE SINGLE ENDED AND ADC MODE TO SINGLE");
                _yAxisMin = -11000;
                _yAxisMax = 11000;

                _isSingleEnded = false;
                _isAnalog = false;
                _lineSeriesOperationRangeTop.Points.Clear();
                _lineSeriesOperationRangeBottom.Points.Clear();
                // Variation 1 marks single-channel quadrature, which also hides signal B and the
                // cos traces.
                _quadratureOutputModeVariation = 1;
                ViewModel.isAnalog = false;
                ViewModel.R1Label = "Channel A";
                ViewModel.R2Label = "Channel B";
                ViewModel.ShowSignalB = false;

                if (!ViewModel.IsDualModule)
                {
                    if (selectedModule == 0)
                    {
                        ViewModel.ShowDevice1 = true;
                        ViewModel.ShowDevice2 = false;
                        ViewModel.DrawAngle1 = false;
                        ViewModel.DrawSin1 = true;
                        ViewModel.DrawCos1 = false;

                        ViewModel.DrawAngle2 = false;
                        ViewModel.DrawSin2 = false;
                        ViewModel.DrawCos2 = false;
                    }
                    else
                    {
                        ViewModel.ShowDevice1 = false;
                        ViewModel.ShowDevice2 = true;
                        ViewModel.DrawAngle1 = false;
                        ViewModel.DrawSin1 = false;
                        ViewModel.DrawCos1 = false;

                        ViewModel.DrawAngle2 = false;
                        ViewModel.DrawSin2 = true;
                        ViewModel.DrawCos2 = false;
                    }
                }
                else
                {
                    ViewModel.ShowDevice1 = true;
                    ViewModel.ShowDevice2 = true;
                    ViewModel.DrawAngle1 = false;
                    ViewModel.DrawSin1 = true;
                    ViewModel.DrawCos1 = false;

                    ViewModel.DrawAngle2 = false;
                    ViewModel.DrawSin2 = true;
                    ViewModel.DrawCos2 = false;
                }
                SetupGraph();
            }
        }

        /// <summary>
        /// Subscribes to all events.
        /// </summary>
        protected void SubscribeAll()
        {
            // The second argument true keeps a strong reference to each handler, so these
            // subscriptions last until Clean removes them.
            _eventAggregator.GetEvent<ChangeViewEvent>().Subscribe(ExecuteClean, true);
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(ConnectionChanged, true);
            // Connect and disconnect share ConnectionChanged, which tells them apart by the status
            // string.
            _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(ConnectionChanged, true);
            _eventAggregator.GetEvent<CommunicationBusyEvent>().Subscribe(HandleCommunicationBusyEvent, true);
            _eventAggregator.GetEvent<GetSinCompensationEvent>().Subscribe(SetSinOffsetCompensation, true);
            _eventAggregator.GetEvent<GetCosCompensationEvent>().Subscribe(SetCosOffsetCompensation, true);
            // The earlier token is removed first so that calling SubscribeAll again does not start
            // the workers twice per event.
            if (_token != null)
                _eventAggregator.GetEvent<MeasurementsChangeState>().Unsubscribe(_token);
            _token = _eventAggregator.GetEvent<MeasurementsChangeState>().Subscribe(HandleMeasChangeState, true);
            // This subscription uses the default weak reference, unlike the others.
            _eventAggregator.GetEvent<SelectedModuleIndexChangeEvent>().Subscribe(Initialize);
        }

        /// <summary>
        /// Cleans this instance.
        /// </summary>
        protected override void Clean()
        {
            // Each subscription from SubscribeAll is removed by handler, including the
            // MeasurementsChangeState one, which is not removed through _token.
            _eventAggregator.GetEvent<ChangeViewEvent>().Unsubscribe(ExecuteClean);
            _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(ConnectionChanged);
            _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(ConnectionChanged);
            _eventAggregator.GetEvent<CommunicationBusyEvent>().Unsubscribe(HandleCommunicationBusyEvent);
            _eventAggregator.GetEvent<GetSinCompensationEvent>().Unsubscribe(SetSinOffsetCompensation);
            _eventAggregator.GetEvent<GetCosCompensationEvent>().Unsubscribe(SetCosOffsetCompensation);
            _eventAggregator.GetEvent<MeasurementsChangeState>().Unsubscribe(HandleMeasChangeState);
            _eventAggregator.GetEvent<SelectedModuleIndexChangeEvent>().Unsubscribe(Initialize);
            // The handler is detached from the view model so a cleaned presenter stops writing
            // user settings.
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }
    }
}
