using System;
using System.Xml.Serialization;

namespace SYRELIX.services.Interfaces
{
    /// <summary>
    /// Conversions between hex, binary and integer strings, and bit-range editing on hex strings.
    /// </summary>
    public interface IConverterService
    {
        /// <summary>
        /// Hex strings carry no prefix rules here; callers pass the digits the implementation
        /// accepts.
        /// </summary>
        int HexToInt(string hexValue);

        String HexToBinary(String hexValue);

        String BinaryToHex(String strBinary);

        String IntToHex(int intValue);

        String IntToHex(int intValue, int padding);

        String IntToBinary(int intValue, int binaryLength);

        int BinaryToInt(String strBinary);

        /// <summary>
        /// Reverse a string, here especially a HEX string
        /// </summary>
        String StringReverse(string s);

        /// <summary>
        /// Xml serialize an object to a string.
        /// </summary>
        String ObjectToString<T>(T toSerialize);

        /// <summary>
        /// Get the hexadecimal/binary string representation of a bitrange. StartBit must be larger than end bit
        /// E.g. Start bit = 15, end bit = 4 => GetBitRangeFromString(15, 4)
        /// </summary>
        String GetBitRangeFromString(string hexValue, Int32 startBit, Int32 endBit);

        /// <summary>
        /// Set the hexadecimal/binary string representation of a bitrange. StartBit must be larger than end bit
        /// E.g. Start bit = 15, end bit = 4 => SetBitRangeInString(15, 4)
        /// </summary>
        String SetBitRangeInString(string hexValue, Int32 startBit, Int32 endBit, string bitsToSet);
    }
}
