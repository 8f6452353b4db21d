// Stands in for the BT clamps' firmware-update mode (what FlashMe's BTClamps and
// BTClampsProgramFlashOperation talk to): the update request, the image size, the image, the image
// again for verification and its CRC-16. Not the real firmware.
using System;
using System.Linq;
using System.Text;

namespace Devices
{
    /// <summary>
    /// Options: base=&lt;address&gt; (where the received image is recorded, default 0).
    /// </summary>
    public static class BTClampsDevice
    {
        private const string UPDATE_REQUEST = "~SMc__NA{FWUPD}^";

        public static void Run(Channel channel, Recorder recorder, string[] options)
        {
            string baseOption = DeviceOptions.Get(options, "base");
            uint baseAddress = baseOption == null ? 0 : DeviceOptions.Number(baseOption);

            // The request has no line end: wait until the last bytes read are the request.
            var received = new StringBuilder();
            while (!received.ToString().EndsWith(UPDATE_REQUEST))
                received.Append((char)channel.ReadByte());
            recorder.Command(UPDATE_REQUEST);
            channel.Write("~ScM__NA{DONE}^ \r\n");

            int size = BitConverter.ToInt32(channel.ReadBytes(4), 0);
            recorder.Command("SIZE " + size);
            channel.Write("OK\n");

            byte[] image = channel.ReadBytes(size);
            recorder.Write(baseAddress, image, 0, size);
            channel.Write("FILEOK\n");

            bool verified = channel.ReadBytes(size).SequenceEqual(image);
            recorder.Note(verified ? "verify matches" : "verify differs");
            channel.Write(verified ? "FILEOK\n" : "FILEERR\n");

            // The CRC comes high byte first.
            byte[] crcBytes = channel.ReadBytes(2);
            ushort crc = (ushort)(crcBytes[0] << 8 | crcBytes[1]);
            bool crcMatches = crc == DeviceFiles.Crc16X25(image, 0, size);
            recorder.Command($"CRC {crc:X4}");
            recorder.Note(crcMatches ? "crc matches" : "crc differs");
            channel.Write(crcMatches ? "FILEOK\n" : "CRCERR\n");
        }
    }
}
