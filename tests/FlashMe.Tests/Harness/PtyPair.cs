using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace FlashMe.Tests.Harness
{
    /// <summary>
    /// A pseudo-terminal pair made by socat: HostPort is the program's end, DevicePort the stand-in's.
    /// </summary>
    public sealed class PtyPair : IDisposable
    {
        private readonly Process socat;
        public string Folder { get; }
        public string HostPort { get; }
        public string DevicePort { get; }

        public PtyPair()
        {
            // A new GUID per pair keeps pairs made by different tests in separate folders.
            Folder = Path.Combine(Path.GetTempPath(), "pty-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            HostPort = Path.Combine(Folder, "host");
            DevicePort = Path.Combine(Folder, "device");
            // raw and echo=0 pass bytes unchanged and echo nothing back; link= makes each pty
            // reachable at a fixed path in Folder.
            socat = Process.Start(new ProcessStartInfo("socat",
                $"pty,raw,echo=0,link={HostPort} pty,raw,echo=0,link={DevicePort}") { UseShellExecute = false });
            // This polls for up to 100 × 50 ms = 5 s, stopping as soon as both links exist.
            for (int i = 0; i < 100 && !(File.Exists(HostPort) && File.Exists(DevicePort)); i++)
                Thread.Sleep(50);
            if (!File.Exists(HostPort) || !File.Exists(DevicePort))
                throw new InvalidOperationException("socat did not create the pseudo-terminal pair");
        }

        public void Dispose()
        {
            // socat is killed only if it is still running. An InvalidOperationException from the
            // process is swallowed so disposal goes on to the folder.
            try { if (!socat.HasExited) socat.Kill(); socat.WaitForExit(2000); } catch (InvalidOperationException) { }
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    public static class Repo
    {
        /// <summary>The checkout's root: the folder that holds the solution.</summary>
        public static string Root
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                // The walk stops at the first ancestor that holds FlashMe.slnx; dir becomes null
                // past the file system root, and Root then throws.
                while (dir != null && !File.Exists(Path.Combine(dir.FullName, "FlashMe.slnx")))
                    dir = dir.Parent;
                return dir?.FullName ?? throw new DirectoryNotFoundException("FlashMe.slnx not found");
            }
        }
    }
}
