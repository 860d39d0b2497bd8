using System;
using System.IO;

namespace Modbus.Message
{
    /// <summary>
    /// A Modbus message: slave address plus protocol data unit (function code and data).
    /// </summary>
    public interface IModbusMessage
    {
        byte SlaveAddress { get; }
        byte FunctionCode { get; }
        /// <summary>
        /// Function code followed by the data, without address and CRC.
        /// </summary>
        byte[] ProtocolDataUnit { get; }
    }

    /// <summary>
    /// Function codes of the requests this master sends.
    /// </summary>
    public static class FunctionCodes
    {
        public const byte ReadHoldingRegisters = 0x03;
        public const byte WriteSingleRegister = 0x06;
        public const byte Diagnostics = 0x08;
        public const byte WriteMultipleRegisters = 0x10;
        public const byte ExceptionOffset = 0x80;
    }

    /// <summary>
    /// A request for one of the register functions (0x03, 0x06, 0x10) or for Return Query Data
    /// (0x08, sub-function 0). The address field holds the sub-function for 0x08.
    /// </summary>
    public class RegisterRequest : IModbusRequest
    {
        private readonly ushort _startAddress;
        private readonly ushort _numberOfPoints;
        private readonly ushort[] _data;

        public RegisterRequest(byte functionCode, byte slaveAddress, ushort startAddress, ushort numberOfPoints, ushort[] data)
        {
            FunctionCode = functionCode;
            SlaveAddress = slaveAddress;
            _startAddress = startAddress;
            _numberOfPoints = numberOfPoints;
            _data = data;
        }

        public byte SlaveAddress { get; private set; }

        public byte FunctionCode { get; private set; }

        public ushort NumberOfPoints
        {
            get { return _numberOfPoints; }
        }

        /// <summary>
        /// Registers go big-endian: 0x03 sends start and count, 0x06 and 0x08 send address (or
        /// sub-function) and one word, 0x10 sends start, count, byte count and the words.
        /// </summary>
        public byte[] ProtocolDataUnit
        {
            get
            {
                MemoryStream pdu = new MemoryStream();
                pdu.WriteByte(FunctionCode);
                PutWord(pdu, _startAddress);
                switch (FunctionCode)
                {
                    case FunctionCodes.ReadHoldingRegisters:
                        PutWord(pdu, _numberOfPoints);
                        break;
                    case FunctionCodes.WriteSingleRegister:
                    case FunctionCodes.Diagnostics:
                        PutWord(pdu, _data[0]);
                        break;
                    case FunctionCodes.WriteMultipleRegisters:
                        PutWord(pdu, _numberOfPoints);
                        pdu.WriteByte((byte)(_data.Length * 2));
                        foreach (ushort word in _data)
                            PutWord(pdu, word);
                        break;
                }
                return pdu.ToArray();
            }
        }

        /// <summary>
        /// Byte count of a response to this request after address and function code, CRC
        /// excluded: 0x03 carries a byte count and the words, the others echo four bytes.
        /// </summary>
        public int ResponseDataLength
        {
            get { return FunctionCode == FunctionCodes.ReadHoldingRegisters ? 1 + _numberOfPoints * 2 : 4; }
        }

        /// <summary>
        /// Checks that the response belongs to this request: same slave and function, the byte
        /// count of a read, the echo of a write or of the query data.
        /// </summary>
        public void ValidateResponse(IModbusMessage response)
        {
            if (response.SlaveAddress != SlaveAddress)
                throw new IOException(string.Format("Response slave address {0} does not match request {1}.", response.SlaveAddress, SlaveAddress));
            if (response.FunctionCode != FunctionCode)
                throw new IOException(string.Format("Response function code {0} does not match request {1}.", response.FunctionCode, FunctionCode));

            byte[] expected = ProtocolDataUnit;
            byte[] actual = response.ProtocolDataUnit;
            if (FunctionCode == FunctionCodes.ReadHoldingRegisters)
            {
                if (actual[1] != _numberOfPoints * 2)
                    throw new IOException(string.Format("Response byte count {0} does not match {1} registers.", actual[1], _numberOfPoints));
                return;
            }
            for (int i = 1; i < 5; i++)
            {
                if (actual[i] != expected[i])
                    throw new IOException("Response does not echo the request.");
            }
        }

        /// <summary>
        /// Registers of a read response, high byte first on the wire.
        /// </summary>
        public static ushort[] GetRegisters(IModbusMessage response)
        {
            byte[] pdu = response.ProtocolDataUnit;
            ushort[] registers = new ushort[pdu[1] / 2];
            for (int i = 0; i < registers.Length; i++)
                registers[i] = (ushort)((pdu[2 + i * 2] << 8) | pdu[3 + i * 2]);
            return registers;
        }

        private static void PutWord(Stream stream, ushort word)
        {
            stream.WriteByte((byte)(word >> 8));
            stream.WriteByte((byte)word);
        }
    }

    /// <summary>
    /// A response as received: address and PDU of a frame whose CRC matched.
    /// </summary>
    public class ResponseMessage : IModbusMessage
    {
        public ResponseMessage(byte[] frame, int length)
        {
            SlaveAddress = frame[0];
            FunctionCode = frame[1];
            ProtocolDataUnit = new byte[length - 3];
            Array.Copy(frame, 1, ProtocolDataUnit, 0, length - 3);
        }

        public byte SlaveAddress { get; private set; }

        public byte FunctionCode { get; private set; }

        public byte[] ProtocolDataUnit { get; private set; }
    }
}
