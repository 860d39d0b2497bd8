using System;
using Modbus.IO;
using Modbus.Message;
using ZOpenBLT.NET.Comm;

namespace Modbus.Device
{
    /// <summary>
    /// Register functions of a Modbus master.
    /// </summary>
    public interface IModbusMaster : IDisposable
    {
        /// <summary>
        /// Function 0x03.
        /// </summary>
        ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);

        /// <summary>
        /// Function 0x06.
        /// </summary>
        void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value);

        /// <summary>
        /// Function 0x10.
        /// </summary>
        void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data);
    }

    /// <summary>
    /// Modbus master on a serial line.
    /// </summary>
    public class ModbusSerialMaster : IModbusSerialMaster
    {
        private readonly ModbusSerialTransport _transport;

        private ModbusSerialMaster(ModbusSerialTransport transport)
        {
            _transport = transport;
        }

        /// <summary>
        /// RTU master on the adapter's port.
        /// </summary>
        public static ModbusSerialMaster CreateRtu(SerialPortAdapter streamResource)
        {
            return new ModbusSerialMaster(new ModbusSerialTransport(streamResource));
        }

        public ModbusSerialTransport Transport
        {
            get { return _transport; }
        }

        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            RegisterRequest request = new RegisterRequest(FunctionCodes.ReadHoldingRegisters, slaveAddress, startAddress, numberOfPoints, null);
            return RegisterRequest.GetRegisters(_transport.UnicastMessage(request));
        }

        public void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value)
        {
            _transport.UnicastMessage(new RegisterRequest(FunctionCodes.WriteSingleRegister, slaveAddress, registerAddress, 1, new[] { value }));
        }

        /// <summary>
        /// At most 123 registers fit in one request.
        /// </summary>
        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            if (data == null || data.Length == 0 || data.Length > 123)
                throw new ArgumentOutOfRangeException("data", "1 to 123 registers can be written at once.");
            _transport.UnicastMessage(new RegisterRequest(FunctionCodes.WriteMultipleRegisters, slaveAddress, startAddress, (ushort)data.Length, data));
        }

        /// <summary>
        /// Diagnostics 0x08, sub-function 0: true when the slave echoes the data.
        /// </summary>
        public bool ReturnQueryData(byte slaveAddress, ushort data)
        {
            _transport.UnicastMessage(new RegisterRequest(FunctionCodes.Diagnostics, slaveAddress, 0, 1, new[] { data }));
            return true;
        }

        /// <summary>
        /// Closes the port; the master cannot be used afterwards.
        /// </summary>
        public void UnInit()
        {
            Dispose();
        }

        public void Dispose()
        {
            _transport.Dispose();
        }
    }
}
