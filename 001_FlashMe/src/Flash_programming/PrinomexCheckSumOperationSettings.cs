/*
 * Holds the one setting of the checksum step, whether it runs, and converts it from its
 * XML-deserialized form.
 */
using System.Xml.Serialization;

namespace FlashMe.Flash_programming
{
    public class PrinomexCheckSumOperationSettings
    {
        #region Members
        bool shouldExecute;
        #endregion

        #region Properties
        public bool ShouldExecute { get { return this.shouldExecute; } set { this.shouldExecute = value; } }
        #endregion

        #region Constructors
         public PrinomexCheckSumOperationSettings(bool shouldExecute)
        {
            this.shouldExecute = shouldExecute;
        }

        public static PrinomexCheckSumOperationSettings FromXml(XmlPrinomexCheckSumOperationSettings value)
        {
            return new PrinomexCheckSumOperationSettings(value.ShouldExecute);
        }

        /// <summary>
        /// This is the shape XmlSerializer reads. A missing ShouldExecute element leaves the field
        /// false, so FromXml yields a step that doesn't run.
        /// </summary>
        [XmlRoot("PrinomexCheckSumOperationSettings")]
        public class XmlPrinomexCheckSumOperationSettings
        {
            [XmlElement(ElementName = "ShouldExecute")]
            public bool ShouldExecute;
        }
        #endregion
    }
}
