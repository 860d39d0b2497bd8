/*
 * Enums and explicit-layout structs naming the codes MBus writes to board registers. The structs
 * pack two byte-sized settings into one 16-bit register word.
 */
using System.Runtime.InteropServices;

namespace Board.Comm
{
    public enum ADC_Channels : byte
    {
        ADC_CH_COMBINED = 0,
        ADC_CH_1 = 1,
        ADC_CH_2 = 2,

    }
    /// <summary>
    /// Values that CompactMode writes to register 12910.
    /// </summary>
    public enum eCompactModeEnable : ushort
    {
        eCompactModeNoSynd = 0, //compact mode without synchronization
        eCompactModeSynd = 0x81 // compact mode with synchronization
    }
    /// <summary>
    /// Codes written by InterfaceOpen. InterfaceWrite frames data only for I2CM, LIN and OWI.
    /// </summary>
    public enum InterfaceCode : ushort
    {
        CTRL_INTERFACE_NONE = 0x0000,
        CTRL_INTERFACE_I2CM = 0x0001,
        CTRL_INTERFACE_LIN = 0x0002,
        CTRL_INTERFACE_OWI = 0x0003,
        CTRL_INTERFACE_SENT = 0x0004,
        CTRL_INTERFACE_ANALOG = 0x0005
    }

    public enum LINComSettingsBitRate : byte
    {
        LIN_9600_BPS = 0x00,
        LIN_19200_BPS = 0x01,
        LIN_80000_BPS = 0x02
    }

    public enum I2CComSettingsClock : byte
    {
        I2CM_500_BPS = 0x00,
        I2CM_1_KBPS = 0x01,
        I2CM_2_KBPS = 0x02,
        I2CM_5_KBPS = 0x03,
        I2CM_10_KBPS = 0x04,
        I2CM_20_KBPS = 0x05,
        I2CM_50_KBPS = 0x06,
        I2CM_100_KBPS = 0x07,
        I2CM_200_KBPS = 0x08,
        I2CM_300_KBPS = 0x09,
        I2CM_400_KBPS = 0x0A,
        I2CM_500_KBPS = 0x0B,
        I2CM_725_KBPS = 0x0C,
        I2CM_800_KBPS = 0x0D,
    }

    /// <summary>
    /// Raw overlays both bytes, with clock at byte 0 and I2Caddress at byte 1. On little-endian
    /// hosts, Raw = address &lt;&lt; 8 | clock.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct I2CSettings
    {
        [FieldOffset(1)]
        public byte I2Caddress;
        [FieldOffset(0)]
        public I2CComSettingsClock clock;
        [FieldOffset(0)]
        public ushort Raw;
    }

    [StructLayout(LayoutKind.Explicit)]
    public struct LINSettings
    {
        [FieldOffset(1)]
        public LINComSettingsBitRate rate;
        [FieldOffset(0)]
        public LIN_Checksum checksum;
        [FieldOffset(0)]
        public ushort Raw;
    }
    /// <summary>
    /// Only byte 1 is named, so once Raw is cleared the word is MeasurementCnt &lt;&lt; 8.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct AnalogSettings
    {
        [FieldOffset(1)]
        public byte MeasurementCnt;
        [FieldOffset(0)]
        public ushort Raw;
    }
}
