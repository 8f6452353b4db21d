namespace FlashMe.Flash_programming
{
    /// <summary>
    /// Writes a file into device memory through the ISP and forwards the tool's percentage to the
    /// progress bar.
    /// </summary>
    class SDPHostIspProgramRamOperation : Operation
    {
        private SDPHostIsp isp;
        private uint address;
        private string filename;

        public override string Name
        {
            get { return "Programming RAM"; }
        }

        public override bool Execute()
        {
            base.Execute();

            SetPercentCompleted(0);

            // The write result is ignored, so this step reports success even when sdphost fails.
            isp.WriteFileToMemory(address, filename, SetPercentCompleted);

            SetPercentCompleted(100);

            return true;
        }


        #region Constructors
        public SDPHostIspProgramRamOperation(SDPHostIsp isp, uint address, string filename)
        {
            this.isp = isp;
            this.address = address;
            this.filename = filename;
        }
        #endregion
    }
}
