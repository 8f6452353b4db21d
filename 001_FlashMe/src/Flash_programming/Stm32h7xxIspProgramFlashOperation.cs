/*
 * Writes the memory map's flash bytes through Stm32h7xxIsp in blocks of exactly maxBufferLength
 * bytes. Addresses outside the device's sector span are skipped. Each block starts at the first
 * in-range address not yet written, gaps and the tail are filled with the device's erased value,
 * and a block is sent once the next address falls past it. The final block is sent at the last
 * address, or when the next address lies beyond flash. A stop request or a refused write returns
 * false.
 */
using System.Collections.Generic;

namespace FlashMe.Flash_programming
{
    public class Stm32h7xxIspProgramFlashOperation : Operation
    {
        private Stm32h7xxIsp isp;
        private MemoryMap memoryMap;
        private FlashDevice flashDevice;
        private uint bufferAddress;
        /// <summary>
        /// Every block sent has this length, and WriteToMemory throws above 256, so larger values
        /// end in an exception.
        /// </summary>
        private int maxBufferLength;

        public override string Name
        {
            get { return "Programming FLASH"; }
        }

        public override bool Execute()
        {
            base.Execute();

            uint[] addresses = memoryMap.Addresses;

            SetPercentCompleted(0);

            List<byte> buffer = new List<byte>(maxBufferLength);
            // Reading addresses[0] here requires a non-empty memory map.
            uint bufferStartAddress = addresses[0];
            Sector firstFlashSector = flashDevice.FlashSectorMap.GetSector(0);
            Sector lastFlashSector = flashDevice.FlashSectorMap.GetSector(flashDevice.FlashSectorMap.NumberOfSectors - 1);
            for (uint i = 0; i < addresses.Length; i++)
            {
                if (CheckForStop())
                {
                    return false;
                }

                if (addresses[i] >= firstFlashSector.StartAddress && addresses[i] <= lastFlashSector.EndAddress)
                {
                    if (buffer.Count == 0)
                    {
                        bufferStartAddress = addresses[i];
                    }
                    // A block is written once the next address lies past it; a gap inside the
                    // block is filled with the erased value below, so no padding covers a later
                    // block.
                    else if (addresses[i] - bufferStartAddress >= maxBufferLength || buffer.Count >= maxBufferLength)
                    {
                        // The block is topped up to full length; with length 256, bytes at
                        // 0x08000000..0x08000003 followed by 0x08000200 send 4 data bytes and 252
                        // fill bytes at 0x08000000, and a new block starts at 0x08000200.
                        if (buffer.Count < maxBufferLength)
                        {
                            for (int j = buffer.Count; j < maxBufferLength; j++)
                            {
                                buffer.Add(flashDevice.InitialErasedContent);
                            }
                        }

                        bool written = isp.WriteToMemory(bufferStartAddress, buffer.ToArray());
                        // Progress is based on the index of the address that opens the next block.
                        SetPercentCompleted(100 * i / (addresses.Length - 1));
                        if (!written)
                        {
                            return false;
                        }

                        bufferStartAddress = addresses[i];
                        buffer.Clear();
                    }

                    // Fills holes between the block start and the current address, so each data
                    // byte sits at offset address minus bufferStartAddress.
                    while (bufferStartAddress + buffer.Count < addresses[i])
                    {
                        buffer.Add(flashDevice.InitialErasedContent);
                    }
                    buffer.Add(memoryMap.Get(addresses[i]));

                    // The last address, or a next address beyond the last sector, closes the final
                    // block, which is padded and written the same way.
                    if (i + 1 == addresses.Length || addresses[i + 1] > lastFlashSector.EndAddress)
                    {
                        if (buffer.Count > 0)
                        {
                            if (buffer.Count < maxBufferLength)
                            {
                                for (int j = buffer.Count; j < maxBufferLength; j++)
                                {
                                    buffer.Add(flashDevice.InitialErasedContent);
                                }
                            }
    
                            bool written = isp.WriteToMemory(bufferStartAddress, buffer.ToArray());
                            SetPercentCompleted(100 * i / addresses.Length);
                            if (!written)
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            SetPercentCompleted(100);
            return true;
        }

        public Stm32h7xxIspProgramFlashOperation(Stm32h7xxIsp isp, MemoryMap memoryMap, FlashDevice flashDevice, uint bufferAddress, int maxBufferLength)
        {
            this.isp = isp;
            this.memoryMap = memoryMap;
            this.flashDevice = flashDevice;
            this.bufferAddress = bufferAddress;
            this.maxBufferLength = maxBufferLength;
        }
    }
}
