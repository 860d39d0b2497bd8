/*
 * Shows and edits an output curve (slope, offset, output mode and clamps) that is stored as hex
 * register strings in the board memory service, and runs an interactive two-point calibration that
 * derives those registers from raw angle readings. Edits in the view model flow through
 * ViewModel_PropertyChanged into WriteValuesToMemoryService. That method encodes the changed value
 * into every matching register and then reads the last memory type back through
 * ReadValuesFromMemoryService, so the view shows the quantized values, and drawSeries rebuilds the
 * plot from the view model. Subscriptions made in the constructor refresh the view on memory
 * reads, tab changes, communication state and device changes, and Clean removes them.
 * StartCalibration samples the device on a BackgroundWorker between two user prompts, coordinates
 * with it through _runThreads and _readingValues, and finishes through endCalibration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.wpf;
using SYRELIX.services.Enums;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.modules.content.ViewModels;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Windows;
using SYRELIX.infrastructure.Interfaces;

namespace SYRELIX.modules.content.Presenters
{
    public class OutputConfigViewPresenter : PresenterDisposibleBase<IOutputConfigView, OutputConfigViewModel>
    {
        private readonly IDialogService _dialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;
        private readonly ILoggerService _loggerService;
        private readonly IManager _manager;
        private readonly ICommunicationService _communicationService;
        private readonly IBoardMemoryService _boardMemoryService;
        private readonly IZEvkitComm _zevkitComm;
        private readonly ICommunicationState _communicationState;
        /// <summary>
        /// Set while ReadValuesFromMemoryService pushes register values into the view model, so
        /// that ViewModel_PropertyChanged neither redraws nor writes those values back to the
        /// registers.
        /// </summary>
        private bool _lockValues = false;
        /// <summary>
        /// Cleared by StartCalibration after the second prompt, which makes the readValues loop
        /// stop sampling.
        /// </summary>
        private bool _runThreads;
        /// <summary>
        /// True while readValues runs; StartCalibration waits for it to clear before taking its own
        /// end-position reading.
        /// </summary>
        private bool _readingValues;

        /// <summary>
        /// Order matters here. Saved settings are restored and the plot model is built before the
        /// PropertyChanged handler is attached, so restoring StartPoint, EndPoint and ApplyClamps
        /// does not write them back, and drawSeries always finds a PlotModel to lock.
        /// </summary>
        public OutputConfigViewPresenter(IOutputConfigView view, IEventAggregator eventAggregator,
            ICommunicationService communicationService, ILoggerService loggerService, IDialogService dialogService, ILocalizationService localizationService
            , IManager manager, IBoardMemoryService boardMemoryService, IZEvkitComm zevkitComm, ICommunicationState communicationState)
            : base(view)
        {
            Watcher.AssertNotNull(() => eventAggregator);
            Watcher.AssertNotNull(() => communicationService);
            Watcher.AssertNotNull(() => loggerService);
            Watcher.AssertNotNull(() => dialogService);
            Watcher.AssertNotNull(() => localizationService);
            Watcher.AssertNotNull(() => manager);
            Watcher.AssertNotNull(() => boardMemoryService);
            Watcher.AssertNotNull(() => zevkitComm);
            Watcher.AssertNotNull(() => communicationState);
            _eventAggregator = eventAggregator;
            _loggerService = loggerService;
            _localizationService = localizationService;
            _dialogService = dialogService;
            _manager = manager;
            _communicationService = communicationService;
            _boardMemoryService = boardMemoryService;
            _zevkitComm = zevkitComm;
            _communicationState = communicationState;
            // Tells CurrentViewEvent subscribers that "OutputConfig" is the current view.
            _eventAggregator.GetEvent<CurrentViewEvent>().Publish("OutputConfig");
            DelegateCommand startCalibrationCommand = new DelegateCommand(StartCalibration);
            ViewModel.StartCalibrationCommand = startCalibrationCommand;
            restoreLastConfigurationValues();
            setupGraph(false);
            // This first draw uses the values the view model holds before the registers are read;
            // the curve is drawn again at the end of the constructor.
            drawSeries();
            ViewModel.PointsAre = 0;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            // Applies the start and end point limits for a device that is already connected; the
            // handler does not use its argument.
            ActiveDevicesChangedEventHandler("nothing");

            _eventAggregator.GetEvent<ReadClickEvent>().Subscribe(MemoryReadEventHandler);
            _eventAggregator.GetEvent<ChangeViewEvent>().Subscribe(CallibrationTabChangedEventHandler);
            _eventAggregator.GetEvent<CommunicationBusyEvent>().Subscribe(CommunicationBusyEventHandler);
            _eventAggregator.GetEvent<ActiveDevicesChangedEvent>().Subscribe(ActiveDevicesChangedEventHandler);
            // Sets the initial enabled state of the calibration command from the current
            // communication state instead of waiting for the first busy event.
            CommunicationBusyEventHandler(null);

            // Loads slope, offset, mode and clamps from board memory, then redraws the curve with
            // them.
            ReadValuesFromMemoryService();
            drawSeries();
        }

        /// <summary>
        /// Enables the calibration command only when all four communication state flags are true,
        /// meaning command mode is active and every read pass has finished; the event payload is
        /// ignored.
        /// </summary>
        private void CommunicationBusyEventHandler(object obj)
        {
            if (_communicationState.ReadingNotInCMDModeFinished && _communicationState.ReadingInCMDModeFinished && _communicationState.InCMDMode && _communicationState.ReadingInCMDModeTabFinished)
            {
                ViewModel.StartCalibrationIsEnabled = true;
            }
            else
                ViewModel.StartCalibrationIsEnabled = false;
        }

        /// <summary>
        /// Any memory read, whatever its argument, reloads the register values and redraws.
        /// </summary>
        private void MemoryReadEventHandler(int mem)
        {
            ReadValuesFromMemoryService();
            drawSeries();
        }

        /// <summary>
        /// Refreshes only when the tab being switched to is this view, so values changed elsewhere
        /// appear when the user returns.
        /// </summary>
        private void CallibrationTabChangedEventHandler(string tab)
        {
            if (tab == "OutputConfigView")
            {  
                CommunicationBusyEventHandler(null);
                ReadValuesFromMemoryService();
                drawSeries();
            }
        }

        /// <summary>
        /// Sets the allowed range for the calibration start and end points from the connected
        /// device's upper-cased name. The two listed names get the range 5 to 95, and points
        /// outside it are pulled in, so a StartPoint of 2 becomes 5. Any other device, or no
        /// device, gets 0 to 100, and the current points are left as they are.
        /// </summary>
        private void ActiveDevicesChangedEventHandler(string deviceID)
        {
            if (_communicationService.ConnectedDevice != null)
            {
                if (_communicationService.ConnectedDevice.Name.ToUpper() == "ZMID5201" || _communicationService.ConnectedDevice.Name.ToUpper() == "ZMID5202")
                {
                    ViewModel.StartPointMin = 5;
                    ViewModel.EndPointMax = 95;

                    if (ViewModel.StartPoint < ViewModel.StartPointMin)
                    {
                        ViewModel.StartPoint = ViewModel.StartPointMin;
                    }
                    if (ViewModel.EndPoint > ViewModel.EndPointMax)
                    {
                        ViewModel.EndPoint = ViewModel.EndPointMax;
                    }
                    return;
                }
            }
            ViewModel.StartPointMin = 0;
            ViewModel.EndPointMax = 100;
        }

        /// <summary>
        /// Properties that map to registers redraw and write back unless _lockValues is set; the
        /// name is matched by searching the space-separated list string. ApplyClamps is saved to
        /// user settings even during a register read. StartPoint and EndPoint go only to session
        /// settings and cause no redraw.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("OutMod ClampHigh ClampLow SlopeValue OffsetValue".Contains(e.PropertyName))
            {
                if (!_lockValues)
                {
                    drawSeries();
                    WriteValuesToMemoryService(e.PropertyName);  
                }
            }
            else if (e.PropertyName == "ApplyClamps")
            {
                _manager.Settings.UserSettings.OutputConfigPresenter_ApplyClamps = ViewModel.ApplyClamps;
                drawSeries();
            }
            else if (e.PropertyName == "StartPoint")
                _manager.Settings.SessionSettings.OutputConfigStartPoint = ViewModel.StartPoint;
            else if (e.PropertyName == "EndPoint")
                _manager.Settings.SessionSettings.OutputConfigEndPoint = ViewModel.EndPoint;
        }

        /// <summary>
        /// Replaces the PlotModel with a new one on the UI thread. The false case gives the angle
        /// layout, 0 to 360 degrees against 0 to 100 percent, for normal display; the true case
        /// gives the sample-count layout used while calibration samples are plotted. Series on the
        /// old model are dropped, so callers must redraw or add a series afterwards.
        /// </summary>
        private void setupGraph(bool calibration)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (!calibration)
                {
                    LinearAxis angleAxys = new LinearAxis()
                    {
                        AbsoluteMinimum = 0,
                        AbsoluteMaximum = 360,
                        Minimum = 0,
                        Maximum = 360,
                        Position = AxisPosition.Bottom,
                        IsZoomEnabled = false,
                        MajorStep = 90,
                        MinorStep = 15,
                        Title = "Angle",
                        LabelFormatter = val => ((int)val).ToString() + "°",
                        MajorGridlineStyle = LineStyle.Solid,
                        MinorGridlineStyle = LineStyle.Dash
                    };

                    LinearAxis outputAxys = new LinearAxis()
                    {
                        AbsoluteMinimum = 0,
                        AbsoluteMaximum = 100,
                        Minimum = 0,
                        Maximum = 100,
                        Position = AxisPosition.Left,
                        IsZoomEnabled = false,
                        MajorStep = 50,
                        MinorStep = 10,
                        Title = "Output",
                        LabelFormatter = val => ((int)val).ToString() + "%",
                        MajorGridlineStyle = LineStyle.Solid,
                        MinorGridlineStyle = LineStyle.Dash
                    };
                    ViewModel.PlotModel = new PlotModel();
                    ViewModel.PlotModel.Axes.Add(angleAxys);
                    ViewModel.PlotModel.Axes.Add(outputAxys);
                }
                else
                {
                    // No Minimum or Maximum is set here, so the visible sample range follows the
                    // data, up to the absolute limit of 1000, as readValues adds points.
                    LinearAxis samplesAxys = new LinearAxis
                    {
                        AbsoluteMinimum = 0,
                        AbsoluteMaximum = 1000,
                        Position = AxisPosition.Bottom,
                        IsZoomEnabled = false,
                        Title = "Samples",
                        MajorGridlineStyle = LineStyle.Solid,
                        MinorGridlineStyle = LineStyle.Dash
                    };



                    LinearAxis outputAxys = new LinearAxis()
                    {
                        AbsoluteMinimum = 0,
                        AbsoluteMaximum = 100,
                        Minimum = 0,
                        Maximum = 100,
                        Position = AxisPosition.Left,
                        IsZoomEnabled = false,
                        MajorStep = 50,
                        MinorStep = 10,
                        Title = "Output",
                        LabelFormatter = val => ((int)val).ToString() + "%",
                        MajorGridlineStyle = LineStyle.Solid,
                        MinorGridlineStyle = LineStyle.Dash
                    };

                    ViewModel.PlotModel = new PlotModel();
                    ViewModel.PlotModel.Axes.Add(samplesAxys);
                    ViewModel.PlotModel.Axes.Add(outputAxys);
                }
            }));

        }

        /// <summary>
        /// Rebuilds the ideal transfer curve from SlopeValue, OffsetValue, OutMod and the clamps,
        /// as output percent against angle, and puts it on the plot on the UI thread. Slope is
        /// output per full turn, so a ramp reaches SlopeValue times 100 percent after 360 degrees.
        /// </summary>
        private void drawSeries()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Cleared first so that each call starts from an empty point list.
                ViewModel.Points.Clear();

                //OneStep device is ZMID5201 or ZMID5202
                bool isDeviceOneStep = _communicationService.ConnectedDevice != null && _communicationService.ConnectedDevice.Name.ToUpper() != "ZMID5203" ? true : false;
                double clampLow = ViewModel.ClampLow;
                double clampHigh = ViewModel.ClampHigh;
                // isDeviceOneStep is true whenever a device is connected and its upper-cased name
                // differs from the one listed; with no device connected, the unclamped curve is
                // drawn.
                if (isDeviceOneStep)
                {
                    if (ViewModel.OutMod == 1) //Modulo360
                    {
                        // Draws a clamped sawtooth over two turns: the first tooth runs from -360
                        // plus the offset up to the offset, and the second starts at the offset. A
                        // ramp reaches level L at L*18/(slope*5), which is L*3.6/slope degrees;
                        // with slope 1 and ClampLow 10, the ramp leaves the low clamp 36 degrees
                        // after each tooth starts.
                        if (ViewModel.SlopeValue >= 0)
                        {
                            ViewModel.Points.Add(new DataPoint(-360 + ViewModel.OffsetValue, clampLow));
                            ViewModel.Points.Add(new DataPoint((-360 + (((clampLow * 18) / (ViewModel.SlopeValue * 5)) + ViewModel.OffsetValue)), (clampLow)));
                            // The tooth peak is slope*100 percent. If the peak exceeds ClampHigh,
                            // the tooth is cut flat at ClampHigh until the wrap. If it lies
                            // between the clamps, the tooth ends at its peak. Otherwise the tooth
                            // stays at ClampLow.
                            if ((((360 * ViewModel.SlopeValue) / 360) * 100) > clampHigh)
                            {
                                ViewModel.Points.Add(new DataPoint((-360 + (((clampHigh * 18) / (ViewModel.SlopeValue * 5)) + ViewModel.OffsetValue)), (clampHigh)));
                                ViewModel.Points.Add(new DataPoint((0 + ViewModel.OffsetValue), (clampHigh)));
                            }
                            else if ((((360 * ViewModel.SlopeValue) / 360) * 100) > clampLow)
                            {
                                ViewModel.Points.Add(new DataPoint((0 + ViewModel.OffsetValue), ((360 * ViewModel.SlopeValue) / 360) * 100));
                            }
                            else
                            {
                                ViewModel.Points.Add(new DataPoint((0 + ViewModel.OffsetValue), (clampLow)));
                            }

                            // Drops to ClampLow at the wrap, then draws the second tooth up to
                            // ClampHigh without the peak check and holds that level for a further
                            // turn.
                            ViewModel.Points.Add(new DataPoint((0 + ViewModel.OffsetValue), (clampLow)));
                            ViewModel.Points.Add(new DataPoint((0 + ((clampLow * 18) / (ViewModel.SlopeValue * 5)) + ViewModel.OffsetValue), (clampLow)));
                            ViewModel.Points.Add(new DataPoint((0 + ((clampHigh * 18) / (ViewModel.SlopeValue * 5)) + ViewModel.OffsetValue), (clampHigh)));
                            ViewModel.Points.Add(new DataPoint((360 + ((clampHigh * 18) / (ViewModel.SlopeValue * 5)) + ViewModel.OffsetValue), (clampHigh)));
                        }
                        else
                        {
                            // A negative slope mirrors the same shape: x positions count down from
                            // 720 and 360 minus the offset, and Math.Abs keeps the ramp widths
                            // positive.
                            ViewModel.Points.Add(new DataPoint((720 - ViewModel.OffsetValue), clampLow));
                            ViewModel.Points.Add(new DataPoint((720 - ((clampLow * 18) / (Math.Abs(ViewModel.SlopeValue) * 5)) - ViewModel.OffsetValue), clampLow));
                            if ((((360 * Math.Abs(ViewModel.SlopeValue)) / 360) * 100) > clampHigh)
                            {
                                ViewModel.Points.Add(new DataPoint((720 - ((clampHigh * 18) / (Math.Abs(ViewModel.SlopeValue) * 5)) - ViewModel.OffsetValue), clampHigh));
                                ViewModel.Points.Add(new DataPoint((360 - ViewModel.OffsetValue), clampHigh));
                            }
                            else if ((((360 * Math.Abs(ViewModel.SlopeValue)) / 360) * 100) > clampLow)
                            {
                                ViewModel.Points.Add(new DataPoint((360 - ViewModel.OffsetValue), ((360 * Math.Abs(ViewModel.SlopeValue)) / 360) * 100));
                            }
                            else
                            {
                                ViewModel.Points.Add(new DataPoint((360 - ViewModel.OffsetValue), clampLow));
                            }

                            ViewModel.Points.Add(new DataPoint((360 - ViewModel.OffsetValue), clampLow));
                            ViewModel.Points.Add(new DataPoint((360 - ((clampLow * 18) / (Math.Abs(ViewModel.SlopeValue) * 5)) - ViewModel.OffsetValue), clampLow));
                            ViewModel.Points.Add(new DataPoint((360 - ((clampHigh * 18) / (Math.Abs(ViewModel.SlopeValue) * 5)) - ViewModel.OffsetValue), (clampHigh)));
                            ViewModel.Points.Add(new DataPoint((0 - ((clampHigh * 18) / (Math.Abs(ViewModel.SlopeValue) * 5)) - ViewModel.OffsetValue), clampHigh));
                        }


                    }
                    else
                    {
                        // Linear mode with clamps: flat at ClampLow from 0 to the offset, then a
                        // ramp between the two clamp crossing angles, then flat at ClampHigh out
                        // to OffsetMax beyond the offset.
                        if (ViewModel.SlopeValue > 0)
                        {
                            ViewModel.Points.Add(new DataPoint(0, (0 + clampLow)));
                            ViewModel.Points.Add(new DataPoint((0 + ViewModel.OffsetValue), (0 + clampLow)));
                            ViewModel.Points.Add(new DataPoint(((clampLow * 18) / (ViewModel.SlopeValue * 5) + ViewModel.OffsetValue), clampLow));
                            ViewModel.Points.Add(new DataPoint(((clampHigh * 18) / (ViewModel.SlopeValue * 5) + ViewModel.OffsetValue), clampHigh));
                            ViewModel.Points.Add(new DataPoint(ViewModel.OffsetMax + ViewModel.OffsetValue, clampHigh));
                        }
                        else if (ViewModel.SlopeValue < 0)
                        {
                            // For a negative slope, the crossing angles fall left of the offset
                            // because SlopeValue keeps its sign, so this curve runs from right to
                            // left starting at 360.
                            ViewModel.Points.Add(new DataPoint(360, (0 + clampLow)));
                            ViewModel.Points.Add(new DataPoint((0 + ViewModel.OffsetValue), (0 + clampLow)));
                            ViewModel.Points.Add(new DataPoint(((clampLow * 18) / (ViewModel.SlopeValue * 5) + ViewModel.OffsetValue), clampLow));
                            ViewModel.Points.Add(new DataPoint(((clampHigh * 18) / (ViewModel.SlopeValue * 5) + ViewModel.OffsetValue), clampHigh));
                            ViewModel.Points.Add(new DataPoint(-ViewModel.OffsetMax + ViewModel.OffsetValue, clampHigh));
                        }
                        else
                        {
                            // With zero slope, the output stays at ClampLow across the whole turn.
                            ViewModel.Points.Add(new DataPoint(0, (0 + clampLow)));
                            ViewModel.Points.Add(new DataPoint(360, (0 + clampLow)));
                        }

                    }
                }
                else
                {
                    // Devices outside the clamped group get an unclamped curve that starts from 0
                    // percent.
                    if (ViewModel.OutMod == 1) //Modulo360
                    {
                        if (ViewModel.SlopeValue >= 0)
                        {
                            // Draws two unclamped teeth rising from 0 to slope*100 percent. With
                            // slope 0.5 and offset 30, the second tooth rises from 0 at 30 degrees
                            // to 50 percent at 390 degrees.
                            ViewModel.Points.Add(new DataPoint(-360 + ViewModel.OffsetValue, 0));
                            ViewModel.Points.Add(new DataPoint((0 + ViewModel.OffsetValue), ((360 * ViewModel.SlopeValue) / 360) * 100));
                            ViewModel.Points.Add(new DataPoint((0 + ViewModel.OffsetValue), 0));
                            ViewModel.Points.Add(new DataPoint((360 + ViewModel.OffsetValue), ((360 * ViewModel.SlopeValue) / 360) * 100));
                        }
                        else
                        {
                            ViewModel.Points.Add(new DataPoint((720 - ViewModel.OffsetValue), 0));
                            ViewModel.Points.Add(new DataPoint((360 - ViewModel.OffsetValue), ((360 * Math.Abs(ViewModel.SlopeValue)) / 360) * 100));
                            ViewModel.Points.Add(new DataPoint((360 - ViewModel.OffsetValue), 0));
                            ViewModel.Points.Add(new DataPoint((0 - ViewModel.OffsetValue), ((360 * Math.Abs(ViewModel.SlopeValue)) / 360) * 100));
                        }

                    }
                    else
                    {
                        // Linear unclamped mode draws one line, from 0 at the offset to the output
                        // reached OffsetMax degrees away. The line goes right for positive slopes
                        // and left for negative ones, and -OffsetMax*SlopeValue keeps the height
                        // positive in the negative case.
                        ViewModel.Points.Add(new DataPoint((ViewModel.OffsetValue), 0));
                        if (ViewModel.SlopeValue >= 0)
                        {
                            ViewModel.Points.Add(new DataPoint(ViewModel.OffsetMax + ViewModel.OffsetValue, ((ViewModel.OffsetMax * ViewModel.SlopeValue) / 360) * 100));
                        }
                        else
                        {
                            ViewModel.Points.Add(new DataPoint(-ViewModel.OffsetMax + ViewModel.OffsetValue, (-ViewModel.OffsetMax * ViewModel.SlopeValue) / 360 * 100));
                        }

                    }
                }


                // Builds the main curve, coloured from a localization resource string parsed by
                // OxyPlot, plus two dashed horizontal clamp lines across 0 to 360 degrees.
                LineSeries seria = new LineSeries() { Color = OxyColor.Parse(_localizationService.GetResourceString("ZALNORIABlue")), StrokeThickness = 2 };
                LineSeries clampLowSeries = new LineSeries() { Color = OxyColors.Red, StrokeThickness = 1, LineStyle = LineStyle.Dash, CanTrackerInterpolatePoints = false };
                LineSeries clampHighSeries = new LineSeries() { Color = OxyColors.Red, StrokeThickness = 1, LineStyle = LineStyle.Dash, CanTrackerInterpolatePoints = false };

                // For the clamped group, every y is rescaled as 5 + 0.9*y, which maps 0 to 100
                // onto 5 to 95 percent: a point at 50 stays at 50 and one at 10 becomes 14.
                // ViewModel.Points is replaced by the rescaled list.
                if (isDeviceOneStep)
                {
                    List<DataPoint> points = new List<DataPoint>();
                    foreach (DataPoint dp in ViewModel.Points)
                    {
                        points.Add(new DataPoint(dp.X, (5 + 0.9 * dp.Y)));
                    }
                    ViewModel.Points.Clear();
                    ViewModel.Points = points;
                }

                seria.Points.AddRange(ViewModel.Points);
                // Clamp lines use the same 5 + 0.9*y scale as the curve.
                clampLowSeries.Points.Add(new DataPoint(0, 5 + 0.9 * clampLow));
                clampLowSeries.Points.Add(new DataPoint(360, 5 + 0.9 * clampLow));
                clampHighSeries.Points.Add(new DataPoint(0, 5 + 0.9 * clampHigh));
                clampHighSeries.Points.Add(new DataPoint(360, 5 + 0.9 * clampHigh));
                // Series are swapped inside the plot model's SyncRoot lock, which OxyPlot also
                // takes while rendering, so a render never sees a half-filled series list.
                lock (ViewModel.PlotModel.SyncRoot)
                {
                    ViewModel.PlotModel.Series.Clear();
                    // Clamp lines are added only when the device is outside the clamped group and
                    // ClampsVisibility reads "Visible". The main curve is added last so that it is
                    // drawn on top.
                    if (!isDeviceOneStep && ViewModel.ClampsVisibility == "Visible")
                    {
                        ViewModel.PlotModel.Series.Add(clampLowSeries);
                        ViewModel.PlotModel.Series.Add(clampHighSeries);
                    }

                    ViewModel.PlotModel.Series.Add(seria);
                }
                // Passing true makes OxyPlot refresh its data from the series points before
                // redrawing.
                ViewModel.PlotModel.InvalidatePlot(true);
            }));

        }

        /// <summary>
        /// Encodes only the property that changed and stores it as a hex string in every register,
        /// of every memory type, whose name matches. It then reads the last memory type back so the
        /// view model shows the quantized value; for example, SlopeValue 0.5004 is stored as 0200
        /// and comes back as 0.5.
        /// </summary>
        private void WriteValuesToMemoryService(string modifiedProperty)
        {
            int slopeReg = 0;
            int clampHigh = 0;
            int clampLow = 0;
            int offsetReg = 0;

            if (modifiedProperty == "SlopeValue")
            {
                slopeReg = (int)Slope2Reg(ViewModel.SlopeValue);
            }
            else if (modifiedProperty == "ClampLow" || modifiedProperty == "ClampHigh")
            {
                // Clamping stores the low clamp directly and the high clamp as its distance from
                // 100, so ClampHigh 90 is held as 10.
                clampLow = ViewModel.ClampLow;
                clampHigh = 100 - ViewModel.ClampHigh;
            }
            else if (modifiedProperty == "OffsetValue")
            {
                // The offset encoding depends on the current output mode: OutMod 0 uses the signed
                // linear format, and any other value uses the unsigned modulo format.
                offsetReg = 0; 
                if (ViewModel.OutMod == 0)
                {
                    offsetReg = (int)Offset2Reg(ViewModel.OffsetValue, true);  
                }
                else
                {
                    offsetReg = (int)Offset2Reg(ViewModel.OffsetValue, false);  
                }   
            }

            for (int i = 0; i < _boardMemoryService.ReadFileMemoryTypes.Count; i++)
            {
                for (int j = 0; j < _boardMemoryService.ReadFileMemoryTypes[i].Registers.Count; j++)
                {
                    RegisterViewModel typeRegister = _boardMemoryService.ReadFileMemoryTypes[i].Registers.ElementAt(j);
                   
                    if (typeRegister.Name == "Offset" && modifiedProperty == "OffsetValue")
                    {
                        typeRegister.Value = offsetReg.ToString("X4");
                    }
                    else if (typeRegister.Name == "Slope" && modifiedProperty == "SlopeValue")
                    {
                        typeRegister.Value = slopeReg.ToString("X4");
                    }
                    else if (typeRegister.Name == "Cal_mode" && modifiedProperty == "OutMod")
                    {
                        // Cal_mode keeps its other bits, and only bit 12 changes: masking with
                        // 61439 (0xEFFF) clears it for Linear, and OR with 4096 (0x1000) sets it
                        // for Modulo360. The hex text is left-padded with zeros and cut to its
                        // last four digits, so 0x1234 with the bit cleared becomes "0234".
                        string s = "000";
                        if(ViewModel.OutMod == 0)
                            s += Convert.ToString(int.Parse(typeRegister.Value, System.Globalization.NumberStyles.HexNumber) & 61439, 16); //Write Linear
                        else
                            s += Convert.ToString(int.Parse(typeRegister.Value, System.Globalization.NumberStyles.HexNumber) | 4096, 16); //Write Modulo360
                        s = s.Substring(s.Length - 4);
                        typeRegister.Value = s.ToUpper();
                    }
                    else if (typeRegister.Name == "Clamping")
                    {
                        if (modifiedProperty == "ClampHigh" || modifiedProperty == "ClampLow")
                        {
                            // The high distance goes in the upper byte and the low clamp in the
                            // lower byte; ClampLow 10 with ClampHigh 90 gives (10 << 8) | 10,
                            // written as "0A0A".
                            int clampValue = (clampHigh << 8) | clampLow;
                            string sf = "000" + Convert.ToString(clampValue, 16);
                            sf = sf.Substring(sf.Length - 4);
                            typeRegister.Value = sf.ToUpper();
                        }
                    }
                }
            }
            // The read-back runs with _lockValues set, so the property changes it causes do not
            // come back into this method.
            ReadValuesFromMemoryService();
        }

        /// <summary>
        /// Decodes slope, offset, output mode and clamping from the registers of the last memory
        /// type only, holding _lockValues so the assignments are not written back. Clamp controls
        /// are shown only when a Clamping register exists and a device whose name differs from the
        /// listed one is connected; otherwise ApplyClamps is forced off.
        /// </summary>
        private void ReadValuesFromMemoryService()
        {
            _lockValues = true;
            int offsetReg = 0;
            ViewModel.ClampsVisibility = "Collapsed";
            for (int i = 0; i < _boardMemoryService.ReadFileMemoryTypes.Last().Registers.Count; i++)
            {
                RegisterViewModel typeRegister = _boardMemoryService.ReadFileMemoryTypes.Last().Registers.ElementAt(i);

                if (typeRegister.Name == "Offset")
                {
                    // Only the low 14 bits are kept. The offset is decoded after the loop because
                    // its format depends on OutMod, which may be read later in the loop.
                    offsetReg = int.Parse(typeRegister.Value, System.Globalization.NumberStyles.HexNumber) & 0x3FFF;
                }
                else if (typeRegister.Name == "Slope")
                {
                    // Keeps the low 13 bits: 12 magnitude bits plus the sign bit 0x1000, which
                    // Reg2Slope decodes.
                    int slopeReg = int.Parse(typeRegister.Value, System.Globalization.NumberStyles.HexNumber) & 0x1FFF;
                    ViewModel.SlopeValue = Reg2Slope((uint)slopeReg);
                }
                else if (typeRegister.Name == "Cal_mode")
                {
                    // Bit 12 set means Modulo360 (OutMod 1); bit 12 clear means Linear (OutMod 0).
                    if ((int.Parse(typeRegister.Value, System.Globalization.NumberStyles.HexNumber) & 0x1000) > 0) //Modulo360
                        ViewModel.OutMod = 1;
                    else //Linear
                        ViewModel.OutMod = 0;
                }
                else if (typeRegister.Name == "Clamping")
                {
                    // Each clamp field is masked to 6 bits, so 0x0A0A reads back as ClampLow 10
                    // and ClampHigh 100 - 10 = 90.
                    int clampingReg = int.Parse(typeRegister.Value, System.Globalization.NumberStyles.HexNumber);
                    ViewModel.ClampLow = (clampingReg & 0x003F);
                    ViewModel.ClampHigh = 100 - ((clampingReg >> 8) & 0x003F);
                    
                    if(_communicationService.ConnectedDevice != null && _communicationService.ConnectedDevice.Name.ToUpper() != "ZMID5203")
                        ViewModel.ClampsVisibility = "Visible";
                }
            }

            if (ViewModel.OutMod == 0) //Linear
                ViewModel.OffsetValue = Reg2Offset((uint)offsetReg, true);
            else
                ViewModel.OffsetValue = Reg2Offset((uint)offsetReg, false);

            // Setting ApplyClamps here also reaches ViewModel_PropertyChanged, whose ApplyClamps
            // branch ignores _lockValues, so the setting is stored and the curve redrawn.
            if (ViewModel.ClampsVisibility == "Collapsed")
            {
                ViewModel.ApplyClamps = false;
            }
            _lockValues = false;

            
        }

        /// <summary>
        /// BackgroundWorker body for calibration. It switches the plot to the sample layout with
        /// one empty series, then takes up to 200 readings while _runThreads stays true. Each
        /// reading sends DPUHOLD, reads raw register D8, sends DPURUN, and scales 0..65535 to
        /// 0..100 percent, so 32767 plots near 50.
        /// </summary>
        private void readValues(object sender, DoWorkEventArgs e)
        {
            // Set before anything else, so StartCalibration's wait loop sees the worker as
            // running.
            _readingValues = true;
            int counter = 0;

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                setupGraph(true);
                lock (ViewModel.PlotModel.SyncRoot)
                {
                    ViewModel.PlotModel.Series.Clear();
                    ViewModel.PlotModel.Series.Add(new LineSeries() { Color = OxyColor.Parse(_localizationService.GetResourceString("ZALNORIABlue")), StrokeThickness = 2 });

                }
            }));
            while (counter++ < 200 && _runThreads)
            {
                try
                {
                    _zevkitComm.SendCommand("DPUHOLD");
                    uint outputValue = (uint)_zevkitComm.ReadRegister("D8", "uint");
                    _zevkitComm.SendCommand("DPURUN");
                    double output = ((double)outputValue / (double)65535) * (double)100;

                    // Invoke blocks until the point is added, which places samples at x = 1, 2,
                    // ... in order, because counter is incremented in the loop test. A reading
                    // that throws falls into the empty catch, and its x position is skipped.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        (((ViewModel.PlotModel.Series.First() as LineSeries).Points) as List<DataPoint>).Add(new DataPoint(counter, output));
                        ViewModel.PlotModel.InvalidatePlot(true);
                    }));
                }
                catch { }
            }
            // Cleared whether the loop ended by count or by _runThreads, which releases the wait
            // in StartCalibration.
            _readingValues = false;
        }

        /// <summary>
        /// Restores ApplyClamps from user settings and the calibration start and end points from
        /// session settings; this runs before the PropertyChanged handler is attached.
        /// </summary>
        private void restoreLastConfigurationValues()
        {
            ViewModel.ApplyClamps = _manager.Settings.UserSettings.OutputConfigPresenter_ApplyClamps;
            ViewModel.StartPoint = _manager.Settings.SessionSettings.OutputConfigStartPoint;
            ViewModel.EndPoint = _manager.Settings.SessionSettings.OutputConfigEndPoint;
        }

        /// <summary>
        /// Wraps value into the range 0..m by repeated subtraction or addition: for m = 360, 370
        /// becomes 10 and -30 becomes 330. A value exactly equal to m is returned unchanged.
        /// </summary>
        private double Modulo(uint m, double value)
        {
            while (value > m)
            {
                value -= m;
            }
            while (value < 0)
            {
                value += m;
            }
            return value;
        }

        /// <summary>
        /// Two-point calibration. Raw angles sa0 and sa1 are read with the target at the start and
        /// end positions, and the samples taken during the movement give the slope's sign. Slope,
        /// offset and optional clamp registers are then computed so that those angles map to the
        /// StartPoint and EndPoint percentages. Results are written to every memory type, and
        /// endCalibration reloads the view and reports any failure.
        /// </summary>
        private void StartCalibration()
        {
            _loggerService.LogData("Output Config calibration started");

            uint slopeReg;
            double slope;
            double RD = 0;
            uint clampingReg;
            uint offsetReg;
            double offset;
            double temp = 0;
            double t0;
            double t1;
            bool jump = false;
            double clampLow;
            double clampHigh;
            bool paramsOutput = true; //true - output[%]   false - pos0[angleDegrees]
            bool plus;
            bool linear = ViewModel.OutMod == 0 ? true : false;
            bool clamp = ViewModel.ApplyClamps;
            bool readSuccess;
            double sa1;

            t0 = ViewModel.StartPoint;
            t1 = ViewModel.EndPoint;

            _loggerService.LogData("=========================================", null, LogDestination.Calibration);
            _loggerService.LogData("Calibration started. Device: " + _boardMemoryService.ReadFileName, null, LogDestination.Calibration);
            _loggerService.LogData("Selected OutMod: " + (linear ? "Linear" : "Modulo360"), null, LogDestination.Calibration);
            _loggerService.LogData("Desired output at Start position[% " + (paramsOutput ? "output" : "Pos0") + "]: " + ViewModel.StartPoint, null, LogDestination.Calibration);
            _loggerService.LogData("Desired output at End position[% " + (paramsOutput ? "output" : "Pos0") + "]: " + ViewModel.EndPoint, null, LogDestination.Calibration);
            _dialogService.ShowMessageBox(
                "Step 1\nMove the target to the start position and click OK",
                "Calibration", DialogMessageBoxButton.OK);
            // DPURUN is sent after the read but before the success check, so the device is resumed
            // even when the read failed.
            _zevkitComm.SendCommand("DPUHOLD");
            double sa0 = (uint)_zevkitComm.ReadRegister("D8", "uint", out readSuccess);
            _zevkitComm.SendCommand("DPURUN");
            if (!readSuccess)
            {
                endCalibration("Device communication error!");
                return;
            }
            _loggerService.LogData("Spatial angle at start position[RAW]: " + sa0, null, LogDestination.Calibration);
            // Sampling runs on a worker while the second prompt is shown, recording the output
            // during the movement for the polarity check.
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += readValues;
            _runThreads = true;
            backgroundWorker.RunWorkerAsync();

            _dialogService.ShowMessageBox(
                "Step 2\nNow move the target to the end position and click OK", 
                "Calibration", DialogMessageBoxButton.OK);
            // Stops the worker, then spins until it clears _readingValues or a countdown from
            // 99999999 reaches zero, so the end reading below does not overlap a worker reading.
            _runThreads = false;
            int timeout = 99999999;
            while (true)
            {
                if (!_readingValues) break;
                if (--timeout == 0) break;
            }
            // Any exception from the hold or the read counts as a failed read; DPURUN is still
            // sent afterwards.
            try
            {
                _zevkitComm.SendCommand("DPUHOLD");
                sa1 = (uint)_zevkitComm.ReadRegister("D8", "uint", out readSuccess);
            }
            catch
            {
                sa1 = 0;
                readSuccess = false;
            }
            _zevkitComm.SendCommand("DPURUN");
            if (!readSuccess)
            {
                endCalibration("Device communication error!");
                return;
            }
            _loggerService.LogData("Spatial angle at end position[RAW]: " + sa1, null, LogDestination.Calibration);
            
            // Rank correlation of the sampled output against sample order. When its square is at
            // least 0.5, its sign sets the polarity; otherwise the user is asked whether the slope
            // was negative.
            double correlation = getCoeff((ViewModel.PlotModel.Series.First() as LineSeries).Points);
            if ((correlation * correlation) < 0.5)
            {
                if (_dialogService.ShowMessageBox("Was the original slope shown during the calibration movement negative?", "Calibration", DialogMessageBoxButton.YesNo) == DialogMessageBoxResult.Yes)
                {
                    plus = false;
                }
                else
                {
                    plus = true;
                }
                _loggerService.LogData("Spatial Angle slope polarity: " + (plus ? "Positive" : "Negative") + " (selected by user)", null, LogDestination.Calibration);
            }
            else
            {
                if (correlation < 0)
                {
                    plus = false;
                }
                else
                {
                    plus = true;
                }
                _loggerService.LogData("Spatial Angle slope polarity: " + (plus ? "Positive" : "Negative") + " (automatically calculated)", null, LogDestination.Calibration);
            }
                
            // paramsOutput is fixed to true, so the targets are rescaled from the device's allowed
            // range to 0..100. With StartPointMin 0 and EndPointMax 100, k is 1, and t0 and t1
            // equal StartPoint and EndPoint.
            if (paramsOutput)
            {
                double k = 100 / (ViewModel.EndPointMax - ViewModel.StartPointMin);
                t0 = k * (ViewModel.StartPoint - ViewModel.StartPointMin);
                t1 = k * (ViewModel.EndPoint - ViewModel.StartPointMin);
            }
            else
            {
                t0 = ViewModel.StartPoint;
                t1 = ViewModel.EndPoint;
            }
            
            // Keeps t0 below t1 by swapping the targets and the raw angles and inverting the
            // polarity. Equal targets end calibration, because the slope would be zero.
            if (t0 > t1)
            {
                temp = t0;
                t0 = t1;
                t1 = temp;
                temp = sa0;
                sa0 = sa1;
                sa1 = temp;
                plus = !plus;
            }
            else if(t0 == t1)
            {
                endCalibration("The calibration is impossible! \n Start Point % can't be equal to End Point %.");
                return;
            }


            // A raw angle that moved against the chosen polarity is taken as a wrap of the 16-bit
            // reading: sa1 is shifted by 65535 and jump is set. For example, sa0 60000 and sa1
            // 5000 with positive polarity give sa1 = 70535.
            if (sa0 > sa1 && plus == true)
            {
                jump = true;
                sa1 = sa1 + 65535;
            }
            else if (sa0 < sa1 && plus == false)
            {
                jump = true;
                sa1 = sa1 - 65535;
            }

            // Slope in output per turn is the target span, in 1/65536 steps, divided by the raw
            // span. With t0 0, t1 50, sa0 0 and sa1 32768, RD = 0.5 * 65536 / 32768 = 1.0, which
            // encodes as 0x0400.
            RD = (t1 - t0) / 100 * 65536 / (sa1 - sa0);

            _loggerService.LogData("Calculated slope: " + RD, null, LogDestination.Calibration);

            slopeReg = Slope2Reg(RD);
            // Decoding the register gives the quantized slope, which the feasibility checks below
            // use.
            slope = Reg2Slope(slopeReg);

            _loggerService.LogData("Best fit register value for slope: " + slope + " - 0x" + slopeReg.ToString("X4"), null, LogDestination.Calibration);

            // The magnitude must fit the 12 bits that Reg2Slope decodes, so an |RD| of 4 or more
            // (4096 steps of 1/1024) fails.
            if (slopeReg < 0 || slopeReg > 8191 || Math.Floor(Math.Abs(RD) / 0.0009765625) > 4095)
            {
                _loggerService.LogData("The calculated slope is not in range (0x0000 to 0x1FFF)!", null, LogDestination.Calibration);
                endCalibration("Calibration Failed!\nThe calculated slope " + slopeReg.ToString("X4") + " is not in the available range 0x0000 to 0x1FFF");
                return;
            }


            // Linear mode cannot follow a wrap (jump), and Modulo360 cannot reach a target above
            // |slope|*100 percent, the sawtooth peak. When one mode fails, the user may switch to
            // the other; when both fail, calibration ends.
            if (linear) //Linear Out_Mod
            {
                if (jump)
                {
                    _loggerService.LogData("Jump in Spatial Angle with Out_Mod Linear detected", null, LogDestination.Calibration);
                    if (t1 > (Math.Abs(slope) * 100))
                    {
                        _loggerService.LogData("Unreachable high point with Out_Mod Modulo360 detected", null, LogDestination.Calibration);
                        _loggerService.LogData("Impossible calibration with both Out_Mod types", null, LogDestination.Calibration);
                        endCalibration("Impossible calibration with both Out_Mod types");
                        return;
                    }

                    if (_dialogService.ShowMessageBox("The calibration is not possible with Out_Mod: Linear \n Would you like to switch to Out_Mod: Modulo 360 and continue the calibration?", "Calibration", DialogMessageBoxButton.YesNo) == DialogMessageBoxResult.Yes)
                    {
                        linear = false;
                        _loggerService.LogData("Impossible calibration with Out_Mod: Linear. Out_Mod changed to Modulo360", null, LogDestination.Calibration);
                    }
                    else
                    {
                        _loggerService.LogData("Impossible calibration with Out_Mod: Linear. Calibration cancelled", null, LogDestination.Calibration);
                        endCalibration("Calibration cancelled");
                        return;
                    }
                }
            }
            else //Modulo 360 Out_Mod
            {
                if (t1 > (Math.Abs(slope) * 100))
                {
                    _loggerService.LogData("Unreachable high point with Out_Mod Modulo360 detected", null, LogDestination.Calibration);
                    if (jump)
                    {
                        _loggerService.LogData("Jump in Spatial Angle with Out_Mod Linear detected", null, LogDestination.Calibration);
                        _loggerService.LogData("Impossible calibration with both Out_Mod types", null, LogDestination.Calibration);
                        endCalibration("Impossible calibration with both Out_Mod types");
                        return;
                    }
                    
                    if (_dialogService.ShowMessageBox("The calibration is not possible with Out_Mod: Modulo360 \n Would you like to switch to Out_Mod: Linear and continue the calibration?", "Calibration", DialogMessageBoxButton.YesNo) == DialogMessageBoxResult.Yes)
                    {
                        linear = true;
                        _loggerService.LogData("Impossible calibration with Out_Mod: Modulo360. Out_Mod changed to Linear", null, LogDestination.Calibration);
                    }
                    else
                    {
                        _loggerService.LogData("Impossible calibration with Out_Mod: Modulo360. Calibration cancelled", null, LogDestination.Calibration);
                        endCalibration("Calibration cancelled");
                        return;
                    }
                }
            }

            if (linear)
            {
                // The offset is the angle, in degrees, of the raw reading where the output would
                // be 0: the start raw angle minus the raw distance covered between 0 and t0. With
                // sa0 16384 and t0 0 it is 90 degrees, which the linear format encodes as 0x2200.
                offset = ((sa0 - (t0 / (100) * 65536) / RD) / 65536) * 360;
                _loggerService.LogData("Calculated offset: " + offset, null, LogDestination.Calibration);
                offsetReg = Offset2Reg(offset, linear);
                double offsetTest = Reg2Offset(offsetReg,linear);
                _loggerService.LogData("Best fit register value for offset: " + offsetTest + " - 0x" + offsetReg.ToString("X4"), null, LogDestination.Calibration);
                // Registers above 0x3FFF, beyond the 14 bits kept when reading, end calibration.
                if (offsetReg < 0x0000 | offsetReg > 0x3FFF)
                {
                    _loggerService.LogData("The calculated offset is not in range (0x0000 to 0x3FFF)!", null, LogDestination.Calibration);
                    endCalibration("Calibration Failed!\nThe calculated offset " + offsetReg.ToString("X4") + " is not in the available range 0x0000 to 0x3FFF");
                    return;
                }
            }
            else
            {
                // Modulo360 wraps the same offset into 0..360 and mirrors it for negative
                // polarity; 180 degrees encodes as 180 / 0.02197265625 = 8192, which is 0x2000.
                offset = Modulo(360, (((sa0 - (t0 / (100) * 65536) / RD) / 65536) * 360));
                if (!plus)
                {
                    offset = 360 - offset;
                }
                _loggerService.LogData("Calculated offset: " + offset, null, LogDestination.Calibration);
                offsetReg = Offset2Reg(offset, linear);
                double offsetTest = Reg2Offset(offsetReg, linear);
                _loggerService.LogData("Best fit register value for offset: " + offsetTest + " - 0x" + offsetReg.ToString("X4"), null, LogDestination.Calibration);
                if (offsetReg < 0x0000 | offsetReg > 0x3FFF)
                {
                    _loggerService.LogData("The calculated offset is not in range (0x0000 to 0x3FFF)!", null, LogDestination.Calibration);
                    endCalibration("Calibration Failed!\nThe calculated offset " + offsetReg.ToString("X4") + " is not in the available range 0x0000 to 0x3FFF");
                    return;
                }
            }


            if (clamp)
            {
                // Clamp bounds round outward from the targets, so t0 10.2 and t1 89.6 give 10 and
                // 90. Rounding to four places first stops float noise such as 10.00000001 from
                // ceiling to 11. Low is capped at 63 and high floored at 37, so both 6-bit fields
                // fit the 0x3F masks used when reading.
                uint tClampLow = (uint)Math.Floor(Math.Round(t0, 4));
                uint tClampHigh = (uint)Math.Ceiling(Math.Round(t1, 4));

                if (tClampLow > 63)
                {
                    tClampLow = 63;
                }

                if (tClampHigh < 37)
                {
                    tClampHigh = 37;
                }

                if (paramsOutput)
                {
                    // The logged clamp levels use the 5 + 0.9*y display scale, so a low bound of
                    // 10 is reported as 14 percent.
                    clampLow = 0.9 * tClampLow + 5;
                    clampHigh = 0.9 * tClampHigh + 5;
                }
                else
                {
                    clampLow = tClampLow;
                    clampHigh = tClampHigh;
                }
                _loggerService.LogData("Clamp low: " + clampLow + "%" + (paramsOutput ? " of output" : "of pos0") + " - closest available", null, LogDestination.Calibration);
                _loggerService.LogData("Clamp high: " + clampHigh + "%" + (paramsOutput ? " of output" : "of pos0") + " - closest available", null, LogDestination.Calibration);
                // Uses the same layout as WriteValuesToMemoryService: the high clamp's distance
                // from 100 in the upper byte and the low clamp in the lower byte.
                clampingReg = (((100 - tClampHigh) << 8) | tClampLow);
                _loggerService.LogData("Clamp register: 0x" + clampingReg.ToString("X4"), null, LogDestination.Calibration);
            }
            else
            {
                _loggerService.LogData("No clamping selected", null, LogDestination.Calibration);
                // A zero register reads back as ClampLow 0 and ClampHigh 100.
                clampingReg = 0;
            }

            //Assign new values to Memory service
            for (int i = 0; i < _boardMemoryService.ReadFileMemoryTypes.Count; i++)
            {
                // Unlike the editing path, every computed register is written here, in each memory
                // type that holds it. Cal_mode's bit 12 follows the final mode, which may differ
                // from OutMod if the user switched modes.
                for (int j = 0; j < _boardMemoryService.ReadFileMemoryTypes[i].Registers.Count; j++)
                {
                    RegisterViewModel typeRegister = _boardMemoryService.ReadFileMemoryTypes[i].Registers.ElementAt(j);
                    if (typeRegister.Name == "Offset")
                    {
                        typeRegister.Value = offsetReg.ToString("X4");
                    }
                    else if (typeRegister.Name == "Slope")
                    {
                        typeRegister.Value = slopeReg.ToString("X4");
                    }
                    else if (typeRegister.Name == "Clamping")
                    {
                        typeRegister.Value = clampingReg.ToString("X4");
                    }
                    else if (typeRegister.Name == "Cal_mode")
                    {
                        string s = "000";
                        if (linear)
                            s += Convert.ToString(int.Parse(typeRegister.Value, System.Globalization.NumberStyles.HexNumber) & 61439, 16);
                        else
                            s += Convert.ToString(int.Parse(typeRegister.Value, System.Globalization.NumberStyles.HexNumber) | 4096, 16);
                        s = s.Substring(s.Length - 4);
                        typeRegister.Value = s.ToUpper();
                    }
                }
            }

            //Check if Interpolation is Post-Calibration and clear the registers
            try
            {
                // When the single-bit field at bit 8 of the register at address 9 in the first
                // memory type equals 1, addresses 3 to 7 are zeroed in the first two memory types.
                // A missing register or bit, or fewer than two memory types, throws into the catch
                // and skips this step.
                if (_boardMemoryService.ReadFileMemoryTypes[0].Registers.First(r => r.Address == 9).RegisterBits.First(b => (b.StartBit == "0x08") && (b.EndBit == "0x08")).Value == 1)
                {
                    for (int i = 3; i < 8; i++)
                    {
                        _boardMemoryService.ReadFileMemoryTypes[0].Registers.First(r => r.Address == i).Value = "0x0000";
                        _boardMemoryService.ReadFileMemoryTypes[1].Registers.First(r => r.Address == i).Value = "0x0000";
                    }

                    _loggerService.LogData("Linear interpolation is post-calibration. Interpolation values cleared.", null, LogDestination.Calibration);
                }
            }
            catch
            {
                //Linear interpolation is not part of data structure, this is not a problem
            }

            //End calibration and reload data
            endCalibration("");
        }

        /// <summary>
        /// Common exit for calibration: reloads the registers into the view model, restores the
        /// angle plot that readValues replaced, redraws, then reports. An empty error string means
        /// success and asks the user to save to EEPROM; any other text is shown as the error.
        /// </summary>
        private void endCalibration(string error)
        {
            ReadValuesFromMemoryService();
            setupGraph(false);
            drawSeries();

            if (error != "")
            {
                _dialogService.ShowMessageBox(error, "Calibration error", DialogMessageBoxButton.OK);
                _loggerService.LogData("Calibration cancelled", null, LogDestination.Calibration);
                _loggerService.LogData("=========================================", null, LogDestination.Calibration);
                _loggerService.LogData("Output Config calibration failed");

            }
            else
            {
                _loggerService.LogData("Calibration complete!", null, LogDestination.Calibration);
                _loggerService.LogData("=========================================", null, LogDestination.Calibration);
                _dialogService.ShowMessageBox("Calibration complete!\nUse the Write EEPROM function button to save the configuration to the device", "Calibration complete", DialogMessageBoxButton.OK);
                _loggerService.LogData("Output Config calibration complete");
            }
        }

        #region Helper Methods

        /// <summary>
        /// For each sample i, count starts at n and drops once for every other sample with a lower
        /// Y, giving its rank from the top, which is compared with n - i. Strictly rising samples
        /// give t = 0 and a result of 1, strictly falling ones give -1, and equal Y values share a
        /// rank. An empty list returns 0; with one sample the denominator is zero and the result is
        /// NaN.
        /// </summary>
        private double getCoeff(List<DataPoint> points) //Spearman’s Rank Correlation Coefficient
        {
            double tmp = 0;
            int count = 0;
            int n = points.Count;
            double t = 0;
            if (n > 0)
            {
                for (int i = 0; i < n; i++)
                {
                    count = n;
                    for (int j = 0; j < n; j++)
                    {
                        if (i != j)
                        {
                            if (points[i].Y > points[j].Y)
                            {
                                count--;
                            }
                        }

                    }

                    t = t + (count - (n - i)) * (count - (n - i));
                }
                tmp = 1 - ((6 * t) / (n * (n * n - 1)));
            }
            return tmp;
        }

        /// <summary>
        /// Stores the magnitude in steps of 1/1024 (0.0009765625), with bit 12 as the sign: -0.5
        /// becomes 512 | 0x1000 = 0x1200. Magnitudes of 4096 steps or more reach bit 12, which
        /// StartCalibration rejects.
        /// </summary>
        private uint Slope2Reg(double slope)
        {
            uint slopeReg = (uint)Math.Floor(Math.Abs(slope) / 0.0009765625);   //0.09765625 is 1
            if (slope < 0)
            {
                slopeReg = slopeReg | 4096; //0x1000
            }
            return slopeReg;
        }

        /// <summary>
        /// Inverse of Slope2Reg: 0x1200 gives 512 / 1024 = 0.5, negated because bit 12 is set.
        /// </summary>
        private double Reg2Slope(uint slopeReg)
        {
            uint regB = (slopeReg & 4095); //0xFFF
            uint regA = (slopeReg & 4096); //0x1000
            return regB * 0.0009765625 * (regA > 0 ? -1 : 1);   //0.09765625 is 1
        }

        /// <summary>
        /// Linear offsets are stored as their distance from 180 degrees in steps of 0.17578125,
        /// with bit 13 marking values below 180, so 90 becomes 512 | 0x2000 = 0x2200. Modulo
        /// offsets are plain steps of 0.02197265625 degrees, 16384 per turn, rounded down.
        /// </summary>
        private uint Offset2Reg(double offset, bool outModLinear)
        {
            uint offsetReg = 0;
            if (outModLinear)
            {
                offsetReg = (uint)Math.Floor(Math.Abs(offset - 180) / 0.17578125);
                if (offset < 180)
                {
                    offsetReg = offsetReg | 8192; //0x2000
                }
            }
            else
            {
                offsetReg = (uint)Math.Floor(offset / 0.02197265625);  //0.00274658203 is 0.125
            }

            return offsetReg;
        }

        /// <summary>
        /// Inverse of Offset2Reg: linear 0x2200 gives -512 * 0.17578125 + 180 = 90, and modulo
        /// 0x2000 gives 8192 * 0.02197265625 = 180.
        /// </summary>
        private double Reg2Offset(uint offsetReg, bool outModLinear)
        {
            double output = 0;

            if (outModLinear)
            {
                long regB = (offsetReg & 8191); //0x1FFF
                int regA;
                if ((offsetReg & 8192) > 0) regA = -1; else regA = 1; //0x2000
                output = regB*regA* 0.17578125 + 180;
            }
            else
            {
                output = offsetReg * 0.02197265625;   //0.00274658203 is 0.125
            }

            return output;
        }
        #endregion

        /// <summary>
        /// Undoes every subscription made in the constructor, so the disposed presenter receives no
        /// further events or view model changes.
        /// </summary>
        protected override void Clean()
        {
            _eventAggregator.GetEvent<ReadClickEvent>().Unsubscribe(MemoryReadEventHandler);
            _eventAggregator.GetEvent<ChangeViewEvent>().Unsubscribe(CallibrationTabChangedEventHandler);
            _eventAggregator.GetEvent<CommunicationBusyEvent>().Unsubscribe(CommunicationBusyEventHandler);
            _eventAggregator.GetEvent<ActiveDevicesChangedEvent>().Unsubscribe(ActiveDevicesChangedEventHandler);
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }
    }
}
