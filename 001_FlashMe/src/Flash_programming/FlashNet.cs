/*
 * Frames packets over a serial port. Deliver writes a five-byte header, then the content, then a
 * 16-bit checksum. Receive reads the same layout byte by byte, checks the checksum and builds a
 * Packet. Both sides share CalculateCheckSum, so the header and checksum layouts must change
 * together. A received Packet carries shifted distances and a decoded direction, not the raw wire
 * bytes.
 */
using System;
using System.IO.Ports;
using System.Text;

namespace FlashMe.Flash_programming
{
    public class FlashNet
    {
        public class CheckSumException : Exception
        {
            public override string Message
            {
                get
                {
                    return "Packet checksum error!";
                }
            }
        }

        private SerialPort serialPort;

        /// <summary>
        /// Sums the three header bytes, the content length as a number and every content byte into
        /// a UInt16, wrapping modulo 65536. For example, 1, 2, 0 with content {0x10, 0x20} gives
        /// 1+2+0+2+16+32 = 53.
        /// </summary>
        private UInt16 CalculateCheckSum(byte sourceDistance, byte destinationDistance, byte direction, byte[] content)
        {
            UInt16 checkSum = (UInt16)(sourceDistance + destinationDistance + direction + (UInt16)(content.Length));
            for (int i = 0; i < content.Length; i++)
            {
                checkSum += content[i];
            }
            return checkSum;
        }

        public void Deliver(Packet packet)
        {
            byte direction;
            if (packet.Direction == Packet.Directions.Right)
            {
                direction = 0;
            }
            else
            {
                direction = 1;
            }
            // The content length goes out as two bytes from BitConverter, low byte first on
            // little-endian hosts.
            byte[] array = { packet.SourceDistance, packet.DestinationDistance, direction, BitConverter.GetBytes((UInt16)(packet.Content.Length))[0], BitConverter.GetBytes((UInt16)(packet.Content.Length))[1] };
            serialPort.Write(array, 0, array.Length);
            serialPort.Write(packet.Content, 0, packet.Content.Length);
            // The checksum goes last in the same byte order; Receive recomputes it over what it
            // read and throws CheckSumException on a mismatch.
            array = new byte[] { BitConverter.GetBytes(CalculateCheckSum(packet.SourceDistance, packet.DestinationDistance, direction, packet.Content))[0], BitConverter.GetBytes(CalculateCheckSum(packet.SourceDistance, packet.DestinationDistance, direction, packet.Content))[1] };
            serialPort.Write(array, 0, array.Length);
        }

        public Packet Receive()
        {
            byte sourceDistance = (byte)serialPort.ReadByte();
            byte destinationDistance = (byte)serialPort.ReadByte();
            byte direction = (byte)serialPort.ReadByte();
            byte[] array = new byte[2];
            array[0] = (byte)serialPort.ReadByte();
            array[1] = (byte)serialPort.ReadByte();
            UInt16 length = BitConverter.ToUInt16(array, 0);
            // A length of 0 gives an empty buffer, so nothing is read between the header and the
            // checksum.
            byte[] buffer = new byte[length];
            for (int i = 0; i < length; i++)
            {
                buffer[i] = (byte)serialPort.ReadByte();
            }
            array[0] = (byte)serialPort.ReadByte();
            array[1] = (byte)serialPort.ReadByte();
            UInt16 checkSum = BitConverter.ToUInt16(array, 0);
            if (CalculateCheckSum(sourceDistance, destinationDistance, direction, buffer) != checkSum)
            {
                throw new CheckSumException();
            }


            //This is to invert the source and target distance when receiving a packet since target and pc has inverted distance convention
            byte receivedSourceDistance = (byte)(sourceDistance + 1);
            

            // The byte cast wraps, so destination 0 becomes 255, just as source 255 becomes 0
            // above.
            byte receivedDestinationDistance = (byte)(destinationDistance - 1);


            byte receivedDirection;
            // A wire value of 0 maps to Left and any other value to Right, which is
            // the opposite of what Deliver sends.
            if (direction == 0)
            {
                receivedDirection = (int)Packet.Directions.Left;
            }
            else
            {
                receivedDirection = (int)Packet.Directions.Right;
            }

            return new Packet(receivedSourceDistance, receivedDestinationDistance, (Packet.Directions)receivedDirection, buffer);
        }

        public FlashNet(SerialPort serialPort)
        {
            this.serialPort = serialPort;
        }
    }
}
