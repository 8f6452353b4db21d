/*
 * Erases on-chip flash over ISP. Execute chooses between two paths: a per-sector pass driven by
 * the image's addresses, or one command over every sector of the device. Both paths poll
 * CheckForStop and report progress through SetPercentCompleted. Each returns false on a stop or a
 * refused erase.
 */
namespace FlashMe.Flash_programming
{
    /// <summary>
    /// Erases LPC2xxx flash either sector by sector, covering only the sectors the memory map
    /// touches, or all sectors in one command.
    /// </summary>
    public class Lpc2xxxIspEraseFlashOperation : Operation
    {
        Lpc2xxxIsp isp;
        MemoryMap memoryMap;
        FlashDevice flashDevice;
        EraseFlashOperationSettings.EraseTypes eraseType;

        public override string Name
        {
            get { return "Erasing FLASH"; }
        }

        /// <summary>
        /// Walks the ascending image addresses and skips any outside the range from the first
        /// sector's start to the last sector's end. An empty map erases nothing and still reports
        /// 100 and returns true.
        /// </summary>
        private bool EraseSectors()
        {
            uint memoryMapSectorNumber, previousMemoryMapSectorNumber = 0;
            uint[] memoryMapAddresses = memoryMap.Addresses;
            // Needed because previousMemoryMapSectorNumber starts at 0: without this flag, an
            // image whose first address lies in sector 0 would never erase that sector.
            bool skippedFirstWord = false;

            SetPercentCompleted(0);
            for (int memoryMapIndex = 0; memoryMapIndex < memoryMapAddresses.Length; ++memoryMapIndex)
            {
                // Checked once per address, so a stop can land between sector erases but not
                // inside one.
                if (CheckForStop())
                    return false;

                //Only erase the sectors of interest.
                if (memoryMapAddresses[memoryMapIndex] >= flashDevice.FlashSectorMap.GetSector(0).StartAddress && memoryMapAddresses[memoryMapIndex] <= flashDevice.FlashSectorMap.GetSector(flashDevice.FlashSectorMap.NumberOfSectors - 1).EndAddress)
                {
                    memoryMapSectorNumber = flashDevice.FlashSectorMap.GetSectorNumber(memoryMapAddresses[memoryMapIndex]);
                    // Memory map addresses are ascending, so each sector is erased once, when its
                    // first address appears.
                    if (memoryMapSectorNumber != previousMemoryMapSectorNumber || skippedFirstWord == false)
                    {
                        skippedFirstWord = true;

                        previousMemoryMapSectorNumber = memoryMapSectorNumber;
                        isp.PrepareSectorsForWriteOperation(memoryMapSectorNumber, memoryMapSectorNumber);
                        bool result = isp.EraseSectors(memoryMapSectorNumber, memoryMapSectorNumber);
                        // Progress is the share of addresses already passed, for example index 250
                        // of 1000 gives 25. It is set before the erase result is checked.
                        SetPercentCompleted(100.0 * memoryMapIndex / memoryMapAddresses.Length);
                        if (!result)
                            return false;
                    }
                }
            }

            SetPercentCompleted(100);
            return true;
        }

        /// <summary>
        /// Prepares and then erases sector 0 through the last sector in single commands, checking
        /// for a stop before and after.
        /// </summary>
        private bool EraseAll()
        {
            SetPercentCompleted(0);
            if (CheckForStop())
                return false;
            if (!isp.PrepareSectorsForWriteOperation(0, flashDevice.FlashSectorMap.NumberOfSectors - 1))
                return false;
            if (!isp.EraseSectors(0, flashDevice.FlashSectorMap.NumberOfSectors - 1))
                return false;

            if (CheckForStop())
                return false;
            SetPercentCompleted(100);
            return true;
        }

        public override bool Execute()
        {
            base.Execute();

            // Any erase type other than EraseSectors goes to EraseAll.
            if (eraseType == EraseFlashOperationSettings.EraseTypes.EraseSectors)
                return EraseSectors();
            else
                return EraseAll();
        }

        public Lpc2xxxIspEraseFlashOperation(Lpc2xxxIsp isp, MemoryMap memoryMap, FlashDevice flashDevice, EraseFlashOperationSettings.EraseTypes eraseType)
        {
            this.isp = isp;
            this.memoryMap = memoryMap;
            this.flashDevice = flashDevice;
            this.eraseType = eraseType;
        }
    }
}
