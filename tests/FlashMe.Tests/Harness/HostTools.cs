using System;
using System.IO;
using System.Linq;

namespace FlashMe.Tests.Harness
{
    public static class HostToolsPath
    {
        /// <summary>
        /// Puts stubs/HostTools/path (blhost.exe, sdphost.exe, BootCommander.exe) first on PATH, as
        /// the Makefile does, so FlashMe finds the tool stand-ins by name.
        /// </summary>
        public static void Ensure()
        {
            string folder = Path.Combine(Repo.Root, "stubs", "HostTools", "path");
            string path = Environment.GetEnvironmentVariable("PATH") ?? "";
            if (!path.Split(Path.PathSeparator).Contains(folder))
                Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + path);
        }
    }
}
