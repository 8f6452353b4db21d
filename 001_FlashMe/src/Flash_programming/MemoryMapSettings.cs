/*
 * Holds the settings for one memory image: a hex file, the memory map parsed from it, an address
 * range, and block and row sizes. FromXml turns the deserialized XmlMemoryMapSettings into an
 * instance and parses the hex file along the way, so the map is loaded when the configuration is
 * read. The IsOptional flag decides whether a file that cannot be parsed stops loading or is only
 * logged.
 */
using System;
using System.Xml.Serialization;

using NLog;
using FlashMe.File_parsers;

namespace FlashMe.Flash_programming
{
    public class MemoryMapSettings
    {
        /// <summary>
        /// Static and shared by all instances; only FromXml writes to it.
        /// </summary>
        static Logger logger = LogManager.GetLogger("MemoryMapSettings");

        private bool isOptional;

        private String hexFileName;
        private MemoryMap memoryMap;

        private UInt32 startAddress;
        private UInt32 endAddress;

        private Int32 blockSize;
        private Int32 rowSize;

        public bool IsOptional
        {
            get { return isOptional; }
            set { isOptional = value; }
        }

        public String HexFileName
        {
	        get { return hexFileName;}
	        set { hexFileName = value;}
        }

        public MemoryMap MemoryMap
        {
	        get { return memoryMap;}
	        set { memoryMap = value;}
        }

        public UInt32 StartAddress
        {
	        get { return startAddress;}
	        set { startAddress = value;}
        }

        public UInt32 EndAddress
        {
	        get { return endAddress;}
	        set { endAddress = value;}
        }

        public Int32 BlockSize
        {
	        get { return blockSize;}
	        set { blockSize = value;}
        }

         public Int32 RowSize
        {
	        get { return rowSize;}
	        set { rowSize = value;}
        }

        /// <summary>
        /// Stores the values as given, with no checks: memoryMap may be null, and endAddress is not
        /// compared with startAddress.
        /// </summary>
        public MemoryMapSettings(bool isOptional, String hexFileName, MemoryMap memoryMap, UInt32 startAddress, UInt32 endAddress, Int32 blockSize, Int32 rowSize)
         {
            this.isOptional = isOptional;

            this.hexFileName = hexFileName;
            this.memoryMap = memoryMap;

            this.startAddress = startAddress;
            this.endAddress = endAddress;

            this.blockSize = blockSize;
            this.rowSize = rowSize;
         }

         /// <summary>
         /// The exception filter leaves InvalidOperationException uncaught, so it always
         /// propagates. Any other parsing error is rethrown for a required file and swallowed for
         /// an optional one. For example, an optional file that fails to open gives settings whose
         /// MemoryMap is null, so code that uses MemoryMap has to handle null.
         /// </summary>
         public static MemoryMapSettings FromXml(XmlMemoryMapSettings value)
         {
            MemoryMap memoryMap = null;

            HexFileParser fileParser = new HexFileParser();
            try
            {
                memoryMap = fileParser.ParseFile(value.HexFileName);
            }
            catch (Exception ex) when (!(ex is InvalidOperationException))
            {             
                if (value.IsOptional == false)
                {
                    logger.Error("Error opening file " + value.HexFileName);
                    // A bare throw keeps the original exception and its stack trace.
                    throw;
                }
                else
                {                    
                    logger.Error("Can't open optional file " + value.HexFileName);
                }
            }
            MemoryMapSettings settings = new MemoryMapSettings(value.IsOptional, value.HexFileName, memoryMap, 
                value.StartAddress, value.EndAddress, value.BlockSize, value.RowSize);

            return settings;
        }

        /// <summary>
        /// This is the XmlSerializer shape. Every element may be left out of the XML, and a missing
        /// one keeps the type default: false, null or 0.
        /// </summary>
        [XmlRoot("TargetSettings")]
        public class XmlMemoryMapSettings
        {
            [XmlElement(ElementName = "IsOptional")] public bool IsOptional;
            [XmlElement(ElementName = "HexFileName")] public String HexFileName;
            [XmlElement(ElementName = "StartAddress")] public UInt32 StartAddress;
            [XmlElement(ElementName = "EndAddress")] public UInt32 EndAddress;
            [XmlElement(ElementName = "BlockSize")] public Int32 BlockSize;
            [XmlElement(ElementName = "RowSize")] public Int32 RowSize;
        }
    }
}
