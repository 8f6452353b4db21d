/*
 * Writes a memory map into LPC43xx RAM by running an Lpc2xxxIspProgramRamOperation on the wrapped
 * Lpc2xxxIsp and re-raising its progress changes as this operation's own.
 */
namespace FlashMe.Flash_programming
{
    public class Lpc43xxIspProgramRamOperation : Operation
    {
        Lpc2xxxIspProgramRamOperation lpc2xxxProgramRamOperation;

        public override string Name { get { return "Programming RAM"; } }

        public override bool Execute()
        {
            return lpc2xxxProgramRamOperation.Execute();
        }

        public Lpc43xxIspProgramRamOperation(Lpc43xxIsp isp, MemoryMap memoryMap)
        {
            lpc2xxxProgramRamOperation = new Lpc2xxxIspProgramRamOperation(isp.Lpc2xxxIsp, memoryMap);
            lpc2xxxProgramRamOperation.PercentCompletedChange += (sender, e) => OnPercentCompletedChange(e);
        }
    }
}
