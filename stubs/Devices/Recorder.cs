// What a stand-in device was told, written line by line so a test can compare a run with its input.
using System;
using System.IO;
using System.Linq;

namespace Devices
{
    /// <summary>
    /// Record lines: "CMD &lt;text&gt;" for a command, "WRITE &lt;hex address&gt; &lt;hex bytes&gt;" for data stored
    /// in memory, "ERASE &lt;hex start&gt; &lt;hex end&gt;" for an erased range (end inclusive), "NOTE &lt;text&gt;"
    /// for anything else (a jump, a reset, a notification).
    /// </summary>
    public class Recorder : IDisposable
    {
        private readonly StreamWriter writer;

        public Recorder(string fileName)
        {
            writer = new StreamWriter(new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
        }

        public void Command(string text) => Line("CMD " + text);
        public void Note(string text) => Line("NOTE " + text);
        public void Erase(uint start, uint end) => Line($"ERASE {start:X8} {end:X8}");

        public void Write(uint address, byte[] data, int offset, int count) =>
            Line($"WRITE {address:X8} " + string.Concat(data.Skip(offset).Take(count).Select(b => b.ToString("X2"))));

        private void Line(string text)
        {
            lock (writer) writer.WriteLine(text);
        }

        public void Dispose() => writer.Dispose();
    }
}
