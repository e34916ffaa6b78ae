/*
 * White balance settings: a nullable manual-mode flag, plus Cb and Cr gains with support flags.
 */
namespace Ozeki.Camera
{
    public interface ICameraWhiteBalance
    {
        bool? ManualMode { get; set; }
        float CbGain { get; set; }
        float CrGain { get; set; }

        bool CbGainSupported { get; }
        bool CrGainSupported { get; }
    }
}
