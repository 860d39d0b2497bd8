/*
 * Drives an evaluation board through the communication service: it powers channels, selects cJTAG,
 * I2C or SPI for the chip, and reads and writes chip registers over that interface, adding parity
 * and CRC bits to I2C and SPI frames when the integrity check is on. Initialize must run before
 * register access, since it fixes the interface, module, supply, I2C address and bus settings that
 * later calls read from fields; SelectModule, ResetIC and CloseInterfaces reuse them. Register
 * transactions and ADC reads are serialized on the static Pool mutex. String-based reads and
 * writes map a hex command to a memory number and register address through the board memory
 * description.
 */
namespace SYRELIX.services
{
    using SYRELIX.infrastructure;
    using SYRELIX.infrastructure.Interfaces;
    using SYRELIX.services.Interfaces;
    using Microsoft.Practices.Prism.Events;
    using System;
	using System.Diagnostics;
	using System.Linq;
	using System.Threading;
    public class ZEvkitComm : IZEvkitComm
    {
        #region ** fields
        private readonly IBoardMemoryService _boardMemoryService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ICommunicationService _communicationService;
        private readonly ISettingsService _settingsService;
        private readonly IManager _manager;
        /// <summary>
        /// Set to the module 0 or module 1 address by Initialize and SelectModule; I2CWrite shifts
        /// it left one bit to form the 8-bit address whose parity goes into integrity frames.
        /// </summary>
        private byte I2CAddress; //I2C Slave address (base 7)
        private int I2CSpeed; //0=100KHz, 1=400KHz, 2=1MHz, 3=3.4MHz(FM+), 4=400KHz(for Analog)
        private int SPISpeed;
        private byte SPICPHA;
        private byte SPICPOL;
        private byte SPIDORD;
        /// <summary>
        /// Defaults to I2C until Initialize picks another; every register, close and select call
        /// branches on it.
        /// </summary>
        private byte _selectedInterface = 1; //0=cJTAG, 1=I2C, 2=SPI
        private bool IntegrityCheck;
        private bool PowerBothChannels;
        private bool IsAnalogChecked;
        private bool Is4WireChecked;
        /// <summary>
        /// Pool serializes register transactions and ADC reads and is exposed so callers can hold
        /// it across several calls; a Mutex is re-entrant for its owning thread, so a caller
        /// holding Pool can still call WriteRegister.
        /// </summary>
        private static Mutex _pool;
        private static Mutex _threadQ;
        /// <summary>
        /// Supply chosen by Initialize and reused by ResetIC and SelectModule; it stays VDD_Off
        /// until Initialize runs.
        /// </summary>
        private VddOptions Vdd;
        #endregion
        #region ** ctor
        public ZEvkitComm(IEventAggregator eventAggregator, IBoardMemoryService boardMemoryService,
            ICommunicationService communicationService, ISettingsService settingsService, IManager manager)
        {
            Watcher.AssertNotNull(() => eventAggregator, () => boardMemoryService, () => communicationService, () => settingsService, () => manager);

            _eventAggregator = eventAggregator;
            _boardMemoryService = boardMemoryService;
            _communicationService = communicationService;
            _settingsService = settingsService;
            _manager = manager;
            // Bus settings are read once here and again by Initialize, which also picks the
            // module's I2C address and may force I2CSpeed for analog mode.
            I2CAddress = _settingsService.CurrentSettings.UserSettings.CommSettings.I2CAddress;
            I2CSpeed = _settingsService.CurrentSettings.UserSettings.CommSettings.I2CSpeed;
            SPISpeed = _settingsService.CurrentSettings.UserSettings.CommSettings.SPISpeed;
            SPICPOL = _settingsService.CurrentSettings.UserSettings.CommSettings.SPIClockPolarity;
            SPICPHA = _settingsService.CurrentSettings.UserSettings.CommSettings.SPIClockPhase;
            SPIDORD = _settingsService.CurrentSettings.UserSettings.CommSettings.SPIDataOrder;
            IntegrityCheck = _settingsService.CurrentSettings.UserSettings.CommSettings.IntegrityCheck;
            // The mutexes are static, so every instance shares them, and each construction
            // replaces both with new ones.
            _pool = new Mutex();
            _threadQ = new Mutex();
        }
        #endregion
        #region ** Functions
        /// <summary>
        /// The numeric values serve both as the selVdd choice in Initialize and as the status byte
        /// PowerControl takes: 0 off, 1 five volts, 2 3.3 volts; VDD_1V8 (3) is rejected by both.
        /// </summary>
        public enum VddOptions
        {
            VDD_Off,
            VDD_5V,
            VDD_3V3,
            VDD_1V8
        };
        public bool Connect()
        {
            return _communicationService.Connect();
        }
        /// <summary>
        /// Closes the interface and powers both channels off before dropping the connection; only
        /// the result of the disconnect itself is returned.
        /// </summary>
        public bool Disconnect()
        {
            CloseInterfaces();
            PowerBothChannelsOff();
            return _communicationService.Disconnect();
        }
        /// <summary>
        /// Leaves test mode for cJTAG or closes I2C; in analog I2C mode it also powers off the
        /// connected module's channel and selects its interface again. The I2C close result is
        /// returned unless a later step fails. With SPI selected nothing is closed and the result
        /// is false.
        /// </summary>
        public bool CloseInterfaces()
        {
            bool ret = false;
            if (_selectedInterface == 0)
            {
                ret = _communicationService.cJTAG_ExitTestMode();
            }
            else if (_selectedInterface == 1)
            {
                ret = _communicationService.I2C_Close();
                if (ret)
                {
                    if (GetIsAnalogI2c())
                    {
                        int module = _communicationService.ConnectedDevice.Module;
                        // Only modules 0 and 1 map to a channel; anything else stops here with
                        // false.
                        if (module < 0 || module > 1)
                        {
                            return false;
                        }

                        EVKComLIB.Channels channel = (module == 0) ? EVKComLIB.Channels.Channel1 : EVKComLIB.Channels.Channel2;

                        // The module's channel is powered off with powerIC true before its
                        // interface is selected again.
                        if (PowerControl(channel, (byte)EVKComLIB.ePOWER_STATES.Off, true) == false)
                        {
                            return false;
                        }

                        if (GetIs4Wire() || GetIsAnalogI2c())
                        {
                            if (!_communicationService.SelectChannelInterface(channel, _selectedInterface))
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return ret;
        }
        private bool PowerBothChannelsOff()
        {
            // Because && short-circuits, channel 2 is not switched off if switching off channel 1
            // fails.
            return (PowerControl(EVKComLIB.Channels.Channel1, (byte)EVKComLIB.ePOWER_STATES.Off, true) && PowerControl(EVKComLIB.Channels.Channel2, (byte)EVKComLIB.ePOWER_STATES.Off, true));
        }
        /// <summary>
        /// Settings are reloaded on each call, so later changes to the communication settings take
        /// effect here.
        /// </summary>
        public bool Initialize(int moduleSelect, int selInterface, int selVdd, bool powerBothChannels = false, bool analogI2c = false, bool is4wire = false)
        {
            IsAnalogChecked = analogI2c;
            Is4WireChecked = is4wire;
            bool isAnalogGpio = false;
            if (analogI2c)
            {
                // Analog I2C always uses speed code 4; otherwise the user's speed is used.
                I2CSpeed = 4;
            }
            else {
                I2CSpeed = _settingsService.CurrentSettings.UserSettings.CommSettings.I2CSpeed;
            }
            // These are written before the checks below, so the analog branch choosing selchann
            // depends only on the analog flag and the interface being I2C.
            _settingsService.CurrentSettings.UserSettings.CommSettings.IsSDA_SCL = false;
            _settingsService.CurrentSettings.UserSettings.CommSettings.IsCOSP_SINP = true;
            // Module 0 uses the first I2C address, module 1 the second.
            I2CAddress = (moduleSelect == 0) ? _settingsService.CurrentSettings.UserSettings.CommSettings.I2CAddress : _settingsService.CurrentSettings.UserSettings.CommSettings.I2CAddress2;
            SPISpeed = _settingsService.CurrentSettings.UserSettings.CommSettings.SPISpeed;
            SPICPOL = _settingsService.CurrentSettings.UserSettings.CommSettings.SPIClockPolarity;
            SPICPHA = _settingsService.CurrentSettings.UserSettings.CommSettings.SPIClockPhase;
            SPIDORD = _settingsService.CurrentSettings.UserSettings.CommSettings.SPIDataOrder;
            IntegrityCheck = _settingsService.CurrentSettings.UserSettings.CommSettings.IntegrityCheck;

            // The range checks come after the fields above are refreshed, so a rejected call still
            // leaves them updated.
            if (moduleSelect < 0 || moduleSelect > 1)
            {
                return false;
            }
            if (selVdd < 0 || selVdd > 2)
            {
                return false;
            }
            PowerBothChannels = powerBothChannels;
            // selVdd 1 gives 5 V; 0 and 2 both give 3.3 V.
            Vdd = (selVdd == (int)VddOptions.VDD_5V) ? VddOptions.VDD_5V : VddOptions.VDD_3V3;

            // At most two passes. retry is true on the first pass; when a pass fails to open the
            // interface it sets retry false and continues, so the second pass first powers both
            // channels off, selects the interface again and waits 10 ms before trying once more.
            int tries = 2;
            bool retry = true;
            while (tries > 0)
            {
                tries--;
                try
                {
                    // A missing connected device or a selInterface index outside the interface
                    // list throws here and is turned into false by the catch.
                    _communicationService.ConnectedDevice.Module = moduleSelect;
                    //Set Initial com
                    if (_boardMemoryService.ReadFileInterfaces[selInterface].Name == "cJTAG")
                    {
                        _selectedInterface = 0;
                    }
                    else if (_boardMemoryService.ReadFileInterfaces[selInterface].Name == "I2C")
                    {
                        _selectedInterface = 1;
                    }
                    else if (_boardMemoryService.ReadFileInterfaces[selInterface].Name == "SPI")
                    {
                        _selectedInterface = 2;
                    }
                    else
                    {
                        return false;
                    }
                    // Only the second pass runs this power cycle, and it sets retry back to true
                    // so that a failure on this pass can clear it again.
                    if (!retry)
                    {
                        if (!PowerControl(EVKComLIB.Channels.Channel1, (byte)EVKComLIB.ePOWER_STATES.Off))
                        {
                            return false;
                        }
                        if (!PowerControl(EVKComLIB.Channels.Channel2, (byte)EVKComLIB.ePOWER_STATES.Off))
                        {
                            return false;
                        }
                        if (!_communicationService.SelectChannelInterface((EVKComLIB.Channels)moduleSelect, _selectedInterface))
                        {
                            return false;
                        }
                        Thread.Sleep(10);
                        retry = true;
                    }

                    int selchann = 0;
                    // In analog I2C mode the interface is selected on the channel value
                    // moduleSelect + 2, and I2C is opened in analog GPIO mode.
                    if (IsAnalogChecked && _settingsService.CurrentSettings.UserSettings.CommSettings.IsCOSP_SINP && _boardMemoryService.ReadFileInterfaces[selInterface].Name == "I2C")
                    {
                        isAnalogGpio = true;
                        selchann = 2;
                    }
                    else
                    {
                        selchann = 0;
                    }
                    if (!_communicationService.SelectChannelInterface((EVKComLIB.Channels)(moduleSelect + selchann), _selectedInterface))
                    {
                        return false;
                    }

                    // With both channels requested both get Vdd; otherwise only the module's
                    // channel does, with powerIC false in analog I2C mode.
                    if (PowerBothChannels)
                    {
                        if (!PowerControl(EVKComLIB.Channels.Channel1, (byte)Vdd))
                        {
                            return false;
                        }
                        if (!PowerControl(EVKComLIB.Channels.Channel2, (byte)Vdd))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        EVKComLIB.Channels ch = (moduleSelect == 0) ? EVKComLIB.Channels.Channel1 : EVKComLIB.Channels.Channel2;
                        if (!PowerControl(ch, (byte)Vdd, (analogI2c ? false : true)))
                        {
                            return false;
                        }
                    }

                    Thread.Sleep(10);

                    //Initialize ICs
                    if (_selectedInterface == 0)
                    {
                        //Initialize JTAG
                        if (!(EnterTestMode()))
                        {
                            // A failed test-mode entry exits test mode and moves to the next pass.
                            _communicationService.cJTAG_ExitTestMode();
                            retry = false;
                            continue;
                        }
                        else
                        {
                            WriteRegister(0x01, 0x3E, 0xE000); // RESET16TIMES
                        }

                    }
                    else if (_selectedInterface == 1)
                    {
                        //Initialize I2C
                        Thread.Sleep(20);
                        // A failed open or a failed open check closes I2C and moves to the next
                        // pass.
                        if (!_communicationService.I2C_Open(I2CSpeed, isAnalogGpio, I2CAddress))
                        {
                            _communicationService.I2C_Close();
                            retry = false;
                            continue;
                        }
                        else
                        {
                            Thread.Sleep(20);
                            // retry is true here on both passes, since the second pass sets it
                            // back to true after its power cycle, so the open check always runs.
                            if (retry && !_communicationService.I2C_IsOpenOK())
                            {
                                _communicationService.I2C_Close();
                                retry = false;
                                continue;
                            }
                        }
                    }
                    else if (_selectedInterface == 2)
                    {
                        //Initialize SPI
                        if (!_communicationService.IPS_SPI_Open(SPISpeed, SPIDORD, SPICPOL, SPICPHA))
                        {
                            _communicationService.IPS_SPI_Close();
                            retry = false;
                            continue;
                        }
                    }
                    else
                    {
                        return false;
                    }
                    // Marks success and ends the loop, so a first pass that gets here is final.
                    retry = true;
                    break;
                }
                catch
                {
                    // Any exception, such as one from a device or interface lookup, ends the
                    // attempt with false and no second pass.
                    return false;
                }
            }

            // True only if a pass succeeded; a failure on the second pass leaves retry false.
            return retry;
        }
        /// <summary>
        /// The value round-trips through Initialize's selVdd: 5 V gives 1 and 3.3 V gives 2.
        /// </summary>
        public int GetSelectedVdd()
        {
            return (int)Vdd;
        }
        public bool GetIsAnalogI2c()
        {
            return IsAnalogChecked;
        }
        public bool GetIs4Wire()
        {
            return Is4WireChecked;
        }
        public bool GetPowerBothDevices()
        {
            return PowerBothChannels;
        }
        public int GetSelectedModule()
        {
            // Gives 0 when no device is connected.
            return _communicationService.ConnectedDevice != null ? _communicationService.ConnectedDevice.Module : 0;
        }
        public Mutex Pool { get { return _pool; } }
        /// <summary>
        /// Exposed for callers; nothing in this class waits on it.
        /// </summary>
        public Mutex ThreadQ { get { return _threadQ; } }
        public int GetSelectedInterface { get { return _selectedInterface; } }
        public int SelectedInterface { get { return _selectedInterface; } }
        /// <summary>
        /// Runs the full Initialize again for another interface, keeping the current module, supply
        /// and mode flags. selInterface is 0 cJTAG, 1 I2C or 2 SPI; its name is looked up in the
        /// board's interface list, whose index the full overload needs. Example: with the list I2C,
        /// SPI, selInterface 2 finds SPI at index 1 and calls Initialize(module, 1, ...). A name
        /// the board lacks returns false.
        /// </summary>
        public bool Initialize(int selInterface)
        {
            string[] interfaceNames = { "cJTAG", "I2C", "SPI" };
            if (selInterface < 0 || selInterface >= interfaceNames.Length)
            {
                return false;
            }
            for (int i = 0; i < _boardMemoryService.ReadFileInterfaces.Count; i++)
            {
                if (_boardMemoryService.ReadFileInterfaces[i].Name == interfaceNames[selInterface])
                {
                    return Initialize(GetSelectedModule(), i, GetSelectedVdd(), PowerBothChannels, IsAnalogChecked, Is4WireChecked);
                }
            }
            return false;
        }
        /// <summary>
        /// Power-cycles one module's channel with 100 ms off and the current Vdd, then enters test
        /// mode again for cJTAG; I2C and SPI are not reopened here.
        /// </summary>
        public bool ResetIC(int moduleSelect)
        {
            if (moduleSelect < 0 || moduleSelect > 1)
            {
                return false;
            }

            EVKComLIB.Channels module = (moduleSelect == 0) ? EVKComLIB.Channels.Channel1 : EVKComLIB.Channels.Channel2;
            if (!PowerControl(module, (byte)EVKComLIB.ePOWER_STATES.Off))
            {
                return false;
            }

            Thread.Sleep(100);

            if (!PowerControl(module, (byte)Vdd))
            {
                return false;
            }

            if (_selectedInterface == 0)
            {
                //Initialize JTAG
                if (EnterTestMode())
                {
                    WriteRegister(0x01, 0x3E, 0xE000); // RESET16TIMES
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Dispatches one write to the selected interface while holding Pool. Memory 0 writes keep
        /// the lock 10 ms longer, so the next transaction on any thread starts no sooner.
        /// Exceptions from the frame builders propagate after the finally releases the lock.
        /// </summary>
        public bool WriteRegister(uint mem, uint address, uint data)
        {
            _pool.WaitOne();
            bool retVal = false;
            try
            {
                if (_selectedInterface == 0)
                {
                    retVal = this.JTAGWrite(mem, address, data);
                }
                else if (_selectedInterface == 1)
                {
                    // mem is not used by I2C or SPI; only the low byte of the address and the data
                    // as int are passed on.
                    retVal = this.I2CWrite(I2CAddress, (byte)address, (int)data, IntegrityCheck);
                }
                else if (_selectedInterface == 2)
                {
                    retVal = this.SPIWrite((byte)address, (int)data, IntegrityCheck);
                }
                if (mem == 0)
                {
                    System.Threading.Thread.Sleep(10);
                }
            }
            finally
            {
                _pool.ReleaseMutex();
            }
            return retVal;
        }
        /// <summary>
        /// Returns 0xFFFF with status -1 if no interface matches; otherwise status comes from the
        /// transport. For I2C an address-only write (data -1) comes before the two-byte read, and
        /// both happen within one Pool hold, so no other transaction can come between them.
        /// </summary>
        public uint ReadRegister(uint mem, uint address, out int status)
        {
            _pool.WaitOne();
            uint retVal = 0xFFFF;
            try
            {
                if (_selectedInterface == 0)
                {
                    retVal = this.JTAGRead(mem, address, out status);
                }
                else if (_selectedInterface == 1)
                {
                    I2CWrite(I2CAddress, (byte)address, -1, IntegrityCheck);
                    retVal = this.I2CRead(I2CAddress, out status);
                }
                else if (_selectedInterface == 2)
                {
                    status = 0;
                    retVal = this.SPIRead((byte)address, out status, IntegrityCheck);
                }
                else
                {
                    status = -1;
                }
            }
            finally
            {
                _pool.ReleaseMutex();
            }
            return retVal;
        }

        public object ReadRegister(string hexAddress, string type)
        {
            bool success;
            return ReadRegister(hexAddress, type, out success);
        }
        /// <summary>
        /// values is null only when the address resolves to no memory type; that case yields
        /// "Error" for type string and null otherwise, with success false.
        /// </summary>
        public object ReadRegister(string hexAddress, string type, out bool success)
        {
            object[] values = ReadRegisters(hexAddress, type, 1, out success);
            return values == null ? (type == "string" ? (object)"Error" : null) : values[0];
        }
        /// <summary>
        /// Reads count registers from the given address on; null when the address is in no memory
        /// type of the chip description. A failed read gives "Error" (type "string") and success
        /// false.
        /// </summary>
        public object[] ReadRegisters(string hexAddress, string type, int count, out bool success)
        {
            uint mem, address;
            success = false;
            if (!ResolveAddress(hexAddress, false, out mem, out address))
            {
                return null;
            }
            success = true;
            object[] values = new object[count];
            // Reads consecutive addresses with one Pool hold each, so another thread may
            // interleave between them. A nonzero status clears success but the loop keeps reading;
            // a count of 0 returns an empty array with success true.
            for (int i = 0; i < count; i++)
            {
                int status;
                uint value = ReadRegister(mem, address + (uint)i, out status);
                if (status != 0)
                {
                    success = false;
                }
                if (type == "string")
                {
                    // Strings are four uppercase hex digits, for example 0x1A3 gives "01A3"; types
                    // other than string and int get the raw uint.
                    values[i] = status != 0 ? "Error" : value.ToString("X4");
                }
                else if (type == "int")
                {
                    values[i] = (int)value;
                }
                else
                {
                    values[i] = value;
                }
            }
            return values;
        }
        /// <summary>
        /// Resolves the command with write offsets, parses hexValue as base 16 and writes it; an
        /// address in no memory type returns false, while text that is not hex throws from Convert.
        /// </summary>
        public bool WriteRegister(string hexAddress, string hexValue)
        {
            uint mem, address;
            if (!ResolveAddress(hexAddress, true, out mem, out address))
            {
                return false;
            }
            return WriteRegister(mem, address, Convert.ToUInt32(hexValue, 16));
        }
        /// <summary>
        /// Finds the memory type whose write (or read) offset, the largest that fits, leaves a
        /// register address of that memory type; its index is the memory number of the register
        /// path.
        /// </summary>
        private bool ResolveAddress(string hexAddress, bool forWrite, out uint mem, out uint address)
        {
            // Text that is not a 32-bit hex number throws here instead of returning false.
            uint command = Convert.ToUInt32(hexAddress, 16);
            bool found = false;
            uint bestOffset = 0;
            mem = 0;
            address = 0;
            for (int i = 0; i < _boardMemoryService.ReadFileMemoryTypes.Count; i++)
            {
                var memoryType = _boardMemoryService.ReadFileMemoryTypes[i];
                uint offset = forWrite ? memoryType.WriteOffset : memoryType.ReadOffset;
                // Example: read offsets 0 and 0x40 on types 0 and 1, command 0x45, register 0x05
                // only in type 1. Type 0 fails (no register 0x45) and type 1 matches, giving mem 1
                // and address 5. If both matched, the larger offset wins; on equal offsets the
                // first index is kept.
                if (command >= offset && (!found || offset > bestOffset) && memoryType.Registers.Any(r => r.Address == command - offset))
                {
                    found = true;
                    bestOffset = offset;
                    mem = (uint)i;
                    address = command - offset;
                }
            }
            return found;
        }
        /// <summary>
        /// Succeeds only if the command is answered "OK" and the reply then starts with the ASCII
        /// ACK character (0x06); an empty reply fails.
        /// </summary>
        public bool SendCommand(string command)
        {
            if (_communicationService.ExecuteSingleCommand(command) != "OK")
            {
                return false;
            }
            string response = _communicationService.GetResponseOfSingleCommand(true);
            return response.Length > 0 && response[0] == (char)0x06;
        }
        /// <summary>
        /// Only cJTAG puts the chip in a test mode; over I2C and SPI there is nothing to leave.
        /// </summary>
        public void ExitCommandMode()
        {
            if (_selectedInterface == 0)
            {
                ExitTestMode();
            }
        }

        /// <summary>
        /// Builds a 3-bit check value from bits 3 to 15 of data, each CRC bit the XOR of a fixed
        /// subset; bits 0 to 2 are never read, so the CRC can be placed there afterwards. Example:
        /// data 0x38 (bits 3, 4, 5) gives bit 0 = 0, bit 1 = 1, bit 2 = 0, so 2.
        /// </summary>
        private byte GetCRC2200(uint data)
        {
            byte[] CRC = new byte[3];
            bool[] d = new bool[16];
            for (int i = 0; i < 16; i++)
            {
                d[i] = ((data & (1 << i)) > 0);
            }
            CRC[0] = (byte)(((d[14] ^ d[13] ^ d[12] ^ d[10] ^ d[7] ^ d[6] ^ d[5] ^ d[3])) ? 1 : 0);
            CRC[1] = (byte)(((d[15] ^ d[12] ^ d[11] ^ d[10] ^ d[8] ^ d[5] ^ d[4] ^ d[3])) ? 1 : 0);
            CRC[2] = (byte)(((d[13] ^ d[12] ^ d[11] ^ d[9] ^ d[6] ^ d[5] ^ d[4])) ? 1 : 0);

            return (byte)((CRC[2] << 2) | (CRC[1] << 1) | (CRC[0]));
        }
        private bool CheckCRC2200(uint data, byte CRC)
        {
            return (CRC == GetCRC2200(data));
        }
        /// <summary>
        /// Lays 11 data bits and 7 address bits into a 24-bit vector with zero gaps (data bits 0-2
        /// at 0-2, bits 3-10 at 8-15, address at 17-23) and shifts it MSB first through a 3-bit
        /// feedback register, whose final state is the CRC. Higher data bits and address bit 7 are
        /// ignored. Example: address 0, data 1 sets only position 0, ending with Q0 = 1, Q1 = 1, Q2
        /// = 0, so 3.
        /// </summary>
        private byte GetCRC2550(byte memoryAddress, uint data)
        {
            bool[] CRC = new bool[3];
            bool[] d3 = new bool[3];
            bool[] Q = new bool[3];
            bool[] dq = new bool[24];
            bool DQX = false;

            dq[0] = (data & 0x001) != 0;
            dq[1] = (data & 0x002) != 0;
            dq[2] = (data & 0x004) != 0;
            dq[3] = false; 
            dq[4] = false; 
            dq[5] = false; 
            dq[6] = false; 
            dq[7] = false; 
            dq[8] = (data & 0x008) != 0;
            dq[9] = (data & 0x010) != 0;
            dq[10] = (data & 0x020) != 0;
            dq[11] = (data & 0x040) != 0;
            dq[12] = (data & 0x080) != 0;
            dq[13] = (data & 0x100) != 0;
            dq[14] = (data & 0x200) != 0;
            dq[15] = (data & 0x400) != 0;
            dq[16] = false;
            dq[17] = ((memoryAddress & 0x001) > 0);
            dq[18] = ((memoryAddress & 0x002) > 0);
            dq[19] = ((memoryAddress & 0x004) > 0);
            dq[20] = ((memoryAddress & 0x008) > 0);
            dq[21] = ((memoryAddress & 0x010) > 0);
            dq[22] = ((memoryAddress & 0x020) > 0);
            dq[23] = ((memoryAddress & 0x040) > 0);

            // MSB to LSB
            for (int i = 23; i >= 0; i--)
            {
                DQX = dq[i];
                d3[0] = DQX ^ Q[2];
                d3[1] = d3[0] ^ Q[0];
                d3[2] = (Q[1]);
                Q[0] = d3[0];
                Q[1] = d3[1];
                Q[2] = d3[2];
            }
            CRC[2] = Q[2];
            CRC[1] = Q[1];
            CRC[0] = Q[0];
            return (byte)((CRC[2] ? 0x04 : 0x00) | (CRC[1] ? 0x02 : 0x00) | (CRC[0] ? 0x01 : 0x00));
        }
        /// <summary>
        /// Returns 1 when data has an odd number of set bits, else 0; for example 0x07 gives 1 and
        /// 0x05 gives 0.
        /// </summary>
        private byte GetParity(byte data)
        {
            byte cnt = 0;
            byte p = 0;
            for (int i = 0; i < 8; i++)
            {
                if ((data & (1 << i)) > 0)
                {
                    cnt++;
                }
            }
            if (cnt % 2 > 0)
            {
                p = 0x01;
            }
            else
            {
                p = 0x00;
            }
            return p;
        }
        private bool CheckParity(byte parity, byte data)
        {
            return (parity == GetParity(data));
        }
        /// <summary>
        /// Switches the active module: it selects its channel interface again (two channels up in
        /// analog I2C mode unless adcOnly), loads its I2C address, powers the other channel off and
        /// this one to Vdd regardless of PowerBothChannels, and enters cJTAG test mode again when
        /// that interface is selected. Modules other than 0 and 1 return false.
        /// </summary>
        public bool SelectModule(int module, bool adcOnly = false)
        {
            if (module == 0 || module == 1)
            {
                int channX = 0;
                if (IsAnalogChecked && _settingsService.CurrentSettings.UserSettings.CommSettings.IsCOSP_SINP && _selectedInterface == 1 && (adcOnly == false))
                {
                    channX = 2;
                }
                if (!_communicationService.SelectChannelInterface((EVKComLIB.Channels)(module + channX), _selectedInterface))
                {
                    return false;
                }


                if (module == 0)
                {
                    I2CAddress = _settingsService.CurrentSettings.UserSettings.CommSettings.I2CAddress;
                    if (!PowerControl(EVKComLIB.Channels.Channel2, (byte)EVKComLIB.ePOWER_STATES.Off))
                    {
                        return false;
                    }
                    if (!PowerControl(EVKComLIB.Channels.Channel1, (byte)Vdd))
                    {
                        return false;
                    }
                }
                else
                {
                    I2CAddress = _settingsService.CurrentSettings.UserSettings.CommSettings.I2CAddress2;
                    if (!PowerControl(EVKComLIB.Channels.Channel1, (byte)EVKComLIB.ePOWER_STATES.Off))
                    {
                        return false;
                    }
                    if (!PowerControl(EVKComLIB.Channels.Channel2, (byte)Vdd))
                    {
                        return false;
                    }
                }
                if (_selectedInterface == 0)
                {
                    //Initialize JTAG
                    if (EnterTestMode())
                    {
                        WriteRegister(0x01, 0x3E, 0xE000); // RESET16TIMES
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

            }
            else
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// status is read as a VddOptions value. Hardware reporting version "1.0.0" accepts only
        /// off and 5 V, while other versions also take 3.3 V. Any other value, or no connected
        /// device, returns false without calling the board.
        /// </summary>
        public bool PowerControl(EVKComLIB.Channels channel, byte status, bool powerIC = true)
        {
            if (_communicationService.ConnectedDevice == null)
            {
                return false;
            }

            EVKComLIB.ePOWER_STATES powerState;

            if (_communicationService.ConnectedDevice.HardwareVersion == "1.0.0")
            {
                // v1.0.0 hardware
                if (status == (int)VddOptions.VDD_Off)
                {
                    powerState = EVKComLIB.ePOWER_STATES.Off;
                }
                else if (status == (int)VddOptions.VDD_5V)
                {
                    powerState = EVKComLIB.ePOWER_STATES.On_5V;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (status == (int)VddOptions.VDD_Off)
                {
                    powerState = EVKComLIB.ePOWER_STATES.Off;
                }
                else if (status == (int)VddOptions.VDD_5V)
                {
                    powerState = EVKComLIB.ePOWER_STATES.On_5V;
                }
                else if (status == (int)VddOptions.VDD_3V3)
                {
                    powerState = EVKComLIB.ePOWER_STATES.On_3V3;
                }
                else
                {
                    return false;
                }
            }
            return _communicationService.PowerChannel(channel, powerState, powerIC);
        }

        public bool StartADC(bool DualMode = false, bool TriggerMode = false, bool isSingleEnded = false)
        {

            return _communicationService.ADC_Open(DualMode, TriggerMode, isSingleEnded);
        }
        public bool StopADC()
        {
            return _communicationService.ADC_Close();
        }
        public int[] ReadADC()
        {
            // ADC reads hold Pool so they do not interleave with register transactions; the start,
            // stop and trigger calls do not take it.
            _pool.WaitOne();
            int[] adcData = _communicationService.ADC_Read();
            _pool.ReleaseMutex();
            return adcData;
        }
        public bool StartADC_Record()
        {
            return _communicationService.ADC_Record_1sec();
        }
        public short[] ReadADC_SIN(int samples = 10000)
        {
            _pool.WaitOne();
            short[] adcData = _communicationService.ADC_Read_RecSIN(samples);
            _pool.ReleaseMutex();
            return adcData;
        }
        public short[] ReadADC_COS(int samples = 10000)
        {
            _pool.WaitOne();
            short[] adcData = _communicationService.ADC_Read_RecCOS(samples);
            _pool.ReleaseMutex();
            return adcData;
        }
        public ushort[,] ReadADC_ALL(uint samples = 10000)
        {
            _pool.WaitOne();
            ushort[,] adcData = _communicationService.ADC_Read_ALL(samples);
            _pool.ReleaseMutex();
            return adcData;
        }
        public uint GetSampleIndex()
        {
            _pool.WaitOne();
            uint retVal = _communicationService.ADC_GetSampleIndex();
            _pool.ReleaseMutex();
            return retVal;
        }
        public bool TriggerADC(EVKComLIB.ADC_SAMPLERATES samplerate, uint samples, EVKComLIB.ADC_TRIGGER_MODES triggerMode)
        {
            return _communicationService.ADC_TriggerSet(samplerate, samples, triggerMode);
        }
        public bool DIFF_StartADC(bool DualMode = false, bool TriggerMode = false, bool isSingleEnded = false)
        {
            return _communicationService.DIFF_ADC_Open(DualMode, TriggerMode, isSingleEnded);
        }
        public bool DIFF_StopADC()
        {
            return _communicationService.DIFF_ADC_Close();
        }
        public int[] DIFF_ReadADC()
        {
            _pool.WaitOne();
            int[] adcData = _communicationService.DIFF_ADC_Read();
            _pool.ReleaseMutex();
            return adcData;
        }
        public bool DIFF_StartADC_Record()
        {
            return _communicationService.DIFF_ADC_Record_1sec();
        }
        public short[] DIFF_ReadADC_SIN(int samples = 10000)
        {
            _pool.WaitOne();
            short[] adcData = _communicationService.DIFF_ADC_Read_RecSIN(samples);
            _pool.ReleaseMutex();
            return adcData;
        }
        public short[] DIFF_ReadADC_COS(int samples = 10000)
        {
            _pool.WaitOne();
            short[] adcData = _communicationService.DIFF_ADC_Read_RecCOS(samples);
            _pool.ReleaseMutex();
            return adcData;
        }
        public ushort[,] DIFF_ReadADC_ALL(uint samples = 10000)
        {
            _pool.WaitOne();
            ushort[,] adcData = _communicationService.DIFF_ADC_Read_ALL(samples);
            _pool.ReleaseMutex();
            return adcData;
        }
        public uint DIFF_GetSampleIndex()
        {
            _pool.WaitOne();
            uint retVal = _communicationService.DIFF_ADC_GetSampleIndex();
            _pool.ReleaseMutex();
            return retVal;
        }
        public bool DIFF_TriggerADC(EVKComLIB.ADC_SAMPLERATES samplerate, uint samples, EVKComLIB.ADC_TRIGGER_MODES triggerMode)
        {
            return _communicationService.DIFF_ADC_TriggerSet(samplerate, samples, triggerMode);
        }

        /// <summary>
        /// Builds the bytes after the slave address: a first byte carrying the register address
        /// (with parity bits under integrity check), then, for data of 0 or more, the 11-bit value
        /// shifted left 5 with the low 5 bits filled. Negative data means an address-only write of
        /// one byte with mode true, as ReadRegister uses before reading. Device names other than
        /// the three configured ones throw.
        /// </summary>
        private bool I2CWrite(byte slaveAddress, byte memAddress, int data, bool integrityCheck = false)
        {
            byte CRC = 0xFF;
            // The 7-bit slave address moved into the upper 7 bits of a byte; integrity frames
            // carry its parity.
            byte adr8 = (byte)(slaveAddress << 1);
            byte adrh = 0;
            if (_settingsService.CurrentSettings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2200)
            {
                // Device_IPS2200 frames keep a 6-bit register address with both top bits set;
                // Device_IPS2550 and Device_RAA2P2551 frames keep 7 bits.
                adrh = (byte)(0xC0 | (memAddress & 0x3F));
            }
            else if (_settingsService.CurrentSettings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2550 || _settingsService.CurrentSettings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_RAA2P2551)
            {
                adrh = (byte)(memAddress & 0x7F);
            }
            else
            {
                throw new System.Exception("Unsupported device type");
            }
            byte[] writeData;
            bool mode = false;
            if (data >= 0)
            {
                if (integrityCheck)
                {
                    if (_settingsService.CurrentSettings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2200)
                    {
                        // For data 1: (1 << 5) | 0x18 = 0x38, GetCRC2200 gives 2, so 0x3A is sent
                        // as bytes 0x00, 0x3A. Bit 7 of the address byte is the parity of the
                        // 8-bit slave address, bit 6 that of the register address.
                        data = (ushort)((data << 5) | (0x18));
                        CRC = GetCRC2200((uint)data);
                        adrh = (byte)(((GetParity(adr8) & 0x01) << 7) | ((GetParity(memAddress) & 0x01) << 6) | (memAddress & 0x3F));
                        data |= CRC;
                    }
                    else if (_settingsService.CurrentSettings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2550)
                    {
                        CRC = GetCRC2550(memAddress, (uint)data);
                        adrh = (byte)(((GetParity(adr8) & 0x01) << 7) | (memAddress & 0x7F));
                        // Here the CRC covers the unshifted data and the register address; for
                        // address 0 and data 1 it is 3, giving 0x20 | 0x18 | 3 = 0x3B.
                        data = (ushort)((data << 5) | (0x18) | CRC);
                    }
                    else if (_settingsService.CurrentSettings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_RAA2P2551)
                    {
                        CRC = GetCRC2550(memAddress, (uint)data);
                        adrh = (byte)(((GetParity(adr8) & 0x01) << 7) | (memAddress & 0x7F));
                        data = (ushort)((data << 5) | (0x18) | CRC);
                    }
                    else
                    {
                        throw new System.Exception("Unsupported device type");
                    }
                }
                else
                {
                    // Without the integrity check the low five bits are all ones: data 0x123
                    // becomes 0x247F, sent as 0x24, 0x7F. The ushort cast drops data bits above
                    // bit 10.
                    data = (ushort)((data << 5) | (31));
                }
                mode = false;
                writeData = new byte[] { adrh, (byte)((data & 0xFF00) >> 8), (byte)(data & 0xFF) };
            }
            else
            {
                if (integrityCheck)
                {
                    if (_settingsService.CurrentSettings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2200)
                    {
                        adrh = (byte)(((GetParity(adr8) & 0x01) << 7) | ((GetParity(memAddress) & 0x01) << 6) | (memAddress & 0x3F));
                    }
                    else if (_settingsService.CurrentSettings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_IPS2550)
                    {
                        adrh = (byte)(((GetParity(adr8) & 0x01) << 7) | (memAddress & 0x7F));
                    }
                    else if (_settingsService.CurrentSettings.SessionSettings.DeviceName == _manager.Settings.ConfigurationSettings.Device_RAA2P2551)
                    {
                        adrh = (byte)(((GetParity(adr8) & 0x01) << 7) | (memAddress & 0x7F));
                    }
                    else
                    {
                        throw new System.Exception("Unsupported device type");
                    }
                }
                mode = true;
                writeData = new byte[] { adrh };
            }
            return _communicationService.I2C_Write(slaveAddress, writeData, mode);
        }
        private ushort I2CRead(byte slaveAddress, out int status)
        {
            byte[] readBytes = _communicationService.I2C_Read(slaveAddress, 2, out status);
            // Joins the two bytes big-endian and drops the low five bits, undoing the write
            // layout: 0x24, 0x7F gives 0x123.
            return (ushort)(((ushort)(readBytes[0] << 8 | readBytes[1])) >> 5);
        }
        /// <summary>
        /// The SPI address byte holds the 6-bit register address in bits 1-6 with bit 0 clear,
        /// where SPIRead sets it; bit 7 is 1, or the register address parity under integrity check.
        /// Data is laid out as for I2C, and Nw is 2 with data and 1 for an address-only frame.
        /// </summary>
        private bool SPIWrite(byte memAddress, int data, bool integrityCheck = false)
        {
            byte CRC = 0xFF;
            //toggle memory bit
            byte adrh = (byte)(0x80 | ((memAddress & 0x3F) << 1));
            byte[] writeData;
            byte Nw = 0;
            if (data >= 0)
            {
                writeData = new byte[2];
                data = (ushort)((data << 5) | (31));
                if (integrityCheck)
                {
                    // data already has bits 3 and 4 set from the 31 fill, so the CRC input matches
                    // the Device_IPS2200 I2C path; the 0xFFF8 mask then puts the CRC in the low
                    // three bits.
                    CRC = (byte)(0x18 | GetCRC2200((uint)(data)));
                    adrh = (byte)(((GetParity(memAddress) & 0x01) << 7) | ((memAddress & 0x3F) << 1));
                    data = (ushort)((data & 0xFFF8) | CRC);
                }
                writeData[0] = (byte)((data & 0xFF00) >> 8);
                writeData[1] = (byte)(data & 0xFF);
                Nw = 2;
            }
            else
            {
                writeData = new byte[2];
                if (integrityCheck)
                {
                    adrh = (byte)(((GetParity(memAddress) & 0x01) << 7) | ((memAddress & 0x3F) << 1));
                }
                writeData[0] = (byte)(0);
                writeData[1] = (byte)(0);
                Nw = 1;
            }
            _communicationService.IPS_SPI_Write(adrh, Nw, writeData);
            return true;
        }
        private ushort SPIRead(byte memAddress, out int status, bool integrityCheck = false)
        {
            byte par = 0x80;
            if (integrityCheck)
            {
                par = (byte)((GetParity(memAddress) & 0x01) << 7);
            }
            // Shift binds tighter than |, so this is par | (address << 1) | 1; register 0x05 gives
            // 0x8B without the integrity check and 0x0B with it, since 0x05 has even parity.
            byte adrh = (byte)(par | (memAddress & 0x3F) << 1 | 0x01);
            byte[] readBytes = _communicationService.IPS_SPI_Read(adrh, 2, out status);
            // Decoded as in I2CRead: the low five bits are dropped.
            return (ushort)(((ushort)(readBytes[0] << 8 | readBytes[1])) >> 5); ;
        }
        /// <summary>
        /// Test mode counts as entered only when the board reports the chip in it.
        /// </summary>
        private bool EnterTestMode()
        {
            return _communicationService.cJTAG_EnterTestMode() && _communicationService.cJTAG_CheckTestMode();
        }
        private bool ExitTestMode()
        {
            return _communicationService.cJTAG_ExitTestMode();
        }
        /// <summary>
        /// cJTAG tells only NVM (mem 0) from the register memories (SRB and SFR).
        /// </summary>
        private bool JTAGWrite(uint mem, uint address, uint data)
        {
            // Only the low byte of address and the low 16 bits of data are sent.
            return _communicationService.cJTAG_Write(mem == 0, (byte)address, (ushort)data);
        }
        private uint JTAGRead(uint mem, uint address, out int status)
        {
            return _communicationService.cJTAG_Read(mem == 0, (byte)address, out status);
        }

        /// <summary>
        /// The quadrature decoder calls pass straight to the communication service without taking
        /// Pool.
        /// </summary>
        public bool QuadDecoder_Open(byte PulsesPerRotation)
        {
            return _communicationService.QuadDecoder_Open(PulsesPerRotation);
        }

        public bool QuadDecoder_Close()
        {
            return _communicationService.QuadDecoder_Close();
        }

        public short QuadDecoder_GetCount()
        {
            return _communicationService.QuadDecoder_GetCount();
        }

        public int QuadDecoder_GetAngle()
        {
            return _communicationService.QuadDecoder_GetAngle();
        }
        #endregion
        #region "Debug Comm"
        /// <summary>
        /// Calls to this method are dropped unless the DEBUG symbol is defined.
        /// </summary>
        [Conditional("DEBUG")]
        public void LogCommDbg(string data)
        {
        }
        #endregion
    }
}
