/*
 * Lists the audio encodings a camera stream may report, including unsupported and none.
 */
namespace Ozeki.Camera
{
    public enum AudioTypes { UNSUPPORTED = 0, NOAUDIO, PCMU, PCMA, G726, MPEG4_AAC }
}
