/*
 * Writes the memory map into target RAM through Stm32h7xxIsp, grouping runs of consecutive
 * addresses into writes of at most 256 bytes with no padding. For example, addresses 100, 101, 102
 * and 110 give a 3-byte write at 100 and a 1-byte write at 110.
 */
using System.Collections.Generic;

namespace FlashMe.Flash_programming
{
    public class Stm32h7xxIspProgramRamOperation : Operation
    {
        private Stm32h7xxIsp isp;
        private MemoryMap memoryMap;
        private const int MAX_BUFFER_LENGTH = 256;
        
        public override string Name
        {
            get { return "Programming RAM"; }
        }

        public override bool Execute()
        {
            base.Execute();

            uint[] addresses = memoryMap.Addresses;

            SetPercentCompleted(0);

            List<byte> buffer = new List<byte>();
            // addresses[0] requires a non-empty map; the first byte seeds the buffer so the loop
            // starts at index 1.
            uint bufferStartAddress = addresses[0];
            buffer.Add(memoryMap.Get(addresses[0]));

            for (uint i = 1; i < addresses.Length; i++)
            {
                if (CheckForStop())
                {
                    return false;
                }

                // A gap of any size, or a full 256-byte buffer, sends the current block, and the
                // address at i starts the next one.
                if ((addresses[i] - addresses[i - 1] != 1) || buffer.Count >= MAX_BUFFER_LENGTH)
                {
                    if (!isp.WriteToMemory(bufferStartAddress, buffer.ToArray()))
                    {
                        return false;
                    }

                    bufferStartAddress = addresses[i];
                    buffer.Clear();
                }

                buffer.Add(memoryMap.Get(addresses[i]));

                SetPercentCompleted(100d * i / addresses.Length);
            }

            // The last block is flushed after the loop, so a single-address image is written too.
            if (buffer.Count > 0)
            {
                if (!isp.WriteToMemory(bufferStartAddress, buffer.ToArray()))
                {
                    return false;
                }
            }
            
            SetPercentCompleted(100);
            return true;
        }

        public Stm32h7xxIspProgramRamOperation(Stm32h7xxIsp isp, MemoryMap memoryMap)
        {
            this.isp = isp;
            this.memoryMap = memoryMap;
        }
    }
}
