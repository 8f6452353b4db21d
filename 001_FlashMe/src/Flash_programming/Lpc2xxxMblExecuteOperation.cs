/*
 * Starts code on the target through MBL's Go, passing the address, the execution mode and whether
 * the code will return. Stop is checked once, before the call. Progress moves from 0 to 100 only
 * when Go succeeds.
 */
namespace FlashMe.Flash_programming
{
    public class Lpc2xxxMblExecuteOperation : Operation
    {
        private MBL mbl;
        private uint address;
        private Lpc2xxxIsp.ExecutionModes executionMode;
        private bool willReturn;

        public override string Name => "Executing";

        public override bool Execute()
        {
            base.Execute();

            if (CheckForStop())
            {
                return false;
            }

            SetPercentCompleted(0);
            if (!mbl.Go(address, executionMode, willReturn))
            {
                return false;
            }
            SetPercentCompleted(100);
            return true;
        }

        public Lpc2xxxMblExecuteOperation(MBL mbl, uint address, Lpc2xxxIsp.ExecutionModes executionMode, bool willReturn)
        {
            this.mbl = mbl;
            this.address = address;
            this.executionMode = executionMode;
            this.willReturn = willReturn;
        }
    }
}
