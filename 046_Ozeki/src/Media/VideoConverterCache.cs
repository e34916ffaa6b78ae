/*
 * Resizes video frames and keeps one BitmapResizer per target resolution, so repeated resizes to
 * the same size reuse it. Calls are serialized by locking the resizer dictionary.
 */
using System.Diagnostics.CodeAnalysis;
using Ozeki.Common;

namespace Ozeki.Media
{
    internal class VideoConverterCache : DisposableClass
    {
        public VideoConverterCache()
        {
            resizers = new Dictionary<OzResolution, BitmapResizer>();
        }

        public VideoData? Resize(VideoData data, OzResolution? destResolution)
        {
            lock (resizers)
            {
                // A null target falls back to the frame's own resolution, and to 640x480 when the
                // frame has none.
                if (destResolution == null)
                {
                    if (data.Format.Resolution != null)
                    {
                        destResolution = data.Format.Resolution;
                    }
                    else
                    {
                        destResolution = new OzResolution(640, 480); //default resolution
                    }
                }

                // Resolutions are matched by the dictionary's key comparison, so a resizer is
                // created only the first time a given key is seen.
                if (!resizers.ContainsKey(destResolution))
                {
                    resizers[destResolution] = new BitmapResizer(destResolution.Width, destResolution.Height, 3);
                }

                return resizers[destResolution].Resize(data);
            }
        }

        protected override void Dispose(bool disposing)
        {
            System.Threading.Interlocked.Exchange(ref disposed, 1);
        }

        private Dictionary<OzResolution, BitmapResizer> resizers;
        private int disposed;
    }
}
