/*
 * Erases on-chip flash through MBL as an Operation. Execute picks the path from the erase type:
 * sector by sector over only the sectors the memory map touches, or every sector in one MBL call.
 * Both paths return false on a stop request or an MBL failure, without resetting progress.
 */
namespace FlashMe.Flash_programming
{
    public class Lpc2xxxMblEraseFlashOperation : Operation
    {
        private MBL mbl;
        private MemoryMap memoryMap;
        private FlashDevice flashDevice;

        private EraseFlashOperationSettings.EraseTypes eraseType;

        public override string Name 
        {
            get { return "Erasing FLASH"; }
        }

        /// <summary>
        /// Walks the map's addresses in array order and erases a sector when its number changes.
        /// Out-of-range addresses are skipped. A sector whose addresses are not adjacent in the
        /// array is erased again.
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
                    // isFirstOccurrence makes the first in-range address erase even in sector 0,
                    // which matches the initial lastSectorNumber.
                    if ((currentSectorNumber != lastSectorNumber) || isFirstOccurrence)
                    {
                        isFirstOccurrence = false;
                        lastSectorNumber = currentSectorNumber;
                        // This call takes the device's base address plus a start and end sector
                        // number. Passing the current sector for both erases just that sector.
                        bool bSucceded = mbl.EraseSectors(flashDevice.FlashSectorMap.GetSector(0).StartAddress, currentSectorNumber, currentSectorNumber);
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

        private bool EraseAll()
        {
            
            SetPercentCompleted(0);
            if (CheckForStop())
            {
                return false;
            }

            // Erases every sector in one call by passing the range 0 to NumberOfSectors - 1; for
            // example, 16 sectors gives 0 to 15.
            if (!mbl.EraseSectors(flashDevice.FlashSectorMap.GetSector(0).StartAddress, 0, flashDevice.FlashSectorMap.NumberOfSectors - 1))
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
            if (eraseType == EraseFlashOperationSettings.EraseTypes.EraseSectors)
            {
                return EraseSectors();
            }
            else
            {
                return EraseAll();
            }
        }

        public Lpc2xxxMblEraseFlashOperation(MBL mbl, MemoryMap memoryMap, FlashDevice flashDevice, EraseFlashOperationSettings.EraseTypes eraseType)
        {
            this.mbl = mbl;
            this.memoryMap = memoryMap;
            this.flashDevice = flashDevice;

            this.eraseType = eraseType;
        }
    }
}
