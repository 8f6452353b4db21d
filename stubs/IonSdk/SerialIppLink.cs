// Stand-in for the instrument SDK's SerialIppLink: the serial port the instrument is attached to.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;

namespace Ion.Sdk.Ici.Communication.Ipp
{
    public class SerialIppLink
    {
        private readonly SerialPort port;
        private readonly List<byte> received = new List<byte>();

        public SerialIppLink(string portName, int baudrate)
        {
            this.port = new SerialPort(portName, baudrate);
        }

        /// <summary>Opens the port; a port that cannot be opened throws IOException or UnauthorizedAccessException.</summary>
        internal void Open(int writeTimeout)
        {
            this.port.ReadTimeout = 100;
            this.port.WriteTimeout = writeTimeout;
            this.port.Open();
            this.port.DiscardInBuffer();
        }

        internal void Close()
        {
            this.port.Close();
        }

        internal void WriteLine(string line)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(line + "\n");
            this.port.Write(bytes, 0, bytes.Length);
        }

        /// <summary>The next line without its line end, or null when none is complete within timeoutMs.</summary>
        internal string ReadLine(int timeoutMs)
        {
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            var buffer = new byte[256];

            while (true)
            {
                int end = this.received.IndexOf((byte)'\n');
                if (end >= 0)
                {
                    string line = Encoding.UTF8.GetString(this.received.GetRange(0, end).ToArray()).TrimEnd('\r');
                    this.received.RemoveRange(0, end + 1);
                    return line;
                }

                if (DateTime.UtcNow >= deadline)
                    return null;

                try
                {
                    int count = this.port.Read(buffer, 0, buffer.Length);
                    this.received.AddRange(new ArraySegment<byte>(buffer, 0, count));
                }
                catch (TimeoutException)
                {
                }
            }
        }
    }
}
