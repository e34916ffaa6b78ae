/*
 * A bounded FIFO of byte arrays. When it is full, the whole queue is replaced before the new
 * packet is added, so after an overflow only the newest packet remains; Get returns null when it
 * is empty.
 */
using Ozeki.Media;
using System.Collections.Concurrent;

namespace Ozeki.Media {
    public class QueuedMediaBuffer : IMediaBuffer{
        /// <summary>
        /// Queue for storing the media data.
        /// </summary>
        ConcurrentQueue<byte[]> _queue;
        /// <summary>
        /// Maximum number of packets that can be stored in the buffer.
        /// </summary>
        private int _maxPackets;

        public QueuedMediaBuffer(int maxPackets) {
            _maxPackets = maxPackets;
            _queue = new ConcurrentQueue<byte[]>();
        }

        public void Put(byte[] data) {
            // With maxPackets 10, the eleventh Put discards the first ten, leaving only itself; a
            // limit of zero or less discards on every Put.
            if(_queue.Count >= _maxPackets) {
                _queue = new ConcurrentQueue<byte[]>();
            }

            _queue.Enqueue(data);
        }

        public byte[]? Get() {
            byte[]? buffer;
            var success = _queue.TryDequeue(out buffer);
            return buffer;
        }
        public byte[]? Get(int dataSize) {
            var result = Get();
            if(result == null) {
                return null;
            }
            // A dequeued packet of the wrong length is dropped rather than put back.
            if(result.Length != dataSize) {
                return null;
            }
            return result;
        }
        public void Dispose() {
        }
    }
}
