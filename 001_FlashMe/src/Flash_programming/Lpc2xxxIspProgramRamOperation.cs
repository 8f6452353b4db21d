namespace FlashMe.Flash_programming
{
    /// <summary>
    /// Writes the image to RAM at its own addresses, one ISP write per run of consecutive
    /// addresses, without padding.
    /// </summary>
    public class Lpc2xxxIspProgramRamOperation : Operation
    {
        private Lpc2xxxIsp isp;
        private MemoryMap memoryMap;

        public override string Name
        {
            get { return "Programming RAM"; }
        }

        public override bool Execute()
        {
            base.Execute();

            uint[] addresses = memoryMap.Addresses;
            SetPercentCompleted(0);

            int runStart = 0;
            for (int i = 1; i <= addresses.Length; i++)
            {
                // A run ends before a gap and at the last address.
                if (i < addresses.Length && addresses[i] - addresses[i - 1] == 1)
                {
                    continue;
                }

                if (CheckForStop())
                {
                    return false;
                }

                byte[] buffer = new byte[i - runStart];
                for (int j = 0; j < buffer.Length; j++)
                {
                    buffer[j] = memoryMap.Get(addresses[runStart + j]);
                }

                // The write reports its own progress; it is scaled to this run's share of the
                // image.
                int bytesBefore = runStart;
                SetPercentCompletedMethod setRunPercentCompleted = percent =>
                    SetPercentCompleted((bytesBefore + System.Math.Min(percent, 100) * buffer.Length / 100) * 100 / addresses.Length);
                if (!isp.WriteToRAM(addresses[runStart], buffer, 0, buffer.Length, setRunPercentCompleted))
                {
                    return false;
                }

                runStart = i;
            }

            SetPercentCompleted(100);
            return true;
        }

        public Lpc2xxxIspProgramRamOperation(Lpc2xxxIsp isp, MemoryMap memoryMap)
        {
            this.isp = isp;
            this.memoryMap = memoryMap;
        }
    }
}
