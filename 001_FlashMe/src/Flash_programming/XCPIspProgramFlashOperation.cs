namespace FlashMe.Flash_programming
{
    /// <summary>
    /// Runs BootCommander with the given file, reporting progress through its output.
    /// </summary>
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

            // The result is ignored, so this step always reports success.
            isp.WriteFileToExternalFlash(filename, SetPercentCompleted);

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
