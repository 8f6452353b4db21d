// Stand-in for the instrument SDK's PadfxTools: file transfers, to the instrument or between
// streams.
using System;
using System.IO;
using Ion.Sdk.Ici.Communication.Result;

namespace Ion.Sdk.Ici.Communication.Padfx
{
    public static class PadfxTools
    {
        private const int ChunkLength = 1024;

        /// <summary>
        /// Copies exactly length bytes from source to destination in chunks, polling shouldCancel
        /// before each chunk and reporting the percentage done after it (both may be null). False
        /// when canceled; EndOfStreamException when source ends early.
        /// </summary>
        public static bool CopyFile(Stream source, long length, Stream destination, Func<bool> shouldCancel, Action<int> reportProgress)
        {
            var buffer = new byte[ChunkLength];
            long copied = 0;

            while (copied < length)
            {
                if (shouldCancel != null && shouldCancel())
                    return false;

                int count = source.Read(buffer, 0, (int)Math.Min(buffer.Length, length - copied));
                if (count == 0)
                    throw new EndOfStreamException("The source ended after " + copied + " of " + length + " bytes.");

                destination.Write(buffer, 0, count);
                copied += count;
                reportProgress?.Invoke((int)(100 * copied / length));
            }

            reportProgress?.Invoke(100);
            return true;
        }

        /// <summary>
        /// Creates the file (and its folders) on the instrument, announcing its length; the
        /// instrument stores it once length bytes were written to the returned stream. A refused
        /// file or a write the instrument does not confirm throws IppCommandFailedException.
        /// </summary>
        public static Stream OpenWrite(IppConnection connection, string path, long length)
        {
            Execute(connection, "OPEN " + length + " " + path);
            return new PadfxStream(connection);
        }

        private static void Execute(IppConnection connection, string command)
        {
            string reply;
            try
            {
                reply = connection.Execute(command, null);
            }
            catch (TimeoutException ex)
            {
                throw new IppCommandFailedException(ex.Message, ex);
            }

            if (reply != "OK" && !reply.StartsWith("OK "))
                throw new IppCommandFailedException("The instrument answered '" + reply + "' to " + command.Split(' ')[0] + ".");
        }

        /// <summary>A write-only stream whose writes go to the instrument's open file.</summary>
        private class PadfxStream : Stream
        {
            private readonly IppConnection connection;

            public PadfxStream(IppConnection connection)
            {
                this.connection = connection;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                for (int done = 0; done < count; done += ChunkLength)
                    Execute(this.connection, "DATA " + Convert.ToBase64String(buffer, offset + done, Math.Min(ChunkLength, count - done)));
            }

            public override bool CanRead => false;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }
    }
}
