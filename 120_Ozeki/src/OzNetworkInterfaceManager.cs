/*
 * Keeps a process-wide list of the machine's network interfaces and offers static checks for
 * connectivity and for a default gateway interface. ReloadInterfaces turns every up, IP-capable
 * adapter into an OzNetworkInterface with one entry per IPv4 or IPv6 unicast address. It then
 * reconciles the current items by Description: it removes items no longer present, adds new ones
 * and refreshes the address lists of matches in place. Prefix, gateway, DNS and DHCP source are
 * filled in only on Windows and Linux. Instance lazily creates the shared manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Ozeki
{
    public class OzNetworkInterfaceManager : OzItemManager<OzManagedNetworkInterface>
    {
        static readonly object _sync = new object();
        private static OzNetworkInterfaceManager _instance;

        [System.Obsolete]
        public OzManagedNetworkInterface GetDefaultInterface()
        {
            return Select().Where(i => (i.NetworkInterfaceType != NetworkInterfaceType.Loopback) &&
                                       (i.NetworkInterfaceType != NetworkInterfaceType.Tunnel) &&
                                       (i.ConnectionStatus == OzManagedNetworkInterface.ConnectionState.Connected)
                                       && i.GetIPProperties().GatewayAddresses.FirstOrDefault() != null
                                       && !i.GetIPProperties().GatewayAddresses.FirstOrDefault()
                                           .Address.ToString().Equals("0.0.0.0")).FirstOrDefault();
        }

        [System.Obsolete]
        public static NetworkInterface GetDefaultNetworkInterface()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(i => (i.NetworkInterfaceType != NetworkInterfaceType.Loopback) &&
                                     (i.NetworkInterfaceType != NetworkInterfaceType.Tunnel) &&
                                     (i.OperationalStatus == OperationalStatus.Up)
                                     && i.GetIPProperties().GatewayAddresses.FirstOrDefault() != null
                                     && !i.GetIPProperties().GatewayAddresses.FirstOrDefault()
                                         .Address.ToString().Equals("0.0.0.0"));
        }

        /// <summary>
        /// Checks the OS-wide availability flag, then the default interface's status, then scans
        /// all adapters. No gateway is required, so an up adapter without one still makes this
        /// return true.
        /// </summary>
        public static bool IsNetworkAvailable()
        {
            NetworkInterface defaultInterface = GetDefaultNetworkInterface();

            if (!NetworkInterface.GetIsNetworkAvailable())
                return false;
            // A missing default interface does not fail here; the scan below decides.
            if (defaultInterface != null && (defaultInterface.OperationalStatus != OperationalStatus.Up))
                return false;

            foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
            {
                // An adapter whose name or description contains "virtual" or "loopback", in any
                // case, is ignored even when it is up.
                if ((n.OperationalStatus == OperationalStatus.Up)
                    && (n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                    && (n.Description.IndexOf("virtual", System.StringComparison.OrdinalIgnoreCase) < 0)
                    && (n.Name.IndexOf("virtual", System.StringComparison.OrdinalIgnoreCase) < 0)
                    && (n.Description.IndexOf("loopback", System.StringComparison.OrdinalIgnoreCase) < 0)
                    && (n.Name.IndexOf("loopback", System.StringComparison.OrdinalIgnoreCase) < 0)
                    && (!n.Description.Equals("Microsoft Loopback Adapter", System.StringComparison.OrdinalIgnoreCase)))
                {
                    return true;
                }
            }
            return false;
        }

        private static List<OzNetworkInterface> LoadOzInterfaces()
        {
            List<OzNetworkInterface> interfaces = new List<OzNetworkInterface>();

            foreach (NetworkInterface netInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                OzNetworkInterface ozInterface;
                if (TryCreateOzInterface(netInterface, out ozInterface))
                    interfaces.Add(ozInterface);
            }
            return interfaces;
        }

        /// <summary>
        /// Returns false with ozInterface null both for skipped adapters and for errors. An
        /// exception is logged and drops only this adapter, so the others still load.
        /// </summary>
        private static bool TryCreateOzInterface(NetworkInterface netInterface, out OzNetworkInterface ozInterface)
        {
            ozInterface = null;
            try
            {
                if (!IsInterfaceValidForProcessing(netInterface))
                    return false;

                IPInterfaceProperties ipProps = netInterface.GetIPProperties();
                // Computed once per adapter and applied to every IPv4 address on it.
                OzIpAddress.IPType ipv4Source = DetermineIPv4DhcpStatus(netInterface, ipProps);

                ozInterface = new OzNetworkInterface(netInterface);

                foreach (UnicastIPAddressInformation unicast in ipProps.UnicastAddresses)
                {
                    AddressFamily family = unicast.Address.AddressFamily;
                    // Other families are skipped, so an adapter with no IPv4 or IPv6 unicast
                    // address is still returned, with an empty address list.
                    if (family != AddressFamily.InterNetwork && family != AddressFamily.InterNetworkV6)
                        continue;

                    OzIpAddressWithAdapter address = new OzIpAddressWithAdapter
                    {
                        Adapter = ozInterface,
                        CreateDate = OzDateTime.Now,
                        IPAddress = unicast.Address.ToString(),
                        AddressFamily = family
                    };

                    // On other platforms PrefixLength, DefaultGateway, DNSAddresses and
                    // AddressSource keep their default values.
                    if (OperatingSystem.IsWindows() || OperatingSystem.IsLinux())
                    {
                        address.PrefixLength = unicast.PrefixLength;
                        address.DefaultGateway = GetDefaultGateway(ipProps, family);
                        address.DNSAddresses = GetDnsAddresses(ipProps, family);
                        // IPv6 addresses are always marked Static; only IPv4 addresses can be
                        // DHCP.
                        address.AddressSource = family == AddressFamily.InterNetwork ? ipv4Source : OzIpAddress.IPType.Static;
                    }

                    ozInterface.IPAddresses.Add(address);
                }
                return true;
            }
            catch (Exception ex)
            {
                OzLogger.Log(OzFramework.LogSource, LogLevel.Error, "Error loading interface " + netInterface.Name + ": " + ex.Message);
                return false;
            }
        }

        private static bool IsInterfaceValidForProcessing(NetworkInterface netInterface)
        {
            if (netInterface.OperationalStatus != OperationalStatus.Up)
                return false;

            bool supportsIPv4 = netInterface.Supports(NetworkInterfaceComponent.IPv4);
            bool supportsIPv6 = netInterface.Supports(NetworkInterfaceComponent.IPv6);
            return supportsIPv4 | supportsIPv6;
        }

        /// <summary>
        /// Any condition in the first test returns Static, so GetIPv4Properties is called only on
        /// Windows for IPv4-capable, non-tunnel adapters.
        /// </summary>
        private static OzIpAddress.IPType DetermineIPv4DhcpStatus(NetworkInterface netInterface, IPInterfaceProperties ipProps)
        {
            if (!OperatingSystem.IsWindows()
                || !netInterface.Supports(NetworkInterfaceComponent.IPv4)
                || netInterface.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                return OzIpAddress.IPType.Static;

            if (!ipProps.GetIPv4Properties().IsDhcpEnabled)
                return OzIpAddress.IPType.Static;

            return OzIpAddress.IPType.DHCP;
        }

        /// <summary>
        /// Takes the first gateway of the same family as the address, or else an empty string. For
        /// example, an adapter with only an IPv4 gateway gives its IPv6 addresses an empty gateway.
        /// </summary>
        private static string GetDefaultGateway(IPInterfaceProperties ipProps, AddressFamily family)
        {
            return ipProps.GatewayAddresses
                       .FirstOrDefault(g => g.Address.AddressFamily == family)?.Address.ToString()
                   ?? string.Empty;
        }

        private static List<string> GetDnsAddresses(IPInterfaceProperties ipProps, AddressFamily family)
        {
            // Android always gets an empty DNS list, without querying DnsAddresses.
            if (OperatingSystem.IsAndroid())
                return new List<string>();

            return ipProps.DnsAddresses
                .Where(dns => dns.AddressFamily == family)
                .Select(dns => dns.ToString())
                .ToList();
        }

        /// <summary>
        /// Reconciles instead of rebuilding, so existing items keep their identity and only their
        /// address lists change.
        /// </summary>
        public void ReloadInterfaces()
        {
            try
            {
                List<OzNetworkInterface> interfaces = LoadOzInterfaces();
                // The snapshot is taken before any removal. Items removed next can never be
                // matched later, because their Description is absent from the new list.
                List<OzManagedNetworkInterface> existingInterfaces = Select().Query();

                RemoveMissingInterfaces(interfaces, existingInterfaces);
                AddOrUpdateInterfaces(interfaces, existingInterfaces);
            }
            catch (Exception ex)
            {
                // A failure while listing or reconciling empties the whole list instead of leaving
                // it partly updated.
                Clear(true);
                OzLogger.Log(OzFramework.LogSource, LogLevel.Error, "Error reloading interface list: " + ex.Message);
            }
        }

        private void RemoveMissingInterfaces(IEnumerable<OzManagedNetworkInterface> interfaces, IEnumerable<OzManagedNetworkInterface> existingInterfaces)
        {
            foreach (OzManagedNetworkInterface existing in existingInterfaces)
            {
                // Identity is the Description string, so an adapter whose description changes is
                // removed and added again.
                if (!interfaces.Any(iface => iface.Description == existing.Description))
                    Remove(existing);
            }
        }

        private void AddOrUpdateInterfaces(IEnumerable<OzManagedNetworkInterface> interfaces, IEnumerable<OzManagedNetworkInterface> existingInterfaces)
        {
            foreach (OzManagedNetworkInterface iface in interfaces)
            {
                // Matches only against the snapshot, so two new adapters with the same Description
                // are both added.
                OzManagedNetworkInterface existing = existingInterfaces.FirstOrDefault(x => x.Description == iface.Description);
                if (existing == null)
                    Add(iface);
                else
                    UpdateInterface(existing, iface);
            }
        }

        /// <summary>
        /// Copies only the address list; other properties of target are left unchanged. The copied
        /// entries keep Adapter pointing at the freshly built source, not at target.
        /// </summary>
        private static void UpdateInterface(OzManagedNetworkInterface target, OzManagedNetworkInterface source)
        {
            // Clearing and refilling under ItemAccessLock means code holding that lock never sees
            // an empty or half-filled list.
            lock (target.ItemAccessLock)
            {
                target.IPAddresses.Clear();
                foreach (OzIpAddressWithAdapter address in source.IPAddresses)
                {
                    target.IPAddresses.Add(address);
                }
            }
        }

        /// <summary>
        /// Returns with the singleton instance of the manager. Automatically creates the instance
        /// if it does not exist.
        /// </summary>
        public static OzNetworkInterfaceManager Instance
        {
            // Double-checked locking: the outer test skips the lock once the manager exists. The
            // inner test stops two threads that both saw null from creating two managers.
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzNetworkInterfaceManager();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Sets the singleton instance of the manager.This function useful for cases when you want to
        /// inject a mock object in test. Also, you can inherit OzNetworkInterfaceManager in your own class
        /// and use the new object as a singleton.
        /// </summary>
        protected static void SetInstance(OzNetworkInterfaceManager networkInterfaceManager)
        {
            // Replaces the instance without taking _sync; Instance returns it as long as it is not
            // null.
            _instance = networkInterfaceManager;
        }

        /// <summary>
        /// Private, so outside code can get the manager only through Instance.
        /// </summary>
        private OzNetworkInterfaceManager()
        {
            // no code needed here
        }
    }
}
