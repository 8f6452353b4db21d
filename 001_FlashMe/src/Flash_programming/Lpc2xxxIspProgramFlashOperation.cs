using System;
using System.Collections.Generic;
using System.Linq;

namespace FlashMe.Flash_programming
{
	/// <summary>Flash programming operation for the Lpc2xxx chip.
	/// </summary>
	public class Lpc2xxxIspProgramFlashOperation : Operation
	{
		/// <summary>
		/// Settings for one programming pass. maxBufferLength is both the RAM staging size and the
		/// size of every copy to flash.
		/// </summary>
		private Lpc2xxxIsp isp;
		private MemoryMap memoryMap;
		private FlashDevice flashDevice;
		private uint bufferAddress;
		private int maxBufferLength;

		/// <summary>Name of the Operation. This will appear in the MainWindow's list of operations.
		/// </summary>
		public override string Name
		{
			get { return "Programming FLASH"; }
		}

		/// <summary>
		/// A no-op progress callback, so RAM transfers do not overwrite the progress shown for the
		/// whole operation.
		/// </summary>
		private void DontSetOutsidePercentCompleted(double value)
		{
		}

		/// <summary>This method is called from Lpc2xxxIspMonitor to execute the code.
		/// </summary>
		public override bool Execute()
		{
			base.Execute();

			// Sums the first eight 32-bit little-endian words of the image, skipping word 5 (bytes
			// 20 to 23).
			uint checkSum = 0;
			uint i;
			for (i = 0; i < 8; i++)
			{
				if (i != 5)
				{
					Int32 byte1 = ((Int32)memoryMap.Get((i * 4) + 3)) << 24;
					UInt32 byte2 = ((UInt32)memoryMap.Get((i * 4) + 2)) << 16;
					UInt32 byte3 = ((UInt32)memoryMap.Get((i * 4) + 1)) << 8;
					UInt32 byte4 = memoryMap.Get((i * 4));
					UInt32 memoryMapValue = (uint)byte1 + byte2 + byte3 + byte4;
					checkSum += memoryMapValue;
				}
			}

			// Stores the two's complement of that sum in word 5, so all eight words add up to 0
			// modulo 2^32. For example, if the seven words sum to 0x10, word 5 becomes 0xFFFFFFF0.
			checkSum = UInt32.MaxValue - checkSum + 1;
			memoryMap.Change(20, (byte)(checkSum & 0xFF));
			memoryMap.Change(21, (byte)((checkSum >> 8) & 0xFF));
			memoryMap.Change(22, (byte)((checkSum >> 16) & 0xFF));
			memoryMap.Change(23, (byte)((checkSum >> 24) & 0xFF));

			uint blankStartSectorNumber = 0;
			uint blankEndSectorNumber = 0;

			// Addresses are assumed to be in ascending order. The block test below relies on
			// that.
			uint[] addresses = memoryMap.Addresses;

			SetPercentCompleted(0);

			List<byte> byteBuffer = new List<byte>(maxBufferLength);

			// addresses[0] starts the first chunk without a range check. An empty map makes this
			// index throw.
			blankStartSectorNumber = flashDevice.FlashSectorMap.GetSectorNumber(addresses[0]);
			blankEndSectorNumber = blankStartSectorNumber;
			// Each copy is one block of maxBufferLength bytes on a block boundary, so bytes before
			// the first address in its block are the erased value.
			UInt32 startAddress = addresses[0] - addresses[0] % (uint)maxBufferLength;
			while (startAddress + byteBuffer.Count < addresses[0])
				byteBuffer.Add(flashDevice.InitialErasedContent);
			byteBuffer.Add(memoryMap.Get(addresses[0]));
			for (i = 1; i < (uint)addresses.Length; i++)
			{
				if (CheckForStop())
				{
					return false;
				}

				// Addresses outside the device's sector range are skipped and never programmed.
				if (addresses[i] >= flashDevice.FlashSectorMap.GetSector(0).StartAddress &&
					addresses[i] <= flashDevice.FlashSectorMap.GetSector(flashDevice.FlashSectorMap.NumberOfSectors - 1).EndAddress)
				{
					// First check if there are any gabs in the data that needs copying.
					blankEndSectorNumber = flashDevice.FlashSectorMap.GetSectorNumber(addresses[i]);
					// A chunk is flushed when the next byte lies past its block, the buffer is
					// full, or the next byte lies in another sector. This keeps each copy inside a
					// single sector; a gap inside the block is filled with the erased value below.
					if ((addresses[i] - startAddress >= maxBufferLength) ||
						byteBuffer.Count >= maxBufferLength ||
						blankEndSectorNumber != blankStartSectorNumber)
					{
						// Pads to maxBufferLength with the erased value, so every copy has the
						// same size. Padding does not change the erased bytes beyond the data.
						if (byteBuffer.Count < maxBufferLength)
						{
							for (int pad = byteBuffer.Count; pad < maxBufferLength; pad++)
							{
								byteBuffer.Add(flashDevice.InitialErasedContent);
							}
						}

						// Copy data to ram
						if (!isp.WriteToRAM(bufferAddress, byteBuffer.ToArray(), 0, byteBuffer.Count, DontSetOutsidePercentCompleted))
						{
							return false;
						}

						// The sector must be prepared before every copy, so this is repeated for
						// each chunk.
						isp.PrepareSectorsForWriteOperation(blankStartSectorNumber, blankStartSectorNumber);
						bool success = isp.CopyRAMToFlash(startAddress, bufferAddress, maxBufferLength);

						SetPercentCompleted((int)((i * 100) / (addresses.Length - 1)));
						if (!success)
						{
							return false;
						}

						// The block of the byte that triggered the flush begins the next chunk.
						startAddress = addresses[i] - addresses[i] % (uint)maxBufferLength;
						blankStartSectorNumber = blankEndSectorNumber;

						byteBuffer.Clear();
					}

					while (startAddress + byteBuffer.Count < addresses[i])
						byteBuffer.Add(flashDevice.InitialErasedContent);
					byteBuffer.Add(memoryMap.Get(addresses[i]));
				}
			}

			// After the last address whatever remains in the buffer is flushed, since no later
			// byte will trigger a flush.
			if (byteBuffer.Count > 0)
			{
				if (byteBuffer.Count < maxBufferLength)
				{
					for (int pad = byteBuffer.Count; pad < maxBufferLength; pad++)
					{
						byteBuffer.Add(flashDevice.InitialErasedContent);
					}
				}

				// Copy data to ram
				if (!isp.WriteToRAM(bufferAddress, byteBuffer.ToArray(), 0, byteBuffer.Count, DontSetOutsidePercentCompleted))
				{
					return false;
				}

				isp.PrepareSectorsForWriteOperation(blankStartSectorNumber, blankStartSectorNumber);
				bool success = isp.CopyRAMToFlash(startAddress, bufferAddress, maxBufferLength);

				SetPercentCompleted(100);
				if (!success)
				{
					return false;
				}
			}

			SetPercentCompleted(100);
			return true;
		}

		/// <summary>Initializes a new instance of the Lpc2xxxIspProgramFlashOperation class.
		/// </summary>
		/// <param name="isp">The Lpc2xxxIsp object.</param>
		/// <param name="memoryMap">The memory map for the flash.</param>
		/// <param name="flashDevice">The flash device to program.</param>
		/// <param name="bufferAddress">Address used for copying from to flash.</param>
		/// <param name="maxBufferLength">Max buffer length to copy to flash.</param>
		public Lpc2xxxIspProgramFlashOperation(Lpc2xxxIsp isp, MemoryMap memoryMap, FlashDevice flashDevice, uint bufferAddress, int maxBufferLength)
		{
			this.isp = isp;
			this.memoryMap = memoryMap;
			this.flashDevice = flashDevice;
			this.bufferAddress = bufferAddress;
			this.maxBufferLength = maxBufferLength;
		}
	}
}
