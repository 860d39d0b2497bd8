/*
 * Runs the main screen's measurement, gain and offset, and reference encoder presenters against a
 * simulated board connected through ProgramContainer.ConnectBoard. A field initializer plugs in a
 * fresh board for each test. The constructor then registers the screens' views and presenters,
 * connects, sets the target angle to 30 degrees, and copies each register of the first two memory
 * types from the chip into the register view models. This way, edits start from the chip's values.
 * Tests poll shared state with WaitFor, and they run the test thread's WPF dispatcher with Pump
 * where the plot's timer has to fire.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using EVKComLIB;
using EvkitBoard;
using SYRELIX.domain;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.modules.content.Presenters;
using SYRELIX.modules.content.ViewModels;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.services;
using SYRELIX.services.Interfaces;
using Unity;
using Unity.Lifetime;
using Xunit;
using DomainBoardType = SYRELIX.domain.Enums.BoardType;

namespace SYRELIX.Tests
{
    /// <summary>
    /// The main screen's jobs: the output measurement (start, stop, plot, CSV log) and the gain and
    /// offset edits, and the reference encoder's read, through the presenters as ContentModule
    /// registers them, with plain views and an IPS2550 on the EVKIT stand-in connected over I2C at 5 V.
    /// </summary>
    [Collection("EVKIT board")]
    public class MeasurementTests
    {
        /// <summary>
        /// One class serves every view interface, so a single type can be registered for each
        /// screen; only DataContext is needed.
        /// </summary>
        private class PlainView : IOutputView, IGainOffsetView, IMainView, IFunctionView, IReferenceEncoderView
        {
            public object DataContext { get; set; }
        }

        private readonly IUnityContainer _container = ProgramContainer.Create(new DialogRecorder());
        /// <summary>
        /// Field initializers run before the constructor body, so this board is plugged in before
        /// ConnectBoard looks for it.
        /// </summary>
        private readonly SimulatedBoard _board = EvkitBoardStandIn.PlugIn();
        private readonly SimulatedSensor _sensor;
        private readonly IZEvkitComm _evkit;
        private readonly ICommunicationState _state;

        public MeasurementTests()
        {
            // The registrations of ContentModule for these screens, with plain views.
            _container.RegisterType<IFunctionView, PlainView>();
            _container.RegisterType<IOutputView, PlainView>();
            // Output and gain/offset presenters are singletons in this container, so every Resolve
            // in a test returns the same presenter and view model.
            _container.RegisterType<IPresenter<IOutputView, OutputViewModel>, OutputViewPresenter>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IMainView, PlainView>();
            // The main view presenter has no lifetime manager, so each Resolve builds a new one.
            _container.RegisterType<IPresenter<IMainView, MainViewModel>, MainViewPresenter>();
            _container.RegisterType<IGainOffsetView, PlainView>();
            _container.RegisterType<IPresenter<IGainOffsetView, GainOffsetViewModel>, GainOffsetViewPresenter>(new ContainerControlledLifetimeManager());

            // Connects only after the registrations, on the board plugged in by the field
            // initializer.
            ProgramContainer.ConnectBoard(_container);
            _evkit = _container.Resolve<IZEvkitComm>();
            _state = _container.Resolve<ICommunicationState>();
            var memory = _container.Resolve<IBoardMemoryService>();
            _sensor = _board.Sensors[0];
            // Every test starts with the target at 30 degrees, which the measurement and encoder
            // tests expect back as the angle.
            _sensor.AngleDegrees = 30;

            // The register images as the Function screen's read leaves them.
            foreach (var type in memory.ReadFileMemoryTypes.Take(2).Select((t, i) => new { t, i }))
                foreach (RegisterViewModel register in type.t.Registers)
                    register.Value = register.MemoryValue = _evkit.ReadRegister((uint)type.i, register.Address, out _).ToString("X4");
        }

        /// <summary>Runs the test thread's dispatcher (the draw timer's) for a while.</summary>
        private static void Pump(int milliseconds)
        {
            // PushFrame runs the dispatcher's queue on this thread until the timer clears
            // Continue, so timers and posts made from this thread run for about the given time.
            var frame = new DispatcherFrame();
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
            // The timer stops itself, so it fires only once.
            timer.Tick += (s, e) => { timer.Stop(); frame.Continue = false; };
            timer.Start();
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// The end of the log, read without denying the logger's writes (the footer is dropped
        /// when the file cannot be opened).
        /// </summary>
        private static string Tail(string file)
        {
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // Seeks back at most 64 bytes, so a log shorter than that is read whole; the
                // footer being looked for has to fit in those last bytes.
                stream.Seek(-Math.Min(stream.Length, 64), SeekOrigin.End);
                return new StreamReader(stream).ReadToEnd();
            }
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls every 50 ms up to 600 times, about 30 s. It then checks once more, so a
            // condition met at the last moment still passes and a miss fails through Assert.
            for (int i = 0; i < 600 && !condition(); i++) Thread.Sleep(50);
            Assert.True(condition());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void MeasurementGivesSamplesOnThePlotAndInTheCsvLog(bool singleEnded)
        {
            // Bit 1 of NVM word 0 selects the single-ended outputs.
            _sensor[0, 0] = (ushort)(singleEnded ? 0x2 : 0x0);
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            // Resolving returns the singleton, so this is the same view model on every Resolve in
            // the test.
            var output = _container.Resolve<IPresenter<IOutputView, OutputViewModel>>().ViewModel;
            output.UseTrigger = false;
            output.DestinationPath = file;
            output.SaveToFileBool = true;

            // The same command starts the measurement; run a second time, it stops it.
            output.StartMeasurement.Execute(null);
            // Waits for the reading to begin and the button to be enabled again, then runs the
            // dispatcher for 200 ms so the plot draws samples.
            WaitFor(() => !_state.ReadingNotInCMDModeFinished && output.StartStopButtonEnabled);
            Pump(200);
            output.StartMeasurement.Execute(null);
            WaitFor(() => output.MeasurementNotRunning && _state.ReadingNotInCMDModeFinished);
            // The footer with "End: " is written after the stop, so the file is read only once the
            // footer is there.
            WaitFor(() => Tail(file).Contains("End: "));

            // Read-outs in mV and the angle of the target, and the traces on the plot.
            Assert.Equal(30, output.Position1, 0);
            // The read-out is in mV: 2500 to 5000 here matches 2.5 to 5.0 in the log's third
            // column, so the log holds volts.
            Assert.InRange(output.Sin1, 2500, 5000);
            Assert.NotEmpty(output.PlotModel.Series);

            string[] lines = File.ReadAllLines(file);
            string[] header = lines.First(l => l.StartsWith("Index;")).Split(';');
            // Single-ended outputs give 5 columns and differential ones 7; the angle is in the
            // last column either way.
            Assert.Equal(singleEnded ? 5 : 7, header.Length);
            // The header is found by its "Index;" start because other lines may come before it;
            // the first data row follows it.
            string[] row = lines[Array.IndexOf(lines, string.Join(";", header)) + 1].Split(';');
            Assert.Equal(header.Length, row.Length);
            // The log writes numbers in the current culture, so the decimal separator is parsed
            // the same way.
            Assert.InRange(double.Parse(row[2], CultureInfo.CurrentCulture), 2.5, 5.0);
            Assert.Equal(30, double.Parse(row[header.Length - 1], CultureInfo.CurrentCulture), 0);
            File.Delete(file);
        }

        [Fact]
        public void MeasurementDoesNotStartWhenTheLogFileCannotBeOpened()
        {
            var output = _container.Resolve<IPresenter<IOutputView, OutputViewModel>>().ViewModel;
            // The folder does not exist, so the log file cannot be opened.
            output.DestinationPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "log.csv");
            output.SaveToFileBool = true;

            // The start is expected to be refused, leaving the state as it was.
            output.StartMeasurement.Execute(null);

            Assert.True(output.MeasurementNotRunning);
            Assert.True(_state.ReadingNotInCMDModeFinished);
            // The start task was never set on the communication state.
            Assert.NotEqual("StartMeasurements", _state.Task);
        }

        [Fact]
        public void OffsetEditReachesTheChipAlsoFromTheMainScreenAfterTheStandaloneScreenIsLeft()
        {
            var regions = _container.Resolve<IRegionViewService>();
            var gainOffset = _container.Resolve<IPresenter<IGainOffsetView, GainOffsetViewModel>>();

            // The standalone screen (Navigation "Calibration"), then the main screen.
            regions.AddViewToRegion<IGainOffsetView, GainOffsetViewModel>("ContentRegion");
            gainOffset.ViewModel.OffsetR1Hex = "05";
            // Offset R1 lands in the low byte of word 0x44 in memory type 1.
            Assert.Equal(0x05, _sensor[1, 0x44] & 0xFF);

            regions.AddViewToRegion<IMainView, MainViewModel>("ContentRegion");
            // The main view is the region's only active view, and its view model holds the
            // gain/offset view as BottomView.
            var main = (PlainView)_container.Resolve<Microsoft.Practices.Prism.Regions.IRegionManager>().Regions["ContentRegion"].ActiveViews.Cast<object>().Single();
            Assert.Same(gainOffset.View, ((MainViewModel)main.DataContext).BottomView);
            gainOffset.ViewModel.OffsetR1Hex = "07";
            Assert.Equal(0x07, _sensor[1, 0x44] & 0xFF);

            // It still hears the measurement state: while one runs, an edit is queued and written.
            _state.Task = "StartMeasurements";
            WaitFor(() => !gainOffset.ViewModel.MeasurementNotRunning);
            gainOffset.ViewModel.OffsetR1Hex = "09";
            WaitFor(() => (_sensor[1, 0x44] & 0xFF) == 0x09);
            _state.Task = "StopMeasurements";
            WaitFor(() => gainOffset.ViewModel.MeasurementNotRunning && _state.ReadingNotInCMDModeFinished);

            // Leaving the main screen lets go of the shared views, so the region can show them.
            regions.AddViewToRegion<IGainOffsetView, GainOffsetViewModel>("ContentRegion");
            Assert.Null(((MainViewModel)main.DataContext).BottomView);
            Assert.Null(((MainViewModel)main.DataContext).TopView);
        }

        [Fact]
        public void AFineGainCodeBeyondTheTableLeavesLaterEditsWorking()
        {
            var gainOffset = _container.Resolve<IPresenter<IGainOffsetView, GainOffsetViewModel>>();
            // 0x80 is past the fine gain table, so the setter throws IndexOutOfRangeException; the
            // offset edit after it must still be written.
            Assert.ThrowsAny<IndexOutOfRangeException>(() => gainOffset.ViewModel.FineGainR1Hex = "80");
            gainOffset.ViewModel.OffsetR1Hex = "05";
            Assert.Equal(0x05, _sensor[1, 0x44] & 0xFF);
        }

        [Fact]
        public void ReferenceEncoderIsReadWithThePulseCountTheScreenShows()
        {
            _container.RegisterType<IReferenceEncoderView, PlainView>();
            var encoder = _container.Resolve<ReferenceEncoderViewPresenter>();
            // Pressing "+" 300 times raises the pulse count away from its start, so the board's
            // count can only match if the read sends the count the screen shows.
            for (int i = 0; i < 300; i++)
                encoder.ViewModel.PulsesPerRotationCommand.Execute("+");

            encoder.ViewModel.ReadEncoderCommand.Execute(null);
            Assert.Equal((int)encoder.ViewModel.PulsesPerRotation, _board.QuadPulsesPerRotation);
            // The angle set in the constructor comes back from the encoder.
            Assert.Equal(30, encoder.ViewModel.EncoderAngle);
        }
    }
}
