/*
 * Holds one flag telling whether the reset operation runs. FromXml copies the flag from the XML
 * form unchanged, and it is false when the ShouldExecute element is missing.
 */
using System.Xml.Serialization;

namespace FlashMe.Flash_programming
{
    public class ResetOperationSettings
    {
        private bool shouldExecute;

        public bool ShouldExecute
        {
            get { return shouldExecute; }
            set { shouldExecute = value; }
        }

        public ResetOperationSettings(bool shouldExecute)
        {
            this.shouldExecute = shouldExecute;
        }

        public static ResetOperationSettings FromXml(XmlResetOperationSettings value)
        {
            ResetOperationSettings settings = new ResetOperationSettings(value.ShouldExecute);

            return settings;
        }

        [XmlRoot("ResetOperationSettings")]
        public class XmlResetOperationSettings
        {
            [XmlElement(ElementName = "ShouldExecute")] public bool ShouldExecute;
        }
    }
}
