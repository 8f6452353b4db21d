// Helpers for the stand-in devices: their command-line options and the files they are given (a flash
// device XML as FlashMe's FlashDevice reads it, an Intel HEX image). Not part of any real device.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Devices
{
    /// <summary>Options are "key=value" words or bare flags.</summary>
    public static class DeviceOptions
    {
        /// <summary>The value of key=value, or null.</summary>
        public static string Get(string[] options, string key)
        {
            string prefix = key + "=";
            return options.Where(o => o.StartsWith(prefix, StringComparison.Ordinal)).Select(o => o.Substring(prefix.Length)).LastOrDefault();
        }

        public static bool Has(string[] options, string flag) => options.Contains(flag);

        /// <summary>A number written as 0x.. (hex) or decimal.</summary>
        public static uint Number(string text) =>
            text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? uint.Parse(text.Substring(2), NumberStyles.HexNumber)
                : uint.Parse(text);
    }

    public static class DeviceFiles
    {
        /// <summary>The sectors of a flash device XML file (FlashSectorMap/Sectors/Sector), in file order.</summary>
        public static List<Tuple<uint, uint>> ReadSectors(string fileName)
        {
            return XDocument.Load(fileName).Descendants("Sector")
                .Select(s => Tuple.Create(uint.Parse((string)s.Element("StartAddress")), uint.Parse((string)s.Element("EndAddress"))))
                .ToList();
        }

        /// <summary>
        /// The bytes of an Intel HEX file by address (data, end, extended segment and extended linear
        /// address records); throws on a malformed line or a bad record checksum.
        /// </summary>
        public static SortedDictionary<uint, byte> ReadHex(string fileName)
        {
            var memory = new SortedDictionary<uint, byte>();
            uint upper = 0;
            foreach (string raw in File.ReadAllLines(fileName))
            {
                string line = raw.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                if (line[0] != ':' || line.Length < 11 || line.Length % 2 == 0)
                {
                    throw new FormatException("not an Intel HEX line: " + line);
                }
                byte[] record = Enumerable.Range(0, (line.Length - 1) / 2)
                    .Select(i => byte.Parse(line.Substring(1 + 2 * i, 2), NumberStyles.HexNumber)).ToArray();
                if (record.Length != record[0] + 5 || record.Aggregate(0, (sum, b) => sum + b) % 256 != 0)
                {
                    throw new FormatException("bad Intel HEX record: " + line);
                }
                uint offset = (uint)(record[1] << 8 | record[2]);
                switch (record[3])
                {
                    case 0x00:
                        for (int i = 0; i < record[0]; i++) memory[upper + offset + (uint)i] = record[4 + i];
                        break;
                    case 0x01:
                        return memory;
                    case 0x02:
                        upper = (uint)(record[4] << 8 | record[5]) << 4;
                        break;
                    case 0x04:
                        upper = (uint)(record[4] << 8 | record[5]) << 16;
                        break;
                }
            }
            return memory;
        }

        /// <summary>CRC-16/X-25 (reflected 0x8408, initial 0xFFFF, final XOR 0xFFFF).</summary>
        public static ushort Crc16X25(byte[] data, int offset, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1);
            }
            return (ushort)(crc ^ 0xFFFF);
        }
    }
}
