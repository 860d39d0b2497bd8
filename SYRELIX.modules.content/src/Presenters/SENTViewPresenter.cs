/*
 * Runs a live SENT measurement screen: a start/stop command launches background workers that leave
 * command mode, repeatedly read one SENT frame, split it into value, status, counter, inverted
 * nibble and CRC, check the CRC, and push the results to the view model, a rolling plot, a text
 * log and an optional CSV file. The shared flag ViewModel.MeasurementNotRunning drives everything:
 * the start worker clears it before launching the read loop, and the stop worker, a view change or
 * Clean sets it again to end the loop. Connection and busy events only enable or disable the
 * start/stop button. User display and file settings are restored at construction and written back
 * on every change.
 */
namespace SYRELIX.modules.content.Presenters
{
    using SYRELIX.infrastructure;
    using SYRELIX.modules.content.Properties;
    using SYRELIX.modules.content.ViewModels;
    using SYRELIX.modules.content.Views.Interfaces;
    using SYRELIX.services;
    using SYRELIX.services.Data;
    using SYRELIX.services.Enums;
    using SYRELIX.services.Events;
    using SYRELIX.services.Interfaces;
    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.Events;
    using OxyPlot;
    using OxyPlot.Axes;
    using OxyPlot.Series;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Presenter for SENTView.
    /// </summary>
    public class SENTViewPresenter : PresenterDisposibleBase<ISENTView, SENTViewModel>
    {
        private readonly IDialogService _dialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly SYRELIX.infrastructure.wpf.ILocalizationService _localizationService;
        private readonly ILoggerService _loggerService;
        private readonly ICommunicationService _communicationService;
        private readonly IBoardMemoryService _boardMemoryService;
        /// <summary>
        /// Used to leave command mode when a measurement starts and to re-initialize the selected
        /// interface when it stops.
        /// </summary>
        private readonly IZEvkitComm _zEvkitComm;
        private readonly ICommunicationState _communicationState;
        private readonly SYRELIX.infrastructure.Interfaces.IManager _manager;

        private readonly DelegateCommand _delegateStartMeasurement;
        private readonly DelegateCommand _delegateClearValue;
        private readonly DelegateCommand _delegateSelectMeasurementSaveFileCommand;
        /// <summary>
        /// Three separate workers: worker runs the read loop, while stopMeasurement and
        /// startMeasurement run the state changes off the UI thread; their IsBusy checks keep each
        /// from being started twice at once.
        /// </summary>
        private readonly BackgroundWorker worker;
        private readonly BackgroundWorker stopMeasurement;
        private readonly BackgroundWorker startMeasurement;

        /// <summary>
        /// _maxPoints caps how many samples the plot keeps, and _updatePeriod is the sleep in
        /// milliseconds after each sample read.
        /// </summary>
        private int _maxPoints = 50;
        private int _updatePeriod = 100;
        private List<DataPoint> _graphData;
        /// <summary>
        /// Left at its default of 0, so the X axis spans -40 to 0, with the newest sample always
        /// placed at X = 0.
        /// </summary>
        private int _xAxisMax;
        private int _xAxisMin = -40;
        private OxyColor graphColor;
        /// <summary>
        /// Sixteen entries indexed by a 4-bit value; read only by SENT_u8CRC4.
        /// </summary>
        private byte[] CRC4_table = new byte[]
        {
            0x00, //00
            0x0d, //01
            0x07, //02
            0x0a, //03
            0x0E, //04
            0x03, //05
            0x09, //06
            0x04, //07
            0x01, //08
            0x0c, //09
            0x06, //0A
            0x0b, //0B
            0x0F, //0C
            0x02, //0D
            0x08, //0E
            0x05, //0F
        };

        public SENTViewPresenter(ISENTView view, IEventAggregator eventAggregator, ICommunicationService communicationService, ILoggerService loggerService, IDialogService dialogService, SYRELIX.infrastructure.wpf.ILocalizationService localizationService, IBoardMemoryService boardMemoryService, IZEvkitComm zEvkitComm, ICommunicationState communicationState, SYRELIX.infrastructure.Interfaces.IManager manager)
            : base(view)
        {
            // Each dependency must be non-null before it is stored and used below.
            Watcher.AssertNotNull(() => eventAggregator);
            Watcher.AssertNotNull(() => communicationService);
            Watcher.AssertNotNull(() => loggerService);
            Watcher.AssertNotNull(() => dialogService);
            Watcher.AssertNotNull(() => localizationService);
            Watcher.AssertNotNull(() => boardMemoryService);
            Watcher.AssertNotNull(() => zEvkitComm);
            Watcher.AssertNotNull(() => communicationState);
            Watcher.AssertNotNull(() => manager);

            _eventAggregator = eventAggregator;
            _loggerService = loggerService;
            _localizationService = localizationService;
            _dialogService = dialogService;
            _communicationService = communicationService;
            _boardMemoryService = boardMemoryService;
            _zEvkitComm = zEvkitComm;
            _communicationState = communicationState;
            _manager = manager;

            // The subscriptions made here are removed again in Clean.
            _eventAggregator.GetEvent<CurrentViewEvent>().Publish("SENT");
            _eventAggregator.GetEvent<ChangeViewEvent>().Subscribe(ExecuteClean);
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(ConnectionChanged);
            _eventAggregator.GetEvent<DisconnectEvent>().Subscribe(ConnectionChanged);
            _eventAggregator.GetEvent<CommunicationBusyEvent>().Subscribe(HandleCommunicationBusyEvent);

            worker = new BackgroundWorker();
            worker.DoWork += this.worker_DoWork;

            stopMeasurement = new BackgroundWorker();
            stopMeasurement.DoWork += this.stopMeasurement_DoWork;

            startMeasurement = new BackgroundWorker();
            startMeasurement.DoWork += this.startMeasurement_DoWork;

            // Runs before PropertyChanged is hooked up, so loading saved settings into the view
            // model does not write them straight back to the settings.
            restoreLastConfigurationValues();

            ViewModel.PropertyChanged += this.ViewModel_PropertyChanged;

            _delegateStartMeasurement = new DelegateCommand(this.StartStopMeasurement);
            ViewModel.StartMeasurement = _delegateStartMeasurement;

            _delegateClearValue = new DelegateCommand(this.ClearValue);
            ViewModel.ClearValue = _delegateClearValue;

            _delegateSelectMeasurementSaveFileCommand = new DelegateCommand(this.SelectMeasurementSaveFileCommand);
            ViewModel.SelectMeasurementSaveFileCommand = _delegateSelectMeasurementSaveFileCommand;

            // Must exist before ClearValue at the end of the constructor, which clears it.
            _graphData = new List<DataPoint>();

            // Sets the button from the command-mode state; the assignment from IsConnected a few
            // lines below then overrides this result.
            HandleCommunicationBusyEvent("");
            graphColor = OxyColor.Parse(_localizationService.GetResourceString("IDTBlue"));
            // Must run before ClearValue, because ClearValue locks and invalidates
            // ViewModel.PlotModel, which is created here.
            SetupGraph();
            
            ViewModel.StartStopButtonLabel = _localizationService.GetResourceString("OutputView.Button.Content.Start");
            ViewModel.EnOutputText = _localizationService.GetResourceString("OutputView.Percent.Header.Label");
            ViewModel.StartStopButtonEnabled = _communicationService.IsConnected;
            ViewModel.MeasurementNotRunning = true;
            ClearValue();
        }

        /// <summary>
        /// The string argument is ignored; the button is enabled only when reading in command mode
        /// has finished.
        /// </summary>
        private void HandleCommunicationBusyEvent(string nothing)
        {
            if(_communicationState.ReadingInCMDModeFinished)
            {
                ViewModel.StartStopButtonEnabled = true;
            }
            else
            {
                ViewModel.StartStopButtonEnabled = false;
            }
        }
        /// <summary>
        /// Any status other than exactly "connect" counts as a disconnect, and the button is reset
        /// to its Start label and tooltip with the measurement marked not running.
        /// </summary>
        private void ConnectionChanged(string status)
        {
            if (status ==  "connect")
            {
                ViewModel.StartStopButtonEnabled = true;
            }
            else
            {
                ViewModel.StartStopButtonEnabled = false;
                ViewModel.StartStopButtonLabel = _localizationService.GetResourceString("OutputView.Button.Content.Start");
                ViewModel.StartStopButtonTooltip = _localizationService.GetResourceString("OutputView.Button.Content.Start.Tooltip");
                ViewModel.MeasurementNotRunning = true;
            }
        }

        /// <summary>
        /// Toggles on the shared flag: if a measurement is running, it queues the stop worker,
        /// otherwise the start worker. A click while the matching worker is still busy is ignored.
        /// </summary>
        private void StartStopMeasurement()
        {
            if (ViewModel.MeasurementNotRunning == false)
            {
                if (!stopMeasurement.IsBusy)
                {
                    _loggerService.LogData("SENT: Stopping measurement");
                    stopMeasurement.RunWorkerAsync();
                }
            }
            else
            {
                if (!startMeasurement.IsBusy)
                {
                    _loggerService.LogData("SENT: Starting measurement");
                    startMeasurement.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Builds a fresh plot with one X axis keyed "X" and two Y axes keyed "Decimal" and "Hex"
        /// over the same range; the read loop binds its series to "Decimal". Errors are only
        /// written to the console.
        /// </summary>
        private void SetupGraph()
        {
            try
            {
                PlotModel pm = new PlotModel();
                pm.IsLegendVisible = false;
                ViewModel.PlotModel = pm;

                LinearAxis xaxis = new LinearAxis
                {
                    Position = AxisPosition.Bottom,
                    Minimum = _xAxisMin,
                    Maximum = _xAxisMax,
                    AbsoluteMinimum = _xAxisMin,
                    AbsoluteMaximum = _xAxisMax,
                    IsZoomEnabled = false,
                    IsPanEnabled = false,
                    Key = "X",
                    Title = "Samples",
                    MajorGridlineStyle = LineStyle.None,
                    MinorGridlineStyle = LineStyle.None,
                };

                // 0 to 4095 covers every possible Value, since Value is the top 12 bits of a
                // 24-bit frame: 0xFFFFFF >> 12 = 0xFFF = 4095.
                LinearAxis yaxisDecimal = new LinearAxis
                {
                    Position = AxisPosition.Left,
                    Minimum = 0,
                    Maximum = 4095,
                    AbsoluteMinimum = 0,
                    AbsoluteMaximum = 4095,
                    IsZoomEnabled = false,
                    IsPanEnabled = false,
                    Key = "Decimal",
                    Title = "Decimal",
                    MajorGridlineStyle = LineStyle.None,
                    MinorGridlineStyle = LineStyle.None,
                    MajorStep = 819,  //every 20 percent of max
                    MinorStep = 409,  //every 10 percent of max
                };

                // Mirrors the decimal axis on the right, labelling ticks in three-digit hex, for
                // example 819 is shown as "333" and 4095 as "FFF".
                LinearAxis yaxisHex = new LinearAxis
                {
                    Position = AxisPosition.Right,
                    Minimum = 0,
                    Maximum = 4095,
                    AbsoluteMinimum = 0,
                    AbsoluteMaximum = 4095,
                    IsZoomEnabled = false,
                    IsPanEnabled = false,
                    Key = "Hex",
                    Title = "Hex",
                    LabelFormatter = val => ((int)val).ToString("X3"),
                    MajorStep = 819,  //every 20 percent of max
                    MinorStep = 409,  //every 10 percent of max
                };

                pm.Axes.Add(xaxis);
                pm.Axes.Add(yaxisDecimal);
                pm.Axes.Add(yaxisHex);

                ViewModel.PlotModel.InvalidatePlot(true);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Computes a 4-bit CRC over buf, using only the low nibble of each byte: it starts from 5
        /// and, for each nibble, XORs it with the table entry at the current CRC. When CRCRev is 3,
        /// one extra step with a zero nibble is applied; any other value, such as the 2 used by
        /// default in the read loop, skips it. The result is always 0 to 15, so it can be compared
        /// directly with the received CRC nibble.
        /// </summary>
        private int SENT_u8CRC4(byte[] buf, int CRCRev = 3)
        {
            int i;
            byte nCRC = 5;
            for (i = 0; i < buf.Length; i++)
            {
                // nCRC stays in 0..15 because every table entry is at most 0x0F, so it is always a
                // valid index for the next step.
                nCRC = (byte)((buf[i] & 0x0f) ^ CRC4_table[nCRC]);
            }
            if (CRCRev == 3)
            {
                //pad with 3 zeros
                nCRC = (byte)(0x00 ^ CRC4_table[nCRC]);
            }
            return nCRC;
        }

        /// <summary>
        /// Runs on a background thread until the shared flag is set again. Each pass reads one
        /// frame, updates the view model fields, appends to the text log, redraws the plot,
        /// optionally writes a CSV row and then sleeps. An exception in one pass is written to the
        /// console and the loop carries on.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Defaults to 2, which skips the extra step in SENT_u8CRC4, unless the SENT_CRC bit is
            // set.
            int crcMode = 2;
            try
            {
                // Looks up the SENT_CRC bit of the register at address 0x0A in the EEPROM memory
                // type; a value of 1 selects mode 3. If any element is missing, the lookup throws,
                // the catch swallows it, and mode 2 stays in effect.
                if (_boardMemoryService.ReadFileMemoryTypes
                    .FirstOrDefault(type => type.Name.ToUpper() == "EEPROM")
                    .Registers.First(r => r.Address == 0x0A)
                    .RegisterBits.First(b => b.Name.ToUpper() == "SENT_CRC")
                    .MemoryValue == 1)
                {
                    crcMode = 3;
                }
            }
            catch
            {
                //do nothing
            }
            // The loop runs until MeasurementNotRunning turns true, which happens through
            // stopMeasurement_DoWork or Clean. The mode is read once per start, so an EEPROM change
            // takes effect on the next start.
            while (!ViewModel.MeasurementNotRunning)
            {
                try
                {
                    // Requests a single frame, so only entry 0 of the result is used.
                    var results = _communicationService.GetSentData(1);
                    var index = 0;
                    // Packs the three data bytes into 24 bits. For bytes 0x12, 0x34 and 0x56,
                    // rawData is 0x123456, Value is 0x123 = 291, Counter is (0x123456 & 0x0FF0) >>
                    // 4 = 0x45 = 69, and Inverted is 0x6.
                    var rawData = ((((int)results[index].data[0]) << 16) | (((int)results[index].data[1]) << 8) | results[index].data[2]);
                    ViewModel.Value = rawData >> 12;
                    // The crc byte holds two fields: for 0xA7, Status is its high nibble 0xA = 10
                    // and CRC is its low nibble 7.
                    ViewModel.Status = results[index].crc >> 4; 
                    ViewModel.CRC = results[index].crc & 0x0f;
                    ViewModel.Counter = (rawData & 0x0FF0) >> 4;
                    ViewModel.Inverted = ((rawData & 0x00F) >> 0);
                    // Splits the three data bytes into six nibbles, high nibble first; for 0x12,
                    // 0x34, 0x56 this gives 1, 2, 3, 4, 5, 6, which are checked against the
                    // received CRC nibble.
                    byte[] crcdata= new byte[] { (byte)((results[index].data[0] & 0xf0) >> 4), (byte)((results[index].data[0] & 0x0f)),
                    (byte)((results[index].data[1] & 0xf0) >> 4), (byte)((results[index].data[1] & 0x0f)) , (byte)((results[index].data[2] & 0xf0) >> 4), (byte)((results[index].data[2] & 0x0f)) };
                    ViewModel.CRCPass = SENT_u8CRC4(crcdata, crcMode) == ViewModel.CRC;

                    // Grows by one line per sample and is reset only by ClearValue.
                    ViewModel.SENTLogString += "Value: " + ViewModel.Value 
                        + " Status: " + ViewModel.Status
                        + " Counter: " + ViewModel.Counter 
                        + " Inverted: " + ViewModel.Inverted 
                        + " CRC: " + ViewModel.CRC
                        + (ViewModel.CRCPass ? " PASS " : " FAIL ") + "\n";

                    // Shifts every stored point one step left, so after adding the new sample at X
                    // = 0 the older samples sit at -1, -2 and so on. Once the count exceeds
                    // _maxPoints, the oldest point is dropped, keeping at most 50.
                    for(int i = 0; i < _graphData.Count; i++)
                    {
                        _graphData[i] = new DataPoint(_graphData[i].X - 1, _graphData[i].Y);
                    }
                    _graphData.Add(new DataPoint(0, rawData >> 12));
                    if(_graphData.Count > _maxPoints)
                    {
                        _graphData.RemoveAt(0);
                    }

                    // New series objects are built on every pass: a line through all kept points
                    // and a single circle marker on the newest point, both plotted against the
                    // "Decimal" axis.
                    var graphLine = new LineSeries
                    {
                        StrokeThickness = 2,
                        CanTrackerInterpolatePoints = false,
                        YAxisKey = "Decimal",
                        Color = graphColor
                    };
                    graphLine.Points.AddRange(_graphData);

                    var graphPoint = new LineSeries
                    {
                        MarkerSize = 4,
                        MarkerType = MarkerType.Circle,
                        YAxisKey = "Decimal",
                        MarkerFill = graphColor
                    };
                    graphPoint.Points.Add(_graphData.Last());


                    // The plot is rendered on another thread, so its series list is swapped under
                    // the plot's own SyncRoot lock.
                    lock (ViewModel.PlotModel.SyncRoot)
                    {
                        ViewModel.PlotModel.Series.Clear();
                        ViewModel.PlotModel.Series.Add(graphLine);
                        ViewModel.PlotModel.Series.Add(graphPoint);
                    }

                    ViewModel.PlotModel.InvalidatePlot(true);

                    // Writes a row only while the flag still says running and saving is enabled
                    // with a path set.
                    WriteMeasurementResultsToFile(); 

                    Thread.Sleep(_updatePeriod);
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception.ToString());
                }
            }
        }

        /// <summary>
        /// Saves each persisted view model option to the user settings as soon as it changes; other
        /// properties are ignored.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SaveToFileBool": _manager.Settings.UserSettings.SENTPresenter.SaveToFileBool = ViewModel.SaveToFileBool; break;
                case "DestinationPath": _manager.Settings.UserSettings.SENTPresenter.DestinationPath = ViewModel.DestinationPath; break;
                case "ValueIsHex": _manager.Settings.UserSettings.SENTPresenter.ValueIsHex = ViewModel.ValueIsHex; break;
                case "StatusIsHex": _manager.Settings.UserSettings.SENTPresenter.StatusIsHex = ViewModel.StatusIsHex; break;
                case "CounterIsHex": _manager.Settings.UserSettings.SENTPresenter.CounterIsHex = ViewModel.CounterIsHex; break;
                case "InvertedIsHex": _manager.Settings.UserSettings.SENTPresenter.InvertedIsHex = ViewModel.InvertedIsHex; break;
                case "CRCIsHex": _manager.Settings.UserSettings.SENTPresenter.CRCIsHex = ViewModel.CRCIsHex; break;
                default: break;
            }
        }
     
        /// <summary>
        /// Copies the same seven options that ViewModel_PropertyChanged saves back from the user
        /// settings into the view model.
        /// </summary>
        private void restoreLastConfigurationValues()
        {
            ViewModel.SaveToFileBool = _manager.Settings.UserSettings.SENTPresenter.SaveToFileBool;
            ViewModel.DestinationPath = _manager.Settings.UserSettings.SENTPresenter.DestinationPath;
            ViewModel.ValueIsHex = _manager.Settings.UserSettings.SENTPresenter.ValueIsHex;
            ViewModel.StatusIsHex = _manager.Settings.UserSettings.SENTPresenter.StatusIsHex;
            ViewModel.CounterIsHex = _manager.Settings.UserSettings.SENTPresenter.CounterIsHex;
            ViewModel.InvertedIsHex = _manager.Settings.UserSettings.SENTPresenter.InvertedIsHex;
            ViewModel.CRCIsHex = _manager.Settings.UserSettings.SENTPresenter.CRCIsHex;
        }

        /// <summary>
        /// Writes the CSV header only when saving is enabled and a path is set. The memory dump
        /// goes in first, followed by column names joined by the configured separator, in the same
        /// order WriteMeasurementResultsToFile uses for each row.
        /// </summary>
        private void WriteLoggerHeader()
        {
            if (!string.IsNullOrEmpty(ViewModel.DestinationPath) && ViewModel.SaveToFileBool == true)
            {
                // Get the memory dump in its string format
                var loggerStringMemoryDump = _boardMemoryService.MemoryDumpString;

                // Build the table header
                var loggerTableString = new StringBuilder();
                loggerTableString.Append("Value");
                loggerTableString.Append(Settings.Default.CsvSeperator);
                loggerTableString.Append("Status");
                loggerTableString.Append(Settings.Default.CsvSeperator);
                loggerTableString.Append("Counter");
                loggerTableString.Append(Settings.Default.CsvSeperator);
                loggerTableString.Append("Inverted Nibble 1");
                loggerTableString.Append(Settings.Default.CsvSeperator);
                loggerTableString.Append("CRC");
                loggerTableString.Append(Settings.Default.CsvSeperator);
                loggerTableString.Append("Check");

                _loggerService.WriteCSVHeader(
                    ViewModel.DestinationPath, 
                    loggerStringMemoryDump,
                    loggerTableString.ToString());
            }
        }

        /// <summary>
        /// Writes one CSV row per sample with the current view model values; the last column is
        /// PASS or FAIL from the CRC check.
        /// </summary>
        private void WriteMeasurementResultsToFile()
        {
            if (!string.IsNullOrEmpty(ViewModel.DestinationPath) && !(ViewModel.MeasurementNotRunning) && ViewModel.SaveToFileBool == true)
            {
                var loggerString = new StringBuilder();
                loggerString.Append(ViewModel.Value);
                loggerString.Append(Settings.Default.CsvSeperator);
                loggerString.Append(ViewModel.Status);
                loggerString.Append(Settings.Default.CsvSeperator);
                loggerString.Append(ViewModel.Counter);
                loggerString.Append(Settings.Default.CsvSeperator);
                loggerString.Append(ViewModel.Inverted);
                loggerString.Append(Settings.Default.CsvSeperator);
                loggerString.Append(ViewModel.CRC);
                loggerString.Append(Settings.Default.CsvSeperator);
                loggerString.Append(ViewModel.CRCPass ? "PASS" : "FAIL");
               _loggerService.LogData(loggerString.ToString(), null, LogDestination.File, ViewModel.DestinationPath);
            }
        }

        /// <summary>
        /// Closes the CSV under the same conditions as WriteLoggerHeader, so a file that got a
        /// header also gets a footer.
        /// </summary>
        private void WriteLoggerFooter()
        {
            if (!string.IsNullOrEmpty(ViewModel.DestinationPath) && ViewModel.SaveToFileBool == true)
            {
                _loggerService.WriteCSVFooter(ViewModel.DestinationPath);
            }
        }

        /// <summary>
        /// Resets the stored points, the displayed fields and the text log, and empties the plot.
        /// CRCPass is not reset here.
        /// </summary>
        private void ClearValue()
        {
            _graphData.Clear();
            ViewModel.Value = 0;
            ViewModel.Status = 0;
            ViewModel.Counter = 0;
            ViewModel.Inverted = 0;
            ViewModel.CRC = 0;

            ViewModel.SENTLogString = "";

            // Takes the same lock the read loop uses, so clearing cannot interleave with a series
            // swap.
            lock (ViewModel.PlotModel.SyncRoot)
            {
                ViewModel.PlotModel.Series.Clear();
            }

            ViewModel.PlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Opens a save dialog for a CSV file with a default name; the path is applied only when
        /// the dialog result is true, and cancel or null leave it unchanged.
        /// </summary>
        private void SelectMeasurementSaveFileCommand()
        {
            SaveFileDialogResult result = _dialogService.ShowSaveFileDialog(_localizationService.GetResourceString("OutputViewPresenter.ExecuteSelectMeasurementSaveFileCommand.SaveDialogMeasurementFileFilter"), "csv", _localizationService.GetResourceString("OutputViewPresenter.GroupBox.Header.OpenMeaurementLogFileDialogTitle"), "SENTMeasurements", 4);
            if (result.Result != null && result.Result.HasValue)
            {
                if (result.Result.Value == true)
                {
                    //write the select file name on the empty
                    ViewModel.DestinationPath = result.FileName;
                    // The PropertyChanged handler also saves this path, so this line stores the
                    // same value a second time.
                    _manager.Settings.UserSettings.SENTPresenter.DestinationPath = ViewModel.DestinationPath;
                }
            }
        }
        /// <summary>
        /// When the view change names any view other than "SENTView", a running measurement is
        /// stopped through the stop worker; switching to the SENT view clears the display instead.
        /// </summary>
        private void ExecuteClean(string obj)
        {
            if (obj.ToString() != "SENTView")
            {
                if (!stopMeasurement.IsBusy)
                {
                    stopMeasurement.RunWorkerAsync();
                }
            }
            else
            {
                ClearValue();
            }
        }

        /// <summary>
        /// Idempotent stop: if nothing is running, it only restores the Start label and tooltip,
        /// re-enables saving options and marks reading outside command mode as finished. The button
        /// stays disabled until a connect or busy event enables it again.
        /// </summary>
        private void stopMeasurement_DoWork(object sender, DoWorkEventArgs e)
        {
            ViewModel.StartStopButtonEnabled = false;

            // The footer is written before the flag is set, so it is only written for a
            // measurement that was actually running.
            if (ViewModel.MeasurementNotRunning == false)
            {
                WriteLoggerFooter();

                ViewModel.MeasurementNotRunning = true;
                // Setting the flag ends the read loop. The interface is then re-initialized and a
                // full memory read is requested through ReadAllMemoryEvent.
                _zEvkitComm.Initialize(_zEvkitComm.SelectedInterface);
                _eventAggregator.GetEvent<ReadAllMemoryEvent>().Publish(0);
            }

            ViewModel.StartStopButtonLabel = _localizationService.GetResourceString("OutputView.Button.Content.Start");
            ViewModel.StartStopButtonTooltip = _localizationService.GetResourceString("OutputView.Button.Content.Start.Tooltip");
            ViewModel.SaveToFileIsEnabled = true;
            _communicationState.ReadingNotInCMDModeFinished = true;
        }

        /// <summary>
        /// Sets up a run in a fixed order: the flag is cleared first so the read loop's condition
        /// holds, the CSV header is written before any row, command mode is exited before reading
        /// starts, and the read worker is launched last.
        /// </summary>
        private void startMeasurement_DoWork(object sender, DoWorkEventArgs e)
        {
            ViewModel.StartStopButtonEnabled = false;
            ViewModel.MeasurementNotRunning = false;

            WriteLoggerHeader();

            _zEvkitComm.ExitCommandMode();

            ViewModel.StartStopButtonLabel = _localizationService.GetResourceString("OutputView.Button.Content.Stop");
            ViewModel.StartStopButtonTooltip = _localizationService.GetResourceString("OutputView.Button.Content.Stop.Tooltip");
            ViewModel.SaveToFileIsEnabled = false;
            // Marks reading outside command mode as in progress; stopMeasurement_DoWork sets it
            // back to true.
            _communicationState.ReadingNotInCMDModeFinished = false;
            if (!worker.IsBusy)
            {
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Setting the flag ends any running read loop, then every event subscription and the
        /// PropertyChanged handler from the constructor are removed.
        /// </summary>
        protected override void Clean()
        {
            this.ViewModel.MeasurementNotRunning = true;
            _eventAggregator.GetEvent<ChangeViewEvent>().Unsubscribe(ExecuteClean);
            _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(ConnectionChanged);
            _eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(ConnectionChanged);
            _eventAggregator.GetEvent<CommunicationBusyEvent>().Unsubscribe(HandleCommunicationBusyEvent);
            ViewModel.PropertyChanged -= this.ViewModel_PropertyChanged;
        }
    }
}
