/*
 * Holds the settings for programming ESP32 flash: whether to run, the target address, the block
 * length, the image file name and the baud rate. XmlSerializer reads them through the nested
 * XmlProgramEsp32FlashOperationSettings, and FromXml copies the values into a new object. Missing
 * XML elements fall back to that class's initializers.
 */
using System.Xml.Serialization;

namespace FlashMe.Flash_programming
{
    public class ProgramEsp32FlashOperationSettings
    {
        private bool shouldExecute;


        
        /// <summary>
        /// These four fields are public as well as backing the properties below, so a write through
        /// either is seen by both.
        /// </summary>
        public uint address;
       
        public uint blockLength;
   
        public string imageFilename;
     
        public uint baudrate;



        public bool ShouldExecute
        {
            get { return shouldExecute; }
            set { shouldExecute = value; }
        }

        public uint Address
        {
            get { return address; }
            set { address = value; }
        }

        public uint BlockLength
        {
            get { return blockLength; }
            set { blockLength = value; }
        }


        public string ImageFilename
        {
            get { return imageFilename; }
            set { imageFilename = value; }
        }


        public uint Baudrate
        {
            get { return baudrate; }
            set { baudrate = value; }
        }




        public ProgramEsp32FlashOperationSettings(bool shouldExecute, uint address, uint blockLength, string imageFilename, uint baudrate)
        {
           
            this.shouldExecute = shouldExecute;
            this.address = address;
            this.blockLength = blockLength;
            this.imageFilename = imageFilename;
            this.baudrate = baudrate;

        }

        public static ProgramEsp32FlashOperationSettings FromXml(XmlProgramEsp32FlashOperationSettings value)
        {
            return new ProgramEsp32FlashOperationSettings(value.ShouldExecute, value.Address, value.BlockLength, value.ImageFilename, value.Baudrate);
        }

        [XmlRoot("ProgramEsp32FlashOperationSettings")]
        public class XmlProgramEsp32FlashOperationSettings
        {
            [XmlElement(ElementName = "ShouldExecute")]
            public bool ShouldExecute;
            [XmlElement(ElementName = "Address")]
            public uint Address;
            [XmlElement(ElementName = "BlockLength")]
            public uint BlockLength = 1024;
            [XmlElement(ElementName = "ImageFilename")]
            public string ImageFilename = "";
            [XmlElement(ElementName = "Baudrate")]
            public uint Baudrate = 115200;



           
        }
    }
}
