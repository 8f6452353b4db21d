/*
 * Holds whether external flash programming runs and its chunk length, read from XML through
 * XmlProgramExternalFlashOperationSettings and FromXml.
 */
using System;
using System.Xml.Serialization;

namespace FlashMe.Flash_programming
{
    /// <summary>
    /// Options for external flash programming; like the SPIFI settings there is no buffer
    /// address, only a chunk length.
    /// </summary>
    public class ProgramExternalFlashOperationSettings
    {
        private bool shouldExecute;
        private Int32 maxBufferLength;

        public bool ShouldExecute
        {
            get { return shouldExecute; }
            set { shouldExecute = value; }
        }

        public Int32 MaxBufferLength
        {
            get { return maxBufferLength; }
            set { maxBufferLength = value; }
        }

        /// <summary>
        /// Any int is accepted and stored as given, including zero or negative lengths.
        /// </summary>
        public ProgramExternalFlashOperationSettings(bool shouldExecute, Int32 maxBufferLength)
        {
            this.shouldExecute = shouldExecute;
            this.maxBufferLength = maxBufferLength;
        }

        public static ProgramExternalFlashOperationSettings FromXml(XmlProgramExternalFlashOperationSettings value)
        {
            // Both fields are value types, so later edits to the XML object do not reach this one.
            ProgramExternalFlashOperationSettings settings = new ProgramExternalFlashOperationSettings(value.ShouldExecute, value.MaxBufferLength);

            return settings;
        }

        [XmlRoot("ProgramExternalFlashOperationSettings")]
        public class XmlProgramExternalFlashOperationSettings
        {
            [XmlElement(ElementName = "ShouldExecute")] public bool ShouldExecute;
            /// <summary>
            /// 256 applies when the element is missing; ShouldExecute defaults to false, so an
            /// absent section does not run.
            /// </summary>
            [XmlElement(ElementName = "MaxBufferLength")] public Int32 MaxBufferLength = 256;
        }
    }
}
