/*
 * Wraps XCPIsp.WriteFileToExternalFlash as one operation for a given file: progress starts at 0,
 * each percentage the tool prints updates it through SetPercentCompleted, and a successful run
 * ends at 100.
 */
namespace FlashMe.Flash_programming
{
    class XCPIspProgramFlashOperation : Operation
    {
        private XCPIsp isp;
        private string filename;

        public override string Name
        {
            get { return "Programming Flash"; }
        }

        public override bool Execute()
        {
            base.Execute();
            
            SetPercentCompleted(0);

            // A failed run returns false and leaves progress at the last reported percentage.
            if (!isp.WriteFileToExternalFlash(filename, SetPercentCompleted)) return false;

            SetPercentCompleted(100);
            return true;
        }

        public XCPIspProgramFlashOperation(XCPIsp isp, string filename)
        {
            this.isp = isp;
            this.filename = filename;
        }
    }
}
