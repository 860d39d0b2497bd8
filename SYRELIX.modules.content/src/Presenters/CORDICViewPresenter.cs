/*
 * Drives a live view of eight values read from the board's D3 registers: sine and cosine with
 * their signs, magnitude, spatial angle and two positions, plus AGC gain and Ext fields packed
 * into the first register. Two BackgroundWorkers run while ViewModel.NotMeasuring is false. The
 * reader holds the processing unit, appends one eight-register row to _rawData and resumes it. The
 * writer copies that buffer under _rawDataLock, converts each row to raw or normalized values,
 * pushes OxyPlot series and display values to the UI thread, and can append a CSV line. SetupGraph
 * rebuilds plot models and axes for the enabled channels and options, checkbox states persist
 * through ViewModel_PropertyChanged, and a ChangeViewEvent detaches or re-initializes the
 * presenter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Linq.Expressions;
using SYRELIX.infrastructure.wpf;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using SYRELIX.services.Enums;
using System.Windows;
using SYRELIX.modules.content.ViewModels;
using SYRELIX.services.Data;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using System.ComponentModel;
using System.Globalization;
using SYRELIX.domain.Enums;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using OxyPlot.Legends;
using SYRELIX.modules.content.Properties;

namespace SYRELIX.modules.content.Presenters {
    /// <summary>
    /// Keeps one instance across view switches: ExecuteClean detaches handlers when another view is
    /// shown and re-runs Initilize when this view returns. Per-visit state is rebuilt on each
    /// return, while the injected services and the ChangeViewEvent subscription persist.
    /// </summary>
    public class CORDICViewPresenter : PresenterDisposibleBase<ICORDICView, CORDICViewModel> {
        #region Variables

        private readonly ILocalizationService _localizationService;
        private readonly ILoggerService _loggerService;
        private readonly IDialogService _dialogService;
        private readonly IBoardMemoryService _boardMemoryService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IZEvkitComm _zEvkitComm;
        private readonly IMessageService _messageService;
        private readonly ICommunicationState _communicationState;
        private readonly IManager _manager;
        private readonly ILockedContentService _lockedContentService;

        /// <summary>
        /// Set once ExecuteClean has detached the handlers on a switch away, so further
        /// ChangeViewEvents for other views do not unsubscribe again; cleared when this view is
        /// shown again.
        /// </summary>
        private bool _alreadyExecuted;

        /// <summary>
        /// Most recent D3 rows, oldest first, each an object[] of eight boxed uint values. The
        /// reader appends on its worker thread, the writer takes snapshots, and ExecuteClearValue
        /// empties it on the UI thread; each of these accesses goes through _rawDataLock.
        /// </summary>
        private List<object[]> _rawData;
        private readonly object _rawDataLock = new object();
        /// <summary>
        /// _maxPoints is static, so it is already initialized when this instance field is set,
        /// giving -50; the sample axis runs from -50 to 0 and the newest sample sits at 0.
        /// </summary>
        private int _xAxisMin = 0 - (_maxPoints);
        private int _xAxisMax = 0;

        /// <summary>
        /// Milliseconds the writer sleeps after each completed pass, so plots refresh about every
        /// 30 ms plus processing time.
        /// </summary>
        private int _updatePeriod = 30;

        /// <summary>
        /// Sine and cosine are 13-bit magnitudes: 8191 is 0x1FFF. It serves both as the mask on the
        /// raw register and as the full-scale divisor when normalizing.
        /// </summary>
        private const int MAX_SINE_AND_COSINE = 8191;
        /// <summary>
        /// Full-scale magnitude, used to convert to percent and as the raw axis limit. Raw
        /// magnitude is masked to 15 bits, so larger readings can arrive, and the displayed
        /// MagValue is not updated for them.
        /// </summary>
        private const int MAX_MAG = 19083;
        /// <summary>
        /// Full scale of the spatial angle and both positions; normalization maps 0..65535 onto
        /// 0..360 degrees.
        /// </summary>
        private const int MAX_SPATIAL_VALUE = 65535;

        /// <summary>
        /// The buffer holds _maxPoints + 1 rows, so the x positions run -50 through 0.
        /// </summary>
        private static int _maxPoints = 50;

        /// <summary>
        /// True while GetValuesFromCollections copies register bits into the view model. Each of
        /// those assignments reaches ViewModel_PropertyChanged, and SetValuesToCollections checks
        /// this flag so the values just read are not written straight back.
        /// </summary>
        private bool _lockWhileReadingValues = false;

        /// <summary>
        /// Polls the board; a new instance is created on every Initilize.
        /// </summary>
        private BackgroundWorker reader;
        /// <summary>
        /// Converts buffered rows into plots, labels and CSV lines; a new instance is created on
        /// every Initilize.
        /// </summary>
        private BackgroundWorker writer;

        /// <summary>
        /// False while measuring. During a run the writer overwrites AgcGainValue and ExtValue with
        /// live values from register 0, and this flag keeps those updates out of the memory
        /// collections.
        /// </summary>
        private bool _agcGainCanBeEdited = true;
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Stores the services and subscribes to ChangeViewEvent here rather than in Initilize.
        /// That way a single subscription survives the ExecuteClean/Initilize cycle that follows
        /// each view switch.
        /// </summary>
        public CORDICViewPresenter(ICORDICView view, ILocalizationService localizationService, ILoggerService loggerService, IEventAggregator eventAggregator, IDialogService dialogService,
                                    IZEvkitComm zEvkitComm, IBoardMemoryService boardMemoryService, IMessageService messageService, ICommunicationState communicationState, IManager manager, 
                                    ILockedContentService lockedContentService)
            : base(view) {
            Watcher.AssertNotNull(() => localizationService);
            Watcher.AssertNotNull(() => loggerService);
            Watcher.AssertNotNull(() => eventAggregator);
            Watcher.AssertNotNull(() => dialogService);
            Watcher.AssertNotNull(() => boardMemoryService);
            Watcher.AssertNotNull(() => messageService);
            Watcher.AssertNotNull(() => communicationState);
            Watcher.AssertNotNull(() => manager);
            Watcher.AssertNotNull(() => lockedContentService);

            _eventAggregator = eventAggregator;
            _zEvkitComm = zEvkitComm;
            _localizationService = localizationService;
            _loggerService = loggerService;
            _dialogService = dialogService;
            _boardMemoryService = boardMemoryService;
            _messageService = messageService;
            _communicationState = communicationState;
            _manager = manager;
            _lockedContentService = lockedContentService;

            // Subscribe to the Change view event to know when to clean the presenter
            _eventAggregator.GetEvent<ChangeViewEvent>().Subscribe(ExecuteClean);

            Initilize();
        }

        /// <summary>
        /// Runs at construction and again each time this view is shown. Stored settings are pushed
        /// into the view model before PropertyChanged is hooked, so restoring them neither writes
        /// them back nor rebuilds the graph once per property. _rawData is created before
        /// SetupGraph because SetupGraph ends in ExecuteClearValue, which clears the buffer.
        /// </summary>
        private void Initilize() {
            // Setup event subscriptions
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(SetConnected);
            _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(SetDisconnected);
            _eventAggregator.GetEvent<CommunicationBusyEvent>().Subscribe(HandleCommunicationBusyEvent);
            _eventAggregator.GetEvent<PasswordAcceptedEvent>().Subscribe(HandlePasswordAcceptedEvent);
            // Read and write clicks both re-sync Osr, gain, Ext and AGC mode from board memory
            // into the view model.
            _eventAggregator.GetEvent<ReadClickEvent>().Subscribe(GetValuesFromCollections);
            _eventAggregator.GetEvent<WriteClickEvent>().Subscribe(GetValuesFromCollections);

            // Setup commands
            var startMeasurementCommand = new DelegateCommand(ExecuteStartMeasurement);
            // Commands are created anew on each Initilize, replacing those from an earlier visit.
            ViewModel.StartMeasurement = startMeasurementCommand;

            var clearValueCommand = new DelegateCommand(ExecuteClearValue);
            ViewModel.ClearValue = clearValueCommand;

            var selectMeasurementSaveFileCommand = new DelegateCommand(SelectMeasurementSaveFileCommand);
            ViewModel.SelectMeasurementSaveFileCommand = selectMeasurementSaveFileCommand;

            // Restored before the PropertyChanged hook below, so these assignments trigger no
            // persistence or graph rebuild.
            RestoreLastConfigurationValues();
            // Sets the start button for the restored channel selection and the current
            // communication state.
            HandleCommunicationBusyEvent("");

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // An Unlocked level above 1 turns on expert mode; HandlePasswordAcceptedEvent applies
            // the same rule later.
            if (_lockedContentService.Unlocked > 1) {
                ViewModel.IsInExpertMode = true;
            }

            ViewModel.ButtonLabel = _localizationService.GetResourceString("CORDICViewPresenter.Button.Content.CORCICStart");

            _rawData = new List<object[]>();

            SetupGraph();

            // Both worker loops end on their own once NotMeasuring becomes true, so replacing the
            // workers on a later Initilize leaves no loop running against the old buffer after a
            // stop.
            reader = new BackgroundWorker();
            reader.DoWork += new DoWorkEventHandler(reader_DoWork);

            writer = new BackgroundWorker();
            writer.DoWork += new DoWorkEventHandler(writer_DoWork);

            // Loads Osr, gain, Ext and AGC mode into the view model while the lock flag keeps them
            // from being written back.
            GetValuesFromCollections(1); // read by user memory type
        }

        /// <summary>
        /// The string argument is not read. The button stays disabled unless both readings have
        /// finished and command mode is on, and at least one of the six channels is enabled.
        /// Example: all three flags true with only MagEnable checked enables it; the same flags
        /// with every channel off disable it.
        /// </summary>
        private void HandleCommunicationBusyEvent(string nothing) {
            if (_communicationState.ReadingNotInCMDModeFinished == false || _communicationState.ReadingInCMDModeFinished == false || _communicationState.InCMDMode == false) {
                ViewModel.EnableStartButton = false;
                return;
            }
            if (ViewModel.SineEnable == true || ViewModel.CosineEnable == true || ViewModel.MagEnable == true || 
                ViewModel.SpatialEnable == true || ViewModel.Pos0Enable == true || ViewModel.Pos1Enable == true)
                ViewModel.EnableStartButton = true;
            else ViewModel.EnableStartButton = false;
        }

        /// <summary>
        /// Mirrors each option into UserSettings.CORDICPresenter as it changes. Options that change
        /// the layout (normalization, rotation, channel enables) rebuild the graph, which also
        /// clears the buffer and plotted series, and channel enables re-evaluate the start button.
        /// Raw mode, linear mode, hex display and file options are only stored.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case "EnNormIsChecked":
                    _manager.Settings.UserSettings.CORDICPresenter.EnNormIsChecked = ViewModel.EnNormIsChecked;
                    SetupGraph();
                    break;
                case "EnRawIsChecked":
                    _manager.Settings.UserSettings.CORDICPresenter.EnRawIsChecked = ViewModel.EnRawIsChecked;
                    break;
                case "EnLinIsChecked":
                    _manager.Settings.UserSettings.CORDICPresenter.EnLinIsChecked = ViewModel.EnLinIsChecked;
                    break;
                case "EnRotIsChecked":
                    _manager.Settings.UserSettings.CORDICPresenter.EnRotIsChecked = ViewModel.EnRotIsChecked;
                    SetupGraph();
                    break;
                case "SineEnable":
                    _manager.Settings.UserSettings.CORDICPresenter.SineEnable = ViewModel.SineEnable;
                    SetupGraph();
                    HandleCommunicationBusyEvent("");
                    break;
                case "CosineEnable":
                    _manager.Settings.UserSettings.CORDICPresenter.CosineEnable = ViewModel.CosineEnable;
                    SetupGraph();
                    HandleCommunicationBusyEvent("");
                    break;
                case "MagEnable":
                    _manager.Settings.UserSettings.CORDICPresenter.MagEnable = ViewModel.MagEnable;
                    SetupGraph();
                    HandleCommunicationBusyEvent("");
                    break;
                case "SpatialEnable":
                    _manager.Settings.UserSettings.CORDICPresenter.SpatialEnable = ViewModel.SpatialEnable;
                    SetupGraph();
                    HandleCommunicationBusyEvent("");
                    break;
                case "Pos0Enable":
                    _manager.Settings.UserSettings.CORDICPresenter.Pos0Enable = ViewModel.Pos0Enable;
                    SetupGraph();
                    HandleCommunicationBusyEvent("");
                    break;
                case "Pos1Enable":
                    _manager.Settings.UserSettings.CORDICPresenter.Pos1Enable = ViewModel.Pos1Enable;
                    SetupGraph();
                    HandleCommunicationBusyEvent("");
                    break;
                case "SaveToFileBool":
                    _manager.Settings.UserSettings.CORDICPresenter.SaveToFileBool = ViewModel.SaveToFileBool;
                    break;
                case "DestinationPath":
                    _manager.Settings.UserSettings.CORDICPresenter.DestinationPath = ViewModel.DestinationPath;
                    break;
                case "SineIsHex":
                    _manager.Settings.UserSettings.CORDICPresenter.SineIsHex = ViewModel.SineIsHex;
                    break;
                case "CosineIsHex":
                    _manager.Settings.UserSettings.CORDICPresenter.CosineIsHex = ViewModel.CosineIsHex;
                    break;
                case "MagIsHex":
                    _manager.Settings.UserSettings.CORDICPresenter.MagIsHex = ViewModel.MagIsHex;
                    break;
                case "SpatialIsHex":
                    _manager.Settings.UserSettings.CORDICPresenter.SpatialIsHex = ViewModel.SpatialIsHex;
                    break;
                case "Pos0IsHex":
                    _manager.Settings.UserSettings.CORDICPresenter.Pos0IsHex = ViewModel.Pos0IsHex;
                    break;
                case "Pos1IsHex":
                    _manager.Settings.UserSettings.CORDICPresenter.Pos1IsHex = ViewModel.Pos1IsHex;
                    break;
                // Gain and Ext also change during a run, when the writer sets them from live data;
                // the _agcGainCanBeEdited check keeps those values out of every memory type.
                case "AgcGainValue":
                    if (_agcGainCanBeEdited == true) SetValuesToAllCollections();
                    break;
                case "ExtValue":
                    if (_agcGainCanBeEdited == true) SetValuesToAllCollections();
                    break;
                // AGC mode and Osr are written back without the edit check; SetValuesToCollections
                // still skips them while a read is in progress.
                case "AgcMode":
                    SetValuesToAllCollections();
                    break;
                case "Osr":
                    SetValuesToAllCollections();
                    break;
            }
        }

        /// <summary>
        /// Copies each stored option back into the matching view-model property, the reverse of the
        /// persistence in ViewModel_PropertyChanged.
        /// </summary>
        private void RestoreLastConfigurationValues() {
            ViewModel.EnNormIsChecked = _manager.Settings.UserSettings.CORDICPresenter.EnNormIsChecked;
            ViewModel.EnRawIsChecked = _manager.Settings.UserSettings.CORDICPresenter.EnRawIsChecked;
            ViewModel.EnLinIsChecked = _manager.Settings.UserSettings.CORDICPresenter.EnLinIsChecked;
            ViewModel.EnRotIsChecked = _manager.Settings.UserSettings.CORDICPresenter.EnRotIsChecked;
            ViewModel.SineEnable = _manager.Settings.UserSettings.CORDICPresenter.SineEnable;
            ViewModel.CosineEnable = _manager.Settings.UserSettings.CORDICPresenter.CosineEnable;
            ViewModel.MagEnable = _manager.Settings.UserSettings.CORDICPresenter.MagEnable;
            ViewModel.SpatialEnable = _manager.Settings.UserSettings.CORDICPresenter.SpatialEnable;
            ViewModel.SaveToFileBool = _manager.Settings.UserSettings.CORDICPresenter.SaveToFileBool;
            ViewModel.DestinationPath = _manager.Settings.UserSettings.CORDICPresenter.DestinationPath;
            ViewModel.SineIsHex = _manager.Settings.UserSettings.CORDICPresenter.SineIsHex;
            ViewModel.CosineIsHex = _manager.Settings.UserSettings.CORDICPresenter.CosineIsHex;
            ViewModel.MagIsHex = _manager.Settings.UserSettings.CORDICPresenter.MagIsHex;
            ViewModel.SpatialIsHex = _manager.Settings.UserSettings.CORDICPresenter.SpatialIsHex;
            ViewModel.Pos0IsHex = _manager.Settings.UserSettings.CORDICPresenter.Pos0IsHex;
            ViewModel.Pos1IsHex = _manager.Settings.UserSettings.CORDICPresenter.Pos1IsHex;
            ViewModel.Pos0Enable = _manager.Settings.UserSettings.CORDICPresenter.Pos0Enable;
            ViewModel.Pos1Enable = _manager.Settings.UserSettings.CORDICPresenter.Pos1Enable;
        }

        /// <summary>
        /// Builds four new plot models on every call and picks axes by mode: rotation gives a polar
        /// plot, otherwise samples -50..0 on x with either normalized (±1, degrees, percent) or raw
        /// register scales on y. All models are then assigned to the view model whether or not they
        /// received axes. ExecuteClearValue then empties the buffer and series, so no points drawn
        /// at the old scale remain. Exceptions go to the console and are swallowed.
        /// </summary>
        private void SetupGraph() {
            try {
                var trigPlotModel = new PlotModel { Legends = { new Legend { LegendPosition = LegendPosition.LeftTop } }, };
                var cordicPlotModel = new PlotModel { Legends = { new Legend { LegendPosition = LegendPosition.LeftTop } }, };
                var time2DPlotModel = new PlotModel { Legends = { new Legend { LegendPosition = LegendPosition.LeftTop } }, };
                var overallPlotModel = new PlotModel { PlotType = PlotType.Polar, PlotAreaBorderThickness = new OxyThickness(0), Legends = { new Legend { LegendPosition = LegendPosition.LeftTop } } };

                LinearAxis sineCosineView1 = new LinearAxis();
                LinearAxis yAxisView = new LinearAxis();
                LinearAxis angleAxisView = new LinearAxis();
                LinearAxis outputAngleView = new LinearAxis();
                LinearAxis xAxisView1 = new LinearAxis();
                LinearAxis xAxisView2 = new LinearAxis();

                MagnitudeAxis polarRadiusAxis = new MagnitudeAxis();
                AngleAxis polarAngularAxis = new AngleAxis();

                // In the polar case the radius axis carries magnitude and the angular axis carries
                // the angle; the writer gives spatial and position points magnitude as X to match.
                if (ViewModel.EnRotIsChecked) {
                    if (ViewModel.EnNormIsChecked) {
                        polarRadiusAxis = new MagnitudeAxis {
                            Minimum = 0,
                            Maximum = 100,
                            AbsoluteMinimum = 0,
                            AbsoluteMaximum = 100,
                            MajorStep = 25,
                            MinorStep = 25,
                        };
                        polarAngularAxis = new AngleAxis {
                            Minimum = 0,
                            Maximum = 360,
                            AbsoluteMinimum = 0,
                            AbsoluteMaximum = 360,
                            MajorStep = 90,
                            MinorStep = 45,
                        };
                    }
                    else {
                        // Raw polar scale: radius 0..19083 with steps of 4770, about a quarter of
                        // full scale, and angle 0..65535 with major step 16383, about a quarter
                        // turn.
                        polarRadiusAxis = new MagnitudeAxis {
                            Minimum = 0,
                            Maximum = MAX_MAG,
                            AbsoluteMinimum = 0,
                            AbsoluteMaximum = MAX_MAG,
                            MajorStep = 4770,
                            MinorStep = 4770,
                        };
                        polarAngularAxis = new AngleAxis {
                            Minimum = 0,
                            Maximum = MAX_SPATIAL_VALUE,
                            AbsoluteMinimum = 0,
                            AbsoluteMaximum = MAX_SPATIAL_VALUE,
                            MajorStep = 16383,
                            MinorStep = 8191,
                        };
                    }

                    polarRadiusAxis.Position = AxisPosition.Bottom;
                    polarRadiusAxis.IsZoomEnabled = false;
                    polarRadiusAxis.IsPanEnabled = false;

                    polarAngularAxis.Position = AxisPosition.Top;
                    polarAngularAxis.IsZoomEnabled = false;
                    polarAngularAxis.IsPanEnabled = false;
                }
                else {
                    // With _xAxisMin -50 and _xAxisMax 0, integer division gives a major step of
                    // 10 and a minor step of 5. Two identical axes are built because the split
                    // layout puts xAxisView1 into the CORDIC model and xAxisView2 into the
                    // trigonometric model.
                    xAxisView1 = new LinearAxis {
                        Position = AxisPosition.Bottom,
                        Minimum = _xAxisMin,
                        Maximum = _xAxisMax,
                        AbsoluteMinimum = _xAxisMin,
                        AbsoluteMaximum = _xAxisMax,
                        Title = "Samples",
                        IsZoomEnabled = false,
                        IsPanEnabled = false,
                        MajorStep = ((_xAxisMax - _xAxisMin) / 5),
                        MinorStep = ((_xAxisMax - _xAxisMin) / 10),
                        MajorGridlineStyle = LineStyle.Dash, 
                        MinorGridlineStyle = LineStyle.Dot
                    };
                    xAxisView2 = new LinearAxis {
                        Position = AxisPosition.Bottom,
                        Minimum = _xAxisMin,
                        Maximum = _xAxisMax,
                        AbsoluteMinimum = _xAxisMin,
                        AbsoluteMaximum = _xAxisMax,
                        Title = "Samples",
                        IsZoomEnabled = false,
                        IsPanEnabled = false,
                        MajorStep = ((_xAxisMax - _xAxisMin) / 5),
                        MinorStep = ((_xAxisMax - _xAxisMin) / 10),
                        MajorGridlineStyle = LineStyle.Dash, 
                        MinorGridlineStyle = LineStyle.Dot
                    };

                    if (ViewModel.EnNormIsChecked) {
                        // Normalized sine and cosine span -1..1. The extra 0.0001 keeps a value of
                        // exactly ±1 inside the axis, and 0.50005 is half of 1.0001, so ticks fall
                        // on both limits; the "0.##" format labels them -1, -0.5, 0, 0.5 and 1.
                        sineCosineView1 = new LinearAxis {
                            Minimum = -1.0001,
                            Maximum = 1.0001,
                            AbsoluteMinimum = -1.0001,
                            AbsoluteMaximum = 1.0001,
                            LabelFormatter = (val) => ((float)val).ToString("0.##") + "  ",
                            MajorStep = 0.50005,
                            MinorStep = 0.250025
                        };
                        // Right-hand axis with blank labels. Its step of 362 has no multiple
                        // inside 1..360, so it draws no ticks or gridlines of its own.
                        outputAngleView = new LinearAxis {
                            Minimum = 1,
                            Maximum = 360,
                            AbsoluteMinimum = 1,
                            AbsoluteMaximum = 360,
                            LabelFormatter = (val) => ("               "),
                            MajorStep = 362,
                            MinorStep = 362,
                        };
                        // This axis shows the angle in degrees; the magnitude uses yAxisView,
                        // keyed "MagnitudeAxis".
                        angleAxisView = new LinearAxis {
                            Minimum = 0,
                            Maximum = 360,
                            AbsoluteMinimum = 0,
                            AbsoluteMaximum = 360,
                            LabelFormatter = (val) => ((int)val).ToString() + "°",
                            MajorStep = 90,
                            MinorStep = 45,
                        };
                        // Percent scale for magnitude; the writer computes MagRaw / 19083 * 100,
                        // so raw 9541 lands near 50.
                        yAxisView = new LinearAxis {
                            Minimum = 0,
                            Maximum = 100,
                            AbsoluteMinimum = 0,
                            AbsoluteMaximum = 100,
                            LabelFormatter = (val) => ((float)val).ToString() + "%",
                            MajorStep = 50,
                            MinorStep = 25,
                        };
                    }
                    else {
                        // After the sign is applied, raw sine and cosine lie within ±8191; the
                        // limits add one count of margin, giving ±8192.
                        sineCosineView1 = new LinearAxis {
                            Minimum = -MAX_SINE_AND_COSINE - 1,
                            Maximum = MAX_SINE_AND_COSINE + 1,
                            AbsoluteMinimum = -MAX_SINE_AND_COSINE - 1,
                            AbsoluteMaximum = MAX_SINE_AND_COSINE + 1,
                            LabelFormatter = (val) => ((int)val).ToString(),
                            MajorStep = 4095,
                            MinorStep = 2047,
                        };
                        // Same blank right-hand axis for raw values; no multiple of 65537 lies
                        // inside 1..65536.
                        outputAngleView = new LinearAxis {
                            Minimum = 1,
                            Maximum = MAX_SPATIAL_VALUE + 1,
                            AbsoluteMinimum = 1,
                            AbsoluteMaximum = MAX_SPATIAL_VALUE + 1,
                            LabelFormatter = (val) => ("                "),
                            MajorStep = 65537,
                            MinorStep = 65537,
                        };
                        // Raw angle scale -1..65536; multiples of 16383 (16383, 32766, 49149) mark
                        // roughly quarter turns.
                        angleAxisView = new LinearAxis {
                            Minimum = -1,
                            Maximum = MAX_SPATIAL_VALUE + 1,
                            AbsoluteMinimum = -1,
                            AbsoluteMaximum = MAX_SPATIAL_VALUE + 1,
                            LabelFormatter = (val) => ((int)val).ToString(),
                            MajorStep = 16383,
                            MinorStep = 8191,
                        };
                        // Raw magnitude scale -1..19084; 9541 is about half of full scale.
                        yAxisView = new LinearAxis {
                            Minimum = -1,
                            Maximum = MAX_MAG + 1,
                            AbsoluteMinimum = -1,
                            AbsoluteMaximum = MAX_MAG + 1,
                            MajorStep = 9541,
                            MinorStep = 4770,
                        };
                    }

                    // Settings shared by both scales are applied after the scale-specific axes are
                    // chosen, so each object built above gets them.
                    sineCosineView1.Position = AxisPosition.Left;
                    sineCosineView1.IsZoomEnabled = false;
                    sineCosineView1.IsPanEnabled = false;
                    sineCosineView1.Title = "Amplitude";
                    sineCosineView1.MajorGridlineStyle = LineStyle.Dash;
                    sineCosineView1.MinorGridlineStyle = LineStyle.Dot;
                    
                    outputAngleView.Position = AxisPosition.Right;
                    outputAngleView.IsZoomEnabled = false;
                    outputAngleView.IsPanEnabled = false;
                    outputAngleView.MajorGridlineStyle = LineStyle.None;
                    outputAngleView.MinorGridlineStyle = LineStyle.None;
                    
                    angleAxisView.Position = AxisPosition.Left;
                    angleAxisView.Title = "Angle";
                    angleAxisView.IsZoomEnabled = false;
                    angleAxisView.IsPanEnabled = false;
                    angleAxisView.MajorGridlineStyle = LineStyle.Dash;
                    angleAxisView.MinorGridlineStyle = LineStyle.Dot;

                    // The magnitude axis sits on the right, so angle (left) and magnitude (right)
                    // share one time plot.
                    yAxisView.Position = AxisPosition.Right;
                    yAxisView.Title = "Magnitude";
                    yAxisView.Key = "MagnitudeAxis";
                    yAxisView.IsZoomEnabled = false;
                    yAxisView.IsPanEnabled = false;
                    yAxisView.MajorGridlineStyle = LineStyle.None;
                    yAxisView.MinorGridlineStyle = LineStyle.None;
                }

                // Polar axes are added only when magnitude and at least one angle channel are on,
                // since each polar point needs both. Otherwise the polar model keeps no axes and
                // the writer adds no series to it.
                if (ViewModel.EnRotIsChecked) {
                    if (ViewModel.SpatialEnable || ViewModel.Pos0Enable || ViewModel.Pos1Enable) {
                        if (ViewModel.MagEnable) {
                            overallPlotModel.Axes.Add(polarRadiusAxis);
                            overallPlotModel.Axes.Add(polarAngularAxis);
                            ViewModel.PlotModelOverallVisible = true;
                        }
                    }
                    ViewModel.PlotModelOverall = overallPlotModel;
                    ViewModel.PlotModelOverall.InvalidatePlot(true);
                }
                else {
                    // Non-rotation layouts: angle or magnitude together with sine or cosine splits
                    // into the CORDIC plot and the trigonometric plot, hiding the overall plot.
                    // Angle or magnitude alone goes into the overall plot with the same axes. Sine
                    // or cosine alone goes into the overall plot with the amplitude axes. With no
                    // channel enabled, the overall model gets no axes. The writer adds series
                    // under the same conditions.
                    if (ViewModel.SpatialEnable || ViewModel.Pos0Enable || ViewModel.Pos1Enable || ViewModel.MagEnable) {
                        if (ViewModel.SineEnable || ViewModel.CosineEnable) {
                            cordicPlotModel.Axes.Add(xAxisView1);
                            cordicPlotModel.Axes.Add(angleAxisView);
                            cordicPlotModel.Axes.Add(yAxisView);
                            ViewModel.PlotModelOverallVisible = false;

                            trigPlotModel.Axes.Add(xAxisView2);
                            trigPlotModel.Axes.Add(sineCosineView1);
                            trigPlotModel.Axes.Add(outputAngleView);
                            ViewModel.PlotModelOverallVisible = false;
                        }
                        else {
                            time2DPlotModel.Axes.Add(xAxisView1);
                            time2DPlotModel.Axes.Add(angleAxisView);
                            time2DPlotModel.Axes.Add(yAxisView);
                            ViewModel.PlotModelOverallVisible = true;
                        }
                    }
                    else if (ViewModel.SineEnable || ViewModel.CosineEnable) {
                        time2DPlotModel.Axes.Add(xAxisView2);
                        time2DPlotModel.Axes.Add(sineCosineView1);
                        time2DPlotModel.Axes.Add(outputAngleView);
                        ViewModel.PlotModelOverallVisible = true;
                    }
                    ViewModel.PlotModelOverall = time2DPlotModel;
                    ViewModel.PlotModelOverall.InvalidatePlot(true);
                }
                // The trigonometric and CORDIC models are assigned in every mode; layouts that do
                // not use them leave them without axes and series.
                ViewModel.PlotModelTrignometric = trigPlotModel;
                ViewModel.PlotModelTrignometric.InvalidatePlot(true);
                ViewModel.PlotModelCORDIC = cordicPlotModel;
                ViewModel.PlotModelCORDIC.InvalidatePlot(true);
                // Clears values, buffer and series of the models just assigned, so a layout or
                // scale change starts the trace from empty.
                ExecuteClearValue();
            }
            catch (Exception ex) {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// A new connection only re-evaluates the start button; measuring is not resumed.
        /// </summary>
        private void SetConnected(string obj) {
            HandleCommunicationBusyEvent("");
        }

        /// <summary>
        /// Setting NotMeasuring ends both worker loops; the writer then runs StopMeasurement after
        /// its loop.
        /// </summary>
        private void SetDisconnected(string obj) {
            ViewModel.EnableStartButton = false;
            ViewModel.NotMeasuring = true;
        }

        private void HandlePasswordAcceptedEvent(string obj) {
            if (_lockedContentService.Unlocked > 1) {
                ViewModel.IsInExpertMode = true;
            }
        }

        /// <summary>
        /// Zeroes the displayed values and signs and empties the shared buffer under the lock, so
        /// the trace restarts from the next reader row. Each plot model's series are cleared, then
        /// the model is reassigned and invalidated. Bound to the ClearValue command and also called
        /// at the end of every SetupGraph.
        /// </summary>
        private void ExecuteClearValue() {
            ViewModel.SineValue = 0;
            ViewModel.CosineValue = 0;
            ViewModel.SpatialValue = 0;
            ViewModel.Pos0Value = 0;
            ViewModel.Pos1Value = 0;
            ViewModel.MagValue = 0;
            ViewModel.SineSign = "";
            ViewModel.CosineSign = "";
            lock (_rawDataLock) {
                _rawData.Clear();
            }
            var tempModel = ViewModel.PlotModelTrignometric;
            tempModel.Series.Clear();
            ViewModel.PlotModelTrignometric = tempModel;
            ViewModel.PlotModelTrignometric.InvalidatePlot(true);
            tempModel = ViewModel.PlotModelCORDIC;
            tempModel.Series.Clear();
            ViewModel.PlotModelCORDIC = tempModel;
            ViewModel.PlotModelCORDIC.InvalidatePlot(true);
            tempModel = ViewModel.PlotModelOverall;
            tempModel.Series.Clear();
            ViewModel.PlotModelOverall = tempModel;
            ViewModel.PlotModelOverall.InvalidatePlot(true);
        }

        /// <summary>
        /// One command both starts and stops. Toggling NotMeasuring to true is the whole stop path
        /// here: both loops see it and exit, and the writer calls StopMeasurement once its loop
        /// ends. Toggling to false starts a run: the label changes, the CSV header is written, the
        /// command-mode tab reading flag is cleared and gain edits are blocked before the workers
        /// start.
        /// </summary>
        private void ExecuteStartMeasurement() {
            ViewModel.NotMeasuring = !ViewModel.NotMeasuring;
            if (ViewModel.NotMeasuring == false) {
                _loggerService.LogData("Internal Values: Starting measurement", null, LogDestination.File, null);
                ViewModel.NotMeasuring = false;
                ViewModel.ButtonLabel = _localizationService.GetResourceString("CORDICViewPresenter.Button.Content.CORCICStop");
                StartWritingToFile();
                _communicationState.ReadingInCMDModeTabFinished = false;
                _agcGainCanBeEdited = false;
                // A worker still busy from an earlier run means its loop has not yet ended, so the
                // new run is reverted through StopMeasurement instead. If only the writer is busy,
                // the reader just started also exits, because StopMeasurement sets NotMeasuring.
                if (reader.IsBusy == false) {
                    reader.RunWorkerAsync();
                    if (writer.IsBusy == false) {
                        writer.RunWorkerAsync();
                        return;
                    } else {
                        StopMeasurement();
                    }
                } else {
                    StopMeasurement();
                }
            }
        }

        /// <summary>
        /// Called from the writer thread when its loop ends or fails, and from the UI thread when a
        /// worker is busy. Restores the label, writes the footer and sets NotMeasuring inside
        /// StopWritingToFile, and marks the tab reading finished. It then reloads gain, Ext, Osr
        /// and AGC mode from memory type 1, replacing the live values the writer displayed. Gain
        /// edits are re-enabled only after that reload.
        /// </summary>
        private void StopMeasurement() {
            _loggerService.LogData("Internal Values: Stopping measurement", null, LogDestination.File, null);
            ViewModel.ButtonLabel = _localizationService.GetResourceString("CORDICViewPresenter.Button.Content.CORCICStart");
            StopWritingToFile();
            _communicationState.ReadingInCMDModeTabFinished = true;
            GetValuesFromCollections(1);
            _agcGainCanBeEdited = true;
        }

        /// <summary>
        /// Freezes the DPU with DPUHOLD, reads eight D3 registers as one row, then resumes with
        /// DPURUN. The buffer keeps at most _maxPoints + 1 rows, oldest first. This loop runs on a
        /// worker thread and shares _rawData with the writer under _rawDataLock.
        /// </summary>
        private void reader_DoWork(object sender, DoWorkEventArgs e) {
            while (ViewModel.NotMeasuring == false) {
                try {
                    // A row is read only after DPUHOLD succeeds; if it fails, this pass stores
                    // nothing but DPURUN is still sent.
                    if (_zEvkitComm.SendCommand("DPUHOLD") == true) {
                        bool success = false;
                        // The returned array is stored as it is; a null entry makes the writer
                        // skip each pass whose copy still contains it, until 51 newer rows push it
                        // out.
                        object[] readData = _zEvkitComm.ReadRegisters("D3", "uint", 8, out success);
                        lock (_rawDataLock) {
                            _rawData.Add(readData);
                            // Keeps 51 rows: adding the 52nd removes index 0, the oldest.
                            if (_rawData.Count > (_maxPoints + 1))
                                _rawData.RemoveAt(0);
                        }
                    }
                    // A failed DPURUN shows a warning and leaves the reader loop.
                    if (_zEvkitComm.SendCommand("DPURUN") == false) {
                        _messageService.ShowInformation("Error in starting internal measurement!", SeverityEnum.Warning, true);
                        break;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Series and point lists are created once per run and reused. Each pass rebuilds the point
        /// lists from a copy of the buffer on this thread, then refills the series inside
        /// Dispatcher.Invoke, so the UI thread receives finished lists.
        /// </summary>
        private void writer_DoWork(object sender, DoWorkEventArgs e) {
            // Declared outside the loop, so after the row loop they hold the newest row's values,
            // which the labels and the CSV line use.
            uint sinePolarity = 0, cosinePolarity = 0;
            int sineRaw = 0, cosineRaw = 0;
            uint testBusUnit = 0, Spatial = 0, Pos0 = 0, Pos1 = 0, MagRaw = 0;
            int agcGainRaw = 0, extRaw = 0;
            double sineValueWithSign = 0, cosineValueWithSign = 0, magValue = 0, spatialValue = 0, pos0Value = 0, pos1Value = 0;

            // Cleared when a null row is met, which suppresses the display update and file output
            // for that pass.
            bool saveToCsv = true;

            List<DataPoint> sineData = new List<DataPoint>();
            List<DataPoint> cosineData = new List<DataPoint>();
            List<DataPoint> MagData = new List<DataPoint>();
            List<DataPoint> SpatialData = new List<DataPoint>();
            List<DataPoint> Pos0Data = new List<DataPoint>();
            List<DataPoint> Pos1Data = new List<DataPoint>();

            LineSeries sineLineSeries = new LineSeries { Title = "Sine", StrokeThickness = 2, Color = OxyColors.Red, CanTrackerInterpolatePoints = false };
            LineSeries cosineLineSeries = new LineSeries { Title = "Cosine", StrokeThickness = 2, Color = OxyColors.Green, CanTrackerInterpolatePoints = false };
            LineSeries magLineSeries = new LineSeries { Title = "Magnitude", YAxisKey = "MagnitudeAxis", StrokeThickness = 2, Color = OxyColors.Gold, CanTrackerInterpolatePoints = false };
            LineSeries SpatialLineSeries = new LineSeries { Title = "Spatial", StrokeThickness = 2, Color = OxyColors.Pink, CanTrackerInterpolatePoints = false };
            LineSeries Pos0LineSeries = new LineSeries { Title = "Pos0", StrokeThickness = 2, Color = OxyColors.Brown, CanTrackerInterpolatePoints = false };
            LineSeries Pos1LineSeries = new LineSeries { Title = "Pos1", StrokeThickness = 2, Color = OxyColors.Blue, CanTrackerInterpolatePoints = false };
            LineSeries SpatialDotSeries = new LineSeries { StrokeThickness = 4, Color = OxyColors.Pink, CanTrackerInterpolatePoints = false, 
                MarkerFill = OxyColors.Pink, MarkerType = MarkerType.Circle, MarkerSize = 4 };
            LineSeries Pos0DotSeries = new LineSeries { StrokeThickness = 4, Color = OxyColors.Brown, CanTrackerInterpolatePoints = false, 
                MarkerFill = OxyColors.Brown, MarkerType = MarkerType.Circle, MarkerSize = 4 };
            LineSeries Pos1DotSeries = new LineSeries { StrokeThickness = 4, Color = OxyColors.Blue, CanTrackerInterpolatePoints = false, 
                MarkerFill = OxyColors.Blue, MarkerType = MarkerType.Circle, MarkerSize = 4 };

            while (ViewModel.NotMeasuring == false) {
                try {
                    List<object[]> rawData;
                    lock (_rawDataLock) {
                        // Copies under the lock so the reader can keep appending while this pass
                        // converts. The copy holds references to the same row arrays; the rows
                        // themselves are not duplicated.
                        rawData = _rawData != null ? new List<object[]>(_rawData) : null;
                    }
                    if (rawData != null && rawData.Count >= 1) {
                        saveToCsv = true;
                        sineData.Clear();
                        cosineData.Clear();
                        MagData.Clear();
                        SpatialData.Clear();
                        Pos0Data.Clear();
                        Pos1Data.Clear();
                        for (var i = 0; i < rawData.Count; i++) {
                            object[] rawRow = rawData[i];
                            if (rawRow != null) {
                                // Register 0 packs the signs and AGC fields: bit 0 is the sine
                                // sign, bit 1 the cosine sign, bits 4-7 the gain and bits 8-12
                                // Ext.
                                if (ViewModel.SineEnable || ViewModel.CosineEnable) {
                                    // Unboxes the stored value as uint; an element of any other
                                    // boxed type throws, and the catch below ends the run.
                                    testBusUnit = (uint)rawRow[0];
                                }
                                // Example: row[0] 0x0A53 has bit 0 set, so the sine is positive;
                                // row[1] 0x1000 masked with 0x1FFF gives 4096.
                                if (ViewModel.SineEnable) {
                                    sinePolarity = (testBusUnit & 1);
                                    sineRaw = (int)(uint)rawRow[1] & MAX_SINE_AND_COSINE;
                                }
                                else {
                                    // A disabled channel becomes positive zero, which is what its
                                    // label then shows.
                                    sinePolarity = 1;
                                    sineRaw = 0;
                                }

                                if (ViewModel.CosineEnable) {
                                    // Shifts bit 1 down to 0 or 1; 0x0A53 gives 1, a positive
                                    // cosine.
                                    cosinePolarity = (testBusUnit & (1 << 1)) >> 1;
                                    cosineRaw = (int)(uint)rawRow[2] & MAX_SINE_AND_COSINE;
                                }
                                else {
                                    cosinePolarity = 1;
                                    cosineRaw = 0;
                                }
                                // Magnitude keeps the low 15 bits, 0..32767, so it can exceed
                                // MAX_MAG.
                                if (ViewModel.MagEnable)
                                    MagRaw = ((uint)rawRow[4] & 0x7FFF);
                                else
                                    MagRaw = 0;
                                if (ViewModel.SpatialEnable)
                                    Spatial = (uint)rawRow[5];
                                else
                                    Spatial = 0;
                                if (ViewModel.Pos0Enable)
                                    Pos0 = (uint)rawRow[6];
                                else
                                    Pos0 = 0;
                                if (ViewModel.Pos1Enable)
                                    Pos1 = (uint)rawRow[7];
                                else
                                    Pos1 = 0;

                                // Polarity 0 negates: raw 4096 with bit 0 clear becomes -4096.
                                sineValueWithSign = sineRaw * (sinePolarity == 0 ? -1 : 1);
                                cosineValueWithSign = cosineRaw * (cosinePolarity == 0 ? -1 : 1);
                                magValue = MagRaw;
                                spatialValue = Spatial;
                                pos0Value = Pos0;
                                pos1Value = Pos1;

                                // Normalized example: -4096 / 8191 = -0.50006, rounded to -0.5.
                                // Magnitude 9541 gives 49.998 percent. Spatial 16384 gives
                                // 90.0014, which the uint cast truncates to 90 degrees. Angles
                                // become whole degrees, sine and cosine keep two decimals, and
                                // magnitude keeps its fraction until it is displayed.
                                if (ViewModel.EnNormIsChecked) {
                                    sineValueWithSign = Math.Round((sineValueWithSign / MAX_SINE_AND_COSINE), 2);
                                    cosineValueWithSign = Math.Round((cosineValueWithSign / MAX_SINE_AND_COSINE), 2);
                                    magValue = ((float)MagRaw / MAX_MAG) * 100;
                                    spatialValue = (uint)(((float)Spatial / MAX_SPATIAL_VALUE) * 360);
                                    pos0Value = (uint)(((float)Pos0 / MAX_SPATIAL_VALUE) * 360);
                                    pos1Value = (uint)(((float)Pos1 / MAX_SPATIAL_VALUE) * 360);
                                }

                                // X runs from -(count-1) for the oldest row to 0 for the newest;
                                // with 51 rows that is -50..0, matching the sample axis.
                                double tempX = 0 - ((rawData.Count - 1) - i);
                                sineData.Add(new DataPoint(tempX, sineValueWithSign));
                                cosineData.Add(new DataPoint(tempX, cosineValueWithSign));
                                MagData.Add(new DataPoint(tempX, magValue));
                                // In rotation mode the angle points take magnitude as X, which the
                                // polar plot reads as radius, with the angle as Y.
                                if (ViewModel.EnRotIsChecked)
                                    tempX = magValue;
                                SpatialData.Add(new DataPoint(tempX, spatialValue));
                                Pos0Data.Add(new DataPoint(tempX, pos0Value));
                                Pos1Data.Add(new DataPoint(tempX, pos1Value));
                            }
                            else {
                                saveToCsv = false;
                                break;
                            }
                        }
                        if (saveToCsv == true) {
                            // Gain and Ext come from the newest row's register 0: for 0x0A53,
                            // (0x0A53 & 0xF0) >> 4 = 5 and (0x0A53 & 0x1F00) >> 8 = 10.
                            agcGainRaw = ((int)(uint)rawData[rawData.Count - 1][0] & (0xF << 4)) >> 4;
                            extRaw = ((int)(uint)rawData[rawData.Count - 1][0] & (0x1F << 8)) >> 8;
                            // Invoke is synchronous, so every view-model value the CSV write reads
                            // afterwards is already updated. Setting AgcGainValue and ExtValue
                            // here raises PropertyChanged, which the _agcGainCanBeEdited check
                            // keeps from reaching the collections.
                            Application.Current.Dispatcher.Invoke(new Action(() => {
                                ViewModel.SineSign = sinePolarity == 1 ? "+" : "-";
                                ViewModel.CosineSign = cosinePolarity == 1 ? "+" : "-";
                                // The sign goes to SineSign and CosineSign, and the value field
                                // shows the magnitude; -0.5 displays as "-" and 0.5.
                                ViewModel.SineValue = Math.Abs(sineValueWithSign);
                                ViewModel.CosineValue = Math.Abs(cosineValueWithSign);
                                ViewModel.AgcGainValue = agcGainRaw;
                                ViewModel.ExtValue = extRaw;
                                // A magnitude above MAX_MAG keeps the previously shown value, and
                                // that older value also goes into the CSV line.
                                if (MagRaw <= MAX_MAG) ViewModel.MagValue = (uint)magValue;
                                ViewModel.SpatialValue = (uint)(spatialValue);
                                ViewModel.Pos0Value = (uint)(pos0Value);
                                ViewModel.Pos1Value = (uint)(pos1Value);

                                sineLineSeries.Points.Clear();
                                cosineLineSeries.Points.Clear();
                                magLineSeries.Points.Clear();
                                SpatialLineSeries.Points.Clear();
                                Pos0LineSeries.Points.Clear();
                                Pos1LineSeries.Points.Clear();
                                sineLineSeries.Points.AddRange(sineData);
                                cosineLineSeries.Points.AddRange(cosineData);
                                magLineSeries.Points.AddRange(MagData);
                                SpatialLineSeries.Points.AddRange(SpatialData);
                                Pos0LineSeries.Points.AddRange(Pos0Data);
                                Pos1LineSeries.Points.AddRange(Pos1Data);
                                // Series go into whichever models SetupGraph gave axes, chosen by
                                // the same checks. Each model is changed inside its SyncRoot lock
                                // so rendering does not see a half-filled series list.
                                if (ViewModel.EnRotIsChecked) {
                                    if (ViewModel.SpatialEnable || ViewModel.Pos0Enable || ViewModel.Pos1Enable) {
                                        if (ViewModel.MagEnable) {
                                            SpatialDotSeries.Points.Clear();
                                            Pos0DotSeries.Points.Clear();
                                            Pos1DotSeries.Points.Clear();
                                            // Each dot series holds only the newest point, marking
                                            // the current position on top of its trace.
                                            SpatialDotSeries.Points.Add(SpatialData[SpatialData.Count - 1]);
                                            Pos0DotSeries.Points.Add(Pos0Data[Pos0Data.Count - 1]);
                                            Pos1DotSeries.Points.Add(Pos1Data[Pos1Data.Count - 1]);
                                            lock (ViewModel.PlotModelOverall.SyncRoot) {
                                                ViewModel.PlotModelOverall.Series.Clear();
                                                if (ViewModel.SpatialEnable) {
                                                    ViewModel.PlotModelOverall.Series.Add(SpatialLineSeries);
                                                    ViewModel.PlotModelOverall.Series.Add(SpatialDotSeries);
                                                }
                                                if (ViewModel.Pos0Enable) {
                                                    ViewModel.PlotModelOverall.Series.Add(Pos0LineSeries);
                                                    ViewModel.PlotModelOverall.Series.Add(Pos0DotSeries);
                                                }
                                                if (ViewModel.Pos1Enable) {
                                                    ViewModel.PlotModelOverall.Series.Add(Pos1LineSeries);
                                                    ViewModel.PlotModelOverall.Series.Add(Pos1DotSeries);
                                                }
                                            }
                                        }
                                    }
                                    // Invalidated in rotation mode even when no series were added,
                                    // so a model cleared elsewhere still redraws.
                                    ViewModel.PlotModelOverall.InvalidatePlot(true);
                                }
                                else {
                                    if (ViewModel.SpatialEnable || ViewModel.Pos0Enable || ViewModel.Pos1Enable || ViewModel.MagEnable) {
                                        if (ViewModel.SineEnable || ViewModel.CosineEnable) {
                                            lock (ViewModel.PlotModelCORDIC.SyncRoot) {
                                                ViewModel.PlotModelCORDIC.Series.Clear();
                                                if (ViewModel.SpatialEnable)
                                                    ViewModel.PlotModelCORDIC.Series.Add(SpatialLineSeries);
                                                if (ViewModel.Pos0Enable)
                                                    ViewModel.PlotModelCORDIC.Series.Add(Pos0LineSeries);
                                                if (ViewModel.Pos1Enable)
                                                    ViewModel.PlotModelCORDIC.Series.Add(Pos1LineSeries);
                                                if (ViewModel.MagEnable)
                                                    ViewModel.PlotModelCORDIC.Series.Add(magLineSeries);
                                            }
                                            ViewModel.PlotModelCORDIC.InvalidatePlot(true);
                                            lock (ViewModel.PlotModelTrignometric.SyncRoot) {
                                                ViewModel.PlotModelTrignometric.Series.Clear();
                                                if (ViewModel.SineEnable)
                                                    ViewModel.PlotModelTrignometric.Series.Add(sineLineSeries);
                                                if (ViewModel.CosineEnable)
                                                    ViewModel.PlotModelTrignometric.Series.Add(cosineLineSeries);
                                            }
                                            ViewModel.PlotModelTrignometric.InvalidatePlot(true);
                                        }
                                        else {
                                            lock (ViewModel.PlotModelOverall.SyncRoot) {
                                                ViewModel.PlotModelOverall.Series.Clear();
                                                if (ViewModel.SpatialEnable)
                                                    ViewModel.PlotModelOverall.Series.Add(SpatialLineSeries);
                                                if (ViewModel.Pos0Enable)
                                                    ViewModel.PlotModelOverall.Series.Add(Pos0LineSeries);
                                                if (ViewModel.Pos1Enable)
                                                    ViewModel.PlotModelOverall.Series.Add(Pos1LineSeries);
                                                if (ViewModel.MagEnable)
                                                    ViewModel.PlotModelOverall.Series.Add(magLineSeries);
                                            }
                                            ViewModel.PlotModelOverall.InvalidatePlot(true);
                                        }
                                    }
                                    else if (ViewModel.SineEnable || ViewModel.CosineEnable) {
                                        lock (ViewModel.PlotModelOverall.SyncRoot) {
                                            ViewModel.PlotModelOverall.Series.Clear();
                                            if (ViewModel.SineEnable)
                                                ViewModel.PlotModelOverall.Series.Add(sineLineSeries);
                                            if (ViewModel.CosineEnable)
                                                ViewModel.PlotModelOverall.Series.Add(cosineLineSeries);
                                        }
                                        ViewModel.PlotModelOverall.InvalidatePlot(true);
                                    }
                                }
                            }));
                            //Write measurement values to csv file if the checkbox is ticked.
                            WriteMeasurementResultsToFile(sineValueWithSign, cosineValueWithSign, ViewModel.MagValue, ViewModel.SpatialValue,
                                ViewModel.Pos0Value, ViewModel.Pos1Value, ViewModel.AgcGainValue, ViewModel.ExtValue);
                            // Waits 30 ms before the next pass; the reader is not throttled and
                            // may replace several rows in between.
                            Thread.Sleep(_updatePeriod);
                        }
                    }
                }
                catch (Exception ex) { 
                    // Each exception thrown in a pass lands here and stops the run;
                    // StopMeasurement sets NotMeasuring, so the loop then ends.
                    Console.WriteLine("Unsuccessful cast of uint!");
                    StopMeasurement();
                }
            }
            // Runs after every exit from the loop, including a stop from the button or a view
            // change, so the footer, label reset and register reload happen from this worker
            // thread.
            StopMeasurement();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Searches memory type 1 whatever the argument, since memType is fixed. It looks for the
        /// Osr bit in Trimming, Gain_stage and Ext in AGC0, and Agc_mode in AGC1, copying each
        /// value into the view model. _lockWhileReadingValues is raised for the duration because
        /// each assignment reaches ViewModel_PropertyChanged; without it, Osr and AgcMode would be
        /// written back into every memory type.
        /// </summary>
        private void GetValuesFromCollections(int memoryType) {
            // read by user
            int currentValue = 0;
            _lockWhileReadingValues = true;
            int memType = 1;
            for (int i = 0; i < _boardMemoryService.ReadFileMemoryTypes[memType].Registers.Count; i++) {
                if (_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].Name == "Trimming") {
                    for (int j = 0; j < _boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits.Count; j++) {
                        if (_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Name == "Osr") {
                            ViewModel.Osr = _boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Value;
                            currentValue++;
                        }
                    }
                } else if (_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].Name == "AGC0") {
                    for (int j = 0; j < _boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits.Count; j++) {
                        if (_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Name == "Gain_stage") {
                            ViewModel.AgcGainValue = _boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Value;
                            currentValue++;
                        }
                        if (_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Name == "Ext") {
                            ViewModel.ExtValue = _boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Value;
                            currentValue++;
                        }
                    }
                } else if (_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].Name == "AGC1") {
                    for (int j = 0; j < _boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits.Count; j++) {
                        if (_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Name == "Agc_mode") {
                            ViewModel.AgcMode = _boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Value;
                            currentValue++;
                        }
                    }
                }
                // Counting matches ends the scan after the register that supplies the fourth
                // value; a list lacking any of the four bits is scanned to its end.
                if (currentValue == 4) break;
            }
            _lockWhileReadingValues = false;
        }

        /// <summary>
        /// Reverse of GetValuesFromCollections for one memory type index. Osr and Agc_mode are
        /// always written; Gain_stage and Ext only when _agcGainCanBeEdited. Gain and Ext matches
        /// count even when they are not written, so the early exit at four still applies during a
        /// run. Nothing is written while a read is copying values into the view model.
        /// </summary>
        private void SetValuesToCollections(int memType) {
            int currentValue = 0;
            if (_lockWhileReadingValues == false) {
                for (int i = 0; i < _boardMemoryService.ReadFileMemoryTypes[memType].Registers.Count; i++) {
                    if (_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].Name == "Trimming") {
                        for (int j = 0; j < _boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits.Count; j++) {
                            if (_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Name == "Osr") {
                                _boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Value = ViewModel.Osr;
                                currentValue++;
                            }
                        }
                    } 
                    else if (_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].Name == "AGC0") {
                        for (int j = 0; j < _boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits.Count; j++) {
                            if (_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Name == "Gain_stage") {
                                if (_agcGainCanBeEdited == true) _boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Value = ViewModel.AgcGainValue;
                                currentValue++;
                            }
                            if (_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Name == "Ext") {
                                if (_agcGainCanBeEdited == true) _boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Value = ViewModel.ExtValue;
                                currentValue++;
                            }
                        }
                    } 
                    else if (_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].Name == "AGC1") {
                        for (int j = 0; j < _boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits.Count; j++) {
                            if (_boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Name == "Agc_mode") {
                                _boardMemoryService.ReadFileMemoryTypes[memType].Registers[i].RegisterBits[j].Value = ViewModel.AgcMode;
                                currentValue++;
                            }
                        }
                    }
                    if (currentValue == 4) break;
                }
            }
        }

        /// <summary>
        /// Writes the view-model values into every memory type index from 0 to Count-1, while
        /// reading back uses only index 1.
        /// </summary>
        private void SetValuesToAllCollections() {
            for (int memType = 0; memType < _boardMemoryService.ReadFileMemoryTypes.Count; memType++) {
                SetValuesToCollections(memType);
            }
        }

        /// <summary>
        /// Locks the file options for the run and sets NotMeasuring to false. A header is written
        /// only when a path is set and saving is checked. Its column names depend on normalization
        /// and follow the eight fields and order of WriteMeasurementResultsToFile. The board memory
        /// dump string is passed along as the version header.
        /// </summary>
        private void StartWritingToFile() {
            ViewModel.SaveToFileCheckBoxIsEnabled = false;
            ViewModel.SelectMeasurementFileTextBoxIsEnabled = false;
            ViewModel.SelectMeasurementFileButtonIsEnabled = false;
            ViewModel.NotMeasuring = false;
            if (!string.IsNullOrEmpty(ViewModel.DestinationPath) && ViewModel.SaveToFileBool) {
                StringBuilder header = new StringBuilder();
                string versionHeader = _boardMemoryService.MemoryDumpString;
                if (ViewModel.EnNormIsChecked) {
                    header.Append("Sine");
                    header.Append(Settings.Default.CsvSeperator);
                    header.Append("Cosine");
                    header.Append(Settings.Default.CsvSeperator);
                    header.Append("Magnitude[%]");
                    header.Append(Settings.Default.CsvSeperator);
                    header.Append("Spatial Angle[Degrees]");
                    header.Append(Settings.Default.CsvSeperator);
                    header.Append("Position 0[Degrees]");
                    header.Append(Settings.Default.CsvSeperator);
                    header.Append("Position 1[Degrees]");
                    header.Append(Settings.Default.CsvSeperator);
                    header.Append("AGC Gain Value");
                    header.Append(Settings.Default.CsvSeperator);
                    header.Append("Ext Value");
                }
                else {
                    header.Append("Sine[Raw]");
                    header.Append(Settings.Default.CsvSeperator);
                    header.Append("Cosine[Raw]");
                    header.Append(Settings.Default.CsvSeperator);
                    header.Append("Magnitude[Raw]");
                    header.Append(Settings.Default.CsvSeperator);
                    header.Append("Spatial Angle[Raw]");
                    header.Append(Settings.Default.CsvSeperator);
                    header.Append("Position 0[Raw]");
                    header.Append(Settings.Default.CsvSeperator);
                    header.Append("Position 1[Raw]");
                    header.Append(Settings.Default.CsvSeperator);
                    header.Append("AGC Gain Value");
                    header.Append(Settings.Default.CsvSeperator);
                    header.Append("Ext Value");
                }
                _loggerService.WriteCSVHeader(ViewModel.DestinationPath, versionHeader, header.ToString());
            }
        }

        /// <summary>
        /// Appends one CSV line per completed writer pass, under the header's path and checkbox
        /// conditions. Nothing is written once NotMeasuring is true, which StopWritingToFile sets
        /// right after the footer. Sine and cosine use a fixed "." decimal separator and two
        /// decimals, so raw -4096 becomes -4096.00 and normalized -0.5 becomes -0.50; the other
        /// fields are integers joined by Settings.Default.CsvSeperator.
        /// </summary>
        private void WriteMeasurementResultsToFile(double sine, double cosine, uint magnitude, uint spatialAngle, uint pos0, uint pos1, int agcGain, int ext) {
            if (!string.IsNullOrEmpty(ViewModel.DestinationPath) && !ViewModel.NotMeasuring && ViewModel.SaveToFileBool) {
                StringBuilder result = new StringBuilder();
                NumberFormatInfo ni = new NumberFormatInfo();
                ni.NumberDecimalSeparator = ".";
                result.Append(sine.ToString("0.00", ni));
                result.Append(Settings.Default.CsvSeperator);
                result.Append(cosine.ToString("0.00", ni));
                result.Append(Settings.Default.CsvSeperator);
                result.Append(magnitude.ToString());
                result.Append(Settings.Default.CsvSeperator);
                result.Append(spatialAngle.ToString());
                result.Append(Settings.Default.CsvSeperator);
                result.Append(pos0.ToString());
                result.Append(Settings.Default.CsvSeperator);
                result.Append(pos1.ToString());
                result.Append(Settings.Default.CsvSeperator);
                result.Append(agcGain.ToString());
                result.Append(Settings.Default.CsvSeperator);
                result.Append(ext.ToString());
                _loggerService.LogData(result.ToString(), null, LogDestination.Csv, ViewModel.DestinationPath);
            }
        }

        /// <summary>
        /// Writes the footer under the same conditions as the header, then sets NotMeasuring, which
        /// ends both worker loops, and re-enables the file options.
        /// </summary>
        private void StopWritingToFile() {
            if (!string.IsNullOrEmpty(ViewModel.DestinationPath) && ViewModel.SaveToFileBool) {
                _loggerService.WriteCSVFooter(ViewModel.DestinationPath);
            }
            ViewModel.NotMeasuring = true;
            ViewModel.SaveToFileCheckBoxIsEnabled = true;
            ViewModel.SelectMeasurementFileTextBoxIsEnabled = true;
            ViewModel.SelectMeasurementFileButtonIsEnabled = true;
        }


        /// <summary>
        /// Only a confirmed dialog (Result true) changes the path; a cancel or a null result leaves
        /// it unchanged. The chosen path is also stored in user settings here.
        /// </summary>
        private void SelectMeasurementSaveFileCommand() {
            SaveFileDialogResult saveFileDialogResult = _dialogService.ShowSaveFileDialog(
                _localizationService.GetResourceString("CORDICViewPresenter.ExecuteSelectMeasurementSaveFileCommand.SaveDialogMeasurementFileFilter"), "csv", 
                _localizationService.GetResourceString("CORDICViewPresenter.GroupBox.Header.OpenMeaurementLogFileDialogTitle"), "InternalMeasurements", SaveFileDialogDefaultLocation.DocumentsFolder);

            if (saveFileDialogResult.Result.HasValue) {
                if (saveFileDialogResult.Result.Value) {
                    ViewModel.DestinationPath = saveFileDialogResult.FileName;
                    _manager.Settings.UserSettings.CORDICPresenter.DestinationPath = ViewModel.DestinationPath;
                }
            }
        }

        /// <summary>
        /// Receives the name of the view being shown. For another view it stops measuring, since
        /// the workers end on NotMeasuring. It also detaches the connect, disconnect, read/write
        /// click and PropertyChanged handlers, once per switch away thanks to _alreadyExecuted. For
        /// CORDICView it runs Initilize again, which resubscribes those handlers and rebuilds the
        /// buffer, workers, commands and graph.
        /// </summary>
        private void ExecuteClean(string obj) {
            if (obj.ToString() != "CORDICView") {
                if (!_alreadyExecuted) {
                    ViewModel.NotMeasuring = true;
                    _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(SetConnected);
                    _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(SetDisconnected);
                    _eventAggregator.GetEvent<ReadClickEvent>().Unsubscribe(GetValuesFromCollections);
                    _eventAggregator.GetEvent<WriteClickEvent>().Unsubscribe(GetValuesFromCollections);
                    ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                    _alreadyExecuted = true;
                }
            }
            else {
                _alreadyExecuted = false;
                Initilize();
            }
        }

        /// <summary>
        /// Final teardown. Unlike ExecuteClean it also removes the ChangeViewEvent subscription, so
        /// the presenter no longer reacts to view switches and is not re-initialized.
        /// </summary>
        protected override void Clean() {
            _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(SetConnected);
            _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(SetDisconnected);
            _eventAggregator.GetEvent<ChangeViewEvent>().Unsubscribe(ExecuteClean);
            _eventAggregator.GetEvent<ReadClickEvent>().Unsubscribe(GetValuesFromCollections);
            _eventAggregator.GetEvent<WriteClickEvent>().Unsubscribe(GetValuesFromCollections);
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }


        #endregion
    }
}
