/*
 * Erases external flash through MBL as an Operation. Execute picks the path from the erase type:
 * sector by sector over only the sectors the memory map touches, or the whole device in one MBL
 * call. Both paths return false on a stop request or on any MBL failure, leaving progress where it
 * was.
 */
namespace FlashMe.Flash_programming
{
    public class Lpc2xxxMblEraseExternalFlashOperation : Operation
    {
        private MBL mbl;
        private MemoryMap memoryMap;
        private FlashDevice flashDevice;

        private EraseFlashOperationSettings.EraseTypes eraseType;

        public override string Name 
        {
            get { return "Erasing external FLASH"; }
        }

        /// <summary>
        /// Walks the map's addresses in array order and erases a sector when its number differs
        /// from the last one erased. Addresses outside the first-to-last sector range are skipped.
        /// If a sector's addresses are not adjacent in the array, that sector is erased more than
        /// once.
        /// </summary>
        private bool EraseSectors()
        {
            uint currentSectorNumber = 0;
            uint lastSectorNumber = 0;
            uint[] addresses = memoryMap.Addresses;
            bool isFirstOccurrence;

            isFirstOccurrence = true;
            SetPercentCompleted(0);
            for (int i = 0; i < addresses.Length; i++)
            {
                if (CheckForStop())
                {
                    return false;
                }
                if (addresses[i] >= flashDevice.FlashSectorMap.GetSector(0).StartAddress && addresses[i] <= flashDevice.FlashSectorMap.GetSector(flashDevice.FlashSectorMap.NumberOfSectors - 1).EndAddress)
                {
                    currentSectorNumber = flashDevice.FlashSectorMap.GetSectorNumber(addresses[i]);
                    // isFirstOccurrence forces the first in-range address to erase even when it
                    // lies in sector 0, which equals the initial lastSectorNumber.
                    if ((currentSectorNumber != lastSectorNumber) || isFirstOccurrence)
                    {
                        isFirstOccurrence = false;
                        lastSectorNumber = currentSectorNumber;
                        // The external erase takes the sector's start address, not its number.
                        bool bSucceded = mbl.EraseExternalSectors(flashDevice.FlashSectorMap.GetSector(currentSectorNumber).StartAddress);
                        // Progress is the share of addresses walked, e.g. i = 250 of 1000 gives
                        // 25, and is set before the result is checked.
                        SetPercentCompleted(100 * i / addresses.Length);
                        if (!bSucceded)
                        {
                            return false;
                        }
                    }
                }
            }
            SetPercentCompleted(100);
            return true;
        }

        /// <summary>
        /// Stop is polled only before and after the single whole-device erase call.
        /// </summary>
        private bool EraseAll()
        {
            SetPercentCompleted(0);

            if (CheckForStop())
            {
                return false;
            }

            if(!mbl.EraseExternalFlash())
            {
                return false;
            }

            if (CheckForStop())
            {
                return false;
            }

            SetPercentCompleted(100);
            return true;
        }

        public override bool Execute()
        {
            base.Execute();
            // Any erase type other than EraseSectors takes the whole-device path.
            if (eraseType == EraseFlashOperationSettings.EraseTypes.EraseSectors)
            {
                return EraseSectors();
            }
            else
            {
                return EraseAll();
            }
        }

        public Lpc2xxxMblEraseExternalFlashOperation(MBL mbl, MemoryMap memoryMap, FlashDevice flashDevice, EraseFlashOperationSettings.EraseTypes eraseType)
        {
            this.mbl = mbl;
            this.memoryMap = memoryMap;
            this.flashDevice = flashDevice;

            this.eraseType = eraseType;
        }
    }
}
