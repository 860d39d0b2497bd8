/*
 * Parses a Motorola S-record text file line by line into a MemMap, checking each record's shape,
 * hex digits, byte count and checksum before using it. For S1, S2 and S3 records it assembles the
 * big-endian address and adds the data bytes to the map; the other known types are checked and
 * then ignored. Any failure stops the parse, stores a message in _error and returns null, so a
 * caller reads GetError after a null result.
 */
using System;
using System.Globalization;
using System.IO;
using ZOpenBLT.NET.Interfaces;

namespace ZOpenBLT.NET.HEXFiles
{
    /// <summary>
    /// Loads Motorola S-record images (.mot). S1, S2 and S3 records carry data with 16-, 24- and
    /// 32-bit addresses; S0 (header), S5/S6 (count) and S7/S8/S9 (start address) carry none.
    /// </summary>
    public class SRecordFileLoader : IFileLoader
    {
        private string _error = "";

        public string FileExtension
        {
            get { return "mot"; }
        }

        public string Description
        {
            get { return "Motorola S-record files (*.mot)|*.mot"; }
        }

        public string GetError()
        {
            return _error;
        }

        /// <summary>
        /// Returns null, with the reason in GetError, when the file cannot be read, a record is
        /// malformed or its checksum (the ones' complement of the sum of count, address and data
        /// bytes) is wrong, data overlaps, or no data record is present.
        /// </summary>
        public MemMap OpenFileName(string FileName)
        {
            _error = "";
            MemMap map = new MemMap();
            int lineNumber = 0;
            try
            {
                foreach (string text in File.ReadLines(FileName))
                {
                    lineNumber++;
                    string line = text.Trim();
                    if (line.Length == 0)
                        continue;
                    // The line needs at least "S", the type digit and one count byte, and an even
                    // length so the digits after the two-character prefix split into whole bytes.
                    if (line.Length < 4 || line[0] != 'S' || line.Length % 2 != 0)
                        return Fail(lineNumber, "not an S-record");

                    // Holds the count, address, data and checksum bytes; a 42-character line gives
                    // 20 bytes.
                    byte[] bytes = new byte[(line.Length - 2) / 2];
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        if (!byte.TryParse(line.Substring(2 + i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bytes[i]))
                            return Fail(lineNumber, "bad hex digit");
                    }
                    // The count byte counts every byte after itself.
                    if (bytes[0] != bytes.Length - 1)
                        return Fail(lineNumber, "wrong byte count");
                    int sum = 0;
                    for (int i = 0; i < bytes.Length - 1; i++)
                        sum += bytes[i];
                    // The cast keeps the low byte of the complement: a sum of 0x1F3 gives 0x0C.
                    if ((byte)~sum != bytes[bytes.Length - 1])
                        return Fail(lineNumber, "wrong checksum");

                    char type = line[1];
                    if (type == '1' || type == '2' || type == '3')
                    {
                        // S1 gives 2 address bytes, S2 gives 3 and S3 gives 4.
                        int addressLength = type - '0' + 1;
                        // Beyond the address there must be the count byte and the checksum; a
                        // record with nothing else gives empty data.
                        if (bytes.Length < addressLength + 2)
                            return Fail(lineNumber, "record too short");
                        uint address = 0;
                        for (int i = 1; i <= addressLength; i++)
                            address = (address << 8) | bytes[i];
                        byte[] data = new byte[bytes.Length - addressLength - 2];
                        Array.Copy(bytes, 1 + addressLength, data, 0, data.Length);
                        if (!map.Add(address, data))
                            return Fail(lineNumber, "data overlaps earlier data");
                    }
                    else if ("056789".IndexOf(type) < 0)
                    {
                        return Fail(lineNumber, "unknown record type");
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                // File and path errors report the exception's message without a line number.
                _error = e.Message;
                return null;
            }

            // A file of blank lines and non-data records parses cleanly but is still rejected.
            if (map.Segments.Count == 0)
            {
                _error = "The file holds no data records.";
                return null;
            }
            return map;
        }

        private MemMap Fail(int lineNumber, string reason)
        {
            _error = string.Format("Line {0}: {1}.", lineNumber, reason);
            return null;
        }
    }
}
