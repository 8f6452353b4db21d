/*
 * Stores a single ShouldExecute flag and its XML-serialized form; FromXml copies the flag across,
 * and an element missing from the XML leaves it false.
 */
using System.Xml.Serialization;

namespace FlashMe.Flash_programming
{
    public class VerifyEsp32FlashOperationSettings
    {
        [XmlRoot("VerifyEsp32FlashOperationSettings")]
        public class XmlVerifyEsp32FlashOperationSettings
        {
            [XmlElement(ElementName = "ShouldExecute")]
            public bool ShouldExecute;

            public XmlVerifyEsp32FlashOperationSettings()
            {

            }
        }

        /// <summary>
        /// Also settable after construction.
        /// </summary>
        private bool shouldExecute;
        public bool ShouldExecute
        {
            get { return shouldExecute; }
            set { shouldExecute = value; }
        }

        public VerifyEsp32FlashOperationSettings(bool shouldExecute)
        {
            this.shouldExecute = shouldExecute;
        }

        public static VerifyEsp32FlashOperationSettings FromXml(XmlVerifyEsp32FlashOperationSettings value)
        {
            return new VerifyEsp32FlashOperationSettings(value.ShouldExecute);
        }
    }
}
