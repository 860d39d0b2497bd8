using System;
using System.Globalization;

namespace SYRELIX.infrastructure
{
    /// <summary>
    /// Reads the text attributes of the chip description into numbers and flags. An empty text is
    /// zero or false, so a blank filler cell of the memory grid can be built from empty strings.
    /// </summary>
    internal static class MemoryMapParse
    {
        /// <summary>
        /// Hex text, with or without a "0x" prefix, e.g. "0x08" or "1A".
        /// </summary>
        /// <exception cref="FormatException">The text is not hex.</exception>
        internal static uint Hex(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return 0;
            }
            text = text.Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(2);
            }
            return uint.Parse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Decimal text, e.g. a tab number.
        /// </summary>
        internal static uint Decimal(string text)
        {
            return string.IsNullOrWhiteSpace(text) ? 0 : uint.Parse(text.Trim(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// "true"/"false" in any case, or "1"/"0".
        /// </summary>
        internal static bool Flag(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            text = text.Trim();
            return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
