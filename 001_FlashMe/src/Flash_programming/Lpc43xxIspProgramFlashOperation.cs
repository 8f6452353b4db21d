using System;
using System.Collections.Generic;
using System.Linq;

namespace FlashMe.Flash_programming
{
    /// <summary>
    /// Programs flash in chunks: data is collected per sector into a RAM buffer of maxBufferLength
    /// bytes, then copied into flash.
    /// </summary>
    public class Lpc43xxIspProgramFlashOperation : Operation
    {
        Lpc43xxIsp isp;
        MemoryMap memoryMap;
        FlashDevice flashDevice;
        uint bufferAddress;
        int maxBufferLength;
        uint flashBank;

        public override string Name { get { return "Programming FLASH"; } }

        /// <summary>
        /// Passed to WriteToRAM so the per-chunk RAM transfer does not drive this operation's
        /// progress bar.
        /// </summary>
        void DontSetOutsidePercentCompleted(double value)
        {
        }

        public override bool Execute()
        {
            base.Execute();

            uint memoryMapSectorNumber, previousMemoryMapSectorNumber = 0;
            uint[] memoryMapAddresses = memoryMap.Addresses;

            SetPercentCompleted(0);
            List<byte> list = new List<byte>(maxBufferLength);
            // The first address is read without a range check and without a bounds check, so an
            // empty memory map throws here.
            memoryMapSectorNumber = flashDevice.FlashSectorMap.GetSectorNumber(memoryMapAddresses[0]);
            previousMemoryMapSectorNumber = memoryMapSectorNumber;
            uint startAddress = memoryMapAddresses[0];

            list.Add(memoryMap.Get(memoryMapAddresses[0]));
            for (uint memoryMapIndex = 1; memoryMapIndex < memoryMapAddresses.Length; ++memoryMapIndex)
            {
                if (CheckForStop())
                    return false;

                if (memoryMapAddresses[memoryMapIndex] >= flashDevice.FlashSectorMap.GetSector(0).StartAddress && memoryMapAddresses[memoryMapIndex] <= flashDevice.FlashSectorMap.GetSector(flashDevice.FlashSectorMap.NumberOfSectors - 1).EndAddress)
                {
                    memoryMapSectorNumber = flashDevice.FlashSectorMap.GetSectorNumber(memoryMapAddresses[memoryMapIndex]);
                    // A chunk is flushed when the addresses stop being contiguous, the buffer is
                    // full, or the sector changes; for example addresses 0x100 and 0x102 start a
                    // new chunk.
                    if ((memoryMapAddresses[memoryMapIndex] - memoryMapAddresses[memoryMapIndex - 1] != 1 || list.Count >= maxBufferLength || memoryMapSectorNumber != previousMemoryMapSectorNumber))
                    {
                        if (list.Count < maxBufferLength)
                        {
                            // Short chunks are padded with the erased value up to maxBufferLength
                            // because the copy always writes maxBufferLength bytes.
                            for (int i = list.Count; i < maxBufferLength; ++i)
                                list.Add(flashDevice.InitialErasedContent);
                        }

                        isp.WriteToRAM(bufferAddress, list.ToArray(), 0, list.Count, new SetPercentCompletedMethod(DontSetOutsidePercentCompleted));

                        // The prepare uses the sector of the chunk being flushed, not the sector
                        // of the address that caused the flush.
                        isp.PrepareSectorsForWriteOperation(previousMemoryMapSectorNumber, previousMemoryMapSectorNumber, flashBank);
                        bool result = isp.CopyRAMToFlash(startAddress, bufferAddress, maxBufferLength);
                        SetPercentCompleted((int)(100 * (ulong)memoryMapIndex / ((ulong)memoryMapAddresses.Length - 1)));
                        if (!result)
                            return false;


                        startAddress = memoryMapAddresses[memoryMapIndex];
                        previousMemoryMapSectorNumber = memoryMapSectorNumber;
                        list.Clear();
                    }

                    list.Add(memoryMap.Get(memoryMapAddresses[memoryMapIndex]));
                    // The last address triggers a final flush here, because the loop has no step
                    // after it ends.
                    if (memoryMapIndex + 1 == memoryMapAddresses.Length && list.Count > 0)
                    {
                        if (list.Count < maxBufferLength)
                        {
                            for (int i = list.Count; i < maxBufferLength; ++i)
                                list.Add(flashDevice.InitialErasedContent);
                        }

                        isp.WriteToRAM(bufferAddress, list.ToArray(), 0, list.Count, new SetPercentCompletedMethod(DontSetOutsidePercentCompleted));

                        isp.PrepareSectorsForWriteOperation(previousMemoryMapSectorNumber, previousMemoryMapSectorNumber, flashBank);
                        bool result = isp.CopyRAMToFlash(startAddress, bufferAddress, maxBufferLength);
                        SetPercentCompleted((int)(100 * (ulong)memoryMapIndex / ((ulong)memoryMapAddresses.Length - 1)));
                        if (!result)
                            return false;
                    }
                }
            }

            SetPercentCompleted(100);
            return true;
        }

        public Lpc43xxIspProgramFlashOperation(Lpc43xxIsp isp, MemoryMap memoryMap, FlashDevice flashDevice, uint bufferAddress, int maxBufferLength)
        {
            this.isp = isp;
            this.memoryMap = memoryMap;
            this.flashDevice = flashDevice;
            this.bufferAddress = bufferAddress;
            this.maxBufferLength = maxBufferLength;

            if ((flashDevice.FlashSectorMap.GetSector(0).StartAddress >= Lpc43xxIsp.FLASH_BANK_A_ADDRESS) && (flashDevice.FlashSectorMap.GetSector(0).StartAddress < Lpc43xxIsp.FLASH_BANK_B_ADDRESS))
                this.flashBank = 0;
            else
                this.flashBank = 1;
        }
    }
}
