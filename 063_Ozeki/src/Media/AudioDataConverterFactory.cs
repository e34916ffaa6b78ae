using System;
using Ozeki.Common;
using Ozeki.Common.Media;

namespace Ozeki.Media
{
    /// <summary>
    /// Creates audio data converters.
    /// </summary>
    public class AudioDataConverterFactory : AudioDataConverterFactoryWrapper
    {
        /// <summary>
        /// Create an audio converter.
        /// </summary>
        /// <param name="type">The type of the audio converter.</param>
        /// <param name="inputFormat">The input formats of the audio converter.</param>
        /// <param name="outputFormat">The output format of the audio converter.</param>
        /// <returns>The created converter.</returns>
        public override IAudioDataConverter CreateConverter(AudioConverterType type, WaveFormat inputFormat, WaveFormat outputFormat)
        {
            // On Linux the requested type is ignored and the native resampler is always used.
            if (OSHelper.IsLinux)
            {
                type = AudioConverterType.OzNative; // override for linux
            }

            IAudioDataConverter audioDataConverter = null;

            try
            {
                switch (type)
                {
                    case AudioConverterType.OzNative:
                        audioDataConverter = new OzNativeResampler(inputFormat, outputFormat);
                        break;

                    case AudioConverterType.ACM:
                        audioDataConverter = new AggregatedACMConverter(inputFormat, outputFormat);
                        break;

                    case AudioConverterType.DMO:
                        // DMO is tried only where WASAPI is supported. If it is unavailable or
                        // yields null, the ACM chain is used instead.
                        if (WasapiHelper.IsSupported())
                        {
                            audioDataConverter = DmoAudioDataConverter.CreateConverter(inputFormat, outputFormat);
                        }
                        // fallback to AggregatedACMConverter
                        if (audioDataConverter == null)
                        {
                            audioDataConverter = new AggregatedACMConverter(inputFormat, outputFormat);
                        }
                        break;
                    default:
                        // An unrecognised type leaves the converter null, and the method then
                        // returns null.
                        break;
                }

            }
            catch (Exception)
            {
                // Any construction failure produces a NoConverter for the same formats instead of
                // an exception.
                audioDataConverter = new NoConverter(inputFormat, outputFormat);
            }

            if (audioDataConverter != null)
            {
                // Every converter returned is wrapped in SyncAudioDataConverter.
                return new SyncAudioDataConverter(audioDataConverter);
            }

            return null;
        }
    }
}
