// Byte channels for the stand-in devices: the pseudo-terminal end, and in-memory pipes that join a
// relay stand-in to the device behind it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace Devices
{
    public class ChannelClosedException : Exception
    {
    }

    /// <summary>A duplex byte stream as a device sees its serial line.</summary>
    public abstract class Channel : IDisposable
    {
        /// <summary>The next byte, or -1 when none arrives within timeoutMs (-1 waits for ever).</summary>
        public abstract int ReadByte(int timeoutMs = -1);
        public abstract void Write(byte[] buffer, int offset, int count);

        public void Write(byte[] buffer) => Write(buffer, 0, buffer.Length);
        public void Write(string text) => Write(Encoding.ASCII.GetBytes(text));
        public void WriteLine(string line) => Write(line + "\r\n");

        /// <summary>Reads up to '\n' and drops the line end; null on timeout.</summary>
        public string ReadLine(int timeoutMs = -1)
        {
            var sb = new StringBuilder();
            while (true)
            {
                int b = ReadByte(timeoutMs);
                if (b < 0) return null;
                if (b == '\n') return sb.ToString().TrimEnd('\r');
                sb.Append((char)b);
            }
        }

        public byte[] ReadBytes(int count, int timeoutMs = -1)
        {
            var data = new byte[count];
            for (int i = 0; i < count; i++)
            {
                int b = ReadByte(timeoutMs);
                if (b < 0) throw new TimeoutException();
                data[i] = (byte)b;
            }
            return data;
        }

        public virtual void Dispose()
        {
        }
    }

    /// <summary>The device end of a pseudo-terminal, read and written as a file.</summary>
    public class SerialChannel : Channel
    {
        private readonly FileStream stream;
        /// <summary>
        /// Writes go through their own stream: Mono's FileStream shares one buffer between reads and
        /// writes, so the reader thread could flush a pending write a second time.
        /// </summary>
        private readonly FileStream output;
        private readonly Pipe incoming = new Pipe();
        private readonly Thread reader;

        private SerialChannel(FileStream stream, FileStream output)
        {
            this.stream = stream;
            this.output = output;
            reader = new Thread(() =>
            {
                var buffer = new byte[4096];
                try
                {
                    int n;
                    while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                        incoming.Put(buffer, 0, n);
                }
                catch (IOException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
                incoming.Close();
            }) { IsBackground = true };
            reader.Start();
        }

        public static SerialChannel Open(string path) =>
            new SerialChannel(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1),
                new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1));

        public override int ReadByte(int timeoutMs = -1) => incoming.Take(timeoutMs);

        public override void Write(byte[] buffer, int offset, int count)
        {
            output.Write(buffer, offset, count);
            output.Flush();
        }

        public override void Dispose()
        {
            stream.Dispose();
            output.Dispose();
        }
    }

    /// <summary>A one-way byte queue.</summary>
    public class Pipe
    {
        private readonly Queue<byte> bytes = new Queue<byte>();
        private bool closed;

        public void Put(byte[] buffer, int offset, int count)
        {
            lock (bytes)
            {
                for (int i = 0; i < count; i++) bytes.Enqueue(buffer[offset + i]);
                Monitor.PulseAll(bytes);
            }
        }

        public void Close()
        {
            lock (bytes)
            {
                closed = true;
                Monitor.PulseAll(bytes);
            }
        }

        /// <summary>Waits for a byte; -1 on timeout, ChannelClosedException once closed and empty.</summary>
        public int Take(int timeoutMs)
        {
            lock (bytes)
            {
                var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
                while (bytes.Count == 0)
                {
                    if (closed) throw new ChannelClosedException();
                    if (timeoutMs < 0) Monitor.Wait(bytes);
                    else
                    {
                        var left = deadline - DateTime.UtcNow;
                        if (left <= TimeSpan.Zero || !Monitor.Wait(bytes, left)) if (bytes.Count == 0) return -1;
                    }
                }
                return bytes.Dequeue();
            }
        }

        public int Count
        {
            get { lock (bytes) return bytes.Count; }
        }
    }

    /// <summary>
    /// One end of an in-memory duplex link: a relay stand-in holds one end and runs the device behind
    /// it on the other (PipeChannel.CreatePair).
    /// </summary>
    public class PipeChannel : Channel
    {
        private readonly Pipe input;
        private readonly Pipe output;

        private PipeChannel(Pipe input, Pipe output)
        {
            this.input = input;
            this.output = output;
        }

        public static void CreatePair(out PipeChannel a, out PipeChannel b)
        {
            var ab = new Pipe();
            var ba = new Pipe();
            a = new PipeChannel(ba, ab);
            b = new PipeChannel(ab, ba);
        }

        /// <summary>How many bytes wait to be read.</summary>
        public int Available => input.Count;

        public override int ReadByte(int timeoutMs = -1) => input.Take(timeoutMs);

        public override void Write(byte[] buffer, int offset, int count) => output.Put(buffer, offset, count);

        public override void Dispose() => output.Close();
    }
}
