namespace Board.Comm
{
    /// <summary>
    /// Holding register addresses of the board (PDU addresses, 0-based). The values given by the
    /// region titles of MBus are kept as given; the others are chosen once here and used the same
    /// way by the bootloader stand-in.
    /// </summary>
    public enum ControlRegAddress : ushort
    {
        FW_VERSION_ADDR = 0x0004,
        CTRL_REG_RESET_ADDR = 0x000A,
        CTRL_REG_CMD_ADDR = 0x000B,
        PWR_SELECT_ADDR = 0x000C,
        PWR_VER_ENABLE_ADDR = 0x000D,
        CTRL_REG_INTERFACE_OPEN_ADDR = 0x000E,
        CTRL_REG_INTERFACE_CLOSE_ADDR = 0x000F,
        CTRL_REG_CMD_MODE = 0x0010,
        CTRL_REG_CMD_DLYS = 0x0011,
        CTRL_REG_CH_SELECT_ADDR = 0x0012,
        CTRL_REG_CFG_I2Cm = 0x005A,
        CTRL_REG_CFG_LIN = 0x006E,
        CTRL_OWINI = 0x0082,
        CTRL_REG_CFG_SENT = 0x0096,
        CTRL_REG_CFG_ANALOG = 0x00AA,
        CTRL_REG_WRITE_BUFF_ADDR = 0x012C,
        CTRL_REG_VERIFY_TRIG = 0x0CBC,
        VERIFY_REG_ADDR = 0x0CC6,
        CTRL_REG_READ_TRIGGER = 0x0CD0,
        CTRL_REG_READ_BUFFER = 0x0CE4,
        CTRL_REG_BL_FLASH_ADDR = 0x1001,
        CTRL_REG_BL_FLASH_PROGRAM = 0x1003,
        CTRL_REG_BL_STATUS = 0x1004,
        CTRL_REG_BL_CRC = 0x1005,
        CTRL_REG_BL_AUTH_SEED = 0x1006,
        CTRL_REG_BL_AUTH_KEY = 0x1007,
        CTRL_REG_BL_ERASE = 0x1008,
        CTRL_REG_DIAG_TEST = 0x3200,
        CTRL_REG_DIAG_LIN = 0x3201,
    }

    /// <summary>
    /// Command words written to the control registers.
    /// </summary>
    public enum ControlReg : ushort
    {
        CTRL_REG_INTERFACE_CLOSE_CODE = 0x0001,
        CTRL_REG_BOOTLOADER_CODE = 0x5A5A,
        CTRL_REG_RESET_CODE = 0xA5A5,
    }

    /// <summary>
    /// One version as read from a register: major in the high byte, minor in the low byte.
    /// </summary>
    public struct tVersion
    {
        public ushort Maj;
        public ushort Min;
    }

    /// <summary>
    /// Firmware and hardware versions of the board. FW and HW are fields so that GetVersions can
    /// set their parts in place.
    /// </summary>
    public struct tVersions
    {
        public tVersion FW;
        public tVersion HW;
    }

    /// <summary>
    /// Channel selection; only the low byte of the register is used.
    /// </summary>
    public class ChannelSelectMask
    {
        public byte Mask { get; set; }
    }

    /// <summary>
    /// Command mode delays: power-off delay in the high byte, power-on delay in the low byte of Raw.
    /// </summary>
    public struct tDelaysStruct
    {
        public ushort Raw;
    }
}
