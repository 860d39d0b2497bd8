// Stand-in for the comboard's serial bootloader: the RX66T board as it appears on USB CDC 045B:C0DE,
// a Modbus RTU slave (address 1, 115200 8N1) that holds the version, control and bootloader
// registers which Board.Comm.MBus reads and writes, accepts a flashed image into its memory and
// checks the image's CRC. It talks on stdin/stdout, so socat joins it to a pseudo-terminal:
//   socat pty,raw,echo=0,link=/tmp/comboard EXEC:"mono BootloaderStandIn.exe --image /tmp/flash.bin"
// The host side then opens /tmp/comboard like a COM port. Options:
//   --fw 0xCE03   firmware version register (high byte major, low byte minor; 0xCE03 shows as 6.3)
//   --hw 0x0C50   hardware version register (bits 15-9 number, 8-4 major, 3-0 minor: HW 5.0 on board 6)
//   --image FILE  after a reset that follows a good CRC check, the programmed memory is written
//                 to FILE (from the lowest programmed page, gaps 0xFF)
// Register addresses and codes are the ones of Board.Comm.ControlRegAddress and ControlReg; the
// bootloader's status codes, page size, key rule and image CRC are those FWUpdate.FirmwareUpdate
// uses. Anything that is not a frame for slave 1 with a good CRC (the "epm6af5\r" line, noise) is
// skipped without an answer, as an RTU slave does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BootloaderStandIn
{
    internal static class Program
    {
        private const byte Slave = 1;
        private const int PageSize = 128;

        private const ushort FwVersionAddr = 0x0004, HwVersionAddr = 0x0005, ResetAddr = 0x000A, CmdAddr = 0x000B;
        private const ushort PageBufferAddr = 0x0F01, FlashAddr = 0x1001, FlashProgram = 0x1003, Status = 0x1004,
            Crc = 0x1005, Seed = 0x1006, AuthKey = 0x1007, Erase = 0x1008;
        private const ushort ResetCode = 0xA5A5, BootloaderCode = 0x5A5A;
        private const ushort StatusOk = 0x0000, StatusBusy = 0x0001, StatusAuth = 0x0010, StatusProgram = 0x0011, StatusCrc = 0x0012;

        private static readonly ushort[] Registers = new ushort[0x10000];
        private static readonly SortedDictionary<uint, byte[]> Flash = new SortedDictionary<uint, byte[]>();
        private static readonly Random Rng = new Random();
        private static byte[] _pageBuffer = new byte[0];
        private static bool _bootloader, _authenticated, _erased, _busyOnce, _appValid;
        private static ushort _seed, _status;
        private static string _imageFile;

        private static int Main(string[] args)
        {
            Registers[1] = (ushort)(~Slave & 0xFF);
            Registers[FwVersionAddr] = 0xCE03;
            Registers[HwVersionAddr] = 0x0C50;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--fw") Registers[FwVersionAddr] = Convert.ToUInt16(args[i + 1], 16);
                else if (args[i] == "--hw") Registers[HwVersionAddr] = Convert.ToUInt16(args[i + 1], 16);
                else if (args[i] == "--image") _imageFile = args[i + 1];
            }

            Stream input = Console.OpenStandardInput();
            Stream output = Console.OpenStandardOutput();
            List<byte> rx = new List<byte>();
            byte[] chunk = new byte[512];
            int n;
            while ((n = input.Read(chunk, 0, chunk.Length)) > 0)
            {
                rx.AddRange(chunk.Take(n));
                int length;
                while ((length = FrameLength(rx)) != 0)
                {
                    if (length < 0 || !CrcMatches(rx, length))
                    {
                        rx.RemoveAt(0);
                        continue;
                    }
                    byte[] frame = rx.Take(length).ToArray();
                    rx.RemoveRange(0, length);
                    byte[] answer = Answer(frame);
                    output.Write(answer, 0, answer.Length);
                    output.Flush();
                }
            }
            return 0;
        }

        /// <summary>
        /// Length of the frame at the start of rx, 0 while more bytes are needed, -1 when rx cannot
        /// start a request for this slave.
        /// </summary>
        private static int FrameLength(List<byte> rx)
        {
            if (rx.Count == 0) return 0;
            if (rx[0] != Slave) return -1;
            if (rx.Count < 2) return 0;
            switch (rx[1])
            {
                case 0x03:
                case 0x06:
                case 0x08:
                    return rx.Count >= 8 ? 8 : 0;
                case 0x10:
                    return rx.Count < 7 ? 0 : (rx.Count >= 9 + rx[6] ? 9 + rx[6] : 0);
                default:
                    return -1;
            }
        }

        private static bool CrcMatches(List<byte> rx, int length)
        {
            ushort crc = Crc16(rx.Take(length - 2));
            return rx[length - 2] == (byte)crc && rx[length - 1] == (byte)(crc >> 8);
        }

        /// <summary>
        /// CRC-16/MODBUS, used for frames and for the application image.
        /// </summary>
        private static ushort Crc16(IEnumerable<byte> data)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        private static byte[] Answer(byte[] frame)
        {
            byte fc = frame[1];
            ushort address = (ushort)((frame[2] << 8) | frame[3]);
            ushort word = (ushort)((frame[4] << 8) | frame[5]);
            byte error = 0;
            List<byte> pdu = new List<byte> { fc };
            if (fc == 0x03)
            {
                if (word < 1 || word > 125 || address + word > 0x10000)
                    error = 3;
                else
                {
                    pdu.Add((byte)(word * 2));
                    for (int i = 0; i < word; i++)
                    {
                        ushort value = ReadRegister((ushort)(address + i));
                        pdu.Add((byte)(value >> 8));
                        pdu.Add((byte)value);
                    }
                }
            }
            else if (fc == 0x08)
            {
                if (address != 0) error = 1;
                else pdu.AddRange(frame.Skip(2).Take(4));
            }
            else
            {
                ushort[] values = fc == 0x06 ? new[] { word }
                    : Enumerable.Range(0, word).Select(i => (ushort)((frame[7 + 2 * i] << 8) | frame[8 + 2 * i])).ToArray();
                if (values.Length == 0 || (fc == 0x10 && frame[6] != values.Length * 2))
                    error = 3;
                else
                {
                    error = WriteRegisters(address, values);
                    if (error == 0) pdu.AddRange(frame.Skip(2).Take(4));
                }
            }
            if (error != 0)
                pdu = new List<byte> { (byte)(fc | 0x80), error };

            List<byte> answer = new List<byte> { Slave };
            answer.AddRange(pdu);
            ushort crc = Crc16(answer);
            answer.Add((byte)crc);
            answer.Add((byte)(crc >> 8));
            return answer.ToArray();
        }

        private static ushort ReadRegister(ushort address)
        {
            switch (address)
            {
                case Seed:
                    _seed = (ushort)Rng.Next(1, 0xFFFF);
                    _authenticated = false;
                    return _seed;
                case Status:
                    if (_busyOnce)
                    {
                        _busyOnce = false;
                        return StatusBusy;
                    }
                    return _status;
                default:
                    return Registers[address];
            }
        }

        /// <summary>
        /// Returns a Modbus exception code, 0 when the write is accepted.
        /// </summary>
        private static byte WriteRegisters(ushort address, ushort[] values)
        {
            if (address == PageBufferAddr)
            {
                _pageBuffer = values.SelectMany(v => new[] { (byte)(v >> 8), (byte)v }).ToArray();
                return 0;
            }
            if (address == FlashAddr)
            {
                if (values.Length != 2) return 3;
                Registers[FlashAddr] = values[0];
                Registers[FlashAddr + 1] = values[1];
                return 0;
            }
            if (values.Length != 1)
            {
                for (int i = 0; i < values.Length; i++)
                    Registers[(ushort)(address + i)] = values[i];
                return 0;
            }

            ushort value = values[0];
            switch (address)
            {
                case ResetAddr:
                    if (value != ResetCode) return 3;
                    if (_appValid && _imageFile != null) SaveImage();
                    _bootloader = _authenticated = _erased = false;
                    return 0;
                case CmdAddr:
                    if (value != BootloaderCode) return 3;
                    _bootloader = true;
                    _status = StatusOk;
                    return 0;
                case AuthKey:
                    // The key rule chosen with FWUpdate: the bitwise complement of the seed.
                    _authenticated = _bootloader && value == (ushort)~_seed;
                    _status = _authenticated ? StatusOk : StatusAuth;
                    return 0;
                case Erase:
                    if (!_authenticated) { _status = StatusAuth; return 0; }
                    Flash.Clear();
                    _erased = true;
                    _appValid = false;
                    _status = StatusOk;
                    return 0;
                case FlashProgram:
                    uint flashAddress = (uint)((Registers[FlashAddr] << 16) | Registers[FlashAddr + 1]);
                    if (!_authenticated || !_erased || flashAddress % PageSize != 0 || _pageBuffer.Length != PageSize
                        || Flash.ContainsKey(flashAddress))
                    {
                        _status = StatusProgram;
                        return 0;
                    }
                    Flash[flashAddress] = _pageBuffer;
                    _status = StatusOk;
                    _busyOnce = true;
                    return 0;
                case Crc:
                    ushort computed = Crc16(Flash.Values.SelectMany(p => p));
                    Registers[Crc] = computed;
                    _appValid = Flash.Count > 0 && computed == value;
                    _status = _appValid ? StatusOk : StatusCrc;
                    return 0;
                case Seed:
                case Status:
                case FwVersionAddr:
                case HwVersionAddr:
                case 1:
                    return 2;
                default:
                    Registers[address] = value;
                    return 0;
            }
        }

        private static void SaveImage()
        {
            uint start = Flash.Keys.First();
            uint end = Flash.Keys.Last() + PageSize;
            byte[] image = Enumerable.Repeat((byte)0xFF, (int)(end - start)).ToArray();
            foreach (KeyValuePair<uint, byte[]> page in Flash)
                Array.Copy(page.Value, 0, image, page.Key - start, PageSize);
            File.WriteAllBytes(_imageFile, image);
        }
    }
}
