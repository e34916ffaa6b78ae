/*
 * Maps a codec payload type to the camera's VideoTypes: H264 and MPEG4 pass through, and every
 * other payload type, audio ones included, becomes UNSUPPORTED.
 */
using Ozeki.Media;
namespace Ozeki.Camera
{
    internal static class VideoTypesEx
    {
        internal static VideoTypes AsRtspVideoType(this CodecPayloadType payloadType)
        {
            switch (payloadType)
            {
                case CodecPayloadType.H264: return VideoTypes.H264;
                case CodecPayloadType.MPEG4: return VideoTypes.MPEG4;
                default: return VideoTypes.UNSUPPORTED;
            }
        }
    }
}
