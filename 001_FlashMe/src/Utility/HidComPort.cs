using System.Collections.Generic;
using System.IO;

namespace FlashMe.Utility
{
    /// <summary>
    /// USB HID devices named after the USB port they sit on, "Port_" plus the port path the
    /// kernel reports (HID_PHYS in /sys/class/hidraw/hidrawN/device/uevent, e.g.
    /// "usb-0000:00:14.0-2/input0" gives "Port_0000:00:14.0-2"). Where there is no
    /// /sys/class/hidraw there are none.
    /// </summary>
    public static class HidComPort
    {
        private const string HidrawPath = "/sys/class/hidraw";

        /// <summary>
        /// The device node (/dev/hidrawN) of the HID device on the named USB port, for a tool's
        /// -u option. An unknown name is returned unchanged, so the tool reports it.
        /// </summary>
        public static string GetHidOnUsbPort(string portName)
        {
            string[] hidPort;
            return GetHidPorts().TryGetValue(portName, out hidPort) ? "/dev/" + hidPort[0] : portName;
        }

        /// <summary>
        /// Port name to { hidraw node name, HID_NAME }; the first one listed wins when a device has
        /// several (one per HID interface).
        /// </summary>
        internal static SortedDictionary<string, string[]> GetHidPorts()
        {
            SortedDictionary<string, string[]> ports = new SortedDictionary<string, string[]>();
            if (!Directory.Exists(HidrawPath))
            {
                return ports;
            }

            foreach (string node in Directory.GetDirectories(HidrawPath))
            {
                string uevent = Path.Combine(node, "device", "uevent");
                if (!File.Exists(uevent))
                {
                    continue;
                }

                string phys = "", hidName = "";
                foreach (string line in File.ReadAllLines(uevent))
                {
                    if (line.StartsWith("HID_PHYS=")) phys = line.Substring(9);
                    else if (line.StartsWith("HID_NAME=")) hidName = line.Substring(9);
                }

                // Only devices on USB; "/inputN" names the interface, not the port.
                if (!phys.StartsWith("usb-"))
                {
                    continue;
                }
                int slash = phys.IndexOf('/');
                string portName = "Port_" + (slash < 0 ? phys.Substring(4) : phys.Substring(4, slash - 4));
                if (!ports.ContainsKey(portName))
                {
                    ports.Add(portName, new string[] { Path.GetFileName(node), hidName });
                }
            }
            return ports;
        }
    }
}
