/*
 * Drives a bootloader device over a FlashNet link using text commands. Each method builds an ASCII
 * string of a command word followed by space-separated decimal arguments, usually ending in a
 * space. It wraps that string in a Packet with first argument 0, the stored distance and direction
 * Right, then calls Deliver. Except for Reset, it then takes one reply with Receive and checks
 * whether the reply decodes exactly to "OK". The flashNet and distance fields are set once in the
 * constructor and used by every call, and each call treats the next packet received as its own
 * reply.
 */
using System;
using System.Text;

namespace FlashMe.Flash_programming
{
    public class ElsalixBootLoader
    {
        /// <summary>
        /// The numeric value, not the name, goes on the wire: SetCommunicationMode(Line) sends "SCM
        /// 1 ".
        /// </summary>
        public enum CommunicationMode
        {
            Packet = 0,
            Line = 1
        }

        private FlashNet flashNet;
        /// <summary>
        /// Passed as the second Packet argument of every request this class sends.
        /// </summary>
        private byte distance;

        /// <summary>
        /// For portName "COM3" the request text is "CLOSEPORT COM3 ".
        /// </summary>
        public bool ClosePort(string portName)
        {
            string message = "CLOSEPORT " + portName + " ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, ASCIIEncoding.ASCII.GetBytes(message));
            flashNet.Deliver(packet);
            Packet result = flashNet.Receive();
            string resultMessage = ASCIIEncoding.ASCII.GetString(result.Content);
            // The string comparison is exact and ordinal, so a reply such as "OK " or "ok" yields
            // false.
            return resultMessage == "OK";
        }

        public bool SetCommunicationMode(CommunicationMode communicationMode)
        {
            string message = "SCM " + ((int)communicationMode).ToString() + " ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, ASCIIEncoding.ASCII.GetBytes(message));
            flashNet.Deliver(packet);
            Packet result = flashNet.Receive();
            string resultMessage = ASCIIEncoding.ASCII.GetString(result.Content);
            return resultMessage == "OK";
        }

        /// <summary>
        /// The path is sent as a plain decimal, so path 2 gives "SCP 2 " and a negative path keeps
        /// its minus sign.
        /// </summary>
        public bool SetCommunicationPath(int path)
        {
            string message = "SCP " + path.ToString() + " ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, ASCIIEncoding.ASCII.GetBytes(message));
            flashNet.Deliver(packet);
            Packet result = flashNet.Receive();
            string resultMessage = ASCIIEncoding.ASCII.GetString(result.Content);
            return resultMessage == "OK";
        }

        /// <summary>
        /// Returns the reply text as received, with no "OK" check, so an error reply from the
        /// device reaches the caller as if it were data.
        /// </summary>
        public string ReadLineFromNextDevice()
        {
            string message = "RLFND ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, ASCIIEncoding.ASCII.GetBytes(message));
            flashNet.Deliver(packet);
            Packet result = flashNet.Receive();
            string resultMessage = ASCIIEncoding.ASCII.GetString(result.Content);
            return resultMessage;
        }

        public bool WriteLineToNextDevice(string value)
        {
            // The caller's text is appended with no trailing space, unlike the other commands, so
            // "abc" goes out as "WLTND abc".
            string message = "WLTND " + value;
            Packet packet = new Packet(0, distance, Packet.Directions.Right, ASCIIEncoding.ASCII.GetBytes(message));
            flashNet.Deliver(packet);
            Packet result = flashNet.Receive();
            string resultMessage = ASCIIEncoding.ASCII.GetString(result.Content);
            return resultMessage == "OK";
        }

        public bool PutNextDeviceInBootMode()
        {
            string message = "PNDIBM ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, ASCIIEncoding.ASCII.GetBytes(message));
            flashNet.Deliver(packet);
            Packet result = flashNet.Receive();
            string resultMessage = ASCIIEncoding.ASCII.GetString(result.Content);
            return resultMessage == "OK";
        }

        /// <summary>
        /// Never calls Receive and returns true even if the device did nothing, so callers cannot
        /// detect a failed reset here.
        /// </summary>
        public bool Reset()
        {
            string message = "RESET ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, ASCIIEncoding.ASCII.GetBytes(message));
            flashNet.Deliver(packet);
            //For now no response to this message.
            return true;
        }

        /// <summary>
        /// For portName "COM1" and baud rate 115200 the request text is "SETBAUDRATE COM1 115200 ".
        /// </summary>
        public bool SetBaudRate(string portName, int baudRate)
        {
            string message = "SETBAUDRATE " + portName + " " + baudRate.ToString() + " ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, ASCIIEncoding.ASCII.GetBytes(message));
            flashNet.Deliver(packet);
            Packet result = flashNet.Receive();
            string resultMessage = ASCIIEncoding.ASCII.GetString(result.Content);
            return resultMessage == "OK";
        }

        public bool SetIapClock(int frequency)
        {
            string message = "SETIAPCLOCK " + frequency.ToString() + " ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, ASCIIEncoding.ASCII.GetBytes(message));
            flashNet.Deliver(packet);
            Packet result = flashNet.Receive();
            string resultMessage = ASCIIEncoding.ASCII.GetString(result.Content);
            return resultMessage == "OK";
        }

        /// <summary>
        /// For flashAddress 0, startSector 2 and endSector 5 the request text is "EF 0 2 5 "; no
        /// check is made that startSector is not above endSector.
        /// </summary>
        public bool EraseSectors(uint flashAddress, uint startSector, uint endSector)
        {
            string message = "EF " + flashAddress.ToString() + " " + startSector.ToString() + " " + endSector.ToString() + " ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, ASCIIEncoding.ASCII.GetBytes(message));
            flashNet.Deliver(packet);
            Packet result = flashNet.Receive();
            string resultMessage = ASCIIEncoding.ASCII.GetString(result.Content);
            return resultMessage == "OK";
        }

        public bool EraseExternalSectors(uint sectorAddress)
        {
            string message = "EES " + sectorAddress.ToString() + " ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, ASCIIEncoding.ASCII.GetBytes(message));
            flashNet.Deliver(packet);
            Packet result = flashNet.Receive();
            string resultMessage = ASCIIEncoding.ASCII.GetString(result.Content);
            return resultMessage == "OK";
        }

        public bool EraseExternalFlash()
        {
            string message = "EEF ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, ASCIIEncoding.ASCII.GetBytes(message));
            flashNet.Deliver(packet);
            Packet result = flashNet.Receive();
            string resultMessage = ASCIIEncoding.ASCII.GetString(result.Content);
            return resultMessage == "OK";
        }

        /// <summary>
        /// Same pattern as EraseExternalSectors, with only the command word "ESS" differing.
        /// </summary>
        public bool EraseSpifiSectors(uint sectorAddress)
        {
            string message = "ESS " + sectorAddress.ToString() + " ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, ASCIIEncoding.ASCII.GetBytes(message));
            flashNet.Deliver(packet);
            Packet result = flashNet.Receive();
            string resultMessage = ASCIIEncoding.ASCII.GetString(result.Content);
            return resultMessage == "OK";
        }

        public bool EraseSpifiFlash()
        {
            string message = "ESF ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, ASCIIEncoding.ASCII.GetBytes(message));
            flashNet.Deliver(packet);
            Packet result = flashNet.Receive();
            string resultMessage = ASCIIEncoding.ASCII.GetString(result.Content);
            return resultMessage == "OK";
        }

        public bool Go(uint address, Lpc2xxxIsp.ExecutionModes mode)
        {
            // The trailing space here and the leading space of the mode suffix both stay, so
            // address 4096 in Arm mode sends "GO 4096  A" with two spaces.
            string message = "GO " + address.ToString() + " ";
            // Any mode other than Arm, including values outside the enum, is sent as "T".
            if (mode == Lpc2xxxIsp.ExecutionModes.Arm)
                message += " A";
            else
                message += " T";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, ASCIIEncoding.ASCII.GetBytes(message));
            flashNet.Deliver(packet);
            Packet result = flashNet.Receive();
            string resultMessage = ASCIIEncoding.ASCII.GetString(result.Content);
            return resultMessage == "OK";
        }

        public bool WriteToFlash(uint address, uint sector, byte[] data)
        {
            // The header carries data.Length so the device knows how many bytes follow; a null
            // data array throws here, before anything is sent.
            string message = "WF " + address.ToString() + " " + sector.ToString() + " " + data.Length.ToString() + " ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, ASCIIEncoding.ASCII.GetBytes(message));
            flashNet.Deliver(packet);
            // The data packet is delivered right after the header without waiting for an answer,
            // so the single reply read below covers the whole write.
            packet = new Packet(0, distance, Packet.Directions.Right, data);
            flashNet.Deliver(packet);
            Packet result = flashNet.Receive();
            string resultMessage = ASCIIEncoding.ASCII.GetString(result.Content);
            return resultMessage == "OK";
        }

        public bool WriteToExternalFlash(uint address, byte[] data)
        {
            // Same two-packet sequence as WriteToFlash, but with no sector argument.
            string message = "WEF " + address.ToString() + " " + data.Length.ToString() + " ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, ASCIIEncoding.ASCII.GetBytes(message));
            flashNet.Deliver(packet);
            packet = new Packet(0, distance, Packet.Directions.Right, data);
            flashNet.Deliver(packet);
            Packet result = flashNet.Receive();
            string resultMessage = ASCIIEncoding.ASCII.GetString(result.Content);
            return resultMessage == "OK";
        }

        public bool WriteToSpifiFlash(uint address, byte[] data)
        {
            // Same two-packet sequence as WriteToExternalFlash, with only the command word "WSF"
            // differing.
            string message = "WSF " + address.ToString() + " " + data.Length.ToString() + " ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, ASCIIEncoding.ASCII.GetBytes(message));
            flashNet.Deliver(packet);
            packet = new Packet(0, distance, Packet.Directions.Right, data);
            flashNet.Deliver(packet);
            Packet result = flashNet.Receive();
            string resultMessage = ASCIIEncoding.ASCII.GetString(result.Content);
            return resultMessage == "OK";
        }

        public bool WriteToRAM(uint address, byte[] data)
        {
            string message = "WR " + address.ToString() + " " + data.Length.ToString() + " ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, ASCIIEncoding.ASCII.GetBytes(message));
            flashNet.Deliver(packet);
            Packet result = flashNet.Receive();
            string resultMessage = ASCIIEncoding.ASCII.GetString(result.Content);
            // Unlike the flash writes, the RAM write waits for the header's "OK" before sending
            // any data; if the header is rejected, the method returns false and the data is never
            // sent.
            if (resultMessage != "OK") return false;
            packet = new Packet(0, distance, Packet.Directions.Right, data);
            flashNet.Deliver(packet);
            // A second reply acknowledges the data itself, so a successful RAM write takes two
            // round trips.
            result = flashNet.Receive();
            resultMessage = ASCIIEncoding.ASCII.GetString(result.Content);
            return resultMessage == "OK";
        }

        public ushort CalculateCheckSum(uint startAddress, uint endAddress)
        {
            // For startAddress 0 and endAddress 1023 the request text is "CS 0 1023 ".
            string message = "CS " + startAddress.ToString() + " " + endAddress.ToString() + " ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, ASCIIEncoding.ASCII.GetBytes(message));
            flashNet.Deliver(packet);
            Packet result = flashNet.Receive();
            // The first two reply bytes are read as a ushort in the machine's byte order, so on a
            // little-endian host the bytes 0x34, 0x12 give 0x1234. A reply shorter than two bytes
            // makes BitConverter throw, and an "OK" or error text would be read as a number.
            return BitConverter.ToUInt16(result.Content, 0);
        }

        /// <summary>
        /// No argument checks are made; a null flashNet only fails on the first command call.
        /// </summary>
        public ElsalixBootLoader(FlashNet flashNet, byte distance)
        {
            this.flashNet = flashNet;
            this.distance = distance;
        }
    }
}
