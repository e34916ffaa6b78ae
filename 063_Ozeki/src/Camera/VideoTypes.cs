/*
 * Lists the video encodings a camera stream may report, including unsupported and none.
 */
namespace Ozeki.Camera
{
    public enum VideoTypes { UNSUPPORTED = 0, NOVIDEO, H264, MPEG4 }
}
