/*
 * Controls a board over Modbus RTU on a serial line. MBus wraps an NModbus serial master and turns
 * each board function into reads and writes of holding registers at fixed addresses: power,
 * interfaces, channels, protocol settings, bootloader flashing, sample buffers and diagnostics.
 * All bus traffic goes through Write and Read. These catch timeout and I/O errors, report failure
 * as false or null, and pause 15 ms after each request. An Init overload must succeed first,
 * because it creates master. InterfaceWrite chooses its frame layout from the interface that
 * InterfaceOpen last recorded.
 */
using System;
using System.IO.Ports;
using ZOpenBLT.NET.Comm;
using Modbus.Device;
using System.IO;

namespace Board.Comm
{
    /// <summary>
    /// Extension methods on arrays. Extend returns the same fixed text for any array. The two
    /// helpers copy one column or one row of a rectangular 2-D array into a new 1-D array.
    /// </summary>
    public static class Extensions
    {
        public static string Extend(this Array array)
        {
            return "Yes, you can extend an array";
        }

        #region Array helpers
            /// <summary>
            /// Copies element [i, wanted_column] for every row i, so the result length equals
            /// GetLength(0). For a 3x4 array, column(1) yields the values at [0,1], [1,1] and
            /// [2,1]. A column index outside 0..GetLength(1)-1 throws IndexOutOfRangeException on
            /// the first access.
            /// </summary>
            public static T[] column<T>(this T[,] multidimArray, int wanted_column)
            {
                int row_count = multidimArray.GetLength(0);
                T[] res = new T[row_count];

                for (int i = 0; i < row_count; i++)
                {
                    res[i] = multidimArray[i, wanted_column];
                }
                return res;
            }

            /// <summary>
            /// Mirrors column: it walks GetLength(1) columns at a fixed wanted_row, so a 3x4 array
            /// gives four values. An invalid row index throws IndexOutOfRangeException.
            /// </summary>
            public static T[] row<T>(this T[,] multidimArray, int wanted_row)
            {
                int col_count = multidimArray.GetLength(1);
                T[] res = new T[col_count];

                for (int i = 0; i < col_count; i++)
                {
                    res[i] = multidimArray[wanted_row, i];
                }
                return res;
            }
        #endregion Array helpers

    }
    /// <summary>
    /// Formatters for dumping bytes and register words as text. A single space follows every
    /// element, so output always ends in a space, and an empty array gives an empty string.
    /// </summary>
    public class Util
    {
        /// <summary>
        /// Lower-case lookup table indexed by a 4-bit value, so 0x0A maps to 'a'.
        /// </summary>
        private static char[] HEX_DIGITS = {'0', '1', '2', '3', '4', '5', '6', '7',
                                             '8', '9', 'a', 'b', 'c', 'd', 'e', 'f'};
        /// <summary>
        /// Emits two digits per byte: the high nibble comes from the unsigned shift by 4 and the
        /// low nibble from &amp; 0xf. For example, {0x0A, 0xFF} becomes "0a ff ".
        /// </summary>
        public static string toHex(byte[] data)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; (i != data.Length); i++)
            {
                int v = data[i] & 0xff;
                sb.Append(Util.HEX_DIGITS[(int)((uint)v >> 4)]);
                sb.Append(Util.HEX_DIGITS[v & 0xf]);
                sb.Append(" ");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Emits four digits per word, high byte first: bits 15..8 are split into two nibbles, then
        /// bits 7..0. For example, 0x12AB becomes "12ab ".
        /// </summary>
        public static string toHex(ushort[] data)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int j = 0; (j != data.Length); j++)
            {
                int v = (data[j] & 0xFF00) >> 8;
                sb.Append(Util.HEX_DIGITS[(int)((uint)v >> 4)]);
                sb.Append(Util.HEX_DIGITS[v & 0xf]);
                v = data[j] & 0xff;
                sb.Append(Util.HEX_DIGITS[(int)((uint)v >> 4)]);
                sb.Append(Util.HEX_DIGITS[v & 0xf]);
                sb.Append(" ");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes each word in decimal, so {7, 300} becomes "7 300 ".
        /// </summary>
        public static string toDec(ushort[] data)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int j = 0; (j != data.Length); j++)
            {
                sb.Append(data[j].ToString());
                sb.Append(" ");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Works like toHex(byte[]) but stops after len bytes, so only the filled part of a larger
        /// buffer is dumped. A len greater than data.Length throws IndexOutOfRangeException.
        /// </summary>
        public static string toHex(byte[] data, ushort len)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i != len; i++)
            {
                int v = data[i] & 0xff;
                sb.Append(Util.HEX_DIGITS[(int)((uint)v >> 4)]);
                sb.Append(Util.HEX_DIGITS[v & 0xf]);
                sb.Append(" ");
            }
            return sb.ToString();
        }

    }
    /// <summary>
    /// Modbus RTU master for one serial line. The slave address is passed on every call, so one
    /// instance can address any board on the line. Most methods return false, null or a sentinel
    /// value on failure instead of throwing, because Read and Write swallow timeout and I/O errors.
    /// </summary>
    public class MBus
    {
        /// <summary>
        /// Milliseconds slept after every Read and every Write, whether it succeeded or not, so
        /// requests never follow each other back to back.
        /// </summary>
        const UInt16 u16InterMessageDly = 15;
        /// <summary>
        /// port, adapter and master are created by Init. Read and Write call master directly, so
        /// any bus call before a successful Init throws NullReferenceException.
        /// </summary>
        SerialPort port = null;
        SerialPortAdapter adapter = null;
        IModbusSerialMaster master = null;
        /// <summary>
        /// Pauses in milliseconds after the SetVCC, SelectPower and ResetBoard writes. Each pause
        /// runs whether or not its write succeeded.
        /// </summary>
        const int SetVCC_SleepTime = 250;
        const int SelectPower_SleepTime = 150;
        const int ResetSleep_Time = 2000;
        /// <summary>
        /// Only a successful Init(string) sets this, and UnInit clears it. While it is set,
        /// Init(string) returns true at once and does not reopen the port.
        /// </summary>
        bool bInitialized = false;
        /// <summary>
        /// Host-side record of the interface last opened or closed through InterfaceOpen or
        /// InterfaceClose, on whichever board. It is never read back from hardware, and
        /// InterfaceWrite relies on it alone.
        /// </summary>
        InterfaceCode currenOpenedInterface = InterfaceCode.CTRL_INTERFACE_NONE;
        #region Constructor
            public MBus()
            {
            }
        #endregion Constructor


        #region Init/UnInit

        /// <summary>
        /// Prefixes "COM" to the decimal number, so 3 becomes "COM3", then delegates to
        /// Init(string).
        /// </summary>
        public bool Init(byte ComPortNo)
        {
           return Init("COM" + ComPortNo.ToString());
        }

        /// <summary>
        /// Opens the named port at 115200 baud, 8 data bits, no parity and one stop bit, then wraps
        /// it in an RTU master. Any of the four caught exceptions leaves bInitialized false and
        /// returns false; other exception types reach the caller.
        /// </summary>
        public bool Init(string ComPortName)
        {
            bool result = false;
            if (bInitialized == true)
            {
                return true;
            }

            try
            {
                port = new SerialPort(ComPortName);

                port.BaudRate = 115200;
                port.DataBits = 8;
                port.Parity = Parity.None;
                port.StopBits = StopBits.One;

                port.Open();
                // The adapter and master are built only after Open succeeds, so a failed open
                // leaves any earlier master in place.
                adapter = new SerialPortAdapter(port);
                master = ModbusSerialMaster.CreateRtu(adapter);
                result = true;
                // bInitialized is set last, so it becomes true only after every step has
                // succeeded.
                bInitialized = true;
            }

            catch (System.TimeoutException)
            {
                result = false;
                bInitialized = false;
                // Commonly occurs if the slave does not respond to the master's request.
            }

            catch (System.IO.IOException)
            {
                // Occurs if the slave does not respond to the request or if it is configured with a different 
                // baudrate, stop bit configuration or parity. This can also occur if the RXD and TXD pins
                // are crossed at either end of the RS485 cable.
                result = false;
                bInitialized = false;
            }

            catch (System.UnauthorizedAccessException)
            {
                // The port is already in use by another program.
                result = false;
                bInitialized = false;
            }

            catch (System.ArgumentException)
            {
                // The port name is not valid.
                result = false;
                bInitialized = false;
            }

            return result;
        }

        /// <summary>
        /// Uses a port the caller created and configured, and opens it only if it is closed.
        /// Timeout and I/O errors are shown in a message box and returned as false. Unlike
        /// Init(string), this overload neither checks nor sets bInitialized.
        /// </summary>
        public bool Init(SerialPort port)
        {
            bool bResult = false;
            try
            {
                if (port.IsOpen == false)
                {
                    port.Open();
                }
                adapter = new SerialPortAdapter(port);
                master = ModbusSerialMaster.CreateRtu(adapter);
                bResult = true;
            }

            catch (System.TimeoutException e)
            {
                // Commonly occurs if the slave does not respond to the master's request.
                System.Windows.Forms.MessageBox.Show(e.ToString());
                bResult = false;
            }

            catch (System.IO.IOException e)
            {
                // Occurs if the slave does not respond to the request or if it is configured with a different 
                // baudrate, stop bit configuration or parity. This can also occur if the RXD and TXD pins
                // are crossed at either end of the RS485 cable.
                System.Windows.Forms.MessageBox.Show(e.ToString());
                bResult = false;
            }
        
            return bResult;
        }

        /// <summary>
        /// Calls master.UnInit and clears bInitialized so the next Init(string) builds a new port.
        /// It needs a prior successful Init, because master is null before that.
        /// </summary>
        public void UnInit()
        {
            master.UnInit();
            bInitialized = false;
        }
        #endregion Init/UnInit

        #region Watchdog
        /// <summary>
        /// Reads register 3240 and returns its value widened to 32 bits. UInt32.MaxValue marks a
        /// failed read, since no 16-bit register value can reach it. A null from Read also leaves
        /// that initial value in place.
        /// </summary>
        public UInt32 GetWriteIdletatus(byte Addr)
        {
            UInt32 u32ActivityCounter = UInt32.MaxValue;
            try
            {
                ushort[] Buffer = this.Read(Addr, 3240, 1);
                if (Buffer != null)
                {
                    u32ActivityCounter = Buffer[0];
                }
            }
            catch (System.TimeoutException)
            {
                u32ActivityCounter = UInt32.MaxValue;
                // Commonly occurs if the slave does not respond to the master's request.
            }

            catch (System.IO.IOException)
            {
                // Occurs if the slave does not respond to the request or if it is configured with a different 
                // baudrate, stop bit configuration or parity. This can also occur if the RXD and TXD pins
                // are crossed at either end of the RS485 cable.
                u32ActivityCounter = UInt32.MaxValue;
            }
            return u32ActivityCounter;
        }
        #endregion Watchdog

        #region Service functions
        /// <summary>
        /// The board counts as alive only when the read succeeds and no bit set in address is also
        /// set in the register. For address 0x05, a value of 0xFA passes and 0xFF fails. Address 0
        /// passes on any successful read.
        /// </summary>
        public bool IsBoardAllive(byte address)
        {
            ushort[] Buffer = this.Read(address, 1, 1);
            bool bAllive = false;
            // LSB of the register holds inverted boards address. 
            // Use it to check if this device is "on".
            if ((null != Buffer) && ((address & Buffer[0]) == 0))
            {
                bAllive = true;
            }
            return bAllive;
        }

        /// <summary>
        /// Writes the reset code, then always waits 2 s so the board can restart before the next
        /// request. The return value reports only whether the write was acknowledged.
        /// </summary>
        public bool ResetBoard(byte adr)
        {
            ushort[] buf = new ushort[1]; 
            buf[0] = (ushort)ControlReg.CTRL_REG_RESET_CODE;
            bool bResult = this.Write(adr, (ushort)ControlRegAddress.CTRL_REG_RESET_ADDR, buf);
            System.Threading.Thread.Sleep(ResetSleep_Time);
            return bResult;
        }

        /// <summary>
        /// Writes the bootloader code to the command register. The Write result is discarded, so
        /// this call gives no sign of whether the board received it.
        /// </summary>
        public void EnterBootloader(byte address)
        {
            ushort[] buf = new ushort[1];
            buf[0] = (ushort)ControlReg.CTRL_REG_BOOTLOADER_CODE;
            this.Write(address, (ushort)ControlRegAddress.CTRL_REG_CMD_ADDR, buf);
        }

        /// <summary>
        /// Reads two registers: the firmware word at FW_VERSION_ADDR and the hardware word at
        /// register 5. Each word is split into major (high byte) and minor (low byte), so 0x0203
        /// gives 2.3. A failed read leaves that half of vers as constructed.
        /// </summary>
        public tVersions GetVersions(byte address)
        {
            tVersions  vers = new tVersions();
            ushort[] buffer = this.Read(address, (ushort)ControlRegAddress.FW_VERSION_ADDR, 1);
            ushort[] buf2 = this.Read(address, 5, 1);
            if (null != buffer)
            {
                vers.FW.Maj = (ushort)((buffer[0] & 0xff00) >> 8);
                vers.FW.Min = (ushort)(buffer[0] & 0xff);
            }
            if (null != buf2)
            {
                vers.HW.Maj = (ushort)((buf2[0] & 0xff00) >> 8);
                vers.HW.Min = (ushort)(buf2[0] & 0xff);
            }
            return vers;
        }
        #endregion Service functions

        #region ADDR_POWER_SELECT 
        /// <summary>
        /// Writes the PowerSelect value as a raw word, then waits 150 ms before returning, whatever
        /// the outcome.
        /// </summary>
        public bool SelectPower(byte address, PowerSelect pwr)
        {
            // To Set 3.3V supply for all sensors and any communication use case SetVCC needs to be called.
            // To Set 5V supply for all sensors and any communication use case SetVCC and  SelectPower (with PWR_5V) need to be called.
            // To Set 3.3V supply for all sensors and 5V supply for PWM communication use case both SetVCC and
            // SelectPower (with PWR_3V3) need to be called.
            // To Set 5V supply for all sensors and 3.3V supply for PWM communication use case both SelectPower (with PWR_5V)
            // and SelectPower (with PWR_3V3_TO_PWM) need to be called.
            ushort[] buf = new ushort[1];
            buf[0] = (ushort)pwr;
            bool bResult = this.Write(address, (ushort)(ControlRegAddress.PWR_SELECT_ADDR ), buf);

            System.Threading.Thread.Sleep(SelectPower_SleepTime);
            return bResult;
        }
        /// <summary>
        /// Enum.Parse on the decimal text of the word acts like a cast, so a value with no named
        /// member still comes back as a numeric PowerSelect. ePowwerError is returned only when the
        /// read fails.
        /// </summary>
        public PowerSelect GetPowerSelection(byte address)
        {
            PowerSelect ePowerValue = PowerSelect.ePowwerError;
            ushort[] buf = this.Read(address, (ushort)(ControlRegAddress.PWR_SELECT_ADDR ), 1);
            if (buf != null)
            {
                ePowerValue = (PowerSelect)Enum.Parse(typeof(PowerSelect), buf[0].ToString());
            }
            return ePowerValue;
        }
        /// <summary>
        /// Writes the enable value to PWR_VER_ENABLE_ADDR, then waits 250 ms regardless of the
        /// outcome.
        /// </summary>
        public bool SetVCC(byte address, PowerEnable ePowerEnable)
        {

            ushort[] buf = new ushort[1];
            buf[0] = (ushort)ePowerEnable;
            bool bResult = this.Write(address, (ushort)(ControlRegAddress.PWR_VER_ENABLE_ADDR), buf);

            System.Threading.Thread.Sleep(SetVCC_SleepTime);
            return bResult;
        }
        /// <summary>
        /// A failed read returns ePowerDisable, the same value as a real disabled reading, so
        /// callers cannot tell the two apart. Enum.Parse of the numeric string acts as a cast here.
        /// </summary>
        public PowerEnable GetVCC(byte address)
        {
            PowerEnable ePwTypeEnabled = PowerEnable.ePowerDisable;
            ushort[] buf = this.Read(address, (ushort)(ControlRegAddress.PWR_VER_ENABLE_ADDR), 1);
            if (buf != null)
            {
                ePwTypeEnabled = (PowerEnable)Enum.Parse(typeof(PowerEnable), buf[0].ToString());
            }
            return ePwTypeEnabled;
        }
        #endregion ADDR_POWER_SELECT 
        #region ADDR_OPEN_INTERFACE
        /// <summary>
        /// The cache is updated only when the board acknowledged the write, which keeps it in step
        /// with what InterfaceWrite will assume.
        /// </summary>
        public bool InterfaceOpen(byte adr, InterfaceCode eInterface)
        {
            ushort[] buf = new ushort[1];
            buf[0] = (ushort)eInterface;
            bool bResult = this.Write(adr, (ushort)(ControlRegAddress.CTRL_REG_INTERFACE_OPEN_ADDR), buf);
            if (true == bResult)
            {
                this.currenOpenedInterface = eInterface;
            }
            return bResult;
        }
        /// <summary>
        /// Reads the interface code back from the board but does not update currenOpenedInterface,
        /// so the cache and the board can differ. CTRL_INTERFACE_NONE is also the result of a
        /// failed read.
        /// </summary>
        public InterfaceCode GetOpenedInterface(byte address)
        {
            InterfaceCode eInterface = InterfaceCode.CTRL_INTERFACE_NONE;
            ushort[] buf = this.Read(address, (ushort)(ControlRegAddress.CTRL_REG_INTERFACE_OPEN_ADDR), 1);
            if (buf != null)
            {
                eInterface = (InterfaceCode)Enum.Parse(typeof(InterfaceCode), buf[0].ToString());
            }
            return eInterface;
        }
        /// <summary>
        /// Writes the close code to its own register. On success it resets the cache to
        /// CTRL_INTERFACE_NONE, after which InterfaceWrite returns false without sending.
        /// </summary>
        public bool InterfaceClose(byte adr)
        {
            ushort[] buf = new ushort[1];
            buf[0] = (ushort)ControlReg.CTRL_REG_INTERFACE_CLOSE_CODE;
            bool bResult = this.Write(adr, (ushort)(ControlRegAddress.CTRL_REG_INTERFACE_CLOSE_ADDR), buf);
            if (true == bResult)
            {
                this.currenOpenedInterface = InterfaceCode.CTRL_INTERFACE_NONE;
            }
            return bResult;
        }
        #endregion ADDR_OPEN_INTERFACE
        #region ADDR_SELECT_CH
        /// <summary>
        /// Sends the mask as a single register word and returns whether the write was acknowledged.
        /// </summary>
        public bool SelectChanel(byte addr, ChannelSelectMask chMask)
        {
            ushort[] pData = new ushort[1];
            pData[0] = chMask.Mask;
            return Write(addr, (ushort)(ControlRegAddress.CTRL_REG_CH_SELECT_ADDR), pData);
        }
        /// <summary>
        /// Only the low byte of the register is kept in Mask. A failed read returns null rather
        /// than an empty mask.
        /// </summary>
        public ChannelSelectMask GetSelectedChannel(byte boardAddress)
        {
            ushort[] pData = Read(boardAddress, (ushort)(ControlRegAddress.CTRL_REG_CH_SELECT_ADDR), 1);
            ChannelSelectMask chMask = null;
            if (null != pData)
            {
                chMask = new ChannelSelectMask();
                chMask.Mask = (byte)pData[0];
            }

            return chMask;
        }
        #endregion ADDR_SELECT_CH
        #region 0x10 ADDR_CMD_MODE
        /// <summary>
        /// The signature must be exactly two bytes, packed first byte high, so {0xA5, 0x3C} becomes
        /// 0xA53C. Any other length returns false without touching the bus.
        /// </summary>
        public bool EnterCommandMode(byte addr, byte[] OWI_signature)
        {
            ushort[] pData = new ushort[1];
            bool bResult = false;

            if (OWI_signature.Length == 2)
            {
                pData[0] = (ushort)((OWI_signature[0] << 8) | OWI_signature[1]);
                bResult = Write(addr, (ushort)(ControlRegAddress.CTRL_REG_CMD_MODE), pData);
            }
            return bResult;
        }

        /// <summary>
        /// Returns 0xF000 when the read fails; any other value is the raw register content.
        /// </summary>
        public ushort IsCommandModeActive(byte address)
        {
            ushort[] Buffer = this.Read(address, (ushort)(ControlRegAddress.CTRL_REG_CMD_MODE), 1);
            ushort u16Result = 0xF000;
            if (null != Buffer)
            {
                u16Result = Buffer[0];
            }
            return u16Result;
        }
        #endregion 0x10 ADDR_CMD_MODE

        #region 0x11 ADDR_CMD_DLYS_REG

        /// <summary>
        /// Packs both delays into one word with the off-delay in the high byte. An on-delay of 10
        /// and off-delay of 20 give (20 &lt;&lt; 8) | 10 = 0x140A.
        /// </summary>
        public bool SetCommandModeDelay(byte addr, byte pwrOnDelay, byte pwrOffDelay)
        {
            ushort[] pData = new ushort[1];
            pData[0] = (ushort)((pwrOffDelay << 8) | (pwrOnDelay));
            return Write(addr, (ushort)(ControlRegAddress.CTRL_REG_CMD_DLYS), pData);
        }
        /// <summary>
        /// Raw is zeroed first, so a failed read yields an all-zero delay structure.
        /// </summary>
        public tDelaysStruct GetCommandModeDelay(byte addr)
        {
            tDelaysStruct retVal = new tDelaysStruct();
            retVal.Raw = 0;
            ushort[] Receive = Read(addr, (ushort)(ControlRegAddress.CTRL_REG_CMD_DLYS), 1);
            if (null != Receive)
            {
                retVal.Raw = Receive[0];
            }
            return retVal;
        }
        #endregion 0x11 ADDR_CMD_DLYS_REG

        #region 0x0F01 WritePage

        /// <summary>
        /// Packs bytes big-endian, two per word. An odd length pads the last low byte with zero, so
        /// {0x12, 0x34, 0x56} becomes 0x1234, 0x5600. An empty array gives zero words, which Write
        /// rejects with false without sending.
        /// </summary>
        public bool FlashDataBufWrite(byte address, byte[] data2send)
        {
            // The word count is n/2 rounded up, so 5 bytes need 3 words.
            int words2write = data2send.Length >> 1;
            words2write += (data2send.Length) % 2;

            ushort[] Transmit = new ushort[words2write];
            int j = 0;
            for (int i = 0; i != words2write; i++)
            {
                Transmit[i] = (ushort)(data2send[j] << 8);
                j++;
                if (j < data2send.Length)
                {
                    Transmit[i] |= data2send[j];
                    j++;
                }
            }

            return this.Write(address, (ushort)(0x0F01), Transmit);
        }
        #endregion 0x0F01 WritePage
        #region 0x1001 Set flash addr
        /// <summary>
        /// Splits the 32-bit address over two consecutive registers, high word first, and writes
        /// both in one multiple-register request. For example, 0x08004000 becomes 0x0800 then
        /// 0x4000.
        /// </summary>
        public bool BlSetFlashAddr(byte addr, uint flash_addr)
        {
            ushort[] pData = new ushort[2];
            pData[0] = (ushort)(flash_addr >> 16);
            pData[1] = (ushort)(flash_addr & 0x0000FFFF);
            return Write(addr, (ushort)(ControlRegAddress.CTRL_REG_BL_FLASH_ADDR), pData);
        }
        #endregion 0x1001 Set flash addr
        #region 0x1003 Program Page

        /// <summary>
        /// Writes a single zero word to CTRL_REG_BL_FLASH_PROGRAM and reports only whether the
        /// request was acknowledged.
        /// </summary>
        public bool BlFlashProg(byte addr)
        {
            ushort[] pData = new ushort[1];
            pData[0] = 0;
            return Write(addr, (ushort)(ControlRegAddress.CTRL_REG_BL_FLASH_PROGRAM), pData); 
        }
        #endregion 0x1003 Program Page

        #region 0x1004 Get Status
        /// <summary>
        /// 0xFFFF marks a failed read, although the register itself could also hold 0xFFFF.
        /// </summary>
        public ushort BlGetStatus(byte addr)
        {
            ushort u16Result = 0xFFFF;
            ushort[] Buffer = this.Read(addr, (ushort)(ControlRegAddress.CTRL_REG_BL_STATUS), 1);
            if (null != Buffer)
            {
                u16Result = Buffer[0];
            }
            return u16Result;
        }
        #endregion 0x1004 Get Status

        #region 0x1005 Perform CRC checking
        /// <summary>
        /// Writes the expected CRC to the same register that BlGetAppCalcCRC reads back.
        /// </summary>
        public bool BlValidateAppCRC(byte addr, ushort app_crc)
        {
            ushort[] pData = new ushort[1];
            pData[0] = app_crc;
            return Write(addr, (ushort)(ControlRegAddress.CTRL_REG_BL_CRC), pData);
        }

        /// <summary>
        /// Reads CTRL_REG_BL_CRC, the register BlValidateAppCRC writes. 0xFFFF marks a failed read.
        /// </summary>
        public ushort BlGetAppCalcCRC(byte addr)
        {
            ushort u16Result = 0xFFFF;
            ushort[] Buffer = this.Read(addr, (ushort)(ControlRegAddress.CTRL_REG_BL_CRC), 1);
            if (null != Buffer)
            {
                u16Result = Buffer[0];
            }
            return u16Result;
        }
       #endregion 0x1005 Perform CRC checking

        #region 0x1006 Get Seed

        /// <summary>
        /// Returns the seed word, or 0xFFFF on a failed read. Deriving the key passed to BlAuthKey
        /// is left to the caller.
        /// </summary>
        public ushort BlGetSeed(byte addr)
        {
            ushort u16Result = 0xFFFF;
            ushort[] Buffer = this.Read(addr, (ushort)(ControlRegAddress.CTRL_REG_BL_AUTH_SEED), 1);
            if (null != Buffer)
            {
                u16Result = Buffer[0];
            }
            return u16Result;
        }
        #endregion 0x1006 Get Seed
        #region 0x1007 Auth key
        /// <summary>
        /// Sends the caller-supplied key as one word to CTRL_REG_BL_AUTH_KEY.
        /// </summary>
        public bool BlAuthKey(byte addr, ushort auth_key)
        {
            ushort[] pData = new ushort[1];
            pData[0] = auth_key;
            return Write(addr, (ushort)(ControlRegAddress.CTRL_REG_BL_AUTH_KEY), pData);
        }
        #endregion 0x1007 Auth key
        #region 0x1008 Erase App
        /// <summary>
        /// Requests the erase with a one-word write to CTRL_REG_BL_ERASE and returns whether it was
        /// acknowledged.
        /// </summary>
        public bool BlFlashErase(byte addr)
        {
            ushort[] pData = new ushort[1];
            pData[0] = 0; // should be written any value
            return Write(addr, (ushort)(ControlRegAddress.CTRL_REG_BL_ERASE), pData);
        }
        #endregion 0x1008 Erase App

        #region 0x5A I2C Settings
        /// <summary>
        /// Builds the register word through the I2CSettings overlay. Raw is cleared first, then
        /// clock fills byte 0 and I2Caddress fills byte 1. On a little-endian host, clock 0x07 with
        /// address 0x50 gives Raw 0x5007.
        /// </summary>
        public bool SetI2CParams( byte addr, I2CComSettingsClock I2Cclock, byte slave_address)
    {
            I2CSettings settings = new I2CSettings();
            settings.Raw = 0;
            settings.clock = I2Cclock;
            settings.I2Caddress = slave_address;

            ushort[] Transmit = new ushort[1];
            Transmit[0] = settings.Raw;
            return Write(addr, (ushort)(ControlRegAddress.CTRL_REG_CFG_I2Cm), Transmit);
        }

        /// <summary>
        /// Requests two registers but decodes only the first: address from the high byte, clock
        /// from the low byte, matching SetI2CParams. On failure, Raw = 0 leaves every field zero,
        /// which is I2CM_500_BPS with address 0.
        /// </summary>
        public I2CSettings GetI2CParams(byte addr)
        {
            I2CSettings settings = new I2CSettings();
            ushort[] Receive = Read(addr, (ushort)(ControlRegAddress.CTRL_REG_CFG_I2Cm), 2);
            if (null != Receive)
            {
                settings.I2Caddress = (byte)((Receive[0] & 0xFF00) >> 8);
                settings.clock = (I2CComSettingsClock)((byte)(Receive[0] & 0x00FF));
            }
            else
            {
                settings.clock = I2CComSettingsClock.I2CM_500_BPS;
                settings.I2Caddress = 0;
                settings.Raw = 0;
            }

            return settings;
        }
        #endregion 0x5A I2C Settings
        #region 0x6E LIN Settings
        /// <summary>
        /// Uses the same overlay scheme as SetI2CParams. After Raw is cleared, rate goes to byte 1
        /// and checksum starts at byte 0. GetLINParams reads rate from the high byte and checksum
        /// from the low byte.
        /// </summary>
        public bool SetLINParams(byte addr, LINComSettingsBitRate bitrate, LIN_Checksum checksum)
        {
            LINSettings linSettings = new LINSettings();
            linSettings.Raw = 0;
            linSettings.rate = bitrate;   //bit rate                                                                  
            linSettings.checksum = checksum;

            ushort[] Transmit = new ushort[1];
            Transmit[0] = linSettings.Raw;
            return Write(addr, (ushort)(ControlRegAddress.CTRL_REG_CFG_LIN), Transmit);
        }

        /// <summary>
        /// Reads two registers but uses only the first. On failure, the final Raw = 0 clears the
        /// overlaid rate and checksum bytes after they were assigned.
        /// </summary>
        public LINSettings GetLINParams(byte addr)
        {
            LINSettings linSettings = new LINSettings();
            ushort[] Receive = Read(addr, (ushort)(ControlRegAddress.CTRL_REG_CFG_LIN), 2);
            if (null != Receive)
            {
                linSettings.rate = (LINComSettingsBitRate)((byte)((Receive[0] & 0xFF00) >> 8));   //bit rate                                                                  
                linSettings.checksum = (LIN_Checksum)((byte)(Receive[0] & 0x00FF));
            }
            else
            {
                linSettings.rate = LINComSettingsBitRate.LIN_9600_BPS;
                linSettings.checksum = LIN_Checksum.LIN_CHECKSUM_CLASSIC;
                linSettings.Raw = 0;
            }

            return linSettings;
        }
        #endregion 0x6E LIN Settings
        #region 0x82 OWI Settings
        /// <summary>
        /// The second word is fixed at 0x0300 and goes out with the settings word in one
        /// two-register request starting at CTRL_OWINI.
        /// </summary>
        public bool SetOWIParams(byte addr, byte bit_len, byte owi_slave_addr)
        {
            OWISettings owiSettings = new OWISettings();
            owiSettings.Raw = 0;
            owiSettings.OWIBitLen = bit_len;   //bit length                                                                  
            owiSettings.OWISlave_address = owi_slave_addr;

            ushort[] Transmit = new ushort[2];
            Transmit[0] = owiSettings.Raw;
            Transmit[1] = (ushort) ( 0x03 << 8 );
            return Write(addr, (ushort)(ControlRegAddress.CTRL_OWINI), Transmit);
        }

        /// <summary>
        /// Decodes the first of the two registers read: slave address from the high byte, bit
        /// length from the low byte. A failed read returns zeros.
        /// </summary>
        public OWISettings GetOWIParams(byte addr)
        {
            OWISettings owiSettings = new OWISettings();
            ushort[] Receive = Read(addr, (ushort)(ControlRegAddress.CTRL_OWINI), 2);
            if (null != Receive)
            {
                owiSettings.OWISlave_address = (byte)((Receive[0] & 0xFF00) >> 8);   //Address
                owiSettings.OWIBitLen = (byte)(Receive[0] & 0x00FF);              // OWI bit length is LSB
            }
            else
            {
                owiSettings.OWISlave_address = 0;
                owiSettings.OWIBitLen = 0;
                owiSettings.Raw = 0;
            }

            return owiSettings;
        }
        #endregion 0x82 OWI Settings
        #region 0xAA Analog samples count
        /// <summary>
        /// MeasurementCnt sits at byte 1 of the overlay, so after Raw is cleared the word is
        /// meas_cnt &lt;&lt; 8 on a little-endian host. For example, 16 becomes 0x1000.
        /// </summary>
        public bool SetAnalogParams(byte addr, byte meas_cnt)
        {
            AnalogSettings analogSettings = new AnalogSettings();
            analogSettings.Raw = 0;
            analogSettings.MeasurementCnt = meas_cnt;

            ushort[] Transmit = new ushort[1];
            Transmit[0] = analogSettings.Raw;
            return Write(addr, (ushort)(ControlRegAddress.CTRL_REG_CFG_ANALOG), Transmit);
        }

        /// <summary>
        /// Reads two registers and takes the count from the high byte of the first. A failed read
        /// gives zero.
        /// </summary>
        public AnalogSettings GetAnalogParams(byte addr)
        {
            AnalogSettings analogSettings = new AnalogSettings();
            ushort[] Receive = Read(addr, (ushort)(ControlRegAddress.CTRL_REG_CFG_ANALOG), 2);
            if (null != Receive)
            {
                analogSettings.MeasurementCnt = (byte)((Receive[0] & 0xFF00) >> 8);
            }
            else
            {
                analogSettings.MeasurementCnt = 0;
                analogSettings.Raw = 0;
            }

            return analogSettings;
        }
    //SENT
    //------------------------------------------------
        public bool SetSENTParams(byte addr, ushort u16Tick)
        {
            SENTSettings sentSettings = new SENTSettings();
            sentSettings.Raw = 0;
            // The cast keeps only the low 8 bits of u16Tick, so 300 becomes 44.
            sentSettings.Ticks = (byte) u16Tick;

            ushort[] Transmit = new ushort[1];
            Transmit[0] = sentSettings.Raw;
            return Write(addr, (ushort)(ControlRegAddress.CTRL_REG_CFG_SENT), Transmit);
        }

        /// <summary>
        /// Reads two registers and takes Ticks from the high byte of the first. A failed read
        /// returns zeros.
        /// </summary>
        public SENTSettings GetSENTParams(byte addr)
        {
            SENTSettings sentSettings = new SENTSettings();
            ushort[] Receive = Read(addr, (ushort)(ControlRegAddress.CTRL_REG_CFG_SENT), 2);
            if (null != Receive)
            {
                sentSettings.Ticks = (byte)((Receive[0] & 0xFF00) >> 8);
            }
            else
            {
                sentSettings.Ticks = 0;
                sentSettings.Raw = 0;
            }
            return sentSettings;
        }
        #endregion 0xAA Analog samples count
        #region 0x12C Write data from host to Interface buffer
        /// <summary>
        /// Frames the bytes according to currenOpenedInterface and writes the frame starting at
        /// CTRL_REG_WRITE_BUFF_ADDR. Word 0 is always the byte count. Only I2C master, LIN and OWI
        /// are framed; every other case, including NONE, returns false with no bus traffic.
        /// </summary>
        public bool InterfaceWrite(byte address, byte[] data2send)
        {
            bool bResult = false;
            int TransmitLen = 0;
            ushort[] TransmitData = null;

            switch (this.currenOpenedInterface)
            {
                case InterfaceCode.CTRL_INTERFACE_NONE:
                    bResult = false;
                    break;

                case InterfaceCode.CTRL_INTERFACE_I2CM:
                case InterfaceCode.CTRL_INTERFACE_LIN:

                    // TransmitLen is the number of payload words; the array adds one header word.
                    // For 5 bytes it is 3, giving {5, b0b1, b2 alone in the low byte, b3b4}. For 6
                    // bytes it is 4, and the last word is b5 << 8.
                    TransmitLen = (data2send.Length + 1) / 2 + (data2send.Length + 1) % 2;
                    TransmitData = new ushort[TransmitLen + 1];
                    TransmitData[0] = (ushort)data2send.Length;
                    // The first two bytes share word 1, the third stands alone in word 2, and the
                    // rest pack two per word from word 3. Fewer than three bytes throw
                    // IndexOutOfRangeException here.
                    TransmitData[1] = (ushort)(data2send[1] | (data2send[0] << 8));
                    TransmitData[2] = (ushort)(data2send[2]);

                    int j = 3;
                    for (int i = 3; i != (TransmitLen + 1); i++)
                    {
                        TransmitData[i] = (ushort)(data2send[j] << 8);
                        j++;
                        if (j < data2send.Length)
                        {
                            TransmitData[i] |= data2send[j];
                            j++;
                        }
                    }
                    bResult = true;
                    break;

                case InterfaceCode.CTRL_INTERFACE_OWI:

                    // For OWI, the first byte goes alone into word 1 and the rest pack two per
                    // word from word 2. Three bytes give {3, b0, b1b2}; one byte gives {1, b0}. An
                    // empty array throws IndexOutOfRangeException.
                    TransmitLen = (data2send.Length + 1) / 2 + (data2send.Length + 1) % 2;
                    TransmitData = new ushort[TransmitLen + 1];
                    TransmitData[0] = (ushort)data2send.Length; // number of bytes to send
                    TransmitData[1] = data2send[0];     // command
                    j = 1;
                    for (int i = 2; i != (TransmitLen + 1); i++)
                    {
                        TransmitData[i] = (ushort)(data2send[j] << 8);
                        j++;
                        if (j < data2send.Length)
                        {
                            TransmitData[i] |= data2send[j];
                            j++;
                        }
                    }
                    bResult = true;
                    break;

                case InterfaceCode.CTRL_INTERFACE_SENT:
                    bResult = false;
                    break;

                case InterfaceCode.CTRL_INTERFACE_ANALOG:
                    bResult = false;
                    break;

                default:
                    bResult = false;
                    break;
            }

            if (bResult == true)
            {
                bResult = Write(address, (ushort)(ControlRegAddress.CTRL_REG_WRITE_BUFF_ADDR), TransmitData);
            }

            return bResult;
        }

        #endregion 0x12C Write data from host to Interface buffer
        #region 0xCD0 Trigger read
        /// <summary>
        /// Writes the byte count into CTRL_REG_READ_TRIGGER, the same register IsReadComplete
        /// reads.
        /// </summary>
        public bool TriggerRead(byte addr, ushort bytes2read)
        {
           ushort[] pData = new ushort[1];
            pData[0] = bytes2read;
            return Write(addr, (ushort)(ControlRegAddress.CTRL_REG_READ_TRIGGER), pData);
        }
        #endregion 0xCD0 Trigger read
        #region 0xCD0 Is read complete
        /// <summary>
        /// Returns the raw CTRL_REG_READ_TRIGGER word, or 0xFFFF if the read fails. Interpreting
        /// the value is left to the caller.
        /// </summary>
        public ushort IsReadComplete(byte address)
        {
            ushort[] Receive = this.Read(address, (ushort)(ControlRegAddress.CTRL_REG_READ_TRIGGER), 1);
            ushort u16Result = 0xFFFF;
            if (null != Receive)
            {
                u16Result = Receive[0];
            }
            return u16Result;
        }
        #endregion 0xCD0 Is read complete
        #region 0xCE4 Get data from channel
        /// <summary>
        /// Each channel 0..7 owns a 256-byte window of 128 registers, starting at
        /// CTRL_REG_READ_BUFFER + chNum * 128. Any other chNum, or a failed read, returns null.
        /// </summary>
        public byte[] GetChannelData(byte address, byte chNum, ushort bytes2read)
        {
            byte[] received = null;
            ushort[] Receive;

            if (chNum < 8)
            {
                // The formula always equals n/2 + 1 in integer division: 4 bytes read 3 words, 5
                // bytes read 3 words, and 0 bytes read 1 word.
                ushort wordsreceive = (ushort)((bytes2read + 1) / 2 + (bytes2read + 1) % 2);
                ushort offs = (ushort)((chNum * 256) / 2);
                Receive = Read(address, (ushort)(ControlRegAddress.CTRL_REG_READ_BUFFER + offs), wordsreceive);
                if (null != Receive)
                {
                    int j = 0;
                    received = new byte[bytes2read];
                    // The first payload byte comes from the low byte of word 0; later bytes come
                    // from each following word, high byte first. For 4 bytes: lo(w0), hi(w1),
                    // lo(w1), hi(w2). A bytes2read of 0 throws IndexOutOfRangeException on this
                    // store.
                    received[j] = (byte)(Receive[0] & 0xFF);
                    j++;
                    for (int i = 1; (i != Receive.Length); i++)
                    {
                        received[j] = (byte)((Receive[i] >> 8) & 0xFF);
                        j++;
                        if (j < bytes2read)
                        {
                            received[j] = (byte)((Receive[i]) & 0xFF);
                            j++;
                        }
                    }
                }
            }
            return received;
        }
        #endregion 0xCE4 Get data from channel
        /// <summary>
        /// Stores the reference voltage of the ADC in uV
        /// </summary>
        uint _ADCVREF = 3300000;
        /// <summary>
        /// ADC_LSBVAL reads this value on every access, so changing it rescales later
        /// GetTriggeredData results.
        /// </summary>
        public uint ADC_VREF
        {
            get
            {
                return _ADCVREF;
            }
            set
            {
                _ADCVREF = value;
            }
        }

        /// <summary>
        /// Number of ADC codes, 2^12.
        /// </summary>
        public const uint ADC_STEPS = 4096;
        /// <summary>
        /// Microvolts per ADC count at the divider input: VREF / 4096 / DIVIDER_RATIO. With the
        /// defaults, 3300000 / 4096 ≈ 805.66 and 2200 / 3400 ≈ 0.6471, giving about 1245.1 µV per
        /// count.
        /// </summary>
        public double ADC_LSBVAL
        {
            get
            {
                return ((_ADCVREF / (Double)ADC_STEPS) / DIVIDER_RATIO);
            }
        }
        /// <summary>
        /// Divider resistor values. They are public and mutable, and DIVIDER_RATIO reads them on
        /// every access.
        /// </summary>
        public double R14 = 2200;
        public double R12 = 1200;
        /// <summary>
        /// Dividing by R14 / (R12 + R14) in ADC_LSBVAL scales the measured voltage back up to the
        /// divider input.
        /// </summary>
        public double DIVIDER_RATIO
        {
            get
            {
                return (R14 / (R12 + R14));
            }
        }
        /// <summary>
        /// Reads all 3000 samples starting 4324 registers after CTRL_REG_READ_BUFFER in pieces of 120
        /// registers and scales them to microvolts. Returns null when a read fails.
        /// </summary>
        public double[] GetTriggeredData(byte address)
        {
            double[] received = null;

            ushort wordsreceive = 3000;
            ushort offs = 4324;
            ushort[] Receive = new ushort[wordsreceive];
            // k runs 0, 120, ..., 2880, so 25 requests of 120 registers cover all 3000. This keeps
            // each request under the 125-register limit of one Modbus read. Math.Min shortens the
            // final piece only if the count is not a multiple of 120.
            for (int k = 0; k < wordsreceive; k += 120)
            {
                ushort n = (ushort)Math.Min(120, wordsreceive - k);
                ushort[] part = Read(address, (ushort)((ushort)ControlRegAddress.CTRL_REG_READ_BUFFER + offs + k), n);
                // One failed piece discards everything read so far, so the method returns null
                // rather than a partly filled array.
                if (null == part)
                {
                    Receive = null;
                    break;
                }
                part.CopyTo(Receive, k);
            }
            if (null != Receive)
            {

                received = new double[3000];
                for (int i = 0; i != 3000; i++)
                {
                    // With the default constants, a raw value of 1000 becomes about 1245120 µV.
                    received[i] = ((Receive[i]) * (ADC_LSBVAL));
                }
            }
            return received;
        }
        /// <summary>
        /// Reads samples_num raw words in 120-register pieces starting at register 4324 itself,
        /// without the CTRL_REG_READ_BUFFER base that GetTriggeredData adds. More than 3000 returns
        /// null; 0 returns an empty array with no bus traffic. Any failed piece returns null.
        /// </summary>
        public ushort[] GetTriggeredDataRAW(byte address, ushort samples_num)
        {
            ushort offs = 4324;
            if (samples_num > 3000)
            {
                return null;
            }
            ushort[] received = new ushort[samples_num];
            // For 250 samples, itt is 2 and reminder is 10. That reads registers 4324–4443, then
            // 4444–4563, then 10 registers from 4564.
            int itt  = samples_num / 120;
            int reminder  = samples_num % 120 ;
            int OutBufIndex = 0;
            for (int i = 0; i != itt; i++)
            {
                ushort[] part = Read(address, offs, 120);
                if (null == part)
                {
                    return null;
                }
                part.CopyTo(received, OutBufIndex);
                offs += 120;
                OutBufIndex += 120;
            }
            if(reminder != 0)
            {
                ushort[] rest = Read(address, offs, (byte)(reminder));
                if (null == rest)
                {
                    return null;
                }
                rest.CopyTo(received, OutBufIndex);
            offs += (ushort)(reminder);
            OutBufIndex +=reminder;
            }

            return received;
        }
        /// <summary>
        /// 0xFF00 marks a failed read of VERIFY_REG_ADDR.
        /// </summary>
        public ushort GetVerifyStatus(byte address)
        {
            ushort[] Receive = Read(address, (ushort)(ControlRegAddress.VERIFY_REG_ADDR), 1);
            ushort u16Result = 0xFF00;
            if (null != Receive)
            {
                u16Result = Receive[0];
            }
            return u16Result;
        }
        /// <summary>
        /// Builds one multiple-register write starting at CTRL_REG_VERIFY_TRIG: three header words,
        /// then toRead, toWrite and the optional toCommit, each packed two bytes per word, high
        /// byte first. toRead and toWrite must not be null; empty arrays add no words.
        /// </summary>
        public bool InterfaceReadVerifyWrite(byte address, ushort numtotrigger, byte writeoffset, byte[] toRead, byte[] toWrite, byte[] toCommit = null)
    {
            int sindex = 3;

            // The two frame-location variables only sum word counts. The array is 3 + read + write
            // + commit words long, which is also where the last data loop stops.
            ushort u16SizeToWrite = GetWordSize(toWrite);
            ushort u16WriteFrameLocation = (ushort)(sindex + u16SizeToWrite);
             ushort u16SizeToRead = GetWordSize((toRead));
            ushort u16ReadFrameLocation = (ushort)(u16WriteFrameLocation + u16SizeToRead);
            ushort u16SizeToCommit = 0;
            if (toCommit != null)
            {
                u16SizeToCommit = GetWordSize((toCommit));
            }
            // For 3 read bytes, 2 write bytes and no commit, the array is 6 words: three header
            // words, r0r1, r2 in the high byte, then w0w1. numtotrigger, and byte counts above
            // 255, spill into the neighbouring header byte.
            ushort[] TransmitData = new ushort[((ushort)(u16ReadFrameLocation + u16SizeToCommit))];

            // first element if register CTRL_REG_VERIFY_TRIG
            // higher byte - writeoffset
            // lower byte - numtotrigger
            TransmitData[0] = (ushort)(numtotrigger | (writeoffset << 8));

            // second element is register CTRL_REG_VERI_WRITE_FROM_BUF 
            // higher byte - number of bytes to write
            // lower byte - number of bytes to read
            TransmitData[1] = (ushort)((toWrite.Length << 8) | (toRead.Length));

            // third element is register CTRL_REG_VERIFY_AFTERWRITE
            TransmitData[2] = 0;
            // With a commit block, word 2 holds the block's word count in the high byte and its
            // byte count in the low byte, so 5 commit bytes give 0x0305.
            if (toCommit != null)
            {
                TransmitData[2] = (ushort)((u16SizeToCommit << 8) | (toCommit.Length));
            }

            // toRead fills the words from index 3, ahead of toWrite. An odd trailing byte sits in
            // the high byte with a zero low byte.
            int j = 0;
            for (int i = sindex; i != sindex + u16SizeToRead; i++)
            {
                TransmitData[i] = (ushort)(toRead[j] << 8);
                j++;
                if (j < toRead.Length)
                {
                    TransmitData[i] |= toRead[j];
                    j++;
                }
            }

            j = 0;
            // toWrite starts immediately after the toRead words.
            for (int i = sindex + u16SizeToRead; i != sindex + u16SizeToRead + u16SizeToWrite; i++)
            {
                TransmitData[i] = (ushort)(toWrite[j] << 8);
                j++;
                if (j < toWrite.Length)
                {
                    TransmitData[i] |= toWrite[j];
                    j++;
                }
            }

            if (toCommit != null)
            {
                j = 0;
                // toCommit is placed after the toRead and toWrite words.
                for (int i = sindex + u16SizeToRead + u16SizeToWrite; i != sindex + u16SizeToRead + u16SizeToWrite + u16SizeToCommit; i++)
                {
                    TransmitData[i] = (ushort)(toCommit[j] << 8);
                    j++;
                    if (j < toCommit.Length)
                    {
                        TransmitData[i] |= toCommit[j];
                        j++;
                    }
                }
            }

            return this.Write(address, (ushort)ControlRegAddress.CTRL_REG_VERIFY_TRIG, TransmitData);
        }
        /// <summary>
        /// Number of 16-bit words needed for the bytes, rounded up, so 5 bytes give 3.
        /// </summary>
        private static ushort GetWordSize(byte[] data)
        {
            return (ushort)((data.Length / 2) + (data.Length % 2));
        }
        /// <summary>
        /// Calls GetChannelData for channels 0..7 in turn. A failed channel stays null in the
        /// result, and null is returned only when all eight fail. Each call adds Read's 15 ms
        /// pause.
        /// </summary>
        public byte[][] GetAllChannelData(byte address, ushort bytes2read)
        {
            byte[][] buffers = null;
            byte[][] temporary = new byte[8][];

            byte GotChannelsCount = 0;
            for (byte i = 0; i != 8; i++)
            {
                temporary[i] = GetChannelData(address, i, bytes2read);
                if (null != temporary[i])
                {
                    GotChannelsCount += 1;
                }
            }

            if (GotChannelsCount != 0)
            {
                buffers = temporary;
            }
            return buffers;
        }
        /// <summary>
        /// Write Modbus register(s)
        /// </summary>
        /// <param name="slaveID">Slave ID</param>
        /// <param name="addr">Modbus register address</param>
        /// <param name="data">Array of data to write</param>
        /// <returns>Returns bValid = true, if succeed</returns>
        public bool Write(byte slaveID, UInt16 addr, UInt16[] data)
        {
            bool bValid = false;
            // A null or empty array sends nothing and returns false, but the pause below still
            // runs.
            if ((data != null) && (data.Length != 0))
            {
                // Only timeout and I/O errors are caught; other exceptions from the master reach
                // the caller.
                try
                {   // Write
                    // One word goes out as a single-register write; longer arrays go out as one
                    // multiple-register write starting at addr.
                    if (data.Length == 1)
                        master.WriteSingleRegister(slaveID, addr, data[0]);
                    else
                        master.WriteMultipleRegisters(slaveID, addr, data);

                    bValid = true;
                }

                catch (System.TimeoutException)
                {
                    bValid = false;
                    // Commonly occurs if the slave does not respond to the master's request.
                }

                catch (System.IO.IOException)
                {
                    // Occurs if the slave does not respond to the request or if it is configured with a different 
                    // baudrate, stop bit configuration or parity. This can also occur if the RXD and TXD pins
                    // are crossed at either end of the RS485 cable.
                    bValid = false;
                }
            }
            // The pause runs after every call, including failures and empty input.
            System.Threading.Thread.Sleep(u16InterMessageDly);
            return bValid;
        }

        /// <summary>
        /// Read Modbus register(s)
        /// </summary>
        /// <param name="slaveID">Slave ID</param>
        /// <param name="addr">Modbus register address</param>
        /// <param name="len">Number of reading registers</param>
        /// <returns>Returns array of readings or null on error</returns>
        public UInt16[] Read(byte slaveID, UInt16 addr, UInt16 len)
        {
            UInt16[] recieved = null;
            // A len of 0 skips the request and returns null.
            if (len > 0)
            {
                try
                {
                    recieved = master.ReadHoldingRegisters(slaveID, addr, len);
                }

                catch (System.TimeoutException)
                {
                    recieved = null;
                    // Commonly occurs if the slave does not respond to the master's request.
                }

                catch (System.IO.IOException)
                {
                    // Occurs if the slave does not respond to the request or if it is configured with a different 
                    // baudrate, stop bit configuration or parity. This can also occur if the RXD and TXD pins
                    // are crossed at either end of the RS485 cable.
                    recieved = null;
                }

            }
            // The pause runs after every call, so a multi-piece read costs 15 ms per piece on top
            // of the bus time.
            System.Threading.Thread.Sleep(u16InterMessageDly);
            return recieved;
        }

        #region Sensor analogs collection functions
        /// <summary>
        /// Writes 3000 to register 0x20, the same sample count GetTriggeredData reads back.
        /// </summary>
        public bool TriggerrAnalogSamplesCollect(byte adr)
        {
            ushort[] Buf = new ushort[1];
            Buf[0] = 3000;
            return Write(adr, 0x20, Buf);
        }
        /// <summary>
        /// Writes the caller's count to register 0x20. GetTriggeredDataRAW accepts at most 3000
        /// samples.
        /// </summary>
        public bool TriggerrAnalogSamplesCollect(byte adr, ushort samples)
        {
            ushort[] Buf = new ushort[1];
            Buf[0] = samples;
            return Write(adr, 0x20, Buf);
        }
        /// <summary>
        /// Reads register 0x20 back; 0xFFFF marks a failed read.
        /// </summary>
        public ushort IsAnalogSamplesCollected(byte adr)
        {
            ushort[] Buffer = Read(adr, 0x20, 1);
            if (null == Buffer)
            {
                return 0xFFFF;
            }
            return Buffer[0];
        }
        #endregion Sensor analogs collection functions

        #region Compact mode
        /// <summary>
        /// Writes the eCompactModeEnable value to register 12910.
        /// </summary>
        public bool CompactMode(byte addr, eCompactModeEnable eEnableCompactMode)
        {
            ushort[] buf = new ushort[1];
            buf[0] = (ushort)eEnableCompactMode;

            return Write(addr, 12910, buf);
        }

        /// <summary>
        /// Reads compact data starting at offset 0.
        /// </summary>
        public byte[][] GetCompactData(byte addr, ushort len)
        {
            return GetCompactDataEx(addr, 0, len);
        }

        /// <summary>
        /// Reads eight equal channel blocks starting at register 3300 + offs and splits them by
        /// channel. A len of 0 requests zero registers, so Read returns null and so does this
        /// method.
        /// </summary>
        public byte[][] GetCompactDataEx(byte addr, ushort offs, ushort len)
        {
            byte[][] buffers = null;
            // len is rounded up to an even byte count, and length is its word count. For len 5:
            // len becomes 6, length 3, and 24 registers (48 bytes) are read.
            len = (ushort)(len + (len % 2));
            ushort length = (ushort)((len / 2) + (len % 2));
            ushort[] received = Read(addr, (ushort)(3300 + offs), (ushort)(length * 8));
            if (null != received)
            {
                byte[] data = new byte[received.Length * 2];
                int j = 0;
                for (int i = 0; i != received.Length; i++)
                {
                    data[j] = (byte)((received[i] >> 8) & 0xFF); j++;
                    // j < len * 8 always holds, because data is exactly 8 * len bytes, so both
                    // bytes of every word are kept.
                    if (j < (len * 8)) { data[j] = (byte)((received[i]) & 0xFF); j++; }
                }
                buffers = new byte[8][];
                buffers[0] = new byte[len];
                buffers[1] = new byte[len];
                buffers[2] = new byte[len];
                buffers[3] = new byte[len];
                buffers[4] = new byte[len];
                buffers[5] = new byte[len];
                buffers[6] = new byte[len];
                buffers[7] = new byte[len];

                int ni;
                for (ni = 0; (ni != data.Length); ni++)
                {
                    // Channels are contiguous blocks, not interleaved: byte ni goes to channel ni
                    // / len. With len 6, channel k gets bytes 6k..6k+5.
                    int outerin = ni / len;
                    int inind = ni % len;
                    buffers[outerin][inind] = data[ni];
                }
            }
            return buffers;
        }

        /// <summary>
        /// Writes 1 or 0 to register 87.
        /// </summary>
        public bool SeparateChannels(byte addr, bool bSeparate)
        {
            ushort[] buf = new ushort[1];
            if (bSeparate)
                buf[0] = 1;
            else
                buf[0] = 0;
            return Write(addr, 87, buf);
        }
        #endregion Compact mode

        #region Diagnostic mode
        /// <summary>
        /// Writes the fixed value 30301 to CTRL_REG_DIAG_TEST.
        /// </summary>
        public bool EnterDiagnosticMode(byte addr)
        {
            ushort[] buf = new ushort[1];

            buf[0] = 30301;
            return this.Write(addr, (ushort)(ControlRegAddress.CTRL_REG_DIAG_TEST), buf);
        }

        /// <summary>
        /// Every field starts at 0xFFFF, so a failed or short read returns a result with 0xFFFF in
        /// every field.
        /// </summary>
        public tDiagResults GetDiagResult(byte addr)
        {
            tDiagResults res;
            res.TEST_LIN = 0xffff;
            res.TEST_SDA_3V3_PU0 = 0xffff;
            res.TEST_SCL_3V3_PU0 = 0xffff;
            res.TEST_SDA_5V_PU0 = 0xffff;
            res.TEST_SCL_5V_PU0 = 0xffff;
            res.TEST_SDA_3V3_PU1 = 0xffff;
            res.TEST_SCL_3V3_PU1 = 0xffff;
            res.TEST_SDA_5V_PU1 = 0xffff;
            res.TEST_SCL_5V_PU1 = 0xffff;
            res.TEST_SDA_3V3_PU2 = 0xffff;
            res.TEST_SCL_3V3_PU2 = 0xffff;
            res.TEST_SDA_5V_PU2 = 0xffff;
            res.TEST_SCL_5V_PU2 = 0xffff;
            res.TEST_SDA_3V3_PU12 = 0xffff;
            res.TEST_SCL_3V3_PU12 = 0xffff;
            res.TEST_SDA_5V_PU12 = 0xffff;
            res.TEST_SCL_5V_PU12 = 0xffff;
            res.TEST_SDA_PULLUP_1 = 0xffff;
            res.TEST_SDA_PULLUP_2 = 0xffff;
            res.TEST_SCL_PULLUP_1 = 0xffff;
            res.TEST_SCL_PULLUP_2 = 0xffff;
            res.TEST_OWI_3V3_PU0 = 0xffff;
            res.TEST_OWI_5V_PU0 = 0xffff;
            res.TEST_OWI_3V3_PU1 = 0xffff;
            res.TEST_OWI_5V_PU1 = 0xffff;
            res.TEST_OWI_3V3_PU2 = 0xffff;
            res.TEST_OWI_5V_PU2 = 0xffff;
            res.TEST_OWI_3V3_PU12 = 0xffff;
            res.TEST_OWI_5V_PU12 = 0xffff;
            res.TEST_OWI_PULLUP_1 = 0xffff;
            res.TEST_OWI_PULLUP_2 = 0xffff;
            res.TEST_3V3 = 0xffff;
            res.TEST_5V = 0xffff;

            // Reads 33 consecutive registers from CTRL_REG_DIAG_LIN and assigns them in the listed
            // field order. The reply is used only if it has exactly 33 words.
            ushort[] Buffer = Read(addr, (ushort)ControlRegAddress.CTRL_REG_DIAG_LIN, 33);
            if ((Buffer != null) && (Buffer.Length == 33))
            {
                int i = 0;
                res.TEST_LIN = Buffer[i++];
                res.TEST_SDA_3V3_PU0 = Buffer[i++];
                res.TEST_SCL_3V3_PU0 = Buffer[i++];
                res.TEST_SDA_5V_PU0 = Buffer[i++];
                res.TEST_SCL_5V_PU0 = Buffer[i++];
                res.TEST_SDA_3V3_PU1 = Buffer[i++];
                res.TEST_SCL_3V3_PU1 = Buffer[i++];
                res.TEST_SDA_5V_PU1 = Buffer[i++];
                res.TEST_SCL_5V_PU1 = Buffer[i++];
                res.TEST_SDA_3V3_PU2 = Buffer[i++];
                res.TEST_SCL_3V3_PU2 = Buffer[i++];
                res.TEST_SDA_5V_PU2 = Buffer[i++];
                res.TEST_SCL_5V_PU2 = Buffer[i++];
                res.TEST_SDA_3V3_PU12 = Buffer[i++];
                res.TEST_SCL_3V3_PU12 = Buffer[i++];
                res.TEST_SDA_5V_PU12 = Buffer[i++];
                res.TEST_SCL_5V_PU12 = Buffer[i++];
                res.TEST_SDA_PULLUP_1 = Buffer[i++];
                res.TEST_SDA_PULLUP_2 = Buffer[i++];
                res.TEST_SCL_PULLUP_1 = Buffer[i++];
                res.TEST_SCL_PULLUP_2 = Buffer[i++];
                res.TEST_OWI_3V3_PU0 = Buffer[i++];
                res.TEST_OWI_5V_PU0 = Buffer[i++];
                res.TEST_OWI_3V3_PU1 = Buffer[i++];
                res.TEST_OWI_5V_PU1 = Buffer[i++];
                res.TEST_OWI_3V3_PU2 = Buffer[i++];
                res.TEST_OWI_5V_PU2 = Buffer[i++];
                res.TEST_OWI_3V3_PU12 = Buffer[i++];
                res.TEST_OWI_5V_PU12 = Buffer[i++];
                res.TEST_OWI_PULLUP_1 = Buffer[i++];
                res.TEST_OWI_PULLUP_2 = Buffer[i++];
                res.TEST_3V3 = Buffer[i++];
                res.TEST_5V = Buffer[i++];
            }

            return res;
        }
        #endregion Diagnostic mode
    }
}
