/*
 * Drives the communication state resolved from the program's container by setting Task strings,
 * then checks the events it publishes, in order, on a plugged-in EVKIT board. Three recorders push
 * each measurement, monitoring and reset event into one queue with a prefix, and Next takes them
 * in arrival order. Helpers play the screens' part, the output reader's flag and the diagnostics
 * loop's state, and WaitFor polls for changes made on other threads.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Microsoft.Practices.Prism.Events;
using EvkitBoard;
using SYRELIX.domain;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.infrastructure.wpf;
using SYRELIX.services;
using SYRELIX.services.Data;
using SYRELIX.services.Enums;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace SYRELIX.Tests
{
    /// <summary>
    /// CommunicationState as the program's container holds it (see ProgramContainer), with the
    /// EVKIT stand-in plugged in,, driven by the Task strings the
    /// screens set. The tests answer the events the way the screens do: the output reader clears
    /// ReadingNotInCMDModeFinished while it runs, the monitoring loops report "Stopped",
    /// FunctionViewPresenter publishes "ResetICDone" after its reset.
    /// </summary>
    [Collection("EVKIT board")]
    public class CommunicationStateTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own container, state and
        /// subscriptions.
        /// </summary>
        private readonly IUnityContainer _c = ProgramContainer.Create(new DialogRecorder());
        private readonly IEventAggregator _events;
        private readonly IManager _manager;
        private readonly ICommunicationState _state;
        /// <summary>
        /// A single queue keeps the order across the three event kinds, and the "Meas:", "Mon:" and
        /// "Reset:" prefixes tell them apart.
        /// </summary>
        private readonly BlockingCollection<string> _seen = new BlockingCollection<string>();

        public CommunicationStateTests()
        {
            EvkitBoardStandIn.PlugIn();
            _events = _c.Resolve<IEventAggregator>();
            _manager = _c.Resolve<IManager>();
            _state = _c.Resolve<ICommunicationState>();

            // The true asks the aggregator to hold these lambdas strongly, so they stay subscribed
            // for the whole test.
            _events.GetEvent<MeasurementsChangeState>().Subscribe(s => _seen.Add("Meas:" + s), true);
            _events.GetEvent<MonitoringStateEvent>().Subscribe(s => _seen.Add("Mon:" + s), true);
            _events.GetEvent<RequestResetICEvent>().Subscribe(s => _seen.Add("Reset:" + s), true);
        }

        private string Next()
        {
            // Waits up to 10 s for the next event, and fails with "no event" instead of hanging.
            Assert.True(_seen.TryTake(out string s, 10000), "no event");
            return s;
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls up to 2000 times at 5 ms, about 10 s; the last Assert re-checks, so a
            // condition that never holds fails the test.
            for (int i = 0; i < 2000 && !condition(); i++)
                Thread.Sleep(5);
            Assert.True(condition());
        }

        private void RunReaderLikeTheOutputScreen()
        {
            // On "Stop" the flag is set back only 200 ms later, on a pool thread, so the state
            // must wait for a reader that is still running.
            _events.GetEvent<MeasurementsChangeState>().Subscribe(s =>
            {
                if (s == "StartWorkers")
                    _state.ReadingNotInCMDModeFinished = false;
                else if (s == "Stop")
                    ThreadPool.QueueUserWorkItem(_ => { Thread.Sleep(200); _state.ReadingNotInCMDModeFinished = true; });
            }, true);
        }

        [Fact]
        public void MeasurementStartsTheWorkersAndStopsAfterTheReaderHasFinished()
        {
            int busy = 0;
            // Publications can come from other threads, hence Interlocked; the test expects 4 over
            // one start and stop.
            _events.GetEvent<CommunicationBusyEvent>().Subscribe(s => Interlocked.Increment(ref busy), true);
            RunReaderLikeTheOutputScreen();

            _state.Task = "StartMeasurements";
            Assert.Equal("Meas:Starting", Next());
            Assert.Equal("Meas:StartWorkers", Next());
            Assert.False(_state.InCMDMode);
            Assert.Equal("Measuring", _state.GUITaskMgr("RefreshDiag"));

            _state.Task = "StopMeasRunMon";
            Assert.Equal("Meas:Stop", Next());
            Assert.Equal("Meas:Stopping", Next());
            // Command mode is not restored at "Stopping" but only once the reader's flag turns
            // true, about 200 ms later.
            Assert.False(_state.InCMDMode);
            WaitFor(() => _state.InCMDMode);
            Assert.True(_state.ReadingNotInCMDModeFinished);
            WaitFor(() => Volatile.Read(ref busy) == 4);
        }

        [Fact]
        public void OnAnalogI2CTheMonitoringPausesForTheMeasurementAndTheChipIsResetAfterIt()
        {
            // Connected as FunctionViewPresenter connects: an IPS2550 over I2C on its analog output pins.
            _manager.Settings.UserSettings.CommSettings.I2CAddress = 0x18;
            _manager.Settings.SessionSettings.DeviceName = "IPS25X";
            var comm = (CommunicationService)_c.Resolve<ICommunicationService>();
            var evkit = _c.Resolve<IZEvkitComm>();
            // Single throws unless exactly one board of type 0 is found.
            var device = new Device { Id = new EVKComLIB.EVKComm().DiscoverDevices(0).Single(), FriendlyId = "EVKCommBoard", Type = SYRELIX.domain.Enums.BoardType.EVKHidDevice };
            Assert.True(comm.AutoIdentifyDevice(device));
            comm.SelectedDevice = device;
            Assert.True(evkit.Connect());
            // Initialize takes the interface by its index in the interface list read from the
            // file, here the index of "I2C".
            int i2c = _c.Resolve<IBoardMemoryService>().ReadFileInterfaces.Select(i => i.Name).ToList().IndexOf("I2C");
            Assert.True(evkit.Initialize(0, i2c, 1, false, true));

            // The diagnostics loop runs until FunctionViewPresenter passes the "Stop" on to it.
            _state.DiagMonitoringState = "Running";
            _events.GetEvent<MonitoringStateEvent>().Subscribe(s => { if (s == "Stop") _state.DiagMonitoringState = "Stopped"; }, true);
            RunReaderLikeTheOutputScreen();

            _state.Task = "StartMeasurements";
            // On this analog I2C setup, monitoring is told to stop before the measurement starts.
            Assert.Equal("Mon:Stop", Next());
            Assert.Equal("Meas:Starting", Next());
            Assert.Equal("Meas:StartWorkers", Next());
            Assert.False(_state.InCMDMode);

            _state.Task = "StopMeasRunMon";
            Assert.Equal("Meas:Stop", Next());
            Assert.Equal("Meas:Stopping", Next());
            // The reset request carries the monitoring state, here "Stopped" because the test's
            // handler above answered the "Stop".
            Assert.Equal("Reset:Monitoring.Stopped", Next());
            Assert.True(_state.PendingReset);
            Assert.False(_state.InCMDMode);

            // FunctionViewPresenter's reset brings the chip back into command mode.
            Assert.True(evkit.ResetIC(0));
            // The test plays FunctionViewPresenter here: it clears PendingReset and announces the
            // reset, and the state answers with "Mon:Start" and is back in command mode.
            _state.PendingReset = false;
            _events.GetEvent<RequestResetICEvent>().Publish("ResetICDone");
            Assert.Equal("Mon:Start", Next());
            Assert.True(_state.InCMDMode);
            evkit.Disconnect();
        }

        [Fact]
        public void ResetWaitsForTheMonitoringOnceAndResumesItWhenDone()
        {
            // The diagnostics loop never reports "Stopped": the reset goes ahead without the memory read.
            _state.DiagMonitoringState = "Running";
            _state.Task = "ResetIC";
            Assert.Equal("Mon:Stop", Next());
            // With the loop still "Running", the request carries that state, and the reset is left
            // pending.
            Assert.Equal("Reset:Monitoring.Running", Next());
            Assert.True(_state.PendingReset);

            WaitFor(() => _state.Task == "");
            // A second ResetIC while the reset is pending queues no event: the next one taken is
            // the RefreshDiag.
            _state.Task = "ResetIC";
            WaitFor(() => _state.Task == "");
            _state.Task = "ButtonTask.RefreshDiag";
            Assert.Equal("Meas:RefreshDiag", Next());

            _state.PendingReset = false;
            _events.GetEvent<RequestResetICEvent>().Publish("ResetICDone");
            Assert.Equal("Mon:Start", Next());
            // The test's own ResetICDone is recorded after "Mon:Start", which the state publishes
            // in answer to it.
            Assert.Equal("Reset:ResetICDone", Next());
        }

        [Fact]
        public void ButtonTaskRunsOnTheScreenUntilItReportsFinished()
        {
            string taskSeen = null;
            _events.GetEvent<MeasurementsChangeState>().Subscribe(s =>
            {
                // Records Task while the screen handles the event; during a button task it reads
                // "Button".
                taskSeen = _state.Task;
                if (s == "UpdateMasterGain")
                    _state.BtnState = "Finished";
            }, true);

            _state.Task = "ButtonTask.UpdateMasterGain";
            Assert.Equal("Meas:UpdateMasterGain", Next());
            WaitFor(() => _state.Task == "");
            Assert.Equal("Button", taskSeen);

            // A task no screen finishes is given up after its timeout.
            _state.Task = "ButtonTask.Unknown";
            Assert.Equal("Meas:Unknown", Next());
            // No screen reports this task finished, so half a second later it is still running,
            // until its timeout clears Task and BtnState returns to "Running".
            Thread.Sleep(500);
            Assert.Equal("Button", _state.Task);
            WaitFor(() => _state.Task == "");
            Assert.Equal("Running", _state.BtnState);
        }
    }
}
