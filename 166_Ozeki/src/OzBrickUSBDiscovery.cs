/*
 * Finds Lego EV3 bricks among enumerated USB devices and keeps one Lego USB connection per brick,
 * and parses EV3 text broadcast messages. Start scans once, then subscribes to USB device-change
 * events; every change rescans all devices. Each device with the EV3 vendor and product ids gets a
 * name built from its path. An existing connection of that name is reused, or a new one is added,
 * and its USB path is refreshed before the manager updates it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Ozeki;

namespace Ozeki
{
    public class OzLegoBrickBroadcastMessage
    {
        public string SerialNumber;
        private string PortString;
        public string Name;
        public string Protocol;
        public bool SuccessfullyParsed;
        public int Port;

        /// <summary>
        /// Parses CRLF-separated "Key: value" lines. SuccessfullyParsed ends true only with at
        /// least four lines, a Protocol of exactly EV3 and a Port that parses to a non-negative
        /// int. Fields read before a failing check stay set; "Port: 5555" gives Port 5555.
        /// </summary>
        public OzLegoBrickBroadcastMessage(string str)
        {
            SuccessfullyParsed = false;
            string[] arr = str.Split(new string[] { "\r\n" }, StringSplitOptions.None);

            if (arr.Length < 4)
                return;

            foreach (string ln in arr)
            {
                // Lines are picked by prefix but only the full label is stripped, so a line
                // starting with Serial but lacking "Serial-Number: " keeps its whole text.
                if (ln.StartsWith("Serial"))
                    SerialNumber = ln.Replace("Serial-Number: ", "");
                if (ln.StartsWith("Port"))
                    PortString = ln.Replace("Port: ", "");
                if (ln.StartsWith("Name"))
                    Name = ln.Replace("Name: ", "");
                if (ln.StartsWith("Protocol"))
                    Protocol = ln.Replace("Protocol: ", "");
            }

            if (string.IsNullOrEmpty(Protocol))
                return;

            if (Protocol != "EV3")
                return;

            // A missing Port line leaves PortString null, so int.Parse throws, and that is caught
            // here.
            try
            {
                Port = int.Parse(PortString);
            }
            catch
            {
                return;
            }
            if (Port < 0)
                return;

            SuccessfullyParsed = true;
        }
    }

    public class OzBrickUSBDiscovery
    {
        public const UInt16 Lego_EV3_VID = 0x0694;
        public const UInt16 Lego_EV3_PID = 0x0005;

        public void Start()
        {
            findKnownUsbDevices();
            OzFeatureUSB.Instance.Discovery.OnUSBDeviceChange += Discovery_OnUSBDeviceChange;
        }

        public void Stop()
        {
            OzFeatureUSB.Instance.Discovery.OnUSBDeviceChange -= Discovery_OnUSBDeviceChange;
        }

        private void Discovery_OnUSBDeviceChange(object sender, EventArgs e)
        {
            findKnownUsbDevices();
        }

        private void findKnownUsbDevices()
        {
            foreach (var dev in OzUSB_DeviceManager.EnumerateUSBDevices())
            {
                createUSBLegoDevice(dev);
            }
        }

        private void createUSBLegoDevice(OzUSB_Device dev)
        {
            if (dev.Vid != OzBrickUSBDiscovery.Lego_EV3_VID)
                return;

            if (dev.Pid != OzBrickUSBDiscovery.Lego_EV3_PID)
                return;

            OzLogger.Log(OzFeatureLegoUSB.Instance.LogSource, LogLevel.Info, "Lego brick found at " + dev.UsbPath);

            string legoDeviceName = determineLegoDeviceName(dev.UsbPath);
            if (legoDeviceName == null)
                return;

            bool known;
            var c = findOrCreateLegoC(legoDeviceName, out known);
            c.ConfigOfLegoConnUSB.UsbPath = dev.UsbPath;

            OzConnectionManager.Instance.UpdateItem(c);
        }

        /// <summary>
        /// The path must contain the lowercase text vid_0694&amp;pid_0005#. The regex then skips
        /// three characters after the product id and captures up to the next &amp;. For
        /// x#vid_0694&amp;pid_0005#12345&amp;y the dots take #12, so the name is Lego_345.
        /// </summary>
        private string determineLegoDeviceName(string usburl)
        {
            if (!usburl.Contains("vid_0694&pid_0005#"))
                return null;

            Regex sWhitespace = new Regex("vid_0694.pid_0005...([^&]*)");
            var m = sWhitespace.Match(usburl);
            if (!m.Success)
                return null;

            string serial = m.Groups[1].ToString();
            return "Lego_" + serial;
        }

        /// <summary>
        /// Matching is by connection name, so repeated discoveries of the same brick reuse the
        /// first match; a new connection starts with ConnectOnStartup off.
        /// </summary>
        private OzC_LegoConnUSB findOrCreateLegoC(string deviceName, out bool known)
        {
            List<OzC> found = OzConnectionManager.Instance.Select().Where(c => c is OzC_LegoConnUSB && c.Name == deviceName).Query();
            if (found.Count > 0)
            {
                known = true;
                return found[0] as OzC_LegoConnUSB;
            }

            known = false;
            var res = new OzC_LegoConnUSB();
            res.Name = deviceName;
            res.ConfigOfLegoConn.ConnectOnStartup = false;

            OzConnectionManager.Instance.Add(res);
            return res;
        }
    }

}
