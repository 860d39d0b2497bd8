using System;
using System.IO;
using System.Xml.Serialization;
using SYRELIX.services.Interfaces;


namespace SYRELIX.services
{
  /// <summary>
  /// This service can be used to offer converting functions.
  /// </summary>
  public class ConverterService : IConverterService
  {

    #region - IConverter Members -



    /// <summary>
    /// Converts a hexadecimal string to an integer value.
    /// </summary>
    /// <param name="hexValue">The hexadecimal value to convert.</param>
    /// <returns>The converted string as integer value.</returns>
    public int HexToInt(string hexValue)
    {
      // Accepts an optional "0x" prefix. Eight hex digits wrap into negative values, for example
      // "FFFFFFFF" gives -1, and nine or more throw OverflowException.
      return Convert.ToInt32(hexValue, 16);
    }


    /// <summary>
    /// Converts a hexadecimal string to a binary string.
    /// </summary>
    /// <param name="hexValue">The hexadecimal value to convert.</param>
    /// <returns>The converted string as binary string.</returns>
    public string HexToBinary(string hexValue)
    {
      // Each hex digit is four bits, so "0A" pads to "00001010" and leading zero digits are kept.
      int binaryLength = hexValue.Length * 4;
      return Convert.ToString(Convert.ToInt32(hexValue, 16), 2).PadLeft(binaryLength, '0');
    }

    
    /// <summary>
    /// Converts a binary string to a hexadecimal string.
    /// </summary>
    /// <param name="strBinary">The binary string to convert.</param>
    /// <returns>The converted string as hexadecimal string.</returns>
    public string BinaryToHex(string strBinary)
    {
      // Upper-case output with no padding, for example "00001010" gives "A"; more than 32 bits
      // throws.
      return Convert.ToInt32(strBinary, 2).ToString("X");
    }


    /// <summary>
    /// Converts a integer to a binary string.
    /// </summary>
    /// <param name="intValue">The integer to convert</param>
    /// <param name="binaryLength">The binary length of the new string.</param>
    /// <returns>The converted string as binary string.</returns>
    public string IntToBinary(int intValue, int binaryLength)
    {
      // PadLeft never truncates, so a value wider than binaryLength comes back longer. A negative
      // int always yields 32 bits.
      return Convert.ToString(intValue, 2).PadLeft(binaryLength, '0');
    }


    /// <summary>
    /// Converts a binary string to an integer value.
    /// </summary>
    /// <param name="strBinary">The binary string to convert.</param>
    /// <returns>The converted string as integer value.</returns>
    public int BinaryToInt(string strBinary)
    {
      return Convert.ToInt32(strBinary, 2);
    }


    /// <summary>
    /// Converts a integer to a hexadecimal string.
    /// </summary>
    /// <param name="intValue">The integer to convert (Maximum 16 bits)</param>
    /// <returns>The converted string as Hexadecimal string (Padding left with '0')</returns>
    public string IntToHex(int intValue)
    {
      // Values above 0xFFFF produce more than four digits, because the padding only ever adds
      // characters.
      return intValue.ToString("X").PadLeft(4, '0');
    }

    /// <summary>
    /// Converts a integer to a hexadecimal string.
    /// </summary>
    /// <param name="intValue">The integer to convert</param>
    /// <param name="padding">Value of padding for the returned string. </param>
    /// <returns>The converted string as Hexadecimal string (Padding left with '0')</returns>
    public string IntToHex(int intValue, int padding)
    {
      return intValue.ToString("X").PadLeft(padding, '0');
    }

    #endregion

    #region - String Manipulation Functions (Members) -

    /// <summary>
    /// Reverses UTF-16 code units, which is enough for strings of '0' and '1'.
    /// </summary>
    public string StringReverse(string s) 
    {     
      char[] charArray = s.ToCharArray();
      Array.Reverse(charArray);
      return new string(charArray) ;
    }

    /// <summary>
    /// Returns a substring from a given hex value (in string representaion).
    /// </summary>
    /// <param name="hexValue">The hex value as string.</param>
    /// <param name="startBit">The start bit (i.e. 0 for bit 0).</param>
    /// <param name="endBit">The end bit (i.e. 7 for bit 7).</param>
    /// <returns>The substring between the start and end bit.</returns>
    public string GetBitRangeFromString(string hexValue, int startBit, int endBit)
    {
      //Convert the hex value to a binary representation
      string strBinary = HexToBinary(hexValue);
      
      // Padd with 0 left
      strBinary = strBinary.PadLeft(16, '0');

      // Reverse the whole string
      strBinary = StringReverse(strBinary);

      // Get the substring 
      string strBinarySub = strBinary.Substring(startBit, endBit - startBit + 1);

      // Reverse the substring 
      return StringReverse(strBinarySub);
    }

    /// <summary>
    /// Sets a bit range in a given hex value (in stirng representaion). 
    /// </summary>
    /// <param name="hexValue">The hex value as string.</param>
    /// <param name="startBit">The start bit (i.e. 0 for bit 0).</param>
    /// <param name="endBit">The end bit (i.e. 7 for bit 7).</param>
    /// <param name="bitsToSet">The bits to be set in the defined bit range.</param>
    /// <returns>The new string value with the new bits.</returns>
    public string SetBitRangeInString(string hexValue, int startBit, int endBit, string bitsToSet)
    {
      //Convert the hex value to a binary representation
      string strBinary = HexToBinary(hexValue);

      // Pad with 0 left
      strBinary = strBinary.PadLeft(16, '0');
      
      // Reverse the whole string
      strBinary = StringReverse(strBinary);

      // Reverse string to set
      string strTemp = StringReverse(bitsToSet);

      // The newly padded binary
      string strBinaryNew = "";
 
      // If the start is the first bit 0, then we don't need to split
      if (startBit == 0)
      {
        // Remove the string for the wanted range
        strBinary = strBinary.Remove(0, endBit + 1);

        // Add the new range
        strBinaryNew = strTemp + strBinary;

      }
        // The start or range is in the rest of the binary string
      else
      {
        // Split and add in between the new value
        strBinaryNew = strBinary.Substring(0, startBit) + strTemp + strBinary.Substring(endBit + 1);
      }

      // Revers the whole new string
      strBinaryNew = StringReverse(strBinaryNew);

      // Convert to hex
      return BinaryToHex(strBinaryNew).PadLeft(4, '0');
    }

    #endregion

    #region - Interface Implementation -

    /// <summary>
    /// Converts any serializable object to xml string.
    /// </summary>
    /// <typeparam name="T">The type of the object to convert.</typeparam>
    /// <param name="toSerialize">The value to convert into xml string.</param>
    /// <returns>The serialized string.</returns>
    public string ObjectToString<T>(T toSerialize)
    {
      // Uses the runtime type rather than T, so derived types serialize with their own members.
      // toSerialize must not be null.
      XmlSerializer xmlSerializer = new XmlSerializer(toSerialize.GetType());
      using (StringWriter textWriter = new StringWriter())
      {
        xmlSerializer.Serialize(textWriter, toSerialize);
        return textWriter.ToString();
      }
    }
    #endregion
  }


}
