using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using System.Management;

namespace Ozeki
{
    /// <summary>
    /// Windows implementation of OzIpRouteHandler.
    /// Uses the MSFT_NetRoute CIM class via System.Management (WMI) to retrieve the operating
    /// system's routing table without external executables.
    /// </summary>
    public class OzIpRouteHandler_Windows : OzIpRouteHandler
    {
        /// <summary>
        /// Registers this handler as the active route-handler implementation.
        /// </summary>
        public static void TakeOver()
        {
            // Replaces whatever route handler was registered before; callers use the base-class
            // instance, so this must run before the first route query.
            SetInstance(new OzIpRouteHandler_Windows());
        }

        /// <summary>
        /// Private so that the only way to obtain this handler is through TakeOver and the shared
        /// instance.
        /// </summary>
        private OzIpRouteHandler_Windows()
        {
        }

        // -------------------------------------------------------------------------
        // Helpers
        // -------------------------------------------------------------------------

        /// <summary>
        /// Builds a dictionary that maps each active IPv4 interface index to its
        /// <see cref="NetworkInterface"/> object.  The index is taken from
        /// <c>IPv4InterfaceProperties.Index</c>, which equals the interface index
        /// reported by the Windows routing table.
        /// </summary>
        private Dictionary<int, NetworkInterface> GetActiveIpv4Interfaces()
        {
            // Keys are interface indexes; a later interface reporting the same index overwrites
            // the earlier entry.
            Dictionary<int, NetworkInterface> dict = new Dictionary<int, NetworkInterface>();
            NetworkInterface[] allInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface nic in allInterfaces)
            {
                // One failing adapter is logged and skipped so the remaining interfaces are still
                // collected.
                try
                {
                    // Interfaces that are down, loopback or tunnel are excluded, so routes bound
                    // to them are dropped later by the index lookup.
                    if (nic.OperationalStatus != OperationalStatus.Up)
                        continue;
                    if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                        continue;
                    if (nic.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                        continue;

                    // Checked before GetIPv4Properties, which can throw on an adapter without
                    // IPv4.
                    if (!nic.Supports(NetworkInterfaceComponent.IPv4))
                        continue;

                    IPInterfaceProperties ipProps = nic.GetIPProperties();
                    IPv4InterfaceProperties ipv4Props = ipProps.GetIPv4Properties();

                    // An adapter that is up but holds no non-loopback IPv4 unicast address is
                    // skipped, so routes on it are not reported.
                    bool hasRealIpv4 = ipProps.UnicastAddresses.Any(
                        addressInfo => addressInfo.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork
                                    && !IPAddress.IsLoopback(addressInfo.Address));

                    if (!hasRealIpv4)
                        continue;

                    dict[ipv4Props.Index] = nic;
                }
                catch (Exception ex)
                {
                    OzLogger.Log(OzFramework.LogSource, LogLevel.Warning,
                        $"Cannot load IPv4 interface for '{nic.Name}': {ex.Message}");
                }
            }

            // May be empty, in which case GetActiveIpv4Routes returns no routes at all.
            return dict;
        }

        /// <summary>
        /// Builds a dictionary that maps each active IPv6 interface index to its
        /// <see cref="NetworkInterface"/> object.  The index is taken from
        /// <c>IPv6InterfaceProperties.Index</c>, which equals the interface index
        /// reported by the Windows routing table.
        /// </summary>
        private Dictionary<int, NetworkInterface> GetActiveIpv6Interfaces()
        {
            // Same filtering as the IPv4 version, keyed by the IPv6 interface index, which can
            // differ from the IPv4 index of the same adapter.
            Dictionary<int, NetworkInterface> dict = new Dictionary<int, NetworkInterface>();
            NetworkInterface[] allInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface nic in allInterfaces)
            {
                try
                {
                    if (nic.OperationalStatus != OperationalStatus.Up)
                        continue;
                    if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                        continue;
                    if (nic.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                        continue;

                    if (!nic.Supports(NetworkInterfaceComponent.IPv6))
                        continue;

                    IPInterfaceProperties ipProps = nic.GetIPProperties();
                    IPv6InterfaceProperties ipv6Props = ipProps.GetIPv6Properties();

                    // Link-local fe80:: addresses also count here, so an adapter with only a
                    // link-local IPv6 address is still included.
                    bool hasRealIpv6 = ipProps.UnicastAddresses.Any(
                        addressInfo => addressInfo.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6
                                    && !IPAddress.IsLoopback(addressInfo.Address));

                    if (!hasRealIpv6)
                        continue;

                    dict[ipv6Props.Index] = nic;
                }
                catch (Exception ex)
                {
                    OzLogger.Log(OzFramework.LogSource, LogLevel.Warning,
                        $"Cannot load IPv6 interface for '{nic.Name}': {ex.Message}");
                }
            }

            return dict;
        }

        // -------------------------------------------------------------------------
        // Abstract method implementations
        // -------------------------------------------------------------------------

        /// <inheritdoc />
        /// <remarks>
        /// Collects the IPv4 routes from <see cref="GetActiveIpv4Routes"/> and the IPv6 routes from
        /// <see cref="GetActiveIpv6Routes"/> and returns them in a single list.
        /// </remarks>
        public override List<OzIpRoutingEntry> GetActiveRoutes()
        {
            // Each family is queried separately and never throws, so a failure in one still
            // returns the other family's routes.
            var ipv4Routes = GetActiveIpv4Routes();
            var ipv6Routes = GetActiveIpv6Routes();

            // Capacity is the exact total, so the two AddRange calls do not reallocate.
            var result = new List<OzIpRoutingEntry>(ipv4Routes.Count + ipv6Routes.Count);
            result.AddRange(ipv4Routes);
            result.AddRange(ipv6Routes);
            return result;
        }

        /// <inheritdoc />
        /// <remarks>
        /// Performs a WMI query with <c>AddressFamily = 2</c> (AF_INET) and then keeps only
        /// results whose <c>InterfaceIndex</c> belongs to an up, non-loopback,
        /// non-tunnel interface.  The <c>DestinationPrefix</c> field (e.g. <c>10.0.0.0/8</c>)
        /// is split at the <c>/</c> character to extract the network address and prefix length.
        /// <c>NextHop = 0.0.0.0</c> indicates a locally connected (on-link) route and is
        /// recorded as <c>ForwardType.Normal</c>; all other values are treated as
        /// remote gateways and recorded as <c>ForwardType.Default</c>.
        /// </remarks>
        public override List<OzIpRoutingEntry> GetActiveIpv4Routes()
        {
            var entries = new List<OzIpRoutingEntry>();
            // Interfaces are captured before the WMI query; an adapter that comes up in between is
            // not matched.
            var ipv4interfaces = GetActiveIpv4Interfaces();

            try
            {
                // MSFT_NetRoute lives in the StandardCimv2 namespace, not the default root\cimv2.
                ManagementScope scope = new ManagementScope(@"root\StandardCimv2");
                ObjectQuery query = new ObjectQuery("SELECT * FROM MSFT_NetRoute WHERE AddressFamily = 2");

                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        try
                        {
                            // Resolve the interface using the interface index
                            object rawIfIndex = obj["InterfaceIndex"];
                            // WMI returns InterfaceIndex as uint; any other boxed type, or an
                            // index of a filtered-out interface, skips the row.
                            if (!(rawIfIndex is uint ifIndex)
                                || !ipv4interfaces.TryGetValue((int)ifIndex, out NetworkInterface nic))
                                continue;

                            // DestinationPrefix is a string like "10.0.0.0/8"
                            string prefix = obj["DestinationPrefix"]?.ToString();
                            // Rows without a prefix are skipped rather than producing an entry
                            // with an empty destination.
                            if (string.IsNullOrWhiteSpace(prefix))
                                continue;

                            int slashIdx = prefix.IndexOf('/');
                            // A missing slash (-1) or a slash in first position (0) leaves no
                            // network address to store, so the row is skipped.
                            if (slashIdx <= 0)
                                continue;

                            if (!int.TryParse(prefix.Substring(slashIdx + 1), out int prefixLength))
                                continue;

                            string networkDest = prefix.Substring(0, slashIdx);

                            // A null NextHop throws here and is caught per row, so only that route
                            // is lost.
                            string nextHop = obj["NextHop"].ToString();
                            int metric = Convert.ToInt32(obj["RouteMetric"]);

                            // Exact text comparison; the on-link marker must be written exactly
                            // this way to be recognised.
                            bool isLocal = nextHop == "0.0.0.0";

                            var entry = new OzIpRoutingEntry
                            {
                                AddressFamily = System.Net.Sockets.AddressFamily.InterNetwork,
                                Interface = nic,
                                NetworkDestination = networkDest,
                                PrefixLength = prefixLength,
                                Gateway = nextHop,
                                Metric = metric,
                                Forwarding = isLocal ? OzIpRoutingEntry.ForwardType.Normal
                                                     : OzIpRoutingEntry.ForwardType.Default
                            };

                            entries.Add(entry);
                        }
                        catch (Exception exEntry)
                        {
                            // Per-row failures are warnings; the loop continues with the next
                            // route.
                            OzLogger.Log(OzFramework.LogSource, LogLevel.Warning,
                                $"Cannot parse IPv4 route: {exEntry.Message}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure of the whole query returns whatever entries were gathered so far,
                // possibly none.
                OzLogger.Log(OzFramework.LogSource, LogLevel.Error,
                    $"Failed to retrieve IPv4 routes: {ex.Message}");
            }

            return entries;
        }

        /// <inheritdoc />
        /// <remarks>
        /// Performs a WMI query with <c>AddressFamily = 23</c> (AF_INET6) and then keeps only
        /// results whose <c>InterfaceIndex</c> belongs to an up, non-loopback,
        /// non-tunnel interface.  The <c>DestinationPrefix</c> field (e.g. <c>2001:db8::/32</c>)
        /// is split at the <c>/</c> character to extract the network address and prefix length.
        /// A <c>NextHop</c> of <c>::</c> (the IPv6 unspecified address) indicates an on-link
        /// (directly connected) route and is recorded as <c>ForwardType.Normal</c>; all
        /// other values are treated as remote gateways and recorded as
        /// <c>ForwardType.Default</c>.  Link-local gateway addresses that carry a
        /// zone-index suffix (e.g. <c>fe80::1%8</c>) are stored exactly as returned by WMI.
        /// </remarks>
        public override List<OzIpRoutingEntry> GetActiveIpv6Routes()
        {
            var entries = new List<OzIpRoutingEntry>();
            var ipv6interfaces = GetActiveIpv6Interfaces();

            try
            {
                ManagementScope scope = new ManagementScope(@"root\StandardCimv2");
                // 23 is the Windows AF_INET6 value, matching the InterNetworkV6 family stored
                // below.
                ObjectQuery query = new ObjectQuery("SELECT * FROM MSFT_NetRoute WHERE AddressFamily = 23");

                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        try
                        {
                            // Resolve the interface using the interface index
                            object rawIfIndex = obj["InterfaceIndex"];
                            if (!(rawIfIndex is uint ifIndex)
                                || !ipv6interfaces.TryGetValue((int)ifIndex, out NetworkInterface nic))
                                continue;

                            // DestinationPrefix is a string like "2001:db8::/32"
                            string prefix = obj["DestinationPrefix"]?.ToString();
                            // Unlike the IPv4 path this accepts a whitespace-only prefix, which
                            // then fails the slash check.
                            if (string.IsNullOrEmpty(prefix))
                                continue;

                            int slashIdx = prefix.IndexOf('/');
                            if (slashIdx <= 0)
                                continue;

                            if (!int.TryParse(prefix.Substring(slashIdx + 1), out int prefixLength))
                                continue;

                            // For "2001:db8::/32" the destination is "2001:db8::" and the prefix
                            // length 32.
                            string networkDest = prefix.Substring(0, slashIdx);

                            // Zone suffixes such as "%8" are kept, so consumers must not parse
                            // this as a bare IPAddress without handling them.
                            string nextHop = obj["NextHop"].ToString();
                            int metric = Convert.ToInt32(obj["RouteMetric"]);

                            // IPv6 unspecified address marks an on-link route
                            bool isLocal = nextHop == "::";

                            var entry = new OzIpRoutingEntry
                            {
                                AddressFamily = System.Net.Sockets.AddressFamily.InterNetworkV6,
                                Interface = nic,
                                NetworkDestination = networkDest,
                                PrefixLength = prefixLength,
                                Gateway = nextHop,
                                Metric = metric,
                                Forwarding = isLocal ? OzIpRoutingEntry.ForwardType.Normal
                                                     : OzIpRoutingEntry.ForwardType.Default
                            };

                            // Entries keep the WMI enumeration order, so no sorting by metric is
                            // implied.
                            entries.Add(entry);
                        }
                        catch (Exception exEntry)
                        {
                            OzLogger.Log(OzFramework.LogSource, LogLevel.Warning,
                                $"Cannot parse IPv6 route: {exEntry.Message}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                OzLogger.Log(OzFramework.LogSource, LogLevel.Error,
                    $"Failed to retrieve IPv6 routes: {ex.Message}");
            }

            return entries;
        }
    }
}
