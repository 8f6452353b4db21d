/*
 * Sends text commands to a boot loader device reached through FlashNet and interprets its replies.
 * Every command is ASCII text wrapped in a Packet addressed from distance 0 to this device's
 * distance, in the Right direction. Commands that carry bytes send a second Packet with the raw
 * data immediately after the text. Most methods then receive one Packet and return true only when
 * its text is exactly "OK"; the query methods return the reply text or bytes instead. Each
 * exchange takes the next received packet as the answer to the command just sent, so calls must
 * run one at a time.
 */
using System;
using System.Text;

namespace FlashMe.Flash_programming
{
    public class MBL
    {
        public enum CommunicationMode { Packet, Line }

        private static NLog.Logger logger = NLog.LogManager.GetLogger("MBL");

        FlashNet flashNet;
        /// <summary>
        /// The destination distance placed in every packet this class builds; the source distance
        /// is always 0.
        /// </summary>
        byte distance;

        /// <summary>
        /// Sends "CLOSEPORT name "; for example, port COM3 gives "CLOSEPORT COM3 ". Any reply other
        /// than exactly "OK", including "OK" with extra characters, returns false.
        /// </summary>
        public bool ClosePort(string portName)
        {
            string cmd = "CLOSEPORT " + portName + " ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            flashNet.Deliver(packet);
            logger.Info("Writing: " + cmd + ".");
            packet = flashNet.Receive();
            string response = Encoding.ASCII.GetString(packet.Content);
            logger.Info("Got response: " + response);

            if (response != "OK") return false;
            else return true;
        }

        public bool SetCommunicationMode(CommunicationMode communicationMode)
        {
            // Sends the enum's integer value, 0 for Packet and 1 for Line; for example, Line gives
            // "SCM 1 ".
            string cmd = "SCM " + ((int)communicationMode).ToString() + " ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            flashNet.Deliver(packet);
            logger.Info("Writing: " + cmd + ".");
            packet = flashNet.Receive();
            string response = Encoding.ASCII.GetString(packet.Content);
            logger.Info("Got response: " + response);

            if (response != "OK") return false;
            else return true;
        }

        /// <summary>
        /// Sends "SCP path "; this method logs before delivering the packet, which only changes the
        /// order of log lines.
        /// </summary>
        public bool SetCommunicationPath(int path)
        {
            string cmd = "SCP " + path.ToString() + " ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            logger.Info("Writing: " + cmd + ".");
            flashNet.Deliver(packet);
            packet = flashNet.Receive();
            string response = Encoding.ASCII.GetString(packet.Content);
            logger.Info("Got response: " + response);

            if (response != "OK") return false;
            else return true;
        }

        /// <summary>
        /// Whatever text comes back is returned as is, with no "OK" check and no logging.
        /// </summary>
        public string ReadLineFromNextDevice()
        {
            string cmd = "RLFND ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            flashNet.Deliver(packet);
            
            packet = flashNet.Receive();
            return Encoding.ASCII.GetString(packet.Content);
        }

        public bool WriteLineToNextDevice(string value)
        {
            // The value is appended with no trailing space, so the device receives exactly "WLTND
            // " followed by the caller's text.
            string cmd = "WLTND " + value;
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            flashNet.Deliver(packet);
            
            packet = flashNet.Receive();
            string response = Encoding.ASCII.GetString(packet.Content);

            if (response != "OK") return false;
            else return true;
        }

        /// <summary>
        /// Appends the direction's integer only when the direction is not Right; a 500 ms timeout
        /// gives "RBAFND 500 2 " for RightCAN and "RBAFND 500 " for Right. Two packets are then
        /// received: a status that must be "OK", then the data.
        /// </summary>
        public byte[] ReadDataFromNextDevice(int timeoutInMs, Packet.Directions rightDeviceIdx)
        {
            string cmd = "RBAFND " + timeoutInMs.ToString() + " ";
            if (rightDeviceIdx != Packet.Directions.Right)
            {
                cmd += ((int)rightDeviceIdx).ToString() + " ";
            }
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            flashNet.Deliver(packet);

            packet = flashNet.Receive();
            string response = Encoding.ASCII.GetString(packet.Content);

            if (response != "OK")
            {
                logger.Info("Got response: " + response);
                // A non-OK status throws instead of returning, and in that case the data packet is
                // not read.
                throw new Exception("Timeout reading data!");
            }

            packet = flashNet.Receive();
            return packet.Content;
        }

        /// <summary>
        /// Follows the same direction rule as the read; the command packet and the data packet are
        /// both delivered before the single status reply is read.
        /// </summary>
        public bool WriteDataToNextDevice(byte[] data, Packet.Directions rightDeviceIdx)
        {
            string cmd = "WBATND ";
            if (rightDeviceIdx != Packet.Directions.Right)
            {
                cmd += ((int)rightDeviceIdx).ToString() + " ";
            }
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            flashNet.Deliver(packet);

            packet = new Packet(0, distance, Packet.Directions.Right, data);
            flashNet.Deliver(packet);

            packet = flashNet.Receive();
            string response = Encoding.ASCII.GetString(packet.Content);

            if (response != "OK") return false;
            else return true;
        }

        public bool PutNextDeviceInBootMode()
        {            
            // Sends "PNDIBM " and expects a single "OK" reply.
            string cmd = "PNDIBM ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            flashNet.Deliver(packet);
            logger.Info("Writing: " + cmd + ".");
            packet = flashNet.Receive();
            string response = Encoding.ASCII.GetString(packet.Content);
            logger.Info("Got response: " + response);

            if (response != "OK") return false;
            else return true;
        }

        public bool Reset()
        {
            // No reply is read; the method returns true as soon as the packet is delivered.
            string cmd = "RESET ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            flashNet.Deliver(packet);
            logger.Info("Writing: " + cmd + ".");
            
            return true;
        }

        public bool SetBaudRate(string portName, int baudRate)
        {
            // For example, port COM1 at 115200 gives "SETBAUDRATE COM1 115200 ".
            string cmd = "SETBAUDRATE " + portName + " " + baudRate.ToString() + " ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            flashNet.Deliver(packet);
            logger.Info("Writing: " + cmd + ".");
            packet = flashNet.Receive();
            string response = Encoding.ASCII.GetString(packet.Content);
            logger.Info("Got response: " + response);

            if (response != "OK") return false;
            else return true;
        }

        public bool SetUart(string portName, int baudRate, char parity, int stopBits)
        {
            // Parity is sent as its single character; for example, "SETUART COM1 115200 N 1 ".
            string cmd = "SETUART " + portName + " " + baudRate.ToString() + " " + parity.ToString() + " " + stopBits.ToString() + " ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            flashNet.Deliver(packet);
            logger.Info("Writing: " + cmd + ".");
            packet = flashNet.Receive();
            string response = Encoding.ASCII.GetString(packet.Content);
            logger.Info("Got response: " + response);

            if (response != "OK") return false;
            else return true;
        }

        public bool SetIapClock(int frequency)
        {
            // For example, 12000 gives "SETIAPCLOCK 12000 ".
            string cmd = "SETIAPCLOCK " + frequency.ToString() + " ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            flashNet.Deliver(packet);
            logger.Info("Writing: " + cmd + ".");
            packet = flashNet.Receive();
            string response = Encoding.ASCII.GetString(packet.Content);
            logger.Info("Got response: " + response);

            if (response != "OK") return false;
            else return true;
        }

        public bool EraseSectors(uint flashAddress, uint startSector, uint endSector)
        {
            // The flash address comes before the sector range; for example, address 0 with sectors
            // 2 to 4 gives "EF 0 2 4 ".
            string cmd = "EF " + flashAddress.ToString() + " " + startSector.ToString() + " " + endSector.ToString() + " ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            flashNet.Deliver(packet);
            logger.Info("Writing: " + cmd + ".");
            packet = flashNet.Receive();
            string response = Encoding.ASCII.GetString(packet.Content);
            logger.Info("Got response: " + response);

            if (response != "OK") return false;
            else return true;
        }

        public bool EraseExternalSectors(uint sectorAddress)
        {
            // Carries one sector address in decimal and follows the single "OK" reply pattern.
            string cmd = "EES " + sectorAddress.ToString() + " ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            flashNet.Deliver(packet);
            logger.Info("Writing: " + cmd + ".");
            packet = flashNet.Receive();
            string response = Encoding.ASCII.GetString(packet.Content);
            logger.Info("Got response: " + response);

            if (response != "OK") return false;
            else return true;
        }

        public bool EraseExternalFlash()
        {
            // Takes no arguments; success is an exact "OK" reply.
            string cmd = "EEF ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            flashNet.Deliver(packet);
            logger.Info("Writing: " + cmd + ".");
            packet = flashNet.Receive();
            string response = Encoding.ASCII.GetString(packet.Content);
            logger.Info("Got response: " + response);

            if (response != "OK") return false;
            else return true;
        }

        public bool EraseSpifiSectors(uint sectorAddress)
        {
            // Carries one sector address, like the external-flash sector erase.
            string cmd = "ESS " + sectorAddress.ToString() + " ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            flashNet.Deliver(packet);
            logger.Info("Writing: " + cmd + ".");
            packet = flashNet.Receive();
            string response = Encoding.ASCII.GetString(packet.Content);
            logger.Info("Got response: " + response);

            if (response != "OK") return false;
            else return true;
        }

        public bool EraseSpifiFlash()
        {
            string cmd = "ESF ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            flashNet.Deliver(packet);
            logger.Info("Writing: " + cmd + ".");
            packet = flashNet.Receive();
            string response = Encoding.ASCII.GetString(packet.Content);
            logger.Info("Got response: " + response);

            if (response != "OK") return false;
            else return true;
        }

        public bool Go(uint address, Lpc2xxxIsp.ExecutionModes mode, bool willReturn)
        {
            // In Thumb mode an even address is made odd before sending, so 4096 becomes 4097; odd
            // addresses, and all addresses in Arm mode, go out unchanged.
            if (address % 2 == 0 && mode == Lpc2xxxIsp.ExecutionModes.Thumb) ++address;

            string cmd = "GO " + address.ToString() + " ";
            // The address part already ends in a space, so the mode letter follows two spaces, as
            // in "GO 4097  T".
            if (mode == Lpc2xxxIsp.ExecutionModes.Arm) cmd = cmd + " A";
            else cmd = cmd + " T";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            flashNet.Deliver(packet);
            logger.Info("Writing: " + cmd + ".");

            // When willReturn is false, no reply is read and true is returned; any packet the
            // device sends later is left for the next Receive.
            if (willReturn)
            {
                packet = flashNet.Receive();
                string response = Encoding.ASCII.GetString(packet.Content);
                logger.Info("Got response: " + response);
                if (response != "OK") return false;
                else return true;
            }
            else return true;
        }

        public bool WriteToFlash(uint address, uint sector, byte[] data)
        {
            // The text header carries address, sector and byte count; for example, 256 bytes to
            // address 0 in sector 0 give "WF 0 0 256 ". The raw bytes follow as a second packet.
            string cmd = "WF " + address.ToString() + " " + sector.ToString() + " " + data.Length.ToString() + " ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            flashNet.Deliver(packet);
            logger.Info("Writing: " + cmd + ".");
            packet = new Packet(0, distance, Packet.Directions.Right, data);
            flashNet.Deliver(packet);

            packet = flashNet.Receive();
            string response = Encoding.ASCII.GetString(packet.Content);
            logger.Info("Got response: " + response);

            if (response != "OK") return false;
            else return true;
        }

        public bool WriteToExternalFlash(uint address, byte[] data)
        {
            // Same two-packet form as WriteToFlash, but without a sector number: "WEF address
            // length ".
            string cmd = "WEF " + address.ToString() + " " + data.Length.ToString() + " ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            flashNet.Deliver(packet);
            logger.Info("Writing: " + cmd + ".");
            packet = new Packet(0, distance, Packet.Directions.Right, data);
            flashNet.Deliver(packet);

            packet = flashNet.Receive();
            string response = Encoding.ASCII.GetString(packet.Content);
            logger.Info("Got response: " + response);

            if (response != "OK") return false;
            else return true;
        }

        public bool WriteToSpifiFlash(uint address, byte[] data)
        {
            // Same two-packet form, sent as "WSF address length ".
            string cmd = "WSF " + address.ToString() + " " + data.Length.ToString() + " ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            flashNet.Deliver(packet);
            logger.Info("Writing: " + cmd + ".");
            packet = new Packet(0, distance, Packet.Directions.Right, data);
            flashNet.Deliver(packet);

            packet = flashNet.Receive();
            string response = Encoding.ASCII.GetString(packet.Content);
            logger.Info("Got response: " + response);

            if (response != "OK") return false;
            else return true;
        }

        public bool WriteToRAM(uint address, byte[] data)
        {
            // Same two-packet form, sent as "WR address length ", with one status reply
            // afterwards.
            string cmd = "WR " + address.ToString() + " " + data.Length.ToString() + " ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            flashNet.Deliver(packet);
            logger.Info("Writing: " + cmd + ".");
            packet = new Packet(0, distance, Packet.Directions.Right, data);
            flashNet.Deliver(packet);

            packet = flashNet.Receive(); //Data packet
            string response = Encoding.ASCII.GetString(packet.Content);
            logger.Info("Got response: " + response);

            if (response != "OK") return false;
            else return true;
        }

        public ushort CalculateCheckSum(uint startAddress, uint endAddress)
        {
            // No "OK" check is made. The first two reply bytes are decoded by BitConverter in the
            // host's byte order, and a reply shorter than two bytes throws.
            string cmd = "CS " + startAddress.ToString() + " " + endAddress.ToString() + " ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            flashNet.Deliver(packet);
            logger.Info("Writing: " + cmd + ".");

            byte[] receivedData = flashNet.Receive().Content;
            ushort checkSum = BitConverter.ToUInt16(receivedData, 0);
            logger.Info("Got response: " + checkSum.ToString());
            return checkSum;
        }

        /// <summary>
        /// Returns the reply text unchanged, with no "OK" check.
        /// </summary>
        public string CheckId()
        {
            string cmd = "CHKID ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            flashNet.Deliver(packet);
            logger.Info("Writing: " + cmd + ".");
            packet = flashNet.Receive();
            string response = Encoding.ASCII.GetString(packet.Content);
            logger.Info("Got response: " + response);

            return response;
        }

        /// <summary>
        /// Returns the reply text unchanged, like CheckId.
        /// </summary>
        public string CheckVersion()
        {
            string cmd = "CHKVER ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            flashNet.Deliver(packet);
            logger.Info("Writing: " + cmd + ".");
            packet = flashNet.Receive();
            string response = Encoding.ASCII.GetString(packet.Content);
            logger.Info("Got response: " + response);

            return response;
        }

        /// <summary>
        /// The ESP32 commands follow the same pattern: one text packet, then one reply that must be
        /// exactly "OK".
        /// </summary>
        public bool Esp32Connect()
        {
            string cmd = "ESP32CONNECT ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            flashNet.Deliver(packet);
            logger.Info("Writing: " + cmd + ".");

            packet = flashNet.Receive();
            string response = Encoding.ASCII.GetString(packet.Content);
            logger.Info("Got response: " + response);
            if (response != "OK") return false;
            else return true;
        }

        public bool Esp32SetBaudrate(uint baudrate)
        {
            string cmd = "ESP32SETBR " + baudrate.ToString() + " ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            flashNet.Deliver(packet);
            logger.Info("Writing: " + cmd + ".");

            packet = flashNet.Receive();
            string response = Encoding.ASCII.GetString(packet.Content);
            logger.Info("Got response: " + response);
            if (response != "OK") return false;
            else return true;
        }

        public bool Esp32SetupImage(uint address, uint length, uint blockLength)
        {
            // For example, address 65536, length 200000 and block length 4096 give "ESP32SETIMG
            // 65536 200000 4096 ".
            string cmd = "ESP32SETIMG " + address.ToString() + " " + length.ToString() + " " + blockLength.ToString() + " ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            flashNet.Deliver(packet);
            logger.Info("Writing: " + cmd + ".");

            packet = flashNet.Receive();
            string response = Encoding.ASCII.GetString(packet.Content);
            logger.Info("Got response: " + response);
            if (response != "OK") return false;
            else return true;
        }

        public bool Esp32WriteToFlash(byte[] data)
        {
            // The header gives only the byte count, "ESP32WF length "; the data follows in a
            // second packet.
            string cmd = "ESP32WF " + data.Length.ToString() + " ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            flashNet.Deliver(packet);
            logger.Info("Writing: " + cmd + ".");
            packet = new Packet(0, distance, Packet.Directions.Right, data);
            flashNet.Deliver(packet);

            packet = flashNet.Receive();
            string response = Encoding.ASCII.GetString(packet.Content);
            logger.Info("Got response: " + response);

            if (response != "OK") return false;
            else return true;
        }

        public bool Esp32VerifyFlash()
        {
            string cmd = "ESP32VF ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            flashNet.Deliver(packet);
            logger.Info("Writing: " + cmd + ".");

            packet = flashNet.Receive();
            string response = Encoding.ASCII.GetString(packet.Content);
            logger.Info("Got response: " + response);
            if (response != "OK") return false;
            else return true;
        }

        public bool Esp32Reset()
        {
            string cmd = "ESP32RST ";
            Packet packet = new Packet(0, distance, Packet.Directions.Right, Encoding.ASCII.GetBytes(cmd));
            flashNet.Deliver(packet);
            logger.Info("Writing: " + cmd + ".");

            packet = flashNet.Receive();
            string response = Encoding.ASCII.GetString(packet.Content);
            logger.Info("Got response: " + response);
            if (response != "OK") return false;
            else return true;
        }

        public MBL(FlashNet flashNet, byte distance)
        {
            this.flashNet = flashNet;
            this.distance = distance;
        }
    }
}
