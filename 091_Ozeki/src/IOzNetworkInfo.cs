using System.Net;

namespace Ozeki
{
    /// <summary>
    /// Interface for an object carying network information.
    /// </summary>
    public interface IOzNetworkInfo
    {
        /// <summary>
        /// Get the default IP address.
        /// </summary>
        /// <param name="preferIPv6">If true, the returned address is an IPv6 address. Otherwise the address is IPv4.</param>
        /// <returns>The IP address.</returns>
        IPAddress GetDefaultIPAddress(bool preferIPv6 = false);

        /// <summary>
        /// Get default IPv4 address.
        /// </summary>
        IPAddress GetDefaultIPv4Address();

        /// <summary>
        /// Get default IPv6 address.
        /// </summary>
        IPAddress GetDefaultIPv6Address();

        /// <summary>
        /// Get the list of IP addresses.
        /// </summary>
        List<IPAddress> GetIPAddresses();

        /// <summary>
        /// Get the list of IPv4 addresses.
        /// </summary>
        List<IPAddress> GetIPv4Addresses();

        /// <summary>
        /// Get the list of IPv6 addresses.
        /// </summary>
        List<IPAddress> GetIPv6Addresses();

        /// <summary>
        /// Get the list of DNS addresses.
        /// </summary>
        List<IPAddress> GetDnsAddresses();

        /// <summary>
        /// Get the list of IPv4 DNS addresses.
        /// </summary>
        List<IPAddress> GetIPv4DnsAddresses();

        /// <summary>
        /// Get the list of IPvr6 DNS addresses.
        /// </summary>
        List<IPAddress> GetIPv6DnsAddresses();
    }
}
