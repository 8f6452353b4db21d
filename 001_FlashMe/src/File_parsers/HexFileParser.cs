using System;
using System.Globalization;
using System.IO;
using FlashMe.Flash_programming;

namespace FlashMe.File_parsers
{
    /// <summary>
    /// Reads Intel HEX files: data, end-of-file, extended segment address and extended linear
    /// address records. Start address records are ignored.
    /// </summary>
    public class HexFileParser
    {
        /// <summary>
        /// A missing file throws FileNotFoundException; a malformed line or a record whose
        /// checksum does not match throws FormatException. Neither is an
        /// InvalidOperationException, so MemoryMapSettings.FromXml treats them as an unreadable
        /// file. Lines after the end-of-file record are not read.
        /// </summary>
        public MemoryMap ParseFile(string fileName)
        {
            MemoryMap memoryMap = new MemoryMap();
            uint baseAddress = 0;
            int lineNumber = 0;

            foreach (string rawLine in File.ReadAllLines(fileName))
            {
                lineNumber++;
                string line = rawLine.Trim();
                if (line.Length == 0)
                {
                    continue;
                }

                byte[] record = ParseRecord(line, lineNumber);
                int length = record[0];
                uint offset = (uint)((record[1] << 8) | record[2]);
                byte type = record[3];

                switch (type)
                {
                    case 0x00:
                        for (int i = 0; i < length; i++)
                        {
                            memoryMap.Change(baseAddress + offset + (uint)i, record[4 + i]);
                        }
                        break;
                    case 0x01:
                        return memoryMap;
                    case 0x02:
                        baseAddress = (uint)((record[4] << 8) | record[5]) << 4;
                        break;
                    case 0x04:
                        baseAddress = (uint)((record[4] << 8) | record[5]) << 16;
                        break;
                    case 0x03:
                    case 0x05:
                        break;
                    default:
                        throw new FormatException("Line " + lineNumber + ": unknown record type " + type + ".");
                }
            }

            return memoryMap;
        }

        /// <summary>
        /// Returns the record's bytes from the length byte to the checksum byte, after checking the
        /// line's form, its length and that all its bytes add up to 0.
        /// </summary>
        private static byte[] ParseRecord(string line, int lineNumber)
        {
            if (line[0] != ':' || line.Length < 11 || line.Length % 2 == 0)
            {
                throw new FormatException("Line " + lineNumber + " is not an Intel HEX record.");
            }

            byte[] record = new byte[(line.Length - 1) / 2];
            byte sum = 0;
            for (int i = 0; i < record.Length; i++)
            {
                if (!byte.TryParse(line.Substring(1 + 2 * i, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out record[i]))
                {
                    throw new FormatException("Line " + lineNumber + " has a character that is not a hex digit.");
                }
                sum += record[i];
            }

            if (record.Length != record[0] + 5)
            {
                throw new FormatException("Line " + lineNumber + ": the length does not match the record.");
            }
            if (sum != 0)
            {
                throw new FormatException("Line " + lineNumber + ": wrong checksum.");
            }
            if ((record[3] == 0x02 || record[3] == 0x04) && record[0] != 2)
            {
                throw new FormatException("Line " + lineNumber + ": an extended address record needs two data bytes.");
            }

            return record;
        }
    }
}
