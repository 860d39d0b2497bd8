using System;
using System.IO.Ports;

namespace ZOpenBLT.NET.Comm
{
    /// <summary>
    /// Byte stream over an open serial port, as the Modbus serial transport uses it.
    /// </summary>
    public class SerialPortAdapter : IDisposable
    {
        private readonly SerialPort _serialPort;

        public SerialPortAdapter(SerialPort serialPort)
        {
            if (serialPort == null)
                throw new ArgumentNullException("serialPort");
            _serialPort = serialPort;
        }

        /// <summary>
        /// Milliseconds a read waits for a byte before it throws TimeoutException.
        /// </summary>
        public int ReadTimeout
        {
            get { return _serialPort.ReadTimeout; }
            set { _serialPort.ReadTimeout = value; }
        }

        public int WriteTimeout
        {
            get { return _serialPort.WriteTimeout; }
            set { _serialPort.WriteTimeout = value; }
        }

        /// <summary>
        /// Drops whatever the port has received and not yet read, so a late or stray answer is not
        /// taken for the answer to the next request.
        /// </summary>
        public void DiscardInBuffer()
        {
            _serialPort.DiscardInBuffer();
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            return _serialPort.Read(buffer, offset, count);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            _serialPort.Write(buffer, offset, count);
        }

        /// <summary>
        /// Closes and releases the port.
        /// </summary>
        public void Dispose()
        {
            _serialPort.Dispose();
        }
    }
}
