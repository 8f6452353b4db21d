namespace FlashMe.Flash_programming
{
    /// <summary>
    /// Writes mapped bytes to SPIFI flash in fixed-size blocks, padding each block with the erased
    /// value, as Lpc2xxxMblProgramFlashOperation does for flash.
    /// </summary>
    public class Lpc2xxxMblProgramSpifiFlashOperation : Lpc2xxxMblProgramFlashOperation
    {
        public override string Name
        {
            get
            {
                return "Programming spifi FLASH";
            }
        }

        protected override bool Write(uint address, uint sectorNumber, byte[] data)
        {
            return mbl.WriteToSpifiFlash(address, data);
        }

        public Lpc2xxxMblProgramSpifiFlashOperation(MBL mbl, MemoryMap memoryMap, FlashDevice flashDevice, int maxBufferLength)
            : base(mbl, memoryMap, flashDevice, maxBufferLength)
        {
        }
    }
}
