/*
 * Programs flash from a memory map. In-range bytes are packed into blocks of exactly
 * maxBufferLength bytes, and each block is passed with its start address and sector number to
 * Write, which subclasses can override. Gaps between addresses and each block's tail are filled
 * with the device's erased value. A block is flushed when the next address falls past it or into
 * another sector, and the last block is flushed at the end of the in-range addresses. An empty
 * address list throws at addresses[0].
 */
using System.Collections.Generic;

namespace FlashMe.Flash_programming
{
    public class Lpc2xxxMblProgramFlashOperation : Operation
    {
        protected MBL mbl;
        private MemoryMap memoryMap;
        FlashDevice flashDevice;
        /// <summary>
        /// Block size in bytes; every block handed to Write is padded to this length.
        /// </summary>
        int maxBufferLength;

        public override string Name
        {
            get
            {
                return "Programming FLASH";
            }
        }

        public override bool Execute()
        {
            base.Execute();

            uint sectorNumber = 0;
            uint lastSectorNumber = 0;

            uint[] addresses = memoryMap.Addresses;
            SetPercentCompleted(0);

            List<byte> bufferAccumulator = new List<byte>(maxBufferLength);

            // These start values are overwritten as soon as the first in-range address finds the
            // buffer empty.
            sectorNumber = flashDevice.FlashSectorMap.GetSectorNumber(addresses[0]);
            lastSectorNumber = sectorNumber;

            uint bufferFirstAddress = addresses[0];

            for (uint i = 0; i < addresses.Length; i++)
            {
                if (CheckForStop())
                {
                    return false;
                }

                Sector firstFlashSector = flashDevice.FlashSectorMap.GetSector(0);
                Sector lastFlashSector = flashDevice.FlashSectorMap.GetSector(flashDevice.FlashSectorMap.NumberOfSectors - 1);

                if (addresses[i] >= firstFlashSector.StartAddress && addresses[i] <= lastFlashSector.EndAddress)
                {
                    sectorNumber = flashDevice.FlashSectorMap.GetSectorNumber(addresses[i]);

                    // An empty buffer starts a new block at this address and sector.
                    if (bufferAccumulator.Count == 0)
                    {
                        bufferFirstAddress = addresses[i];
                        lastSectorNumber = sectorNumber;
                    }
                    // A block is written once the next address lies past it or in another sector;
                    // a gap inside the block is filled with the erased value below, so no padding
                    // covers a later block.
                    else if ((addresses[i] - bufferFirstAddress >= maxBufferLength) || (bufferAccumulator.Count >= maxBufferLength) || (sectorNumber != lastSectorNumber))
                    {
                        // Pads the block to full length, so a block holding 16 bytes with a block
                        // size of 256 is written as 256 bytes.
                        if (bufferAccumulator.Count < maxBufferLength)
                        {
                            for (int j = bufferAccumulator.Count; j < maxBufferLength; j++)
                            {
                                bufferAccumulator.Add(flashDevice.InitialErasedContent);
                            }
                        }

                        if (!Write(bufferFirstAddress, lastSectorNumber, bufferAccumulator.ToArray()))
                        {
                            return false;
                        }

                        SetPercentCompleted((int)((100 * i)/(addresses.Length - 1)));

                        bufferFirstAddress = addresses[i];
                        lastSectorNumber = sectorNumber;
                        bufferAccumulator.Clear();
                    }
                    // Fills holes inside a block. For example, with a block starting at 0x100 and
                    // next address 0x105, 0x101 to 0x104 get the erased value. The flush test
                    // above keeps the count within maxBufferLength.
                    while (bufferFirstAddress + bufferAccumulator.Count < addresses[i])
                    {
                        bufferAccumulator.Add(flashDevice.InitialErasedContent);
                    }
                    bufferAccumulator.Add(memoryMap.Get(addresses[i]));
                    // Flushes when this is the last address or the next one lies past the last
                    // sector. Later out-of-range addresses are skipped by the range check, so
                    // nothing else would write this block.
                    if ((i + 1 == addresses.Length) || (addresses[i + 1] > lastFlashSector.EndAddress))
                    {
                        if (bufferAccumulator.Count > 0)
                        {
                            if (bufferAccumulator.Count < maxBufferLength)
                            {
                                for (int j = bufferAccumulator.Count; j < maxBufferLength; j++)
                                {
                                    bufferAccumulator.Add(flashDevice.InitialErasedContent);
                                }
                            }

                            bool bSucceded = Write(bufferFirstAddress, lastSectorNumber, bufferAccumulator.ToArray());

                            // Progress is set before the write result is checked, so a failed
                            // final write still advances it.
                            SetPercentCompleted((int)((100 * i) / addresses.Length));

                            if (!bSucceded)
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

        /// <summary>
        /// Writes one block; the external and SPIFI flash operations write theirs elsewhere.
        /// </summary>
        protected virtual bool Write(uint address, uint sectorNumber, byte[] data)
        {
            return mbl.WriteToFlash(address, sectorNumber, data);
        }

        public Lpc2xxxMblProgramFlashOperation(MBL mbl, MemoryMap memoryMap, FlashDevice flashDevice, int maxBufferLength)
        {
            this.mbl = mbl;
            this.memoryMap = memoryMap;
            this.flashDevice = flashDevice;
            this.maxBufferLength = maxBufferLength;
        }
    }
}
