/*
 * Holds whether the external-flash erase step runs and which erase type it uses. XmlSerializer
 * fills the nested XmlEraseExternalFlashOperationSettings from elements named ShouldExecute and
 * EraseTypes. FromXml then copies both values into a new settings object, so the nested class only
 * shapes what is loaded.
 */
using System.Xml.Serialization;

namespace FlashMe.Flash_programming
{
    public class EraseExternalFlashOperationSettings
    {
        private bool shouldExecute;

        private EraseFlashOperationSettings.EraseTypes eraseType;

        public bool ShouldExecute
        {
            get { return shouldExecute; }
            set { shouldExecute = value; }
        }

        public EraseFlashOperationSettings.EraseTypes EraseType
        {
            get { return eraseType; }
            set { eraseType = value; }
        }

        public EraseExternalFlashOperationSettings(bool shouldExecute, EraseFlashOperationSettings.EraseTypes eraseType)
        {
            this.shouldExecute = shouldExecute;
            this.eraseType = eraseType;
        }

        public static EraseExternalFlashOperationSettings FromXml(XmlEraseExternalFlashOperationSettings value)
        {
            return new EraseExternalFlashOperationSettings(value.ShouldExecute, value.EraseType);
        }

        [XmlRoot("EraseExternalFlashOperationSettings")]
        public class XmlEraseExternalFlashOperationSettings
        {
            [XmlElement(ElementName = "ShouldExecute")]
            public bool ShouldExecute;
            /// <summary>
            /// The element is named EraseTypes while the field is EraseType, so settings files must
            /// use the element name.
            /// </summary>
            [XmlElement(ElementName = "EraseTypes")]
            public EraseFlashOperationSettings.EraseTypes EraseType;
        }
    }
}
