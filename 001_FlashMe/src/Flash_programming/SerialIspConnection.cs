/*
 * Adapts an already configured SerialPort to IIspConnection by passing each call straight through.
 * The port's line ending, encoding and open state come from whoever built it; this class never
 * opens or configures the port.
 */
using System.IO.Ports;

namespace FlashMe.Flash_programming
{
    public class SerialIspConnection : IIspConnection
    {
        #region Members
        private SerialPort serialPort;
        #endregion

        #region Properties
        public SerialPort SerialPort
        {
            get { return serialPort; }
        }
        #endregion

        #region Functions
        public void WriteLine(string line)
        {
            serialPort.WriteLine(line);
        }

        public string ReadLine()
        {
            return serialPort.ReadLine();
        }

        public void WriteData(byte[] buffer, int offset, int count, Packet.Directions rightDeviceIdx)
        {
            serialPort.Write(buffer, offset, count);
        }

        public int ReadData(byte[] buffer, int offset, int count, int timeoutInMs, Packet.Directions rightDeviceIdx)
        {
            // Returns how many bytes arrived, which may be fewer than count, so callers that need
            // a full block must loop.
            return serialPort.Read(buffer, offset, count);
        }
        #endregion

        #region Constructors
        public SerialIspConnection(SerialPort serialPort)
        {
            this.serialPort = serialPort;
        }
        #endregion
    }
}
