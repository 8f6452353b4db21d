/*
 * Runs code on an LPC43xx by delegating to an Lpc2xxxIspExecuteOperation built on the wrapped
 * Lpc2xxxIsp; the inner operation's progress events are not subscribed here.
 */
namespace FlashMe.Flash_programming
{
    public class Lpc43xxIspExecuteOperation : Operation
    {
        Lpc2xxxIspExecuteOperation lpc2xxxIspExecuteOperation;

        public override string Name { get { return "Executing"; } }

        public override bool Execute()
        {
            return lpc2xxxIspExecuteOperation.Execute();
        }

        public Lpc43xxIspExecuteOperation(Lpc43xxIsp isp, uint address, Lpc2xxxIsp.ExecutionModes executionMode)
        {
            lpc2xxxIspExecuteOperation = new Lpc2xxxIspExecuteOperation(isp.Lpc2xxxIsp, address, executionMode);
        }
    }
}
