namespace FlashMe.Flash_programming
{
    /// <summary>
    /// Writes mapped bytes to external flash in fixed-size blocks, padding each block with the erased
    /// value, as Lpc2xxxMblProgramFlashOperation does for flash.
    /// </summary>
    public class Lpc2xxxMblProgramExternalFlashOperation : Lpc2xxxMblProgramFlashOperation
    {
        public override string Name
        {
            get
            {
                return "Programming external FLASH";
            }
        }

        protected override bool Write(uint address, uint sectorNumber, byte[] data)
        {
            return mbl.WriteToExternalFlash(address, data);
        }

        public Lpc2xxxMblProgramExternalFlashOperation(MBL mbl, MemoryMap memoryMap, FlashDevice flashDevice, int maxBufferLength)
            : base(mbl, memoryMap, flashDevice, maxBufferLength)
        {
        }
    }
}
