/*
 * Programs LPC43xx flash from a memory map by packing its bytes into blocks of maxBufferLength
 * bytes, each starting on a multiple of that length. Each block is padded with the device's erased
 * value and written to the RAM buffer at bufferAddress. Its sector is then prepared, and the RAM
 * block is copied to flash at the block's start. A block is sent when the next address leaves it,
 * fills it or moves to another sector, and the final block is sent after the loop. The bank number
 * is chosen in the constructor the same way as in the erase operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FlashMe.Flash_programming
{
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
        /// Passed to WriteToRAM as the progress callback, so per-block RAM transfers leave this
        /// operation's percentage alone; that percentage follows the address index instead.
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
            List<byte> byteBuffer = new List<byte>(maxBufferLength);
            // The first address is read with no length check and no in-flash check, so the map
            // must hold at least one address, and that address must lie on the device.
            memoryMapSectorNumber = flashDevice.FlashSectorMap.GetSectorNumber(memoryMapAddresses[0]);
            previousMemoryMapSectorNumber = memoryMapSectorNumber;
            // Each copy is one block of maxBufferLength bytes on a block boundary, so bytes before
            // the first address in its block are the erased value.
            uint startAddress = memoryMapAddresses[0] - memoryMapAddresses[0] % (uint)maxBufferLength;
            // For example, with maxBufferLength 512 and a first address of 1300, startAddress is
            // 1024, and 276 erased-value bytes precede the first data byte.
            while (startAddress + byteBuffer.Count < memoryMapAddresses[0])
                byteBuffer.Add(flashDevice.InitialErasedContent);

            byteBuffer.Add(memoryMap.Get(memoryMapAddresses[0]));
            for (uint memoryMapIndex = 1; memoryMapIndex < memoryMapAddresses.Length; ++memoryMapIndex)
            {
                if (CheckForStop())
                    return false;

                if (memoryMapAddresses[memoryMapIndex] >= flashDevice.FlashSectorMap.GetSector(0).StartAddress && memoryMapAddresses[memoryMapIndex] <= flashDevice.FlashSectorMap.GetSector(flashDevice.FlashSectorMap.NumberOfSectors - 1).EndAddress)
                {
                    memoryMapSectorNumber = flashDevice.FlashSectorMap.GetSectorNumber(memoryMapAddresses[memoryMapIndex]);
                    // A chunk is flushed when the address lies past its block, the buffer is
                    // full, or the sector changes; a gap inside the block is filled with the
                    // erased value below.
                    if ((memoryMapAddresses[memoryMapIndex] - startAddress >= maxBufferLength || byteBuffer.Count >= maxBufferLength || memoryMapSectorNumber != previousMemoryMapSectorNumber))
                    {
                        // Short blocks are padded to full length, so CopyRAMToFlash always copies
                        // exactly maxBufferLength bytes.
                        if (byteBuffer.Count < maxBufferLength)
                        {
                            for (int i = byteBuffer.Count; i < maxBufferLength; ++i)
                                byteBuffer.Add(flashDevice.InitialErasedContent);
                        }

                        if (!isp.WriteToRAM(bufferAddress, byteBuffer.ToArray(), 0, byteBuffer.Count, DontSetOutsidePercentCompleted))
                            return false;

                        // The block being flushed belongs to the previous sector, because the
                        // current address may already lie in a new one.
                        isp.PrepareSectorsForWriteOperation(previousMemoryMapSectorNumber, previousMemoryMapSectorNumber, flashBank);
                        bool result = isp.CopyRAMToFlash(startAddress, bufferAddress, maxBufferLength);
                        // The ulong casts keep 100 * index from overflowing; with 101 addresses,
                        // index 50 gives 100*50/100 = 50. A one-address map never enters the loop,
                        // so the divisor Length-1 is never zero here.
                        SetPercentCompleted((int)(100 * (ulong)memoryMapIndex / ((ulong)memoryMapAddresses.Length - 1)));
                        if (!result)
                            return false;


                        // The next block starts at the current address rounded down to a multiple
                        // of maxBufferLength; the current byte is added below, after any gap is
                        // filled.
                        startAddress = memoryMapAddresses[memoryMapIndex] - memoryMapAddresses[memoryMapIndex] % (uint)maxBufferLength;
                        previousMemoryMapSectorNumber = memoryMapSectorNumber;
                        byteBuffer.Clear();
                    }

                    // Fills a gap inside the block with the erased value; for example, if the last
                    // buffered byte sits at offset 10 and the next address is at offset 14, three
                    // filler bytes are added.
                    while (startAddress + byteBuffer.Count < memoryMapAddresses[memoryMapIndex])
                        byteBuffer.Add(flashDevice.InitialErasedContent);
                    byteBuffer.Add(memoryMap.Get(memoryMapAddresses[memoryMapIndex]));
                }
            }

            // The remaining chunk is flushed after the last address, because no later address
            // triggers it.
            if (byteBuffer.Count > 0)
            {
                if (byteBuffer.Count < maxBufferLength)
                {
                    for (int i = byteBuffer.Count; i < maxBufferLength; ++i)
                        byteBuffer.Add(flashDevice.InitialErasedContent);
                }

                if (!isp.WriteToRAM(bufferAddress, byteBuffer.ToArray(), 0, byteBuffer.Count, DontSetOutsidePercentCompleted))
                    return false;

                // Uses the same send sequence as inside the loop: write to RAM, prepare the last
                // sector seen, then copy the full block.
                isp.PrepareSectorsForWriteOperation(previousMemoryMapSectorNumber, previousMemoryMapSectorNumber, flashBank);
                bool result = isp.CopyRAMToFlash(startAddress, bufferAddress, maxBufferLength);
                SetPercentCompleted(100);
                if (!result)
                    return false;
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

            // Bank 0 is chosen only when the first sector starts in [bank A, bank B); any other
            // start gives bank 1.
            if ((flashDevice.FlashSectorMap.GetSector(0).StartAddress >= Lpc43xxIsp.FLASH_BANK_A_ADDRESS) && (flashDevice.FlashSectorMap.GetSector(0).StartAddress < Lpc43xxIsp.FLASH_BANK_B_ADDRESS))
                this.flashBank = 0;
            else
                this.flashBank = 1;
        }
    }
}
