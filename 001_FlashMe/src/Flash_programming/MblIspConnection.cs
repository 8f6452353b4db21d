using System;
using System.Linq;

namespace FlashMe.Flash_programming
{
    /// <summary>
    /// Passes line and byte traffic to the device behind the last relay, through that relay's
    /// pipe commands. A relay that does not accept a line or bytes makes the write throw.
    /// </summary>
    public class MblIspConnection : IIspConnection
    {
        #region Members
        private MBL mbl;
        /// <summary>
        /// Bytes the relay returned beyond what the last read asked for.
        /// </summary>
        private byte[] pending = new byte[0];
        #endregion

        #region Functions
        public void WriteLine(string line)
        {
            if (!mbl.WriteLineToNextDevice(line))
            {
                throw new Exception("The relay did not pass on the line!");
            }
        }

        public string ReadLine()
        {
            return mbl.ReadLineFromNextDevice();
        }

        public void WriteData(byte[] buffer, int offset, int count, Packet.Directions rightDeviceIdx)
        {
            byte[] data = new byte[count];
            Array.Copy(buffer, offset, data, 0, count);
            if (!mbl.WriteDataToNextDevice(data, rightDeviceIdx))
            {
                throw new Exception("The relay did not pass on the data!");
            }
        }

        /// <summary>
        /// Returns the bytes that arrived within timeoutInMs, at most count of them; when nothing
        /// arrived the relay's error is thrown.
        /// </summary>
        public int ReadData(byte[] buffer, int offset, int count, int timeoutInMs, Packet.Directions rightDeviceIdx)
        {
            if (pending.Length == 0)
            {
                pending = mbl.ReadDataFromNextDevice(timeoutInMs, rightDeviceIdx);
            }

            int received = Math.Min(count, pending.Length);
            Array.Copy(pending, 0, buffer, offset, received);
            pending = pending.Skip(received).ToArray();
            return received;
        }
        #endregion

        #region Constructors
        public MblIspConnection(MBL mbl)
        {
            this.mbl = mbl;
        }
        #endregion
    }
}
