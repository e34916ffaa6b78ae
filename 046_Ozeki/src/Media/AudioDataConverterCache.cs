using System.Threading;
using System.Diagnostics.CodeAnalysis;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Provides a handle to use audio data converter instances created for WaveFormatConverter instances.
    /// </summary>
    public class AudioDataConverterCache : DisposableClass
    {
        /// <summary>
        /// Creates an instance of AudioDataConverterCache with default values.
        /// </summary>
        public AudioDataConverterCache()
        {
            sync = new object();
            acmConverters = new Dictionary<AudioFormat, Dictionary<AudioFormat, IAudioDataConverter>>();
            dmoConverters = new Dictionary<AudioFormat, Dictionary<AudioFormat, IAudioDataConverter>>();
            speexConverters = new Dictionary<AudioFormat, Dictionary<AudioFormat, IAudioDataConverter>>();
        }

        /// <summary>
        /// Creates a new audio converter instance. If one instance already exists with the given input and output format, it will be returned.
        /// </summary>
        /// <param name="inputFormat">The format of the input raw audio data.</param>
        /// <param name="outputFormat">The format of the converted raw audio data.</param>
        /// <param name="converterType">Type of the converter to create.</param>
        /// <returns>Converter instance.</returns>
        public IAudioDataConverter? CreateOrGet(AudioFormat inputFormat, AudioFormat outputFormat, AudioConverterType converterType)
        {
            lock (sync)
            {
                // Each converter type has its own two-level map: input format, then output format,
                // then converter.
                Dictionary<AudioFormat, Dictionary<AudioFormat, IAudioDataConverter>>? preferredDict;
                switch (converterType)
                {
                    case AudioConverterType.DMO:
                        preferredDict = dmoConverters;
                        break;
                    case AudioConverterType.ACM:
                        preferredDict = acmConverters;
                        break;
                    case AudioConverterType.Speex:
                        preferredDict = speexConverters;
                        break;
                    // Unknown converter types return null and nothing is cached.
                    default:
                        return null;
                }

                if (!preferredDict.ContainsKey(inputFormat))
                {
                    preferredDict[inputFormat] = new Dictionary<AudioFormat, IAudioDataConverter>();
                }
                if (!preferredDict[inputFormat].ContainsKey(outputFormat))
                {
                    if (AudioDataConverterFactoryWrapper.Instance == null)
                    {
                        // Without a factory nothing is cached, so a factory found later can still
                        // be used. The empty inner map added above stays in place.
                        return null;
                    }
                    var encoder = AudioDataConverterFactoryWrapper.Instance.CreateConverter(converterType, WaveFormatEx.AsWaveFormat(inputFormat), WaveFormatEx.AsWaveFormat(outputFormat));
                    // A null converter from the factory is cached too, so later calls for the same
                    // pair return null without asking the factory again.
                    preferredDict[inputFormat][outputFormat] = encoder!;
                }
                return preferredDict[inputFormat][outputFormat];
            }
        }

        /// <summary>
        /// Disposes all audio data converters getting contained in this instance.
        /// </summary>
        /// <param name="disposing">True if the class is disposing, false if finalizing.</param>
        protected override void Dispose(bool disposing)
        {
            // Interlocked.Exchange makes sure the converters are disposed only once, even if
            // Dispose runs on two threads.
            if (Interlocked.Exchange(ref disposed, 1) != 0)
            {
                return;
            }

            if (disposing)
            {
                lock (sync)
                {
                    // Disposing under the lock keeps it from overlapping a CreateOrGet that is
                    // adding a converter.
                    disposeConverters(acmConverters);
                    disposeConverters(dmoConverters);
                    disposeConverters(speexConverters);
                }
            }
        }

        private void disposeConverters(Dictionary<AudioFormat, Dictionary<AudioFormat, IAudioDataConverter>> converters)
        {
            foreach (var i in converters)
            {
                foreach (var j in i.Value)
                {
                    // Stored null converters are skipped here.
                    j.Value?.Dispose();
                }
            }
        }

        private Dictionary<AudioFormat, Dictionary<AudioFormat, IAudioDataConverter>> acmConverters;
        private Dictionary<AudioFormat, Dictionary<AudioFormat, IAudioDataConverter>> dmoConverters;
        private Dictionary<AudioFormat, Dictionary<AudioFormat, IAudioDataConverter>> speexConverters;
        private object sync;
        private int disposed;
    }
}
