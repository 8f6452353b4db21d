/*
 * Describes a flash part as a sector map plus the byte value its cells hold after erasure. The
 * static properties build fixed layouts for known parts, and FromXml builds one from a
 * deserialized XmlFlashDevice. Lpc2xxxIspProgramFlashOperation uses the sector map to find which
 * sector each address lies in. It also pads partial blocks with InitialErasedContent, so a wrong
 * value here changes the bytes written around the data.
 */
using System.Linq;
using System.Xml.Serialization;

namespace FlashMe.Flash_programming
{
	/// <summary>Flash device.
	/// </summary>
	public class FlashDevice
	{
		private SectorMap flashSectorMap;
		/// <summary>
		/// Only set by the factory properties and FromXml. It stays 0 for the LPC2468 layout, which
		/// never assigns it.
		/// </summary>
		private byte initialErasedContent;

		/// <summary>Gets the flash sector map.
		/// </summary>
		public SectorMap FlashSectorMap { get => flashSectorMap; }

		/// <summary>Gets the initial content flash.
		/// Some flasks contain 0x00 and some 0xFF
		/// after erasure.
		/// </summary>
		public byte InitialErasedContent { get => initialErasedContent; }

		/// <summary>Gets the flash device with LPC2468.
		/// </summary>
		public static FlashDevice LPC2468
		{
			// Every read of this property builds a new instance with a new sector array, so
			// callers do not share or alter one map.
			get
			{
				FlashDevice result = new FlashDevice();

				// Sector sizes vary: sectors 0–7 are 4 KB (0x1000), sector 8 is 32 KB
				// (0x8000–0xFFFF), and sectors 9–21 are 32 KB each. The last six are 4 KB again,
				// ending at 0x7DFFF. Start and end addresses are inclusive.
				Sector[] sectors = new Sector[28]
				{
					new Sector(0x00000000, 0x00000FFF),
					new Sector(0x00001000, 0x00001FFF),
					new Sector(0x00002000, 0x00002FFF),
					new Sector(0x00003000, 0x00003FFF),
					new Sector(0x00004000, 0x00004FFF),
					new Sector(0x00005000, 0x00005FFF),
					new Sector(0x00006000, 0x00006FFF),
					new Sector(0x00007000, 0x00007FFF),
					new Sector(0x00008000, 0x0000FFFF),
					new Sector(0x00010000, 0x00017FFF),
					new Sector(0x00018000, 0x0001FFFF),
					new Sector(0x00020000, 0x00027FFF),
					new Sector(0x00028000, 0x0002FFFF),
					new Sector(0x00030000, 0x00037FFF),
					new Sector(0x00038000, 0x0003FFFF),
					new Sector(0x00040000, 0x00047FFF),
					new Sector(0x00048000, 0x0004FFFF),
					new Sector(0x00050000, 0x00057FFF),
					new Sector(0x00058000, 0x0005FFFF),
					new Sector(0x00060000, 0x00067FFF),
					new Sector(0x00068000, 0x0006FFFF),
					new Sector(0x00070000, 0x00077FFF),
					new Sector(0x00078000, 0x00078FFF),
					new Sector(0x00079000, 0x00079FFF),
					new Sector(0x0007A000, 0x0007AFFF),
					new Sector(0x0007B000, 0x0007BFFF),
					new Sector(0x0007C000, 0x0007CFFF),
					new Sector(0x0007D000, 0x0007DFFF)
				};
				result.flashSectorMap = new SectorMap(sectors);
				// InitialErasedContent is left at its default of 0 here, unlike the other layouts,
				// which set 0xFF.
				return result;
			}
		}

		/// <summary>Gets the flash device with LPC4357A.
		/// </summary>
		public static FlashDevice LPC4357A
		{
			get
			{
				FlashDevice result = new FlashDevice();

				// Eight 8 KB sectors (0x2000 each) followed by seven 64 KB sectors (0x10000 each),
				// from 0x1A000000 to 0x1A07FFFF inclusive.
				Sector[] sectors = new Sector[15]
				{
					new Sector(0x1A000000, 0x1A001FFF),
					new Sector(0x1A002000, 0x1A003FFF),
					new Sector(0x1A004000, 0x1A005FFF),
					new Sector(0x1A006000, 0x1A007FFF),
					new Sector(0x1A008000, 0x1A009FFF),
					new Sector(0x1A00A000, 0x1A00BFFF),
					new Sector(0x1A00C000, 0x1A00DFFF),
					new Sector(0x1A00E000, 0x1A00FFFF),
					new Sector(0x1A010000, 0x1A01FFFF),
					new Sector(0x1A020000, 0x1A02FFFF),
					new Sector(0x1A030000, 0x1A03FFFF),
					new Sector(0x1A040000, 0x1A04FFFF),
					new Sector(0x1A050000, 0x1A05FFFF),
					new Sector(0x1A060000, 0x1A06FFFF),
					new Sector(0x1A070000, 0x1A07FFFF)
				};
				result.flashSectorMap = new SectorMap(sectors);
				result.initialErasedContent = 0xFF;
				return result;
			}
		}

		/// <summary>Gets the flash device with LPC4357B.
		/// </summary>
		public static FlashDevice LPC4357B
		{
			get
			{
				FlashDevice result = new FlashDevice();

				// Same shape as LPC4357A, but based at 0x1B000000 instead of 0x1A000000.
				Sector[] sectors = new Sector[15]
				{
					new Sector(0x1B000000, 0x1B001FFF),
					new Sector(0x1B002000, 0x1B003FFF),
					new Sector(0x1B004000, 0x1B005FFF),
					new Sector(0x1B006000, 0x1B007FFF),
					new Sector(0x1B008000, 0x1B009FFF),
					new Sector(0x1B00A000, 0x1B00BFFF),
					new Sector(0x1B00C000, 0x1B00DFFF),
					new Sector(0x1B00E000, 0x1B00FFFF),
					new Sector(0x1B010000, 0x1B01FFFF),
					new Sector(0x1B020000, 0x1B02FFFF),
					new Sector(0x1B030000, 0x1B03FFFF),
					new Sector(0x1B040000, 0x1B04FFFF),
					new Sector(0x1B050000, 0x1B05FFFF),
					new Sector(0x1B060000, 0x1B06FFFF),
					new Sector(0x1B070000, 0x1B07FFFF)
				};
				result.flashSectorMap = new SectorMap(sectors);
				result.initialErasedContent = 0xFF;
				return result;
			}
		}

		/// <summary>Gets the flash device with S25FL032P.
		/// </summary>
		public static FlashDevice S25FL032P
		{
			get
			{
				FlashDevice result = new FlashDevice();

				Sector[] sectors = new Sector[64];
				// The first 64 KB sector is placed explicitly; the loop derives every later one
				// from it.
				sectors[0] = new Sector(0x14000000, 0x1400FFFF);
				for (int i = 1; i < sectors.Length; i++)
				{
					// Each sector starts one byte past the previous end and spans 0xFFFF more
					// bytes, giving contiguous 64 KB sectors. For example, sector 1 is
					// 0x14010000–0x1401FFFF, and sector 63 ends at 0x143FFFFF.
					sectors[i] = new Sector(
						sectors[i - 1].EndAddress + 1,
						sectors[i - 1].EndAddress + 1 + 0xFFFF);
				}
				result.flashSectorMap = new SectorMap(sectors);
				result.initialErasedContent = 0xFF;
				return result;
			}
		}

		/// <summary>Gets the flash device with S25FL064P.
		/// </summary>
		public static FlashDevice S25FL064P
		{
			get
			{
				FlashDevice result = new FlashDevice();

				// Same chain as S25FL032P with 128 sectors, so the last one ends at 0x147FFFFF.
				Sector[] sectors = new Sector[128];
				sectors[0] = new Sector(0x14000000, 0x1400FFFF);
				for (int i = 1; i < sectors.Length; i++)
				{
					sectors[i] = new Sector(
						sectors[i - 1].EndAddress + 1,
						sectors[i - 1].EndAddress + 1 + 0xFFFF);
				}
				result.flashSectorMap = new SectorMap(sectors);
				result.initialErasedContent = 0xFF;
				return result;
			}
		}

		/// <summary>Gets the flash device with MX25L25635F.
		/// </summary>
		public static FlashDevice MX25L25635F
		{
			get
			{
				FlashDevice result = new FlashDevice();

				// 512 contiguous 64 KB sectors: 512 × 0x10000 = 0x2000000 bytes, so the last one
				// ends at 0x15FFFFFF.
				Sector[] sectors = new Sector[512];
				sectors[0] = new Sector(0x14000000, 0x1400FFFF);
				for (int i = 1; i < sectors.Length; i++)
				{
					sectors[i] = new Sector(
						sectors[i - 1].EndAddress + 1,
						sectors[i - 1].EndAddress + 1 + 0xFFFF);
				}
				result.flashSectorMap = new SectorMap(sectors);
				result.initialErasedContent = 0xFF;
				return result;
			}
		}

		/// <summary>Can't be created from outside this class.
		/// </summary>
		protected FlashDevice()
		{
		}

		/// <summary>Loads the FlashDevice from an XmlReader.
		/// </summary>
		/// <param name="value">The value.</param>
		public static FlashDevice FromXml(XmlFlashDevice value)
		{
			// The object initializer can set the private fields because it runs inside the class.
			// The nested sector map XML is converted by SectorMap.FromXml.
			return
				new FlashDevice()
				{
					flashSectorMap = SectorMap.FromXml(value.FlashSectorMap),
					initialErasedContent = value.InitialErasedContent
				};
		}

		/// <summary>FlashDevice.
		/// </summary>
		[XmlRoot("FlashDevice")]
		public class XmlFlashDevice
		{
			/// <summary>FlashSectorMap.
			/// </summary>
			[XmlElement(ElementName = "FlashSectorMap")]
			public SectorMap.XmlSectorMap FlashSectorMap;

			/// <summary>InitialErasedContent.
			/// </summary>
			[XmlElement(ElementName = "InitialErasedContent")]
			public byte InitialErasedContent;
		}
	}
}
