namespace Ozeki
{
    /// <summary>
    /// Enumerator of note compression.
    /// </summary>
    public enum OzCompression : ushort
    {
        /// <summary>Store data without compression. Fastest.</summary>
        Store = 0x00,

        /// <summary>use the "deflate" algorithm. Slower.</summary>
        Deflate = 0x08
    }
}
