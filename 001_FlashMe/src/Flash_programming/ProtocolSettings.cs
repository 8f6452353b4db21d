/*
 * Communication settings for reaching the target: protocol type, baud rate, serial port name, a
 * destination distance, communication paths and a reset configuration. The constructor fills
 * ResetDevice with a fixed default, and FromXml replaces it from the XML when that part is
 * present. The XML form has no port name, so FromXml always sets ComPortName to COM1. Any other
 * port has to be assigned through the property afterwards.
 */
using System;
using System.Xml.Serialization;

namespace FlashMe.Flash_programming
{
    public class ProtocolSettings
    {
        private ResetDevice resetDevice;
        private ProtocolTypes protocolType;
        private Int32 baudRate;
        private Boolean alreadyInitialized;

        private String comPortName;
        private Byte destinationDistance;

        Int32[] communicationPaths;

        public ResetDevice ResetDevice
        {
            get { return resetDevice; }
            set { resetDevice = value; }
        }

        public ProtocolTypes ProtocolType
        {
            get { return protocolType; }
            set { protocolType = value; }
        }

        public Int32 BaudRate
        {
	        get { return baudRate;}
	        set { baudRate = value;}
        }

        public Boolean AlreadyInitialized
        {
            get { return alreadyInitialized; }
            set { alreadyInitialized = value; }
        }

        public String ComPortName
        {
	        get { return comPortName;}
	        set { comPortName = value;}
        }

        public Byte DestinationDistance
        {
            get { return destinationDistance; }
            set { destinationDistance = value; }
        }

        /// <summary>
        /// Returns and stores the array reference itself, so a change made through it is seen by
        /// everything that holds this settings object.
        /// </summary>
        public Int32[] CommunicationPaths
        {
            get 
            { 
                return communicationPaths; 
            }
            set 
            { 
                communicationPaths = value; 
            }
        }

        public ProtocolSettings(ProtocolTypes protocolType, Int32 baudRate, Boolean alreadyInitialized, String comPortName,
            Byte destinationDistance, Int32[] communicationPaths)
        {
            // Every instance starts with this default ResetDevice, so ResetDevice is non-null
            // unless it is set to null through the property.
            this.resetDevice = new ResetDevice(false, ResetTypes.Hardware, 115200, "");
            this.protocolType = protocolType;
            this.baudRate = baudRate;
            this.alreadyInitialized = alreadyInitialized;
            this.comPortName = comPortName;
            this.destinationDistance = destinationDistance;
            this.communicationPaths = communicationPaths;
        }

        public static ProtocolSettings FromXml(XmlProtocolSettings value)
        {
            ProtocolSettings settings = new ProtocolSettings(value.ProtocolType, value.BaudRate, value.AlreadyInitialized,
                "COM1", value.DestinationDistance, value.CommunicationPaths);

            // The XML class sets ResetDevice to a new XmlResetDevice in its initializer, so this
            // is non-null even when the element is missing. In that case the default is replaced
            // by a ResetDevice built from default XML values.
            if (value.ResetDevice != null)
                settings.ResetDevice = ResetDevice.FromXml(value.ResetDevice);

            return settings;
        }

        [XmlRoot("ProtocolSettings")]
        public class XmlProtocolSettings
        {
            [XmlElement(ElementName = "AlreadyInitialized")] public Boolean AlreadyInitialized;
            [XmlElement(ElementName = "ResetDevice")] public ResetDevice.XmlResetDevice ResetDevice = new ResetDevice.XmlResetDevice();
            /// <summary>
            /// These are the defaults used when the elements are missing: no protocol, 9600 baud,
            /// distance 1 and a single path 1.
            /// </summary>
            [XmlElement(ElementName = "ProtocolType")] public ProtocolTypes ProtocolType = ProtocolTypes.None;
            [XmlElement(ElementName = "BaudRate")] public Int32 BaudRate = 9600;
            [XmlElement(ElementName = "DestinationDistance")] public Byte DestinationDistance = 1;
            [XmlArray(ElementName = "CommunicationPaths")]
            [XmlArrayItem(ElementName = "CommunicationPath")]
            public Int32[] CommunicationPaths = new int[] { 1 };
        }
    }
}
