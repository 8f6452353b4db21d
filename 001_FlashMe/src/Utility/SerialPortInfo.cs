using System.Collections.Generic;
using System.IO;
using System.IO.Ports;

namespace FlashMe.Utility
{
    /// <summary>
    /// A port the user can pick: a serial port, or a USB HID device named after its USB port (see
    /// HidComPort).
    /// </summary>
    public class SerialPortInfo
    {
        private const string UsbDevicesPath = "/sys/bus/usb/devices";

        private string name;
        private string description;

        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// The USB product name, or empty when the port has none.
        /// </summary>
        public string Description
        {
            get { return description; }
        }

        /// <summary>
        /// The serial ports first, then the USB HID devices.
        /// </summary>
        public static List<SerialPortInfo> GetAvailablePorts()
        {
            List<SerialPortInfo> ports = new List<SerialPortInfo>();
            foreach (string portName in SerialPort.GetPortNames())
            {
                ports.Add(new SerialPortInfo(portName, GetUsbProduct(Path.GetFileName(portName))));
            }
            foreach (KeyValuePair<string, string[]> hidPort in HidComPort.GetHidPorts())
            {
                ports.Add(new SerialPortInfo(hidPort.Key, hidPort.Value[1]));
            }
            return ports;
        }

        /// <summary>
        /// On Linux a USB serial port's tty (ttyACM0 under "tty", ttyUSB0 directly) sits in an
        /// interface entry ("1-2:1.0") of /sys/bus/usb/devices; the device entry ("1-2") holds the
        /// product name. Other ports and systems give an empty description.
        /// </summary>
        private static string GetUsbProduct(string ttyName)
        {
            if (!Directory.Exists(UsbDevicesPath))
            {
                return "";
            }

            foreach (string usbInterface in Directory.GetDirectories(UsbDevicesPath))
            {
                string interfaceName = Path.GetFileName(usbInterface);
                if (interfaceName.Contains(":") &&
                    (Directory.Exists(Path.Combine(usbInterface, "tty", ttyName)) || Directory.Exists(Path.Combine(usbInterface, ttyName))))
                {
                    string product = Path.Combine(UsbDevicesPath, interfaceName.Split(':')[0], "product");
                    return File.Exists(product) ? File.ReadAllText(product).Trim() : "";
                }
            }
            return "";
        }

        public override string ToString()
        {
            return description.Length == 0 ? name : name + " (" + description + ")";
        }

        /// <summary>
        /// Equal to another SerialPortInfo or to a string with the same Name, so a combo box of
        /// these can be searched and selected by port name.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is string)
            {
                return (string)obj == name;
            }
            SerialPortInfo other = obj as SerialPortInfo;
            return other != null && other.name == name;
        }

        public override int GetHashCode()
        {
            return name.GetHashCode();
        }

        public SerialPortInfo(string name, string description)
        {
            this.name = name;
            this.description = description;
        }
    }
}
