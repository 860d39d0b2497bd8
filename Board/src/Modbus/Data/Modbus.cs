/*
 * Declares small Modbus contracts: message data exposed as wire bytes, the four Modbus data
 * tables, requests that validate their response, and a disposable serial master with its transport
 * and an UnInit step.
 */
using Modbus.Data;
using Modbus.Device;
using Modbus.Message;
using Modbus.Utility;
using System;
using System.IO.Ports;

namespace Modbus.Data
{
    public interface IModbusMessageDataCollection
    {
        byte[] NetworkBytes { get; }
        /// <summary>
        /// ByteCount is a byte, so it can report at most 255 bytes.
        /// </summary>
        byte ByteCount { get; }
    }
    public enum ModbusDataType
    {
        HoldingRegister,
        InputRegister,
        Coil,
        Input
    }
}

namespace Modbus.Message
{
    public interface IModbusRequest : IModbusMessage
    {
        void ValidateResponse(IModbusMessage response);
    }
}

namespace Modbus.Device
{
    using IO;

    public interface IModbusSerialMaster : IModbusMaster, IDisposable
    {
        ModbusSerialTransport Transport { get; }
        bool ReturnQueryData(byte slaveAddress, ushort data);
        void UnInit();
    }

}
namespace Modbus.Utility
{
    public enum DiscriminatedUnionOption
    {
        A = 0,
        B = 1
    }
}
