/*
 * Holds one target's settings: select condition, memory map settings, identity settings, flash
 * device and crystal frequency. The nested XmlTargetSettings is the XML-serialized form. FromXml
 * turns it into a TargetSettings and loads the flash device from the separate XML file named by
 * FlashDeviceFileName. The public constructor takes only a device and a frequency, leaving empty
 * memory map and identity settings and the select condition "(false)".
 */
using System.Xml.Serialization;
using Utility;

namespace FlashMe.Flash_programming
{
    public class TargetSettings
    {
        [XmlRoot("TargetSettings")]
        public class XmlTargetSettings
        {
            /// <summary>
            /// The XML default is "(true)", while the public constructor uses "(false)"; a file
            /// that omits the element keeps "(true)".
            /// </summary>
            [XmlElement(ElementName = "SelectCondition")]
            public string SelectCondition = "(true)";

            [XmlElement(ElementName = "MemoryMapSettings")]
            public MemoryMapSettings.XmlMemoryMapSettings MemoryMapSettings = new MemoryMapSettings.XmlMemoryMapSettings();

            [XmlElement(ElementName = "IdentitySettings")]
            public IdentitySettings.XmlIdentitySettings IdentitySettings = new IdentitySettings.XmlIdentitySettings();

            /// <summary>
            /// Path of a separate XML file that FromXml deserializes into the flash device.
            /// </summary>
            [XmlElement(ElementName = "FlashDeviceFileName")]
            public string FlashDeviceFileName = "";

            /// <summary>
            /// Used when the element is missing, and copied unchanged into TargetSettings.
            /// </summary>
            [XmlElement(ElementName = "CrystalFrequency")]
            public int CrystalFrequency = 12000;

            public XmlTargetSettings()
            {

            }
        }

        #region Properties

        private string selectCondition;
        public string SelectCondition
        {
            get { return selectCondition; }
        }

        private MemoryMapSettings memoryMapSettings;
        public MemoryMapSettings MemoryMapSettings
        {
            get { return memoryMapSettings; }
        }

        private IdentitySettings identitySettings;
        public IdentitySettings IdentitySettings
        {
            get { return identitySettings; }
        }

        private FlashDevice flashDevice;
        public FlashDevice FlashDevice
        {
            get { return flashDevice; }
            set { flashDevice = value; }
        }

        private int crystalFrequency;
        public int CrystalFrequency
        {
            get { return crystalFrequency; }
            set { crystalFrequency = value; }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="TargetSettings"/> class with default parameter values. 
        /// </summary>
        /// <param name="flashDevice">The flash device.</param>
        /// <param name="crystalFrequency">The crystal frequency.</param>
        public TargetSettings(FlashDevice flashDevice, int crystalFrequency)
        {
            this.selectCondition = "(false)";
            this.memoryMapSettings = new MemoryMapSettings(false, "", null, 0, 0, 0, 0);
            this.identitySettings = new IdentitySettings("", false);

            this.flashDevice = flashDevice;
            this.crystalFrequency = crystalFrequency;
        }

        /// <summary>
        /// Deserializes the flash device file first, then builds the object through the public
        /// constructor. The initializer can set private fields because it is inside the class, and
        /// it replaces the constructor's placeholder select condition, memory map and identity
        /// settings.
        /// </summary>
        public static TargetSettings FromXml(XmlTargetSettings value)
        {
            FlashDevice xmlFlashDevice = FlashDevice.FromXml((FlashDevice.XmlFlashDevice)SerializationMethods.XmlDeserialize(value.FlashDeviceFileName, typeof(FlashDevice.XmlFlashDevice)));
            return new TargetSettings(xmlFlashDevice, value.CrystalFrequency)
            {
                selectCondition = value.SelectCondition,
                memoryMapSettings = MemoryMapSettings.FromXml(value.MemoryMapSettings),
                identitySettings = IdentitySettings.FromXml(value.IdentitySettings)
            };
        }
    }
}
