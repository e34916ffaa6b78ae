using System.IO;
using System.IO.Compression;

namespace Ozeki
{
    /// <summary>
    /// A resource held in memory as a byte array.
    /// </summary>
    public class OzEmbeddedResourceByte : OzEmbeddedResource
    {
        private byte[] _bytes;
        private readonly object _sync = new object();

        public OzEmbeddedResourceByte(byte[] bytes, string name, bool isCompressed)
        {
            _bytes = bytes;
            Name = name;
            IsCompressed = isCompressed;
        }

        public override byte[] GetRawBytes()
        {
            return _bytes;
        }

        /// <summary>
        /// Replaces the bytes with their gzip form, so a cached resource takes less memory and can
        /// be sent compressed.
        /// </summary>
        public void CompressIfNotCompressed()
        {
            lock (_sync)
            {
                if (IsCompressed || _bytes == null) return;
                using (var output = new MemoryStream())
                {
                    using (var gzip = new GZipStream(output, CompressionLevel.Optimal, true))
                    {
                        gzip.Write(_bytes, 0, _bytes.Length);
                    }
                    _bytes = output.ToArray();
                }
                IsCompressed = true;
            }
        }
    }
}
