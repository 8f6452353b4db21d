/*
 * Describes flash as an ordered array of sectors, each an inclusive address range, and maps
 * addresses to sector indexes. Lookups scan from index 0 and take the first sector that contains
 * the address, so with overlapping ranges the earlier sector wins. Both classes are built from
 * XmlSerializer shapes through FromXml.
 */
using System;
using System.Xml.Serialization;

namespace FlashMe.Flash_programming
{
    #region Sector
    public class Sector
    {
        #region Members
        private uint startAddress;
        private uint endAddress;
        #endregion

        #region Properties
        public uint StartAddress
        {
            get { return startAddress; }
        }
        public uint EndAddress
        {
            get { return endAddress; }
        }
        public uint Size
        {
            get { return endAddress - startAddress; }
        }
        #endregion

        #region Functions
        public bool ContainsAddress(uint address)
        {
            // Both bounds are inclusive: a sector 0x1000–0x1FFF contains 0x1FFF but not 0x2000.
            if (address >= startAddress && address <= endAddress)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region Constructors
        public Sector(uint startAddress, uint endAddress)
        {
            this.startAddress = startAddress;
            this.endAddress = endAddress;
        }

        public static Sector FromXml(XmlSector value)
        {
            return new Sector(value.StartAddress, value.EndAddress);
        }

        [XmlRoot("Sector")]
        public class XmlSector
        {
            [XmlElement(ElementName = "StartAddress")]
            public uint StartAddress;
            [XmlElement(ElementName = "EndAddress")]
            public uint EndAddress;
        }
        #endregion
    }
    #endregion

    public class SectorMap
    {
        #region Members
        private Sector[] sectors;
        #endregion

        #region Properties
        public uint NumberOfSectors
        {
            get { return (uint)(sectors.Length); }
        }
        #endregion

        #region Functions
        public Sector GetSector(uint sectorNumber)
        {
            // Plain array indexing: a number at or past NumberOfSectors throws
            // IndexOutOfRangeException.
            return sectors[sectorNumber];
        }

        /// <summary>
        /// Uses a linear scan, and an address outside every sector throws
        /// ArgumentOutOfRangeException. Example: with sectors 0x0–0xFFF and 0x1000–0x1FFF, address
        /// 0x1800 maps to 1.
        /// </summary>
        public uint GetSectorNumber(uint address)
        {
            uint sectorNumber = 0;
            bool found = false;

            for (uint i = 0; i < sectors.Length; i++)
            {
                if (sectors[i].ContainsAddress(address))
                {
                    sectorNumber = i;
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                throw new ArgumentOutOfRangeException();
            }

            return sectorNumber;
        }

        /// <summary>
        /// Runs the same scan as GetSectorNumber without throwing. When nothing matches it returns
        /// false with sectorNumber 0, so callers must check the result before using the index.
        /// </summary>
        public bool TryGetSectorNumber(uint address, out uint sectorNumber)
        {
            sectorNumber = 0;
            bool found = false;

            for (uint i = 0; i < sectors.Length; i++)
            {
                if (sectors[i].ContainsAddress(address))
                {
                    sectorNumber = i;
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                return false;
            }

            return true;
        }
        #endregion

        #region Constructors
        public SectorMap(Sector[] sectors)
        {
            // Keeps the caller's array itself, so later changes to that array show through this
            // map.
            this.sectors = sectors;
        }

        public static SectorMap FromXml(XmlSectorMap value)
        {
            // Keeps the XML order, which sets both the sector numbers and the first-match order.
            Sector[] sectors = new Sector[value.Sectors.Length];
            for (int i = 0; i < sectors.Length; i++)
            {
                sectors[i] = Sector.FromXml(value.Sectors[i]);
            }

            return new SectorMap(sectors);
        }

        [XmlRoot("SectorMap")]
        public class XmlSectorMap
        {
            [XmlArray(ElementName = "Sectors")]
            [XmlArrayItem(ElementName = "Sector")]
            public Sector.XmlSector[] Sectors;
        }

        #endregion
    }
}
