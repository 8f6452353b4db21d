/*
 * Talks to a device over a serial port supplied by the caller. It writes a command string, a
 * binary size, data chunks and a CRC value, and reads text replies that are compared exactly with
 * fixed strings. Each method that reads a reply sets NewLine just before ReadLine, because
 * ReadLine returns only once that terminator arrives; the setting then stays on the port.
 * SendDataChunk reads nothing, so the reply to the data is read separately by
 * WasDataSentSuccessfully once every chunk is written.
 */
using System;
using System.IO.Ports;
using NLog;

namespace FlashMe.Flash_programming {
	public class BTClamps {
		#region Variable declarations

		private static Logger logger = LogManager.GetLogger("BTClamps");

		private SerialPort serialPort;

		#endregion

		// Returns buadrate
		public int GetBuadrate() {
			return serialPort.BaudRate;
		}

		public bool PutInUpdateMode() {
			var msg = "~SMc__NA{FWUPD}^";
			logger.Info($"Writing {msg}.");
			serialPort.Write(msg);
			serialPort.NewLine = "\r\n";
			var result = serialPort.ReadLine();
			logger.Info($"Got response {result}.");
			return result == "~ScM__NA{DONE}^ ";
		}

		public bool SendFwImageBinarySize(int size) {
			// BitConverter gives the int's 4 bytes in host byte order; on a little-endian host,
			// 1000 becomes E8-03-00-00.
			var bytesToSend = BitConverter.GetBytes(size);

			logger.Info($"Writing binary size: {BitConverter.ToString(bytesToSend)} ({size}).");

			serialPort.Write(bytesToSend, 0, bytesToSend.Length);
			serialPort.NewLine = "\n";
			var result = serialPort.ReadLine();
			logger.Info($"Got response {result}.");
			return result == "OK";
		}

		public void SendDataChunk(byte[] chunk) {
			logger.Info($"Writing {chunk.Length} bytes of data.");
			serialPort.Write(chunk, 0, chunk.Length);
		}

		public bool WasDataSentSuccessfully() {
			serialPort.NewLine = "\n";
			var result = serialPort.ReadLine();
			logger.Info($"Got response {result}.");
			return result == "FILEOK";
		}

		public bool SendCrc16(UInt16 crcValue) {
			var bytesToSend = BitConverter.GetBytes(crcValue);

			logger.Info($"Writing crc: {BitConverter.ToString(bytesToSend)} ({crcValue}).");
			serialPort.Write(bytesToSend, 0, bytesToSend.Length);
			serialPort.NewLine = "\n";
			var result = serialPort.ReadLine();
			logger.Info($"Got response {result}.");
			return result == "FILEOK";
		}

		public BTClamps(SerialPort serialPort) {
			this.serialPort = serialPort;
		}
	}
}
