using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Ozeki
{
    /// <summary>
    /// Static facade over OzIpRouteHandler.Instance; each list method returns an empty list when no
    /// handler is registered.
    /// </summary>
    public static class OzIpRoutingTable
    {
        /// <summary>
        /// Gets the active routes of the native route table of the running system.
        /// </summary>
        /// <returns>A formatted list of the active <c>OzIpRoutingEntry</c> entries of the native route table.</returns>
        public static List<OzIpRoutingEntry> GetRoutes()
        {
            if (OzIpRouteHandler.Instance == null)
            {
                return new List<OzIpRoutingEntry>();
            }

            return OzIpRouteHandler.Instance.GetActiveRoutes();
        }

        /// <summary>
        /// Gets the active IPv4 routes of the native route table of the running system.
        /// </summary>
        /// <returns>A formatted list of the active IPv4 <c>OzIpRoutingEntry</c> entries of the native route table.</returns>
        public static List<OzIpRoutingEntry> GetIpv4Routes()
        {
            if (OzIpRouteHandler.Instance == null)
            {
                return new List<OzIpRoutingEntry>();
            }

            return OzIpRouteHandler.Instance.GetActiveIpv4Routes();
        }

        /// <summary>
        /// Gets the active IPv6 routes of the native route table of the running system.
        /// </summary>
        /// <returns>A formatted list of the active IPv6 <c>OzIpRoutingEntry</c> entries of the native route table.</returns>
        public static List<OzIpRoutingEntry> GetIpv6Routes()
        {
            if (OzIpRouteHandler.Instance == null)
            {
                return new List<OzIpRoutingEntry>();
            }

            return OzIpRouteHandler.Instance.GetActiveIpv6Routes();
        }

        /// <summary>
        /// Queries for the IPv4 default route entry from the instance of <c>OzIpRoutingTable</c>.
        /// </summary>
        /// <returns>The most viable <c>OzIpRoutingEntry</c> entry, which is the default IPv4 route. <br />
        /// It returns <c>null</c> if it cannot determine an active IPv4 default route.</returns>
        public static OzIpRoutingEntry GetDefaultIpv4Route()
        {
            try
            {
                List<OzIpRoutingEntry> ipv4Routes = OzIpRoutingTable.GetIpv4Routes();
                if (!ipv4Routes.Any())
                {
                    return null;
                }

                return (from r in ipv4Routes
                        where r.AddressFamily == AddressFamily.InterNetwork &&
                              r.NetworkDestination == "0.0.0.0" && r.PrefixLength == 0
                        orderby r.Metric
                        select r).FirstOrDefault();
            }
            catch (Exception e)
            {
                OzLogger.Log(OzFramework.LogSource, LogLevel.Warning,
                             "Failed to retrieve default IPv4 route: " + e.Message);

                return null;
            }
        }

        /// <summary>
        /// Queries for the IPv6 default route entry from the instance of <c>OzIpRoutingTable</c>.
        /// </summary>
        /// <returns>The most viable <c>OzIpRoutingEntry</c> entry, which is the default IPv6 route.<br />
        /// It returns <c>null</c> if it cannot determine an active IPv6 default route.</returns>
        public static OzIpRoutingEntry GetDefaultIpv6Route()
        {
            try
            {
                List<OzIpRoutingEntry> ipv6Routes = OzIpRoutingTable.GetIpv6Routes();
                if (!ipv6Routes.Any())
                {
                    return null;
                }

                // The IPv6 default route is ::/0; ties in metric keep the order of the handler's
                // list.
                return (from r in ipv6Routes
                        where r.AddressFamily == AddressFamily.InterNetworkV6 &&
                              r.NetworkDestination == "::" && r.PrefixLength == 0
                        orderby r.Metric
                        select r).FirstOrDefault();
            }
            catch (Exception e)
            {
                OzLogger.Log(OzFramework.LogSource, LogLevel.Warning,
                             "Failed to retrieve default IPv6 route: " + e.Message);

                return null;
            }
        }

        /// <summary>
        /// Gets the default address of the system, trying the preferred address family first.
        /// </summary>
        /// <returns>The first non-loopback default address found.
        /// It returns a loopback address of the preferred family if it cannot determine any.</returns>
        public static IPAddress GetDefaultAddress(bool preferIpv6 = false)
        {
            // Loopback is the "not found" marker of the lookups below, so a loopback result makes
            // the search fall through to the other family.
            if (preferIpv6)
            {
                var v6 = GetDefaultIpv6Address();

                if (!IPAddress.IsLoopback(v6))
                    return v6;

                var v4 = GetDefaultIpv4Address();

                if (!IPAddress.IsLoopback(v4))
                    return v4;

                // Reached only when neither family has a usable default route.
                return IPAddress.IPv6Loopback;
            }
            else
            {
                var v4 = GetDefaultIpv4Address();

                if (!IPAddress.IsLoopback(v4))
                    return v4;

                var v6 = GetDefaultIpv6Address();

                if (!IPAddress.IsLoopback(v6))
                    return v6;

                return IPAddress.Loopback;
            }
        }

        /// <summary>
        /// Gets the preferred IPv4 address of the default route entry using the instance of <c>OzIpRoutingTable</c>.
        /// </summary>
        /// <returns>The preferred IPv4 address the default route uses as default.
        /// It returns with an instance of <c>IPAddress.Loopback</c> if it cannot determine an IPv4 address.</returns>
        public static IPAddress GetDefaultIpv4Address()
        {
            OzIpRoutingEntry defRoute = OzIpRoutingTable.GetDefaultIpv4Route();
            if (defRoute == null)
            {
                return IPAddress.Loopback;
            }

            return defRoute.GetPreferredIPv4Address();
        }

        /// <summary>
        /// Gets the preferred IPv6 address of the default route entry using the instance of <c>OzIpRoutingTable</c>.
        /// </summary>
        /// <returns>The preferred IPv6 address the default route uses as default.
        /// It returns with an instance of <c>IPAddress.IPv6Loopback</c> if it cannot determine an IPv6 address.</returns>
        public static IPAddress GetDefaultIpv6Address()
        {
            OzIpRoutingEntry defRoute = OzIpRoutingTable.GetDefaultIpv6Route();
            if (defRoute == null)
            {
                return System.Net.IPAddress.IPv6Loopback;
            }

            return defRoute.GetPreferredIPv6Address();
        }
    }
}
