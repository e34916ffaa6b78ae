/*
 * Contract for a camera's image adjustments. Each setting has a support flag, a FloatInterval
 * giving its allowed range, and a read-only current value, and white balance has its own
 * ICameraWhiteBalance object. The values cannot be set one at a time here: changes go in through
 * SetAttributes, which takes another ICameraImaging as the source, and RefreshProperties reloads
 * the readings.
 */
namespace Ozeki.Camera
{
    public interface ICameraImaging
    {
        bool IsBackLightCompensationSupported { get; }
        bool IsBrightnessSupported { get; }
        bool IsColorSaturationSupported { get; }
        bool IsContrastSupported { get; }
        bool IsSharpnessSupported { get; }
        bool IsWhiteBalanceSupported { get; }

        FloatInterval BackLightInterval { get; }
        FloatInterval BrightnessInterval { get; }
        FloatInterval ColorSaturationInterval { get; }
        FloatInterval ContrastInterval { get; }
        FloatInterval SharpnessInterval { get; }
        FloatInterval WhiteBalanceYbGainInterval { get; }
        FloatInterval WhiteBalanceYrGainInterval { get; }

        float BackLightCompensation { get; }
        float Brightness { get; }
        float ColorSaturation { get; }
        float Contrast { get; }
        float Sharpness { get; }

        ICameraWhiteBalance WhiteBalance { get; }

        void RefreshProperties();
        void SetAttributes(ICameraImaging data);
    }
}
