using System.IO;

namespace Ozeki
{
    /// <summary>
    /// A resource read from a stream (a file or a buffer). The stream is read once, on first use,
    /// and closed.
    /// </summary>
    public class OzEmbeddedResourceStream : OzEmbeddedResource
    {
        private Stream _stream;
        private byte[] _bytes;
        private readonly object _sync = new object();

        public OzEmbeddedResourceStream(string name, Stream stream)
        {
            Name = name;
            _stream = stream;
        }

        public override void Dispose()
        {
            lock (_sync)
            {
                _stream?.Dispose();
                _stream = null;
            }
        }

        public override byte[] GetRawBytes()
        {
            lock (_sync)
            {
                if (_bytes != null || _stream == null) return _bytes;
                using (_stream)
                using (var ms = new MemoryStream())
                {
                    _stream.CopyTo(ms);
                    _bytes = ms.ToArray();
                }
                _stream = null;
                IsCompressed = _bytes.Length > 2 && _bytes[0] == 0x1f && _bytes[1] == 0x8b;
                return _bytes;
            }
        }
    }
}
