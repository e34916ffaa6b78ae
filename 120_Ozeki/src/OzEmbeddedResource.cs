using System;
using System.IO;
using System.IO.Compression;

namespace Ozeki
{
    /// <summary>
    /// A named resource (a file the web GUI serves, an icon, a template) taken from an assembly, a
    /// directory or a cache. The raw bytes may be gzip compressed; Decompress gives the content.
    /// </summary>
    public abstract class OzEmbeddedResource : IDisposable
    {
        public string Name { get; protected set; }

        public DateTime LastWriteTime { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Whether the raw bytes are gzip compressed.
        /// </summary>
        public bool IsCompressed { get; protected set; }

        /// <summary>
        /// The bytes as stored, compressed or not.
        /// </summary>
        public abstract byte[] GetRawBytes();

        /// <summary>
        /// The content, uncompressed.
        /// </summary>
        public byte[] Decompress()
        {
            byte[] raw = GetRawBytes();
            if (!IsCompressed || raw == null) return raw;

            using (var input = new MemoryStream(raw))
            using (var gzip = new GZipStream(input, CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                gzip.CopyTo(output);
                return output.ToArray();
            }
        }

        /// <summary>
        /// The content as a readable stream.
        /// </summary>
        public virtual Stream GetStream()
        {
            return new MemoryStream(Decompress() ?? new byte[0], false);
        }

        /// <summary>
        /// Lower-case extension of a resource name or request path with its dot, e.g. ".css"; a
        /// query string is ignored.
        /// </summary>
        public static string GetExtension(string path)
        {
            if (string.IsNullOrEmpty(path)) return string.Empty;
            int q = path.IndexOfAny(new[] { '?', '#' });
            if (q >= 0) path = path.Substring(0, q);
            return Path.GetExtension(path).ToLowerInvariant();
        }

        /// <summary>
        /// Frees what the resource holds (e.g. an open file).
        /// </summary>
        public virtual void Dispose()
        {
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
