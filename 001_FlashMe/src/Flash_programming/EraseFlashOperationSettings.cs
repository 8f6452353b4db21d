/*
 * Holds the settings for a flash erase step: whether it runs, and whether it erases everything or
 * only sectors. The nested class is the shape XmlSerializer reads, and FromXml copies its two
 * fields into a new settings object.
 */
using System.Xml.Serialization;

namespace FlashMe.Flash_programming
{
    public class EraseFlashOperationSettings
    {
        public enum EraseTypes { EraseAll, EraseSectors };

        [XmlRoot("EraseFlashOperationSettings")]
        public class XmlEraseFlashOperationSettings
        {
            [XmlElement(ElementName = "ShouldExecute")]
            public bool ShouldExecute;

            /// <summary>
            /// The element is named EraseTypes but the field is EraseType, so XML must use the
            /// plural tag for the value to bind.
            /// </summary>
            [XmlElement(ElementName = "EraseTypes")]
            public EraseTypes EraseType;
        }

        bool shouldExecute;
        public bool ShouldExecute { get { return shouldExecute; } set { shouldExecute = value; } }


        EraseTypes eraseType;
        public EraseTypes EraseType { get { return eraseType; } set { eraseType = value; } }

        public EraseFlashOperationSettings(bool shouldExecute, EraseTypes eraseType)
        {
            this.shouldExecute = shouldExecute;
            this.eraseType = eraseType;
        }

        /// <summary>
        /// The argument must not be null, because its fields are read directly.
        /// </summary>
        public static EraseFlashOperationSettings FromXml(XmlEraseFlashOperationSettings value)
        {
            return new EraseFlashOperationSettings(value.ShouldExecute, value.EraseType);
        }
    }
}
