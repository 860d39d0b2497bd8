using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Board.Comm;
using EVKComLIB;
using EvkitBoard;
using FWUpdate;
using Microsoft.Win32;
using SYRELIX.domain;
using SYRELIX.services;
using SYRELIX.services.Interfaces;
using Unity;
using Xunit;

namespace SYRELIX.Tests
{
    /// <summary>
    /// The comboard's serial bootloader path: MBus and FirmwareUpdate on a pseudo-terminal, with the
    /// bootloader stand-in (stubs/BootloaderStandIn) joined to it by socat. Mono's SerialPort opens
    /// a pty only with the modem-line shim preloaded (stubs/PtyModemLines, via pty.runsettings).
    /// DialogsTests plugs the stand-in through an instance of this class, hence the shared collection.
    /// </summary>
    [Collection("EVKIT board")]
    public class BoardTests : IDisposable
    {
        private const string InstanceKey = @"SYSTEM\CurrentControlSet\Enum\USB\VID_045B&PID_C0DE\BoardTests";
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "boardtests-" + Guid.NewGuid().ToString("N"));
        private readonly List<Process> _socats = new List<Process>();

        public BoardTests()
        {
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "syrelix-tests-registry"));
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            foreach (Process socat in _socats)
            {
                if (!socat.HasExited)
                    socat.Kill();
                socat.WaitForExit(2000);
                socat.Dispose();
            }
            Registry.LocalMachine.DeleteSubKeyTree(InstanceKey, false);
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Starts socat with a pty at dir/name joined to the second address, enters the pty in the
        /// registry where ComPortNames looks, and returns the pty's path.
        /// </summary>
        private string Plug(string name, string other)
        {
            string link = Path.Combine(_dir, name);
            Process socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + link + " " + other) { UseShellExecute = false });
            _socats.Add(socat);
            for (int i = 0; i < 100 && !File.Exists(link); i++)
                System.Threading.Thread.Sleep(20);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(InstanceKey + @"\Device Parameters"))
                key.SetValue("PortName", link);
            return link;
        }

        /// <summary>The file the bootloader stand-in keeps its flash in.</summary>
        internal string FlashImage
        {
            get { return Path.Combine(_dir, "flash.bin"); }
        }

        internal string PlugStandIn()
        {
            string standIn = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BootloaderStandIn.exe");
            return Plug("comboard", "EXEC:\"mono " + standIn + " --image " + FlashImage + "\"");
        }

        internal static string SRecord(char type, uint address, byte[] data)
        {
            int addressLength = type - '0' + 1;
            List<byte> bytes = new List<byte> { (byte)(addressLength + data.Length + 1) };
            for (int i = addressLength - 1; i >= 0; i--)
                bytes.Add((byte)(address >> (8 * i)));
            bytes.AddRange(data);
            bytes.Add((byte)~bytes.Sum(b => b));
            return "S" + type + string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        [Fact]
        public void MBus_ReadsVersionsAndResetsTheBoard()
        {
            MBus mbus = new MBus();
            Assert.True(mbus.Init(PlugStandIn()));

            tVersions versions = mbus.GetVersions(1);
            Assert.Equal(0xCE, versions.FW.Maj);
            Assert.Equal(0x03, versions.FW.Min);
            Assert.Equal(0x0C, versions.HW.Maj);
            Assert.Equal(0x50, versions.HW.Min);
            // Register 5 is read-only: the exception response makes the write fail at once.
            Assert.False(mbus.Write(1, 5, new ushort[] { 1 }));
            Assert.True(mbus.ResetBoard(1));
            mbus.UnInit();
        }

        [Fact]
        public void CommunicationService_ReadsTheHardwareVersionThroughTheBootloader()
        {
            EvkitBoardStandIn.PlugIn(EvkitBoardKind.Type2);
            var comm = (CommunicationService)ProgramContainer.Create(new DialogRecorder()).Resolve<ICommunicationService>();
            comm.SelectedDevice = new Device { Id = new EVKComm().DiscoverDevices((int)EVKComLIB.BoardType.EVK_BOARD_TYPE2).Single(), FriendlyId = "EVKCommBoard ", Type = SYRELIX.domain.Enums.BoardType.EVKHidDevice2 };
            PlugStandIn();

            Assert.Equal("FW:6.3/HW:5.0/6", comm.GetHardwareVersion());
        }

        [Fact]
        public void UpdateFirmware_2_SilentSlaveGivesRetryCode()
        {
            string mot = Path.Combine(_dir, "image.mot");
            File.WriteAllLines(mot, new[] { SRecord('1', 0x1000, new byte[] { 1, 2, 3 }) });
            Plug("silent", "pty,raw,echo=0,link=" + Path.Combine(_dir, "nobody"));

            FirmwareUpdate update = new FirmwareUpdate();
            Assert.Equal(2, update.UpdateFirmware_2(mot));
            Assert.Equal(0, update.GetProgress());
        }

        [Fact]
        public void UpdateFirmware_2_BadRecordChecksumGivesImageError()
        {
            string mot = Path.Combine(_dir, "bad.mot");
            string record = SRecord('1', 0x1000, new byte[] { 1, 2, 3 });
            File.WriteAllText(mot, record.Substring(0, record.Length - 2) + "00");

            Assert.Equal(1, new FirmwareUpdate().UpdateFirmware_2(mot));
        }

        /// <summary>A .cyacd file for the stand-in's silicon: header, then one row line per data array at rows 0x40 on.</summary>
        private string Cyacd(SimulatedBoard board, byte[][] rows)
        {
            List<string> lines = new List<string> { board.SiliconId.ToString("X8") + board.SiliconRevision.ToString("X2") + "00" };
            for (int r = 0; r < rows.Length; r++)
            {
                List<byte> bytes = new List<byte> { 0, 0x00, (byte)(0x40 + r), (byte)(rows[r].Length >> 8), (byte)rows[r].Length };
                bytes.AddRange(rows[r]);
                bytes.Add((byte)-bytes.Sum(b => b));
                lines.Add(":" + string.Concat(bytes.Select(b => b.ToString("X2"))));
            }
            string path = Path.Combine(_dir, "image.cyacd");
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void UpdateFirmware_FlashesTheCyacdImageThroughTheHidBootloader()
        {
            SimulatedBoard board = EvkitBoardStandIn.PlugIn(EvkitBoardKind.Type1);
            byte[][] rows = Enumerable.Range(0, 3).Select(r => Enumerable.Range(0, SimulatedBoard.FlashRowSize).Select(i => (byte)(i * 3 + r)).ToArray()).ToArray();
            // The image's last byte is its checksum: all its bytes sum to 0.
            rows[2][SimulatedBoard.FlashRowSize - 1] -= (byte)rows.Sum(row => row.Sum(b => b));
            string cyacd = Cyacd(board, rows);
            var comm = (CommunicationService)ProgramContainer.Create(new DialogRecorder()).Resolve<ICommunicationService>();

            // Enables the bootloader on the board, then flashes with the key "000000000000".
            Assert.Equal(0, comm.UpdateFirmware(cyacd, new EVKComm().DiscoverDevices((int)EVKComLIB.BoardType.EVK_BOARD_TYPE1).Single()));
            for (int r = 0; r < rows.Length; r++)
                Assert.Equal(rows[r], board.FlashRow(0, 0x40 + r));
            Assert.False(board.InBootloader);
        }
    }
}
