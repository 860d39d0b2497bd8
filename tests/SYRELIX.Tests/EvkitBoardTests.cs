using System;
using EVKComLIB;
using EvkitBoard;
using Xunit;

namespace SYRELIX.Tests
{
    /// <summary>
    /// Tests that plug the EVKIT stand-in into HidSharp's process-wide DeviceList.Local; they run
    /// one at a time, apart from the rest.
    /// </summary>
    [CollectionDefinition("EVKIT board", DisableParallelization = true)]
    public class EvkitBoardCollection
    {
    }

    /// <summary>
    /// The comboard's USB HID protocol through EVKComm, with the EVKIT stand-in plugged into HidSharp.
    /// </summary>
    [Collection("EVKIT board")]
    public class EvkitBoardTests
    {
        [Fact]
        public void EvkCommFindsTheBoardPowersTheSensorWritesAndReadsARegisterAndReadsTheAdc()
        {
            SimulatedBoard board = EvkitBoardStandIn.PlugIn();
            var evk = new EVKComm();

            string[] paths = evk.DiscoverDevices((int)BoardType.EVK_BOARD_TYPE1);
            Assert.Single(paths);
            Assert.Empty(evk.DiscoverDevices((int)BoardType.EVK_BOARD_TYPE2));
            Assert.True(evk.BeginConnection(paths[0]));
            Assert.Equal("ID:7/FW:6.3.1/HW:6.0.0/IPS25x", evk.GetVersion());

            Assert.True(evk.SelectChannelInterface(Channels.Channel1, 1));
            Assert.True(evk.PowerChannel(Channels.Channel1, ePOWER_STATES.On_3V3));
            Assert.True(evk.I2C_Open(0, false, 0x18));
            Assert.True(evk.I2C_IsOpenOK());
            // A report carries 58 payload bytes after the length and no-stop bytes.
            Assert.False(evk.I2C_Write(0x18, new byte[60], false));

            // SRB word 0x50 = 0x123, framed as ZEvkitComm frames an IPS2550 write without integrity check.
            int frame = (0x123 << 5) | 0x1F;
            Assert.True(evk.I2C_Write(0x18, new byte[] { 0x50, (byte)(frame >> 8), (byte)frame }, false));
            Assert.True(evk.I2C_Write(0x18, new byte[] { 0x50 }, true));
            byte[] read = evk.I2C_Read(0x18, 2, true, out int status);
            Assert.Equal(0, status);
            Assert.Equal(0x123, ((read[0] << 8) | read[1]) >> 5);
            Assert.Equal(0x123, board.Sensors[0][1, 0x50]);

            board.Sensors[0].AngleDegrees = 120;
            int[] adc = evk.ADC_Read();
            Assert.Equal(120, Math.Atan2(adc[1], adc[0]) * 180 / Math.PI, 0);
        }

        [Fact]
        public void AnUnpluggedBoardGivesNoSamplesAndNoAcknowledgement()
        {
            SimulatedBoard board = EvkitBoardStandIn.PlugIn();
            var evk = new EVKComm();
            string path = evk.DiscoverDevices((int)BoardType.EVK_BOARD_TYPE1)[0];
            Assert.True(evk.BeginConnection(path));
            Assert.True(evk.PowerChannel(Channels.Channel1, ePOWER_STATES.On_3V3));

            board.Attached = false;
            Assert.False(evk.BeginConnection(path));
            Assert.Null(evk.DIFF_ADC_Read());
            Assert.False(evk.I2C_Write(0x18, new byte[] { 0x50 }, true));
        }
    }
}
