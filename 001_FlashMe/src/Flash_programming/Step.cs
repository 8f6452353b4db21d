/*
 * Pairs a step's descriptive information with its operation and builds both from their XML forms.
 */
using System.Xml.Serialization;

namespace FlashMe.Flash_programming
{
    public class Step
    {
        #region Members
        private StepInformation information;
        private StepOperation operation;
        #endregion
        #region Properties
        public StepInformation Information { get { return this.information; } }
        public StepOperation Operation { get { return this.operation; } }
        #endregion

        #region Constructors
        public Step(StepInformation information, StepOperation operation)
        {
            this.information = information;
            this.operation = operation;
        }

        /// <summary>
        /// Hands each half to its own FromXml, so the conversion rules of those types apply
        /// unchanged.
        /// </summary>
        public static Step FromXml(XmlStep value)
        {
            return new Step(StepInformation.FromXml(value.Information), StepOperation.FromXml(value.Operation));
        }

        [XmlRoot("Step")]
        public class XmlStep
        {
            /// <summary>
            /// Both parts default to new instances, so a step element without Information or
            /// Operation still converts, using freshly constructed XML objects instead of null.
            /// </summary>
            [XmlElement(ElementName = "Information")]
            public StepInformation.XmlStepInformation Information = new StepInformation.XmlStepInformation();
            [XmlElement(ElementName = "Operation")]
            public StepOperation.XmlStepOperation Operation = new StepOperation.XmlStepOperation();
        }
        #endregion
    }
}
