using System.Threading;
using System.Diagnostics.CodeAnalysis;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Encode raw audio into the output format.
    /// 
    /// The instance of this class must be disposed if not used anymore, since it creates instances of IAudioEncoder.
    /// </summary>
    internal class AudioEncoderCache : DisposableClass
    {
        public AudioEncoderCache()
        {
            encoders = new Dictionary<AudioFormat, IAudioEncoder>();
        }

        /// <summary>
        /// Gets the format the raw input must be to be encoded to the output format.
        /// </summary>
        /// <param name="outputEncodedFormat">The desired output format.</param>
        /// <returns>The format the input must be.</returns>
        public AudioFormat GetInputFormatForEncodedFormat(AudioFormat outputEncodedFormat)
        {
            lock (encoders)
            {
                // When no encoder is cached, a temporary encoder is created only to read its input
                // format; it is neither cached nor disposed.
                if (!encoders.ContainsKey(outputEncodedFormat))
                {
                    if (CodecFactoryWrapper.Instance != null)
                    {
                        return CodecFactoryWrapper.Instance.CreateAudioEncoder(outputEncodedFormat)?.GetInputFormat() ?? new AudioFormat();
                    }
                    else
                    {
                        // A default AudioFormat stands in when no factory exists.
                        return new AudioFormat();
                    }
                }
                else
                {
                    return encoders[outputEncodedFormat].GetInputFormat();
                }
            }
        }

        /// <summary>
        /// Encodes data into the wanted format. Requires the particular audio encoder to be loaded.
        /// </summary>
        /// <param name="data">The data to encode.</param>
        /// <param name="format">The output format.</param>
        /// <returns>The encoded audio data.</returns>
        public AudioData? Encode(AudioData? data, AudioFormat format)
        {
            lock (encoders)
            {
                // The lock together with this check keeps Encode from using an encoder that
                // Dispose has already released.
                if (disposed == 1)
                {
                    return null;
                }
                try
                {
                    IAudioEncoder? encoder = null;
                    if (!encoders.ContainsKey(format))
                    {
                        if (CodecFactoryWrapper.Instance != null)
                        {
                            encoder = CodecFactoryWrapper.Instance.CreateAudioEncoder(format);
                        }
                        if (encoder == null)
                        {
                            // Failed creation is not cached, so the next call asks the factory
                            // again.
                            return null;
                        }
                        encoders[format] = encoder;
                    }
                    // Data may be null here; the encoder's behaviour then decides the result, and
                    // any exception becomes null.
                    return encoders[format].Encode(data!);
                }
                catch
                {
                    return null;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (Interlocked.Exchange(ref disposed, 1) != 0)
            {
                return;
            }
            if (disposing)
            {
                // Disposing under the lock waits for a running Encode to finish.
                lock (encoders)
                {
                    foreach (var encoder in encoders)
                    {
                        encoder.Value.Dispose();
                    }
                }
            }
            base.Dispose(disposing);
        }

        private Dictionary<AudioFormat, IAudioEncoder> encoders;
        private int disposed;
    }
}
