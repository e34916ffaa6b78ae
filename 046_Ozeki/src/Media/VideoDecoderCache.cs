/*
 * Caches one video decoder per VideoFormat, created on demand from CodecFactoryWrapper.Instance.
 * AddDecoder creates a decoder ahead of time and reports whether one is now cached.
 * GetDecoderFormat reads the format an H.264 decoder reports, and Decode creates a decoder if
 * needed and then runs it. All of these and Dispose serialize on _sync, and once the cache is
 * disposed Decode returns null.
 */
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using Ozeki.Common;

namespace Ozeki.Media
{
    internal class VideoDecoderCache : DisposableClass
    {
        /// <summary>
        /// Guards the decoders dictionary and the decoders it holds in every public method.
        /// </summary>
        private object _sync;

        public VideoDecoderCache()
        {
            decoders = new Dictionary<VideoFormat, IVideoDecoder>();
            _sync = new object();
        }

        /// <summary>
        /// Create a decoder for the give format
        /// </summary>
        public bool AddDecoder(VideoData? data, string fmtp)
        {
            if (data == null)
            {
                return false;
            }
            lock (_sync)
            {
                // A format that is already cached returns true without looking at fmtp, so each
                // decoder keeps the fmtp it was created with.
                if (!decoders.ContainsKey(data.Format))
                {
                    if (CodecFactoryWrapper.Instance == null)
                    {
                        return false;
                    }
                    var decoder = CodecFactoryWrapper.Instance.CreateVideoDecoder(data.Format!.CodecType, fmtp!);
                    // An H.264 decoder whose format has no resolution, or a width or height of 1,
                    // is refused, not cached, and disposed here.
                    if (decoder is IH264Decoder)
                    {
                        var inputFormat = (decoder as IH264Decoder)!.GetFormat();
                        if (inputFormat!.Resolution == null || inputFormat.Resolution.Width == 1 || inputFormat.Resolution.Height == 1)
                        {
                            decoder.Dispose();
                            return false;
                        }
                    }
                    // Reached for decoders that are not H.264 and for factory failures; a null
                    // result is not cached.
                    if (decoder == null)
                    {
                        return false;
                    }
                    decoders[data.Format!] = decoder;
                }
                return true;
            }
        }

        /// <summary>
        /// Returns VideoFormat of a given VideoData. Returns null if it failed to retrieve the format.
        /// </summary>
        public VideoFormat? GetDecoderFormat(VideoData data)
        {
            lock (_sync)
            {
                // Requires a decoder already cached for this format through AddDecoder or Decode;
                // otherwise the dictionary indexer throws KeyNotFoundException.
                IVideoDecoder? decoder = decoders[data.Format!];
                if (decoder is IH264Decoder)
                {
                    return (decoder as IH264Decoder)!.GetFormat();
                }
                // Decoders that are not H.264 give no format.
                return null;
            }
        }

        public VideoData? Decode(VideoData? data, string fmtp = "")
        {
            if (data == null)
            {
                return null;
            }
            lock (_sync)
            {
                // The flag is checked under the lock so that Dispose, which sets it and then waits
                // for _sync, never disposes a decoder in the middle of a decode.
                if (disposed == 1)
                {
                    return null;
                }
                if (!decoders.ContainsKey(data.Format))
                {
                    if (CodecFactoryWrapper.Instance == null)
                    {
                        return null;
                    }
                    // Unlike AddDecoder, this path caches any decoder the factory returns, without
                    // the H.264 resolution check.
                    var decoder = CodecFactoryWrapper.Instance.CreateVideoDecoder(data.Format!.CodecType, fmtp);
                    if (decoder == null)
                    {
                        return null;
                    }
                    decoders[data.Format!] = decoder;
                }

                VideoData? decoded = null;
                //handle exceptions from native side of the code (the underlying decoder) and convert to .NET exception
                NativeExceptions.Try(() =>
                {
                    decoded = decoders[data.Format].Decode(data);
                });

                return decoded;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only the first Dispose call proceeds; a repeat returns immediately.
            if (Interlocked.Exchange(ref disposed, 1) != 0)
            {
                return;
            }
            if (disposing)
            {
                lock (_sync)
                {
                    foreach (var decoder in decoders)
                    {
                        decoder.Value.Dispose();
                    }
                }
            }
            base.Dispose(disposing);
        }

        private Dictionary<VideoFormat, IVideoDecoder> decoders;
        private int disposed;
    }
}
