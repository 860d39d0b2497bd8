using System.IO;

namespace Modbus
{
    /// <summary>
    /// The slave answered with a Modbus exception response. It is an IOException, so MBus.Read and
    /// MBus.Write report it as a failed exchange like a broken link.
    /// </summary>
    public class SlaveException : IOException
    {
        public SlaveException(byte functionCode, byte slaveExceptionCode)
            : base(string.Format("Function code {0:X2}: slave exception code {1}.", functionCode & 0x7F, slaveExceptionCode))
        {
            FunctionCode = functionCode;
            SlaveExceptionCode = slaveExceptionCode;
        }

        /// <summary>
        /// The function code of the response, with bit 7 set.
        /// </summary>
        public byte FunctionCode { get; private set; }

        /// <summary>
        /// 1 illegal function, 2 illegal data address, 3 illegal data value, 4 slave device failure.
        /// </summary>
        public byte SlaveExceptionCode { get; private set; }
    }
}
