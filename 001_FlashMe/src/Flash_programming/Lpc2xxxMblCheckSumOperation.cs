using System.Linq;

namespace FlashMe.Flash_programming
{
    /// <summary>
    /// Compares the checksum the device calculates over a flash range with the CRC-16 of the same
    /// range of the image, where addresses the image leaves out count as erased flash.
    /// </summary>
    public class Lpc2xxxMblCheckSumOperation : Operation
    {
        private MBL mbl;
        private MemoryMap memoryMap;
        private FlashDevice flashDevice;
        private CheckSumModes mode;
        private uint startAddress;
        private uint endAddress;

        public override string Name
        {
            get { return "Checking checksum"; }
        }

        /// <summary>
        /// Whole checks startAddress to endAddress, both included. Partial narrows that range to the
        /// first and last image address inside it, and passes when the image has none there.
        /// </summary>
        public override bool Execute()
        {
            base.Execute();

            SetPercentCompleted(0);

            uint firstAddress = startAddress;
            uint lastAddress = endAddress;
            if (mode == CheckSumModes.Partial)
            {
                uint[] addresses = memoryMap.Addresses.Where(address => address >= startAddress && address <= endAddress).ToArray();
                if (addresses.Length == 0)
                {
                    SetPercentCompleted(100);
                    return true;
                }
                firstAddress = addresses.First();
                lastAddress = addresses.Last();
            }

            if (CheckForStop())
            {
                return false;
            }

            byte[] data = new byte[lastAddress - firstAddress + 1];
            for (uint i = 0; i < data.Length; i++)
            {
                byte value;
                data[i] = memoryMap.TryGet(firstAddress + i, out value) ? value : flashDevice.InitialErasedContent;
            }
            ushort imageCheckSum = new Crc16().CalculateCrc16(data);

            SetPercentCompleted(50);

            ushort deviceCheckSum = mbl.CalculateCheckSum(firstAddress, lastAddress);
            if (deviceCheckSum != imageCheckSum)
            {
                return false;
            }

            SetPercentCompleted(100);
            return true;
        }

        public Lpc2xxxMblCheckSumOperation(MBL mbl, MemoryMap memoryMap, FlashDevice flashDevice, CheckSumModes mode, uint startAddress, uint endAddress)
        {
            this.mbl = mbl;
            this.memoryMap = memoryMap;
            this.flashDevice = flashDevice;
            this.mode = mode;
            this.startAddress = startAddress;
            this.endAddress = endAddress;
        }
    }
}
