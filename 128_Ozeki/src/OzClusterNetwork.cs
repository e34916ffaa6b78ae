using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Diagnostics;

namespace Ozeki
{
    /// <summary>
    /// Event arguments for IP duplication.
    /// </summary>
    public class OzDuplicateIpArgs : EventArgs
    {
        /// <summary>
        /// IP Address
        /// </summary>
        public string IpAddress { get; private set; }

        public OzDuplicateIpArgs(string ip)
        {
            IpAddress = ip;
        }
    }

    /// <summary>
    /// Manage network details on the local cluster computer.
    /// </summary>
    public class OzClusterNetwork
    {
        private object _initLock;
        private bool _initialized;
        private NetworkInterface _defaultNetworkInterface;

        private static OzClusterNetwork _instance = null;
        private static readonly object _sync = new object();

        /// <summary>
        /// Gets a value indicating whether instance is able to create and release network adapters(etc...).
        /// </summary>
        public bool IsNetworkingPossible { get; private set; }

        /// <summary>
        /// Gets the local ip address.
        /// </summary>
        public string LocalIpAddress()
        {
            IPAddress localAddress = OzNetworkInfo.Instance.DefaultIP;

            if (localAddress == null)
            {
                return null;
            }

            return localAddress.ToString();
        }

        /// <summary>
        /// Check if this computer has the cluster IP addreas assigned to it.
        /// </summary>
        /// <returns></returns>
        public bool AmIClusterIPOwner()
        {
            // Get current IPs - whether the cluster IP has not been added
            var ipAddressManager = OzNetworkInterfaceManager.Instance.GetDefaultInterface().IPAddresses;
            var clusterIp = getClusterIP();

            if(clusterIp==null)
            {
                return false;
            }

            foreach (var ip in ipAddressManager.Select().Query())
            {
                if (ip.IPAddress == clusterIp.IPAddress)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tries to add a cluster-IP to this computer.
        /// </summary>
        public void TryToPickupClusterIP()
        {
            if (!AmIClusterIPOwner())
            {
                AddClusterIP();
            }
        }

        private OzClusterIP getClusterIP()
        {
            // no exitsing cluster IPs 
            if (OzClusterIPManager.Instance.Count == 0)
            {
                return null;
            }

            return OzClusterIPManager.Instance.FirstIP();
        }

        /// <summary>
        /// Adds a cluster-IP to this computer.
        /// </summary>
        public bool AddClusterIP()
        {
            string[] dns = new string[2];

            var clusterIp = getClusterIP();

            // no exitsing cluster IPs 
            if (clusterIp == null)
            {
                return false;
            }

            // Write to log
            OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Trace, "Picking up cluster IP address: " + clusterIp.IPAddress);

            // parse IP data
            var ip = clusterIp.IPAddress;
            var subnet = clusterIp.SubnetMask;
            var gateway = clusterIp.DefaultGateway;
            var primaryDns = clusterIp.Dns;
            var secondaryDns = clusterIp.Altdns;
            dns[0] = primaryDns;
            dns[1] = secondaryDns;
            var bootUpDelay = clusterIp.BootDelay;

            // call add IP
            if (!AddIP(ip, subnet, gateway, 2))
            {
                return false;
            }

            // call set gateway and dns
            SetGateway(gateway);
            SetDns(dns);

            return true;
        }

        /// <summary>
        /// Adds an IP to this computer.
        /// </summary>
        /// <param name="ipAddress">The ip address.</param>
        /// <param name="subnetMask">The subnet mask.</param>
        /// <param name="gateWay">The gate way.</param>
        /// <param name="metric">The metric.</param>
        /// <returns></returns>
        public bool AddIP(string ipAddress, string subnetMask, string gateWay, int metric)
        {
            if (!OperatingSystem.IsWindows()) return false; // netsh is Windows-only: elsewhere no address is added.
            // The default interface is looked up only once and then reused by the gateway, DNS and
            // duplicate-IP helpers.
            if (_defaultNetworkInterface == null)
            {
                _defaultNetworkInterface = OzNetworkInterfaceManager.GetDefaultNetworkInterface();
                if (_defaultNetworkInterface == null)
                {
                    return false;
                }
            }

            // Get current running local IPs (we limit the possible results [only this host and only up and running one NIC only])
            string[] usedIPs = GetIpAddresses(_defaultNetworkInterface);

            // When a conflict is found, the address is neither added nor handed to netsh.
            if (IsDuplicateIP(usedIPs, ipAddress))
            {
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Warning, "IP address conflict on the Network. Another host responded to my ping request to the cluster ip. (ping " + ipAddress + ").");
                return false;
            }

            // Add IP
            Process myProcess = new Process();
            ProcessStartInfo myProcessStartInfo = new ProcessStartInfo("netsh");
            // Null or empty arguments are skipped, so a missing gateway leaves netsh with only the
            // address and mask, without a shifted argument list.
            foreach (string argument in new[] { "interface", "ip", "add", "address", _defaultNetworkInterface.Name, ipAddress, subnetMask, gateWay, metric.ToString() })
            {
                if (!string.IsNullOrEmpty(argument))
                {
                    myProcessStartInfo.ArgumentList.Add(argument);
                }
            }
            myProcess.StartInfo = myProcessStartInfo;
            myProcess.StartInfo.CreateNoWindow = true;
            myProcess.StartInfo.UseShellExecute = false;
            // The process is started and not awaited, so true means netsh was launched, not that
            // the address was added.
            myProcess.Start();

            return true;
        }

        private void SetGateway(string gateway)
        {
            string description = _defaultNetworkInterface.Description;

            var searcher = new ManagementClass("Win32_NetworkAdapterConfiguration");
            var hostconfig = searcher.GetInstances();
            foreach (ManagementObject obj in hostconfig)
            {
                //Skip nic's which is not up and running or not statically set
                if (!(bool)obj["IPEnabled"])
                {
                    continue;
                }

                string str = (string)obj["Caption"];

                // match NIC description
                if (str.Contains(description))
                {
                    var newGateway = obj.GetMethodParameters("SetGateways");
                    newGateway["DefaultIPGateway"] = new string[] { gateway };
                    newGateway["GatewayCostMetric"] = new int[] { 1 };
                    obj.InvokeMethod("SetGateways", newGateway, null);
                }
            }
        }

        private void SetDns(string[] dns)
        {
            string description = _defaultNetworkInterface.Description;

            var searcher = new ManagementClass("Win32_NetworkAdapterConfiguration");
            var hostconfig = searcher.GetInstances();
            foreach (ManagementObject obj in hostconfig)
            {
                //Skip nic's which is not up and running or not statically set
                if (!(bool)obj["IPEnabled"])
                {
                    continue;
                }

                string str = obj["Caption"].ToString();

                // match NIC description
                if (str.Contains(description))
                {
                    var newDns = obj.GetMethodParameters("SetDNSServerSearchOrder");
                    newDns["DNSServerSearchOrder"] = dns;
                    obj.InvokeMethod("SetDNSServerSearchOrder", newDns, null);
                    // Unlike SetGateway, only the first matching adapter is changed.
                    break;
                }
            }
        }

        private string[] GetIpAddresses(NetworkInterface nic)
        {
            IEnumerable<NetworkInterface> interfaceList = NetworkInterface.GetAllNetworkInterfaces();
            List<string> ipAddresses = new List<string>();
            foreach (var currentInterface in interfaceList)
            {
                GetIpAddress(nic, currentInterface, ipAddresses);
            }
            return ipAddresses.ToArray();
        }

        private void GetIpAddress(NetworkInterface nic, NetworkInterface ni, List<string> ipAddresses)
        {
            // select only gateway interface!
            if (ni.Description != nic.Description || ni.GetIPProperties().GatewayAddresses.FirstOrDefault() == null)
            {
                return;
            }

            if (ni.NetworkInterfaceType != NetworkInterfaceType.Wireless80211 && ni.NetworkInterfaceType != NetworkInterfaceType.Ethernet)
            {
                return;
            }

            IPInterfaceProperties adapterProperties = ni.GetIPProperties();

            foreach (var address in adapterProperties.UnicastAddresses)
            {
                if (address.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    continue;
                }
                ipAddresses.Add(address.Address.ToString());
            }
        }

        /// <summary>
        /// Get the IP and subnet mask from DefaultNetworkInterface.
        /// </summary>
        /// <returns>Class clusterIP object</returns>
        public OzClusterIP GetDefaultNetworkDetails()
        {
            string tmpString = OzNetworkInfo.Instance.DefaultIP.ToString();

            //Prepare IP string
            int start = tmpString.LastIndexOf('.') + 1;
            int end = tmpString.Length - start;
            string network8C = tmpString.Remove(start, end) + "x";

            //Prepare subnet mask string
            string netmask = GetSubnetMask(tmpString).ToString();

            //Default gateway string
            string dg = GetGateway();

            //Prepare DNS string
            string[] dnss = GetDefaultDns();

            //Define Dns strings
            string pri = string.Empty;
            string sec = string.Empty;

            if (dnss != null)
            {
                if (dnss.Length > 0)
                {
                    pri = dnss[0];
                    if (dnss.Length > 1)
                    {
                        sec = dnss[1];
                    }
                }
            }

            var cip = new OzClusterIP(network8C, netmask, dg, pri, sec);

            return cip;
        }

        /// <summary>
        /// Gets the DNS entries of the default network interface.
        /// </summary>
        /// <returns>The DNS entries</returns>
        public string[] GetDefaultDns()
        {
            return GetDns(_defaultNetworkInterface?.Description);
        }

        /// <summary>
        /// Get the DNS entries
        /// </summary>
        /// <param name="nic">The name of the NIC</param>
        /// <returns>The DNS entries</returns>
        public string[] GetDns(string nic)
        {
            if (!OperatingSystem.IsWindows()) return null; // WMI is Windows-only.
            // Initialize information about the network adapter
            var searcher = new ManagementClass("Win32_NetworkAdapterConfiguration");

            var hostconfig = searcher.GetInstances();
            foreach (ManagementObject obj in hostconfig)
            {
                // Skip NIC's which is not up and running or not statically set
                if (!(bool)obj["IPEnabled"])
                {
                    continue;
                }

                // We select not the bondings or other stuffs (they may have the same description)
                string str = (string)obj["Caption"];

                // match NIC description
                if (str.Contains(nic))
                {
                    return (string[])obj.GetPropertyValue("DNSServerSearchOrder");
                }
            }

            return null;
        }

        /// <summary>
        /// Funkció a WINS beállításához
        /// </summary>
        /// <param name="nic">A NIC neve</param>
        /// <param name="priWins">WINS primary</param>
        /// <param name="secWins">WINS secondary</param>
        public void GetWins(string nic, string priWins, string secWins)
        {
            // Initialize information about the network adapter
            var searcher = new ManagementClass("Win32_NetworkAdapterConfiguration");

            var hostconfig = searcher.GetInstances();
            foreach (ManagementObject obj in hostconfig)
            {
                // Skip NIC's which is not up and running or not statically set
                if (!(bool)obj["IPEnabled"])
                {
                    continue;
                }

                // We select not the bondings or other stuffs (they may have the same description)
                string str = (string)obj["Caption"];

                // match NIC description
                if (str.Equals(nic))
                {
                    ManagementBaseObject objWINS = obj.GetMethodParameters("SetWINSServer");
                    objWINS.SetPropertyValue("WINSPrimaryServer", priWins);
                    objWINS.SetPropertyValue("WINSSecondaryServer", secWins);
                    obj.InvokeMethod("SetWINSServer", objWINS, null);
                }
            }
        }

        /// <summary>
        /// Gets the subnet mask for a network interface
        /// </summary>
        /// <param name="address">The network interface's IP</param>
        /// <returns>The subnet mask</returns>
        public IPAddress GetSubnetMask(string address)
        {
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation ip in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        if (address == ip.Address.ToString())
                        {
                            // The subnet mask is
                            return ip.IPv4Mask;
                        }
                    }
                }
            }

            // Thrown when no local IPv4 address equals the given one, so a caller must pass an
            // address this computer owns.
            throw new ArgumentException(string.Format("Can't find subnetmask for IP address '{0}'", address));
        }

        /// <summary>
        /// Gets the gateway IP.
        /// </summary>
        /// <returns>IP address</returns>
        public string GetGateway()
        {
            if (!OperatingSystem.IsWindows()) return null; // WMI is Windows-only.
            var searcher = new ManagementClass("Win32_NetworkAdapterConfiguration");
            var hostconfig = searcher.GetInstances();
            string[] gateways = new string[0];
            // Every matching adapter overwrites the list, so the gateway returned comes from the
            // last enabled adapter that has one.
            foreach (ManagementObject obj in hostconfig)
            {
                //Skip NIC's which is not up and running or not statically set
                if (!(bool)obj["IPEnabled"] || (string[])obj["DefaultIPGateway"] == null)
                {
                    continue;
                }

                // Get gateway list
                gateways = (string[])obj["DefaultIPGateway"];
            }
            if (gateways.Length > 0)
            {
                return gateways[0];
            }

            return null;
        }

        /// <summary>
        /// Releases the cluster ip.
        /// </summary>
        /// <returns></returns>
        public bool ReleaseClusterIP()
        {
            // The release is attempted only when the default interface actually holds the cluster
            // address.
            if (!AmIClusterIPOwner())
            {
                return false;
            }

            //Get cluster IP address
            var clusterIp = OzClusterManager.Instance.ClusterIP;

            //Get the first item, with the same IP address from my local computers
            var item = OzNetworkInterfaceManager.Instance
                .GetDefaultInterface().IPAddresses.FirstOrDefault(i => i.IPAddress == clusterIp.IPAddress);

            //Release cluster IP address
            if (item != null)
            {
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Trace, "Removing IP address '" + clusterIp.IPAddress + "'");
                return item.Release();
            }

            return false;
        }

        private bool IsDuplicateIP(string[] myIPs, string newIP)
        {
            // first check only our IP's to avoid 'Duplicator' evaluation (extra traffic)
            foreach (string ip in myIPs)
            {
                if (ip == newIP)
                {
                    // The address is already ours; if the system has marked it duplicate, fall
                    // through to the ping, otherwise report no conflict.
                    if (IsDuplicateAddress(newIP))
                        break;

                    // we have this IP already but it is not marked as Duplicated, isn't that suspicious enough?
                    return false;
                }
            }

            // send here a ping
            if (OzPing.PingHost(newIP))
            {
                CallOnDuplicated(new OzDuplicateIpArgs(newIP));
                return true;
            }

            return false;
        }

        private bool IsDuplicateAddress(string ipAddress)
        {
            IEnumerable<NetworkInterface> interfaceList = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var currentInterface in interfaceList)
            {
                // Query and check if any of them duplicated
                if (IsDuplicateAddressOnNetworkInterface(ipAddress, currentInterface))
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsDuplicateAddressOnNetworkInterface(string ipAddress, NetworkInterface ni)
        {
            // select only gateway interface!
            if (_defaultNetworkInterface.Description != ni.Description || ni.GetIPProperties().GatewayAddresses.FirstOrDefault() == null)
            {
                return false;
            }

            if (ni.NetworkInterfaceType != NetworkInterfaceType.Wireless80211 && ni.NetworkInterfaceType != NetworkInterfaceType.Ethernet)
            {
                return false;
            }

            IPInterfaceProperties adapterProperties = ni.GetIPProperties();

            // Query duplicate IP address
            foreach (UnicastIPAddressInformation address in adapterProperties.UnicastAddresses)
            {
                if (address.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    continue;
                }

                if (address.Address.ToString() != ipAddress)
                {
                    continue;
                }

                // MSDN: Duplicate indicates the address is on the network but another node on the network is using the same address
                if (address.DuplicateAddressDetectionState == DuplicateAddressDetectionState.Duplicate)
                {
                    return true;
                }
            }

            return false;
        }

        public event EventHandler<OzDuplicateIpArgs> OnDuplicated;

        private void CallOnDuplicated(OzDuplicateIpArgs args)
        {
            OnDuplicated.Raise(typeof(OzClusterNetwork), args);
        }

        public event EventHandler<EventArgs> OnNetworkOffline;

        public void CallOnNetworkOffline()
        {
            OnNetworkOffline.Raise(typeof(OzClusterNetwork), EventArgs.Empty);
        }

        public event EventHandler<EventArgs> OnNetworkOnline;

        private void CallOnNetworkOnline()
        {
            OnNetworkOnline.Raise(typeof(OzClusterNetwork), EventArgs.Empty);
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static OzClusterNetwork Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzClusterNetwork();
                        }
                    }
                }

                return _instance;
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="OzClusterNetwork"/> class.
        /// </summary>
        private OzClusterNetwork()
        {
            _initialized = false;
            _initLock = new object();
            // Runs only once, inside the singleton constructor; when no gateway is found,
            // networking stays unavailable for the whole life of the instance.
            IsNetworkingPossible = setupNetwork();
        }

        private bool setupNetwork()
        {
            // netsh and WMI, which set up the adapter and move the cluster IP address, are
            // Windows-only: elsewhere the cluster runs (keep-alive, config, file sync) without
            // moving the address.
            if (!OperatingSystem.IsWindows()) return true;
            string myIP = LocalIpAddress();
            string gateway = getDefaultGateway();

            if (string.IsNullOrEmpty(gateway))
            {
                OzLogger.Log(OzAppCluster.Instance.LogSource, LogLevel.Warning, "Cluster network setup is not possible. Could not identify the default network connection. Is your computer connected to your LAN?");
                return false;
            }

            // Re-adds this computer's own address with metric 1; the cluster address is added with
            // metric 2.
            AddIP(myIP, GetSubnetMask(myIP).ToString(), gateway, 1);

            // Get DNS
            string[] dnss = GetDns(_defaultNetworkInterface.Description);

            // Add DNS
            SetDns(dnss);

            return true;
        }

        private string getDefaultGateway()
        {
            string gateway = GetGateway();

            if (gateway != null)
            {
                return gateway;
            }

            // The fallback takes the first gateway of the primary interface, or an empty string
            // when it has none.
            return (OzNetworkInfo.Instance.DefaultIP != null)
                ? OzNetworkInfo.Instance.PrimaryNetworkInterface.GetIPProperties().GatewayAddresses.FirstOrDefault()?.Address.ToString() ?? ""
                : "";
        }


        public void SubscribeForNetworkAvailabilityChange()
        {
            if (_initialized)
            {
                return;
            }

            lock (_initLock)
            {
                if (_initialized)
                {
                    return;
                }

                _defaultNetworkInterface = OzNetworkInterfaceManager.GetDefaultNetworkInterface();
                NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;

                _initialized = true;
            }
        }

        public void UnsubscribeFromNetworkAvailabilityChange()
        {
            NetworkChange.NetworkAvailabilityChanged -= NetworkChange_NetworkAvailabilityChanged;
        }

        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            // The interface manager is checked first, so an offline state is reported even when
            // the event itself says the network is available.
            if (!OzNetworkInterfaceManager.IsNetworkAvailable())
            {
                CallOnNetworkOffline();
                return;
            }

            if (e.IsAvailable)
            {
                CallOnNetworkOnline();
            }
        }

    }
}
