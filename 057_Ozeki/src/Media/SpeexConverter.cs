/*
 * Resamples 16-bit audio with the native resampler and produces one 20 ms block of the output
 * format on each call. The constructor sizes the output block and creates the resampler. Convert
 * feeds shorts in, copies one full block out, and duplicates samples when going from mono to
 * stereo. Dispose destroys the resampler once.
 */
using System;
using System.Runtime.InteropServices;

namespace Ozeki.Media
{
    public class SpeexConverter : IAudioDataConverter
    {
        private IntPtr _instance;
        private IntPtr _outputPtr;
        private uint _outputLength;

        public AudioConverterType Type => AudioConverterType.Speex;
        
        public WaveFormat InputFormat { get; private set; }
        public WaveFormat OutputFormat { get; private set; }

        public bool Disposed { get; private set; }

        public SpeexConverter(WaveFormat inputFormat, WaveFormat outputFormat)
        {
            this.InputFormat = inputFormat;
            this.OutputFormat = outputFormat;
            int quality = 3;
            this._outputLength = (uint)WaveFormatEx.AsVoIPMediaFormat(OutputFormat, 20).GetByteSize();
            uint inputRate = (uint)inputFormat.SampleRate;
            // When input samples are narrower than output samples, the rate is divided by the
            // width ratio, so 8-bit input at 16000 Hz against 16-bit output is treated as 8000 Hz.
            if (inputFormat.BitsPerSample < OutputFormat.BitsPerSample)
            {
                inputRate /= (uint)(OutputFormat.BitsPerSample / inputFormat.BitsPerSample);
            }
            // The input rate passed is multiplied by the channel count, so 8000 Hz stereo input is
            // given as 16000.
            PortAudioInterop.ResamplerCreate(out _instance, _outputLength, (uint)inputFormat.Channels, inputRate * (uint)inputFormat.Channels, (uint)outputFormat.SampleRate, quality);
        }

        public byte[] Convert(byte[] data)
        {
            try
            {
                short[] input = Common.Converters.ToShortArray(data);
                short[] result = null;
                // A returned length of zero counts as no output, and in that case the input bytes
                // are returned unchanged.
                uint rts = PortAudioInterop.ResamplerProcess(_instance, 0, input, (uint)input.Length, out _outputPtr, this._outputLength);
                if (rts > 0)
                {
                    // Always copies a whole block of _outputLength / 2 shorts, whatever length the
                    // resampler returned.
                    result = new short[_outputLength / 2];
                    Marshal.Copy(_outputPtr, result, 0, result.Length);
                }
                if (result == null)
                    return data;
                // Going from mono to stereo doubles each sample, so the returned block is twice
                // _outputLength bytes.
                if (InputFormat.Channels == 1 && OutputFormat.Channels == 2)
                {
                    var converted = new short[result.Length * 2];
                    for (int i = 0; i < result.Length; i++)
                    {
                        converted[i * 2] = result[i];
                        converted[(i * 2) + 1] = result[i];
                    }
                    return Common.Converters.ToByteArray(converted);
                }
                return Common.Converters.ToByteArray(result);
            }
            catch { }
            // Any exception during conversion leads to a null result.
            return null;
        }

        public void Dispose()
        {
            if (Disposed)
                return;
            Disposed = true;
            PortAudioInterop.ResamplerDestroy(_instance);
        }
    }
}
