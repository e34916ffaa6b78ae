/*
 * Holds the old and new default IPv4 and IPv6 addresses for one change. The flags use
 * object.Equals, so two nulls count as unchanged.
 */
using System.Net;

namespace Ozeki
{
    public class OzDefaultIPAddressChangedParams
    {
        public required IPAddress OldIPv4 { get; init; }
        public required IPAddress NewIPv4 { get; init; }
        public required IPAddress OldIPv6 { get; init; }
        public required IPAddress NewIPv6 { get; init; }
        
        public bool HasIPv4Changed => !Equals(OldIPv4, NewIPv4);
        public bool HasIPv6Changed => !Equals(OldIPv6, NewIPv6);
    }
}
