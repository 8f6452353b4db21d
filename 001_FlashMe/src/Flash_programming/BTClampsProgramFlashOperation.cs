/*
 * Builds one contiguous byte image from a MemoryMap and streams it to a BTClamps device in chunks
 * no longer than maxBufferLength. It then sends a CRC of the image and waits for the device to
 * confirm it. Execute runs ProgramFlash and then VerifyFlash, mapping each one's 0–100 progress
 * onto one half of the operation's own progress, so 40 percent in the second call shows as 70. It
 * stops at the first false result.
 */
using System;
using System.Linq;

namespace FlashMe.Flash_programming
{
   public class BTClampsProgramFlashOperation:Operation
   {
      #region Variable declarations

      private BTClamps btClamps;
      private MemoryMap memoryMap;
      private Int32 maxBufferLength;

      #endregion


      #region Internal Mechanics

      public override String Name{
         get{return "Programming and verifying FLASH";}
      }

      /// <summary>
      /// CRC16 CCITT calculation Reverse Polynomial
      /// </summary>
      private UInt16 crc16(Byte[] data) {
		  UInt32 crc = 0xFFFF;
		  foreach (var b in data) {
			  int x = 0xff & b;
			  for (int i = 0; i < 8; i++) {
				  if (((crc & 1) ^ (x & 1)) == 1)
					  crc = (crc >> 1) ^ 0x8408;
				  else
					  crc = (crc >> 1);
				  x = x >> 1;
			  }
		  }


		  // The bits are complemented and then the two bytes are swapped, so 0x1234 becomes
		  // 0x3412. SendCrc16 writes the swapped value in host byte order, so on a little-endian
		  // host the high byte of the unswapped CRC goes out first.
		  crc = ~crc & 0xFFFF;
		  crc = (((crc << 8) & 0xFF00) | ((crc >> 8) & 0xFF));
		  return (UInt16)(crc & 0xFFFF);
	  }

		public Byte[] GetFirmwareImage() {
			// The first and last addresses give the span, and the map is expected to hold at least
			// one address. Any address missing in between is filled with 0xFF: addresses
			// 0x100–0x103 with 0x102 missing give four bytes, the third being 0xFF.
			var startAddress = memoryMap.Addresses.First();
			var endAddress = memoryMap.Addresses.Last();
			var result = new Byte[endAddress - startAddress + 1];

			for(uint address = startAddress; address <= endAddress; address++) {
				var resultAddress = address - startAddress;
				Byte byteValue;

				if(memoryMap.TryGet(address, out byteValue)) result[resultAddress] = byteValue;
				else result[resultAddress] = 0xFF;
			}


			return result;
		}

		private Boolean ProgramFlash(Byte[] image,Action<Double> reportProgress) {
			reportProgress(0.0);

			Int32 imageSize = image.Length;
			Int32 bytesProgrammed = 0;

			while(imageSize > 0) {
				// maxBufferLength must be positive for the loop to advance. A 1000-byte image with
				// a limit of 256 goes out as 256, 256, 256 and 232 bytes, reporting 25.6, 51.2,
				// 76.8 and 100, since bytesProgrammed + imageSize always equals the image length.
				Int32 bytesToSend = Math.Min(imageSize,maxBufferLength);
				Byte[] chunk = new Byte[bytesToSend];

				//Copy next chunk of data
				Array.Copy(image,bytesProgrammed,chunk,0,bytesToSend);

				//Send chunk of data
				btClamps.SendDataChunk(chunk);
				if (btClamps.GetBuadrate() > 115200)
					System.Threading.Thread.Sleep(1);

				//Adjust for next chunk of data
				bytesProgrammed += bytesToSend;
				imageSize -= bytesToSend;

				//Report progress
				reportProgress(100.0 * bytesProgrammed / (bytesProgrammed + imageSize));

				//Abort operation if requested
				if(CheckForStop()) return false;
			}

			// One reply covers the whole image and is read only after the last chunk. A stop
			// request returns earlier without reading it.
			if(btClamps.WasDataSentSuccessfully()) {
				reportProgress(100.0);
				return true;
			}
			else {
				reportProgress(100.0);
				return false;
			}
		}

		private Boolean VerifyFlash(Byte[] image, Action<Double> reportProgress) {
			return ProgramFlash(image, reportProgress);
		}

		public override Boolean Execute() {
			base.Execute();
			Byte[] image = GetFirmwareImage();

			if(!ProgramFlash(image,(Double progress) => {
				SetPercentCompleted(progress / 2.0);
			})) return false;
			if(!VerifyFlash(image, (Double progress) => {
				SetPercentCompleted(50.0 + (progress / 2.0));
			})) return false;

			//Calculate crc on programmed image and send to BT-Clamps
			UInt16 crc = crc16(image);
			if(!btClamps.SendCrc16(crc)) return false;

			SetPercentCompleted(100.0);
			return true;
		}

		#endregion


		#region Initialization

		public BTClampsProgramFlashOperation(BTClamps btClamps,MemoryMap memoryMap, Int32 maxBufferLength) {
			this.btClamps=btClamps;
			this.memoryMap=memoryMap;
			this.maxBufferLength = maxBufferLength;
		}

		#endregion
	}
}
