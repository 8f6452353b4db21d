/*
 * Talks to the target over a serial line using single-character commands. Connect must run first:
 * it opens the port, and each command checks that the port is open and throws otherwise.
 * GetFlashCrc sends 'C' and reads the CRC back as a text line, while RunFlash sends 'R' and reads
 * nothing. Dispose closes the port if one is held.
 */
using System;
using System.Text;
using System.IO.Ports;
namespace FlashMe.Flash_programming
{
    public class PrinomexCheckSumProtocol : IDisposable
    {
        #region Members
        bool disposed;
        private SerialPort serialPort;
        #endregion
        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// The body runs only once, and the port is closed only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed == false)
            {
                if (disposing == true)
                {
                    if (this.serialPort != null)
                    {
                        this.Disconnect();
                    }
                }

                this.disposed = true;
            }
        }
        #endregion
        #region Functions

        /// <summary>
        /// Throws both before Connect and after Disconnect, because Disconnect nulls the field.
        /// </summary>
        private void CheckSerialPort()
        {
            if (this.serialPort == null || this.serialPort.IsOpen == false)
            {
                throw new Exception("ISP is not connected!");
            }
        }

        private void WriteLine(string line)
        {
            this.serialPort.WriteLine(line);
        }

        private string ReadLine()
        {
            return this.serialPort.ReadLine();
        }

        public ushort GetFlashCrc()
        {
            //check if serial port is open
            CheckSerialPort();

            //wait 1s so that flash can generate crc
            System.Threading.Thread.Sleep(1000);

            //send cmd
            this.serialPort.Write(new char[] { 'C' }, 0, 1);

            // The reply must be one CRLF-terminated line holding a decimal value from 0 to 65535.
            // Other text makes ushort.Parse throw, and no reply within 5000 ms makes ReadLine
            // throw TimeoutException.
            ushort flashCrc = ushort.Parse(this.serialPort.ReadLine());

            return flashCrc;
        }

        public void RunFlash()
        {
            //check if serial port is open
            CheckSerialPort();

            //send cmd
            this.serialPort.Write(new char[] { 'R' }, 0, 1);
        }
        #endregion

        #region Constructors
        public void Connect(string portName, int baudRate)
        {
            // The port uses 8 data bits, no parity and one stop bit. The CRLF NewLine setting is
            // what lets ReadLine in GetFlashCrc find the end of the reply.
            this.serialPort = new SerialPort(portName, baudRate, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);
            this.serialPort.NewLine = "\r\n";
            this.serialPort.Encoding = Encoding.ASCII;
            this.serialPort.ReadTimeout = 5000;
            this.serialPort.WriteTimeout = 5000;
            this.serialPort.Open();
        }

        public void Disconnect()
        {
            // Needs a prior Connect. Clearing the field makes later commands fail CheckSerialPort
            // and makes Dispose skip closing.
            this.serialPort.Close();
            this.serialPort = null;
        }

        private void Initialize()
        {

            this.serialPort = null;
        }

        public PrinomexCheckSumProtocol()
        {
            this.Initialize();
        }
        #endregion
    }
}
