/*
 * Erases flash through Stm32h7xxIsp, either sector by sector for just the sectors the memory map
 * touches, or by a mass erase of one bank. The constructor picks the bank from the device's first
 * sector address, and Execute picks the method from the erase type. Both paths check for a stop
 * request and report progress; a stop or an unacknowledged erase returns false.
 */
namespace FlashMe.Flash_programming
{
    public class Stm32h7xxIspEraseFlashOperation : Operation
    {
        private Stm32h7xxIsp isp;
        private MemoryMap memoryMap;
        private FlashDevice flashDevice;
        private EraseFlashOperationSettings.EraseTypes eraseType;
        /// <summary>
        /// 1 when the device's first sector starts in [0x08000000, 0x08100000), otherwise 2; used
        /// for both the mass erase and Name.
        /// </summary>
        private uint flashBankNumber;

        #region Operation methods

        public override string Name
        {
            get 
            { 
                if (flashBankNumber == 1)
                {
                    return "Erasing FLASH BANK 1"; 
                }
                else
                {
                    return "Erasing FLASH BANK 2";
                }
            }
        }

        /// <summary>
        /// Walks the addresses in order and erases a sector whenever its number differs from that
        /// of the previous in-range address, so addresses in sectors 0, 0, 1, 1 erase sectors 0 and
        /// 1 once each. Addresses outside the first-to-last sector span are skipped. Progress is
        /// the index share of all addresses, e.g. index 50 of 200 gives 25%.
        /// </summary>
        private bool EraseSectors()
        {
            uint currentSectorNumber = 0;
            uint previousSectorNumber = 0;
            
            uint[] addresses = memoryMap.Addresses;
            bool firstSector = true;

            SetPercentCompleted(0);
            for (int i = 0; i < addresses.Length; i++)
            {
                if (CheckForStop())
                {
                    return false;
                }
                Sector firstFlashSector = flashDevice.FlashSectorMap.GetSector(0);
                Sector lastFlashSector = flashDevice.FlashSectorMap.GetSector(flashDevice.FlashSectorMap.NumberOfSectors-1);
                if (addresses[i] >= firstFlashSector.StartAddress && addresses[i] <= lastFlashSector.EndAddress)
                {
                    currentSectorNumber = flashDevice.FlashSectorMap.GetSectorNumber(addresses[i]);

                    // firstSector forces the first erase, since previousSectorNumber starts at 0
                    // and would otherwise hide sector 0.
                    if (currentSectorNumber != previousSectorNumber || firstSector)
                    {
                        firstSector = false;
                        previousSectorNumber = currentSectorNumber;

                        bool erased = isp.EraseSectors(currentSectorNumber, currentSectorNumber);
                        SetPercentCompleted((100 * i) / addresses.Length);
                        if (!erased)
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

            if (!isp.EraseBank(flashBankNumber))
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

            // Any erase type other than EraseSectors goes to the bank mass erase.
            switch (eraseType)
            {
                case EraseFlashOperationSettings.EraseTypes.EraseSectors:
                {
                    return EraseSectors();
                }
                default:
                {
                    return EraseAll();
                }
            }
        }
        #endregion

        public Stm32h7xxIspEraseFlashOperation(Stm32h7xxIsp isp, MemoryMap memoryMap, FlashDevice flashDevice, EraseFlashOperationSettings.EraseTypes eraseType)
        {
            this.isp = isp;
            this.memoryMap = memoryMap;
            this.flashDevice = flashDevice;
            this.eraseType = eraseType;

            // Only the first sector decides; any start address outside the bank 1 range, lower or
            // higher, gives bank 2.
            if ((flashDevice.FlashSectorMap.GetSector(0).StartAddress >= Stm32h7xxIsp.FLASH_BANK_1_ADDRESS) && 
                (flashDevice.FlashSectorMap.GetSector(0).StartAddress < Stm32h7xxIsp.FLASH_BANK_2_ADDRESS))
            {
                    flashBankNumber = 1;
            }
            else
            {
                flashBankNumber = 2;
            }
        }
    }
}
