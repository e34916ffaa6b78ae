using System;
using Ozeki.Common;

namespace Ozeki.Media {
    internal class StreamMediaBuffer : IMediaBuffer{
        CircularBufferStream _stream;
        byte[] _output;
        object _sync;

        public StreamMediaBuffer(int outputSize) {
            _output = new byte[outputSize];
            _sync = new object();
            // Capacity is 20000 bytes.
            _stream = new CircularBufferStream( 20000);
        }

        public void Put(byte[] data) {
            lock (_sync) {
                _stream.Write(data, 0, data.Length);
            }
        }

        public byte[]? Get() {
            lock (_sync) {
                if (!_stream.CanRead)
                    return null;
                var readCount = _stream.Read(_output, 0, _output.Length);
                if (readCount == 0)
                    return null;
                // The same array is returned after a full read and overwritten by the next Get; after a
                // short read, a new array holding only the bytes read is returned.
                if (readCount < _output.Length) {
                    var part = new byte[readCount];
                    Array.Copy(_output, part, readCount);
                    return part;
                }
                return _output;
            }
        }
        public byte[]? Get(int dataSize) {
            lock (_sync) {
                byte[] buffer = new byte[dataSize];
                // ReadExactly throws if the stream runs out before dataSize bytes.
                _stream.ReadExactly(buffer, 0, buffer.Length);
                return buffer;
            }
        }

        public void Dispose() {
            _stream.Dispose();
        }
    }
}
