/*
 * Settings for the SPIFI flash programming operation: a run flag and a maximum buffer length.
 * FromXml copies both values from the deserialized XML object with no range check, so a zero or
 * negative length is kept as it is.
 */
using System;
using System.Xml.Serialization;

namespace FlashMe.Flash_programming
{
    public class ProgramSpifiFlashOperationSettings
    {
        private bool shouldExecute;
        private Int32 maxBufferLength;

        public bool ShouldExecute
        {
	        get { return shouldExecute;}
	        set { shouldExecute = value;}
        }

        public Int32 MaxBufferLength
        {
	        get { return maxBufferLength;}
	        set { maxBufferLength = value;}
        }

        public ProgramSpifiFlashOperationSettings(bool shouldExecute, Int32 maxBufferLength)
        {
            this.shouldExecute = shouldExecute;
            this.maxBufferLength = maxBufferLength;
        }

        public static ProgramSpifiFlashOperationSettings FromXml(XmlProgramSpifiFlashOperationSettings value)
        {
            ProgramSpifiFlashOperationSettings settings = new ProgramSpifiFlashOperationSettings(value.ShouldExecute, value.MaxBufferLength);

            return settings;
        }

        /// <summary>
        /// When MaxBufferLength is missing from the XML, XmlSerializer keeps the initializer value
        /// 256. A missing ShouldExecute stays false, so the operation is off unless the XML turns
        /// it on.
        /// </summary>
        [XmlRoot("ProgramSpifiFlashOperationSettings")]
        public class XmlProgramSpifiFlashOperationSettings
        {
            [XmlElement(ElementName = "ShouldExecute")] public bool ShouldExecute;
            [XmlElement(ElementName = "MaxBufferLength")] public Int32 MaxBufferLength = 256;
        }
    }
}
