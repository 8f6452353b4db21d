/*
 * Holds one flag telling whether the ESP32 reset operation runs. FromXml copies it from the
 * XmlSerializer class, where a missing ShouldExecute element leaves it false, so the operation is
 * off unless the XML turns it on.
 */
using System.Xml.Serialization;

using NLog;

namespace FlashMe.Flash_programming
{
    public class ResetEsp32OperationSettings
    {
        private bool shouldExecute;

        public bool ShouldExecute
        {
            get { return shouldExecute; }
            set { shouldExecute = value; }
        }

        public ResetEsp32OperationSettings(bool shouldExecute)
        {
            this.shouldExecute = shouldExecute;
        }

        public static ResetEsp32OperationSettings FromXml(XmlResetEsp32OperationSettings value)
        {
            ResetEsp32OperationSettings settings = new ResetEsp32OperationSettings(value.ShouldExecute);

            return settings;
        }

        [XmlRoot("ResetEsp32OperationSettings")]
        public class XmlResetEsp32OperationSettings
        {
            [XmlElement(ElementName = "ShouldExecute")] public bool ShouldExecute;
        }
    }
}
