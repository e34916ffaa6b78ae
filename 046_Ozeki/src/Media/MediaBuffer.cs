/*
 * Creates an IMediaBuffer by buffer type, with the one-argument overload defaulting to the jitter
 * buffer. Both buffered kinds share the wrapper, differing only in its inner buffer; Stream gets
 * the stream buffer, and an unlisted type yields null.
 */
using Ozeki.Common;

namespace Ozeki.Media {
    public static class MediaBuffer {
        public static IMediaBuffer Create(int outputDataSize) {
            return Create(MediaBufferType.JitterBuffer, outputDataSize);
        }
        public static IMediaBuffer Create(MediaBufferType type, int outputDataSize) {
            switch (type) {
                case MediaBufferType.JitterBuffer:
                    return new MediaBufferWrapper(outputDataSize, useJitterBuffer: true);
                case MediaBufferType.PacketQueue:
                    return new MediaBufferWrapper(outputDataSize, useJitterBuffer: false);
                case MediaBufferType.Stream:
                    return new StreamMediaBuffer(outputDataSize);
            }
            return null;
        }
    }
}
