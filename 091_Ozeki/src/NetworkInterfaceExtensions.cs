/*
 * Picks a single address for a network interface from its unicast list. The IPv4 and IPv6 helpers
 * drop loopback entries and return their family's loopback when nothing is left, so
 * GetPreferredIPAddress treats a loopback result as "none found" and tries the other family. IPv6
 * candidates are ranked by scope through GetIPv6AddressPriority, then with non-temporary addresses
 * first.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Ozeki
{
    public static class NetworkInterfaceExtensions
    {
        public static IPAddress GetPreferredIPAddress(this NetworkInterface networkInterface, bool preferIpv6 = false)
        {
            if (preferIpv6)
            {
                IPAddress ipv6 = networkInterface.GetPreferredIPv6Address();
                if (!IPAddress.IsLoopback(ipv6))
                {
                    return ipv6;
                }

                IPAddress ipv4 = networkInterface.GetPreferredIPv4Address();
                if (!IPAddress.IsLoopback(ipv4))
                {
                    return ipv4;
                }
            }
            else
            {
                IPAddress ipv4 = networkInterface.GetPreferredIPv4Address();
                if (!IPAddress.IsLoopback(ipv4))
                {
                    return ipv4;
                }

                IPAddress ipv6 = networkInterface.GetPreferredIPv6Address();
                if (!IPAddress.IsLoopback(ipv6))
                {
                    return ipv6;
                }
            }

            return preferIpv6 ? IPAddress.IPv6Loopback : IPAddress.Loopback;
        }

        /// <summary>
        /// Returns the first non-loopback IPv4 unicast address in the order the OS lists them.
        /// </summary>
        public static IPAddress GetPreferredIPv4Address(this NetworkInterface networkInterface)
        {
            return networkInterface
                .GetIPProperties().UnicastAddresses
                .Where(addressInfo => addressInfo.Address.AddressFamily == AddressFamily.InterNetwork &&
                    !IPAddress.IsLoopback(addressInfo.Address))
                .Select(addressInfo => addressInfo.Address)
                .FirstOrDefault() ?? IPAddress.Loopback;
        }

        /// <summary>
        /// OrderBy is stable, so addresses with equal priority and equal temporariness keep the OS
        /// listing order.
        /// </summary>
        public static IPAddress GetPreferredIPv6Address(this NetworkInterface networkInterface)
        {
            return networkInterface
                .GetIPProperties().UnicastAddresses
                .Where(addressInfo => addressInfo.Address.AddressFamily == AddressFamily.InterNetworkV6 &&
                    !IPAddress.IsLoopback(addressInfo.Address))
                .OrderBy(addressInfo => GetIPv6AddressPriority(addressInfo.Address))
                .ThenBy(addressInfo => IsTemporaryIPv6Address(addressInfo) ? 1 : 0)
                .Select(addressInfo => addressInfo.Address)
                .FirstOrDefault() ?? IPAddress.IPv6Loopback;
        }

        /// <summary>
        /// Lower numbers sort first. 2001:db8::1 has first byte 0x20, and 0x20 &amp; 0xe0 = 0x20,
        /// so it falls in 2000::/3 and gets 0. fd00::1 is unique local and gets 1. fe80::1 gives
        /// 0xfe &amp; 0xe0 = 0xe0 and is link-local, so it gets 2. Anything else, such as fec0::1,
        /// gets 3.
        /// </summary>
        private static int GetIPv6AddressPriority(IPAddress address)
        {
            if ((address.GetAddressBytes()[0] & 0xe0) == 0x20)
            {
                return 0;
            }
            else if (address.IsIPv6UniqueLocal)
            {
                return 1;
            }
            else if (address.IsIPv6LinkLocal)
            {
                return 2;
            }

            return 3;
        }

        /// <summary>
        /// Marks randomly generated suffixes as temporary so they sort after stable addresses.
        /// SuffixOrigin is read only on Windows; elsewhere, or when the property is unsupported,
        /// every address counts as non-temporary and priority alone decides.
        /// </summary>
        private static bool IsTemporaryIPv6Address(UnicastIPAddressInformation addressInfo)
        {
            try
            {
                if (!OperatingSystem.IsWindows())
                {
                    return false;
                }
                
                return addressInfo.SuffixOrigin == System.Net.NetworkInformation.SuffixOrigin.Random;
            }
            catch (PlatformNotSupportedException)
            {                         
                return false;             
            }
        }
    }
}
