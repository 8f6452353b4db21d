/*
 * Erases SPIFI flash through MBL as an Operation. Execute picks the path from the erase type: only
 * the sectors the memory map touches, or every sector of the device. Each MBL call takes one
 * sector's start address. A stop request or any failed call returns false at once.
 */
namespace FlashMe.Flash_programming
{
    public class Lpc2xxxMblEraseSpifiFlashOperation : Operation
    {
        private MBL mbl;
        private MemoryMap memoryMap;
        private FlashDevice flashDevice;

        private EraseFlashOperationSettings.EraseTypes eraseType;

        public override string Name 
        {
            get { return "Erasing spifi FLASH"; }
        }

        /// <summary>
        /// Walks the addresses in array order and erases a sector when its number changes, skipping
        /// out-of-range addresses. A sector whose addresses are not adjacent is erased again.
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
                    if ((currentSectorNumber != lastSectorNumber) || isFirstOccurrence)
                    {
                        isFirstOccurrence = false;
                        lastSectorNumber = currentSectorNumber;
                        // The SPIFI erase takes the sector's start address, not its number.
                        bool bSucceded = mbl.EraseSpifiSectors(flashDevice.FlashSectorMap.GetSector(currentSectorNumber).StartAddress);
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
        /// Unlike the on-chip whole erase, this issues one call per sector and polls for a stop
        /// before each one.
        /// </summary>
        private bool EraseAll()
        {
            SetPercentCompleted(0);

            if (CheckForStop())
            {
                return false;
            }

            uint numberOfSectors = flashDevice.FlashSectorMap.NumberOfSectors;

            for (uint i = 0; i < numberOfSectors; i++)
            {
                if (CheckForStop())
                {
                    return false;
                }
                if (!mbl.EraseSpifiSectors(flashDevice.FlashSectorMap.GetSector(i).StartAddress))
                {
                    return false;
                }
                // Progress counts sectors already started, so with 8 sectors, after index 3 it
                // reads 100*3/8 = 37. It reaches 100 only after the loop.
                SetPercentCompleted(100 * i / numberOfSectors);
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

        public Lpc2xxxMblEraseSpifiFlashOperation(MBL mbl, MemoryMap memoryMap, FlashDevice flashDevice, EraseFlashOperationSettings.EraseTypes eraseType)
        {
            this.mbl = mbl;
            this.memoryMap = memoryMap;
            this.flashDevice = flashDevice;

            this.eraseType = eraseType;
        }
    }
}
