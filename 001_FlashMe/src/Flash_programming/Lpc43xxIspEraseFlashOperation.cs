/*
 * Erases one LPC43xx flash bank through Lpc43xxIsp. It either erases all sectors in one command or
 * erases only the sectors that the memory map's addresses fall in. The constructor picks bank 0 or
 * 1 from where the device's first sector starts. That bank number goes into every prepare and
 * erase command and into the displayed name. Execute runs the base step and then one of the two
 * paths; both check for a stop request and report progress from 0 to 100.
 */
namespace FlashMe.Flash_programming
{
    public class Lpc43xxIspEraseFlashOperation : Operation
    {
        Lpc43xxIsp isp;
        MemoryMap memoryMap;
        FlashDevice flashDevice;
        EraseFlashOperationSettings.EraseTypes eraseType;
        uint flashBank;

        public override string Name
        {
            get
            {
                if (flashBank == 0)
                    return "Erasing FLASH A";
                else
                    return "Erasing FLASH B";
            }
        }

        /// <summary>
        /// Walks the map's addresses in order and skips any outside the device's first-to-last
        /// sector range. A sector is erased when its number differs from the last one erased, so a
        /// run of addresses in one sector costs one erase.
        /// </summary>
        private bool EraseSectors()
        {
            uint memoryMapSectorNumber, previousMemoryMapSectorNumber = 0;
            uint[] memoryMapAddresses = memoryMap.Addresses;
            bool skippedFirstWord = false;

            SetPercentCompleted(0);
            for (int memoryMapIndex = 0; memoryMapIndex < memoryMapAddresses.Length; ++memoryMapIndex)
            {
                if (CheckForStop())
                    return false;

                //Only erase the sectors of interest.
                if (memoryMapAddresses[memoryMapIndex] >= flashDevice.FlashSectorMap.GetSector(0).StartAddress && memoryMapAddresses[memoryMapIndex] <= flashDevice.FlashSectorMap.GetSector(flashDevice.FlashSectorMap.NumberOfSectors - 1).EndAddress)
                {
                    memoryMapSectorNumber = flashDevice.FlashSectorMap.GetSectorNumber(memoryMapAddresses[memoryMapIndex]);
                    // The skippedFirstWord flag makes the first in-range address erase its sector
                    // even when that sector number is 0, which equals the starting value of
                    // previousMemoryMapSectorNumber.
                    if (memoryMapSectorNumber != previousMemoryMapSectorNumber || skippedFirstWord == false)
                    {
                        skippedFirstWord = true;

                        previousMemoryMapSectorNumber = memoryMapSectorNumber;
                        isp.PrepareSectorsForWriteOperation(memoryMapSectorNumber, memoryMapSectorNumber, flashBank);
                        bool result = isp.EraseSectors(memoryMapSectorNumber, memoryMapSectorNumber, flashBank);
                        // Progress is the share of addresses visited; for example, index 50 of 200
                        // addresses gives 25.
                        SetPercentCompleted((100 * memoryMapIndex) / memoryMapAddresses.Length);
                        if (!result)
                            return false;
                    }
                }
            }

            SetPercentCompleted(100);
            return true;
        }

        private bool EraseAll()
        {
            SetPercentCompleted(0);
            if (CheckForStop())
                return false;
            // Prepares and erases sectors 0 to NumberOfSectors-1 with one command each; with 15
            // sectors that is "P 0 14 bank" followed by "E 0 14 bank".
            if (!isp.PrepareSectorsForWriteOperation(0, flashDevice.FlashSectorMap.NumberOfSectors - 1, flashBank))
                return false;
            if (!isp.EraseSectors(0, flashDevice.FlashSectorMap.NumberOfSectors - 1, flashBank))
                return false;

            if (CheckForStop())
                return false;
            SetPercentCompleted(100);
            return true;
        }

        public override bool Execute()
        {
            base.Execute();

            if (eraseType == EraseFlashOperationSettings.EraseTypes.EraseSectors)
                return EraseSectors();
            else
                return EraseAll();
        }

        public Lpc43xxIspEraseFlashOperation(Lpc43xxIsp isp, MemoryMap memoryMap, FlashDevice flashDevice, EraseFlashOperationSettings.EraseTypes eraseType)
        {
            this.isp = isp;
            this.memoryMap = memoryMap;
            this.flashDevice = flashDevice;
            this.eraseType = eraseType;

            // Bank 0 is chosen when the first sector starts at or above bank A's address and below
            // bank B's. Any other start, including one below bank A, selects bank 1.
            if ((flashDevice.FlashSectorMap.GetSector(0).StartAddress >= Lpc43xxIsp.FLASH_BANK_A_ADDRESS) && (flashDevice.FlashSectorMap.GetSector(0).StartAddress < Lpc43xxIsp.FLASH_BANK_B_ADDRESS))
                this.flashBank = 0;
            else
                this.flashBank = 1;
        }
    }
}
