using Ozeki.Common;
using System.IO;

namespace Ozeki.Media {
    class MediaBufferWrapper : IMediaBuffer {
        private MemoryStream _tempStream;
        private int _dataSize;
        private object _sync;
        private IMediaBuffer _buffer;

        public int BufferSize {
            get {
                return _dataSize;
            }

            set {
                _dataSize = value;
            }
        }

        /// <summary>
        /// Default latency 50; the queue variant then holds 50 / 5 = 10 packets.
        /// </summary>
        public MediaBufferWrapper(int dataSize, bool useJitterBuffer) : this(dataSize, 50, useJitterBuffer){ }
        public MediaBufferWrapper(int dataSize, int maxLatency, bool useJitterBuffer) {
            _dataSize = dataSize;
            _tempStream = new MemoryStream();
            _sync = new object();
            if (useJitterBuffer)
                _buffer = new MediaJitterBuffer(1, 2, maxLatency);
            else
                _buffer = new QueuedMediaBuffer(maxLatency / 5);
        }
        public  void Put(byte[] data) {
            lock (_sync) {
                // A chunk of exactly one frame is passed on directly when no bytes are pending.
                if (data.Length == _dataSize && _tempStream.Length == 0) {
                    _buffer.Put(data);
                    return;
                }
                _tempStream.Write(data, 0, data.Length);
                int frameSizeInBytes = _dataSize;
                // With no frame size set, each chunk's own length is the frame size.
                if (frameSizeInBytes == 0) {
                    frameSizeInBytes = data.Length;
                }
                // Frames are split out once at least one whole frame is pending; the bytes of an
                // incomplete frame are kept.
                // With 160-byte frames, chunks of 100 and 220 give 320 bytes and two frames.
                if (_tempStream.Length < frameSizeInBytes) {
                    return;
                }
                _tempStream.Position = 0;
                byte[] remainder = new byte[0];
                while (true) {
                    byte[] buffer = new byte[frameSizeInBytes];
                    int read = _tempStream.Read(buffer, 0, frameSizeInBytes);
                    if (read != frameSizeInBytes) {
                        remainder = new byte[read];
                        System.Array.Copy(buffer, remainder, read);
                        break;
                    }
                    _buffer.Put(buffer);
                }
                // The stream is replaced, keeping the bytes of any incomplete frame.
                _tempStream.Dispose();
                _tempStream = new MemoryStream();
                _tempStream.Write(remainder, 0, remainder.Length);
            }
        }
        public byte[] Get() {
            lock (_sync) {
                return _buffer.Get(_dataSize);
            }
        }
        public byte[]? Get(int dataSize) {
            lock (_sync) {
                // Requests for any other size get null.
                if (dataSize != _dataSize)
                    return null;
                return _buffer.Get(_dataSize);
            }
        }
        public void Dispose() {
            if (_tempStream != null)
                _tempStream.Dispose();
        }
    }
}
