/*
 * Holds how and whether to reset the device: an execute flag, a reset type, a baud rate and a
 * command string. XmlSerializer reads these through the nested XmlResetDevice, and FromXml copies
 * them into a new object. Missing elements keep the nested class's initial values.
 */
using System.Xml.Serialization;

namespace FlashMe.Flash_programming
{
    public class ResetDevice
    {
        private bool shouldExecute;
        private ResetTypes resetType;
        private int baudRate;
        private string command;

        public bool ShouldExecute
        {
            get { return shouldExecute; }
            set { shouldExecute = value; }
        }

        public ResetTypes ResetType
        {
            get { return resetType; }
            set { resetType = value; }
        }

        public int BaudRate
        {
            get { return baudRate; }
            set { baudRate = value; }
        }

        public string Command
        {
            get { return command; }
            set { command = value; }
        }

        public ResetDevice(bool shouldExecute, ResetTypes resetType, int baudRate, string command)
        {
            this.shouldExecute = shouldExecute;
            this.resetType = resetType;
            this.baudRate = baudRate;
            this.command = command;
        }

        public static ResetDevice FromXml(XmlResetDevice value)
        {
            return new ResetDevice(value.ShouldExecute, value.ResetType, value.BaudRate, value.Command);
        }

        [XmlRoot("ResetDevice")]
        public class XmlResetDevice
        {
            [XmlElement(ElementName = "ShouldExecute")]
            public bool ShouldExecute;
            [XmlElement(ElementName = "ResetType")]
            public ResetTypes ResetType;
            [XmlElement(ElementName = "BaudRate")]
            public int BaudRate = 115200;
            [XmlElement(ElementName = "Command")]
            public string Command = "";
        }
    }
}
