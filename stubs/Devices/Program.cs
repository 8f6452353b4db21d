// Stand-in devices: plays the hardware that FlashMe and IppFileUpload talk to (bootloaders, relays,
// the instrument) on the device end of a pseudo-terminal pair. Not the real firmware.
using System;
using System.Linq;
using System.Reflection;

namespace Devices
{
    public static class Program
    {
        /// <summary>
        /// Devices.exe &lt;Protocol&gt; &lt;devicePort&gt; &lt;recordFile&gt; [options...]: runs the class
        /// Devices.&lt;Protocol&gt;Device, whose static Run(Channel, Recorder, string[] options) serves the port
        /// until the other end goes away.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: Devices.exe <Protocol> <devicePort> <recordFile> [options...]");
                return 2;
            }
            var type = typeof(Program).Assembly.GetType("Devices." + args[0] + "Device");
            var run = type?.GetMethod("Run", BindingFlags.Public | BindingFlags.Static);
            if (run == null)
            {
                Console.Error.WriteLine("unknown protocol " + args[0]);
                return 2;
            }
            using (var channel = SerialChannel.Open(args[1]))
            using (var recorder = new Recorder(args[2]))
            {
                try
                {
                    run.Invoke(null, new object[] { channel, recorder, args.Skip(3).ToArray() });
                }
                catch (TargetInvocationException e) when (e.InnerException is ChannelClosedException)
                {
                }
            }
            return 0;
        }
    }
}
