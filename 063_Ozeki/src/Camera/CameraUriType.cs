/*
 * Kinds of address a camera connection can use: IP, HTTP or RTSP.
 */
namespace Ozeki.Camera
{
    public enum CameraUriType
    {
        IP,
        HTTP,
        RTSP,
    }
}
