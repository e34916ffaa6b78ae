using System.Net;
using System;
using System.Net.NetworkInformation;

namespace Ozeki
{
    /// <summary>
    /// Each method catches failures from the interface lookup and returns the loopback address of
    /// the family asked for, so callers get a non-null address.
    /// </summary>
    public static class OzIpRoutingEntryExtensions
    {
        /// <summary>
        /// Gets the network addresses assigned to the interface this route uses.
        /// </summary>
        /// <param name="routingEntry">Specifies the entry of the native routing table this call is related to.</param>
        /// <returns>The preferred IP address the <c>routingEntry</c> route uses as default.
        /// It returns with an instance of <c>IPAddress.Loopback</c> (or <c>IPAddress.IPv6Loopback</c> if IPv6 is preferred) if it cannot determine an address.</returns>
        public static IPAddress GetPreferredIPAddress(this OzIpRoutingEntry routingEntry, bool preferIpv6 = false)
        {
            try
            {
                return routingEntry.Interface.GetPreferredIPAddress(preferIpv6);
            }
            catch (Exception e)
            {
                OzLogger.Log(OzFramework.LogSource, LogLevel.Warning,
                             "Cannot get preferred IP address: " + e.Message);

                return preferIpv6 ? IPAddress.IPv6Loopback : IPAddress.Loopback;
            }
        }

        /// <summary>
        /// Gets the IPv4 network addresses assigned to the interface this route uses.
        /// </summary>
        /// <param name="routingEntry">Specifies the entry of the native routing table this call is related to.</param>
        /// <returns>The preferred IPv4 address the <c>routingEntry</c> route uses as default.
        /// It returns with an instance of <c>IPAddress.Loopback</c> if it cannot determine an IPv4 address.</returns>
        public static IPAddress GetPreferredIPv4Address(this OzIpRoutingEntry routingEntry)
        {
            try
            {
                return routingEntry.Interface.GetPreferredIPv4Address();
            }
            catch (Exception e)
            {
                OzLogger.Log(OzFramework.LogSource, LogLevel.Warning,
                             "Cannot get preferred IPv4 address: " + e.Message);

                return IPAddress.Loopback;
            }
        }

        /// <summary>
        /// Gets the IPv6 network addresses assigned to the interface this route uses.
        /// </summary>
        /// <param name="routingEntry">Specifies the entry of the native routing table this call is related to.</param>
        /// <returns>The preferred IPv6 address the <c>routingEntry</c> route uses as default.
        /// It returns with an instance of <c>IPAddress.IPv6Loopback</c> if it cannot determine an IPv6 address.</returns>
        public static IPAddress GetPreferredIPv6Address(this OzIpRoutingEntry routingEntry)
        {
            try
            {
                return routingEntry.Interface.GetPreferredIPv6Address();
            }
            catch (Exception e)
            {
                OzLogger.Log(OzFramework.LogSource, LogLevel.Warning,
                             "Cannot get preferred IPv6 address: " + e.Message);

                return IPAddress.IPv6Loopback;
            }
        }
    }
}
