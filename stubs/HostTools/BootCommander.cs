// Stands in for BootCommander.exe, the XCP flashing master: connects to the XCP-on-TCP server given
// by -a/-p (FlashMe's XCPSocketServer), sends the image's data as XCP frames, each request
// [4-byte counter][XCP frame], and fails when a reply is missing or not positive. Not the real tool.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;

namespace HostTools
{
    /// <summary>
    /// BootCommander -t=xcp_net [-t1=ms -t3=ms -t4=ms -t5=ms -t6=ms] -a=&lt;address&gt; -p=&lt;port&gt; &lt;image.hex&gt;.
    /// The XCP sequence: CONNECT, PROGRAM_START, per run of the image SET_MTA + PROGRAM_CLEAR then
    /// SET_MTA + PROGRAM packets, an empty PROGRAM to end, PROGRAM_RESET.
    /// </summary>
    public static class BootCommander
    {
        private const byte Positive = 0xFF;

        private static Socket socket;
        private static int counter;

        public static int Run(string[] args)
        {
            var options = args.Where(a => a.StartsWith("-") && a.Contains("="))
                .Select(a => a.Substring(1).Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1]);
            string[] files = args.Where(a => !a.StartsWith("-")).ToArray();
            if (args.Any(a => a.StartsWith("-") && !a.Contains("=")) || files.Length != 1)
            {
                return Fail("usage: BootCommander -t=xcp_net [-t1=ms ...] -a=<address> -p=<port> <image.hex>");
            }
            // Only the xcp_net transport is accepted here. The real tool also offers other
            // transports, such as serial, CAN and USB, and this stub reports those as unsupported.
            if (!options.TryGetValue("t", out string transport) || transport != "xcp_net")
            {
                return Fail("only the xcp_net transport is supported");
            }
            int Timeout(string key, int fallback) => options.TryGetValue(key, out string v) ? int.Parse(v) : fallback;
            int t1 = Timeout("t1", 1000), t3 = Timeout("t3", 2000), t4 = Timeout("t4", 10000);
            if (!options.TryGetValue("a", out string address) || !options.TryGetValue("p", out string port))
            {
                return Fail("-a=<address> and -p=<port> are required");
            }
            if (!File.Exists(files[0]))
            {
                return Fail("cannot open file " + files[0]);
            }
            List<KeyValuePair<uint, byte[]>> runs;
            try
            {
                runs = Program.ReadIntelHex(files[0]);
            }
            catch (FormatException e)
            {
                return Fail(e.Message);
            }
            Program.Record("CMD BootCommander " + string.Join(" ", args));

            Console.WriteLine("Opening firmware file " + files[0] + "...OK");
            Console.Write("Connecting to target bootloader...");
            try
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.Connect(address, int.Parse(port));
                byte[] reply = Exchange(new byte[] { 0xFF, 0x00 }, t1);
                int maxCto = reply.Length > 3 ? reply[3] : 8;
                Console.WriteLine("OK");
                // HOSTTOOL_FAIL=BootCommander makes this stub report a programming error right
                // after CONNECT, before any program command is sent; the real tool fails only on a
                // real error.
                if (Program.ShouldFail("BootCommander", null))
                {
                    return Fail("Programming data...ERROR");
                }

                reply = Exchange(new byte[] { 0xD2 }, t1);
                int maxCtoPgm = reply.Length > 3 ? reply[3] : maxCto;
                long total = runs.Sum(r => (long)r.Value.Length);
                long done = 0;
                foreach (var run in runs)
                {
                    Console.WriteLine($"Erasing {run.Value.Length} bytes starting at 0x{run.Key:X8}...OK");
                    Exchange(SetMta(run.Key), t1);
                    Exchange(new byte[] { 0xD1, 0x00, 0x00, 0x00 }.Concat(BitConverter.GetBytes((uint)run.Value.Length)).ToArray(), t4);
                    Exchange(SetMta(run.Key), t1);
                    int lastPercent = -1;
                    for (int offset = 0; offset < run.Value.Length; offset += maxCtoPgm - 2)
                    {
                        byte[] chunk = run.Value.Skip(offset).Take(maxCtoPgm - 2).ToArray();
                        Exchange(new byte[] { 0xD0, (byte)chunk.Length }.Concat(chunk).ToArray(), t3);
                        done += chunk.Length;
                        int percent = (int)(done * 100 / total);
                        if (percent != lastPercent)
                        {
                            Console.WriteLine($"Programming data... {percent}%");
                            lastPercent = percent;
                        }
                    }
                }
                Exchange(new byte[] { 0xD0, 0x00 }, t3);
                Exchange(new byte[] { 0xCF }, t1);
                Console.WriteLine("Finishing programming session...OK");
                return 0;
            }
            catch (Exception e) when (e is SocketException || e is IOException || e is InvalidDataException)
            {
                return Fail("ERROR: " + e.Message);
            }
            finally
            {
                socket?.Close();
            }
        }

        private static int Fail(string message)
        {
            Console.WriteLine(message);
            return 1;
        }

        private static byte[] SetMta(uint address) =>
            new byte[] { 0xF6, 0x00, 0x00, 0x00 }.Concat(BitConverter.GetBytes(address)).ToArray();

        /// <summary>Sends one frame behind the next counter value and returns the positive reply's XCP bytes.</summary>
        private static byte[] Exchange(byte[] frame, int timeoutMs)
        {
            counter++;
            socket.Send(BitConverter.GetBytes(counter).Concat(frame).ToArray());
            socket.ReceiveTimeout = timeoutMs;
            var buffer = new byte[1024];
            int received = socket.Receive(buffer);
            if (received < 5)
            {
                throw new InvalidDataException("no reply to XCP command 0x" + frame[0].ToString("X2"));
            }
            if (buffer[4] != Positive)
            {
                throw new InvalidDataException($"XCP command 0x{frame[0]:X2} answered 0x{buffer[4]:X2}" +
                    (received > 5 ? $" (error 0x{buffer[5]:X2})" : ""));
            }
            return buffer.Skip(4).Take(received - 4).ToArray();
        }
    }
}
