/*
 * Adapts a JitterBuffer to IMediaBuffer. Each Put stamps the frame with the next value of a shared
 * counter, and each Get(int) reads one unit and then advances the buffer by one tick, both under
 * one lock.
 */
using System.Threading;

namespace Ozeki.Media {
    internal class MediaJitterBuffer : IMediaBuffer {
        private JitterBuffer _buffer;
        private object _lockObj;
        private int _timestamp;
        #region Public methods

        public MediaJitterBuffer(int stepSize, int concealmentSize, int maxLatency) {
            _timestamp = 1;
            _buffer = new JitterBuffer(stepSize, concealmentSize, maxLatency);
            _lockObj = new object();
       }
        /// <summary>
        /// Reads need a size, so this overload always returns null.
        /// </summary>
        public byte[]? Get() {
            return null;
        }
        public byte[]? Get(int dataSize) {
            JitterBufferPacket packet = new JitterBufferPacket();
            packet.data = new byte[dataSize];
            packet.len = packet.data.Length;

            JitterBufferResult result;
            int offset;
            lock (_lockObj) {
                // The requested size travels in packet.len; Tick runs even when the read fails, so
                // an empty read still counts as elapsed time.
                result = _buffer.Get(ref packet, 1, out offset);
                _buffer.Tick();
            }
            if (result != JitterBufferResult.JITTER_BUFFER_OK)
                return null;
            return packet.data;
        }

        public void Put(byte[] frameData) {
            // The counter starts at 1 and is incremented before use, so the first frame gets
            // timestamp 2.
            Interlocked.Increment(ref _timestamp);
            JitterBufferPacket frame = new JitterBufferPacket() {
                data = frameData,
                len = frameData.Length,
                timestamp = _timestamp,
                sequence = 0,
                span = 1
            };
            lock (_lockObj)
                _buffer.Put(frame);
        }

        public void Dispose() {
        }

        #endregion
    }
}
