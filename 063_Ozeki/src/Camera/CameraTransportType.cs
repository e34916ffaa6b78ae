/*
 * Chooses whether camera media is carried over UDP or TCP.
 */
namespace Ozeki.Camera
{
    public enum CameraTransportType
    {
        UDP,
        TCP
    }
}
