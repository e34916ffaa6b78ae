using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Ozeki
{
    /// <summary>
    /// One row of the operating system's IP route table.
    /// </summary>
    public class OzIpRoutingEntry
    {
        public enum ForwardType
        {
            /// <summary>The destination is on the link of the interface.</summary>
            Normal,
            /// <summary>The destination is reached through the gateway.</summary>
            Default
        }

        public AddressFamily AddressFamily { get; set; }
        public NetworkInterface Interface { get; set; }
        public string NetworkDestination { get; set; }
        public int PrefixLength { get; set; }
        public string Gateway { get; set; }
        public int Metric { get; set; }
        public ForwardType Forwarding { get; set; }

        /// <summary>
        /// The first IPv4 address of the route's interface; the loopback address when there is none.
        /// </summary>
        public IPAddress GetPreferredIPv4Address()
        {
            return getPreferredAddress(AddressFamily.InterNetwork) ?? IPAddress.Loopback;
        }

        /// <summary>
        /// The first global (not link-local) IPv6 address of the route's interface; the IPv6
        /// loopback address when there is none.
        /// </summary>
        public IPAddress GetPreferredIPv6Address()
        {
            return getPreferredAddress(AddressFamily.InterNetworkV6) ?? IPAddress.IPv6Loopback;
        }

        private IPAddress getPreferredAddress(AddressFamily family)
        {
            if (Interface == null)
                return null;

            return Interface.GetIPProperties().UnicastAddresses
                .Select(u => u.Address)
                .FirstOrDefault(a => a.AddressFamily == family && !a.IsIPv6LinkLocal && !IPAddress.IsLoopback(a));
        }

        public override string ToString()
        {
            return NetworkDestination + "/" + PrefixLength + " via " + Gateway + " metric " + Metric;
        }
    }
}
