// Stands in for the NXP LPC2xxx / LPC43xx on-chip ISP bootloader (the text protocol FlashMe's
// Lpc2xxxIsp and Lpc43xxIsp speak): synchronisation, echo, part id, unlock, baud rate, UU-encoded RAM
// writes with block checksums, prepare, erase, copy RAM to flash and go. Not the real boot ROM.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Devices
{
    /// <summary>
    /// Options: sectors=&lt;flash device XML&gt; (required: the sector numbers P/E/C refer to);
    /// lpc43xx (P and E take a flash bank, bank 0 at 0x1A000000 and bank 1 at 0x1B000000 with the
    /// XML's sector layout); badsum=&lt;n,n..&gt; (the n-th block checksums of the session are
    /// answered RESEND even when they match); fail=&lt;letter&gt;:&lt;code&gt; (every command with that
    /// letter is answered with that return code and not carried out).
    /// </summary>
    public static class Lpc2xxxIspDevice
    {
        private const int CMD_SUCCESS = 0;
        private const int INVALID_COMMAND = 1;
        private const int PARAM_ERROR = 12;
        private const int SECTOR_NOT_PREPARED_FOR_WRITE_OPERATION = 9;
        private const int CMD_LOCKED = 15;
        private const int INVALID_CODE = 16;
        private const int LINES_PER_BLOCK = 20;

        private class State
        {
            public Channel Channel;
            public Recorder Recorder;
            public List<Tuple<uint, uint>> Sectors;
            public bool Lpc43xx;
            public HashSet<int> BadSums;
            public Dictionary<string, int> Failures;
            public bool Echo = true;
            public bool Unlocked;
            public int CheckSumCount;
            public HashSet<uint> Prepared = new HashSet<uint>();
            public Dictionary<uint, byte> Ram = new Dictionary<uint, byte>();
            /// <summary>A line read in data mode that was not data: the next command.</summary>
            public string Pending;
        }

        public static void Run(Channel channel, Recorder recorder, string[] options)
        {
            var state = new State
            {
                Channel = channel,
                Recorder = recorder,
                Sectors = DeviceFiles.ReadSectors(DeviceOptions.Get(options, "sectors")),
                Lpc43xx = DeviceOptions.Has(options, "lpc43xx"),
                BadSums = new HashSet<int>((DeviceOptions.Get(options, "badsum") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse)),
                Failures = options.Where(o => o.StartsWith("fail=")).Select(o => o.Substring(5).Split(':'))
                    .ToDictionary(f => f[0], f => int.Parse(f[1]))
            };

            Synchronize(state);
            while (true)
            {
                string line = state.Pending ?? channel.ReadLine();
                state.Pending = null;
                if (!Command(state, line)) return;
            }
        }

        /// <summary>"?" -> "Synchronized", "Synchronized" -> echo and OK, crystal frequency -> echo and OK.</summary>
        private static void Synchronize(State state)
        {
            bool synchronized = false;
            while (true)
            {
                string line = state.Channel.ReadLine();
                state.Recorder.Command(line);
                if (line == "?")
                {
                    state.Channel.WriteLine("Synchronized");
                    synchronized = false;
                }
                else if (line == "Synchronized" && !synchronized)
                {
                    state.Channel.WriteLine(line);
                    state.Channel.WriteLine("OK");
                    synchronized = true;
                }
                else if (synchronized && uint.TryParse(line, out _))
                {
                    state.Channel.WriteLine(line);
                    state.Channel.WriteLine("OK");
                    return;
                }
            }
        }

        /// <summary>Carries out one command line; false once the device has jumped to the program.</summary>
        private static bool Command(State state, string line)
        {
            Channel channel = state.Channel;
            state.Recorder.Command(line);
            if (state.Echo) channel.WriteLine(line);

            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return true;
            if (state.Failures.TryGetValue(words[0], out int failure))
            {
                Answer(state, failure);
                return true;
            }
            uint[] args;
            try
            {
                args = words.Skip(1).Where(w => w != "A" && w != "T").Select(uint.Parse).ToArray();
            }
            catch (FormatException)
            {
                Answer(state, PARAM_ERROR);
                return true;
            }

            int bankArgs = state.Lpc43xx ? 1 : 0;
            switch (words[0])
            {
                case "A" when args.Length == 1:
                    Answer(state, CMD_SUCCESS);
                    state.Echo = args[0] == 1;
                    break;
                case "J":
                    Answer(state, CMD_SUCCESS);
                    // Part id and a second word: LPC4357 (0xA001C830, 0) or LPC2468 (0x1500FF35, 0).
                    channel.WriteLine(state.Lpc43xx ? "2684520496" : "352386869");
                    channel.WriteLine("0");
                    break;
                case "U" when args.Length == 1:
                    state.Unlocked = args[0] == 23130;
                    Answer(state, state.Unlocked ? CMD_SUCCESS : INVALID_CODE);
                    break;
                case "B" when args.Length == 2:
                    Answer(state, CMD_SUCCESS);
                    break;
                case "W" when args.Length == 2:
                    Answer(state, CMD_SUCCESS);
                    ReceiveData(state, args[0], (int)args[1]);
                    break;
                case "P" when args.Length == 2 + bankArgs && args[0] <= args[1] && args[1] < state.Sectors.Count:
                    for (uint s = args[0]; s <= args[1]; s++) state.Prepared.Add(s);
                    Answer(state, CMD_SUCCESS);
                    break;
                case "E" when args.Length == 2 + bankArgs && args[0] <= args[1] && args[1] < state.Sectors.Count:
                    if (!Writable(state, Enumerable.Range((int)args[0], (int)(args[1] - args[0] + 1)).Select(s => (uint)s))) break;
                    uint bank = state.Lpc43xx ? args[2] : 0;
                    state.Recorder.Erase(SectorStart(state, bank, args[0]), SectorStart(state, bank, args[1]) + Size(state, args[1]) - 1);
                    Answer(state, CMD_SUCCESS);
                    break;
                case "C" when args.Length == 3:
                    Copy(state, args[0], args[1], (int)args[2]);
                    break;
                case "G" when args.Length == 1:
                    if (!state.Unlocked)
                    {
                        Answer(state, CMD_LOCKED);
                        break;
                    }
                    state.Recorder.Note($"GO {args[0]:X8} {words.Last()}");
                    return false;
                default:
                    Answer(state, words[0].Length == 1 && "ABCEGJPUW".Contains(words[0]) ? PARAM_ERROR : INVALID_COMMAND);
                    break;
            }
            return true;
        }

        private static void Answer(State state, int code) => state.Channel.WriteLine(code.ToString());

        /// <summary>Erase and copy need the unlock and every sector they touch prepared; they use up the preparation.</summary>
        private static bool Writable(State state, IEnumerable<uint> sectors)
        {
            if (!state.Unlocked)
            {
                Answer(state, CMD_LOCKED);
                return false;
            }
            bool prepared = sectors.All(state.Prepared.Contains);
            state.Prepared.Clear();
            if (!prepared) Answer(state, SECTOR_NOT_PREPARED_FOR_WRITE_OPERATION);
            return prepared;
        }

        /// <summary>Sector start; on LPC43xx the sector layout is placed at the bank's base address.</summary>
        private static uint SectorStart(State state, uint bank, uint sector)
        {
            uint start = state.Sectors[(int)sector].Item1;
            if (!state.Lpc43xx) return start;
            return (bank == 0 ? 0x1A000000u : 0x1B000000u) + start - state.Sectors[0].Item1;
        }

        private static uint Size(State state, uint sector) => state.Sectors[(int)sector].Item2 - state.Sectors[(int)sector].Item1 + 1;

        /// <summary>"C flash ram count": the RAM bytes become the flash contents.</summary>
        private static void Copy(State state, uint flashAddress, uint ramAddress, int count)
        {
            var sectors = new List<uint>();
            for (uint s = 0; s < state.Sectors.Count; s++)
            {
                for (uint bank = 0; bank <= (state.Lpc43xx ? 1u : 0u); bank++)
                {
                    uint start = SectorStart(state, bank, s);
                    if (start <= flashAddress + (uint)count - 1 && flashAddress <= start + Size(state, s) - 1) sectors.Add(s);
                }
            }
            if (sectors.Count == 0)
            {
                Answer(state, 3); // DST_ADDR_ERROR
                return;
            }
            if (!Writable(state, sectors)) return;
            var data = Enumerable.Range(0, count).Select(i => state.Ram.TryGetValue(ramAddress + (uint)i, out byte b) ? b : (byte)0).ToArray();
            state.Recorder.Write(flashAddress, data, 0, count);
            Answer(state, CMD_SUCCESS);
        }

        /// <summary>
        /// UU-encoded lines, 20 to a block; after each block (and the last line) the decimal sum of its
        /// bytes, answered OK (block kept) or RESEND (block dropped, sent again).
        /// </summary>
        private static void ReceiveData(State state, uint address, int count)
        {
            Channel channel = state.Channel;
            int received = 0;
            while (received < count)
            {
                var block = new List<byte>();
                for (int lines = 0; lines < LINES_PER_BLOCK && received + block.Count < count; lines++)
                {
                    string line = channel.ReadLine();
                    if (state.Echo) channel.WriteLine(line);
                    byte[] data = UUDecode(line);
                    if (data == null)
                    {
                        // Not a data line: the host gave up the write, so this is its next command.
                        state.Recorder.Note($"write to {address:X8} abandoned after {received} of {count} bytes");
                        state.Pending = line;
                        return;
                    }
                    block.AddRange(data);
                }
                string sumLine = channel.ReadLine();
                if (state.Echo) channel.WriteLine(sumLine);
                state.CheckSumCount++;
                bool match = int.TryParse(sumLine, out int sum) && sum == block.Sum(b => b) && !state.BadSums.Contains(state.CheckSumCount);
                if (!match)
                {
                    state.Recorder.Note($"block checksum {state.CheckSumCount} ({sumLine}) answered RESEND");
                    channel.WriteLine("RESEND");
                    continue;
                }
                byte[] bytes = block.Take(count - received).ToArray();
                for (int i = 0; i < bytes.Length; i++) state.Ram[address + (uint)(received + i)] = bytes[i];
                state.Recorder.Write(address + (uint)received, bytes, 0, bytes.Length);
                received += bytes.Length;
                channel.WriteLine("OK");
            }
        }

        /// <summary>One UU-encoded line (length character, then 4 characters per 3 bytes), or null if it is not one.</summary>
        private static byte[] UUDecode(string line)
        {
            if (line.Length == 0) return null;
            int length = Decode(line[0]);
            if (length < 1 || length > 45 || line.Length < 1 + (length + 2) / 3 * 4) return null;
            if (line.Skip(1).Take((length + 2) / 3 * 4).Any(c => c < ' ' || c > '`')) return null;
            var bytes = new List<byte>();
            for (int i = 1; bytes.Count < length; i += 4)
            {
                int group = Decode(line[i]) << 18 | Decode(line[i + 1]) << 12 | Decode(line[i + 2]) << 6 | Decode(line[i + 3]);
                bytes.Add((byte)(group >> 16));
                bytes.Add((byte)(group >> 8));
                bytes.Add((byte)group);
            }
            return bytes.Take(length).ToArray();
        }

        private static int Decode(char c) => c == '`' ? 0 : (c - ' ') & 0x3F;
    }
}
