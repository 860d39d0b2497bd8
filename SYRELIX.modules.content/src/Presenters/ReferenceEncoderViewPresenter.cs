/*
 * Drives a reference-encoder comparison screen. Commands step the pulses-per-rotation,
 * electrical-period and zero-position values within fixed limits, read the quadrature decoder on
 * demand, and start or stop a background sampling loop. While the loop runs, each pass reads two
 * ADC channels and the decoder count, turns the calibrated channels into an angle with Atan2,
 * derives a reference angle from the count, and reports the pair. The progress handler appends
 * both values to two line series in a rolling window and redraws. SetupGraph must create those two
 * series before the first report, because the handler indexes Series[0] and Series[1].
 */
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.wpf;
using SYRELIX.modules.content.ViewModels;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.services.Interfaces;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.ComponentModel;
using System.Linq;

namespace SYRELIX.modules.content.Presenters
{
    public class ReferenceEncoderViewPresenter : PresenterDisposibleBase<IReferenceEncoderView, ReferenceEncoderViewModel>
    {
        #region Fields

        private readonly IDialogService _dialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;
        private readonly ILoggerService _loggerService;
        private readonly infrastructure.Interfaces.IManager _manager;
        private readonly ICommunicationService _communicationService;
        private readonly IBoardMemoryService _boardMemoryService;
        private readonly ILockedContentService _lockedContentService;
        private readonly IZEvkitComm _zevkitComm;
        private readonly ICalibrationService _calibrationService;

        /// <summary>
        /// Set to true only while one of the step commands is changing a view model value.
        /// </summary>
        private bool PropertyChangeIgnore;

        /// <summary>
        /// A new worker replaces this one on each start. It is null until the first start, which is
        /// why Stop and Clean check for null.
        /// </summary>
        private BackgroundWorker _worker;
        /// <summary>
        /// X coordinate of the next plotted sample. It is reset to 0 on each start and grows by one
        /// per report, so it keeps rising after old points drop off the window.
        /// </summary>
        private int index;
        #endregion

        #region Constructor

        public ReferenceEncoderViewPresenter(IReferenceEncoderView view,
                                             IEventAggregator eventAggregator,
                                             ICommunicationService communicationService,
                                             ILoggerService loggerService,
                                             IDialogService dialogService,
                                             ILocalizationService localizationService,
                                             infrastructure.Interfaces.IManager manager,
                                             IBoardMemoryService boardMemoryService,
                                             ILockedContentService lockedContentService,
                                             IZEvkitComm zEvkitComm,
                                             ICalibrationService calibrationService
                                            )
            : base(view)
        {
            Watcher.AssertNotNull(() => eventAggregator);
            Watcher.AssertNotNull(() => communicationService);
            Watcher.AssertNotNull(() => loggerService);
            Watcher.AssertNotNull(() => dialogService);
            Watcher.AssertNotNull(() => localizationService);
            Watcher.AssertNotNull(() => manager);
            Watcher.AssertNotNull(() => boardMemoryService);
            Watcher.AssertNotNull(() => lockedContentService);
            Watcher.AssertNotNull(() => zEvkitComm);
            Watcher.AssertNotNull(() => calibrationService);

            _eventAggregator = eventAggregator;
            _loggerService = loggerService;
            _localizationService = localizationService;
            _dialogService = dialogService;
            _manager = manager;
            _communicationService = communicationService;
            _boardMemoryService = boardMemoryService;
            _lockedContentService = lockedContentService;
            _zevkitComm = zEvkitComm;
            _calibrationService = calibrationService;

            var pulsesPerRotationCommand = new DelegateCommand<string>(ChangePulsesPerRotation);
            ViewModel.PulsesPerRotationCommand = pulsesPerRotationCommand;

            var electricalPeriodsCommand = new DelegateCommand<string>(ChangeElectricalPeriods);
            ViewModel.ScaleToElectricalPeriodsCommand = electricalPeriodsCommand;

            var zeroPositionCommand = new DelegateCommand<string>(ChangeZeroPosition);
            ViewModel.ZeroPositionCommand = zeroPositionCommand;

            var readCommand = new DelegateCommand(ReadEncoder);
            ViewModel.ReadEncoderCommand = readCommand;

            var startCommand = new DelegateCommand(StartCommandHandler);
            ViewModel.StartCommand = startCommand;

            var stopCommand = new DelegateCommand(StopCommandHandler);
            ViewModel.StopCommand = stopCommand;

            //Graph
            ViewModel.PlotModel = new PlotModel();
            SetupGraph();
        }

        #endregion

        #region Functions
        
        /// <summary>
        /// Folds a value into 0..m by repeated subtraction or addition. With m 360, 725 becomes 365
        /// and then 5, and -90 becomes 270. A value exactly equal to m is returned as m, so 360
        /// stays 360. NaN fails both comparisons and comes back unchanged. The number of loop
        /// passes grows with the size of value divided by m.
        /// </summary>
        private double Modulo(double value, uint m)
        {
            if (double.IsInfinity(value))
            {
                // Modulo is not well defined for infinity, return 0 instead of throwing
                return 0;
            }

            // bring the value down to at most m
            while (value > m)
            {
                value -= m;
            }

            // ensure a positive result
            while (value < 0)
            {
                value += m;
            }

            return value;
        }

        /// <summary>
        /// Only requests cancellation. The sampling loop exits at its next check of
        /// CancellationPending, and the handler ignores any report still queued.
        /// </summary>
        private void StopCommandHandler()
        {
            if (_worker != null)
            {
                _worker.CancelAsync();
            }
        }

        private void StartCommandHandler()
        {
            // An exception from opening the decoder or starting the ADC is swallowed by the empty
            // catch, and the worker is left unstarted.
            try
            {
                // A press while a worker is still busy is ignored, so two loops never poll the
                // board at once.
                if (_worker == null || !_worker.IsBusy)
                {
                    // The decoder takes the pulse count in one byte; the stepper stops at 255.
                    _zevkitComm.QuadDecoder_Open((byte)ViewModel.PulsesPerRotation);
                    // The ADC is started before the loop begins calling ReadADC.
                    _zevkitComm.StartADC(false, false, false);
                    index = 0;

                    // Rebuilds the axes and empties both series, so each run plots from x 0 on a
                    // clean graph.
                    SetupGraph();

                    _worker = new BackgroundWorker();
                    _worker.WorkerSupportsCancellation = true;
                    _worker.WorkerReportsProgress = true;
                    // Both handlers are wired before RunWorkerAsync, so the first report always
                    // has a handler.
                    _worker.ProgressChanged += Worker_ProgressChanged;
                    _worker.DoWork += Worker_DoWork;
                    _worker.RunWorkerAsync();
                }
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Polls with no delay between passes until cancellation is requested. A pass that gets a
        /// null result or fewer than two channels sends no report.
        /// </summary>
        void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (!_worker.CancellationPending)
            {
                int[] result = _zevkitComm.ReadADC();
                short count = _zevkitComm.QuadDecoder_GetCount();

                if (result != null && result.Count() >= 2)
                {
                    // Each raw channel value is cast to short before calibration into millivolts.
                    double correctedChannel0 = _calibrationService.RawToMv((short)result[0]);
                    double correctedChannel1 = _calibrationService.RawToMv((short)result[1]);

                    // Atan2(channel 1, channel 0) gives -180..180 degrees, and Modulo shifts this
                    // into 0..360. For example, -90 becomes 270.
                    double nAngle = Modulo(Math.Atan2(correctedChannel1, correctedChannel0) * 180.0 / Math.PI, 360);
                    // Integer division halves the count and truncates toward zero: a count of 7
                    // gives n 3, and -7 gives -3.
                    int n = count / 2;
                    // With 100 pulses per rotation each pulse is 3.6 degrees, so n 3 maps to 10.8
                    // degrees. Past one turn the angle folds back: n 105 gives 378, which becomes
                    // 18.
                    double degreesPerPulse = 360.0 / ViewModel.PulsesPerRotation;
                    double refAngle = Modulo((n * degreesPerPulse), 360);

                    // Both angles travel in one tuple, so the handler plots matching samples at
                    // the same x.
                    Tuple<double, double> tuple = new Tuple<double, double>(nAngle, refAngle);

                    // The percentage argument is always 0; the data is carried only in UserState.
                    _worker.ReportProgress(0, tuple);
                }
            }
        }

        void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Reports that arrive after cancellation was requested are dropped, so a stopped graph
            // stays still.
            if (e.UserState != null && !_worker.CancellationPending)
            {
                Tuple<double, double> values = (Tuple<double, double>)e.UserState;
                Console.WriteLine("Angle: {0} | Ref: {1}", values.Item1, values.Item2);

                ((ViewModel.PlotModel.Series[0] as LineSeries)).Points.Add(new DataPoint(index, values.Item1));
                ((ViewModel.PlotModel.Series[1] as LineSeries)).Points.Add(new DataPoint(index, values.Item2));

                index++;

                // Keeps a 1000-point window. Once the first series exceeds 1000 points, the oldest
                // point is removed from both series, which stay equal in length because every
                // report adds to both.
                if ((ViewModel.PlotModel.Series[0] as LineSeries).Points.Count > 1000)
                {
                    (ViewModel.PlotModel.Series[0] as LineSeries).Points.RemoveAt(0);
                    (ViewModel.PlotModel.Series[1] as LineSeries).Points.RemoveAt(0);
                }

                // Passing true makes OxyPlot refresh its data from the changed point lists before
                // redrawing.
                ViewModel.PlotModel.InvalidatePlot(true);
            }
        }

        private void ChangePulsesPerRotation(string parameter)
        {
            // Only "+" and "-" change the value. A null or any other string leaves the value
            // unchanged.
            if (parameter != null)
            {
                // The flag stays set only for the steps inside this block; the limits keep the
                // value within 1..255, the counts the decoder's one byte takes.
                PropertyChangeIgnore = true;
                if (parameter == "+")
                {
                    if (ViewModel.PulsesPerRotation < byte.MaxValue)
                        ViewModel.PulsesPerRotation += 1;
                }
                else if (parameter == "-")
                {
                    if (ViewModel.PulsesPerRotation > 1)
                        ViewModel.PulsesPerRotation -= 1;
                }
                PropertyChangeIgnore = false;
            }
        }

        /// <summary>
        /// Steps in the same way as pulses per rotation, bounded to 1..10000.
        /// </summary>
        private void ChangeElectricalPeriods(string parameter)
        {
            if (parameter != null)
            {
                PropertyChangeIgnore = true;
                if (parameter == "+")
                {
                    if (ViewModel.ElectricalPeriods < 10000)
                        ViewModel.ElectricalPeriods += 1;
                }
                else if (parameter == "-")
                {
                    if (ViewModel.ElectricalPeriods > 1)
                        ViewModel.ElectricalPeriods -= 1;
                }
                PropertyChangeIgnore = false;
            }
        }

        /// <summary>
        /// Bounded to 0..360, so both 0 and 360 can be reached.
        /// </summary>
        private void ChangeZeroPosition(string parameter)
        {
            if (parameter != null)
            {
                PropertyChangeIgnore = true;
                if (parameter == "+")
                {
                    if (ViewModel.ZeroPosition < 360)
                        ViewModel.ZeroPosition += 1;
                }
                else if (parameter == "-")
                {
                    if (ViewModel.ZeroPosition > 0)
                        ViewModel.ZeroPosition -= 1;
                }
                PropertyChangeIgnore = false;
            }
        }

        private void ReadEncoder()
        {
            try
            {
                // Reopens the decoder with the current pulse count before reading,
                // so the count and angle follow the latest setting.
                _zevkitComm.QuadDecoder_Open((byte)ViewModel.PulsesPerRotation);
                // This is the raw decoder count, not halved as it is in the sampling loop. If
                // opening or reading fails, the empty catch swallows the error and the previous
                // count and angle stay on the view model.
                ViewModel.EncoderCount = _zevkitComm.QuadDecoder_GetCount();
                ViewModel.EncoderAngle = _zevkitComm.QuadDecoder_GetAngle();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Called from the constructor and on every start, so it must leave the model in the same
        /// state each time. Any exception while building the graph is swallowed.
        /// </summary>
        private void SetupGraph()
        {
            try
            {
                var xAxis = new LinearAxis
                {
                    Position = AxisPosition.Bottom,
                    IsZoomEnabled = false,
                    IsPanEnabled = false,
                    Key = "X",
                    Title = "steps",
                    MajorGridlineStyle = LineStyle.Solid,
                    MinorGridlineStyle = LineStyle.Solid
                };

                var y1Axis = new LinearAxis
                {
                    Position = AxisPosition.Left,
                    IsZoomEnabled = false,
                    IsPanEnabled = false,
                    Key = "Raw",
                    Title = "mV",
                    LabelFormatter = (val) => { return ((int)val).ToString(); },
                    MajorGridlineStyle = LineStyle.Solid,
                    MinorGridlineStyle = LineStyle.Solid
                };

                var y2Axis = new LinearAxis
                {
                    Position = AxisPosition.Left,
                    Minimum = 0,
                    Maximum = 360,
                    AbsoluteMinimum = 0,
                    AbsoluteMaximum = 360,
                    IsZoomEnabled = false,
                    IsPanEnabled = false,
                    Key = "Deg",
                    Title = "Deg",
                    LabelFormatter = (val) => { return ((int)val).ToString(); },
                    MajorGridlineStyle = LineStyle.Solid,
                    MinorGridlineStyle = LineStyle.Solid,
                    MajorStep = 90,
                    MinorStep = 45
                };

                var y3Axis = new LinearAxis
                {
                    Position = AxisPosition.Right,
                    IsZoomEnabled = false,
                    IsPanEnabled = false,
                    Key = "Diff",
                    Title = "Difference",
                    LabelFormatter = (val) => { return ((int)val).ToString(); },
                    MajorGridlineStyle = LineStyle.Solid,
                    MinorGridlineStyle = LineStyle.Solid
                };

                // Clearing first keeps repeated calls from stacking duplicate axes.
                ViewModel.PlotModel.Axes.Clear();
                ViewModel.PlotModel.Axes.Add(xAxis);
                // Only three axes are added: the bottom step axis, the left 0..360 degree axis
                // with major ticks every 90 and minor ticks every 45, and the right axis keyed
                // Diff.
                ViewModel.PlotModel.Axes.Add(y2Axis);
                ViewModel.PlotModel.Axes.Add(y3Axis);

                ViewModel.PlotModel.Series.Clear();

                // The order matches the progress handler: index 0 holds the ADC angle and index 1
                // the reference angle.
                ViewModel.PlotModel.Series.Add(new LineSeries());
                ViewModel.PlotModel.Series.Add(new LineSeries());

                ViewModel.PlotModel.InvalidatePlot(true);
            }
            catch
            {

            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// When the presenter is cleaned up, this requests cancellation of a running sampling loop.
        /// It does nothing if Start was never pressed.
        /// </summary>
        protected override void Clean()
        {
            if (_worker != null)
            {
                _worker.CancelAsync();
            }
        }

        #endregion
    }
}
