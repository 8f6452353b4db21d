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
            return Runs(Devices.DeviceFiles.ReadHex(fileName));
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
