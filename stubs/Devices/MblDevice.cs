// Stands in for the relay bootloader chain (MBL): one or more relay nodes reached through FlashNet
// frames on the serial line, the last of which programs its own memories (flash, external flash,
// SPIFI, RAM, an ESP32 beside it) or pipes lines and bytes to the device behind it (an LPC or STM32
// ISP on its UART, an XCP target on its CAN side). Not the real firmware.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Devices
{
    /// <summary>
    /// Options: nodes=&lt;n&gt; (relays in the chain, default 1); protocol=, hw=, wbm=, cpuid=, hash=
    /// (the CHKVER reply fields, default 4, 1, 1, LPC43xx and empty); id= (the CHKID reply, default
    /// 1); sectors=&lt;flash device XML&gt; (the sectors the erase commands name; without it they are
    /// refused); next=&lt;Protocol&gt; (the device behind the last relay: a Devices protocol run on an
    /// in-memory link, e.g. Lpc2xxxIsp or Stm32Isp, or Xcp for the XCP target on CAN). Options after
    /// "--" go to that device.
    /// </summary>
    public static class MblDevice
    {
        public static void Run(Channel channel, Recorder recorder, string[] options)
        {
            int separator = Array.IndexOf(options, "--");
            string[] own = separator < 0 ? options : options.Take(separator).ToArray();
            string[] nextOptions = separator < 0 ? new string[0] : options.Skip(separator + 1).ToArray();
            string Setting(string key, string fallback) => DeviceOptions.Get(own, key) ?? fallback;

            var frames = new FlashNetFrames(channel);
            string version = string.Join(";", Setting("protocol", "4"), Setting("hw", "1"), "WBM:" + Setting("wbm", "1"),
                "", "", "CPUID:" + Setting("cpuid", "LPC43xx"), "HASH:" + Setting("hash", ""));
            string sectorsFile = DeviceOptions.Get(own, "sectors");
            var sectors = sectorsFile == null ? new List<Tuple<uint, uint>>() : DeviceFiles.ReadSectors(sectorsFile);
            int count = int.Parse(Setting("nodes", "1"));
            var nodes = new MblNode[count];
            for (int i = 0; i < count; i++)
            {
                nodes[i] = new MblNode(i + 1, frames, recorder, version, Setting("id", "1"), sectors);
            }
            string next = DeviceOptions.Get(own, "next");
            if (next != null)
            {
                nodes[count - 1].Attach(next, nextOptions);
            }

            while (true)
            {
                var frame = frames.Receive();
                if (frame == null)
                {
                    recorder.Note("frame checksum error, dropped");
                }
                else if (frame.Destination < 1 || frame.Destination > count)
                {
                    recorder.Note("no relay at distance " + frame.Destination);
                }
                else
                {
                    nodes[frame.Destination - 1].Handle(frame);
                }
            }
        }
    }

    /// <summary>One relay: its command set, its memories and, on the last one, the device behind it.</summary>
    public class MblNode
    {
        private const int LineTimeoutMs = 5000;
        private const int ByteGapMs = 10;

        private readonly int distance;
        private readonly FlashNetFrames frames;
        private readonly Recorder recorder;
        private readonly string version;
        private readonly string id;
        private readonly List<Tuple<uint, uint>> sectors;

        private readonly Dictionary<uint, byte> flash = new Dictionary<uint, byte>();
        private readonly Dictionary<uint, byte> externalFlash = new Dictionary<uint, byte>();
        private readonly Dictionary<uint, byte> spifiFlash = new Dictionary<uint, byte>();
        private readonly Dictionary<uint, byte> ram = new Dictionary<uint, byte>();

        private bool lineMode;
        private PipeChannel uart;
        private XcpTarget can;
        private readonly Queue<byte[]> canReplies = new Queue<byte[]>();

        private bool esp32Connected;
        private uint esp32Address;
        private uint esp32Length;
        private uint esp32BlockLength;
        private uint esp32Written;

        public MblNode(int distance, FlashNetFrames frames, Recorder recorder, string version, string id, List<Tuple<uint, uint>> sectors)
        {
            this.distance = distance;
            this.frames = frames;
            this.recorder = recorder;
            this.version = version;
            this.id = id;
            this.sectors = sectors;
        }

        /// <summary>Puts a device behind this relay: the XCP target on CAN, or a Devices protocol on the UART.</summary>
        public void Attach(string protocol, string[] options)
        {
            if (protocol == "Xcp")
            {
                can = new XcpTarget(recorder);
                return;
            }
            var run = typeof(MblNode).Assembly.GetType("Devices." + protocol + "Device")?
                .GetMethod("Run", BindingFlags.Public | BindingFlags.Static);
            if (run == null)
            {
                throw new ArgumentException("unknown device behind the relay: " + protocol);
            }
            PipeChannel.CreatePair(out uart, out PipeChannel deviceEnd);
            new Thread(() =>
            {
                try
                {
                    run.Invoke(null, new object[] { deviceEnd, recorder, options });
                }
                catch (TargetInvocationException e) when (e.InnerException is ChannelClosedException)
                {
                }
            }) { IsBackground = true }.Start();
        }

        private void Reply(string text) => frames.Send(distance, text);

        private void Reply(bool ok) => Reply(ok ? "OK" : "NOK");

        /// <summary>The data frame that follows a write command; it must be addressed to this relay.</summary>
        private byte[] ReceiveData()
        {
            var frame = frames.Receive();
            if (frame == null || frame.Destination != distance)
            {
                return null;
            }
            return frame.Content;
        }

        public void Handle(FlashNetFrame frame)
        {
            string text = frame.Text;
            string[] args = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string command = args.Length > 0 ? args[0] : "";

            // The pipes carry the device's own traffic, which that device records itself.
            switch (command)
            {
                case "WLTND":
                    if (lineMode && uart != null)
                    {
                        uart.WriteLine(text.Substring("WLTND ".Length));
                    }
                    Reply(lineMode && uart != null);
                    return;
                case "RLFND":
                    Reply(lineMode && uart != null ? uart.ReadLine(LineTimeoutMs) ?? "" : "");
                    return;
                case "WBATND":
                    WriteToNextDevice(args.Length > 1 && args[1] == "2");
                    return;
                case "RBAFND":
                    ReadFromNextDevice(int.Parse(args[1]), args.Length > 2 && args[2] == "2");
                    return;
            }

            recorder.Command("@" + distance + " " + text.TrimEnd());
            switch (command)
            {
                case "SCP":
                case "SETIAPCLOCK":
                    Reply(args.Length == 2 && args[1].All(char.IsDigit));
                    break;
                case "SETBAUDRATE":
                    Reply(args.Length == 3 && (args[1] == "COM1" || args[1] == "COM2") && args[2].All(char.IsDigit));
                    break;
                case "SETUART":
                    Reply(args.Length == 5 && (args[1] == "COM1" || args[1] == "COM2") && args[2].All(char.IsDigit)
                        && "neo".Contains(args[3]) && (args[4] == "1" || args[4] == "2"));
                    break;
                case "CLOSEPORT":
                    Reply(args.Length == 2);
                    break;
                case "SCM":
                    lineMode = args.Length == 2 && args[1] == "1";
                    Reply(args.Length == 2 && (args[1] == "0" || args[1] == "1"));
                    break;
                case "PNDIBM":
                    Reply(uart != null || can != null);
                    break;
                case "CHKVER":
                    Reply(version);
                    break;
                case "CHKID":
                    Reply(id);
                    break;
                case "EF":
                    {
                        int first = int.Parse(args[2]);
                        int last = int.Parse(args[3]);
                        bool ok = first <= last && last < sectors.Count;
                        if (ok)
                        {
                            Erase(flash, sectors[first].Item1, sectors[last].Item2);
                        }
                        Reply(ok);
                        break;
                    }
                case "EES":
                    Reply(EraseSector(externalFlash, uint.Parse(args[1])));
                    break;
                case "ESS":
                    Reply(EraseSector(spifiFlash, uint.Parse(args[1])));
                    break;
                case "EEF":
                    externalFlash.Clear();
                    recorder.Note("external flash erased");
                    Reply(true);
                    break;
                case "ESF":
                    spifiFlash.Clear();
                    recorder.Note("SPIFI flash erased");
                    Reply(true);
                    break;
                case "WF":
                    Write(flash, uint.Parse(args[1]), int.Parse(args[3]));
                    break;
                case "WEF":
                    Write(externalFlash, uint.Parse(args[1]), int.Parse(args[2]));
                    break;
                case "WSF":
                    Write(spifiFlash, uint.Parse(args[1]), int.Parse(args[2]));
                    break;
                case "WR":
                    Write(ram, uint.Parse(args[1]), int.Parse(args[2]));
                    break;
                case "CS":
                    {
                        ushort crc = CheckSum(uint.Parse(args[1]), uint.Parse(args[2]));
                        frames.Send(distance, new[] { (byte)crc, (byte)(crc >> 8) });
                        break;
                    }
                case "GO":
                    recorder.Note("GO " + uint.Parse(args[1]).ToString("X8") + " " + args[2]);
                    Reply(args[2] == "A" || args[2] == "T");
                    break;
                case "RESET":
                    // The relay restarts and does not answer.
                    lineMode = false;
                    esp32Connected = false;
                    ram.Clear();
                    recorder.Note("RESET");
                    break;
                case "ESP32CONNECT":
                    esp32Connected = true;
                    Reply(true);
                    break;
                case "ESP32SETBR":
                    Reply(esp32Connected && args.Length == 2 && args[1].All(char.IsDigit));
                    break;
                case "ESP32SETIMG":
                    esp32Address = uint.Parse(args[1]);
                    esp32Length = uint.Parse(args[2]);
                    esp32BlockLength = uint.Parse(args[3]);
                    esp32Written = 0;
                    Reply(esp32Connected);
                    break;
                case "ESP32WF":
                    {
                        byte[] data = ReceiveData();
                        bool ok = esp32Connected && data != null && data.Length == int.Parse(args[1])
                            && data.Length <= esp32BlockLength && esp32Written + data.Length <= esp32Length;
                        if (ok)
                        {
                            recorder.Write(esp32Address + esp32Written, data, 0, data.Length);
                            esp32Written += (uint)data.Length;
                        }
                        Reply(ok);
                        break;
                    }
                case "ESP32VF":
                    Reply(esp32Connected && esp32Written == esp32Length);
                    break;
                case "ESP32RST":
                    recorder.Note("ESP32 reset");
                    esp32Connected = false;
                    Reply(true);
                    break;
                default:
                    Reply("UNKNOWN");
                    break;
            }
        }

        private void Erase(Dictionary<uint, byte> memory, uint start, uint end)
        {
            foreach (uint address in memory.Keys.Where(a => a >= start && a <= end).ToList())
            {
                memory.Remove(address);
            }
            recorder.Erase(start, end);
        }

        /// <summary>Erases the sector that starts at the address; false when no sector starts there.</summary>
        private bool EraseSector(Dictionary<uint, byte> memory, uint address)
        {
            var sector = sectors.FirstOrDefault(s => s.Item1 == address);
            if (sector != null)
            {
                Erase(memory, sector.Item1, sector.Item2);
            }
            return sector != null;
        }

        private void Write(Dictionary<uint, byte> memory, uint address, int length)
        {
            byte[] data = ReceiveData();
            if (data == null || data.Length != length)
            {
                Reply(false);
                return;
            }
            for (int i = 0; i < data.Length; i++)
            {
                memory[address + (uint)i] = data[i];
            }
            recorder.Write(address, data, 0, data.Length);
            Reply(true);
        }

        /// <summary>CRC-16/X-25 over start..end inclusive; bytes never written or erased read as 0xFF.</summary>
        private ushort CheckSum(uint start, uint end)
        {
            var data = new byte[end - start + 1];
            for (uint i = 0; i < data.Length; i++)
            {
                uint a = start + i;
                data[i] = flash.TryGetValue(a, out byte b) || spifiFlash.TryGetValue(a, out b)
                    || externalFlash.TryGetValue(a, out b) || ram.TryGetValue(a, out b) ? b : (byte)0xFF;
            }
            return DeviceFiles.Crc16X25(data, 0, data.Length);
        }

        private void WriteToNextDevice(bool toCan)
        {
            byte[] data = ReceiveData();
            if (!lineMode || data == null || (toCan ? can == null : uart == null))
            {
                Reply(false);
                return;
            }
            if (toCan)
            {
                byte[] answer = can.Answer(data);
                if (answer != null)
                {
                    canReplies.Enqueue(answer);
                }
            }
            else
            {
                uart.Write(data);
            }
            Reply(true);
        }

        /// <summary>
        /// "OK" and then a data frame with what arrived: the next CAN reply, or the UART bytes from
        /// the first one (waited for up to timeoutMs) until the line goes quiet.
        /// </summary>
        private void ReadFromNextDevice(int timeoutMs, bool fromCan)
        {
            byte[] data = null;
            if (lineMode && fromCan && can != null && canReplies.Count > 0)
            {
                data = canReplies.Dequeue();
            }
            else if (lineMode && !fromCan && uart != null)
            {
                int b = uart.ReadByte(timeoutMs);
                if (b >= 0)
                {
                    var bytes = new List<byte> { (byte)b };
                    while ((b = uart.ReadByte(ByteGapMs)) >= 0)
                    {
                        bytes.Add((byte)b);
                    }
                    data = bytes.ToArray();
                }
            }
            if (data == null)
            {
                Reply("TIMEOUT");
                return;
            }
            Reply(true);
            frames.Send(distance, data);
        }
    }
}
