/*
 * Encodes video frames into a destination format and caches one encoder per pair of source and
 * destination format, so each pair reuses its encoder. The nested dictionary lookup, encoder
 * creation and the encode call all run under a lock on the outer dictionary. Encode returns null
 * once the cache is disposed or when no encoder can be created.
 */
using System.Diagnostics.CodeAnalysis;
using Ozeki.Common;

namespace Ozeki.Media
{
    internal class VideoEncoderCache : DisposableClass
    {
        public VideoEncoderCache()
        {
            encoders = new Dictionary<VideoFormat, Dictionary<VideoFormat, IVideoEncoder>>();
        }

        public VideoData? Encode(VideoData dataToEncode, VideoFormat destFormat)
        {
            lock (encoders)
            {
                if (disposed == 1)
                {
                    return null;
                }
                // The source format is part of the key even though the factory is given only
                // destFormat, so two sources with the same destination get separate encoders.
                VideoFormat sourceFormat = dataToEncode.Format!;

                if (!encoders.ContainsKey(sourceFormat) || !encoders[sourceFormat].ContainsKey(destFormat))
                {
                    if (CodecFactoryWrapper.Instance == null)
                    {
                        return null;
                    }
                    var encoder = CodecFactoryWrapper.Instance.CreateVideoEncoder(destFormat);
                    if (encoder == null)
                    {
                        return null;
                    }
                    // The inner dictionary is created only together with its first encoder, so a
                    // source key never maps to an empty dictionary.
                    if (!encoders.ContainsKey(sourceFormat))
                    {
                        encoders[sourceFormat] = new Dictionary<VideoFormat, IVideoEncoder>
                        {
                            { destFormat, encoder }
                        };
                    }
                    else
                    {
                        encoders[sourceFormat][destFormat] = encoder;
                    }
                }

                return encoders[sourceFormat][destFormat].Encode(dataToEncode);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only the first Dispose proceeds; it then disposes the encoder of every source and
            // destination pair while holding the lock.
            if (Interlocked.Exchange(ref disposed, 1) != 0)
            {
                return;
            }
            if (disposing)
            {
                lock (encoders)
                {
                    foreach (var destEncodersDict in encoders.Values)
                    {
                        foreach (var encoder in destEncodersDict.Values)
                        {
                            encoder.Dispose();
                        }
                    }
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Key = source, first value = dest format for the encoding, second value = encoder of the given dest format.
        /// </summary>
        private Dictionary<VideoFormat, Dictionary<VideoFormat, IVideoEncoder>> encoders;
        private int disposed;
    }
}
