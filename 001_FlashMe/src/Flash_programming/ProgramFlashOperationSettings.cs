/*
 * Settings for flash programming: whether it runs, a buffer address and a maximum buffer length.
 * FromXml copies the deserialized XmlProgramFlashOperationSettings into an instance with no
 * validation, so a zero or negative length passes through unchanged.
 */
using System;
using System.Xml.Serialization;

namespace FlashMe.Flash_programming
{
    public class ProgramFlashOperationSettings
    {
        private bool shouldExecute;
        private UInt32 bufferAddress;
        private Int32 maxBufferLength;

        public bool ShouldExecute
        {
	        get { return shouldExecute;}
	        set { shouldExecute = value;}
        }

        public UInt32 BufferAddress
        {
            get { return bufferAddress; }
            set { bufferAddress = value; }
        }

        public Int32 MaxBufferLength
        {
	        get { return maxBufferLength;}
	        set { maxBufferLength = value;}
        }

        public ProgramFlashOperationSettings(bool shouldExecute, UInt32 bufferAddress, Int32 maxBufferLength)
        {
            this.shouldExecute = shouldExecute;
            this.bufferAddress = bufferAddress;
            this.maxBufferLength = maxBufferLength;
        }

        public static ProgramFlashOperationSettings FromXml(XmlProgramFlashOperationSettings value)
        {
            ProgramFlashOperationSettings settings = new ProgramFlashOperationSettings(value.ShouldExecute, value.BufferAddress, value.MaxBufferLength);

            return settings;
        }

        /// <summary>
        /// The field initializers act as defaults. XmlSerializer keeps BufferAddress at 0x4000200
        /// and MaxBufferLength at 1024 when those elements are missing, and ShouldExecute defaults
        /// to false.
        /// </summary>
        [XmlRoot("ProgramFlashOperationSettings")]
        public class XmlProgramFlashOperationSettings
        {
            [XmlElement(ElementName = "ShouldExecute")] public bool ShouldExecute;
            [XmlElement(ElementName = "BufferAddress")] public UInt32 BufferAddress = 0x4000200;
            [XmlElement(ElementName = "MaxBufferLength")] public Int32 MaxBufferLength = 1024;
        }
    }
}
