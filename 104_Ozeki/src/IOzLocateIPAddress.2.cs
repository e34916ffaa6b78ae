using Ozeki;
using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// IOzLocateIPAddress interface for geo ip lookup
    /// </summary>
    public interface IOzLocateIPAddress
    {
        /// <summary>
        /// Gets the coordinates.
        /// </summary>
        /// <param name="ipv4Address">The ipv4 address.</param>
        /// <param name="geoCoordinates">The geo coordinates.</param>
        bool GetCoordinates(string ipv4Address, out OzGeoCoordinates geoCoordinates);
        /// <summary>
        /// Gets the address.
        /// </summary>
        /// <param name="ipv4Address">The ipv4 address.</param>
        /// <param name="address">The address.</param>
        bool GetAddress(string ipv4Address, out OzAddress address);
    }
}
