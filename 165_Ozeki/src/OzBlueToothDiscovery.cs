/*
 * Scans Windows Plug and Play devices through WMI for entries whose device IDs match two fixed
 * patterns, and registers a Bluetooth Lego connection for each new one. Start subscribes to
 * connection deletions, runs one scan, then starts a WMI watcher that rescans on every device
 * arrival; Stop undoes this. FindPnPDevice builds OzPnpDeviceDesc records, createLegoDevice parses
 * a port and device name from each, and findOrCreateLegoC skips anything already known. The
 * _legoConn dictionary, mapping connection name to port name, is shared by the scans, the deletion
 * handler and Stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// Holds one WMI result: the raw Caption and PNPDeviceID values and a text dump of every
    /// property.
    /// </summary>
    public class OzPnpDeviceDesc
    {
        /// <summary>
        /// The device's caption.
        /// </summary>
        public object CaptionObject;
        public object PnpIdObject;
        /// <summary>
        /// One "Name: Value: value" line per property, used only for debug logging.
        /// </summary>
        public string Props;


        public OzPnpDeviceDesc( object captionObject, object pnpIdObject, string props)
        {
            this.CaptionObject = captionObject;
            this.PnpIdObject = pnpIdObject;
            this.Props = props;
        }
    }

    public class OzBlueToothDiscovery
    {
        /// <summary>
        /// Created in Start, disposed and set to null in Stop.
        /// </summary>
        ManagementEventWatcher _attachWatcher = null;
        /// <summary>
        /// Maps connection name to port name for each Lego connection this class created or
        /// matched; null until Start runs.
        /// </summary>
        private Dictionary<string, string> _legoConn;
        private void FindLegoBricks()
        {
            List<OzPnpDeviceDesc> Descs = FindPnPDevice("(PNPDeviceID like '%&001653%' or PNPDeviceID like '%&90842B%')");
            foreach (OzPnpDeviceDesc Desc in Descs)
            {
                createLegoDevice(Desc);
            }
        }

        private void createLegoDevice(OzPnpDeviceDesc dev)
        {
            object caption = dev.CaptionObject;
            object deviceId = dev.PnpIdObject;
            string props = dev.Props;
            string captionStr = caption.ToString();
            // Only captions naming a COM port are used; other matches are ignored.
            if (captionStr.Contains("(COM"))
            {
                // Takes the text from the last "(COM" and strips parentheses, so a caption ending
                // in "(COM5)" yields "COM5".
                string port = captionStr.Substring(captionStr.LastIndexOf("(COM")).Replace("(", string.Empty).Replace(")", string.Empty);
                // Expects at least five '&'-separated parts in the device ID; the first 12
                // characters of the fifth part become the device name.
                string comName = deviceId.ToString().Split(new char[] { '&' })[4].Substring(0, 12);
                // True means the device was already known or had no name, so the logging below
                // follows only a newly created connection.
                if (findOrCreateLegoC(comName, port))
                {
                    return;
                }

                OzLogger.Log(OzFeatureBlueTooth.Instance.LogSource, LogLevel.Debug, " ---- ", props.ToString(), true, false);
                OzLogger.Log(OzFeatureBlueTooth.Instance.LogSource, LogLevel.Debug, "Device found: " + caption.ToString() + " ID: " + deviceId.ToString());
            }
        }

        private bool findOrCreateLegoC(string deviceName, string portName)
        {
            if (string.IsNullOrEmpty(deviceName))
            {
                return true;
            }

            // The created connection's name carries "Lego_" where this substring occurred.
            deviceName = deviceName.Replace("001653","Lego_");
            if (_legoConn.ContainsKey(deviceName))
            {
                return true;
            }

            // A port already mapped under another name is skipped too, keeping one connection per
            // port.
            if (_legoConn.ContainsValue(portName))
            {
                return true;
            }

            // Matches an existing Lego connection by its full or extracted port name,
            // case-insensitively, or any connection with the same name; the match is recorded so
            // later scans skip it.
            OzC foundItem = OzConnectionManager.Instance.FirstOrDefault(x => x is OzC_LegoConn lego && (string.Equals(lego.PortName, portName, StringComparison.OrdinalIgnoreCase) || string.Equals(OzSerialPortList.extractPortName(lego.PortName), portName, StringComparison.OrdinalIgnoreCase)) || x.Name == deviceName);
            if (foundItem != null)
            {
                if (_legoConn.ContainsKey(foundItem.Name))
                {
                    _legoConn[foundItem.Name] = portName;
                    return true;
                }
                else
                {
                    _legoConn.Add(foundItem.Name, portName);
                    return true;
                }
            }

            OzC_LegoConnBT item = new OzC_LegoConnBT()
            {
                Name = deviceName
            };
            // Prefers the matching entry from the system port list, so the serial config holds the
            // same form as that list.
            item.ConfigOfCLegoConn.SerialConfig.Name = findRegisteredSystemPort(portName);
            item.ConfigOfCLegoConn.ConnectOnStartup = false;
            item.ConfigOfCLegoConn.ProtocolStackConfig.EnablePolling = false;
            // Recorded before adding to the manager so a rescan does not create a duplicate.
            _legoConn.Add(deviceName, portName);

            OzConnectionManager.Instance.Add(item);

            return false;
        }

        private string findRegisteredSystemPort(string value)
        {
            foreach(string port in OzSerialPortList.GetPortList())
            {
                if (port == value)
                {
                    return value;
                }

                // Compares short port names case-insensitively and returns the full listed entry;
                // with no match the input comes back unchanged.
                if (OzSerialPortList.extractPortName(port).ToLowerInvariant() == value.ToLowerInvariant())
                {
                    return port;
                }
            }

            return value;
        }

        public void Start()
        {
            // Subscribed before the first scan so deleted connections leave _legoConn and can be
            // rediscovered.
            OzConnectionManager.Instance.OnItemDeleted += Conn_OnItemDeleted;

            _legoConn = new Dictionary<string, string>();
            FindLegoBricks();

            // EventType 2 is the WMI device-arrival event; each arrival triggers a full rescan.
            WqlEventQuery insertQuery = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent where EventType = 2");
            _attachWatcher = new ManagementEventWatcher(insertQuery);
            _attachWatcher.EventArrived += new EventArrivedEventHandler(_attachWatcher_EventArrived);
            _attachWatcher.Start();
        }

        private void Conn_OnItemDeleted(object sender, OzEventArgs<OzC> e)
        {
            if (!(e.Item is OzC_LegoConn))
            {
                return;
            }

            if (!_legoConn.ContainsKey(e.Item.Name))
            {
                return;
            }

            _legoConn.Remove(e.Item.Name);
        }

        public void Stop()
        {
            // Calling Stop before Start does nothing.
            if (_legoConn == null)
            {
                return;
            }

            _legoConn.Clear();
            OzConnectionManager.Instance.OnItemDeleted -= Conn_OnItemDeleted;

            if (_attachWatcher == null)
            {
                return;
            }

            _attachWatcher.EventArrived -= new EventArrivedEventHandler(_attachWatcher_EventArrived);
            _attachWatcher.Dispose();
            _attachWatcher = null;
        }

        private void _attachWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            FindLegoBricks();
        }

        /// <summary>
        /// Searches for working Plug and Play devices matching an additional WMI condition.
        /// </summary>
        /// <param name="where">Simple query parameters to retrieve device matching WMI objects.</param>
        /// <returns>A list of descriptors of the devices matching the condition described in the where parameter.</returns>
        public List<OzPnpDeviceDesc> FindPnPDevice(string where = "")
        {
            List<OzPnpDeviceDesc> ret = new List<OzPnpDeviceDesc>();

            string queryText = "SELECT Caption, PNPDeviceID FROM Win32_PnPEntity " +
                " WHERE ConfigManagerErrorCode = 0";
            // A null or empty condition leaves only the working-device filter,
            // ConfigManagerErrorCode = 0.
            if (where != null && where != "")
            {
                queryText += " and " + where;
            }

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(new SelectQuery(queryText));
            if (searcher == null)
            {
                return ret;
            }

            foreach (ManagementObject disk in searcher.Get())
            {
                if (disk == null)
                {
                    continue;
                }

                object caption = disk.GetPropertyValue("Caption");
                object devID = disk.GetPropertyValue("PNPDeviceID");
                System.Text.StringBuilder propsList = new System.Text.StringBuilder();
                foreach (PropertyData item in disk.Properties)
                {
                    string name = item.Name.ToString();
                    string value = "";
                    // Null property values are written as empty text.
                    if (item.Value != null)
                    {
                        value = item.Value.ToString();
                    }
                    propsList.AppendLine(name + ": Value: " + value);
                }

                OzPnpDeviceDesc desc = new OzPnpDeviceDesc(caption, devID, propsList.ToString());
                ret.Add(desc);
            }

            return ret;
        }
    }
}
