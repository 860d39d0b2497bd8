namespace SYRELIX.services
{
    using System;
    using System.Threading;
    using System.Windows.Threading;
    using Microsoft.Practices.Prism.Events;
    using SYRELIX.infrastructure;
    using SYRELIX.services.Events;
    using SYRELIX.services.Interfaces;

    /// <summary>
    /// Shared state of the board link and the consumer of the task strings the screens set.
    /// A task runs on a thread of its own, so the screens never wait for it; the events it
    /// publishes reach the subscribers on the UI thread when the service was built there.
    /// <list type="bullet">
    /// <item>"StartMeasurements": on analog I2C or 4-wire the monitoring is stopped first
    /// (MonitoringStateEvent "Stop", then both monitoring states "Stopped"); the chip leaves
    /// command mode; MeasurementsChangeState "Starting", then "StartWorkers".</item>
    /// <item>"StopMeasurements" / "StopMeasRunMon": MeasurementsChangeState "Stop", then
    /// "Stopping"; waits for the reader to finish (ReadingNotInCMDModeFinished). On analog I2C
    /// the chip is reset to get back into command mode; on 4-wire a reader that did not finish
    /// leaves the output pins to InitializeModuleOutputPins. "StopMeasRunMon" resumes the
    /// monitoring (MonitoringStateEvent "Start"), "StopMeasurements" leaves it stopped until the
    /// next connect.</item>
    /// <item>"ResetIC": the monitoring is stopped and RequestResetICEvent "Monitoring.Stopped"
    /// (or "Monitoring.Running" when it did not stop in time) is published, once per pending
    /// reset; "ResetICDone" ends it.</item>
    /// <item>"ButtonTask.X": Task becomes "Button", MeasurementsChangeState "X" is published and
    /// the task ends when the screen sets BtnState "Finished" or sets another task.</item>
    /// <item>"": the link is gone; whatever was pending is dropped.</item>
    /// </list>
    /// Every change of the four reading flags is published as CommunicationBusyEvent.
    /// </summary>
    public class CommunicationState : ICommunicationState
    {
        #region ** fields
        private const string ButtonTaskPrefix = "ButtonTask.";
        private const string ButtonMarker = "Button";
        private const string BtnFinished = "Finished";
        private const int PollMilliseconds = 5;
        private const int MonitoringStopTimeout = 3000;
        private const int ReaderStopTimeout = 5000;
        private const int ButtonTaskTimeout = 2000;

        private static readonly string Stopped = ServiceState.Stopped.ToString();

        private readonly IEventAggregator _eventAggregator;
        private readonly IZEvkitComm _zEvkitComm;
        private readonly SynchronizationContext _uiContext;
        private readonly Thread _uiThread;
        private readonly object _lock = new object();

        private string _task = "";
        private volatile string _btnState = "";
        private volatile string _diagMonitoringState = Stopped;
        private volatile string _agcMonitoringState = Stopped;
        private volatile bool _readingNotInCMDModeFinished = true;
        private volatile bool _readingInCMDModeFinished = true;
        private volatile bool _readingInCMDModeTabFinished = true;
        private volatile bool _inCMDMode = true;
        private volatile bool _pendingReset;

        private bool _taskRunnerActive;
        private int _generation;
        private GUIState _guiState = GUIState.Idle;
        private ICState _icState = ICState.Command;

        // Who wants the monitoring stopped: a measurement on the analog pins, a reset, or a stop
        // that asked not to resume it. _monitoringStopped is what MonitoringStateEvent last said.
        private bool _measurementHoldsMonitoring;
        private bool _resetHoldsMonitoring;
        private bool _keepMonitoringStopped;
        private bool _monitoringStopped;
        #endregion

        #region ** constructor
        /// <summary>
        /// Builds the state with every reading finished, the chip in command mode and both
        /// monitoring loops stopped.
        /// </summary>
        public CommunicationState(IEventAggregator eventAggregator, IZEvkitComm zEvkitComm)
        {
            Watcher.AssertNotNull(() => eventAggregator, () => zEvkitComm);

            _eventAggregator = eventAggregator;
            _zEvkitComm = zEvkitComm;
            // The Bootstrapper builds it on the UI thread, inside the running dispatcher; built
            // anywhere else (a test), the events go out on the publishing thread.
            _uiContext = SynchronizationContext.Current as DispatcherSynchronizationContext;
            _uiThread = Thread.CurrentThread;

            _eventAggregator.GetEvent<RequestResetICEvent>().Subscribe(HandleRequestResetICEvent, true);
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(HandleConnectEvent, true);
        }
        #endregion

        #region ** properties
        /// <summary>
        /// False while a measurement reader runs (the chip is read outside command mode).
        /// </summary>
        public bool ReadingNotInCMDModeFinished
        {
            get { return _readingNotInCMDModeFinished; }
            set { if (_readingNotInCMDModeFinished != value) { _readingNotInCMDModeFinished = value; PublishBusy("ReadingNotInCMDModeFinished"); } }
        }

        /// <summary>
        /// False while a memory read, write or reset runs in command mode.
        /// </summary>
        public bool ReadingInCMDModeFinished
        {
            get { return _readingInCMDModeFinished; }
            set { if (_readingInCMDModeFinished != value) { _readingInCMDModeFinished = value; PublishBusy("ReadingInCMDModeFinished"); } }
        }

        /// <summary>
        /// True while the chip is in command mode, false while it runs a measurement.
        /// </summary>
        public bool InCMDMode
        {
            get { return _inCMDMode; }
            set { if (_inCMDMode != value) { _inCMDMode = value; PublishBusy("InCMDMode"); } }
        }

        /// <summary>
        /// False while a tab reads or writes its own registers in command mode.
        /// </summary>
        public bool ReadingInCMDModeTabFinished
        {
            get { return _readingInCMDModeTabFinished; }
            set { if (_readingInCMDModeTabFinished != value) { _readingInCMDModeTabFinished = value; PublishBusy("ReadingInCMDModeTabFinished"); } }
        }

        public bool AGCMonitoringEnabled { get; set; }

        /// <summary>
        /// "Running" or "Stopped", set by the AGC monitoring loop.
        /// </summary>
        public string AGCMonitoringState
        {
            get { return _agcMonitoringState; }
            set { _agcMonitoringState = value; }
        }

        public bool DiagMonitoringEnabled { get; set; }

        /// <summary>
        /// "Running" or "Stopped", set by the diagnostics monitoring loop.
        /// </summary>
        public string DiagMonitoringState
        {
            get { return _diagMonitoringState; }
            set { _diagMonitoringState = value; }
        }

        /// <summary>
        /// True from a reset request until the reset has run; further "ResetIC" tasks are
        /// dropped meanwhile.
        /// </summary>
        public bool PendingReset
        {
            get { return _pendingReset; }
            set { _pendingReset = value; }
        }

        /// <summary>
        /// The task the screens hand over (see the class summary). "Button" marks a button task
        /// being run; "" drops whatever is pending.
        /// </summary>
        public string Task
        {
            get { lock (_lock) { return _task; } }
            set
            {
                string task = value ?? "";
                bool startRunner = false;
                lock (_lock)
                {
                    _task = task;
                    if (task == "")
                    {
                        _generation++;
                    }
                    else if (task != ButtonMarker && !_taskRunnerActive)
                    {
                        _taskRunnerActive = true;
                        startRunner = true;
                    }
                }

                if (task == "")
                {
                    DropPendingWork();
                }
                else if (startRunner)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(RunTasks, System.Threading.Tasks.TaskCreationOptions.LongRunning);
                }
            }
        }

        /// <summary>
        /// Set to "Finished" by the screen that ran a button task.
        /// </summary>
        public string BtnState
        {
            get { return _btnState; }
            set { _btnState = value; }
        }
        #endregion

        #region ** state managers
        /// <summary>
        /// Moves the chip state: "StartMeasurements" to Normal; "ResetICDone" (outside a
        /// measurement), "MeasurementsStopped" and "" to Command. InCMDMode follows. Returns the
        /// chip state's name.
        /// </summary>
        public string StateMgr(string stateEvent)
        {
            ICState state;
            lock (_lock)
            {
                switch (stateEvent)
                {
                    case "StartMeasurements":
                        _icState = ICState.Normal;
                        break;
                    case "ResetICDone":
                        if (_guiState != GUIState.Measuring)
                            _icState = ICState.Command;
                        break;
                    case "MeasurementsStopped":
                    case "":
                        _icState = ICState.Command;
                        break;
                }
                state = _icState;
            }
            InCMDMode = state == ICState.Command;
            return state.ToString();
        }

        /// <summary>
        /// Moves the screen state: "StartMeasurements" to Measuring, "StopMeasRunMon" to
        /// Monitoring, "StopMeasurements" and "" to Idle; other events leave it. Returns the
        /// state's name.
        /// </summary>
        public string GUITaskMgr(string taskEvent)
        {
            lock (_lock)
            {
                switch (taskEvent)
                {
                    case "StartMeasurements":
                        _guiState = GUIState.Measuring;
                        break;
                    case "StopMeasRunMon":
                        _guiState = GUIState.Monitoring;
                        break;
                    case "StopMeasurements":
                    case "":
                        _guiState = GUIState.Idle;
                        break;
                }
                return _guiState.ToString();
            }
        }
        #endregion

        #region ** tasks
        /// <summary>
        /// Runs the handed-over tasks one after another until none is left.
        /// </summary>
        private void RunTasks()
        {
            while (true)
            {
                string task;
                int generation;
                lock (_lock)
                {
                    if (_task == "" || _task == ButtonMarker)
                    {
                        _taskRunnerActive = false;
                        return;
                    }
                    task = _task;
                    _task = "";
                    generation = _generation;
                }

                try
                {
                    RunTask(task, generation);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("CS(RunTasks): " + task + " failed: " + ex.Message);
                }
            }
        }

        private void RunTask(string task, int generation)
        {
            switch (task)
            {
                case "StartMeasurements":
                    StartMeasurements(generation);
                    break;
                case "StopMeasurements":
                    StopMeasurements(false, generation);
                    break;
                case "StopMeasRunMon":
                    StopMeasurements(true, generation);
                    break;
                case "ResetIC":
                    RequestResetIC(generation);
                    break;
                default:
                    if (task.StartsWith(ButtonTaskPrefix, StringComparison.Ordinal))
                        RunButtonTask(task.Substring(ButtonTaskPrefix.Length));
                    else
                        Console.WriteLine("CS(RunTask): unknown task " + task);
                    break;
            }
        }

        private void StartMeasurements(int generation)
        {
            // On analog I2C and 4-wire the measurement uses the pins the registers are read
            // through, so the monitoring has to be quiet before the readers start.
            if (_zEvkitComm.GetIsAnalogI2c() || _zEvkitComm.GetIs4Wire())
            {
                lock (_lock)
                {
                    if (generation != _generation)
                        return;
                    _measurementHoldsMonitoring = true;
                    _keepMonitoringStopped = false;
                }
                UpdateMonitoring();
                WaitUntil(MonitoringIsStopped, MonitoringStopTimeout);
            }
            if (IsDropped(generation))
                return;

            GUITaskMgr("StartMeasurements");
            StateMgr("StartMeasurements");
            Publish<MeasurementsChangeState, string>("Starting");
            Publish<MeasurementsChangeState, string>("StartWorkers");
        }

        private void StopMeasurements(bool runMonitoring, int generation)
        {
            Publish<MeasurementsChangeState, string>("Stop");
            Publish<MeasurementsChangeState, string>("Stopping");
            GUITaskMgr(runMonitoring ? "StopMeasRunMon" : "StopMeasurements");
            lock (_lock)
            {
                if (generation != _generation)
                    return;
                _measurementHoldsMonitoring = false;
                _keepMonitoringStopped = !runMonitoring && _monitoringStopped;
            }

            bool readerFinished = WaitUntil(() => ReadingNotInCMDModeFinished, ReaderStopTimeout);
            if (IsDropped(generation))
                return;

            if (_zEvkitComm.GetIsAnalogI2c())
            {
                // The chip runs its analog outputs now; only a reset brings it back to command
                // mode on these pins. ResetICDone resumes the monitoring.
                RequestResetIC(generation);
                return;
            }
            if (!readerFinished && _zEvkitComm.GetIs4Wire())
            {
                // A reader that ends normally sets the pins back itself.
                Console.WriteLine("CS(StopMeasurements): reader did not finish, initializing the output pins");
                Publish<InitializeModuleOutputPins, bool>(true);
            }
            StateMgr("MeasurementsStopped");
            UpdateMonitoring();
        }

        private void RequestResetIC(int generation)
        {
            lock (_lock)
            {
                if (_pendingReset || generation != _generation)
                    return;
                _pendingReset = true;
                _resetHoldsMonitoring = true;
            }
            UpdateMonitoring();
            bool stopped = WaitUntil(MonitoringIsStopped, MonitoringStopTimeout);
            if (IsDropped(generation))
                return;

            Publish<RequestResetICEvent, string>("Monitoring." + (stopped ? Stopped : ServiceState.Running.ToString()));
        }

        private void RunButtonTask(string name)
        {
            lock (_lock)
            {
                // A task set meanwhile stays queued; the screen then sees no "Button" and the
                // wait below ends at once.
                if (_task == "")
                    _task = ButtonMarker;
                _btnState = ServiceState.Running.ToString();
            }

            Publish<MeasurementsChangeState, string>(name);

            if (!WaitUntil(() => BtnState == BtnFinished || Task != ButtonMarker, ButtonTaskTimeout))
                Console.WriteLine("CS(RunButtonTask): " + name + " not finished");

            lock (_lock)
            {
                if (_task == ButtonMarker)
                    _task = "";
            }
        }

        /// <summary>
        /// Task "": the link went away, so a running measurement is reported stopped and a
        /// pending reset or button task is dropped. The monitoring stays as it is until the next
        /// connect.
        /// </summary>
        private void DropPendingWork()
        {
            bool wasMeasuring;
            lock (_lock)
            {
                wasMeasuring = _guiState == GUIState.Measuring;
                _pendingReset = false;
                _resetHoldsMonitoring = false;
                _measurementHoldsMonitoring = false;
                _keepMonitoringStopped = _monitoringStopped;
            }
            GUITaskMgr("");
            StateMgr("");
            if (wasMeasuring)
                Publish<MeasurementsChangeState, string>("Stopping");
        }
        #endregion

        #region ** event handlers
        private void HandleRequestResetICEvent(string state)
        {
            if (state != "ResetICDone")
                return;

            lock (_lock)
            {
                _pendingReset = false;
                _resetHoldsMonitoring = false;
            }
            StateMgr("ResetICDone");
            UpdateMonitoring();
        }

        /// <summary>
        /// A (re)connect resumes a monitoring that a stop without "RunMon" or a disconnect left
        /// stopped.
        /// </summary>
        private void HandleConnectEvent(string state)
        {
            if (state != "connect")
                return;

            lock (_lock)
            {
                _keepMonitoringStopped = false;
            }
            UpdateMonitoring();
        }
        #endregion

        #region ** helpers
        /// <summary>
        /// Publishes MonitoringStateEvent "Stop" when someone needs the monitoring quiet and it is
        /// not yet, "Start" when nobody needs that any more. Stops and starts stay paired.
        /// </summary>
        private void UpdateMonitoring()
        {
            string payload = null;
            lock (_lock)
            {
                bool hold = _measurementHoldsMonitoring || _resetHoldsMonitoring || _keepMonitoringStopped;
                if (hold != _monitoringStopped)
                {
                    _monitoringStopped = hold;
                    payload = hold ? "Stop" : "Start";
                }
            }
            if (payload != null)
                Publish<MonitoringStateEvent, string>(payload);
        }

        private bool MonitoringIsStopped()
        {
            return DiagMonitoringState == Stopped && AGCMonitoringState == Stopped;
        }

        private bool IsDropped(int generation)
        {
            lock (_lock)
            {
                return generation != _generation;
            }
        }

        private static bool WaitUntil(Func<bool> condition, int timeoutMilliseconds)
        {
            int waited = 0;
            while (!condition())
            {
                if (waited >= timeoutMilliseconds)
                    return false;
                Thread.Sleep(PollMilliseconds);
                waited += PollMilliseconds;
            }
            return true;
        }

        /// <summary>
        /// Publishes on the UI thread (waiting for the subscribers) when the service was built
        /// there, else on this thread.
        /// </summary>
        private void Publish<TEvent, TPayload>(TPayload payload) where TEvent : CompositePresentationEvent<TPayload>, new()
        {
            TEvent ev = _eventAggregator.GetEvent<TEvent>();
            if (_uiContext == null || Thread.CurrentThread == _uiThread)
                ev.Publish(payload);
            else
                _uiContext.Send(_ => ev.Publish(payload), null);
        }

        /// <summary>
        /// CommunicationBusyEvent goes out without waiting, since the flags are set from workers
        /// the UI thread may be waiting for; the subscribers read the flags themselves.
        /// </summary>
        private void PublishBusy(string flag)
        {
            CommunicationBusyEvent ev = _eventAggregator.GetEvent<CommunicationBusyEvent>();
            if (_uiContext == null || Thread.CurrentThread == _uiThread)
                ev.Publish(flag);
            else
                _uiContext.Post(_ => ev.Publish(flag), null);
        }
        #endregion
    }
}
