using System.Collections.Generic;
using System.Globalization;

namespace FlashMe.Tests.Harness
{
    public static class Records
    {
        /// <summary>
        /// The bytes of the WRITE lines of a record (CMD/WRITE/ERASE/NOTE lines) that follow a CMD
        /// line starting with commandPrefix, up to the next CMD line; later lines win.
        /// </summary>
        public static Dictionary<uint, byte> WrittenAfter(string[] lines, string commandPrefix)
        {
            var memory = new Dictionary<uint, byte>();
            bool inside = false;
            foreach (string line in lines)
            {
                if (line.StartsWith("CMD "))
                    inside = line.StartsWith(commandPrefix);
                else if (inside && line.StartsWith("WRITE "))
                {
                    string[] words = line.Split(' ');
                    uint address = uint.Parse(words[1], NumberStyles.HexNumber);
                    for (int i = 0; i < words[2].Length / 2; i++)
                        memory[address + (uint)i] = byte.Parse(words[2].Substring(2 * i, 2), NumberStyles.HexNumber);
                }
            }
            return memory;
        }
    }
}
