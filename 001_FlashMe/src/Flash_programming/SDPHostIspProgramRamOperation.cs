/*
 * A step that loads one file into device memory at a fixed address through SDPHostIsp, with the
 * tool's reported percentages driving this step's progress.
 */
namespace FlashMe.Flash_programming
{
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

            // SetPercentCompleted is handed over as the progress callback. On failure the step
            // returns false, and progress stays at the last value the tool reported.
            if (!isp.WriteFileToMemory(address, filename, SetPercentCompleted)) return false;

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
