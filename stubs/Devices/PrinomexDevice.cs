// Stands in for the Prinomex board's checksum monitor (what FlashMe's PrinomexCheckSumProtocol talks
// to): 'C' answers the CRC-16 of its flash from byte 64 to the end, 'R' runs the firmware.
// Not the real firmware.
using System.Collections.Generic;
using System.Linq;

namespace Devices
{
    /// <summary>
    /// Options: sectors=&lt;flash device XML&gt; (the flash range, first sector start to last sector
    /// end); image=&lt;Intel HEX file&gt; (the flash contents; bytes it does not hold read 0xFF).
    /// </summary>
    public static class PrinomexDevice
    {
        public static void Run(Channel channel, Recorder recorder, string[] options)
        {
            List<System.Tuple<uint, uint>> sectors = DeviceFiles.ReadSectors(DeviceOptions.Get(options, "sectors"));
            uint start = sectors.First().Item1;
            var flash = Enumerable.Repeat((byte)0xFF, (int)(sectors.Last().Item2 - start + 1)).ToArray();
            string image = DeviceOptions.Get(options, "image");
            if (image != null)
            {
                foreach (var cell in DeviceFiles.ReadHex(image).Where(c => c.Key >= start && c.Key - start < flash.Length))
                    flash[cell.Key - start] = cell.Value;
            }

            while (true)
            {
                int command = channel.ReadByte();
                if (command == 'C')
                {
                    recorder.Command("C");
                    channel.WriteLine(DeviceFiles.Crc16X25(flash, 64, flash.Length - 64).ToString());
                }
                else if (command == 'R')
                {
                    recorder.Command("R");
                    recorder.Note("RUN");
                    return;
                }
            }
        }
    }
}
