/*
 * Converts bytes to uuencoded text lines: three bytes become four 6-bit values, each shifted to a
 * printable character, and each line starts with a character giving its byte count. Encode splits
 * the input into lines of at most 45 bytes and pads the last group with zeros. EncodeByte and
 * DecodeByte map single characters in each direction.
 */
using System.Collections.Generic;
using System.Text;

namespace FlashMe.Flash_programming
{
    public static class UUCode
    {
        public const int MAX_LINE_LENGTH = 45;

        /// <summary>
        /// Adds 32 to a 6-bit value, except for 0, which becomes a backtick; 1..63 become '!'..'_'.
        /// </summary>
        public static char EncodeByte(byte input)
        {
            if (input == 0)
            {
                return '`';
            }
            else
            {
                return (char)(input + ' ');
            }
        }

        /// <summary>
        /// Reverses EncodeByte: a backtick gives 0 and other characters have 32 subtracted, so a
        /// space also gives 0.
        /// </summary>
        public static byte DecodeByte(char input)
        {
            if (input == '`')
            {
                return 0;
            }
            else
            {
                return (byte)(input - ' ');
            }
        }

        /// <summary>
        /// Example: 0x43, 0x61, 0x74 split into 16, 54, 5, 52 and encode as "0V%T".
        /// </summary>
        public static string EncodeGroup(byte value0, byte value1, byte value2)
        {
            char character0 = EncodeByte((byte)((value0 & 0xFC) >> 2));
            char character1 = EncodeByte((byte)(((value0 & 0x03) << 4) + ((value1 & 0xF0) >> 4)));
            char character2 = EncodeByte((byte)(((value1 & 0x0F) << 2) + ((value2 & 0xC0) >> 6)));
            char character3 = EncodeByte((byte)(value2 & 0x3F));
            return character0.ToString() + character1.ToString() + character2.ToString() + character3.ToString();
        }

        public static string[] Encode(byte[] buffer, int offset, int count, int maxLineLenght)
        {
            // Requests above 45 are cut to 45, so a line's length character is never past 'M'.
            if (maxLineLenght > MAX_LINE_LENGTH)
            {
                maxLineLenght = MAX_LINE_LENGTH;
            }

            List<string> lines = new List<string>();
            int bufferIterator = offset;
            int lineLength = 0;
            while (bufferIterator < offset + count)
            {
                // Form a line
                StringBuilder line = new StringBuilder();

                // Decide line length
                if (offset + count < bufferIterator + maxLineLenght)
                {
                    lineLength = (offset + count) - bufferIterator;
                }
                else
                {
                    lineLength = maxLineLenght;
                }

                // Write line length
                line.Append(EncodeByte((byte)lineLength));

                // Encode line
                for (int j = bufferIterator; j < bufferIterator + lineLength; j += 3)
                {
                    // Continue encoding if numberOfByteLeft is equal or bigger than 3. Otherwise make sure not to overwrite data out of the range.
                    if (j + 3 > bufferIterator + lineLength)
                    {
                        // Pading
                        if (j + 3 - (bufferIterator + lineLength) == 2)
                        {
                            // Two of the three slots lie past the line end, so one real byte is
                            // encoded; the branch below handles two. For example, 50 bytes give a
                            // 45-byte line starting 'M' and a 5-byte line starting '%', whose last
                            // group holds two real bytes and a zero.
                            line.Append(EncodeGroup(buffer[j], 0, 0));
                        }
                        else
                        {
                            line.Append(EncodeGroup(buffer[j], buffer[j + 1], 0));
                        }
                    }
                    else
                    {
                        line.Append(EncodeGroup(buffer[j], buffer[j + 1], buffer[j + 2]));
                    }
                }

                lines.Add(line.ToString());
                bufferIterator += lineLength;
            }

            return lines.ToArray();
        }
    }
}
