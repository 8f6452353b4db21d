/*
 * Runs the GO command at a fixed address as one operation: a stop request before sending returns
 * false, and progress moves from 0 to 100 only if the command is acknowledged.
 */
namespace FlashMe.Flash_programming
{
    public class Stm32h7xxIspExecuteOperation : Operation
    {
        private Stm32h7xxIsp isp;
        private uint address;

        public override string Name
        {
            get { return "Executing"; }
        }

        public override bool Execute()
        {
            base.Execute();

            if (CheckForStop())
            {
                return false;
            }

            SetPercentCompleted(0);
            if (!isp.Go(address))
            {
                return false;
            }

            SetPercentCompleted(100);
            return true;
        }

        public Stm32h7xxIspExecuteOperation(Stm32h7xxIsp isp, uint address)
        {
            this.isp = isp;
            this.address = address;
        }
    }
}
