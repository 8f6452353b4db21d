using System;
using NLog;

namespace FlashMe.Flash_programming
{
	/// <summary>ISP 2xx.
	/// </summary>
	public class Lpc2xxxIsp
	{
		/// <summary>The maximum number of tries, the system should attempt to
		/// synchronize.
		/// </summary>
		private const int MAX_TRY_COUNT = 3;

		private IIspConnection ispConnection;

		private static Logger logger = LogManager.GetLogger("Lpc2xxxIsp");

		/// <summary>Initializes a new instance of the Lpc2xxxIsp class.
		/// </summary>
		/// <param name="ispConnection">The connection to the board.</param>
		public Lpc2xxxIsp(IIspConnection ispConnection)
		{
			this.ispConnection = ispConnection;
		}

		/// <summary>Tries to reestablish the synchronization with the board.
		/// </summary>
		/// <returns>
		///   <c>true</c> if the synchronization was reestablished; <c>false</c> otherwise.
		/// </returns>
		public bool Synchronize()
		{
			// Each attempt sends "?" and then "Synchronized". A read failure on either step only
			// starts the next try, so the method gives up after MAX_TRY_COUNT (3) attempts.
			for (int i = 0; i < MAX_TRY_COUNT; i++)
			{
				ispConnection.WriteLine("?");
				logger.Info("Writing: ?");

				try
				{
					string response = ispConnection.ReadLine();
					logger.Info("Got response: " + response);
				}
				catch (Exception)
				{
					// No answer to "?" means the board is not listening yet, so the handshake is
					// retried from the start.
					continue;
				}

				ispConnection.WriteLine("Synchronized");
				logger.Info("Writing: Synchronized");

				try
				{
					// The first line read here is discarded; the status the method checks comes on
					// the second line.
					ispConnection.ReadLine();
					string response = ispConnection.ReadLine();
					logger.Info("Got response: " + response);
					// Only an exact "OK" counts as synchronized. Any other text returns false at
					// once, without further retries.
					return response == "OK";
				}
				catch
				{
				}
			}

			return false;
		}

		/// <summary>Gets the Cpu identifier of the system (if it makes sense).
		/// </summary>
		/// <returns>Cpu id.</returns>
		public string GetCpuId()
		{
			ispConnection.WriteLine("J");
			logger.Info("Writing: J");
			string result = ispConnection.ReadLine();
			logger.Info("Got response: " + result);
			// Enum.Parse throws on a reply that is not a known return code name or number. The
			// caller gets that exception, not an empty string.
			if ((ReturnCodes)Enum.Parse(typeof(ReturnCodes), result) == ReturnCodes.CMD_SUCCESS)
			{
				string response1 = ispConnection.ReadLine();
				string response2 = ispConnection.ReadLine();
				// The two reply lines are decimal numbers. UInt32.Parse throws if either line is
				// not one.
				UInt32 digit1 = UInt32.Parse(response1);
				UInt32 digit2 = UInt32.Parse(response2);
				// Only the low byte of the second value tells the two named parts apart: 0x00
				// gives LPC4357 and 0x44 gives LPC4353. Any other pair is returned as the two raw
				// numbers.
				if (digit1 == 0xA001C830 && (digit2 % 256) == 0x00)
				{
					response1 = "LPC4357";
				}
				else if (digit1 == 0xA001C830 && (digit2 % 256) == 0x44)
				{
					response1 = "LPC4353";
				}
				else
				{
					response1 = response1 + " " + response2;
				}

				return response1;
			}

			// An empty string means the command did not succeed.
			return "";
		}

		/// <summary>This function is used to transfer the boot loader the crystal frequency of the board in kHz.
		/// </summary>
		/// <param name="frequency">
		/// The crystal frequency (integer) in kHz (e.g. 10000).</param>
		/// <returns>RETURN CODE.</returns>
		public bool SetCrystalFrequency(int frequency)
		{
			ispConnection.WriteLine(frequency.ToString());
			logger.Info("Writing: " + frequency.ToString() + ".");
			// The first line read is discarded; the status is taken from the second line.
			ispConnection.ReadLine();
			string result = ispConnection.ReadLine();
			logger.Info("Got response: " + result);
			return result == "OK";
		}

		/// <summary>Echo codes.
		/// </summary>
		public enum EchoModes
		{
			/// <summary>Echo is on.
			/// </summary>
			ON = 0,

			/// <summary>Echo is off.
			/// </summary>
			OFF = 1
		}

		/// <summary>Turn ON / OFF the internal echo mode to monitor or not the commands issued.
		/// </summary>
		/// <param name="mode">Can be 1 (ON) or 0 (OFF).</param>
		/// <returns>RETURN CODE.</returns>
		public bool TurnEcho(EchoModes mode)
		{
			// The wire value is the reverse of the enum value: OFF (1) sends "A 0" and ON (0)
			// sends "A 1".
			int bit = (mode == EchoModes.OFF) ? 0 : 1;
			ispConnection.WriteLine("A " + bit.ToString());
			logger.Info("Writing: A " + bit.ToString() + ".");
			ispConnection.ReadLine();
			string result = ispConnection.ReadLine();
			logger.Info("Got response: " + result);
			return (ReturnCodes)Enum.Parse(typeof(ReturnCodes), result) == ReturnCodes.CMD_SUCCESS;
		}

		/// <summary>Changes the baud rate of the serial port associated with the system.
		/// </summary>
		/// <param name="baudRate">The baud rate.</param>
		/// <returns>RETURN CODE.</returns>
		public bool SetBaudRate(int baudRate)
		{
			// The trailing " 1" is sent as a second argument after the baud rate. Only one reply
			// line is read here, unlike the echo and frequency commands.
			ispConnection.WriteLine("B " + baudRate.ToString() + " 1");
			logger.Info("Writing: B " + baudRate.ToString() + ".");
			string result = ispConnection.ReadLine();
			logger.Info("Got response: " + result);
			return (ReturnCodes)Enum.Parse(typeof(ReturnCodes), result) == ReturnCodes.CMD_SUCCESS;
		}

		/// <summary>Unlocks the system for write and erase operation in the System FLASH.
		/// </summary>
		/// <returns>RETURN CODE.</returns>
		public bool Unlock()
		{
			// This command always sends the fixed argument 23130 and nothing else.
			ispConnection.WriteLine("U 23130");
			logger.Info("Writing: U 23130.");
			string result = ispConnection.ReadLine();
			logger.Info("Got response: " + result);
			return (ReturnCodes)Enum.Parse(typeof(ReturnCodes), result) == ReturnCodes.CMD_SUCCESS;
		}

		/// <summary>Return check sum value of the elements in value array.
		/// This should not exceed 25 * 45 = 1125 bytes.
		/// </summary>
		/// <param name="buffer">Byte array.</param>
		/// <param name="offset">Offset in byte array.</param>
		/// <param name="count">Count of bytes to include in the chec sum.</param>
		private int CalculateCheckSum(byte[] buffer, int offset, int count)
		{
			// A plain sum of byte values. For 900 bytes the sum is at most 900 * 255 = 229500, so
			// an int cannot overflow.
			int result = 0;
			for (int i = offset; i < offset + count; i++)
			{
				result += buffer[i];
			}

			return result;
		}

		/// <summary>This command is used to download data to the RAM.
		/// </summary>
		/// <param name="startAddress">RAM address where data bytes are to be written. This address should be a word boundary.</param>
		/// <param name="buffer">Bytes to be written to the RAM.</param>
		/// <param name="offset">The offset in the input byte array.</param>
		/// <param name="count">The number of bytes to write to the RAM.</param>
		/// <param name="setPercentCompletedMethod">Sets the percent completed for the process.</param>
		/// <returns>RETURN CODE.</returns>
		public bool WriteToRAM(uint startAddress, byte[] buffer, int offset, int count, SetPercentCompletedMethod setPercentCompletedMethod)
		{
			// The byte count sent in the command is count, the bytes that are sent.
			ispConnection.WriteLine("W " + startAddress.ToString() + " " + count.ToString());
			logger.Info("Writing: W " + startAddress.ToString() + " " + count.ToString() + ".");
			string result = ispConnection.ReadLine();
			logger.Info("Got response: " + result);
			if ((ReturnCodes)Enum.Parse(typeof(ReturnCodes), result) != ReturnCodes.CMD_SUCCESS)
			{
				return false;
			}

			// The data is uuencoded in lines of up to 45 bytes. The first character of each line
			// encodes that line's byte count.
			string[] lines = UUCode.Encode(buffer, offset, count, UUCode.MAX_LINE_LENGTH);

			int checkSum = 0;
			int blockByteCount = 0;
			int lineOffset = 0;
			int lineStart = 0;
			int linesSinglePass = 0;
			int resendCount = 0;

			while (lineStart < lines.Length)
			{
				// This adds up the byte counts of the lines in the current block, so after the
				// block it equals the number of raw bytes sent. For example, 20 full lines give 20
				// * 45 = 900.
				blockByteCount += UUCode.DecodeByte(lines[lineStart][0]);

				ispConnection.WriteLine(lines[lineStart]);
				linesSinglePass++;
				// A decimal checksum is sent after every 20 lines and after the last line. The
				// board answers each checksum.
				if ((lineStart + 1) % 20 == 0 || lineStart == lines.Length - 1)
				{
					checkSum = CalculateCheckSum(buffer, offset + lineOffset, blockByteCount);

					ispConnection.WriteLine(checkSum.ToString());
					result = ispConnection.ReadLine();
					if (result == "OK")
					{
						// On "OK" the raw-data position moves past the confirmed block, so the
						// next checksum covers only new bytes.
						lineOffset += blockByteCount;
						resendCount = 0;
					}
					else
					{
						// A block whose checksum is not answered with "OK" is resent. A fourth
						// failure in a row aborts the transfer.
						if (resendCount == 3)
						{
							return false;
						}

						// Moves lineStart back so the lines of the rejected block are sent again.
						lineStart -= linesSinglePass;
						resendCount++;
					}

					blockByteCount = 0;
					// The counter starts again at 0 for the lines of the new block.
					linesSinglePass = 0;
				}

				lineStart++;
				// Progress is computed over lines.Length lines, so the last line reports 100.
				setPercentCompletedMethod(100.0 * lineStart / lines.Length);
			}

			return true;
		}

		/// <summary>This command must be executed before executing "Copy RAM to FLASH RAM to FLASH" or "Erase Sector(s)" Command.
		/// </summary>
		public bool PrepareSectorsForWriteOperation(uint startSectorNumber, uint endSectorNumber)
		{
			ispConnection.WriteLine("P " + startSectorNumber.ToString() + " " + endSectorNumber.ToString());
			logger.Info("Writing: P " + startSectorNumber.ToString() + " " + endSectorNumber.ToString() + ".");
			string result = ispConnection.ReadLine();
			logger.Info("Got response: " + result);
			return (ReturnCodes)Enum.Parse(typeof(ReturnCodes), result) == ReturnCodes.CMD_SUCCESS;
		}

		/// <summary>This command is used to program the flash memory. The "Prepare Sector(s) for Write Operation" command should precede this command.
		/// </summary>
		public bool CopyRAMToFlash(uint flashAddress, uint ramAddress, int size)
		{
			// The flash address, RAM address and size are all sent in decimal.
			ispConnection.WriteLine("C " + flashAddress.ToString() + " " + ramAddress.ToString() + " " + size.ToString());
			logger.Info("Writing: C " + flashAddress.ToString() + " " + ramAddress.ToString() + " " + size.ToString() + ".");
			string result = ispConnection.ReadLine();
			logger.Info("Got response: " + result);
			return (ReturnCodes)Enum.Parse(typeof(ReturnCodes), result) == ReturnCodes.CMD_SUCCESS;
		}

		/// <summary>This command is used to erase a complete sector or multiple complete sectors of the on-chip flash memory. The "Prepare Sector(s) for Write Operation" command should precede this command.
		/// </summary>
		public bool EraseSectors(uint startSectorNumber, uint endSectorNumber)
		{
			ispConnection.WriteLine("E " + startSectorNumber.ToString() + " " + endSectorNumber.ToString());
			logger.Info("Writing: E " + startSectorNumber.ToString() + " " + endSectorNumber.ToString() + ".");
			string result = ispConnection.ReadLine();
			logger.Info("Got response: " + result);
			return (ReturnCodes)Enum.Parse(typeof(ReturnCodes), result) == ReturnCodes.CMD_SUCCESS;
		}

		/// <summary>Execution modes (Arm or Thumb modes).
		/// </summary>
		public enum ExecutionModes
		{
			/// <summary>Arm mode.
			/// </summary>
			Arm = 0,

			/// <summary>Thumb mode.
			/// </summary>
			Thumb = 1
		}

		/// <summary>Transfer program control to the flash or RAM and execute the program residing within.
		/// </summary>
		/// <param name="address">Flash/RAM address where the program execution is to be transferred.
		/// </param>
		/// <param name="mode">Execution mode (Arm or Thumb)</param>
		/// <returns>No RETURN CODE expected, since Lpc2xxxIspMonitor can't control
		/// the execution of the MCU.</returns>
		public bool Go(uint address, ExecutionModes mode)
		{
			// The mode letter A or T is appended to the command. No reply is read, because the
			// board stops answering once the program starts.
			if (mode == ExecutionModes.Arm)
			{
				ispConnection.WriteLine("G " + address.ToString() + " A");
				logger.Info("Writing: G " + address.ToString() + " A.");
			}
			else
			{
				ispConnection.WriteLine("G " + address.ToString() + " T");
				logger.Info("Writing: G " + address.ToString() + " T.");
			}

			// Always true, because no status comes back after a jump.
			return true;
		}

		/// <summary>Return codes.
		/// </summary>
		public enum ReturnCodes
		{
			/// <summary>CMD_SUCCESS.
			/// </summary>
			CMD_SUCCESS = 0,

			/// <summary>INVALID_COMMAND.
			/// </summary>
			INVALID_COMMAND = 1,

			/// <summary>SRC_ADDR_ERROR.
			/// </summary>
			SRC_ADDR_ERROR = 2,

			/// <summary>DST_ADDR_ERROR.
			/// </summary>
			DST_ADDR_ERROR = 3,

			/// <summary>SRC_ADDR_NOT_MAPPED.
			/// </summary>
			SRC_ADDR_NOT_MAPPED = 4,

			/// <summary>DST_ADDR_NOT_MAPPED.
			/// </summary>
			DST_ADDR_NOT_MAPPED = 5,

			/// <summary>COUNT_ERROR.
			/// </summary>
			COUNT_ERROR = 6,

			/// <summary>INVALID_SECTOR.
			/// </summary>
			INVALID_SECTOR = 7,

			/// <summary>SECTOR_NOT_BLANK.
			/// </summary>
			SECTOR_NOT_BLANK = 8,

			/// <summary>SECTOR_NOT_PREPARED_FOR_WRITE_OPERATION.
			/// </summary>
			SECTOR_NOT_PREPARED_FOR_WRITE_OPERATION = 9,

			/// <summary>COMPARE_ERROR.
			/// </summary>
			COMPARE_ERROR = 10,

			/// <summary>BUSY.
			/// </summary>
			BUSY = 11,

			/// <summary>PARAM_ERROR.
			/// </summary>
			PARAM_ERROR = 12,

			/// <summary>ADDR_ERROR.
			/// </summary>
			ADDR_ERROR = 13,

			/// <summary>ADDR_NOT_MAPPED.
			/// </summary>
			ADDR_NOT_MAPPED = 14,

			/// <summary>CMD_LOCKED.
			/// </summary>
			CMD_LOCKED = 15,

			/// <summary>INVALID_CODE.
			/// </summary>
			INVALID_CODE = 16,

			/// <summary>INVALID_BAUD_RATE.
			/// </summary>
			INVALID_BAUD_RATE = 17,

			/// <summary>INVALID_STOP_BIT.
			/// </summary>
			INVALID_STOP_BIT = 18,

			/// <summary>CODE_READ_PROTECTION_ENABLED.
			/// </summary>
			CODE_READ_PROTECTION_ENABLED = 19
		}
	}
}
