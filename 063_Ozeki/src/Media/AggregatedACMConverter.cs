/*
 * Converts audio by chaining ACMAudioDataConverter stages, each changing one property in a fixed
 * order: sample rate, then bits per sample, then channels. Convert passes the buffer through the
 * stages in that order and skips null or disposed stages. After any stage that converts to or from
 * 8-bit samples, it also runs Converters.ConvertSignedUnsigned on the result. Dispose releases and
 * removes every stage, so a later Convert returns its input unchanged.
 */
using System;
using System.Collections.Generic;
using Ozeki.Common.Media;

namespace Ozeki.Media
{
    /// <summary>
    /// Converts audio data through a chain of ACM converters, changing one format property at a time.
    /// </summary>
    public class AggregatedACMConverter : IAudioDataConverter
    {
        private readonly List<IAudioDataConverter> _converters;

        public AudioConverterType Type { get { return AudioConverterType.ACM; } }

        public WaveFormat InputFormat { get; private set; }

        public WaveFormat OutputFormat { get; private set; }

        public bool Disposed { get; private set; }

        public AggregatedACMConverter(WaveFormat inputFormat, WaveFormat outputFormat)
        {
            InputFormat = inputFormat;
            OutputFormat = outputFormat;
            _converters = new List<IAudioDataConverter>();
            // Each differing property adds one intermediate format. Example: 8000 Hz/8-bit/mono to
            // 16000 Hz/16-bit/stereo gives 8000/8/1, 16000/8/1, 16000/16/1 and 16000/16/2, which
            // is three stages. Identical formats leave one entry and no stages, so data passes
            // through unchanged.
            var formats = new List<WaveFormat> {inputFormat};

            if (inputFormat.SampleRate != outputFormat.SampleRate)
            {
                formats.Add(new WaveFormat(outputFormat.SampleRate, inputFormat.BitsPerSample, inputFormat.Channels));
            }
            if (inputFormat.BitsPerSample != outputFormat.BitsPerSample)
            {
                formats.Add(new WaveFormat(outputFormat.SampleRate, outputFormat.BitsPerSample, inputFormat.Channels));
            }
            if (inputFormat.Channels != outputFormat.Channels)
            {
                formats.Add(new WaveFormat(outputFormat.SampleRate, outputFormat.BitsPerSample, outputFormat.Channels));
            }

            // One converter is built for each adjacent pair of formats.
            for (var i = 0; i < formats.Count - 1; i++)
            {
                var converter = new ACMAudioDataConverter(formats[i], formats[i + 1]);
                _converters.Add(converter);
            }
        }

        public byte[] Convert(byte[] data)
        {
            byte[] buf = data; 

            foreach (var converter in _converters)
            {

                if (converter == null || converter.Disposed)
                {
                    continue;
                }
                buf = converter.Convert(buf);

                // Skips the sign change unless the bit depth changes and one side of the stage is
                // 8 bits.
                if (!(converter.InputFormat.BitsPerSample != converter.OutputFormat.BitsPerSample) ||
                    !(converter.InputFormat.BitsPerSample == 8 ||
                      converter.OutputFormat.BitsPerSample == 8)) 
                {
                    continue;
                } // bit length conversion +offset! 
                buf = Converters.ConvertSignedUnsigned(buf);
            }

            return buf;
        }

        public void Dispose()
        {
            foreach (var converter in _converters)
            {
                converter.Dispose();
            }
            _converters.Clear();
            Disposed = true;
        }
    }
}
