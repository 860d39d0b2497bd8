// Stand-in for the EVKIT comboard's firmware: it takes the 65-byte HID OUT reports EVKComLIB.EVKComm
// sends and answers them as the board does, routing bus traffic to the simulated sensor ICs on its
// two channels. A report is the report id, then 0x10 (read, answered) or 0x11 (write, answered only
// by the I2C write), the function code, a sub-command, a parameter byte and up to 60 data bytes; the
// answer's 64 bytes follow its report id. Functions: 0xFF the capability table, 0 the version
// string, 1 the jump to the bootloader, 15 channel power, 63 channel and interface select, 3 I2C
// (open, write with a status byte, read with the status after the data, close, probe), 14 IPS SPI,
// 12 cJTAG (test mode, word read and write), 17 the IC reset, 16 the quadrature decoder of the
// reference encoder, and 5 / 18 the ADC and the differential ADC (start and stop, trigger set-up that
// records, live values, blocks of the record, sample count). In bootloader mode a type-1
// board is the PSoC HID bootloader FWUpdate.FirmwareUpdate.UpdateFirmware flashes .cyacd images through.
namespace EvkitBoard
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>Which USB identity the board enumerates with.</summary>
    public enum EvkitBoardKind
    {
        /// <summary>0426:1234, the type-1 comboard.</summary>
        Type1,
        /// <summary>045B:5678, the type-2 comboard.</summary>
        Type2
    }

    /// <summary>
    /// One simulated comboard. Its state is public so a test can inspect or alter it; the
    /// sensors behind channels 0 and 1 are <see cref="Sensors"/> (channels 2 and 3, the analog
    /// I2C routes, reach the same two ICs).
    /// </summary>
    public class SimulatedBoard
    {
        #region ** constants
        private const byte ReadCommand = 0x10;
        private const byte WriteCommand = 0x11;
        private const int FuncVersion = 0, FuncBootloader = 1, FuncI2C = 3, FuncAdc = 5, FuncCJtag = 12,
            FuncIpsSpi = 14, FuncPower = 15, FuncQuadDec = 16, FuncReset = 17, FuncDiffAdc = 18,
            FuncChannelSelect = 63, FuncCapability = 0xFF;
        /// <summary>Sample rates of the ADC_SAMPLERATES codes 0..47, in Hz.</summary>
        private static readonly double[] Rates = { 8000000, 4000000, 2000000, 1600000, 1000000, 800000, 500000, 400000,
            320000, 250000, 200000, 160000, 125000, 100000, 80000, 64000, 62500, 50000, 40000, 32000, 31250, 25000,
            20000, 16000, 15625, 12800, 12500, 10000, 8000, 6400, 6250, 5000, 4000, 3200, 3125, 2560, 2500, 2000, 1600,
            1280, 1250, 1000, 800, 640, 625, 512, 500, 400 };
        /// <summary>Samples the record buffer holds per signal.</summary>
        public const int RecordLength = 10000;
        /// <summary>HID bootloader packet framing (start, command, length low/high, data, checksum low/high, end) and commands.</summary>
        private const byte BlPacketStart = 0x01, BlPacketEnd = 0x17, BlVerifyChecksum = 0x31, BlSendData = 0x37,
            BlEnter = 0x38, BlProgramRow = 0x39, BlExit = 0x3B;
        /// <summary>HID bootloader status codes: success, wrong key, bad length, unknown command, packet checksum, no such array, no such row.</summary>
        private const byte BlSuccess = 0x00, BlErrKey = 0x01, BlErrLength = 0x03, BlErrCommand = 0x05, BlErrChecksum = 0x08,
            BlErrArray = 0x09, BlErrRow = 0x0A;
        /// <summary>Bootloader version the enter command reports after the silicon ID and revision.</summary>
        private static readonly byte[] BlVersion = { 0x1E, 0x01, 0x01 };
        /// <summary>Flash the HID bootloader programs: data bytes per row, rows per array, arrays.</summary>
        public const int FlashRowSize = 256, FlashRowsPerArray = 256, FlashArrays = 1;
        #endregion

        #region ** fields
        private readonly object _sync = new object();
        private readonly AdcUnit[] _adc = { new AdcUnit(), new AdcUnit() };
        /// <summary>Programmed flash rows by array id * 0x10000 + row number; kept while the board is re-plugged.</summary>
        private readonly SortedDictionary<int, byte[]> _flashRows = new SortedDictionary<int, byte[]>();
        /// <summary>Row data collected by send-data packets for the next program-row packet.</summary>
        private readonly List<byte> _rowBuffer = new List<byte>();
        private bool _bootloaderEntered;
        #endregion

        #region ** ctor
        public SimulatedBoard(EvkitBoardKind kind = EvkitBoardKind.Type1, string serialNumber = "EVK00001")
        {
            Kind = kind;
            SerialNumber = serialNumber;
            ProductName = "EVKCommBoard";
            Manufacturer = "EVKIT";
            VersionString = "ID:7/FW:6.3.1/HW:6.0.0/IPS25x";
            Attached = true;
            Capabilities = new byte[64];
            foreach (int function in new[] { FuncVersion, FuncBootloader, FuncI2C, FuncAdc, FuncCJtag, FuncIpsSpi, FuncPower,
                FuncQuadDec, FuncReset, FuncDiffAdc, FuncChannelSelect })
            {
                Capabilities[function] = 0xE0;
            }
            Sensors = new[] { new SimulatedSensor(), new SimulatedSensor() };
            PowerStates = new byte[4];
            QuadPulsesPerRotation = 1;
            SiliconId = 0x2E161069;
            BootloaderKey = new byte[6];
        }
        #endregion

        #region ** identity
        public EvkitBoardKind Kind { get; set; }

        /// <summary>True after the bootloader command: a type-1 board then enumerates as the 0426:B71D HID bootloader (which answers bootloader packets, no EVKIT report), a type-2 board leaves the HID list. The exit packet clears it when the programmed application checks out.</summary>
        public bool InBootloader { get; set; }

        /// <summary>Silicon ID the HID bootloader reports, low byte first (a .cyacd header gives it high byte first); value chosen for the stand-in.</summary>
        public uint SiliconId { get; set; }
        public byte SiliconRevision { get; set; }
        /// <summary>The 6 bytes the enter packet must carry; all zero by default, as CommunicationService sends "000000000000".</summary>
        public byte[] BootloaderKey { get; set; }
        /// <summary>Packet checksum the HID bootloader is built with: 0 two's complement of the byte sum, 1 CRC-16-CCITT.</summary>
        public byte BootloaderChecksumType { get; set; }

        public int VendorId
        {
            get { return Kind == EvkitBoardKind.Type1 ? 0x0426 : 0x045B; }
        }

        public int ProductId
        {
            get { return InBootloader ? 0xB71D : Kind == EvkitBoardKind.Type1 ? 0x1234 : 0x5678; }
        }

        /// <summary>Windows-style HID path with the lower-case "vid_xxxx&amp;pid_xxxx" EVKComm looks for.</summary>
        public string DevicePath
        {
            get
            {
                return string.Format(@"\\?\hid#vid_{0:x4}&pid_{1:x4}#7&{2:x8}&0&0000#{{4d1e55b2-f16f-11cf-88cb-001111000030}}",
                    VendorId, ProductId, (uint)SerialNumber.GetHashCode());
            }
        }

        public string ProductName { get; set; }
        public string Manufacturer { get; set; }
        /// <summary>USB serial string; "P007" marks the variant whose ADC counts CalibrationService scales from 5040 mV.</summary>
        public string SerialNumber { get; set; }
        /// <summary>Reply to the version request, up to 64 ASCII characters.</summary>
        public string VersionString { get; set; }
        /// <summary>False unplugs the board: it leaves the device list and its streams fail to open.</summary>
        public bool Attached { get; set; }
        /// <summary>Descriptor byte per function code (0x80 present, 0x40 read, 0x20 write), the reply to the capability query.</summary>
        public byte[] Capabilities { get; private set; }
        #endregion

        #region ** state
        public SimulatedSensor[] Sensors { get; private set; }
        /// <summary>Last power byte per channel 0..3, without the 0x80 "IC supply off" flag: 0 off, 1 5 V, 2 3.3 V, 3 1.8 V.</summary>
        public byte[] PowerStates { get; private set; }
        /// <summary>Channel 0..3 chosen by the channel-select command.</summary>
        public int SelectedChannel { get; set; }
        /// <summary>Interface of the selected channel: 0 cJTAG, 1 I2C, 2 SPI.</summary>
        public int SelectedInterface { get; set; }
        public bool I2COpen { get; private set; }
        public int I2CSpeedCode { get; private set; }
        public bool I2CAnalog { get; private set; }
        public byte I2COpenAddress { get; private set; }
        public bool SpiOpen { get; private set; }
        public int QuadPulsesPerRotation { get; private set; }
        /// <summary>Number of OUT reports taken.</summary>
        public int ReportCount { get; private set; }

        /// <summary>The sensor the selected channel reaches.</summary>
        public SimulatedSensor SelectedSensor
        {
            get { return Sensors[SelectedChannel & 1]; }
        }
        #endregion

        #region ** report handling
        /// <summary>
        /// Takes one OUT report (65 bytes with report id 0 in front, or the bare 64) and returns the
        /// IN report to queue (65 bytes with report id 0), or null when the command has no reply.
        /// </summary>
        public byte[] HandleReport(byte[] report)
        {
            lock (_sync)
            {
                ReportCount++;
                if (InBootloader)
                {
                    return Kind == EvkitBoardKind.Type1 ? HandleBootloaderPacket(report) : null;
                }
                int start = report.Length == 65 ? 1 : 0;
                byte command = report[start];
                int function = report[start + 1];
                byte sub = report[start + 2];
                byte parameter = report[start + 3];
                byte[] data = new byte[60];
                Array.Copy(report, start + 4, data, 0, Math.Min(60, report.Length - start - 4));

                byte[] reply = new byte[64];
                bool answered;
                if (command == ReadCommand)
                {
                    Read(function, sub, parameter, data, reply);
                    answered = true;
                }
                else if (command == WriteCommand)
                {
                    answered = Write(function, sub, parameter, data, reply);
                }
                else
                {
                    return null;
                }
                if (!answered)
                {
                    return null;
                }
                byte[] inReport = new byte[65];
                Array.Copy(reply, 0, inReport, 1, 64);
                return inReport;
            }
        }

        private void Read(int function, byte sub, byte parameter, byte[] d, byte[] r)
        {
            switch (function)
            {
                case FuncCapability:
                    Array.Copy(Capabilities, r, 64);
                    break;
                case FuncVersion:
                    byte[] text = Encoding.ASCII.GetBytes(VersionString ?? "");
                    Array.Copy(text, r, Math.Min(64, text.Length));
                    break;
                case FuncI2C:
                    if (sub == 3)
                    {
                        r[0] = (byte)(I2COpen && SelectedInterface == 1 && SelectedSensor.Powered && SelectedSensor.I2CAddress == I2COpenAddress ? 1 : 0);
                    }
                    else if (sub == 1)
                    {
                        int count = Math.Min((int)d[0], 63);
                        byte[] bytes = I2COpen && SelectedInterface == 1 ? SelectedSensor.I2CRead(parameter, count) : null;
                        for (int i = 0; i < count; i++)
                        {
                            r[i] = bytes == null ? (byte)0xFF : bytes[i];
                        }
                        // Bus status after the data: 0 OK, 2 no acknowledge, 0xFF bus not opened.
                        r[count] = (byte)(!I2COpen ? 0xFF : bytes == null ? 2 : 0);
                    }
                    break;
                case FuncIpsSpi:
                    if (sub == 1)
                    {
                        int count = Math.Min((int)d[1], 64);
                        byte[] bytes = SpiOpen && SelectedInterface == 2 ? SelectedSensor.SpiRead(d[0], count) : null;
                        for (int i = 0; i < count; i++)
                        {
                            r[i] = bytes == null ? (byte)0xFF : bytes[i];
                        }
                    }
                    break;
                case FuncCJtag:
                    if (sub == 0)
                    {
                        r[0] = (byte)(SelectedInterface == 0 && SelectedSensor.TestMode ? 1 : 0);
                    }
                    else if (sub >= 1 && sub <= 4)
                    {
                        ushort word = SelectedInterface == 0 ? SelectedSensor.JtagRead(sub == 1 || sub == 4, d[0]) : (ushort)0xFFFF;
                        r[0] = (byte)(word >> 8);
                        r[1] = (byte)word;
                    }
                    break;
                case FuncChannelSelect:
                    r[0] = (byte)SelectedChannel;
                    r[1] = (byte)SelectedInterface;
                    break;
                case FuncAdc:
                case FuncDiffAdc:
                    ReadAdc(function == FuncDiffAdc, sub, d, r);
                    break;
                case FuncQuadDec:
                    // The reference encoder sits on the shaft of sensor 0.
                    double angle = Sensors[0].AngleDegrees;
                    if (sub == 1)
                    {
                        // Edge count: two per encoder pulse, as ReferenceEncoderViewPresenter halves it.
                        short count = (short)Math.Round(angle / 360.0 * 2 * QuadPulsesPerRotation);
                        r[0] = (byte)(count >> 8);
                        r[1] = (byte)count;
                    }
                    else if (sub == 2)
                    {
                        WriteInt32(r, 0, (int)Math.Round(angle) % 360);
                    }
                    break;
            }
        }

        /// <summary>Handles a 0x11 report; true when it has a reply (only the I2C write does).</summary>
        private bool Write(int function, byte sub, byte parameter, byte[] d, byte[] r)
        {
            switch (function)
            {
                case FuncBootloader:
                    if (sub == 1)
                    {
                        InBootloader = true;
                    }
                    break;
                case FuncI2C:
                    if (sub == 0)
                    {
                        I2COpen = true;
                        I2CSpeedCode = d[0];
                        I2CAnalog = d[1] != 0;
                        I2COpenAddress = d[2];
                    }
                    else if (sub == 1)
                    {
                        int length = Math.Min((int)d[0], 58);
                        byte[] payload = new byte[length];
                        Array.Copy(d, 2, payload, 0, length);
                        // Status byte: 0 acknowledged, 1 not acknowledged, 0xFF bus not opened.
                        r[0] = (byte)(!I2COpen ? 0xFF : SelectedInterface == 1 && SelectedSensor.I2CWrite(parameter, payload) ? 0 : 1);
                        return true;
                    }
                    else if (sub == 2)
                    {
                        I2COpen = false;
                    }
                    break;
                case FuncIpsSpi:
                    if (sub == 0)
                    {
                        SpiOpen = true;
                    }
                    else if (sub == 1 && SpiOpen && SelectedInterface == 2)
                    {
                        int length = Math.Min((int)d[1], 58);
                        byte[] payload = new byte[length];
                        Array.Copy(d, 2, payload, 0, length);
                        SelectedSensor.SpiWrite(d[0], payload);
                    }
                    else if (sub == 2)
                    {
                        SpiOpen = false;
                    }
                    break;
                case FuncCJtag:
                    if (SelectedInterface != 0)
                    {
                        break;
                    }
                    if (sub == 0)
                    {
                        SelectedSensor.TestMode = d[0] == 1 && SelectedSensor.Powered;
                    }
                    else if (sub >= 1 && sub <= 4)
                    {
                        SelectedSensor.JtagWrite(sub == 1 || sub == 4, d[0], (ushort)((d[1] << 8) | d[2]));
                    }
                    break;
                case FuncPower:
                    if (sub == 0 && d[0] < 4)
                    {
                        byte state = (byte)(d[1] & 0x7F);
                        PowerStates[d[0]] = state;
                        Sensors[d[0] & 1].SetSupply(state == 1 ? 5000 : state == 2 ? 3300 : state == 3 ? 1800 : 0);
                    }
                    break;
                case FuncChannelSelect:
                    if (sub == 0)
                    {
                        SelectedChannel = d[0] & 0x03;
                        SelectedInterface = d[1];
                    }
                    break;
                case FuncAdc:
                case FuncDiffAdc:
                    WriteAdc(function == FuncDiffAdc, sub, d);
                    break;
                case FuncQuadDec:
                    if (sub == 0)
                    {
                        QuadPulsesPerRotation = Math.Max((int)d[0], 1);
                    }
                    break;
                case FuncReset:
                    if (sub == 0xA5 && d[0] == 0x5A)
                    {
                        foreach (SimulatedSensor sensor in Sensors)
                        {
                            if (sensor.Powered)
                            {
                                sensor.Boot();
                            }
                        }
                    }
                    break;
            }
            return false;
        }
        #endregion

        #region ** HID bootloader
        /// <summary>Data bytes of a programmed flash row, or null when the HID bootloader has not programmed it.</summary>
        public byte[] FlashRow(int arrayId, int row)
        {
            lock (_sync)
            {
                byte[] data;
                return _flashRows.TryGetValue(arrayId * 0x10000 + row, out data) ? (byte[])data.Clone() : null;
            }
        }

        /// <summary>
        /// The check the verify-checksum packet runs (rule chosen for the stand-in; the board's own
        /// metadata layout is not modelled): rows are programmed and all their bytes sum to 0, the
        /// application's checksum byte being the two's complement of the sum of the others.
        /// </summary>
        public bool ApplicationValid
        {
            get
            {
                lock (_sync)
                {
                    return _flashRows.Count > 0 && (byte)_flashRows.Values.Sum(row => row.Sum(b => b)) == 0;
                }
            }
        }

        /// <summary>
        /// Takes one bootloader packet (after the report id) and returns the IN report with the
        /// answer packet, or null for the exit packet (the board resets) and reports that are no packet.
        /// </summary>
        private byte[] HandleBootloaderPacket(byte[] report)
        {
            int start = report.Length == 65 ? 1 : 0;
            if (report.Length - start < 7 || report[start] != BlPacketStart)
            {
                return null;
            }
            byte command = report[start + 1];
            int length = report[start + 2] | (report[start + 3] << 8);
            if (report.Length - start < length + 7 || report[start + length + 6] != BlPacketEnd)
            {
                return BootloaderAnswer(BlErrLength);
            }
            ushort checksum = BootloaderChecksum(report, start, length + 4);
            if (report[start + length + 4] != (byte)checksum || report[start + length + 5] != (byte)(checksum >> 8))
            {
                return BootloaderAnswer(BlErrChecksum);
            }
            byte[] data = new byte[length];
            Array.Copy(report, start + 4, data, 0, length);

            if (command == BlEnter)
            {
                if (BootloaderKey != null && !data.SequenceEqual(BootloaderKey))
                {
                    return BootloaderAnswer(BlErrKey);
                }
                _bootloaderEntered = true;
                _rowBuffer.Clear();
                return BootloaderAnswer(BlSuccess, new[] { (byte)SiliconId, (byte)(SiliconId >> 8), (byte)(SiliconId >> 16), (byte)(SiliconId >> 24), SiliconRevision }.Concat(BlVersion).ToArray());
            }
            if (!_bootloaderEntered)
            {
                return BootloaderAnswer(BlErrCommand);
            }
            switch (command)
            {
                case BlSendData:
                    _rowBuffer.AddRange(data);
                    return BootloaderAnswer(BlSuccess);
                case BlProgramRow:
                    // Array id, row number low byte first, then the rest of the row after the sent data.
                    if (length < 3)
                    {
                        return BootloaderAnswer(BlErrLength);
                    }
                    int row = data[1] | (data[2] << 8);
                    _rowBuffer.AddRange(data.Skip(3));
                    byte[] rowData = _rowBuffer.ToArray();
                    _rowBuffer.Clear();
                    if (data[0] >= FlashArrays)
                    {
                        return BootloaderAnswer(BlErrArray);
                    }
                    if (row >= FlashRowsPerArray)
                    {
                        return BootloaderAnswer(BlErrRow);
                    }
                    if (rowData.Length != FlashRowSize)
                    {
                        return BootloaderAnswer(BlErrLength);
                    }
                    _flashRows[data[0] * 0x10000 + row] = rowData;
                    return BootloaderAnswer(BlSuccess);
                case BlVerifyChecksum:
                    return BootloaderAnswer(BlSuccess, new[] { (byte)(ApplicationValid ? 1 : 0) });
                case BlExit:
                    // The board resets: into the application when it checks out, else into the bootloader again.
                    _bootloaderEntered = false;
                    InBootloader = !ApplicationValid;
                    return null;
                default:
                    return BootloaderAnswer(BlErrCommand);
            }
        }

        /// <summary>IN report (report id 0) holding an answer packet: start, status, length low/high, data, checksum low/high, end.</summary>
        private byte[] BootloaderAnswer(byte status, byte[] data = null)
        {
            data = data ?? new byte[0];
            byte[] inReport = new byte[65];
            inReport[1] = BlPacketStart;
            inReport[2] = status;
            inReport[3] = (byte)data.Length;
            inReport[4] = (byte)(data.Length >> 8);
            Array.Copy(data, 0, inReport, 5, data.Length);
            ushort checksum = BootloaderChecksum(inReport, 1, data.Length + 4);
            inReport[5 + data.Length] = (byte)checksum;
            inReport[6 + data.Length] = (byte)(checksum >> 8);
            inReport[7 + data.Length] = BlPacketEnd;
            return inReport;
        }

        /// <summary>
        /// Packet checksum over count bytes from offset: type 0 the two's complement of the byte sum,
        /// type 1 CRC-16-CCITT (reflected, inverted, bytes swapped), as the PSoC bootloader computes them.
        /// </summary>
        private ushort BootloaderChecksum(byte[] bytes, int offset, int count)
        {
            if (BootloaderChecksumType == 0)
            {
                int sum = 0;
                for (int i = 0; i < count; i++)
                {
                    sum += bytes[offset + i];
                }
                return (ushort)-sum;
            }
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                int b = bytes[offset + i];
                for (int bit = 0; bit < 8; bit++, b >>= 1)
                {
                    crc = ((crc ^ b) & 1) != 0 ? (ushort)((crc >> 1) ^ 0x8408) : (ushort)(crc >> 1);
                }
            }
            crc = (ushort)~crc;
            return (ushort)((crc << 8) | (crc >> 8));
        }
        #endregion

        #region ** ADC
        /// <summary>State of one converter (index 0 the ADC function, 1 the DIFF ADC function).</summary>
        private class AdcUnit
        {
            public int State;
            public int RunMode;
            public int RateCode = 27;
            public int TriggerMode;
            public int Recorded;
            /// <summary>Per sample: SIN diff, COS diff (ADC counts), then SIN+, SIN-, COS+, COS- pin counts.</summary>
            public short[,] Record = new short[6, RecordLength];
        }

        /// <summary>State byte last sent to a converter: 0 stopped, 1 single, 2 dual.</summary>
        public int AdcState(bool diff)
        {
            return _adc[diff ? 1 : 0].State;
        }

        /// <summary>Samples in a converter's record buffer.</summary>
        public int AdcRecorded(bool diff)
        {
            return _adc[diff ? 1 : 0].Recorded;
        }

        /// <summary>ADC counts of a voltage: 4096 counts per 10000 mV (the inverse of CalibrationService.RawToMv).</summary>
        public static short ToCounts(double millivolts)
        {
            return (short)Math.Round(millivolts * 4096.0 / 10000.0);
        }

        private void WriteAdc(bool diff, byte sub, byte[] d)
        {
            AdcUnit unit = _adc[diff ? 1 : 0];
            if (sub == 0)
            {
                unit.State = d[0];
                unit.RunMode = d[1];
            }
            else if (sub == 3)
            {
                Trigger(unit, d);
                // The ADC's trigger also records into a started differential unit: the offset
                // stage and the output screen trigger through the ADC and read the DIFF ADC's record.
                if (!diff && _adc[1].State != 0)
                {
                    Trigger(_adc[1], d);
                }
            }
            else if (sub == 1)
            {
                Record(unit, (int)Math.Min(Rates[unit.RateCode], RecordLength));
            }
        }

        /// <summary>Takes a trigger setup (rate code, samples / 50, trigger mode); only a started converter records.</summary>
        private void Trigger(AdcUnit unit, byte[] d)
        {
            unit.RateCode = Math.Min((int)d[0], Rates.Length - 1);
            unit.TriggerMode = d[2];
            if (unit.State != 0)
            {
                Record(unit, Math.Min(d[1] * 50, RecordLength));
            }
        }

        /// <summary>
        /// Fills the record buffer with samples of the selected channel's sensor at the unit's
        /// rate. Trigger modes 1 and 2 start at the next rising zero crossing of SIN (1) or COS (2).
        /// </summary>
        private void Record(AdcUnit unit, int samples)
        {
            SimulatedSensor sensor = SelectedSensor;
            double rate = Rates[unit.RateCode];
            double start = 0;
            if ((unit.TriggerMode == 1 || unit.TriggerMode == 2) && sensor.RotationHz > 0)
            {
                double target = unit.TriggerMode == 1 ? 0.0 : 270.0;
                double toGo = (target - sensor.AngleDegrees + 360.0) % 360.0;
                start = toGo / (360.0 * sensor.RotationHz);
            }
            double angle0 = sensor.AngleAt(start);
            for (int k = 0; k < samples; k++)
            {
                double sin, cos;
                sensor.Signals(angle0 + 360.0 * sensor.RotationHz * k / rate, out sin, out cos);
                unit.Record[0, k] = ToCounts(sin);
                unit.Record[1, k] = ToCounts(cos);
                unit.Record[2, k] = ToCounts(sensor.PinMv(sin, true));
                unit.Record[3, k] = ToCounts(sensor.PinMv(sin, false));
                unit.Record[4, k] = ToCounts(sensor.PinMv(cos, true));
                unit.Record[5, k] = ToCounts(sensor.PinMv(cos, false));
            }
            unit.Recorded = samples;
        }

        private void ReadAdc(bool diff, byte sub, byte[] d, byte[] r)
        {
            AdcUnit unit = _adc[diff ? 1 : 0];
            if (sub == 0)
            {
                // Live values in mV, per sensor c at 6c: COS, SIN, then for DIFF the negative pins.
                int valid = 0;
                for (int c = 0; c < 2; c++)
                {
                    SimulatedSensor sensor = Sensors[c];
                    double sin, cos;
                    sensor.Signals(sensor.AngleDegrees, out sin, out cos);
                    if (diff)
                    {
                        WriteInt32(r, 24 * c, (int)Math.Round(sensor.PinMv(cos, true)));
                        WriteInt32(r, 24 * c + 4, (int)Math.Round(sensor.PinMv(sin, true)));
                        WriteInt32(r, 24 * c + 8, (int)Math.Round(sensor.PinMv(cos, false)));
                        WriteInt32(r, 24 * c + 12, (int)Math.Round(sensor.PinMv(sin, false)));
                    }
                    else
                    {
                        WriteInt32(r, 24 * c, (int)Math.Round(cos));
                        WriteInt32(r, 24 * c + 4, (int)Math.Round(sin));
                    }
                    valid += sensor.Powered ? 2 : 0;
                }
                r[48] = 0;
                r[49] = (byte)valid;
            }
            else if (sub == 2)
            {
                int selector = d[0];
                int block = (d[1] << 8) | d[2];
                if (selector <= 1)
                {
                    // 32 samples of SIN (0) or COS (1) differential counts.
                    for (int i = 0; i < 32; i++)
                    {
                        WriteInt16(r, 2 * i, Sample(unit, selector, 32 * block + i));
                    }
                }
                else if (diff && selector <= 3)
                {
                    // 16 samples of two pins: selector 2 gives SIN+ and SIN-, 3 gives COS+ and COS-,
                    // so EVKComm's DIFF_ADC_Read_ALL rows are SIN+, COS+, SIN-, COS-.
                    for (int i = 0; i < 16; i++)
                    {
                        int k = 16 * block + i;
                        WriteInt16(r, 4 * i, Sample(unit, selector == 2 ? 2 : 4, k));
                        WriteInt16(r, 4 * i + 2, Sample(unit, selector == 2 ? 3 : 5, k));
                    }
                }
            }
            else if (sub == 4)
            {
                WriteInt32(r, 0, unit.Recorded);
            }
        }

        private static short Sample(AdcUnit unit, int row, int index)
        {
            return index < unit.Recorded ? unit.Record[row, index] : (short)0;
        }

        private static void WriteInt16(byte[] r, int offset, short value)
        {
            r[offset] = (byte)(value >> 8);
            r[offset + 1] = (byte)value;
        }

        private static void WriteInt32(byte[] r, int offset, int value)
        {
            r[offset] = (byte)(value >> 24);
            r[offset + 1] = (byte)(value >> 16);
            r[offset + 2] = (byte)(value >> 8);
            r[offset + 3] = (byte)value;
        }
        #endregion
    }
}
