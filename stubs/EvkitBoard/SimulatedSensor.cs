// Stand-in for the inductive position sensor IC (IPS2200, IPS2550 or RAA2P2551) that sits behind one
// channel of the EVKIT comboard: its register memories, its I2C / SPI / cJTAG framing as
// SYRELIX.services.ZEvkitComm frames it, and the SIN/COS signals it puts out for a simulated angle.
namespace EvkitBoard
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>
    /// Sensor families. IPS2200 takes 6-bit register addresses, the other two 7-bit ones, and
    /// each family checks its own parity and CRC bits when the integrity check is on.
    /// </summary>
    public enum SensorKind
    {
        IPS2200,
        IPS2550,
        RAA2P2551
    }

    /// <summary>
    /// One simulated sensor IC. Memories 0 (NVM), 1 (SRB) and 2 (SFR) hold 16-bit words, each
    /// indexed by the bus address the word answers at, so <c>sensor[1, 0x41]</c> is the SRB word
    /// that an I2C or SPI access to address 0x41 reaches. <see cref="MemoryOf"/> tells which
    /// memory a bus address falls in. On the bus a word carries 11 bits: (value &amp; 0x7FF) &lt;&lt; 5
    /// followed by 5 marker bits (0b11111, or 0b11 and a 3-bit CRC with the integrity check).
    /// </summary>
    public class SimulatedSensor
    {
        #region ** fields
        private readonly ushort[][] _memories = { new ushort[128], new ushort[128], new ushort[128] };
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private SensorKind _kind;
        private double _angleDegrees;
        private double _angleSetAt;
        /// <summary>Register address latched by the last I2C address frame; -1 after a rejected frame.</summary>
        private int _pointer = -1;
        #endregion

        #region ** ctor
        public SimulatedSensor(SensorKind kind = SensorKind.IPS2550)
        {
            SfrPowerOn = new ushort[128];
            Kind = kind;
            I2CAddress = 0x18;
            // Default image, alike under every profile: sysconf1 holds sub-slave field 3 with the
            // address taken from that field alone (3 x 8 = 0x18, the address it answers on), and
            // sysconf2's supply bit says 5 V.
            this[0, 0x00] = 0x0030;
            this[0, 0x01] = 0x0001;
            AmplitudeMv = 1000;
            OffsetStepMv = 5;
            ReadOnlyAddresses = new HashSet<int>();
            FrameErrors = 0;
        }
        #endregion

        #region ** properties
        /// <summary>
        /// The family. Setting it loads the family's identification words: NVM 0x19 (0x16 for
        /// IPS2200, 0x19 for IPS2550, 0x33 for RAA2P2551), in the power-on image of SFR product id
        /// 0x10 at 0x73 for RAA2P2551 and product version 0x10 at 0x3D for IPS2200 (a later revision
        /// than the first, whose upper nibble is 0), and the register layout of the signal model
        /// as the family's profile and the program's settings give it.
        /// </summary>
        public SensorKind Kind
        {
            get { return _kind; }
            set
            {
                _kind = value;
                this[0, 0x19] = (ushort)(value == SensorKind.IPS2200 ? 0x16 : value == SensorKind.IPS2550 ? 0x19 : 0x33);
                bool is2200 = value == SensorKind.IPS2200;
                SfrPowerOn[0x73] = (ushort)(value == SensorKind.RAA2P2551 ? 0x10 : 0x00);
                SfrPowerOn[0x3D] = (ushort)(is2200 ? 0x10 : 0x00);
                MasterGainAddress = is2200 ? 0x22 : 0x42;
                MasterGainMask = is2200 ? 0x0F : 0x7F;
                SinGainAddress = is2200 ? 0x32 : 0x43;
                CosGainAddress = is2200 ? 0x33 : 0x45;
                SinOffsetAddress = is2200 ? 0x26 : 0x44;
                CosOffsetAddress = is2200 ? 0x24 : 0x46;
                TxCurrentAddress = is2200 ? 0x27 : 0x47;
            }
        }

        /// <summary>7-bit I2C slave address the IC answers to.</summary>
        public byte I2CAddress { get; set; }

        /// <summary>
        /// The IC's integrity-check setting. When on, every frame must carry the parity and CRC
        /// bits ZEvkitComm adds with IntegrityCheck; when off, IPS2200 wants 0b11 in the top
        /// two bits of the I2C register byte. A frame that fails is not acknowledged.
        /// </summary>
        public bool IntegrityCheck { get; set; }

        /// <summary>Supply in millivolts (0 when unpowered); set by the comboard's power command.</summary>
        public int SupplyMv { get; private set; }

        public bool Powered
        {
            get { return SupplyMv > 0; }
        }

        /// <summary>cJTAG test mode (entered and left through the comboard).</summary>
        public bool TestMode { get; set; }

        /// <summary>Power-on contents of SFR (memory 2), indexed by bus address.</summary>
        public ushort[] SfrPowerOn { get; private set; }

        /// <summary>
        /// Bus addresses whose writes are acknowledged but not stored, so a read-back differs.
        /// </summary>
        public HashSet<int> ReadOnlyAddresses { get; private set; }

        /// <summary>Count of frames refused for a wrong address, parity or CRC.</summary>
        public int FrameErrors { get; private set; }

        /// <summary>Angle of the target in degrees at this moment (it moves on with <see cref="RotationHz"/>).</summary>
        public double AngleDegrees
        {
            get { return AngleAt(0); }
            set
            {
                _angleDegrees = value;
                _angleSetAt = _clock.Elapsed.TotalSeconds;
            }
        }

        /// <summary>Turns per second of the target; 0 holds the angle still.</summary>
        public double RotationHz { get; set; }

        /// <summary>Differential SIN/COS amplitude in mV with gain, TX current and offset registers at 0.</summary>
        public double AmplitudeMv { get; set; }

        /// <summary>mV per step of the coil offset registers.</summary>
        public double OffsetStepMv { get; set; }

        /// <summary>SRB address of the master gain; each step of its field adds 1/32 of the amplitude.</summary>
        public int MasterGainAddress { get; set; }

        /// <summary>Bits of the master gain field: 6:0, on IPS2200 3:0.</summary>
        public int MasterGainMask { get; set; }

        /// <summary>SRB address of the SIN (receiver coil 1) fine gain (bits 6:0); each step adds 1/64.</summary>
        public int SinGainAddress { get; set; }

        /// <summary>SRB address of the COS (receiver coil 2) fine gain (bits 6:0); each step adds 1/64.</summary>
        public int CosGainAddress { get; set; }

        /// <summary>
        /// SRB address of the SIN coil offset: bit 7 sign (1 negative), bits 6:0 steps (IPS2200: bit 6
        /// over bits 5:0); a positive setting lowers the output, as the offset wizard compensates.
        /// </summary>
        public int SinOffsetAddress { get; set; }

        /// <summary>SRB address of the COS coil offset, laid out as the SIN one.</summary>
        public int CosOffsetAddress { get; set; }

        /// <summary>SRB address of the TX current (bits 7:0); each step adds 1/256 of the amplitude.</summary>
        public int TxCurrentAddress { get; set; }

        /// <summary>Word of memory 0 (NVM), 1 (SRB) or 2 (SFR) at a bus address.</summary>
        public ushort this[int memory, int address]
        {
            get { return _memories[memory][address & 0x7F]; }
            set { _memories[memory][address & 0x7F] = value; }
        }
        #endregion

        #region ** memory map
        /// <summary>
        /// Memory a bus address reaches. IPS2200 (6-bit): 0x00-0x1F NVM, 0x20-0x37 SRB, 0x38-0x3F
        /// SFR. IPS2550 / RAA2P2551 (7-bit): 0x00-0x3F NVM, 0x40-0x5F SRB, 0x60-0x7F SFR.
        /// </summary>
        public int MemoryOf(int address)
        {
            if (_kind == SensorKind.IPS2200)
            {
                address &= 0x3F;
                return address < 0x20 ? 0 : address < 0x38 ? 1 : 2;
            }
            address &= 0x7F;
            return address < 0x40 ? 0 : address < 0x60 ? 1 : 2;
        }

        /// <summary>Distance from an SRB address to the NVM word it shadows (0x20 or 0x40).</summary>
        private int ShadowOffset
        {
            get { return _kind == SensorKind.IPS2200 ? 0x20 : 0x40; }
        }

        private int AddressMask
        {
            get { return _kind == SensorKind.IPS2200 ? 0x3F : 0x7F; }
        }

        /// <summary>Word at a bus address, from whichever memory holds it.</summary>
        public ushort ReadBus(int address)
        {
            address &= AddressMask;
            return this[MemoryOf(address), address];
        }

        /// <summary>Stores a word at a bus address unless the address is read-only.</summary>
        public void WriteBus(int address, ushort value)
        {
            address &= AddressMask;
            if (!ReadOnlyAddresses.Contains(address))
            {
                this[MemoryOf(address), address] = value;
            }
        }
        #endregion

        #region ** power
        /// <summary>
        /// Applies a supply. Going from off to on boots the IC: SRB is loaded from the NVM words it
        /// shadows (SRB address - 0x40, or - 0x20 on IPS2200), SFR from <see cref="SfrPowerOn"/>.
        /// </summary>
        public void SetSupply(int millivolts)
        {
            bool wasPowered = Powered;
            SupplyMv = millivolts;
            if (!Powered)
            {
                TestMode = false;
                _pointer = -1;
            }
            else if (!wasPowered)
            {
                Boot();
            }
        }

        /// <summary>Reloads SRB and SFR as a power-on does.</summary>
        public void Boot()
        {
            for (int address = 0; address <= AddressMask; address++)
            {
                int memory = MemoryOf(address);
                if (memory == 1)
                {
                    this[1, address] = this[0, address - ShadowOffset];
                }
                else if (memory == 2)
                {
                    this[2, address] = SfrPowerOn[address];
                }
            }
            _pointer = -1;
        }
        #endregion

        #region ** I2C
        /// <summary>
        /// An I2C write transfer. One byte latches the register address for the next read; three
        /// bytes (register byte, word high, word low) write a register. Returns false for NACK.
        /// </summary>
        public bool I2CWrite(byte slaveAddress, byte[] payload)
        {
            if (!Powered || slaveAddress != I2CAddress || payload.Length == 0)
            {
                return false;
            }
            int address;
            if (!DecodeI2CRegisterByte(payload[0], out address))
            {
                Refuse();
                return false;
            }
            if (payload.Length == 1)
            {
                _pointer = address;
                return true;
            }
            if (payload.Length != 3)
            {
                Refuse();
                return false;
            }
            ushort frame = (ushort)((payload[1] << 8) | payload[2]);
            if (!CheckWordFrame(address, frame))
            {
                Refuse();
                return false;
            }
            WriteBus(address, (ushort)(frame >> 5));
            _pointer = address;
            return true;
        }

        /// <summary>
        /// An I2C read of count bytes from the latched register on, two bytes per register.
        /// Returns null for NACK (wrong slave, unpowered, or no valid address latched).
        /// </summary>
        public byte[] I2CRead(byte slaveAddress, int count)
        {
            if (!Powered || slaveAddress != I2CAddress || _pointer < 0)
            {
                return null;
            }
            return ReadFrames(_pointer, count);
        }

        private bool DecodeI2CRegisterByte(byte registerByte, out int address)
        {
            byte adr8 = (byte)(I2CAddress << 1);
            if (_kind == SensorKind.IPS2200)
            {
                address = registerByte & 0x3F;
                if (IntegrityCheck)
                {
                    return (registerByte >> 7) == Parity(adr8) && ((registerByte >> 6) & 1) == Parity((byte)address);
                }
                return (registerByte & 0xC0) == 0xC0;
            }
            address = registerByte & 0x7F;
            return !IntegrityCheck || (registerByte >> 7) == Parity(adr8);
        }
        #endregion

        #region ** SPI
        /// <summary>
        /// An SPI write: command byte (bit 7 = 1, or the address parity with the integrity check;
        /// bits 6:1 address; bit 0 = 0) then the word frame. A command alone writes nothing.
        /// </summary>
        public void SpiWrite(byte command, byte[] payload)
        {
            int address;
            if (!Powered || (command & 0x01) != 0 || !DecodeSpiCommand(command, out address))
            {
                Refuse();
                return;
            }
            if (payload.Length < 2)
            {
                return;
            }
            ushort frame = (ushort)((payload[0] << 8) | payload[1]);
            if (!CheckWordFrame(address, frame))
            {
                Refuse();
                return;
            }
            WriteBus(address, (ushort)(frame >> 5));
        }

        /// <summary>
        /// An SPI read: command byte with bit 0 = 1. A refused command reads all ones (MISO idle).
        /// </summary>
        public byte[] SpiRead(byte command, int count)
        {
            int address;
            if (!Powered || (command & 0x01) == 0 || !DecodeSpiCommand(command, out address))
            {
                Refuse();
                byte[] idle = new byte[count];
                for (int i = 0; i < count; i++)
                {
                    idle[i] = 0xFF;
                }
                return idle;
            }
            return ReadFrames(address, count);
        }

        private bool DecodeSpiCommand(byte command, out int address)
        {
            address = (command >> 1) & 0x3F;
            if (IntegrityCheck)
            {
                return (command >> 7) == Parity((byte)address);
            }
            return (command & 0x80) != 0;
        }
        #endregion

        #region ** cJTAG
        /// <summary>
        /// cJTAG word write to NVM (nvm true) or to the configuration area (SRB or SFR by address).
        /// Works in test mode only; returns false otherwise.
        /// </summary>
        public bool JtagWrite(bool nvm, int address, ushort value)
        {
            if (!Powered || !TestMode)
            {
                return false;
            }
            if (!ReadOnlyAddresses.Contains(address & 0x7F))
            {
                this[JtagMemory(nvm, address), address] = value;
            }
            return true;
        }

        /// <summary>cJTAG word read; 0xFFFF when unpowered.</summary>
        public ushort JtagRead(bool nvm, int address)
        {
            return Powered ? this[JtagMemory(nvm, address), address] : (ushort)0xFFFF;
        }

        private int JtagMemory(bool nvm, int address)
        {
            return nvm ? 0 : (MemoryOf(address) == 2 ? 2 : 1);
        }
        #endregion

        #region ** signals
        /// <summary>Angle in degrees seconds after now (negative for the past).</summary>
        public double AngleAt(double secondsFromNow)
        {
            double t = _clock.Elapsed.TotalSeconds - _angleSetAt + secondsFromNow;
            double angle = (_angleDegrees + 360.0 * RotationHz * t) % 360.0;
            return angle < 0 ? angle + 360.0 : angle;
        }

        /// <summary>
        /// Differential SIN and COS outputs in mV at an angle: amplitude scaled by the master gain,
        /// the coil's fine gain and the TX current, less the coil offset setting; both 0 when unpowered.
        /// </summary>
        public void Signals(double angleDegrees, out double sinMv, out double cosMv)
        {
            if (!Powered)
            {
                sinMv = 0;
                cosMv = 0;
                return;
            }
            double amplitude = AmplitudeMv
                * (1.0 + (ReadBus(MasterGainAddress) & MasterGainMask) / 32.0)
                * (1.0 + (ReadBus(TxCurrentAddress) & 0xFF) / 256.0);
            double rad = angleDegrees * Math.PI / 180.0;
            sinMv = amplitude * (1.0 + (ReadBus(SinGainAddress) & 0x7F) / 64.0) * Math.Sin(rad) - SignedOffset(SinOffsetAddress) * OffsetStepMv;
            cosMv = amplitude * (1.0 + (ReadBus(CosGainAddress) & 0x7F) / 64.0) * Math.Cos(rad) - SignedOffset(CosOffsetAddress) * OffsetStepMv;
        }

        /// <summary>Pin voltage in mV of the positive (plus true) or negative output of a differential signal.</summary>
        public double PinMv(double differentialMv, bool plus)
        {
            double pin = SupplyMv / 2.0 + (plus ? differentialMv : -differentialMv) / 2.0;
            return Math.Max(0, Math.Min(SupplyMv, pin));
        }

        private int SignedOffset(int address)
        {
            int sign = _kind == SensorKind.IPS2200 ? 0x40 : 0x80;
            int field = ReadBus(address);
            return (field & sign) != 0 ? -(field & (sign - 1)) : field & (sign - 1);
        }
        #endregion

        #region ** framing
        /// <summary>Words from an address on, each as (value &lt;&lt; 5 | marker) big-endian.</summary>
        private byte[] ReadFrames(int address, int count)
        {
            byte[] data = new byte[count];
            for (int i = 0; i < count; i += 2)
            {
                int a = (address + i / 2) & AddressMask;
                ushort frame = WordFrame(a, ReadBus(a));
                data[i] = (byte)(frame >> 8);
                if (i + 1 < count)
                {
                    data[i + 1] = (byte)frame;
                }
            }
            return data;
        }

        /// <summary>The frame of an 11-bit word: 0b11111 marker, or 0b11 and the CRC with the integrity check.</summary>
        private ushort WordFrame(int address, ushort value)
        {
            int shifted = (value & 0x7FF) << 5;
            if (!IntegrityCheck)
            {
                return (ushort)(shifted | 0x1F);
            }
            return (ushort)(shifted | 0x18 | Crc(address, value & 0x7FF));
        }

        private bool CheckWordFrame(int address, ushort frame)
        {
            if (!IntegrityCheck)
            {
                return true;
            }
            return (frame & 0x18) == 0x18 && (frame & 0x07) == Crc(address, frame >> 5);
        }

        /// <summary>
        /// 3-bit CRC: IPS2200 over the shifted word with the 0x18 marker, IPS2550 / RAA2P2551 over
        /// the register address and the 11-bit value (the same sums as ZEvkitComm).
        /// </summary>
        private int Crc(int address, int value)
        {
            return _kind == SensorKind.IPS2200 ? Crc2200((value << 5) | 0x18) : Crc2550(address, value);
        }

        private static int Crc2200(int data)
        {
            Func<int, int> d = i => (data >> i) & 1;
            int c0 = d(14) ^ d(13) ^ d(12) ^ d(10) ^ d(7) ^ d(6) ^ d(5) ^ d(3);
            int c1 = d(15) ^ d(12) ^ d(11) ^ d(10) ^ d(8) ^ d(5) ^ d(4) ^ d(3);
            int c2 = d(13) ^ d(12) ^ d(11) ^ d(9) ^ d(6) ^ d(5) ^ d(4);
            return (c2 << 2) | (c1 << 1) | c0;
        }

        private static int Crc2550(int address, int data)
        {
            // Bits fed MSB first: 7 address bits, a zero, data bits 10..3, five zeros, data bits 2..0.
            int stream = ((address & 0x7F) << 17) | (((data >> 3) & 0xFF) << 8) | (data & 0x07);
            int q0 = 0, q1 = 0, q2 = 0;
            for (int i = 23; i >= 0; i--)
            {
                int d0 = ((stream >> i) & 1) ^ q2;
                int d1 = d0 ^ q0;
                q2 = q1;
                q0 = d0;
                q1 = d1;
            }
            return (q2 << 2) | (q1 << 1) | q0;
        }

        private static int Parity(byte value)
        {
            int bits = 0;
            for (int i = 0; i < 8; i++)
            {
                bits += (value >> i) & 1;
            }
            return bits & 1;
        }

        private void Refuse()
        {
            FrameErrors++;
            _pointer = -1;
        }
        #endregion
    }
}
