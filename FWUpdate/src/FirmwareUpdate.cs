using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Board.Comm;
using HidSharp;
using Microsoft.Win32;
using Modbus.Utility;
using ZOpenBLT.NET.HEXFiles;
using ZOpenBLT.NET.Interfaces;

namespace FWUpdate
{
    /// <summary>
    /// Flashes the comboard's firmware: .mot images through the RX66T serial bootloader (Modbus RTU
    /// on the COM port of USB 045B:C0DE), .cyacd images through the PSoC HID bootloader (USB
    /// 0426:B71D). Both return 0 on success, 1 when the image or key cannot be used, 2 when the
    /// bootloader is not there or does not answer (the callers retry), 3 when the bootloader
    /// refuses a step or the image fails its check, and 4 when the link breaks during the update.
    /// </summary>
    public class FirmwareUpdate
    {
        #region Return codes
        public const int Success = 0;
        public const int ImageError = 1;
        public const int BootloaderNotFound = 2;
        public const int BootloaderRejected = 3;
        public const int LinkLost = 4;
        #endregion

        #region Serial bootloader
        /// <summary>
        /// Modbus slave address of the board.
        /// </summary>
        private const byte BoardAddress = 1;
        /// <summary>
        /// Bytes programmed per BlFlashProg: RX66T code flash is written in 128-byte units.
        /// </summary>
        public const int PageSize = 128;
        /// <summary>
        /// CTRL_REG_BL_STATUS values (chosen together with the bootloader stand-in; the board's own
        /// codes are not known). Any other value is a refusal.
        /// </summary>
        private const ushort BlStatusOk = 0x0000;
        private const ushort BlStatusBusy = 0x0001;
        private const ushort BlStatusReadFailed = 0xFFFF;
        private const int BlStatusPolls = 200;
        #endregion

        #region HID bootloader
        private const int HidBootloaderVid = 0x0426;
        private const int HidBootloaderPid = 0xB71D;
        private const byte CmdVerifyChecksum = 0x31;
        private const byte CmdSendData = 0x37;
        private const byte CmdEnterBootloader = 0x38;
        private const byte CmdProgramRow = 0x39;
        private const byte CmdExitBootloader = 0x3B;
        private const byte PacketStart = 0x01;
        private const byte PacketEnd = 0x17;
        /// <summary>
        /// Start, command, two length bytes, two checksum bytes and end around the data.
        /// </summary>
        private const int PacketOverhead = 7;
        #endregion

        private readonly IFileLoader _loader = new SRecordFileLoader();
        private readonly object _progressLock = new object();
        private double _progress;

        public FirmwareUpdate()
        {
        }

        /// <summary>
        /// Progress of the running or last update, 0 to 100; 100 only after a complete update.
        /// </summary>
        public double GetProgress()
        {
            lock (_progressLock)
            {
                return _progress;
            }
        }

        private void SetProgress(double progress)
        {
            lock (_progressLock)
            {
                _progress = progress;
            }
        }

        #region Serial bootloader (.mot)
        /// <summary>
        /// Loads the S-record image, then on the first bootloader COM port that answers: enters the
        /// bootloader, authenticates with the seed, erases, programs the image page by page
        /// (address, page buffer, program, status), has the board check the image CRC and resets it.
        /// </summary>
        public int UpdateFirmware_2(string motPath)
        {
            SetProgress(0);
            MemMap image = _loader.OpenFileName(motPath);
            if (image == null)
            {
                Console.WriteLine("Firmware image " + motPath + ": " + _loader.GetError());
                return ImageError;
            }
            List<KeyValuePair<uint, byte[]>> pages = ToPages(image);

            int result = BootloaderNotFound;
            foreach (string portName in ComPortNames("045B", "C0DE"))
            {
                MBus mbus = new MBus();
                try
                {
                    if (!mbus.Init(portName))
                        continue;
                }
                catch (Exception e) when (e is UnauthorizedAccessException || e is ArgumentException || e is InvalidOperationException)
                {
                    continue;
                }
                try
                {
                    result = Flash(mbus, pages);
                }
                finally
                {
                    mbus.UnInit();
                }
                if (result != BootloaderNotFound)
                    break;
            }
            return result;
        }

        private int Flash(MBus mbus, List<KeyValuePair<uint, byte[]>> pages)
        {
            mbus.EnterBootloader(BoardAddress);
            ushort seed = mbus.BlGetSeed(BoardAddress);
            if (seed == 0xFFFF)
                return BootloaderNotFound;
            // Key rule chosen together with the bootloader stand-in (the board's own is not known):
            // the bitwise complement of the seed.
            if (!mbus.BlAuthKey(BoardAddress, (ushort)~seed))
                return LinkLost;
            int result = CheckStatus(mbus);
            if (result != Success)
                return result;
            if (!mbus.BlFlashErase(BoardAddress))
                return LinkLost;
            result = CheckStatus(mbus);
            if (result != Success)
                return result;

            for (int i = 0; i < pages.Count; i++)
            {
                if (!mbus.BlSetFlashAddr(BoardAddress, pages[i].Key)
                    || !mbus.FlashDataBufWrite(BoardAddress, pages[i].Value)
                    || !mbus.BlFlashProg(BoardAddress))
                    return LinkLost;
                result = CheckStatus(mbus);
                if (result != Success)
                    return result;
                SetProgress(100.0 * (i + 1) / (pages.Count + 1));
            }

            byte[] crc = ModbusUtility.CalculateCrc(pages.SelectMany(p => p.Value).ToArray());
            ushort appCrc = (ushort)(crc[0] | (crc[1] << 8));
            if (!mbus.BlValidateAppCRC(BoardAddress, appCrc))
                return LinkLost;
            result = CheckStatus(mbus);
            if (result != Success)
                return result;
            if (mbus.BlGetAppCalcCRC(BoardAddress) != appCrc)
                return BootloaderRejected;

            mbus.ResetBoard(BoardAddress);
            SetProgress(100);
            return Success;
        }

        /// <summary>
        /// Waits while the bootloader reports busy; maps a failed read to LinkLost and any status
        /// other than OK to BootloaderRejected.
        /// </summary>
        private static int CheckStatus(MBus mbus)
        {
            ushort status = BlStatusBusy;
            for (int i = 0; i < BlStatusPolls && status == BlStatusBusy; i++)
                status = mbus.BlGetStatus(BoardAddress);
            if (status == BlStatusReadFailed)
                return LinkLost;
            return status == BlStatusOk ? Success : BootloaderRejected;
        }

        /// <summary>
        /// Cuts the image into PageSize-aligned pages in address order; bytes the image does not
        /// cover are 0xFF (erased flash).
        /// </summary>
        private static List<KeyValuePair<uint, byte[]>> ToPages(MemMap image)
        {
            SortedDictionary<uint, byte[]> pages = new SortedDictionary<uint, byte[]>();
            foreach (MemSegment segment in image.Segments)
            {
                byte[] data = segment.Data;
                for (int i = 0; i < data.Length; i++)
                {
                    uint address = segment.Address + (uint)i;
                    uint pageAddress = address - address % PageSize;
                    byte[] page;
                    if (!pages.TryGetValue(pageAddress, out page))
                    {
                        page = Enumerable.Repeat((byte)0xFF, PageSize).ToArray();
                        pages.Add(pageAddress, page);
                    }
                    page[address - pageAddress] = data[i];
                }
            }
            return pages.ToList();
        }
        #endregion

        #region HID bootloader (.cyacd)
        /// <summary>
        /// Flashes a PSoC .cyacd image through the HID bootloader: enter the bootloader with the
        /// 6-byte key (12 hex digits), check the silicon ID and revision of the file header, send
        /// and program every row, verify the application checksum, exit.
        /// </summary>
        public int UpdateFirmware(string cyacdPath, string key)
        {
            SetProgress(0);
            byte[] keyBytes = ParseHex(key);
            if (keyBytes == null || keyBytes.Length != 6)
                return ImageError;
            byte[] header;
            List<byte[]> rows;
            if (!ReadCyacd(cyacdPath, out header, out rows))
                return ImageError;

            HidDevice device = DeviceList.Local.GetHidDevices(HidBootloaderVid, HidBootloaderPid).FirstOrDefault();
            HidStream stream;
            if (device == null || !device.TryOpen(out stream))
                return BootloaderNotFound;
            using (stream)
            {
                stream.ReadTimeout = 1000;
                stream.WriteTimeout = 1000;
                int reportLength = device.GetMaxOutputReportLength();
                byte checksumType = header[5];
                try
                {
                    byte[] info = Command(stream, reportLength, checksumType, CmdEnterBootloader, keyBytes, true);
                    // The file gives the silicon ID high byte first, the bootloader low byte first.
                    if (info.Length < 5 || info[0] != header[3] || info[1] != header[2] || info[2] != header[1]
                        || info[3] != header[0] || info[4] != header[4])
                        return BootloaderRejected;

                    int maxData = reportLength - 1 - PacketOverhead;
                    for (int r = 0; r < rows.Count; r++)
                    {
                        byte[] row = rows[r];
                        int offset = 5;
                        int end = row.Length - 1;
                        while (end - offset > maxData - 3)
                        {
                            Command(stream, reportLength, checksumType, CmdSendData, row.Skip(offset).Take(maxData).ToArray(), true);
                            offset += maxData;
                        }
                        byte[] program = new byte[] { row[0], row[2], row[1] }.Concat(row.Skip(offset).Take(end - offset)).ToArray();
                        Command(stream, reportLength, checksumType, CmdProgramRow, program, true);
                        SetProgress(100.0 * (r + 1) / (rows.Count + 1));
                    }

                    byte[] valid = Command(stream, reportLength, checksumType, CmdVerifyChecksum, new byte[0], true);
                    if (valid.Length < 1 || valid[0] == 0)
                        return BootloaderRejected;
                    Command(stream, reportLength, checksumType, CmdExitBootloader, new byte[0], false);
                }
                catch (BootloaderStatusException)
                {
                    return BootloaderRejected;
                }
                catch (Exception e) when (e is TimeoutException || e is IOException)
                {
                    return LinkLost;
                }
            }
            SetProgress(100);
            return Success;
        }

        /// <summary>
        /// Header bytes: silicon ID (4), silicon revision, checksum type. Each row: array ID, row
        /// number (2, high first), data length (2, high first), data, checksum (two's complement
        /// of the sum of the other bytes).
        /// </summary>
        private static bool ReadCyacd(string path, out byte[] header, out List<byte[]> rows)
        {
            header = null;
            rows = new List<byte[]>();
            string[] lines;
            try
            {
                lines = File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                return false;
            }
            if (lines.Length < 2)
                return false;
            header = ParseHex(lines[0]);
            if (header == null || header.Length != 6)
                return false;
            foreach (string line in lines.Skip(1))
            {
                byte[] row = line[0] == ':' ? ParseHex(line.Substring(1)) : null;
                if (row == null || row.Length < 6 || ((row[3] << 8) | row[4]) != row.Length - 6
                    || (byte)row.Sum(b => b) != 0)
                    return false;
                rows.Add(row);
            }
            return true;
        }

        private static byte[] ParseHex(string hex)
        {
            if (hex == null || hex.Length % 2 != 0)
                return null;
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                if (!byte.TryParse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bytes[i]))
                    return null;
            }
            return bytes;
        }

        /// <summary>
        /// Sends one bootloader packet in an output report and returns the data of the answer.
        /// Throws BootloaderStatusException when the bootloader reports an error status.
        /// </summary>
        private static byte[] Command(HidStream stream, int reportLength, byte checksumType, byte command, byte[] data, bool answered)
        {
            byte[] packet = new byte[data.Length + PacketOverhead];
            packet[0] = PacketStart;
            packet[1] = command;
            packet[2] = (byte)data.Length;
            packet[3] = (byte)(data.Length >> 8);
            Array.Copy(data, 0, packet, 4, data.Length);
            ushort checksum = PacketChecksum(packet, data.Length + 4, checksumType);
            packet[data.Length + 4] = (byte)checksum;
            packet[data.Length + 5] = (byte)(checksum >> 8);
            packet[data.Length + 6] = PacketEnd;

            byte[] report = new byte[reportLength];
            Array.Copy(packet, 0, report, 1, packet.Length);
            stream.Write(report);
            if (!answered)
                return new byte[0];

            byte[] answer = stream.Read();
            if (answer.Length < 1 + PacketOverhead || answer[1] != PacketStart)
                throw new IOException("No bootloader packet in the answer.");
            // After the report ID: start, status, length (low byte first), data, checksum, end.
            int length = answer[3] | (answer[4] << 8);
            if (answer.Length < 1 + PacketOverhead + length || answer[7 + length] != PacketEnd)
                throw new IOException("Bootloader answer is cut short.");
            ushort expected = PacketChecksum(answer.Skip(1).ToArray(), length + 4, checksumType);
            if (answer[5 + length] != (byte)expected || answer[6 + length] != (byte)(expected >> 8))
                throw new IOException("Bootloader answer checksum does not match.");
            if (answer[2] != 0)
                throw new BootloaderStatusException(answer[2]);
            return answer.Skip(5).Take(length).ToArray();
        }

        /// <summary>
        /// Checksum type 0: two's complement of the byte sum; type 1: CRC-16-CCITT (reflected,
        /// inverted, bytes swapped), as the PSoC bootloader computes them.
        /// </summary>
        private static ushort PacketChecksum(byte[] packet, int count, byte checksumType)
        {
            if (checksumType == 0)
            {
                ushort sum = 0;
                for (int i = 0; i < count; i++)
                    sum += packet[i];
                return (ushort)(1 + ~sum);
            }
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                int b = packet[i];
                for (int bit = 0; bit < 8; bit++, b >>= 1)
                    crc = ((crc ^ b) & 1) != 0 ? (ushort)((crc >> 1) ^ 0x8408) : (ushort)(crc >> 1);
            }
            crc = (ushort)~crc;
            return (ushort)((crc << 8) | (crc >> 8));
        }

        /// <summary>
        /// The HID bootloader answered with an error status.
        /// </summary>
        private class BootloaderStatusException : Exception
        {
            public BootloaderStatusException(byte status)
                : base("Bootloader status " + status)
            {
            }
        }
        #endregion

        #region COM ports
        /// <summary>
        /// Walks HKLM\SYSTEM\CurrentControlSet\Enum for device keys named VID_xxxx&amp;PID_yyyy,
        /// matched without regard to case, and collects each instance's PortName. The list can
        /// contain stale entries for devices that are no longer attached; instances without a
        /// PortName are skipped, and a missing Enum key gives an empty list.
        /// </summary>
        public static List<string> ComPortNames(string VID, string PID)
        {
            List<string> comports = new List<string>();
            RegistryKey rk2 = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum");
            if (rk2 == null)
                return comports;
            // The '.' matches any single character, which covers the '&' separator.
            Regex regex = new Regex(string.Format("^VID_{0}.PID_{1}", VID, PID), RegexOptions.IgnoreCase);
            foreach (string s3 in rk2.GetSubKeyNames())
            {
                RegistryKey rk3 = rk2.OpenSubKey(s3);
                if (rk3 == null)
                    continue;
                foreach (string s in rk3.GetSubKeyNames())
                {
                    if (!regex.Match(s).Success)
                        continue;
                    RegistryKey rk4 = rk3.OpenSubKey(s);
                    foreach (string s2 in rk4.GetSubKeyNames())
                    {
                        RegistryKey rk6 = rk4.OpenSubKey(s2 + @"\Device Parameters");
                        string portName = rk6 == null ? null : rk6.GetValue("PortName") as string;
                        if (portName != null)
                            comports.Add(portName);
                    }
                }
            }
            return comports;
        }
        #endregion
    }
}
