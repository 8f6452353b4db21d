/*
 * Checks that the device's flash matches the firmware image and, only on a match, tells the device
 * to run it. Execute rebuilds the whole flash range as a byte image from the memory map and
 * computes a table-driven CRC-16 over it. It then asks the protocol object for the device's own
 * CRC, and only equal values lead to RunFlash. The constructor fills the lookup table, which
 * GetCrc16 depends on.
 */
namespace FlashMe.Flash_programming
{
    public class PrinomexCheckSumOperation : Operation
    {
        #region Members
        private PrinomexCheckSumProtocol prinomexCheckSumProtocol;
        private MemoryMap memoryMap;
        private FlashDevice flashDevice;
        /// <summary>
        /// 256 precomputed remainders, one per byte value, filled by GenerateCrc16Table.
        /// </summary>
        private ushort[] crc16Table;
        #endregion

        #region Properties
        public override string Name
        {
            get { return "Checksum"; }
        }
        #endregion

        private void GenerateCrc16Table()
        {
            crc16Table = new ushort[256];
            ushort remainder;
            // 0x8408 is the bit-reversed form of 0x1021, so the loop shifts right, least
            // significant bit first. Example: dividend 1 becomes 0x8408 after the first bit and
            // 0x1189 after all eight, which is stored at index 1.
            ushort polynomial = 0x8408;
            for (ushort dividend = 0; dividend < 256; dividend++)
            {
                remainder = dividend;
                for (ushort bit = 8; bit >= 1; bit--)
                {
                    if ((remainder & 1) == 1)
                    {
                        remainder = (ushort)((remainder >> 1) ^ polynomial);
                    }
                    else
                    {
                        remainder = (ushort)((remainder >> 1));
                    }
                }
                crc16Table[dividend] = remainder;
            }

        }

        private ushort GetCrc16(ushort oldCrc, byte data)
        {
            // Folds one byte into the running CRC: the low byte of the CRC XOR the data byte picks
            // a table entry, which is XORed with the high byte shifted down. Example: CRC 0xFFFF
            // and data 0xFE give index 0x01, so 0x00FF ^ 0x1189 = 0x1176.
            return (ushort)((((oldCrc >> 8) & 0x00ffffff)) ^ crc16Table[(oldCrc ^ data) & 0xff]);
        }

        private ushort CalculateCrc16(byte[] buffer)
        {
            // Starts from 0xFFFF and inverts at the end. The loop begins at index 64, so the first
            // 64 bytes of the image never enter the CRC, and a buffer of 64 bytes or fewer yields
            // 0x0000.
            ushort crc = 0xFFFF;

            for (uint i = 64; i < buffer.Length; i++)
            {
                crc = GetCrc16(crc, buffer[i]);
            }

            crc = (ushort)(crc ^ 0xFFFF);

            return crc;
        }

        public override bool Execute()
        {
            base.Execute();

            SetPercentCompleted(0);

            // Stopping here returns before any serial traffic.
            if (CheckForStop())
            {
                return false;
            }

            // The image spans from sector 0's start to the last sector's inclusive end, so sector
            // 0 must be lowest and the last sector highest. Example: a single sector 0x0–0x7FFF
            // gives a 0x8000-byte buffer.
            uint startAddress = flashDevice.FlashSectorMap.GetSector(0).StartAddress;
            byte[] data = new byte[flashDevice.FlashSectorMap.GetSector(flashDevice.FlashSectorMap.NumberOfSectors - 1).EndAddress - startAddress + 1];

            // Bytes the memory map doesn't set stay 0xFF, the value erased flash reads, so gaps
            // count as erased in the CRC.
            for(uint i=0;i< data.Length;i++)
            {
                data[i] = 0xff;
            }


            // Every map address must fall inside the buffer range, otherwise indexing throws.
            foreach (uint address in memoryMap.Addresses)
            {
                // The buffer starts at startAddress.
                data[address - startAddress] = memoryMap.Get(address);
            }
            SetPercentCompleted(25);

            ushort ourCrc = CalculateCrc16(data);

            SetPercentCompleted(50);

            //get flash crc
            ushort flashCrc = prinomexCheckSumProtocol.GetFlashCrc();

            // A mismatch returns false without sending the run command, leaving progress at 50%.
            if (ourCrc != flashCrc)
                return false;

            //run flash
            prinomexCheckSumProtocol.RunFlash();

            SetPercentCompleted(100);

            return true;
        }

        #region Constructors

        private void Initialize()
        {
            GenerateCrc16Table();
        }

        public PrinomexCheckSumOperation(PrinomexCheckSumProtocol prinomexCheckSumProtocol, MemoryMap memoryMap, FlashDevice flashDevice)
        {
            this.prinomexCheckSumProtocol = prinomexCheckSumProtocol;
            this.memoryMap = memoryMap;
            this.flashDevice = flashDevice;
            Initialize();
        }
        #endregion
    }

}
