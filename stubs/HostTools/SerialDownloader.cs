// Stands in for blhost.exe and sdphost.exe, the boot ROM / flashloader command-line tools: checks
// the interface option, the command and its operands and the image file, then carries the command
// out on a recorded model of the target and prints the tools' progress and response status lines.
// Not the real tools.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace HostTools
{
    /// <summary>
    /// &lt;tool&gt; (-p &lt;port&gt; | -u &lt;usb device&gt;) [-t &lt;ms&gt;] -- &lt;command&gt; [operands...].
    /// Exit code 0 and "Response status = 0" on success; 1 with a message on standard error when
    /// the arguments or the image are wrong.
    /// </summary>
    public class SerialDownloader
    {
        private readonly string tool;

        public SerialDownloader(string tool)
        {
            this.tool = tool;
        }

        private static int Usage(string message)
        {
            Console.Error.WriteLine("error: " + message);
            return 1;
        }

        public int Run(string[] args)
        {
            int i = 0;
            string port = null;
            // Only -p, -u and, for blhost, -t are accepted here. The real tools take further
            // options, such as blhost's JSON output or no-ping switches, and this stub rejects
            // those as unexpected.
            while (i < args.Length && args[i] != "--")
            {
                if ((args[i] == "-p" || args[i] == "-u") && i + 1 < args.Length && port == null)
                {
                    port = args[i + 1];
                    i += 2;
                }
                else if (args[i] == "-t" && tool == "blhost" && i + 1 < args.Length && Program.TryParseNumber(args[i + 1], out _))
                {
                    i += 2;
                }
                else
                {
                    return Usage("unexpected option " + args[i]);
                }
            }
            if (string.IsNullOrWhiteSpace(port))
            {
                return Usage("no interface given (-p <port> or -u <device>)");
            }
            if (i + 1 >= args.Length)
            {
                return Usage("no command given after --");
            }
            string command = args[i + 1];
            string[] operands = args.Skip(i + 2).ToArray();

            Console.WriteLine($"Inject command '{command}'");
            string error = tool == "blhost" ? BlHostCommand(command, operands) : SdpHostCommand(command, operands);
            if (error != null)
            {
                return Usage(error);
            }
            if (Program.ShouldFail(tool, command))
            {
                Console.WriteLine("Response status = 10004 (0x2714) No response packet from target device.");
                return 1;
            }
            Program.Record("CMD " + tool + " " + string.Join(" ", args));
            Carry(command, operands);
            Console.WriteLine("Response status = 0 (0x0) Success.");
            return 0;
        }

        private static bool Numbers(string[] operands, int from, int count) =>
            operands.Length >= from + count && operands.Skip(from).Take(count).All(o => Program.TryParseNumber(o, out _));

        /// <summary>Null when the command and its operands are acceptable, otherwise the complaint.</summary>
        private static string BlHostCommand(string command, string[] operands)
        {
            // This stub knows only these six blhost commands. The real tool's others, such as
            // read-memory, write-memory, flash-erase-region or reset, get "unknown command" here.
            switch (command)
            {
                case "get-property":
                    return operands.Length == 1 && Numbers(operands, 0, 1) ? null : "get-property <tag>";
                case "fill-memory":
                    return (operands.Length == 3 || operands.Length == 4) && Numbers(operands, 0, 3) ? null
                        : "fill-memory <addr> <byte_count> <pattern> [word|short|byte]";
                case "configure-memory":
                    return operands.Length == 2 && Numbers(operands, 0, 2) ? null : "configure-memory <memory_id> <addr>";
                case "flash-erase-all":
                    return operands.Length <= 1 && Numbers(operands, 0, operands.Length) ? null : "flash-erase-all [memory_id]";
                case "flash-image":
                    if (operands.Length < 1 || operands.Length > 3 || (operands.Length > 1 && operands[1] != "erase" && operands[1] != "none")
                        || (operands.Length == 3 && !Numbers(operands, 2, 1)))
                    {
                        return "flash-image <file> [erase|none] [memory_id]";
                    }
                    return ImageError(operands[0], true);
                case "jump-address":
                    return operands.Length == 1 && Numbers(operands, 0, 1) ? null : "jump-address <addr>";
                default:
                    return "unknown command " + command;
            }
        }

        private static string SdpHostCommand(string command, string[] operands)
        {
            // This stub knows only these three sdphost commands. The real tool's others, such as
            // read-register or write-register, get "unknown command" here.
            switch (command)
            {
                case "error-status":
                    return operands.Length == 0 ? null : "error-status takes no operands";
                case "write-file":
                    if ((operands.Length != 2 && operands.Length != 3) || !Numbers(operands, 0, 1))
                    {
                        return "write-file <addr> <file> [count]";
                    }
                    return ImageError(operands[1], false);
                case "jump-address":
                    return operands.Length == 1 && Numbers(operands, 0, 1) ? null : "jump-address <addr>";
                default:
                    return "unknown command " + command;
            }
        }

        private static string ImageError(string fileName, bool intelHex)
        {
            if (!File.Exists(fileName))
            {
                return "cannot open file " + fileName;
            }
            if (intelHex)
            {
                try
                {
                    Program.ReadIntelHex(fileName);
                }
                catch (FormatException e)
                {
                    return e.Message;
                }
            }
            return null;
        }

        private void Carry(string command, string[] operands)
        {
            switch (command)
            {
                case "get-property":
                    // This stub prints the same response word for every tag, while the real tool
                    // prints the value the target returns for the requested property.
                    Console.WriteLine("Response word 1 = 1258488064 (0x4b030100)");
                    break;
                case "fill-memory":
                    {
                        Program.TryParseNumber(operands[0], out uint address);
                        Program.TryParseNumber(operands[1], out uint count);
                        Program.TryParseNumber(operands[2], out uint pattern);
                        int width = operands.Length == 4 && operands[3] == "byte" ? 1 : operands.Length == 4 && operands[3] == "short" ? 2 : 4;
                        byte[] unit = BitConverter.GetBytes(pattern).Take(width).ToArray();
                        Program.RecordWrite(address, Enumerable.Range(0, (int)count).Select(k => unit[k % width]));
                        break;
                    }
                case "flash-erase-all":
                    Program.Record("NOTE flash-erase-all " + (operands.Length > 0 ? operands[0] : "0"));
                    break;
                case "flash-image":
                    {
                        var runs = Program.ReadIntelHex(operands[0]);
                        if (operands.Length > 1 && operands[1] == "erase")
                        {
                            foreach (var run in runs)
                            {
                                Program.Record($"ERASE {run.Key:X8} {run.Key + run.Value.Length - 1:X8}");
                            }
                        }
                        Transfer(runs);
                        break;
                    }
                case "write-file":
                    {
                        Program.TryParseNumber(operands[0], out uint address);
                        byte[] data = File.ReadAllBytes(operands[1]);
                        if (operands.Length == 3 && Program.TryParseNumber(operands[2], out uint count) && count < data.Length)
                        {
                            data = data.Take((int)count).ToArray();
                        }
                        Transfer(new List<KeyValuePair<uint, byte[]>> { new KeyValuePair<uint, byte[]>(address, data) });
                        break;
                    }
                case "jump-address":
                    Program.TryParseNumber(operands[0], out uint entry);
                    Program.Record($"NOTE jump-address {entry:X8}");
                    break;
            }
        }

        /// <summary>Writes the runs in 1 KB packets, printing the share sent after each.</summary>
        private static void Transfer(List<KeyValuePair<uint, byte[]>> runs)
        {
            const int packet = 1024;
            long total = runs.Sum(r => (long)r.Value.Length);
            long sent = 0;
            foreach (var run in runs)
            {
                for (int offset = 0; offset < run.Value.Length; offset += packet)
                {
                    int count = Math.Min(packet, run.Value.Length - offset);
                    Program.RecordWrite(run.Key + (uint)offset, run.Value.Skip(offset).Take(count));
                    sent += count;
                    Console.WriteLine($"Writing memory {sent * 100 / total}%");
                }
            }
            Console.WriteLine($"Wrote {total} of {total} bytes.");
        }
    }
}
