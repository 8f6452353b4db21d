using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FlashMe.Flash_programming
{
    /// <summary>
    /// The bytes of an image by address. Addresses without a byte are gaps.
    /// </summary>
    public class MemoryMap
    {
        private SortedDictionary<uint, byte> bytes = new SortedDictionary<uint, byte>();

        /// <summary>
        /// The addresses that hold a byte, in ascending order.
        /// </summary>
        public uint[] Addresses
        {
            get { return bytes.Keys.ToArray(); }
        }

        /// <summary>
        /// Throws KeyNotFoundException for an address without a byte.
        /// </summary>
        public byte Get(uint address)
        {
            return bytes[address];
        }

        public bool TryGet(uint address, out byte value)
        {
            return bytes.TryGetValue(address, out value);
        }

        /// <summary>
        /// Sets the byte at address, adding the address when it had none.
        /// </summary>
        public void Change(uint address, byte value)
        {
            bytes[address] = value;
        }

        /// <summary>
        /// The hex digits that follow the first ASCII "HASH:" in the image, read in address order;
        /// empty when the image has no such marker.
        /// </summary>
        public string GetGitHash()
        {
            string text = Encoding.ASCII.GetString(bytes.Values.ToArray());
            int start = text.IndexOf("HASH:", StringComparison.Ordinal);
            if (start < 0)
            {
                return "";
            }

            start += 5;
            int end = start;
            while (end < text.Length && Uri.IsHexDigit(text[end]))
            {
                end++;
            }

            return text.Substring(start, end - start);
        }
    }
}
