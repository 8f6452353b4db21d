/*
 * Resets the target through MBL. A stop request before the call returns false without resetting.
 * Otherwise progress reaches 100 even when the reset fails, and MBL's result is returned.
 */
namespace FlashMe.Flash_programming
{
    public class Lpc2xxxMblResetOperation : Operation
    {
        private MBL mbl;

        public override string Name 
        {
            get { return "Resetting the device"; }
        }

        private bool Reset()
        {
            SetPercentCompleted(0);
            if (CheckForStop())
            {
                return false;
            }
            bool bSucceded = mbl.Reset();
            SetPercentCompleted(100);
            return bSucceded;
        }

        public override bool Execute()
        {
            base.Execute();
            return Reset();
        }

        public Lpc2xxxMblResetOperation(MBL mbl)
        {
            this.mbl = mbl;
        }
    }
}
