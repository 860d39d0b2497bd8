using System;
using System.IO;
using System.Linq;
using EVKComLIB;
using EvkitBoard;
using Microsoft.Practices.Prism.Events;
using SYRELIX.domain;
using SYRELIX.infrastructure;
using SYRELIX.infrastructure.Interfaces;
using SYRELIX.infrastructure.wpf;
using SYRELIX.services;
using SYRELIX.services.Data;
using SYRELIX.services.Enums;
using SYRELIX.services.Interfaces;
using Unity;
using Unity.Lifetime;
using Xunit;
using DomainBoardType = SYRELIX.domain.Enums.BoardType;

namespace SYRELIX.Tests
{
    /// <summary>
    /// The board connection path (discover, identify, connect with the chip profile, bus access,
    /// power, ADC, disconnect) through the services as the program's container holds them (see
    /// ProgramContainer), with the EVKIT stand-in plugged in. Message boxes are answered No
    /// (firmware update offers are declined).
    /// </summary>
    [Collection("EVKIT board")]
    public class ConnectionTests
    {
        private readonly IUnityContainer _container = ProgramContainer.Create(new DialogRecorder());
        private readonly SimulatedBoard _board = EvkitBoardStandIn.PlugIn();
        private readonly CommunicationService _comm;
        private readonly IZEvkitComm _evkit;
        private readonly IBoardMemoryService _memory;
        private readonly IManager _manager;

        public ConnectionTests()
        {
            _manager = _container.Resolve<IManager>();
            _manager.Settings.UserSettings.CommSettings.I2CAddress = 0x18;
            _comm = (CommunicationService)_container.Resolve<ICommunicationService>();
            _evkit = _container.Resolve<IZEvkitComm>();
            _memory = _container.Resolve<IBoardMemoryService>();
        }

        /// <summary>
        /// Discovers the board and auto-identifies it for the chosen product as GetActiveDevices
        /// does; its other half, the WMI query for a serial bootloader, is not implemented by Mono.
        /// </summary>
        private Device Discover(string product)
        {
            _manager.Settings.SessionSettings.DeviceName = product;
            string path = new EVKComm().DiscoverDevices(0).Single();
            var device = new Device { Id = path, FriendlyId = "EVKCommBoard", Type = DomainBoardType.EVKHidDevice };
            Assert.True(_comm.AutoIdentifyDevice(device));
            return device;
        }

        private Device DiscoverAndConnect(string product)
        {
            Device device = Discover(product);
            _comm.SelectedDevice = device;
            Assert.True(_evkit.Connect());
            return device;
        }

        private int InterfaceIndex(string name)
        {
            return _memory.ReadFileInterfaces.Select(i => i.Name).ToList().IndexOf(name);
        }

        [Fact]
        public void BoardIsFoundIdentifiedConnectedAndDrivenOverI2C()
        {
            Device device = DiscoverAndConnect("IPS25X");
            Assert.Equal("EVKCommBoard", device.FriendlyId);
            Assert.Equal("IPS2550", device.Name);
            Assert.EndsWith("IPS2550_I2C.xml", device.XmlDescription);
            Assert.True(device.IsDual);
            Assert.True(_comm.IsConnected);
            Assert.Equal("IPS2550", _memory.ReadFileName);
            Assert.Equal(new[] { "FTP", "SRB", "SFR" }, _memory.ReadFileMemoryTypes.Select(m => m.Name));

            // Connect over I2C at 5 V, read the SRB memory type, write a register and read it back.
            int reports = _board.ReportCount;
            Assert.True(_evkit.Initialize(0, InterfaceIndex("I2C"), 1));
            // One pass: channel select, power, I2C open and its check; a good open is not redone.
            Assert.Equal(4, _board.ReportCount - reports);
            SimulatedSensor sensor = _board.Sensors[0];
            Assert.Equal(5000, sensor.SupplyMv);
            sensor[0, 0x07] = 0x2A;
            sensor.Boot();
            foreach (RegisterViewModel register in _memory.ReadFileMemoryTypes[1].Registers)
            {
                Assert.Equal(sensor[1, (int)register.Address], _evkit.ReadRegister(1, register.Address, out int status));
                Assert.Equal(0, status);
            }
            Assert.Equal(0x19u, _evkit.ReadRegister(0, 0x19, out _));
            Assert.True(_evkit.WriteRegister(1, 0x50, 0x123));
            Assert.Equal(0x123u, _evkit.ReadRegister(1, 0x50, out _));

            // A reset power-cycles the chip, which reloads SRB from NVM.
            Assert.True(_evkit.ResetIC(0));
            Assert.True(sensor.Powered);
            Assert.Equal(0u, _evkit.ReadRegister(1, 0x50, out _));
            Assert.True(_evkit.PowerControl(Channels.Channel1, (byte)ZEvkitComm.VddOptions.VDD_Off));
            Assert.False(sensor.Powered);
            Assert.True(_evkit.PowerControl(Channels.Channel1, (byte)ZEvkitComm.VddOptions.VDD_3V3));
            Assert.Equal(3300, sensor.SupplyMv);

            // ADC capture of a still target at 30 degrees (dual mode off halves the values).
            sensor.AngleDegrees = 30;
            var calibration = _container.Resolve<ICalibrationService>();
            Assert.True(calibration.ReadData(ADC_SAMPLERATES._125kHz, 100, out double[] sin, out double[] cos));
            Assert.Equal(100, sin.Length);
            Assert.Equal(30, Math.Atan2(sin.Average(), cos.Average()) * 180 / Math.PI, 0);

            // The differential recorder's SIN and COS records both come from its own capture.
            sensor.AngleDegrees = 120;
            Assert.True(_evkit.DIFF_StartADC(false, true));
            Assert.True(_evkit.DIFF_TriggerADC(ADC_SAMPLERATES._125kHz, 100, ADC_TRIGGER_MODES.FREE_RUNNING));
            Assert.True(_evkit.DIFF_GetSampleIndex() >= 32);
            short[] diffSin = _evkit.DIFF_ReadADC_SIN(64), diffCos = _evkit.DIFF_ReadADC_COS(64);
            Assert.Equal(120, Math.Atan2(diffSin.Average(x => x), diffCos.Average(x => x)) * 180 / Math.PI, 0);

            Assert.True(_evkit.Disconnect());
            Assert.False(_comm.IsConnected);
            Assert.False(sensor.Powered);
        }

        [Fact]
        public void RegisterIsWrittenAndReadBackOverSpiWithIntegrityCheck()
        {
            SimulatedSensor sensor = _board.Sensors[0];
            sensor.Kind = SensorKind.IPS2200;
            _board.VersionString = "ID:7/FW:5.0.0/HW:4.0.0/IPS22x";
            sensor.IntegrityCheck = true;
            _manager.Settings.UserSettings.CommSettings.IntegrityCheck = true;
            Device device = DiscoverAndConnect("IPS22X");
            Assert.Equal("IPS2200", device.Name);

            Assert.True(_evkit.Initialize(0, InterfaceIndex("SPI"), 2));
            Assert.True(_evkit.WriteRegister(1, 0x30, 0x2AB));
            Assert.Equal(0x2ABu, _evkit.ReadRegister(1, 0x30, out int status));
            Assert.Equal(0, status);
            Assert.Equal(0x2AB, sensor[1, 0x30]);
            Assert.Equal(0, sensor.FrameErrors);
            _evkit.Disconnect();
        }

        [Fact]
        public void WriteThatDoesNotStickShowsInTheReadBack()
        {
            DiscoverAndConnect("IPS25X");
            Assert.True(_evkit.Initialize(0, InterfaceIndex("I2C"), 1));
            _board.Sensors[0].ReadOnlyAddresses.Add(0x44);

            // The chip acknowledges the write, so only the read-back tells it was not stored.
            Assert.True(_evkit.WriteRegister(1, 0x44, 0x15));
            Assert.Equal(0u, _evkit.ReadRegister(1, 0x44, out int status));
            Assert.Equal(0, status);
            _evkit.Disconnect();
        }

        [Fact]
        public void TheChecksumCoversTheCustomerWordsOnly()
        {
            Assert.True(_memory.ReadTextFile(Path.GetFullPath(Path.Combine("Profiles", "RAA2P2551_I2C.xml"))));
            ushort crc = _memory.GetMemoryCRC2551();
            _memory.ReadFileMemoryTypes[0].Registers[2].Value = "0055";
            Assert.NotEqual(crc, _memory.GetMemoryCRC2551());
            crc = _memory.GetMemoryCRC2551();
            _memory.ReadFileMemoryTypes[0].Registers[0x20].Value = "0123";
            Assert.Equal(crc, _memory.GetMemoryCRC2551());
            Assert.InRange(crc, 0, 0x7FF);
        }

        [Fact]
        public void FailedWriteLeavesTheBusFreeForOtherThreads()
        {
            DiscoverAndConnect("IPS25X");
            Assert.True(_evkit.Initialize(0, InterfaceIndex("I2C"), 1));

            // No framing is known for an unknown product, so the write throws.
            _manager.Settings.SessionSettings.DeviceName = "unknown";
            Assert.ThrowsAny<Exception>(() => _evkit.WriteRegister(1, 0x44, 0x15));
            _manager.Settings.SessionSettings.DeviceName = "IPS25X";

            var other = new System.Threading.Thread(() => _evkit.WriteRegister(1, 0x44, 0x15));
            other.IsBackground = true;
            other.Start();
            Assert.True(other.Join(5000));
            Assert.Equal(0x15, _board.Sensors[0][1, 0x44]);
            _evkit.Disconnect();
        }
    }
}
