/*
 * Drives the program's dialog and menu presenters, resolved from a container that
 * ProgramContainer.Create builds anew for each test instance, and checks the state each presenter
 * leaves behind. Each instance also gets a temp folder named with a new GUID, which Dispose
 * deletes. The class shares one collection with the board tests, so the simulated board is never
 * plugged in by two tests at once. Work the presenters post to the UI thread lands in the
 * QueueContext only while a body runs through OnUiThread. The test then pumps it with PumpUntil,
 * so the posts run on the test thread in the order they were posted, until the view model reaches
 * the state under test.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using EVKComLIB;
using EvkitBoard;
using Microsoft.Practices.Prism.Events;
using SYRELIX.domain;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.modules.content.Presenters;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.services;
using SYRELIX.services.EntityCollections;
using SYRELIX.services.Enums;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using Unity;
using Xunit;
using DomainBoardType = SYRELIX.domain.Enums.BoardType;

namespace SYRELIX.Tests
{
    /// <summary>
    /// The dialogs' and menu pages' jobs (console, communication settings, password, update check,
    /// firmware update) through their presenters as the program's container builds them. Work the
    /// program hands to the UI thread (BackgroundWorker reports, the update check's continuation)
    /// waits in a <see cref="QueueContext"/> until the test pumps it.
    /// </summary>
    [Collection("EVKIT board")]
    public class DialogsTests : IDisposable
    {
        /// <summary>
        /// Views with nothing but a DataContext, so the container can build the presenters that
        /// take these view interfaces without creating any window.
        /// </summary>
        private class ConsoleView : ICommandConsoleView { public object DataContext { get; set; } }
        private class CommSettingsView : ICommSettingsView { public object DataContext { get; set; } }
        private class UpdateView : IUpdateDialogView { public object DataContext { get; set; } }
        private class WriteMemoryView : IWriteMemoryView { public object DataContext { get; set; } }

        /// <summary>
        /// Stands where the dispatcher would: posts wait in a queue and run, in order, on the
        /// thread that pumps.
        /// </summary>
        private class QueueContext : SynchronizationContext
        {
            /// <summary>
            /// Posts may be added from any thread, which BlockingCollection allows; only PumpUntil
            /// takes them out.
            /// </summary>
            private readonly BlockingCollection<Action> _posts = new BlockingCollection<Action>();
            /// <summary>
            /// Counts the posts PumpUntil has run, including those from earlier pumps; the update
            /// tests pump until exactly one has run.
            /// </summary>
            public int Ran;

            /// <summary>
            /// The callback is wrapped together with its state, so the queue holds plain actions.
            /// Send is not overridden, so the base class runs it at once on the calling thread.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) { _posts.Add(() => d(state)); }
            /// <summary>
            /// Returns itself, so code that copies the current context still posts into this same
            /// queue rather than into a separate one.
            /// </summary>
            public override SynchronizationContext CreateCopy() { return this; }

            /// <summary>
            /// Checks done before each take, so it returns at once if the state is already reached.
            /// Posts run on the caller's thread.
            /// </summary>
            public void PumpUntil(Func<bool> done)
            {
                Stopwatch watch = Stopwatch.StartNew();
                while (!done())
                {
                    Assert.True(watch.ElapsedMilliseconds < 30000, "timed out");
                    // Waiting at most 50 ms per take lets the loop check done again even when
                    // nothing is posted. A post that throws ends the pump and fails the test, and
                    // Ran counts only the posts that returned.
                    if (_posts.TryTake(out Action post, 50)) { post(); Ran++; }
                }
            }
        }

        private readonly QueueContext _ui = new QueueContext();
        /// <summary>
        /// Each test builds its own container with a new DialogRecorder, so singletons and recorded
        /// dialogs never carry over from one test to the next.
        /// </summary>
        private readonly IUnityContainer _container = ProgramContainer.Create(new DialogRecorder());
        private readonly IManager _manager;
        private readonly string _temp = Path.Combine(Path.GetTempPath(), "dialogstests-" + Guid.NewGuid().ToString("N"));

        public DialogsTests()
        {
            Directory.CreateDirectory(_temp);
            // The manager is a singleton instance in this container, so settings the tests change
            // here are the ones the presenters read.
            _manager = _container.Resolve<IManager>();
            // Registered after Create, which leaves the services' registrations as they are; the
            // presenters resolved later need these views.
            _container.RegisterType<ICommandConsoleView, ConsoleView>();
            _container.RegisterType<ICommSettingsView, CommSettingsView>();
            _container.RegisterType<IUpdateDialogView, UpdateView>();
            _container.RegisterType<IWriteMemoryView, WriteMemoryView>();
            // Backs the communication settings dialog's speed choices, which the settings test
            // picks from by description.
            _container.RegisterType<II2CSpeedCollection, I2CSpeedCollection>();
        }

        public void Dispose()
        {
            Directory.Delete(_temp, true);
        }

        /// <summary>
        /// Runs the test's body with the queue as the thread's context, as the program's code runs
        /// on the UI thread; xunit's own context is back before xunit continues.
        /// </summary>
        private void OnUiThread(Action body)
        {
            // Only the body sees the queue: code that captures SynchronizationContext.Current
            // while the body runs posts into _ui, so PumpUntil has to be called inside the body to
            // run those posts.
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(_ui);
            try { body(); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        [Fact]
        public void ScriptRunsLineByLineInOrderAndUnblocksTheConsole()
        {
            string script = Path.Combine(_temp, "script.txt");
            // The second line has leading spaces, and the expected output echoes it without them.
            File.WriteAllLines(script, new[] { "RR 01", "  WR 02 0003", "RR 03" });
            _manager.Settings.UserSettings.CommandConsolePresenter_ScriptSourcePath = script;
            var console = _container.Resolve<CommandConsoleViewPresenter>();

            OnUiThread(() =>
            {
                // Execute returns while the script is still running, and both commands stay
                // disabled until then; pumping until the script command is enabled again runs the
                // work posted back to the queue.
                console.ViewModel.ExecuteScriptCommand.Execute(null);
                Assert.False(console.ViewModel.ExecuteScriptCommand.CanExecute(null));
                Assert.False(console.ViewModel.ExecuteSingleCommand.CanExecute(null));
                _ui.PumpUntil(() => console.ViewModel.ExecuteScriptCommand.CanExecute(null));
            });

            // No board is connected, so every line comes back with the service's refusal; the
            // trailing newline gives a last, empty line that sends nothing.
            Assert.Equal("RR 01\r\nError: no device connected\r\n" + "WR 02 0003\r\nError: no device connected\r\n"
                         + "RR 03\r\nError: no device connected\r\n", console.ViewModel.OutputString);
            // The single-command button is enabled again together with the script button.
            Assert.True(console.ViewModel.ExecuteSingleCommand.CanExecute(null));
        }

        [Fact]
        public void SingleCommandGoesOverI2CToTheChipAndItsResponseIsShown()
        {
            SimulatedBoard board = EvkitBoardStandIn.PlugIn();
            // Connects through the program's own services at I2C address 0x18, on the fresh board
            // just plugged in.
            ProgramContainer.ConnectBoard(_container);
            var console = _container.Resolve<CommandConsoleViewPresenter>();
            var state = _container.Resolve<ICommunicationState>();

            console.ViewModel.SingleCommand = "rr 05";
            OnUiThread(() =>
            {
                console.ViewModel.ExecuteSingleCommand.Execute(null);
                // Pumps posted work until the communication state reports that the command's read
                // has finished.
                _ui.PumpUntil(() => state.ReadingInCMDModeTabFinished);
            });

            // The simulated chip has no command interpreter: it refuses the frame, and that
            // refusal is the response shown.
            Assert.Equal(1, board.Sensors[0].FrameErrors);
            Assert.Equal("rr 05\r\nError: command not acknowledged by the device\r\n", console.ViewModel.OutputString);
            // The input box is cleared once the command has been sent.
            Assert.Equal("", console.ViewModel.SingleCommand);
            _container.Resolve<IZEvkitComm>().Disconnect();
        }

        /// <summary>Points the services' UpdateListAddress setting at the given address.</summary>
        private static void SetUpdateListAddress(string address)
        {
            // Settings is looked up by name in the services assembly, and its static Default is
            // read by reflection. The value is set through SettingsBase's indexer, so the key must
            // match the setting's name. Default is one shared object, so the change lasts for the
            // rest of the process, and each update test sets the address it needs itself.
            var settings = (SettingsBase)typeof(UpdateService).Assembly.GetType("SYRELIX.services.Properties.Settings").GetProperty("Default").GetValue(null);
            settings["UpdateListAddress"] = address;
        }

        [Fact]
        public void UpdateDialogIsFilledFromTheUpdateListTheSettingNames()
        {
            // The list has two entries, Id 4 and Id 3. The dialog is expected to show Id 4, which
            // comes first in the list and has the higher version.
            string list = Path.Combine(_temp, "EVK_INFO.xml");
            File.WriteAllText(list, "<ArrayOfUpdateInfo>"
                + "<UpdateInfo><Id>4</Id><NewVersion>9.2.0.1</NewVersion><Source>https://updates.example/evk.zip</Source>"
                + "<Infos><string>Faster ADC reading</string><string>IPS2200 SPI fix</string></Infos><ReleaseDate>2026-11-02T00:00:00</ReleaseDate></UpdateInfo>"
                + "<UpdateInfo><Id>3</Id><NewVersion>9.1.0.0</NewVersion><Source>https://updates.example/old.zip</Source><Infos /></UpdateInfo>"
                + "</ArrayOfUpdateInfo>");
            // A file URI, so the update check reads the list from disk through the same setting
            // that otherwise holds a web address.
            SetUpdateListAddress(new Uri(list).AbsoluteUri);

            UpdateDialogViewPresenter dialog = null;
            OnUiThread(() =>
            {
                // The presenter is resolved inside the body because the test expects the update
                // check's result to come back as a post to _ui. Pumping until one post has run
                // lets that post fill the view model.
                dialog = _container.Resolve<UpdateDialogViewPresenter>();
                _ui.PumpUntil(() => _ui.Ran == 1);
            });

            Assert.Equal("9.2.0.1", dialog.ViewModel.NewVersion);
            Assert.Equal(4, dialog.ViewModel.UpdateId);
            Assert.Equal("https://updates.example/evk.zip", dialog.ViewModel.UpdateSourceUrl);
            Assert.Equal(new DateTime(2026, 11, 2), dialog.ViewModel.ReleaseDate);
            // Every info line is followed by CRLF, the last one included.
            Assert.Equal("Faster ADC reading\r\nIPS2200 SPI fix\r\n", dialog.ViewModel.AdditionalInformation);
        }

        [Fact]
        public void UnreachableUpdateListLeavesTheDialogEmpty()
        {
            // The file is never created, so reading the list fails.
            SetUpdateListAddress(new Uri(Path.Combine(_temp, "missing.xml")).AbsoluteUri);

            UpdateDialogViewPresenter dialog = null;
            OnUiThread(() =>
            {
                // Even though the read fails, one post is still expected to reach the queue.
                dialog = _container.Resolve<UpdateDialogViewPresenter>();
                _ui.PumpUntil(() => _ui.Ran == 1);
            });

            // With no list to read, the dialog's fields stay at their defaults.
            Assert.Null(dialog.ViewModel.NewVersion);
            Assert.Null(dialog.ViewModel.AdditionalInformation);
        }

        [Fact]
        public void SavedCommunicationSettingsGoIntoTheUserSettings()
        {
            var settings = _manager.Settings.UserSettings.CommSettings;
            // Speed is set to 0 first, so the 2 asserted after the save can only come from the
            // chosen item.
            settings.I2CSpeed = 0;
            var dialog = _container.Resolve<CommSettingsViewPresenter>();
            dialog.ViewModel.I2CAddress = 0x22;
            // The "1 MHz" entry is expected to be stored as speed 2.
            dialog.ViewModel.I2CSpeedItem = dialog.ViewModel.I2CSpeedCollection.Single(s => s.Description == "1 MHz");
            // The flag is flipped from whatever the settings already hold, so the assertion shows
            // the saved value rather than a default.
            dialog.ViewModel.IntegrityCheck = !settings.IntegrityCheck;
            bool integrityCheck = dialog.ViewModel.IntegrityCheck;

            // Closing the "Communication Settings" window afterwards needs WPF, which Mono lacks.
            Assert.NotNull(Record.Exception(() => dialog.ViewModel.SaveSettingsCommand.Execute(null)));

            // The save writes the settings before the step that throws, so these values are
            // already in place even though Execute failed.
            Assert.Equal(0x22, settings.I2CAddress);
            Assert.Equal(2, settings.I2CSpeed);
            Assert.Equal(integrityCheck, settings.IntegrityCheck);
        }

        [Fact]
        public void WrongPasswordLeavesTheModeLocked()
        {
            var locked = _container.Resolve<ILockedContentService>();
            bool accepted = false;
            // Passing true keeps a strong reference to the handler; with Prism's weak reference
            // the lambda could be collected, and accepted would stay false for the wrong reason.
            _container.Resolve<IEventAggregator>().GetEvent<PasswordAcceptedEvent>().Subscribe(s => accepted = true, true);

            Assert.Equal((int)LockedContent.Locked, locked.Unlocked);
            // A wrong password gives false, leaves Unlocked as it was and publishes no
            // PasswordAcceptedEvent.
            Assert.False(locked.Unlock("expert"));
            Assert.Equal((int)LockedContent.Locked, locked.Unlocked);
            Assert.False(accepted);
        }

        /// <summary>
        /// Reads the compiled WPF resource set, named after the assembly plus .g.resources, and
        /// looks for the icon among its keys.
        /// </summary>
        [Fact]
        public void DialogWindowIconIsAResourceOfTheProgram()
        {
            // DialogService gives every dialog window the icon pack://application:,,,/idt.ico.
            using (Stream stream = System.Reflection.Assembly.Load("SYRELIX.presentation").GetManifestResourceStream("SYRELIX.presentation.g.resources"))
            using (var resources = new System.Resources.ResourceReader(stream))
                Assert.Contains("idt.ico", resources.Cast<System.Collections.DictionaryEntry>().Select(e => (string)e.Key));
        }

        [Fact]
        public void FirmwareUpdateStartedFromTheDialogReaches100Percent()
        {
            // A second-type board, so discovery by EVK_BOARD_TYPE2 finds exactly one device.
            EvkitBoardStandIn.PlugIn(EvkitBoardKind.Type2);
            var comm = _container.Resolve<ICommunicationService>();
            // The device is set directly, not through ConnectBoard, which discovers only type 0
            // boards; the firmware write goes through the selected device.
            comm.SelectedDevice = new Device { Id = new EVKComm().DiscoverDevices((int)EVKComLIB.BoardType.EVK_BOARD_TYPE2).Single(), FriendlyId = "EVKCommBoard ", Type = DomainBoardType.EVKHidDevice2 };
            string mot = Path.Combine(_temp, "image.mot");
            // Bytes 0 to 199 are all distinct, so a shifted or dropped byte shows up in the flash
            // comparison.
            byte[] data = Enumerable.Range(0, 200).Select(i => (byte)i).ToArray();
            // An S3 data record at 0xFFF80040 and an S7 end record, both built by the board tests'
            // helper.
            File.WriteAllLines(mot, new[] { BoardTests.SRecord('3', 0xFFF80040, data), BoardTests.SRecord('7', 0xFFF80040, new byte[0]) });

            using (var bootloader = new BoardTests())
            {
                bootloader.PlugStandIn();
                var dialog = _container.Resolve<WriteMemoryViewPresenter>();
                dialog.ViewModel.SourcePath = mot;
                int highest = 0;
                // Keeps the highest progress seen on any property change, because the test checks
                // that value, not the final one, for 100.
                dialog.ViewModel.PropertyChanged += (s, e) => highest = Math.Max(highest, dialog.ViewModel.WritingProgress);

                OnUiThread(() =>
                {
                    dialog.ViewModel.WriteMemoryCommand.Execute(null);
                    // CurrentlyWriting is already true when Execute returns, so the write runs in
                    // the background and reports back through the queue.
                    Assert.True(dialog.ViewModel.CurrentlyWriting);
                    _ui.PumpUntil(() => !dialog.ViewModel.CurrentlyWriting);
                });

                Assert.Equal(100, highest);
                Assert.Equal("WriteMemoryViewPresenter.TextBlock.Text.StatusTextReady", dialog.ViewModel.StatusText);
                Assert.Equal("LightBlue", dialog.ViewModel.ProgressBarColor);
                // The service no longer reports an update in progress once the dialog has
                // finished.
                Assert.False(comm.FirmwareUpdateInProgress);
                // Three 128-byte pages from 0xFFF80000: 64 erased bytes, the image, erased bytes.
                byte[] expected = Enumerable.Repeat((byte)0xFF, 384).ToArray();
                // Pages start at 0xFFF80000 and the image at 0xFFF80040, an offset of 64. The 200
                // bytes fill offsets 64 to 263, and 264 to 383 stay 0xFF: three pages of 128 bytes
                // make 384.
                data.CopyTo(expected, 64);
                Assert.Equal(expected, File.ReadAllBytes(bootloader.FlashImage));
            }
        }
    }
}
