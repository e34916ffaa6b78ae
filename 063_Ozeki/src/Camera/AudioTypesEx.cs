/*
 * Translates a media-layer codec payload type into the camera's AudioTypes value through one
 * switch, for code that needs the RTSP-facing audio type.
 */
using Ozeki.Media;

namespace Ozeki.Camera
{
    internal static class AudioTypesEx
    {
        internal static AudioTypes AsRtspAudioType(this CodecPayloadType payloadType)
        {
            switch (payloadType)
            {
                case CodecPayloadType.PCMU: return AudioTypes.PCMU;
                case CodecPayloadType.PCMA: return AudioTypes.PCMA;
                // All four G726 payload variants collapse to the single G726 value, so the result
                // no longer tells which variant was used.
                case CodecPayloadType.G726_24: return AudioTypes.G726;
                case CodecPayloadType.G726_32: return AudioTypes.G726;
                case CodecPayloadType.G726_40: return AudioTypes.G726;
                case CodecPayloadType.G726_16: return AudioTypes.G726;
                case CodecPayloadType.MPEG4_AAC: return AudioTypes.MPEG4_AAC;
                // Any payload type not listed here, video ones included, maps to UNSUPPORTED
                // instead of throwing.
                default: return AudioTypes.UNSUPPORTED;
            }
        }
    }
}
