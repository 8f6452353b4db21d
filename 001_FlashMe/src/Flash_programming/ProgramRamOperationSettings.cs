/*
 * Holds one flag telling whether the RAM programming operation runs. FromXml copies it from the
 * XmlSerializer class, where a missing ShouldExecute element leaves it false.
 */
using System.Xml.Serialization;

namespace FlashMe.Flash_programming
{
    public class ProgramRamOperationSettings
    {
        private bool shouldExecute;

        public bool ShouldExecute
        {
            get { return shouldExecute; }
            set { shouldExecute = value; }
        }

        public ProgramRamOperationSettings(bool shouldExecute)
        {
            this.shouldExecute = shouldExecute;
        }

        /// <summary>
        /// Copies the flag unchanged; value must be non-null because its field is read directly.
        /// </summary>
        public static ProgramRamOperationSettings FromXml(XmlProgramRamOperationSettings value)
        {
            ProgramRamOperationSettings settings = new ProgramRamOperationSettings(value.ShouldExecute);

            return settings;
        }

        [XmlRoot("ProgramRamOperationSettings")]
        public class XmlProgramRamOperationSettings
        {
            [XmlElement(ElementName = "ShouldExecute")] public bool ShouldExecute;
        }
    }
}
