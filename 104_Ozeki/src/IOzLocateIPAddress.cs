/*
 * Contract for IPv4 lookups that return coordinates or a postal address.
 */
namespace Ozeki
{
  public interface IOzLocateIPAddress
  {
    bool GetCoordinates(string ipv4Address, out OzGeoCoordinates geoCoordinates);
    bool GetAddress(string ipv4Address, out OzAddress address);
  }
}
