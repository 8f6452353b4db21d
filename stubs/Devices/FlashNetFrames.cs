// Stands in for the framing layer of the relay bootloader (FlashNet): reads the host's frames off the
// serial line and sends the relay's replies back. Not the real firmware.
using System;
using System.Text;

namespace Devices
{
    /// <summary>
    /// One frame as it travels: source and destination distance, direction byte, content.
    /// </summary>
    public class FlashNetFrame
    {
        public byte Source;
        public byte Destination;
        public byte Direction;
        public byte[] Content;

        public string Text => Encoding.ASCII.GetString(Content);
    }

    /// <summary>
    /// Frames are [src][dst][dir][lenLo][lenHi][content][sumLo][sumHi]; the sum adds the three
    /// header bytes, the length's value and every content byte, modulo 65536.
    /// </summary>
    public class FlashNetFrames
    {
        private readonly Channel channel;

        public FlashNetFrames(Channel channel)
        {
            this.channel = channel;
        }

        private static ushort CheckSum(byte source, byte destination, byte direction, byte[] content)
        {
            ushort sum = (ushort)(source + destination + direction + content.Length);
            foreach (byte b in content)
            {
                sum += b;
            }
            return sum;
        }

        /// <summary>The next frame, or null when its checksum does not match (the frame is dropped).</summary>
        public FlashNetFrame Receive()
        {
            var frame = new FlashNetFrame();
            frame.Source = (byte)channel.ReadByte();
            frame.Destination = (byte)channel.ReadByte();
            frame.Direction = (byte)channel.ReadByte();
            int length = channel.ReadByte() | (channel.ReadByte() << 8);
            frame.Content = channel.ReadBytes(length);
            int sum = channel.ReadByte() | (channel.ReadByte() << 8);
            if (sum != CheckSum(frame.Source, frame.Destination, frame.Direction, frame.Content))
            {
                return null;
            }
            return frame;
        }

        /// <summary>
        /// A reply from the node at the given distance towards the host. The host adds one to the
        /// source and takes one from the destination, so it reads this as node distance to node 0.
        /// </summary>
        public void Send(int distance, byte[] content)
        {
            byte source = (byte)(distance - 1);
            byte destination = 1;
            byte direction = 0;
            ushort sum = CheckSum(source, destination, direction, content);
            var frame = new byte[5 + content.Length + 2];
            frame[0] = source;
            frame[1] = destination;
            frame[2] = direction;
            frame[3] = (byte)content.Length;
            frame[4] = (byte)(content.Length >> 8);
            Array.Copy(content, 0, frame, 5, content.Length);
            frame[5 + content.Length] = (byte)sum;
            frame[6 + content.Length] = (byte)(sum >> 8);
            channel.Write(frame);
        }

        public void Send(int distance, string text) => Send(distance, Encoding.ASCII.GetBytes(text));
    }
}
