namespace Modbus.Utility
{
    /// <summary>
    /// Checksum of Modbus RTU frames.
    /// </summary>
    public static class ModbusUtility
    {
        /// <summary>
        /// CRC-16/MODBUS (reflected polynomial 0xA001, initial value 0xFFFF) of the data, low byte
        /// first as it is sent on the wire.
        /// </summary>
        public static byte[] CalculateCrc(byte[] data)
        {
            return CalculateCrc(data, 0, data.Length);
        }

        public static byte[] CalculateCrc(byte[] data, int offset, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return new byte[] { (byte)(crc & 0xFF), (byte)(crc >> 8) };
        }
    }
}
