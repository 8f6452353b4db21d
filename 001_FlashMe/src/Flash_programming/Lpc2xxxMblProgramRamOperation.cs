/*
 * Copies a memory map into target RAM through MBL's WriteToRAM. Bytes are grouped into runs of
 * consecutive addresses of at most 2048 bytes. Any gap starts a new run, and unlike flash
 * programming no padding is added. An empty address list throws at addresses[0].
 */
using System.Collections.Generic;
using System.Linq;

namespace FlashMe.Flash_programming
{
    public class Lpc2xxxMblProgramRamOperation : Operation
    {
        private MBL mbl;
        private MemoryMap memoryMap;

        public override string Name
        {
            get
            {
                return "Programming RAM";
            }
        }

        public override bool Execute()
        {
            base.Execute();

            uint[] addresses = memoryMap.Addresses;
            SetPercentCompleted(0);

            List<byte> bufferAccumulator = new List<byte>();

            uint bufferFirstAddress = addresses[0];

            bufferAccumulator.Add(memoryMap.Get(addresses[0]));
            for (uint i = 1; i < addresses.Length; i++)
            {
                if (CheckForStop())
                {
                    return false;
                }
                // Flushes on a gap or when the run would exceed 2048 bytes. For example, a run
                // starting at 0x1000 holds 0x1000 to 0x17FF, and 0x1800 (difference 2048) starts a
                // new one.
                if ((addresses[i] - addresses[i - 1] != 1) || (addresses[i] - bufferFirstAddress > 2047))
                {
                    bool bSucceded = mbl.WriteToRAM(bufferFirstAddress, bufferAccumulator.ToArray());
                    if (!bSucceded)
                    {
                        return false;
                    }
                    SetPercentCompleted((int)((100 * i) / (addresses.Length - 1)));
                    bufferFirstAddress = addresses[i];
                    bufferAccumulator.Clear();
                }
                bufferAccumulator.Add(memoryMap.Get(addresses[i]));
                // Progress is updated per byte, not only per run.
                SetPercentCompleted((int)((100 * i) / (addresses.Length - 1)));
            }

            // The last chunk is written after the loop, so a single address is written too.
            if (bufferAccumulator.Count > 0)
            {
                bool bSucceded = mbl.WriteToRAM(bufferFirstAddress, bufferAccumulator.ToArray());
                if (!bSucceded)
                {
                    return false;
                }
                SetPercentCompleted(100);
            }

            return true;
        }

        public Lpc2xxxMblProgramRamOperation(MBL mbl, MemoryMap memoryMap)
        {
            this.mbl = mbl;
            this.memoryMap = memoryMap;
        }
    }
}
