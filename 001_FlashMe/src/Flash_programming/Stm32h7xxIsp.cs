/*
 * Drives a serial bootloader on the target with framed byte commands: each command sends an opcode
 * and its bitwise complement and waits for a reply, then sends a payload written MSB first, closed
 * by an XOR checksum, and waits for a second reply. Every byte passes through the nested
 * Connection class, which wraps the supplied IIspConnection. Once Synchronize has seen the line
 * echo its own bytes, Connection counts sent bytes so that each read drops those echoes before
 * taking the reply. Later reads follow the echo and mute state that Synchronize sets. The public
 * commands log each step and return false on a non-ACK reply or a caught exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;

namespace FlashMe.Flash_programming
{
    public class Stm32h7xxIsp
    {
        /// <summary>
        /// Reply bytes that accept or refuse a step; the commands treat any byte other than ACK as
        /// a refusal.
        /// </summary>
        private const byte ACK_RESPONSE = 0x79;
        private const byte NACK_RESPONSE = 0x1F;
        private static readonly Logger logger = LogManager.GetLogger("Stm32h7xxIsp");
        /// <summary>
        /// Created once in the constructor; all traffic goes through it so that echo counting stays
        /// in step.
        /// </summary>
        private Connection connection;

        /// <summary>
        /// Start addresses of the two flash banks; the erase operation compares a device's first
        /// sector address against them to pick a bank.
        /// </summary>
        public const UInt32 FLASH_BANK_1_ADDRESS = 0x08000000;
        public const UInt32 FLASH_BANK_2_ADDRESS = 0x08100000;

        #region Response string

        private string ResponseToText(byte response)
        {
            if (response == ACK_RESPONSE)
            {
                return "ACK";
            }
            else if (response == NACK_RESPONSE)
            {
                return "NACK";
            }
            
            return "UNKNOWN";
        }

        #endregion

        #region Low level methods

        /// <summary>
        /// XOR of all bytes, sent after each payload; address bytes 08 00 00 00 give 0x08, bank
        /// code bytes FF FE give 0x01, and an empty buffer gives 0x00.
        /// </summary>
        private byte CalculateChecksum(byte[] buffer)
        {
            byte retval = 0x00;

            foreach (byte b in buffer)
            {
                retval ^= b;
            }

            return retval;
        }

        /// <summary>
        /// Bitwise NOT of the opcode, sent right after it: 0x44 becomes 0xBB, 0x21 becomes 0xDE and
        /// 0x31 becomes 0xCE.
        /// </summary>
        private byte CalculateComplement(byte value)
        {
            return (byte)(~value);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Sends 0x7F up to three times, reading each reply within 500 ms. ACK returns true at
        /// once. A 0x7F reply means the line echoes what is sent, so echo counting is switched on
        /// and a second read follows: ACK returns true, a failed read mutes RX and still returns
        /// true, and any other byte starts another try. A failed first read mutes RX and returns
        /// the inverse of responseRequired. Three tries that end in neither case return false.
        /// </summary>
        public bool Synchronize(bool responseRequired)
        {
            int syncTries = 0;
            do
            {
                syncTries += 1;

                // Clears the echo and mute state from an earlier session before the sync byte is
                // sent, so its echo is not drained and the first read is taken at face value.
                connection.TxEchoDetectedReset();
                connection.WriteByte(0x7F);
                logger.Info($"Writing: SYNCHRONIZATION command (0x{(byte)0x7F:X2}).");
                try
                {
                    // Any exception from this read is handled by the outer catch as no reply.
                    byte response = connection.ReadByte(500);
                    logger.Info($"Got response: 0x{response:X2}.");
                    if (response == ACK_RESPONSE)
                    {
                        return true;
                    }
                    else if (response == 0x7F)
                    {
                        logger.Info("Echo detected.");
                        connection.TxEchoDetectedSet();
                        try
                        {
                            response = connection.ReadByte(500);
                            logger.Info("RX line detected.");
                            if (response == ACK_RESPONSE)
                            {
                                return true;
                            }
                        }
                        catch
                        {
                            // The echo arrived but no reply followed, so RX is muted: from now on
                            // ReadByte only drains echoes and reports ACK.
                            connection.RxMuteSet();
                            logger.Info("RX line not detected.");
                            return true;
                        }
                    }
                }
                catch
                {
                    // Nothing came back at all; with RX muted, later reads report ACK without
                    // waiting, and responseRequired decides whether this silence counts as
                    // success.
                    connection.RxMuteSet();
                    logger.Info("RX line not detected.");
                    if (responseRequired)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            } while (syncTries < 3);

            return false;
        }

        /// <summary>
        /// The payload is 16-bit values written MSB first: the count, then each sector number from
        /// start to end inclusive. Sectors 3 to 5 give 00 02 00 03 00 04 00 05 with checksum 0x00.
        /// Each reply may take up to 60 s. endSectorNumber must not be below startSectorNumber, and
        /// the values are cut to 16 bits.
        /// </summary>
        public bool EraseSectors(uint startSectorNumber, uint endSectorNumber)
        {
            byte secondByte = CalculateComplement(0x44);
            try
            {
                connection.WriteByte(0x44);
                connection.WriteByte(secondByte);
                logger.Info($"Writing: Extended erase command (0x{(byte)0x44:X2}, 0x{secondByte:X2}) from sector {startSectorNumber} to {endSectorNumber}.");
                byte response = connection.ReadByte(60000);
                logger.Info($"Got response: 0x{response:X2} ({ResponseToText(response)}).");

                if (response != ACK_RESPONSE)
                {
                    return false;
                }

                // The count is one less than the number of sectors sent, so start 3 and end 3 give
                // count 0 with one sector number.
                ushort numberOfPagesToErase = (ushort)(endSectorNumber - startSectorNumber);
                List<byte> data = new List<byte>();
                // Reverse turns the BitConverter bytes into MSB-first order on a little-endian
                // host.
                data.AddRange(BitConverter.GetBytes(numberOfPagesToErase).Reverse());
                for (uint i = startSectorNumber; i <= endSectorNumber; i++)
                {
                    data.AddRange(BitConverter.GetBytes((ushort)i).Reverse());
                }
                byte[] dataBuffer = data.ToArray();
                connection.WriteData(dataBuffer, 0, dataBuffer.Length);
                byte checkSum = CalculateChecksum(dataBuffer);
                connection.WriteByte(checkSum);
                logger.Info($"Writing: Data and checksum.");

                response = connection.ReadByte(60000);
                logger.Info($"Got response: 0x{response:X2} ({ResponseToText(response)}).");

                if (response != ACK_RESPONSE)
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                logger.Info("Error writing Erase Command!");
                logger.Info(e.Message);
                return false;
            }
        }

        /// <param name="bankNumber">1 or 2</param>
        public bool EraseBank(uint bankNumber)
        {
            byte secondByte = CalculateComplement(0x44);
            try
            {
                connection.WriteByte(0x44);
                connection.WriteByte(secondByte);
                logger.Info($"Writing: Extended erase command (0x{(byte)0x44:X2}, 0x{secondByte:X2}) to bank {bankNumber}.");
                byte response = connection.ReadByte(60000);
                logger.Info($"Got response: 0x{response:X2} ({ResponseToText(response)}).");

                if (response != ACK_RESPONSE)
                {
                    return false;
                }

                // A single code takes the place of the sector list; bank 1 goes out as FF FE with
                // checksum 0x01, and bank 2 as FF FD with checksum 0x02.
                ushort bankCode;
                switch (bankNumber)
                {
                    case 2:
                        {
                            bankCode = 0xFFFD; // Mass Erase Bank 2
                            break;
                        }
                    case 1:
                        {
                            bankCode = 0xFFFE; // Mass Erase Bank 1
                            break;
                        }
                    default:
                        {
                            // Thrown after the opcode has already been sent and acknowledged; the
                            // catch below logs it and returns false.
                            throw new ArgumentOutOfRangeException("bankNumber");
                        }
                }

                byte[] dataBuffer = BitConverter.GetBytes(bankCode).Reverse().ToArray();
                connection.WriteData(dataBuffer, 0, dataBuffer.Length);

                byte checkSum = CalculateChecksum(dataBuffer);
                connection.WriteByte(checkSum);
                logger.Info($"Writing: Data and checksum.");

                response = connection.ReadByte(60000);
                logger.Info($"Got response: 0x{response:X2} ({ResponseToText(response)}).");

                if (response != ACK_RESPONSE)
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                logger.Info("Error writing Erase Command!");
                logger.Info(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Sends the GO opcode, then the four address bytes MSB first and their XOR; 0x08000000
        /// goes out as 08 00 00 00 with checksum 0x08. Returns true only if both stages are
        /// acknowledged.
        /// </summary>
        public bool Go(uint address)
        {
            try
            {
                byte secondByte = CalculateComplement(0x21);
                connection.WriteByte(0x21);
                connection.WriteByte(secondByte);
                logger.Info($"Writing: GO (0x{(byte)0x21:X2}, 0x{secondByte:X2}).");
                byte response = connection.ReadByte(60000);
                logger.Info($"Got response: 0x{response:X2} ({ResponseToText(response)}).");

                if (response != ACK_RESPONSE)
                {
                    return false;
                }

                byte[] dataBuffer = BitConverter.GetBytes(address).Reverse().ToArray();
                connection.WriteData(dataBuffer, 0, dataBuffer.Length);
                logger.Info($"Writing: Address (0x{address.ToString("X8")}) bytes (MSB - LSB) 0x{dataBuffer[0]:X2}, 0x{dataBuffer[1]:X2}, 0x{dataBuffer[2]:X2}, 0x{dataBuffer[3]:X2}.");
                byte checkSum = CalculateChecksum(dataBuffer);
                connection.WriteByte(checkSum);
                logger.Info($"Writing: Address checksum 0x{checkSum.ToString("X2")}.");

                response = connection.ReadByte(60000);
                logger.Info($"Got response: 0x{response:X2} ({ResponseToText(response)}).");

                if (response != ACK_RESPONSE)
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                logger.Info("Error writing GO command!");
                logger.Info(e.Message);

                return false;
            }
        }

        /// <summary>
        /// Writes up to 256 bytes in three acknowledged stages: opcode, address with checksum, then
        /// a length byte and the data with a checksum over both. More than 256 bytes throws before
        /// anything is sent, outside the try, so the exception reaches the caller.
        /// </summary>
        public bool WriteToMemory(uint address, byte[] data)
        {
            if (data.Length > 256)
            {
                throw new ArgumentOutOfRangeException("data");
            }

            byte secondByte = CalculateComplement(0x31);
            try
            {
                connection.WriteByte(0x31);
                connection.WriteByte(secondByte);
                logger.Info($"Writing: Write memory command (0x{(byte)0x31:X2}, 0x{secondByte:X2}) to address 0x{address:X8}.");

                byte response = connection.ReadByte(60000);
                logger.Info($"Got response: 0x{response:X2} ({ResponseToText(response)}).");

                if (response != ACK_RESPONSE)
                {
                    return false;
                }

                byte[] dataBuffer = BitConverter.GetBytes(address).Reverse().ToArray();
                connection.WriteData(dataBuffer, 0, dataBuffer.Length);

                byte checkSum = CalculateChecksum(dataBuffer);
                connection.WriteByte(checkSum);
                logger.Info($"Writing: Address and checksum.");

                response = connection.ReadByte(60000);
                logger.Info($"Got response: 0x{response:X2} ({ResponseToText(response)}).");
                if (response != ACK_RESPONSE)
                {
                    return false;
                }

                List<byte> dataList = new List<byte>();
                // Holds the count minus one: 256 bytes give 0xFF and 1 byte gives 0x00.
                byte numberOfBytes = (byte)(data.Length - 1);
                dataList.Add(numberOfBytes);
                dataList.AddRange(data);
                byte[] buffer = dataList.ToArray();
                connection.WriteData(buffer, 0, buffer.Length);
                // This checksum covers the length byte as well as the data.
                checkSum = CalculateChecksum(buffer);
                connection.WriteByte(checkSum);
                logger.Info($"Writing: Data and checksum.");

                response = connection.ReadByte(60000);
                logger.Info($"Got response: 0x{response:X2} ({ResponseToText(response)}).");

                if (response != ACK_RESPONSE)
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                logger.Info("Error writing Program Flash Command!");
                logger.Info(e.Message);
                return false;
            }
        }

        #endregion
        
        /// <summary>
        /// Each instance gets a new Connection, but the echo flag in Connection is static and so
        /// carries over from earlier instances.
        /// </summary>
        public Stm32h7xxIsp(IIspConnection ispConnection)
        {
            connection = new Connection(ispConnection);
        }

        /// <summary>
        /// While the echo flag is set, each write adds its byte count to txrxCountBalance, and the
        /// next read takes that many bytes plus one and keeps only the last. When RX is muted,
        /// reads drain only the echoes and report ACK.
        /// </summary>
        private class Connection
        {
            private readonly IIspConnection ispConnection;
            /// <summary>
            /// Static, so its value carries over between instances; the constructor logs the value
            /// it starts with.
            /// </summary>
            private static bool txEchoDetected = false;
            /// <summary>
            /// Per instance; once set, ReadByte stops waiting for reply bytes.
            /// </summary>
            private bool rxIsMuted;
            /// <summary>
            /// Echoed bytes that have been written but not yet read back; it grows only while the
            /// echo flag is set.
            /// </summary>
            private int txrxCountBalance = 0;
            
            public Connection(IIspConnection ispConnection)
            {
                this.ispConnection = ispConnection;
                logger.Info($"New connection. TxEcho {txEchoDetected}. RxMute {rxIsMuted}.");
            }

            public void WriteByte(byte value)
            {
                if (txEchoDetected)
                {
                    txrxCountBalance += 1;
                }
                ispConnection.WriteData(new byte[] { value }, 0, 1, Packet.Directions.Right);
            }

            public void WriteData(byte[] buffer, int offset, int count)
            {
                if (txEchoDetected)
                {
                    txrxCountBalance += count;
                }
                ispConnection.WriteData(buffer, offset, count, Packet.Directions.Right);
            }

            /// <summary>
            /// With echo on, two WriteByte calls make the balance 2, so this reads 3 bytes, returns
            /// the third as the reply and brings the balance back to 0. Without echo the balance
            /// stays 0 and exactly one byte is read.
            /// </summary>
            public byte ReadByte(int timeoutInMs = 60000)
            {
                int skip = txrxCountBalance;

                if (rxIsMuted)
                {
                    // Only the echoes are read, with a fixed 1 s limit, and no reply is awaited;
                    // with a balance of 0 nothing is read.
                    ReadAllData(skip, 1000);
                    txrxCountBalance -= skip;
                    System.Threading.Thread.Sleep(10);
                    
                    // Looks like the response was ACK.
                    return ACK_RESPONSE;
                }

                byte[] buffer = ReadAllData(skip + 1, timeoutInMs);

                if (skip > 0)
                {
                    txrxCountBalance -= skip;
                }
                return buffer.Last();
            }

            public void TxEchoDetectedReset()
            {
                txEchoDetected = false;
                rxIsMuted = false;
            }

            public void TxEchoDetectedSet()
            {
                txEchoDetected = true;
            }

            public void RxMuteSet()
            {
                rxIsMuted = true;
            }

            /// <summary>
            /// Calls ReadData until size bytes are in the buffer, advancing by whatever each call
            /// returns; a size of 0 returns an empty array without reading.
            /// </summary>
            private byte[] ReadAllData(int size, int timeoutInMs)
            {
                byte[] buffer = new byte[size];
                int offset = 0;
                while (size > 0)
                {
                    int receivedSize = ispConnection.ReadData(buffer, offset, size, timeoutInMs, Packet.Directions.Right);

                    size -= receivedSize;
                    offset += receivedSize;
                }
                return buffer;
            }
        }
    }
}
