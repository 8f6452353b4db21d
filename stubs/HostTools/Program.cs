// Stands in for the host flashing tools FlashMe starts by name (blhost.exe, sdphost.exe,
// BootCommander.exe): checks the arguments and the image, does the transfer's work against its own
// model of the target (or, for BootCommander, against the XCP server FlashMe runs) and reports as
// the tools do. Not the real tools.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace HostTools
{
    /// <summary>
    /// HostTools.exe &lt;blhost|sdphost|BootCommander&gt; [tool arguments...]. Environment:
    /// HOSTTOOL_RECORD names a file that gets CMD/WRITE/ERASE/NOTE lines of what the tool did;
    /// HOSTTOOL_FAIL=&lt;tool&gt;[:&lt;command&gt;] makes that tool (or only that command) fail.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: HostTools.exe <blhost|sdphost|BootCommander> [arguments...]");
                return 2;
            }
            string[] rest = args.Skip(1).ToArray();
            switch (args[0])
            {
                case "blhost":
                case "sdphost":
                    return new SerialDownloader(args[0]).Run(rest);
                case "BootCommander":
                    return BootCommander.Run(rest);
                default:
                    Console.Error.WriteLine("unknown tool " + args[0]);
                    return 2;
            }
        }

        /// <summary>True when HOSTTOOL_FAIL names this tool, or this tool and command.</summary>
        public static bool ShouldFail(string tool, string command)
        {
            string fail = Environment.GetEnvironmentVariable("HOSTTOOL_FAIL");
            return fail == tool || fail == tool + ":" + command;
        }

        public static void Record(string line)
        {
            string file = Environment.GetEnvironmentVariable("HOSTTOOL_RECORD");
            if (!string.IsNullOrEmpty(file))
            {
                File.AppendAllText(file, line + "\n");
            }
        }

        public static void RecordWrite(uint address, IEnumerable<byte> data) =>
            Record($"WRITE {address:X8} " + string.Concat(data.Select(b => b.ToString("X2"))));

        /// <summary>Decimal or 0x-prefixed hexadecimal; false when neither.</summary>
        public static bool TryParseNumber(string text, out uint value)
        {
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return uint.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
            }
            return uint.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// The runs of consecutive addresses in an Intel HEX file (data, end, extended segment and
        /// extended linear address records); throws on a malformed line or a bad record checksum.
        /// </summary>
        public static List<KeyValuePair<uint, byte[]>> ReadIntelHex(string fileName)
        {
            var bytes = new SortedDictionary<uint, byte>();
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
                if (record.Length != record[0] + 5 || record.Aggregate(0, (s, b) => s + b) % 256 != 0)
                {
                    throw new FormatException("bad Intel HEX record: " + line);
                }
                uint offset = (uint)(record[1] << 8 | record[2]);
                switch (record[3])
                {
                    case 0x00:
                        for (int i = 0; i < record[0]; i++)
                        {
                            bytes[upper + offset + (uint)i] = record[4 + i];
                        }
                        break;
                    case 0x01:
                        return Runs(bytes);
                    case 0x02:
                        upper = (uint)(record[4] << 8 | record[5]) << 4;
                        break;
                    case 0x04:
                        upper = (uint)(record[4] << 8 | record[5]) << 16;
                        break;
                }
            }
            return Runs(bytes);
        }

        private static List<KeyValuePair<uint, byte[]>> Runs(SortedDictionary<uint, byte> bytes)
        {
            var runs = new List<KeyValuePair<uint, byte[]>>();
            var current = new List<byte>();
            uint start = 0;
            foreach (var pair in bytes)
            {
                if (current.Count > 0 && pair.Key != start + current.Count)
                {
                    runs.Add(new KeyValuePair<uint, byte[]>(start, current.ToArray()));
                    current.Clear();
                }
                if (current.Count == 0)
                {
                    start = pair.Key;
                }
                current.Add(pair.Value);
            }
            if (current.Count > 0)
            {
                runs.Add(new KeyValuePair<uint, byte[]>(start, current.ToArray()));
            }
            return runs;
        }
    }
}
