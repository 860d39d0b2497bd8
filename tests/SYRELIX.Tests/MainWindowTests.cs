using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using EVKComLIB;
using EvkitBoard;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using SYRELIX.domain;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.modules.content.Presenters;
using SYRELIX.modules.content.ViewModels;
using SYRELIX.modules.content.Views.Interfaces;
using SYRELIX.services;
using SYRELIX.services.Events;
using SYRELIX.services.Interfaces;
using Unity;
using Xunit;
using DomainBoardType = SYRELIX.domain.Enums.BoardType;

namespace SYRELIX.Tests
{
    /// <summary>
    /// The main window's screens (Function, Statusbar, MenuBanner, ConfigureCore, Navigation with
    /// MemoryEdit) through their presenters, built by the container as the content module builds
    /// them, with plain views and the EVKIT stand-in plugged in. ActiveDevice cannot be built
    /// under Mono (its lamp brushes are WPF types), so a test selects the board as its selection
    /// handler does. Function's connect initializer names Application.Current, so Mono cannot
    /// compile it: the tests connect through the services before the Function presenter exists,
    /// and press a memory type's Read/Write (which that initializer wires) through its handler.
    /// </summary>
    [Collection("EVKIT board")]
    public class MainWindowTests
    {
        /// <summary>
        /// One class stands in for all six view interfaces and carries only the DataContext the
        /// presenters are given, so each screen is built around a bare object rather than a WPF
        /// control.
        /// </summary>
        private class View : IFunctionView, IStatusbarView, IMenuBannerView, IConfigureCoreView, INavigationView, IMemoryEditView
        {
            public object DataContext { get; set; }
        }

        /// <summary>
        /// The same recorder is handed to the container, so Boxes holds the message boxes the
        /// presenters raised. FileName is what a test sets before a command that asks for a file.
        /// </summary>
        private readonly DialogRecorder _dialogs = new DialogRecorder();
        private readonly IUnityContainer _container;
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a freshly plugged-in board
        /// with default sensors.
        /// </summary>
        private readonly SimulatedBoard _board = EvkitBoardStandIn.PlugIn();
        private readonly CommunicationService _comm;
        private readonly IZEvkitComm _evkit;
        private readonly IBoardMemoryService _memory;
        private readonly IEventAggregator _events;
        private readonly IManager _manager;

        public MainWindowTests()
        {
            _container = ProgramContainer.Create(_dialogs);
            // Every view interface resolves to View, so resolving a presenter gives it a plain
            // view.
            _container.RegisterType<IFunctionView, View>();
            _container.RegisterType<IStatusbarView, View>();
            _container.RegisterType<IMenuBannerView, View>();
            _container.RegisterType<IConfigureCoreView, View>();
            _container.RegisterType<INavigationView, View>();
            _container.RegisterType<IMemoryEditView, View>();
            // Registered under its generic presenter interface so that resolving that interface
            // yields the real memory edit presenter with a plain View.
            _container.RegisterType<IPresenter<IMemoryEditView, MemoryEditViewModel>, MemoryEditViewPresenter>();
            _manager = _container.Resolve<IManager>();
            // 0x18 is address 24, the value the write test later expects to be left unchanged.
            _manager.Settings.UserSettings.CommSettings.I2CAddress = 0x18;
            _manager.Settings.SessionSettings.DeviceName = _manager.Settings.ConfigurationSettings.Device_IPS2550;
            _comm = (CommunicationService)_container.Resolve<ICommunicationService>();
            _evkit = _container.Resolve<IZEvkitComm>();
            _memory = _container.Resolve<IBoardMemoryService>();
            _events = _container.Resolve<IEventAggregator>();
        }

        /// <summary>
        /// Finds and identifies the board and selects it as ActiveDeviceViewPresenter's selection
        /// handler does.
        /// </summary>
        private void SelectBoard()
        {
            var device = new Device { Id = new EVKComm().DiscoverDevices(0).Single(), FriendlyId = "EVKCommBoard", Type = DomainBoardType.EVKHidDevice };
            Assert.True(_comm.AutoIdentifyDevice(device));
            _comm.SelectedDevice = device;
            // Publishes SelectedDeviceEvent with true as the selection handler would, so any
            // presenter resolved before this call hears of the new board.
            _events.GetEvent<SelectedDeviceEvent>().Publish(true);
        }

        private void LoadProfile()
        {
            // Fills ReadFileMemoryTypes without a board. The navigation test's row headers show
            // FTP at index 0 and SRB at index 1 for this profile.
            Assert.True(_memory.ReadTextFile(Path.GetFullPath(Path.Combine("Profiles", "IPS2550_I2C.xml"))));
        }

        private static void Until(Func<bool> done)
        {
            // Polls every 20 ms for at most 500 tries, about ten seconds. The check after the loop
            // makes a timeout fail the test rather than fall through.
            for (int i = 0; i < 500 && !done(); i++) Thread.Sleep(20);
            Assert.True(done());
        }

        /// <summary>The command a memory type's Read or Write button carries after a connect.</summary>
        private static void Press(FunctionViewPresenter function, string handler, int memoryType)
        {
            // The handlers are non-public, so reflection calls them by name with the memory type
            // index. A name that is not found makes GetMethod return null, and Invoke then throws.
            typeof(FunctionViewPresenter).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(function, new object[] { memoryType });
        }

        [Fact]
        public void SelectedBoardOffersConnectAndTheSwitchesAreSavedAlsoAfterAnUnplug()
        {
            // Resolved before SelectBoard so the presenter receives the selection event; the
            // IPS2550 then offers only I2C and shows the module selector.
            var function = _container.Resolve<FunctionViewPresenter>();
            SelectBoard();
            FunctionViewModel vm = function.ViewModel;
            Assert.True(vm.ConnectButtonEnabled);
            Assert.Equal(new[] { "I2C" }, vm.CommTypes);
            Assert.Equal("Visible", vm.ModuleSelectVisibilityState);

            // ActiveDevice reports the unplugged board; the switches must still be handled.
            _events.GetEvent<ResetConnectionStateEvent>().Publish("");
            // VDD index 0 and 1 land directly in CommSettings.SelectedVdd. The module index goes
            // both to CommSettings.SelectedDevice and to the selected device's Module, even after
            // the reset event.
            var comm = _manager.Settings.UserSettings.CommSettings;
            vm.SelectedVddIndex = 0;
            Assert.Equal(0, comm.SelectedVdd);
            vm.SelectedVddIndex = 1;
            Assert.Equal(1, comm.SelectedVdd);
            vm.SelectedModuleIndex = 1;
            Assert.Equal(1, comm.SelectedDevice);
            Assert.Equal(1, _comm.SelectedDevice.Module);
        }

        [Fact]
        public void ConnectWithoutTheBoardIsReported()
        {
            var function = _container.Resolve<FunctionViewPresenter>();
            SelectBoard();
            // Detaching after selection makes the connect command fail. Boxes keeps each box as
            // its caption, a colon and its message.
            _board.Attached = false;
            function.ViewModel.ConnectToDeviceCommand.Execute(null);
            Assert.False(_comm.IsConnected);
            Assert.Contains("Error: FunctionViewPresenter.ConnectionFailedError.LogMessage", _dialogs.Boxes);
        }

        [Fact]
        public void UnknownBoardIsIdentifiedFromADescriptionFile()
        {
            var function = _container.Resolve<FunctionViewPresenter>();
            // A device with an unknown Id that was never auto-identified has no description, so
            // the presenter offers identification instead of connect.
            _comm.SelectedDevice = new Device { Id = "board", FriendlyId = "EVKCommBoard", Type = DomainBoardType.EVKHidDevice };
            _events.GetEvent<SelectedDeviceEvent>().Publish(true);
            Assert.Equal("Visible", function.ViewModel.IdentifyDeviceVisibilityState);

            // GetTempFileName creates an empty file, which is no description, so XmlDescription
            // stays empty and an error box is recorded.
            _dialogs.FileName = Path.GetTempFileName();
            function.ViewModel.IdentifyDeviceCommand.Execute(null);
            Assert.Equal("", _comm.SelectedDevice.XmlDescription);
            Assert.Contains("Error: Could not load the description file", _dialogs.Boxes);

            // A real profile names the device IPS2550 and swaps the identify control for connect.
            _dialogs.FileName = Path.GetFullPath(Path.Combine("Profiles", "IPS2550_I2C.xml"));
            function.ViewModel.IdentifyDeviceCommand.Execute(null);
            Assert.Equal("IPS2550", _comm.SelectedDevice.Name);
            Assert.Equal("Visible", function.ViewModel.ConnectVisibilityState);
            Assert.Equal("Collapsed", function.ViewModel.IdentifyDeviceVisibilityState);
        }

        [Fact]
        public void MemoryTypeIsReadIntoTheImageAndAChangedRegisterIsWrittenBack()
        {
            SelectBoard();
            Assert.True(_evkit.Connect());
            Assert.True(_evkit.Initialize(0, 0, 1));
            SimulatedSensor sensor = _board.Sensors[0];
            sensor[1, 0x40] = 0x0030; // sysconf1: sub-slave 3, so the I2C address stays 24
            // SRB word 0x50 is seeded on the chip so the read has a known value to bring into the
            // image.
            sensor[1, 0x50] = 0x0123;
            var function = _container.Resolve<FunctionViewPresenter>();
            var status = _container.Resolve<StatusbarViewPresenter>();
            // Index 1 is SRB; the register is kept to watch both its edited Value and its
            // MemoryValue.
            RegisterViewModel register = _memory.ReadFileMemoryTypes[1].Registers.First(r => r.Address == 0x50);

            Press(function, "HandleReadMemoryCommand", 1);
            // The read ends asynchronously, so the test waits for the finished message in the
            // status bar.
            Until(() => status.ViewModel.StatusMessage == "FunctionViewPresenter.ReadMemoryFinished.Message");
            Assert.Equal("0123", register.Value);
            Assert.Equal("0123", register.MemoryValue);
            Assert.Equal(100, status.ViewModel.ProgressPercent);

            int written = -1;
            // written starts at -1 so any payload ends the wait; passing true keeps a strong
            // reference, so the lambda is not collected while the test waits.
            _events.GetEvent<WriteClickEvent>().Subscribe(m => written = m, true);
            register.Value = "0456";
            Press(function, "HandleWtriteMemoryCommand", 1);
            Until(() => written >= 0);
            // The payload is the memory type that was pressed, 1 for SRB.
            Assert.Equal(1, written);
            Assert.Equal(0x456, sensor[1, 0x50]);
            Assert.Equal("0456", register.MemoryValue);
            Assert.Equal("FunctionViewPresenter.WriteMemoryFinished.Message", status.ViewModel.StatusMessage);
            Assert.Equal(0x18, _manager.Settings.UserSettings.CommSettings.I2CAddress);

            // A register that does not take the write fails the read-back.
            sensor.ReadOnlyAddresses.Add(0x44);
            _memory.ReadFileMemoryTypes[1].Registers.First(r => r.Address == 0x44).Value = "0015";
            Press(function, "HandleWtriteMemoryCommand", 1);
            Until(() => _dialogs.Boxes.Contains("Error: FunctionViewPresenter.MemoryWrteVerifyMismatchError.Message"));
            _evkit.Disconnect();
        }

        [Fact]
        public void ResetICReloadsTheChipAndReadsAllMemoryAgain()
        {
            SelectBoard();
            Assert.True(_evkit.Connect());
            Assert.True(_evkit.Initialize(0, 0, 1));
            SimulatedSensor sensor = _board.Sensors[0];
            sensor[0, 0x10] = 0x0077;
            var function = _container.Resolve<FunctionViewPresenter>();
            bool done = false;
            // The flag is or-ed so a later RequestResetICEvent with another payload cannot clear
            // it once ResetICDone has arrived.
            _events.GetEvent<RequestResetICEvent>().Subscribe(s => done |= s == "ResetICDone", true);

            function.ViewModel.ResetICCommand.Execute(null);
            Until(() => done);
            // Both the FTP word at 0x10 and SRB word 0x50 read 0x0077 after the reset, so the chip
            // reloaded SRB from NVM and every memory type was read again.
            Assert.Equal("0077", _memory.ReadFileMemoryTypes[1].Registers.First(r => r.Address == 0x50).Value);
            Assert.Equal("0077", _memory.ReadFileMemoryTypes[0].Registers.First(r => r.Address == 0x10).Value);
            _evkit.Disconnect();
        }

        [Fact]
        public void ResetICWithTheBoardGoneIsReportedAndDisconnects()
        {
            SelectBoard();
            Assert.True(_evkit.Connect());
            Assert.True(_evkit.Initialize(0, 0, 1));
            var function = _container.Resolve<FunctionViewPresenter>();
            bool done = false;
            _events.GetEvent<RequestResetICEvent>().Subscribe(s => done |= s == "ResetICDone", true);

            // Detaching before the command makes the reset fail, yet ResetICDone still arrives, so
            // the wait ends and the dropped connection can be checked.
            _board.Attached = false;
            function.ViewModel.ResetICCommand.Execute(null);
            Until(() => done);
            Assert.Contains("Error: Could not connect to the IC!", _dialogs.Boxes);
            Assert.False(_comm.IsConnected);
        }

        [Fact]
        public void BitFieldEditReachesTheRegisterAndTheAddressList()
        {
            LoadProfile();
            var core = _container.Resolve<ConfigureCoreViewPresenter>();
            RegisterViewModel sysconf1 = _memory.ReadFileMemoryTypes[0].Registers.First(r => r.Name == "sysconf1");

            // Writing 3 into the field that starts at bit 4 gives 0x30, which the core screen
            // shows as address 24 (0x18).
            sysconf1.RegisterBits.First(b => b.Name == "i2c_sub_slave").Value = 3;
            Assert.Equal("0030", sysconf1.Value);
            Assert.Equal("24 (0x18)", core.ViewModel.I2CSlaveAddr1);

            // With the pin select set, both addresses are offered and the configured one marked.
            sysconf1.RegisterBits.First(b => b.Name == "i2c_addr_mode").Value = 1;
            // Bit 0 set gives 0x31. The first entry becomes 17 (0x11), and the configured 24 moves
            // to the second entry with the star beside it.
            Assert.Equal("0031", sysconf1.Value);
            Assert.Equal("17 / 0x11", core.ViewModel.I2CSlaveAddr1);
            Assert.Equal("24 / 0x18", core.ViewModel.I2CSlaveAddr2);
            Assert.Equal("*", core.ViewModel.I2CSlaveAddr2m);
        }

        [Fact]
        public void MemoryDumpIsSavedAndLoadedBackAndTheLogFolderEntryReportsFailure()
        {
            LoadProfile();
            var menu = _container.Resolve<MenuBannerViewPresenter>();
            var status = _container.Resolve<StatusbarViewPresenter>();
            RegisterViewModel register = _memory.ReadFileMemoryTypes[1].Registers.First(r => r.Address == 0x50);
            register.Value = "0123";
            // A unique .csv path in the temp folder answers both the save dialog and the later
            // load dialogs.
            _dialogs.FileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");

            menu.ViewModel.SaveMemoryDumpCommand.Execute(null);
            Assert.Equal("MenuBannerViewPresenter.ExecuteSaveMemoryDumpCommand.Success - " + _dialogs.FileName, status.ViewModel.StatusMessage);

            // Clearing the value before loading proves 0123 came back from the file; the load also
            // publishes LoadMemoryDumpAndDisconnectedEvent and marks the menu as loaded.
            register.Value = "0000";
            bool offline = false;
            _events.GetEvent<LoadMemoryDumpAndDisconnectedEvent>().Subscribe(s => offline = true, true);
            menu.ViewModel.LoadMemoryDumpCommand.Execute(null);
            Assert.Equal("0123", register.Value);
            Assert.True(offline);
            Assert.True(menu.ViewModel.IsLoaded);
            Assert.Equal("Memory dump loaded!", status.ViewModel.StatusMessage);

            // FTP has 64 words (0h to 3Fh, as the navigation test counts), so a line at 7F makes
            // the load stop with a status that begins with "Line ".
            File.AppendAllText(_dialogs.FileName, "FTP;7F;0001" + Environment.NewLine);
            menu.ViewModel.LoadMemoryDumpCommand.Execute(null);
            Assert.StartsWith("Line ", status.ViewModel.StatusMessage);
            File.Delete(_dialogs.FileName);

            // No file browser here, so the log-folder entry reports the folder instead.
            menu.ViewModel.OpenLogfileFolderCommand.Execute(null);
            Assert.Contains(_dialogs.Boxes, b => b.StartsWith("MenuBannerViewPresenter.ExecuteOpenLogfileCommand.MessageBox.Header: "));
        }

        [Fact]
        public void StatusbarShowsProgressAndText()
        {
            var status = _container.Resolve<StatusbarViewPresenter>();
            var messages = _events.GetEvent<ShowStatusMessageEvent>();
            // A bracketed number sets progress and leaves the text unset; [0] hides the bar again,
            // and an unclosed "[7" is shown as plain text.
            messages.Publish("[42]");
            Assert.Equal(42, status.ViewModel.ProgressPercent);
            Assert.Equal("Visible", status.ViewModel.IsProgressBarVisible);
            Assert.Null(status.ViewModel.StatusMessage);
            messages.Publish("Connected");
            messages.Publish("[0]");
            Assert.Equal("Collapsed", status.ViewModel.IsProgressBarVisible);
            Assert.Equal("Connected", status.ViewModel.StatusMessage);
            messages.Publish("[7");
            Assert.Equal("[7", status.ViewModel.StatusMessage);
        }

        [Fact]
        public void NavigationShowsTheMemoryMapInTheContentRegion()
        {
            LoadProfile();
            var navigation = _container.Resolve<NavigationViewPresenter>();
            string shown = null;
            _events.GetEvent<ChangeViewEvent>().Subscribe(v => shown = v, true);
            navigation.ViewModel.ChangeToMemoryEditViewCommand.Execute(null);
            // Pressed twice: the shown view stays MemoryEditView with its button checked, so a
            // repeat press does not switch back to the main screen.
            navigation.ViewModel.ChangeToMemoryEditViewCommand.Execute(null);

            Assert.Equal("MemoryEditView", shown);
            Assert.True(navigation.ViewModel.MemoryEditButtonChecked);
            Assert.False(navigation.ViewModel.MainButtonChecked);
            // ListRegionManager keeps the region's views as a list, so Single checks that two
            // presses left exactly one view in ContentRegion.
            var region = (ListRegionManager.ListRegion)_container.Resolve<IRegionManager>().Regions["ContentRegion"];
            var map = (MemoryEditViewModel)((IView)region.Single()).DataContext;
            // FTP rows are headed every 8 words from 0h. SRB starts at 40h, right after FTP's 64
            // (0x40) words.
            Assert.Equal(new[] { "FTP", "0h", "8h" }, map.RowHeaders[0].Take(3));
            Assert.Equal(64, map.MemoryCollection[0].Count);
            Assert.Equal(new[] { "SRB", "40h" }, map.RowHeaders[1].Take(2));
        }
    }
}
