/*
 * Drives the LPC43xx serial boot loader by wrapping an Lpc2xxxIsp that uses the same
 * IIspConnection. Most commands pass straight through to that wrapper. Synchronization adds one
 * more exchange. The prepare and erase commands are built here with a third argument, the flash
 * bank number. Each reply is read right after its command on the shared connection, so calls to
 * this object and to the exposed Lpc2xxxIsp must run one at a time.
 */
using System;

namespace FlashMe.Flash_programming
{
    public class Lpc43xxIsp
    {
        //These addresses belong to flashbanks A and B of LPC43xx
        public const uint FLASH_BANK_A_ADDRESS = 436207616;
        public const uint FLASH_BANK_B_ADDRESS = 452984832;

        private static NLog.Logger logger = NLog.LogManager.GetLogger("Lpc43xxIsp");

        private Lpc2xxxIsp lpc2xxxIsp;
        public Lpc2xxxIsp Lpc2xxxIsp { get { return lpc2xxxIsp; } }
        private IIspConnection ispConnection;

        /// <summary>
        /// Returns true only when the base handshake succeeds and the extra "0" exchange then
        /// answers "OK".
        /// </summary>
        public bool Synchronize()
        {
            if (lpc2xxxIsp.Synchronize())
            {
                ispConnection.WriteLine("0");
                logger.Info("Writing: 0.");
                // The first line after writing "0" is read and discarded; only the second line is
                // compared with "OK".
                ispConnection.ReadLine();
                string response = ispConnection.ReadLine();
                logger.Info("Got response: " + response);
                return response == "OK";
            }

            return false;
        }

        public string GetCpuId()
        {
            return lpc2xxxIsp.GetCpuId();
        }

        public bool TurnEcho(Lpc2xxxIsp.EchoModes mode)
        {
            return lpc2xxxIsp.TurnEcho(mode);
        }

        public bool SetBaudRate(int baudRate)
        {
            return lpc2xxxIsp.SetBaudRate(baudRate);
        }

        public bool Unlock()
        {
            return lpc2xxxIsp.Unlock();
        }

        public bool WriteToRAM(uint startAddress, byte[] buffer, int offset, int count, SetPercentCompletedMethod setPercentCompletedMethod)
        {
            return lpc2xxxIsp.WriteToRAM(startAddress, buffer, offset, count, setPercentCompletedMethod);
        }

        /// <summary>
        /// Sends "P start end bank" and reads one reply line; for example, sectors 3 to 5 of bank 1
        /// give "P 3 5 1".
        /// </summary>
        public bool PrepareSectorsForWriteOperation(uint startSectorNumber, uint endSectorNumber, uint flashBank)
        {
            ispConnection.WriteLine("P " + startSectorNumber.ToString() + " " + endSectorNumber.ToString() + " " + flashBank.ToString());
            logger.Info("Writing: P " + startSectorNumber.ToString() + " " + endSectorNumber.ToString() + " " + flashBank.ToString() + ".");
            string result = ispConnection.ReadLine();
            logger.Info("Got response: " + result);
            // An unexpected or empty reply is not a return code, so it returns false.
            if (Enum.TryParse(result, out Lpc2xxxIsp.ReturnCodes returnCode) && returnCode == Lpc2xxxIsp.ReturnCodes.CMD_SUCCESS)
                return true;
            else
                return false;
        }

        public bool CopyRAMToFlash(uint flashAddress, uint ramAddress, int size)
        {
            return lpc2xxxIsp.CopyRAMToFlash(flashAddress, ramAddress, size);
        }

        /// <summary>
        /// Sends "E start end bank" in the same form as the prepare command; the operations in this
        /// code always send the prepare command just before it.
        /// </summary>
        public bool EraseSectors(uint startSectorNumber, uint endSectorNumber, uint flashBank)
        {
            ispConnection.WriteLine("E " + startSectorNumber.ToString() + " " + endSectorNumber.ToString() + " " + flashBank.ToString());
            logger.Info("Writing: E " + startSectorNumber.ToString() + " " + endSectorNumber.ToString() + " " + flashBank.ToString() + ".");
            string result = ispConnection.ReadLine();
            logger.Info("Got response: " + result);
            // Enum.Parse throws when the reply is neither a ReturnCodes name nor a number, so an
            // unexpected reply here surfaces as an exception rather than as false.
            if ((Lpc2xxxIsp.ReturnCodes)Enum.Parse(typeof(Lpc2xxxIsp.ReturnCodes), result) == Lpc2xxxIsp.ReturnCodes.CMD_SUCCESS)
                return true;
            else
                return false;
        }

        public bool Go(uint address, Lpc2xxxIsp.ExecutionModes mode)
        {
            return lpc2xxxIsp.Go(address, mode);
        }

        /// <summary>
        /// The inner Lpc2xxxIsp gets the same connection, and the Lpc2xxxIsp property hands it to
        /// operations that delegate to it.
        /// </summary>
        public Lpc43xxIsp(IIspConnection ispConnection)
        {
            this.ispConnection = ispConnection;

            lpc2xxxIsp = new Lpc2xxxIsp(ispConnection);
        }
    }
}
