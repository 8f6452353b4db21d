using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using FlashMe.Flash_programming;

namespace FlashMe.Tests.Harness
{
    /// <summary>
    /// A stand-in device (Devices.exe &lt;protocol&gt;) on the device end of its own pseudo-terminal pair,
    /// recording into a file; HostPort is the port FlashMe opens. Dispose ends the device.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        private readonly PtyPair pty = new PtyPair();
        private readonly Process device;

        public string HostPort => pty.HostPort;
        public string RecordFile => Path.Combine(pty.Folder, "record.txt");

        public StandIn(string protocol, params string[] options)
        {
            string exe = Path.Combine(Repo.Root, "stubs", "Devices", "bin", "Debug", "Devices.exe");
            device = Process.Start(new ProcessStartInfo("mono",
                $"\"{exe}\" {protocol} \"{pty.DevicePort}\" \"{RecordFile}\" " + string.Join(" ", options.Select(o => "\"" + o + "\"")))
                { UseShellExecute = false });
            // The record file appears once the device holds its port.
            for (int i = 0; i < 200 && !File.Exists(RecordFile); i++)
                Thread.Sleep(50);
        }

        /// <summary>The record's lines so far.</summary>
        public string[] Lines
        {
            get
            {
                using (var reader = new StreamReader(new FileStream(RecordFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    return reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        /// <summary>The bytes the WRITE lines put at each address (later lines win).</summary>
        public Dictionary<uint, byte> Memory
        {
            get
            {
                var memory = new Dictionary<uint, byte>();
                foreach (string[] words in Lines.Select(l => l.Split(' ')).Where(w => w[0] == "WRITE"))
                {
                    uint address = uint.Parse(words[1], NumberStyles.HexNumber);
                    for (int i = 0; i < words[2].Length / 2; i++)
                        memory[address + (uint)i] = byte.Parse(words[2].Substring(2 * i, 2), NumberStyles.HexNumber);
                }
                return memory;
            }
        }

        /// <summary>The ERASE lines as "start-end" in hex.</summary>
        public string[] Erased => Lines.Where(l => l.StartsWith("ERASE ")).Select(l => l.Substring(6).Replace(' ', '-')).ToArray();

        /// <summary>Waits for the device to finish (it ends after a jump to the program).</summary>
        public bool Ended(int timeoutMs = 5000) => device.WaitForExit(timeoutMs);

        public void Dispose()
        {
            try { if (!device.HasExited) device.Kill(); device.WaitForExit(2000); } catch (InvalidOperationException) { }
            pty.Dispose();
        }
    }

    /// <summary>
    /// A temporary folder with the files a project names: Intel HEX images, flash device XML files
    /// and the project file itself. Dispose deletes it.
    /// </summary>
    public sealed class ProjectFiles : IDisposable
    {
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "project-" + Guid.NewGuid().ToString("N"));

        public ProjectFiles()
        {
            Directory.CreateDirectory(Folder);
        }

        /// <summary>An Intel HEX file of one block of data; returns its path.</summary>
        public string Hex(string name, uint address, byte[] data) => Hex(name, (address, data));

        /// <summary>
        /// An Intel HEX file of blocks of data, with gaps between them (each an extended linear
        /// address, then 16-byte data records); returns its path.
        /// </summary>
        public string Hex(string name, params (uint Address, byte[] Data)[] blocks)
        {
            var text = new StringBuilder();
            foreach ((uint address, byte[] data) in blocks)
            {
                text.Append(Record(0, 4, new[] { (byte)(address >> 24), (byte)(address >> 16) }));
                for (int i = 0; i < data.Length; i += 16)
                    text.Append(Record((address + (uint)i) & 0xFFFF, 0, data.Skip(i).Take(16).ToArray()));
            }
            string fileName = Path.Combine(Folder, name);
            File.WriteAllText(fileName, text + Record(0, 1, new byte[0]));
            return fileName;
        }

        private static string Record(uint offset, byte type, byte[] data)
        {
            byte[] bytes = new[] { (byte)data.Length, (byte)(offset >> 8), (byte)offset, type }.Concat(data).ToArray();
            byte sum = (byte)-bytes.Sum(b => b);
            return ":" + string.Concat(bytes.Select(b => b.ToString("X2"))) + sum.ToString("X2") + "\n";
        }

        /// <summary>A flash device XML file (as FlashDevice reads it) of count equal sectors from start, erased to 0xFF; returns its path.</summary>
        public string FlashDevice(string name, uint start, uint sectorSize, int count)
        {
            string fileName = Path.Combine(Folder, name);
            File.WriteAllText(fileName, "<FlashDevice><FlashSectorMap><Sectors>"
                + string.Concat(Enumerable.Range(0, count).Select(i => $"<Sector><StartAddress>{start + i * sectorSize}</StartAddress>"
                    + $"<EndAddress>{start + (i + 1) * sectorSize - 1}</EndAddress></Sector>"))
                + "</Sectors></FlashSectorMap><InitialErasedContent>255</InitialErasedContent></FlashDevice>");
            return fileName;
        }

        /// <summary>
        /// Writes the project file from its Step elements and loads it as the windows do
        /// (SerializationMethods.XmlDeserialize, Project.FromXml); every step gets portName as the
        /// windows set it before running.
        /// </summary>
        public Project Load(string portName, string steps)
        {
            string fileName = Path.Combine(Folder, "project.fmp");
            File.WriteAllText(fileName, "<Project><Steps>" + steps + "</Steps></Project>");
            Project project = Project.FromXml((Project.XmlProject)global::Utility.SerializationMethods.XmlDeserialize(fileName, typeof(Project.XmlProject)));
            foreach (Step step in project.Steps)
                step.Operation.ProtocolSettings.ComPortName = portName;
            return project;
        }

        /// <summary>A TargetsSettings element of one target with an image and a flash device file.</summary>
        public static string Target(string hexFile, string flashDeviceFile, string selectCondition = "(true)")
        {
            return $"<TargetsSettings><TargetSettings><SelectCondition>{selectCondition}</SelectCondition><MemoryMapSettings><HexFileName>{hexFile}</HexFileName>"
                + $"</MemoryMapSettings><FlashDeviceFileName>{flashDeviceFile}</FlashDeviceFileName></TargetSettings></TargetsSettings>";
        }

        /// <summary>Bytes that differ from their neighbours and are never the erased value 0xFF.</summary>
        public static byte[] Pattern(int length, int seed = 0) =>
            Enumerable.Range(0, length).Select(i => (byte)((i * 7 + seed) % 251)).ToArray();

        public void Dispose()
        {
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
