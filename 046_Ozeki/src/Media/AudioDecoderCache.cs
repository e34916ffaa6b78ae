/*
 * Keeps one audio decoder per encoded AudioFormat, created on first use through
 * CodecFactoryWrapper.Instance and reused for later packets of the same format. Lookups, decoding
 * and disposal all lock the decoder dictionary, so Decode and Dispose never interleave. Decode
 * returns null once the cache is disposed or when no decoder can be obtained.
 */
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using Ozeki.Common;

namespace Ozeki.Media
{
    internal class AudioDecoderCache : DisposableClass
    {
        public AudioDecoderCache()
        {
            decoders = new Dictionary<AudioFormat, IAudioDecoder>();
        }

        /// <summary>
        /// Gets the format of the decoded output for a particular encoded format. Requires the particular decoder to be loaded.
        /// </summary>
        /// <param name="outputEncodedFormat">The format of the encoded audio.</param>
        /// <returns>Returns the format of the decoded output.</returns>
        public AudioFormat GetOutputFormatOfDecoder(AudioFormat outputEncodedFormat)
        {
            lock (decoders)
            {
                // When no decoder is cached for the format, the result is the input format of a
                // freshly created encoder, or a default AudioFormat when the factory or encoder is
                // missing; nothing is cached on this path.
                if (!decoders.ContainsKey(outputEncodedFormat))
                {
                    if (CodecFactoryWrapper.Instance != null)
                    {
                        return CodecFactoryWrapper.Instance.CreateAudioEncoder(outputEncodedFormat)?.GetInputFormat() ?? new AudioFormat();
                    }
                    else
                    {
                        return new AudioFormat();
                    }
                }
                else
                {
                    return decoders[outputEncodedFormat].GetOutputFormat();
                }
            }
        }

        public AudioData? Decode(AudioData data)
        {
            if (data == null)
            {
                return null;
            }

            lock (decoders)
            {
                // The flag is checked inside the lock because Dispose sets it and then waits for
                // the same lock, so a decode that has passed this check finishes before the
                // decoders are disposed.
                if (disposed == 1)
                {
                    return null;
                }
                try
                {
                    IAudioDecoder? decoder = null;
                    if (!decoders.ContainsKey(data.Format))
                    {
                        if (CodecFactoryWrapper.Instance != null)
                        {
                            decoder = CodecFactoryWrapper.Instance.CreateAudioDecoder(data.Format);
                        }
                        // A failed creation is not cached, so the factory is asked again for the
                        // next packet of this format.
                        if (decoder == null)
                        {
                            return null;
                        }
                        decoders[data.Format] = decoder;
                    }
                    return decoders[data.Format].Decode(data);
                }
                catch
                {
                    // Any exception from creation or decoding gives a null result, the same as an
                    // unsupported format.
                    return null;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Interlocked.Exchange lets only the first call proceed; later calls return at once.
            if (Interlocked.Exchange(ref disposed, 1) != 0)
            {
                return;
            }
            if (disposing)
            {
                lock (decoders)
                {
                    foreach (var decoder in decoders)
                    {
                        decoder.Value.Dispose();
                    }
                }
            }
            base.Dispose(disposing);
        }

        private Dictionary<AudioFormat, IAudioDecoder> decoders;
        private int disposed;
    }
}
