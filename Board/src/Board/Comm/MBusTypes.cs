/*
 * Declares the value types that describe board settings and diagnostics. Enums cover power source,
 * power enable, pull-up selection, LIN checksum mode and OWI bit length. Two explicit-layout
 * structs lay byte fields over a 16-bit Raw word, so a setting can be built field by field and
 * then read or written as one word. A plain struct holds one 16-bit result for each diagnostic
 * test.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Board.Comm
{
    using Comm;
    using Modbus.Device;
    using Modbus.Utility;

    public enum PowerSelect : ushort
    {
        ePowerOff = 0x0,
        ePower3V3 = 0x1,
        ePower5V5 = 0x2,
        ePowerLIN = 0x3,
        ePowwerError = 0x4,
    }
    public enum PowerEnable : ushort
    {
        ePowerDisable = 0x0,
        ePowerEnable = 0x1,
    }

    public enum ePullUps : byte
    {
        HW_PULLUP_1 = 0x1,
        HW_PULLUP_2 = 0x2,
        /// <summary>
        /// HW_PULLUP_1_2 equals the two single pull-up values combined bitwise (0x1 | 0x2 = 0x3),
        /// so the values also work as a two-bit mask.
        /// </summary>
        HW_PULLUP_1_2 = 0x3,
    }


    public enum LIN_Checksum : byte
    {
        LIN_CHECKSUM_CLASSIC = 0x00,
        LIN_CHECKSUM_ENHANCED = 0x01,
    };

    /// <summary>
    /// Ticks shares memory with the second byte of Raw, which is its high byte on a little-endian
    /// machine. Setting Ticks to 0x05 leaves the low byte unchanged and makes Raw 0x05nn.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct SENTSettings
    {
        [FieldOffset(0)]
        public ushort Raw;

        [FieldOffset(1)]
        public byte Ticks;
    }
    /// <summary>
    /// Each field holds one 16-bit reading. The SDA, SCL and OWI tests are repeated at 3V3 and 5V
    /// for each pull-up combination (none, 1, 2, both).
    /// </summary>
    public struct tDiagResults
    {
        public UInt16 TEST_LIN;
        public UInt16 TEST_SDA_3V3_PU0;
        public UInt16 TEST_SCL_3V3_PU0;
        public UInt16 TEST_SDA_5V_PU0;
        public UInt16 TEST_SCL_5V_PU0;
        public UInt16 TEST_SDA_3V3_PU1;
        public UInt16 TEST_SCL_3V3_PU1;
        public UInt16 TEST_SDA_5V_PU1;
        public UInt16 TEST_SCL_5V_PU1;
        public UInt16 TEST_SDA_3V3_PU2;
        public UInt16 TEST_SCL_3V3_PU2;
        public UInt16 TEST_SDA_5V_PU2;
        public UInt16 TEST_SCL_5V_PU2;
        public UInt16 TEST_SDA_3V3_PU12;
        public UInt16 TEST_SCL_3V3_PU12;
        public UInt16 TEST_SDA_5V_PU12;
        public UInt16 TEST_SCL_5V_PU12;
        public UInt16 TEST_SDA_PULLUP_1;
        public UInt16 TEST_SDA_PULLUP_2;
        public UInt16 TEST_SCL_PULLUP_1;
        public UInt16 TEST_SCL_PULLUP_2;
        public UInt16 TEST_OWI_3V3_PU0;
        public UInt16 TEST_OWI_5V_PU0;
        public UInt16 TEST_OWI_3V3_PU1;
        public UInt16 TEST_OWI_5V_PU1;
        public UInt16 TEST_OWI_3V3_PU2;
        public UInt16 TEST_OWI_5V_PU2;
        public UInt16 TEST_OWI_3V3_PU12;
        public UInt16 TEST_OWI_5V_PU12;
        public UInt16 TEST_OWI_PULLUP_1;
        public UInt16 TEST_OWI_PULLUP_2;
        public UInt16 TEST_3V3;
        public UInt16 TEST_5V;
    }

    /// <summary>
    /// The values are indices 0 to 5, not durations. The microsecond length appears only in each
    /// member's name.
    /// </summary>
    public enum OWIBitLenght : ushort
    {
        eOWI_BiteLen_20us = 0x0,
        eOWI_BiteLen_70us = 0x1,
        eOWI_BiteLen_100us = 0x2,
        eOWI_BiteLen_200us = 0x3,
        eOWI_BiteLen_500us = 0x4,
        eOWI_BiteLen_1000us = 0x5,
    }
    /// <summary>
    /// Both byte fields overlay Raw. On little-endian hardware OWIBitLen is the low byte and
    /// OWISlave_address is the high byte, so bit length 3 with address 0x0A gives Raw 0x0A03.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct OWISettings
    {
        [FieldOffset(1)]
        public byte OWISlave_address;

        [FieldOffset(0)]
        public byte OWIBitLen;

        [FieldOffset(0)]
        public ushort Raw;
    }

}
