/*
 * Says how a camera network host is written: IPv4, IPv6 or DNS name.
 */
namespace Ozeki.Camera
{
    public enum CameraNetworkHostType { IPv4 = 0, IPv6 = 1, DNS = 2 }
}
