/*
 * Network protocols a camera port can serve, with fixed numeric values.
 */
namespace Ozeki.Camera
{
    public enum CameraProtocolType { HTTP = 10, HTTPS = 20, RTSP = 30 }
}
