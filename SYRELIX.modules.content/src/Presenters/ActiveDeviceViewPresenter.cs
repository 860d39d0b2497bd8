/*
 * Presents the list of attached communication boards and a panel of colored diagnostic indicators
 * for a connected device. Device discovery runs through RefreshActiveDeviceList, which reconciles
 * the service's current device set with the view model list through Add and Remove, both
 * marshalled onto the UI dispatcher. Diagnostics come from two sources: a BackgroundWorker that
 * polls four status registers in rotation and repaints them through ProgressChanged, and one-shot
 * reads triggered by the refresh path. A three-second one-shot timer grays the indicators when no
 * new read follows. Connect, disconnect, measurement and monitoring messages arrive through the
 * event aggregator, and shared strings on the communication state (Task, BtnState,
 * DiagMonitoringState) carry requests and status to and from other components.
 */
namespace SYRELIX.modules.content.Presenters
{
    #region References

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Media;
    using domain;
    using EVKComLIB;
    using infrastructure;
    using SYRELIX.infrastructure.Interfaces;
    using infrastructure.wpf;
    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.Events;
    using services.Enums;
    using services.Events;
    using services.Interfaces;
    using ViewModels;
    using Views.Interfaces;

    #endregion

    /// <summary>
    ///     The <see cref="ActiveDeviceViewPresenter" /> class.
    /// </summary>
    public class ActiveDeviceViewPresenter : PresenterDisposibleBase<IActiveDeviceView, ActiveDeviceViewModel>
    {
        #region Fields

        private readonly ICommunicationService _communicationService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;
        private readonly IBoardMemoryService _boardMemoryService;
        private readonly IDialogService _dialogService;
        private readonly IManager _manager;
        private readonly IZEvkitComm _zEvkitComm;
        private readonly EVKComLIB.EVKComm _eVKComm;
        private readonly ICommunicationState _communicationState;
        private readonly IMessageService _messageService;
        /// <summary>
        /// Polls the diagnostic registers while connected. It is configured at the end of the
        /// constructor to report progress and accept cancellation. It is started only from
        /// HandleBackgroundMonitoringEvents and cancelled from there or from SetConnectProperty.
        /// </summary>
        private readonly BackgroundWorker ReportDiagnostics;
        /// <summary>
        /// Toggled by the SetIndicatorOnAGC and SetIndicatorOffAGC subscriptions, and read by
        /// AGCIndexUpdater to choose which gain/offset event to publish.
        /// </summary>
        bool isAGCOn;
        private int previousSelectedIndex;
        /// <summary>
        /// Counts device list refreshes that ran outside a firmware update. Add only offers to
        /// switch to a newly detected board once this exceeds one, so the first enumeration never
        /// prompts.
        /// </summary>
        private int numberOfRefreshes;
        /// <summary>
        /// Set by RefreshList and cleared at the end of a RefreshActiveDeviceList run. While it is
        /// true, Add suppresses the new-board prompt, which covers both the startup refresh and a
        /// manual refresh.
        /// </summary>
        private bool refreshButtonPressed;
        private List<uint> interuptStatus1 = new List<uint>();
        private List<uint> interuptStatus2 = new List<uint>();
        private List<uint> interuptStatus3 = new List<uint>();
        private List<uint> dbistSts = new List<uint>();
        /// <summary>
        /// One-shot timer whose callback grays the diagnostic indicators. It is created disarmed,
        /// armed for three seconds by resetDiagTimer, and disarmed again by monitoring messages and
        /// by the measurement Stopping message.
        /// </summary>
        private System.Threading.Timer diagTimer;
        /// <summary>
        /// Holds the latest value of each diagnostic register, in the order interrupt status 1, 2,
        /// 3 and DBIST status. The worker stores a value only when its read returned status 0,
        /// while RefreshDiagnostics stores whatever the read returned. The same array instance is
        /// passed as progress state to the UI handler.
        /// </summary>
        private uint[] listOfValues = new uint[4];
        /// <summary>
        /// Gate for the reset-diagnostics button. HandleResetDiagnostics clears it before starting
        /// a reset and ResetDiagnostics sets it again, so further clicks are ignored while a reset
        /// is pending.
        /// </summary>
        private bool _isResetDiagFinished = true;
        /// <summary>
        /// Register addresses on target 2 for the four indicator groups. Their values land in
        /// listOfValues positions 0 to 3 in this order.
        /// </summary>
        private uint interuptStatus1Address = 107;
        private uint interuptStatus2Address = 108;
        private uint interuptStatus3Address = 109;
        private uint dbistStsAddress = 121;
        /// <summary>
        /// When this is false, an "enable" monitoring message never starts the background worker.
        /// </summary>
        private bool useAsync = true;
        private Dictionary<uint, uint> diagnosticAddressValue = new Dictionary<uint, uint>(); // dictionary for keeping address and value

        /// <summary>
        /// These exact brush instances are compared by reference in obsoleteDiags. Indicators must
        /// therefore be assigned these fields, not new brushes of the same color, or the graying
        /// step would treat a green indicator as an alarm.
        /// </summary>
        private SolidColorBrush redBrush = new SolidColorBrush(Colors.Red);
        private SolidColorBrush lightGrayBrush = new SolidColorBrush(Colors.LightGray);
        private SolidColorBrush greenBrush = new SolidColorBrush(Colors.Green);
        private SolidColorBrush darkGrayBrush = new SolidColorBrush(Colors.DarkGray);
        /// <summary>
        /// Selects the color pair in the Update methods. With analog I2C active and this flag
        /// false, bits are drawn in light and dark gray instead of green and red. Every path that
        /// brings in fresh register values sets it to true first.
        /// </summary>
        bool diagFresh = true;

        #endregion

        #region Constructors
        /// <summary>
        /// Wires the view model commands, the event subscriptions and the diagnostics worker. It
        /// reads Application.Current.MainWindow during construction to hook ContentRendered, so the
        /// main window must already exist when the presenter is built.
        /// </summary>
        public ActiveDeviceViewPresenter(IActiveDeviceView view, 
            ICommunicationService communicationService,
            IEventAggregator eventAggregator, 
            ILocalizationService localizationService, 
            IBoardMemoryService boardMemoryService,
            IDialogService dialogService,
            ICommunicationState communicationState,
            IManager manager,
            IZEvkitComm zEvkitComm,
            EVKComLIB.EVKComm eVKComm,
            IMessageService messageService
            ) : base(view)
        {
            Watcher.AssertNotNull(() => communicationService);
            Watcher.AssertNotNull(() => eventAggregator);
            Watcher.AssertNotNull(() => localizationService);
            Watcher.AssertNotNull(() => boardMemoryService);
            Watcher.AssertNotNull(() => dialogService);
            Watcher.AssertNotNull(() => zEvkitComm);

            _localizationService = localizationService;
            _communicationService = communicationService;
            _eventAggregator = eventAggregator;
            _boardMemoryService = boardMemoryService;
            _dialogService = dialogService;
            _manager = manager;
            _zEvkitComm = zEvkitComm;
            _eVKComm = eVKComm;
            _communicationState = communicationState;
            _messageService = messageService;


            // The timer is created with both due time and period set to Infinite, so it stays
            // silent until resetDiagTimer arms it. The AutoResetEvent is only passed through as
            // the callback state.
            AutoResetEvent autoEvent = new AutoResetEvent(false);
            diagTimer = new System.Threading.Timer(obsoleteDiags, autoEvent, Timeout.Infinite, Timeout.Infinite);

            // Initialize relay commands
            DelegateCommand<object> refreshCommand = new DelegateCommand<object>(this.RefreshList);
            // RefreshCommand forwards its command parameter to RefreshList, where the exact text
            // sent by the refresh button also clears the bootloader busy flag.
            ViewModel.RefreshCommand = refreshCommand;

            DelegateCommand calibrationWizardCommand = new DelegateCommand(this.OpenCalibrationWizard);
            ViewModel.CalibrationWizardCommand = calibrationWizardCommand;

            DelegateCommand resetDiagnosticsCommand = new DelegateCommand(this.HandleResetDiagnostics);
            ViewModel.ResetDiagnosticsCommand = resetDiagnosticsCommand;

            DelegateCommand RefreshDiagnosticsCommand = new DelegateCommand(this.HandleRefreshDiagnistics);
            ViewModel.RefreshDiagnosticsCommand = RefreshDiagnosticsCommand;

            // Initialize eventHandler
            ViewModel.PropertyChanged += ViewModelOnPropertyChanged;
            // Runs the first device enumeration once the main window has rendered.
            Application.Current.MainWindow.ContentRendered += new EventHandler(HandleRefreshActiveDevices);
            // ConnectEvent is subscribed here rather than in SubscribeAll, so Clean never removes
            // it. DisconnectEvent, which also reaches SetConnectProperty, is re-subscribed on
            // every connect and disconnect.
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(SetConnectProperty);

            // Subscribing to event
            SubscribeAll();

            // initialize and config the Diagnostics grid Background worker
            ReportDiagnostics = new BackgroundWorker();
            // BackgroundWorker raises ProgressChanged and RunWorkerCompleted on the context that
            // called RunWorkerAsync, which lets those handlers touch the view model when the
            // worker is started from the UI thread. ReportProgress in DoWork needs
            // WorkerReportsProgress set, and the CancelAsync calls need WorkerSupportsCancellation
            // set.
            ReportDiagnostics.DoWork += ReportDiagnostics_DoWork;
            ReportDiagnostics.RunWorkerCompleted += ReportDiagnostics_DoWorkCompleted;
            ReportDiagnostics.ProgressChanged += ReportDiagnostics_ProgressChanged;
            ReportDiagnostics.WorkerReportsProgress = true;
            ReportDiagnostics.WorkerSupportsCancellation = true;

        }

        #endregion

        #region Private Methods

        /// <summary>
        /// ContentRendered handler. It ignores its arguments and refreshes with no command
        /// parameter.
        /// </summary>
        private void HandleRefreshActiveDevices(object sender, System.EventArgs e)
        {
            RefreshList();
        }

        /// <summary>
        /// Handles BackgroundMonitoringEvent payloads: "enable" starts polling and any other string
        /// stops it. Both branches first disarm the gray-out timer, so a pending gray-out cannot
        /// overwrite values the worker is about to repaint.
        /// </summary>
        private void HandleBackgroundMonitoringEvents(string obj)
        {
            if (obj == "enable")
            {
                Console.WriteLine("ADVP(HandleBackgroundMonitoringEvents): enable");
                diagTimer.Change(Timeout.Infinite, Timeout.Infinite);
                diagFresh = true;
                ViewModel.DiagMonitoringEnable = true;
                // Gives a worker that was just cancelled time to leave its loop, so that IsBusy is
                // false and it can be restarted. If it is still busy, the state is only reported
                // as Running and no second run is started.
                Thread.Sleep(100); // wait for BW thread to finish
                if (!ReportDiagnostics.IsBusy) {
                    // No polling starts while the calibration wizard is open;
                    // OpenCalibrationWizard sets that flag before it disables monitoring.
                    if (useAsync && !_communicationService.CalibrationWizardIsOpen)
                        ReportDiagnostics.RunWorkerAsync(); //Start the Diagnostic Monitoring 
                }
                else
                {
                    _communicationState.DiagMonitoringState = "Running";
                }
            }
            else
            {
                Console.WriteLine("ADVP(HandleBackgroundMonitoringEvents): disable");
                diagTimer.Change(Timeout.Infinite, Timeout.Infinite);
                ViewModel.DiagMonitoringEnable = false;
                // A running worker stops at its next cancellation check, and
                // ReportDiagnostics_DoWorkCompleted then reports Stopped. An idle worker is
                // reported Stopped right here.
                if (ReportDiagnostics.IsBusy)
                {
                    ReportDiagnostics.CancelAsync();
                }
                else
                {
                    _communicationState.DiagMonitoringState = "Stopped";
                }
            }

        }

        /// <summary>
        /// Handles MeasurementsChangeState strings; unrecognised values do nothing. RefreshDiag and
        /// ResetDiag run RefreshDiagnostics and ResetDiagnostics, the two routines that also set
        /// BtnState to Finished.
        /// </summary>
        private void HandleMeasChangeState(string obj)
        {
            if (obj == "Starting")
            {
                ViewModel.MeasurementNotRunning = false;
                Console.WriteLine("ADVP(HandleMeasChangeState): Starting");
                // check if datapath / analogI2C
                if (_zEvkitComm.GetIsAnalogI2c() || _zEvkitComm.GetIs4Wire())
                {
                    // Manual refresh and the three-second graying apply only in analog I2C or
                    // 4-wire mode. The timer is armed here so the indicators gray out if no
                    // refresh follows.
                    ViewModel.RefreshDiagnosticVisibility = true;
                    resetDiagTimer();
                }
                else
                    ViewModel.RefreshDiagnosticVisibility = false;

                ViewModel.DiagnosticVisibility = true;
            }
            else if (obj == "Stopping")
            {
                // Disarms the timer first so that a pending gray-out does not fire after
                // measurements stop.
                diagTimer.Change(Timeout.Infinite, Timeout.Infinite);
                Console.WriteLine("ADVP(HandleMeasChangeState): Stopping");
                ViewModel.DiagnosticVisibility = true;
                ViewModel.MeasurementNotRunning = true;
                ViewModel.RefreshDiagnosticVisibility = false;
            }
            else if (obj == "RefreshDiag")
            {
                Console.WriteLine("ADVP(HandleMeasChangeState): RefreshDiag");
                RefreshDiagnostics();
            }
            else if (obj == "ResetDiag")
            {
                Console.WriteLine("ADVP(HandleMeasChangeState): ResetDiag");
                ResetDiagnostics();
            }
        }


        /// <summary>
        /// Writes 0x07FF (bits 0 to 10 set) to registers 104 and 105, and 3 (bits 0 and 1 set) to
        /// register 106, all on target 2. With btnCall left true it also reports BtnState Finished;
        /// SetConnectProperty passes false so a reset on connect signals no button result. It
        /// always reopens the reset gate.
        /// </summary>
        private void ResetDiagnostics(bool btnCall = true)
        {
            _zEvkitComm.WriteRegister(2, 104, 0x07FF);
            _zEvkitComm.WriteRegister(2, 105, 0x07FF);
            _zEvkitComm.WriteRegister(2, 106, 3);
            if (btnCall)
              _communicationState.BtnState = "Finished";
            _isResetDiagFinished = true;

        }


        /// <summary>
        /// Does nothing unless no earlier reset is pending, and closes the gate before any work
        /// starts. When connected, in analog I2C mode and with ReadingNotInCMDModeFinished false,
        /// it queues the reset through the Task string. When ReadingNotInCMDModeFinished is true,
        /// it resets directly.
        /// </summary>
        private void HandleResetDiagnostics()
        {
            if (_communicationService.IsConnected && !_communicationState.ReadingNotInCMDModeFinished && _zEvkitComm.GetIsAnalogI2c() && _isResetDiagFinished)
            {
                _isResetDiagFinished = false;
                _communicationState.Task = "ButtonTask.ResetDiag";
            }
            else if(_communicationState.ReadingNotInCMDModeFinished && _isResetDiagFinished)
            {
                _isResetDiagFinished = false;
                ResetDiagnostics();
            }
        }

        /// <summary>
        /// Arms the one-shot timer for 3000 ms with no period. Calling it again before it fires
        /// pushes the gray-out back another three seconds.
        /// </summary>
        private void resetDiagTimer()
        {
            diagTimer.Change(3000, Timeout.Infinite);
        }

        /// <summary>
        /// Reads all four diagnostic registers in one pass and repaints each group whose read
        /// returned status 0; a group whose read failed keeps its colors. The timer is armed first,
        /// so the fresh colors turn gray three seconds later unless another read rearms it.
        /// </summary>
        private void RefreshDiagnostics()
        {
            diagFresh = true;
            resetDiagTimer();
            int localStatus;
            listOfValues[0] = _zEvkitComm.ReadRegister(2, interuptStatus1Address, out localStatus);
            if (localStatus == 0)
                UpdateIrstate1Bits(listOfValues[0]);
            listOfValues[1] = _zEvkitComm.ReadRegister(2, interuptStatus2Address, out localStatus);
            if (localStatus == 0)
                UpdateIrstate2Bits(listOfValues[1]);
            listOfValues[2] = _zEvkitComm.ReadRegister(2, interuptStatus3Address, out localStatus);
            if (localStatus == 0)
                UpdateIrstate3Bits(listOfValues[2]);
            listOfValues[3] = _zEvkitComm.ReadRegister(2, dbistStsAddress, out localStatus);
            if (localStatus == 0)
                UpdateDbistSts(listOfValues[3]);
            _communicationState.BtnState = "Finished";
        }

        /// <summary>
        /// While connected, only queues the refresh through the Task string; the register reads
        /// happen when RefreshDiagnostics runs.
        /// </summary>
        private void HandleRefreshDiagnistics()
        {
            if (_communicationService.IsConnected)
            {
                _communicationState.Task = "ButtonTask.RefreshDiag";
            }
        }

        /// <summary>
        /// Entry point for the refresh command, the first render and firmware-update completion.
        /// Only the exact string "Refresh button pressed" clears the bootloader busy flag; a null
        /// or other parameter does not. When disconnected, every entry is removed and the service
        /// forgets its devices before the list is rebuilt.
        /// </summary>
        private void RefreshList(object commandParameter = null)
        {
            
            if ((commandParameter as string) == "Refresh button pressed")
                _communicationService.BootloaderIsBusy = false;
            
            refreshButtonPressed = true;
            if (!_communicationService.IsConnected)
            {
                // ToList copies the entries because Remove changes ActiveDevices while the loop
                // runs.
                foreach (DeviceViewModel device in ViewModel.ActiveDevices.ToList())
                    Remove(device);
                _communicationService.ForgetDevices();
            }
              
            // The event string is not "connected", so RefreshActiveDeviceList leaves the
            // bootloader flag alone and the check above decides it.
            RefreshActiveDeviceList("refresh list called");
        }
            
        /// <summary>
        /// FirmwareUpdateCompletedEvent handler; the bool payload is ignored.
        /// </summary>
        private void DelegateRefreshList(bool a)
        {
            RefreshList();
        }

        /// <summary>
        /// Maps bits 0 to 10 of the value onto the eleven indicators of group 1: a set bit gets the
        /// alarm color and a clear bit the normal color. Example: 0x005 has bits 0 and 2 set, so
        /// InterruptState1_0 and InterruptState1_2 turn red and the other nine green (dark and
        /// light gray in the stale analog I2C case). Bits above 10 are not shown.
        /// </summary>
        private void UpdateIrstate1Bits(uint registerValue) {
            // The gray pair is chosen only when analog I2C is active and diagFresh is false;
            // otherwise green marks a clear bit and red a set bit.
            SolidColorBrush color1 = _zEvkitComm.GetIsAnalogI2c() && !diagFresh ? lightGrayBrush : greenBrush;
            SolidColorBrush color2 = _zEvkitComm.GetIsAnalogI2c() && !diagFresh ? darkGrayBrush : redBrush;
            ViewModel.InterruptState1_0 = ((registerValue & 0x1) != 0) ? color2 : color1;
            ViewModel.InterruptState1_1 = ((registerValue & 0x2) != 0) ? color2 : color1;
            ViewModel.InterruptState1_2 = ((registerValue & 0x4) != 0) ? color2 : color1;
            ViewModel.InterruptState1_3 = ((registerValue & 0x8) != 0) ? color2 : color1;
            ViewModel.InterruptState1_4 = ((registerValue & 0x10) != 0) ? color2 : color1;
            ViewModel.InterruptState1_5 = ((registerValue & 0x20) != 0) ? color2 : color1;
            ViewModel.InterruptState1_6 = ((registerValue & 0x40) != 0) ? color2 : color1;
            ViewModel.InterruptState1_7 = ((registerValue & 0x80) != 0) ? color2 : color1;
            ViewModel.InterruptState1_8 = ((registerValue & 0x100) != 0) ? color2 : color1;
            ViewModel.InterruptState1_9 = ((registerValue & 0x200) != 0) ? color2 : color1;
            ViewModel.InterruptState1_10 = ((registerValue & 0x400) != 0) ? color2 : color1;

        }

        /// <summary>
        /// Same mapping as group 1, for bits 0 to 10 of interrupt status 2.
        /// </summary>
        private void UpdateIrstate2Bits(uint registerValue) {
            SolidColorBrush color1 = _zEvkitComm.GetIsAnalogI2c() && !diagFresh ? lightGrayBrush : greenBrush;
            SolidColorBrush color2 = _zEvkitComm.GetIsAnalogI2c() && !diagFresh ? darkGrayBrush : redBrush;
            ViewModel.InterruptState2_0 = ((registerValue & 0x1) != 0) ? color2 : color1;
            ViewModel.InterruptState2_1 = ((registerValue & 0x2) != 0) ? color2 : color1;
            ViewModel.InterruptState2_2 = ((registerValue & 0x4) != 0) ? color2 : color1;
            ViewModel.InterruptState2_3 = ((registerValue & 0x8) != 0) ? color2 : color1;
            ViewModel.InterruptState2_4 = ((registerValue & 0x10) != 0) ? color2 : color1;
            ViewModel.InterruptState2_5 = ((registerValue & 0x20) != 0) ? color2 : color1;
            ViewModel.InterruptState2_6 = ((registerValue & 0x40) != 0) ? color2 : color1;
            ViewModel.InterruptState2_7 = ((registerValue & 0x80) != 0) ? color2 : color1;
            ViewModel.InterruptState2_8 = ((registerValue & 0x100) != 0) ? color2 : color1;
            ViewModel.InterruptState2_9 = ((registerValue & 0x200) != 0) ? color2 : color1;
            ViewModel.InterruptState2_10 = ((registerValue & 0x400) != 0) ? color2 : color1;
            // In analog I2C mode, bit 4 of group 2 is always drawn light gray whatever the
            // register holds. obsoleteDiags repeats this after graying.
            if (_zEvkitComm.GetIsAnalogI2c())
                ViewModel.InterruptState2_4 = lightGrayBrush;

        }

        /// <summary>
        /// Group 3 shows only bits 0 to 4. For example, 0x21 lights InterruptState3_0 in the alarm
        /// color and ignores bit 5.
        /// </summary>
        private void UpdateIrstate3Bits(uint registerValue) {
            SolidColorBrush color1 = _zEvkitComm.GetIsAnalogI2c() && !diagFresh ? lightGrayBrush : greenBrush;
            SolidColorBrush color2 = _zEvkitComm.GetIsAnalogI2c() && !diagFresh ? darkGrayBrush : redBrush;
            ViewModel.InterruptState3_0 = ((registerValue & 0x1) != 0) ? color2 : color1;
            ViewModel.InterruptState3_1 = ((registerValue & 0x2) != 0) ? color2 : color1;
            ViewModel.InterruptState3_2 = ((registerValue & 0x4) != 0) ? color2 : color1;
            ViewModel.InterruptState3_3 = ((registerValue & 0x8) != 0) ? color2 : color1;
            ViewModel.InterruptState3_4 = ((registerValue & 0x10) != 0) ? color2 : color1;
        }

        /// <summary>
        /// The DBIST group shows bits 0 to 8, a mask of 0x1FF; higher bits are ignored.
        /// </summary>
        private void UpdateDbistSts(uint registerValue) {
            SolidColorBrush color1 = _zEvkitComm.GetIsAnalogI2c() && !diagFresh ? lightGrayBrush : greenBrush;
            SolidColorBrush color2 = _zEvkitComm.GetIsAnalogI2c() && !diagFresh ? darkGrayBrush : redBrush;
            ViewModel.DBISTsts_0 = ((registerValue & 0x1) != 0) ? color2 : color1;
            ViewModel.DBISTsts_1 = ((registerValue & 0x2) != 0) ? color2 : color1;
            ViewModel.DBISTsts_2 = ((registerValue & 0x4) != 0) ? color2 : color1;
            ViewModel.DBISTsts_3 = ((registerValue & 0x8) != 0) ? color2 : color1;
            ViewModel.DBISTsts_4 = ((registerValue & 0x10) != 0) ? color2 : color1;
            ViewModel.DBISTsts_5 = ((registerValue & 0x20) != 0) ? color2 : color1;
            ViewModel.DBISTsts_6 = ((registerValue & 0x40) != 0) ? color2 : color1;
            ViewModel.DBISTsts_7 = ((registerValue & 0x80) != 0) ? color2 : color1;
            ViewModel.DBISTsts_8 = ((registerValue & 0x100) != 0) ? color2 : color1;

        }


        /// <summary>
        /// Turn a Gray Diagnsitc if a 3 sec time has elapsed
        /// since the last Register read.   
        /// </summary>
        /// <param name="stateInfo"></param>
        private void obsoleteDiags(Object stateInfo)
        {
            // Timer callback, run on a thread-pool thread once per arming. Each indicator that
            // holds exactly greenBrush becomes light gray, and every other brush, red included,
            // becomes dark gray. A clear bit thus reads as a stale normal value and a set bit as a
            // stale alarm. Because the timer is one-shot, nothing is regraded until a later read
            // rearms it.
            ViewModel.InterruptState1_0 = ViewModel.InterruptState1_0 == greenBrush ? lightGrayBrush : darkGrayBrush;
            ViewModel.InterruptState1_1 = ViewModel.InterruptState1_1 == greenBrush ? lightGrayBrush : darkGrayBrush;
            ViewModel.InterruptState1_2 = ViewModel.InterruptState1_2 == greenBrush ? lightGrayBrush : darkGrayBrush;
            ViewModel.InterruptState1_3 = ViewModel.InterruptState1_3 == greenBrush ? lightGrayBrush : darkGrayBrush;
            ViewModel.InterruptState1_4 = ViewModel.InterruptState1_4 == greenBrush ? lightGrayBrush : darkGrayBrush;
            ViewModel.InterruptState1_5 = ViewModel.InterruptState1_5 == greenBrush ? lightGrayBrush : darkGrayBrush;
            ViewModel.InterruptState1_6 = ViewModel.InterruptState1_6 == greenBrush ? lightGrayBrush : darkGrayBrush;
            ViewModel.InterruptState1_7 = ViewModel.InterruptState1_7 == greenBrush ? lightGrayBrush : darkGrayBrush;
            ViewModel.InterruptState1_8 = ViewModel.InterruptState1_8 == greenBrush ? lightGrayBrush : darkGrayBrush;
            ViewModel.InterruptState1_9 = ViewModel.InterruptState1_9 == greenBrush ? lightGrayBrush : darkGrayBrush;
            ViewModel.InterruptState1_10 = ViewModel.InterruptState1_10 == greenBrush ? lightGrayBrush : darkGrayBrush;
            ViewModel.InterruptState2_0 = ViewModel.InterruptState2_0 == greenBrush ? lightGrayBrush : darkGrayBrush;
            ViewModel.InterruptState2_1 = ViewModel.InterruptState2_1 == greenBrush ? lightGrayBrush : darkGrayBrush;
            ViewModel.InterruptState2_2 = ViewModel.InterruptState2_2 == greenBrush ? lightGrayBrush : darkGrayBrush;
            ViewModel.InterruptState2_3 = ViewModel.InterruptState2_3 == greenBrush ? lightGrayBrush : darkGrayBrush;
            ViewModel.InterruptState2_4 = ViewModel.InterruptState2_4 == greenBrush ? lightGrayBrush : darkGrayBrush;
            ViewModel.InterruptState2_5 = ViewModel.InterruptState2_5 == greenBrush ? lightGrayBrush : darkGrayBrush;
            ViewModel.InterruptState2_6 = ViewModel.InterruptState2_6 == greenBrush ? lightGrayBrush : darkGrayBrush;
            ViewModel.InterruptState2_7 = ViewModel.InterruptState2_7 == greenBrush ? lightGrayBrush : darkGrayBrush;
            ViewModel.InterruptState2_8 = ViewModel.InterruptState2_8 == greenBrush ? lightGrayBrush : darkGrayBrush;
            ViewModel.InterruptState2_9 = ViewModel.InterruptState2_9 == greenBrush ? lightGrayBrush : darkGrayBrush;
            ViewModel.InterruptState2_10 = ViewModel.InterruptState2_10 == greenBrush ? lightGrayBrush : darkGrayBrush;
            ViewModel.InterruptState3_0 = ViewModel.InterruptState3_0 == greenBrush ? lightGrayBrush : darkGrayBrush;
            ViewModel.InterruptState3_1 = ViewModel.InterruptState3_1 == greenBrush ? lightGrayBrush : darkGrayBrush; ;
            ViewModel.InterruptState3_2 = ViewModel.InterruptState3_2 == greenBrush ? lightGrayBrush : darkGrayBrush; ;
            ViewModel.InterruptState3_3 = ViewModel.InterruptState3_3 == greenBrush ? lightGrayBrush : darkGrayBrush;
            ViewModel.InterruptState3_4 = ViewModel.InterruptState3_4 == greenBrush ? lightGrayBrush : darkGrayBrush;
            ViewModel.DBISTsts_0 = ViewModel.DBISTsts_0 == greenBrush ? lightGrayBrush : darkGrayBrush; ;
            ViewModel.DBISTsts_1 = ViewModel.DBISTsts_1 == greenBrush ? lightGrayBrush : darkGrayBrush; ;
            ViewModel.DBISTsts_2 = ViewModel.DBISTsts_2 == greenBrush ? lightGrayBrush : darkGrayBrush; ;
            ViewModel.DBISTsts_3 = ViewModel.DBISTsts_3 == greenBrush ? lightGrayBrush : darkGrayBrush; ;
            ViewModel.DBISTsts_4 = ViewModel.DBISTsts_4 == greenBrush ? lightGrayBrush : darkGrayBrush; ;
            ViewModel.DBISTsts_5 = ViewModel.DBISTsts_5 == greenBrush ? lightGrayBrush : darkGrayBrush; ;
            ViewModel.DBISTsts_6 = ViewModel.DBISTsts_6 == greenBrush ? lightGrayBrush : darkGrayBrush; ;
            ViewModel.DBISTsts_7 = ViewModel.DBISTsts_7 == greenBrush ? lightGrayBrush : darkGrayBrush; ;
            ViewModel.DBISTsts_8 = ViewModel.DBISTsts_8 == greenBrush ? lightGrayBrush : darkGrayBrush; ;

            // Keeps bit 4 of group 2 light gray in analog I2C mode, matching UpdateIrstate2Bits.
            if (_zEvkitComm.GetIsAnalogI2c())
                ViewModel.InterruptState2_4 = lightGrayBrush;
        }


        /// <summary>
        /// This is the event handler for the progress. It is not called on the 
        /// worker thread, so it can update the UI.
        /// </summary>
        private void ReportDiagnostics_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Marks the values fresh so the Update methods use green and red, then repaints all
            // four groups from the array passed as UserState. The progress percentage, which is
            // the rotating counter, is not used.
            diagFresh = true;
            uint[] l = e.UserState as uint[];
            UpdateIrstate1Bits(l[0]);
            UpdateIrstate2Bits(l[1]);
            UpdateIrstate3Bits(l[2]);
            UpdateDbistSts(l[3]);
            
        }

        private void ReportDiagnostics_DoWork(object sender, DoWorkEventArgs e)
        {
            Console.WriteLine("ADVP(ReportDiagnotics_DoWork)");

            // The counter cycles 1, 2, 3, 4, and each pass reads one register, waits 300 ms and
            // then reports the whole array. Each register is therefore reread about every 1.2 s
            // plus read time, while the display is repainted on every pass.
            int counter = 0;
            diagFresh = true;
            _communicationState.DiagMonitoringState = "Running";
            var communication = sender as BackgroundWorker;

            // Returns at once if cancellation was requested before the first read. Setting
            // e.Cancel marks the run as cancelled for the completion handler.
            if (communication.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            // The device list stays disabled while polling; SetConnectProperty re-enables it on
            // disconnect.
            ViewModel.EnableListOfDevices = false;
            // The loop also ends on its own when the service reports disconnected, which completes
            // the worker and reports Stopped.
            while (_communicationService.IsConnected)
            {
                if (communication.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                

                counter++;
                int localStatus;
                uint localValue = 0;

                // An exception from a read is rethrown and ends the run. BackgroundWorker then
                // hands it to RunWorkerCompleted through e.Error, and the completion handler still
                // reports Stopped.
                try
                {
                    if (counter == 1)
                    {
                        localValue = _zEvkitComm.ReadRegister(2, interuptStatus1Address, out localStatus);

                        if (localStatus == 0)
                            listOfValues[0] = localValue;
                    }
                    if (counter == 2)
                    {
                        localValue = _zEvkitComm.ReadRegister(2, interuptStatus2Address, out localStatus);
                        if (localStatus == 0)
                            listOfValues[1] = localValue;
                    }
                    if (counter == 3)
                    {
                        localValue = _zEvkitComm.ReadRegister(2, interuptStatus3Address, out localStatus);
                        if (localStatus == 0)
                            listOfValues[2] = localValue;
                    }
                    if (counter == 4)
                    {
                        localValue = _zEvkitComm.ReadRegister(2, dbistStsAddress, out localStatus);
                        if (localStatus == 0)
                            listOfValues[3] = localValue;
                    }
                }
                catch (Exception)
                {
                    throw;
                }
                Thread.Sleep(300);
                ReportDiagnostics.ReportProgress(counter, listOfValues);
                // After the fourth register the counter drops to 0, so the next pass increments it
                // back to 1.
                if(counter>3)
                    counter = 0;
            }
        }


        /// <summary>
        /// Runs after a normal exit, a cancellation or an exception alike, so DiagMonitoringState
        /// returns to Stopped whenever the worker ends.
        /// </summary>
        private void ReportDiagnostics_DoWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            Console.WriteLine("ADVP(ReportDiagnotics_DoWorkCompleted)");
            _communicationState.DiagMonitoringState = "Stopped";
        }

        

        /// <summary>
        /// Marks the wizard open, then stops measurements and background monitoring as needed
        /// before showing it. In analog I2C mode with measurements running, the stop is requested
        /// through the Task string and the wizard waits for ResetICDone. Otherwise the wizard is
        /// shown at once, after disabling monitoring unless it is already Stopped.
        /// </summary>
        private void OpenCalibrationWizard()
        {
            _communicationService.CalibrationWizardIsOpen = true;
            if (_zEvkitComm.GetIsAnalogI2c())
            {
                // Subscribed before any stop is requested, so a ResetICDone published after the
                // stop request reaches ShowCalibrationWizard. That method unsubscribes itself once
                // it sees the value.
                _eventAggregator.GetEvent<RequestResetICEvent>().Subscribe(ShowCalibrationWizard);
                
                // With measurements running, the wizard is not opened here; it opens only when a
                // RequestResetICEvent carrying ResetICDone arrives.
                if (!ViewModel.MeasurementNotRunning)
                {
                    _communicationState.Task = "StopMeasurements";
                    _eventAggregator.GetEvent<BackgroundMonitoringEvent>().Publish("disable");
                }
                else
                {
                    if (_communicationState.DiagMonitoringState != "Stopped")
                    {
                        _eventAggregator.GetEvent<BackgroundMonitoringEvent>().Publish("disable");
                        ShowCalibrationWizard("ResetICDone");
                    }
                    else
                    {
                        ShowCalibrationWizard("ResetICDone");
                    }
                }
            }
            else
            {
                // Outside analog I2C mode, the wizard opens immediately in every branch, even
                // right after requesting a measurement stop.
                if (!ViewModel.MeasurementNotRunning)
                {
                    _communicationState.Task = "StopMeasurements";
                    _eventAggregator.GetEvent<BackgroundMonitoringEvent>().Publish("disable");
                    ShowCalibrationWizard("ResetICDone");
                }
                else
                {
                    if (_communicationState.DiagMonitoringState != "Stopped")
                    {
                        _eventAggregator.GetEvent<BackgroundMonitoringEvent>().Publish("disable");
                        ShowCalibrationWizard("ResetICDone");
                    }
                    else
                    {
                        ShowCalibrationWizard("ResetICDone");
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on the ResetICDone payload and then unsubscribes, so one request opens at most
        /// one wizard. The session device name picks the wizard. The first configured device name
        /// also starts AGCIndexUpdater on a separate thread. The second shows the same wizard pair
        /// under a different title, the third a different wizard pair, and any other name opens
        /// nothing.
        /// </summary>
        private void ShowCalibrationWizard(string s)
        {
            if (s != "ResetICDone")
                return;
            _eventAggregator.GetEvent<RequestResetICEvent>().Unsubscribe(ShowCalibrationWizard);
            if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2550)
            {
                // AGCIndexUpdater runs on its own thread and publishes only after a 100 ms wait,
                // so this call does not delay opening the wizard.
                Thread calAGC_2550_thread = new Thread(AGCIndexUpdater);
                calAGC_2550_thread.Start();

                // open the calibration Wizard
                _dialogService.ShowWindow<ICalibrationWizard2550View, CalibrationWizard2550ViewModel>("IPS2550 Calibration Wizard", true, true);
            }
            else if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_RAA2P2551)
            {
                // open the calibration Wizard
                _dialogService.ShowWindow<ICalibrationWizard2550View, CalibrationWizard2550ViewModel>("RAA2P2551 Calibration Wizard", true, true);
            }
            else if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2200)
            {
                // open the calibration Wizard for the IPS2200
                _dialogService.ShowWindow<ICalibrationWizardView, CalibrationWizardViewModel>("IPS2200 Calibration Wizard", true, true);
            }
        }

        /// <summary>
        /// ActiveDevicesChangedEvent handler. While connected, it renames the matching entry to the
        /// file name read from board memory. First throws when no entry has the id, and the empty
        /// catch absorbs that, leaving the list unchanged.
        /// </summary>
        private void DeviceInfoChanged(string id)
        {
            try
            {
                DeviceViewModel device = ViewModel.ActiveDevices.First(d => d.Id == id);

                if (device != null)
                {
                    if (_communicationService.IsConnected)
                        device.Name = _boardMemoryService.ReadFileName;
                    else
                        device.Name = device.Name;
                }
            }
            catch {}
        }

        /// <summary>
        /// Handles both ConnectEvent and DisconnectEvent payloads; other strings do nothing. On
        /// "connect" with a live connection, it marks the connected entry, resets subscriptions,
        /// clears diagnostics and shows the wizard button and diagnostics panel. On "disconnect",
        /// it stops polling, marks every entry disconnected if the link is really gone, and resets
        /// subscriptions, Task and the list lock.
        /// </summary>
        private void SetConnectProperty(string obj)
        {
            if (obj == "connect")
            {
                if (_communicationService.IsConnected)
                {
                    SetConnectedDevice();
                    // Running Clean before SubscribeAll leaves each aggregator handler subscribed
                    // once instead of adding another subscription on every connect.
                    Clean();
                    SubscribeAll();
                    // Clears the diagnostic registers on connect without reporting a button
                    // result.
                    ResetDiagnostics(false);

                    // check if the device is IPS2550
                    if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2550)
                    {
                        // Show the calibration wizard button
                        ViewModel.CalibrationWizardButtonVisible = true;
                    }
                    else if (_manager.Settings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_RAA2P2551)
                    {
                        ViewModel.CalibrationWizardButtonVisible = true;
                    }
                    else
                    {
                        ViewModel.CalibrationWizardButtonVisible = true;
                    }
                    // Every device-name branch above sets the wizard button visible, so it shows
                    // for any connected device. The diagnostics panel is shown with manual refresh
                    // hidden until measurements start.
                    ViewModel.DiagnosticVisibility = true;
                    ViewModel.RefreshDiagnosticVisibility = false;
                }
                else
                {
                    ViewModel.CalibrationWizardButtonVisible = false;
                }
            }
            else if (obj == "disconnect")
            {
                // Requests worker cancellation unconditionally, which CancelAsync allows because
                // WorkerSupportsCancellation is set. The polling loop also ends by itself once the
                // connection drops.
                ReportDiagnostics.CancelAsync();
                Console.WriteLine("DIAG stop SetConnectProperty");
                if (!_communicationService.IsConnected)
                {
                    foreach (var topViewModelActive in ViewModel.ActiveDevices)
                    {
                        topViewModelActive.IsConnected = false;
                    }

                    ViewModel.CalibrationWizardButtonVisible = false;
                    ViewModel.DiagnosticVisibility = false;
                    ViewModel.RefreshDiagnosticVisibility = false;
                }
                else
                {
                    ViewModel.CalibrationWizardButtonVisible = true;
                }
                Clean();
                SubscribeAll();
                // Clears any pending Task request and re-enables the device list that
                // NowConnectingEvent or the worker disabled.
                _communicationState.Task = "";
                ViewModel.EnableListOfDevices = true;
            }
        }

        /// <summary>
        /// Leaves things alone if any entry is already marked connected; otherwise it marks the
        /// entry whose Id matches the service's selected device. A null selected device throws
        /// inside the try, and the catch logs a localized not-found message instead.
        /// </summary>
        private void SetConnectedDevice()
        {
            try {
                var deviceConnected = this.ViewModel.ActiveDevices.FirstOrDefault(a => a.IsConnected == true);
                if (deviceConnected != null)
                    return;
                DeviceViewModel passedDevice = ViewModel.ActiveDevices.FirstOrDefault(d => d.Id == _communicationService.SelectedDevice.Id);
                if (passedDevice != null)
                {
                    passedDevice.IsConnected = true;
                }
            }
            catch {
                Console.WriteLine(_localizationService.GetResourceString("ActiveDeviceViewPresenter.SetConnectedDevice.ConnectedDeviceNotFound"));
            }
        }

        /// <summary>
        /// Handles only SelectedDevice changes. The service's selected device follows the view
        /// model's and becomes null when the view model selection is null. SelectedDeviceEvent is
        /// published with true in both branches.
        /// </summary>
        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == PropertyPicker.FromLambda<DeviceViewModel>(() => ViewModel.SelectedDevice))
            {

                // Set the selected device
                _communicationService.SelectedDevice = ViewModel.SelectedDevice?.Device;
                // Set the color of the selected USB device

                List<DeviceViewModel> devices = ViewModel.ActiveDevices.ToList();

                // With a device selected, every entry is reset to gray first. The two FriendlyId
                // strings below differ only by a trailing space: the first selects temporary
                // VID/PID index 0 and the second index 1, and both highlight the selected entry in
                // the same color. Any other id leaves all entries gray.
                if (_communicationService.SelectedDevice != null)
                {
                    // Loop through all of the devices and set their rectangle color to LightGray
                    foreach (DeviceViewModel device in devices)
                        device.RectangleColor = "LightGray";

                    //I hardcode these options here. I was thinking of making it more general but I think this is reasonable.
                    if (_communicationService.SelectedDevice.FriendlyId.Equals("EVKCommBoard"))
                    {
                        _eVKComm.SetTempVidPid(0);
                        ViewModel.SelectedDevice.RectangleColor = "#302c9c";
                    }
                    else if (_communicationService.SelectedDevice.FriendlyId.Equals("EVKCommBoard "))
                    {
                        _eVKComm.SetTempVidPid(1);
                        ViewModel.SelectedDevice.RectangleColor = "#302c9c";
                    }
                    _eventAggregator.GetEvent<SelectedDeviceEvent>().Publish(true);
                }
                
                else
                {
                    _eventAggregator.GetEvent<SelectedDeviceEvent>().Publish(true);
                }
            }
        }

        /// <summary>
        /// Reconciles the listed entries with the devices the service reports. The event string
        /// "connected" marks the bootloader as no longer busy. The whole rebuild is skipped while a
        /// firmware update is in progress. Any exception is written to the console, and the list
        /// stays as far as the rebuild got.
        /// </summary>
        private void RefreshActiveDeviceList(string eventString)
        {
            // if a comboard was connected, let the system know the bootloader is finished
            if (eventString == "connected")
                _communicationService.BootloaderIsBusy = false;

            // if the firmware was just updated, we don't want the refresh because it could interfere with the 
            // firmware process
            if (!_communicationService.FirmwareUpdateInProgress)
            {
                numberOfRefreshes++;
                  
                try
                {
                    // Snapshot of the current entries. Entries matched below are taken out of it,
                    // so whatever is left at the end belongs to unplugged boards.
                    List<DeviceViewModel> previousDevices = ViewModel.ActiveDevices.ToList();
                    IEnumerable<Device> devices;

                    // Get the available devices belonging to the USB hub
                        devices = _communicationService.GetActiveDevices();


                    devices = _communicationService.GetActiveDevices();

                    // If the entry marked connected is missing from the new set while a device is
                    // selected, that connection is gone. The selection is cleared when it pointed
                    // at that board, and ResetConnectionStateEvent is published either way.
                    var connectedDevice = previousDevices.FirstOrDefault(a => a.IsConnected == true);  // Get the device that is connected

                    if (connectedDevice != null && _communicationService.SelectedDevice != null && devices.FirstOrDefault(a => a.Id == connectedDevice.Id) == null)
                    {
                        // This indicates that "this" device is no longer connected
                        // Let the measurements user controller know that the selected device has changed
                        if(_communicationService.SelectedDevice.Id == connectedDevice.Id)
                        {
                            _eventAggregator.GetEvent<SelectedDeviceEvent>().Publish(true);
                            _communicationService.SelectedDevice = null;
                        }

                        _eventAggregator.GetEvent<ResetConnectionStateEvent>().Publish("");
                    }

                    // An empty device set clears the service selection and announces the change.
                    if (devices != null && !devices.Any())
                    {
                        _communicationService.SelectedDevice = null;
                        _eventAggregator.GetEvent<SelectedDeviceEvent>().Publish(true);
                    }

                        // Add new devices and update devices with existing IDs to represent their new state
                        foreach (var device in devices)
                        {
                            // Example: with previous entries {A, B} and a new set {B, C}, B is
                            // matched and kept, C goes through Add, and A stays in previousDevices
                            // and is removed below.
                            DeviceViewModel activeDevice = previousDevices.Find(d => d.Id == device.Id);
                            if (activeDevice != null)
                            {
                                previousDevices.Remove(activeDevice);
                                activeDevice.Id = device.Id;
                            }
                            else
                            {
                                Add(device);
                            }
                        }

                    // Remove devices that are unplugged
                        foreach (DeviceViewModel device in previousDevices)
                        {
                            Remove(device);
                        }
                }
                catch (Exception x)
                {
                    Console.WriteLine(x);
                }
                // Cleared only on refreshes that actually ran, so the prompt suppression set by
                // RefreshList lasts until one does.
                refreshButtonPressed = false;
            }
            
        }

        /// <summary>
        /// Adds one entry on the UI thread, possibly auto-selecting it, and may offer to switch to
        /// a newly detected board. Calls from other threads re-enter through the dispatcher.
        /// </summary>
        private void Add(Device device)
        {
            // Check the thread
            if (Application.Current == null || Application.Current.Dispatcher.CheckAccess())
            {
                // Boards whose firmware version is the string "unknown" are not listed at all.
                if(device.FirmwareVersion != "unknown")
                { 
                    ViewModel.ActiveDevices.Add(new DeviceViewModel(device));
               
                    // Automatically set the selected index (user can always change this)
                    if (ViewModel.ActiveDevices.Count > 0)
                    {
                        // Selects the first entry when nothing valid is selected, except during a
                        // firmware update, so a board plugged in mid-update does not take over the
                        // selection.
                        if (ViewModel.SelectedDevice == null || !ViewModel.ActiveDevices.Contains(ViewModel.SelectedDevice))
                        {
                            // this code is to prevent updating the comboard Firmware when there
                            // are two communication boards attached.
                            if (!_communicationService.FirmwareUpdateInProgress)
                            {
                                ViewModel.SelectedDevice = ViewModel.ActiveDevices.FirstOrDefault();

                                if (ViewModel.SelectedDevice == null)
                                    return;
                                _communicationService.SelectedDevice = ViewModel.SelectedDevice.Device;
                                _eventAggregator.GetEvent<SelectedDeviceEvent>().Publish(true);
                            }
                           
                            
                        }
                            
                    }
                    var activeDevices = ViewModel.ActiveDevices.ToList();
                
                    if (activeDevices.Count > 1)
                    {
                        // Thins a local copy only: within each outer pass, entries of the same
                        // Type beyond the first one counted are removed. The count checked below
                        // therefore leans toward boards of differing Type, while
                        // ViewModel.ActiveDevices is untouched.
                        foreach (DeviceViewModel deviceType in activeDevices.ToList())
                        {
                            int redandancy = 0;
                            for (int item = 0; item < activeDevices.Count; item++) {
                                if (activeDevices[item].Type == deviceType.Type) {
                                    redandancy++;
                                    if(redandancy>1){
                                        activeDevices.RemoveAt(item);
                                    }
                                }
                            }
                        
                        }
                    }

                    if (activeDevices.Count > 1 && numberOfRefreshes > 1 && !refreshButtonPressed && activeDevices[activeDevices.Count - 1].Device.FirmwareVersion != "unknown")
                    {
                        // Allow techs to use new comboard
                        Thread.Sleep(500);
                        // The prompt appears only after the first refresh, outside a manual or
                        // startup refresh, with more than one entry left and a known firmware
                        // version on the last entry, which is taken as the newest board. It is
                        // shown after a half-second pause on the UI thread.
                        if (_dialogService.ShowMessageBox("New comboard detected. Press \"Yes\" if you want to select the new device. Press \"No\" if you want to choose manually.", 
                                                          "IPS2550STKIT Application", 
                                                          DialogMessageBoxButton.YesNo) == DialogMessageBoxResult.Yes)
                        {
                            // Choosing Yes selects the last entry and repeats the gray-out,
                            // highlight and VID/PID choice that ViewModelOnPropertyChanged
                            // performs.
                            ViewModel.SelectedDevice = activeDevices[activeDevices.Count - 1];
                            _communicationService.SelectedDevice = ViewModel.SelectedDevice.Device;

                            if (_communicationService.SelectedDevice != null)
                            {
                                // Loop through all of the devices and set their rectangle color to LightGray
                                foreach (DeviceViewModel activeDevice in activeDevices)
                                    activeDevice.RectangleColor = "LightGray";

                                //I hardcode these options here. I was thinking of making it more general but I think this is reasonable.
                                if (_communicationService.SelectedDevice.FriendlyId.Equals("EVKCommBoard"))
                                {
                                    _eVKComm.SetTempVidPid(0);
                                    ViewModel.SelectedDevice.RectangleColor = "#302c9c";
                                }
                                else if (_communicationService.SelectedDevice.FriendlyId.Equals("EVKCommBoard "))
                                {
                                    _eVKComm.SetTempVidPid(1);
                                    ViewModel.SelectedDevice.RectangleColor = "#302c9c";
                                }
                                _eventAggregator.GetEvent<SelectedDeviceEvent>().Publish(true);
                            }
                            else
                                _eventAggregator.GetEvent<SelectedDeviceEvent>().Publish(true);
                        }
                        // end of the block of code to choose the comboard
                    }
                }
            }
            // We are not on the UX thread, so dispatch this to happen on the app thread
            else
            {
                // Invoke is synchronous, so a caller on another thread waits until the add has run
                // on the UI thread.
                Application.Current.Dispatcher.Invoke(
                    new Action(
                        () =>
                        {
                            Add(device);
                        }
                    )
                );
            }
        }

        /// <summary>
        /// Removes an entry on the UI thread. If entries remain and the selection is gone, the
        /// first entry is selected and published. When the list becomes empty, the selection is
        /// left as it is; RefreshActiveDeviceList clears it separately for an empty device set.
        /// </summary>
        private void Remove(DeviceViewModel notConectedDevice)
        {
            // Check the thread
            if (Application.Current.Dispatcher.CheckAccess())
            {
                
                ViewModel.ActiveDevices.Remove(notConectedDevice);
                // Check if the active device list is empty
                if (ViewModel.ActiveDevices.Count > 0)
                {
                    if (ViewModel.SelectedDevice == null ||
                        !ViewModel.ActiveDevices.Contains(ViewModel.SelectedDevice))
                    {
                        ViewModel.SelectedDevice = ViewModel.ActiveDevices.FirstOrDefault();

                        if (ViewModel.SelectedDevice == null)
                            return;
                        _communicationService.SelectedDevice = ViewModel.SelectedDevice.Device;
                        _eventAggregator.GetEvent<SelectedDeviceEvent>().Publish(true);
                    }
                }
            }

            // We are not on the UX thread, so dispatch this to happen on the app thread
            else
            {
                Application.Current.Dispatcher.Invoke(
                    new Action(
                        () =>
                        {
                            Remove(notConectedDevice);
                        }
                    )
                );
            }
        }

        /// <summary>
        /// NowConnectingEvent handler; it locks the device list while a connection is being made.
        /// </summary>
        private void HandleNowConnectingEvent(string nothing)
        {
            ViewModel.EnableListOfDevices = false;
        }

        void SetAGCIndicatorOff(bool a)
        {
            isAGCOn = false;
        }

        void SetAGCIndicatorOn(bool a)
        {
            isAGCOn = true;
        }

       /// <summary>
       /// Waits 100 ms, then publishes the gain/offset event that matches the last AGC indicator
       /// state. The sleep happens on the calling thread, which ShowCalibrationWizard makes a
       /// dedicated one.
       /// </summary>
       public void AGCIndexUpdater()
        {
            // needed for a thread timing issue
            if (isAGCOn)
            {
                Thread.Sleep(100);
                _eventAggregator.GetEvent<GainOffsetSetOnAGC>().Publish(true);
            }
            else
            {
                Thread.Sleep(100);
                _eventAggregator.GetEvent<GainOffsetSetOffAGC>().Publish(true);
            }
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Removes every subscription that SubscribeAll adds, one for one. The two lists must stay
        /// in step, or SetConnectProperty's Clean-then-SubscribeAll sequence would leave handlers
        /// doubled or missing. ConnectEvent and the ContentRendered hook are not touched here.
        /// </summary>
        protected override void Clean()
        {
            this._eventAggregator.GetEvent<DisconnectEvent>().Unsubscribe(this.SetConnectProperty);
            this._eventAggregator.GetEvent<ConnectedUSBDeviceEvent>().Unsubscribe(this.RefreshActiveDeviceList);
            this._eventAggregator.GetEvent<ActiveDevicesChangedEvent>().Unsubscribe(this.DeviceInfoChanged);
            this._eventAggregator.GetEvent<NowConnectingEvent>().Unsubscribe(this.HandleNowConnectingEvent);
            this._eventAggregator.GetEvent<BackgroundMonitoringEvent>().Unsubscribe(this.HandleBackgroundMonitoringEvents);
            this._eventAggregator.GetEvent<MeasurementsChangeState>().Unsubscribe(this.HandleMeasChangeState);
            this._eventAggregator.GetEvent<FirmwareUpdateCompletedEvent>().Unsubscribe(this.DelegateRefreshList);
            this._eventAggregator.GetEvent<SetIndicatorOffAGC>().Unsubscribe(SetAGCIndicatorOff);
            this._eventAggregator.GetEvent<SetIndicatorOnAGC>().Unsubscribe(SetAGCIndicatorOn);
        }

        /// <summary>
        /// Subscribes the presenter's aggregator handlers. It is called once in the constructor and
        /// again after Clean on every connect and disconnect.
        /// </summary>
        protected void SubscribeAll() {
            this._eventAggregator.GetEvent<DisconnectEvent>().Subscribe(this.SetConnectProperty);
            this._eventAggregator.GetEvent<ConnectedUSBDeviceEvent>().Subscribe(this.RefreshActiveDeviceList);
            this._eventAggregator.GetEvent<ActiveDevicesChangedEvent>().Subscribe(this.DeviceInfoChanged);
            this._eventAggregator.GetEvent<NowConnectingEvent>().Subscribe(this.HandleNowConnectingEvent);
            this._eventAggregator.GetEvent<BackgroundMonitoringEvent>().Subscribe(this.HandleBackgroundMonitoringEvents);
            this._eventAggregator.GetEvent<MeasurementsChangeState>().Subscribe(this.HandleMeasChangeState);
            this._eventAggregator.GetEvent<FirmwareUpdateCompletedEvent>().Subscribe(this.DelegateRefreshList);
            this._eventAggregator.GetEvent<SetIndicatorOffAGC>().Subscribe(SetAGCIndicatorOff);
            this._eventAggregator.GetEvent<SetIndicatorOnAGC>().Subscribe(SetAGCIndicatorOn);
        }

        #endregion
    }
}
