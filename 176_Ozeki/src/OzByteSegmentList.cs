using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Received byte segments kept in arrival order until a whole PDU can be cut from them.
    /// </summary>
    public class OzByteSegmentList
    {
        public List<byte[]> segments = new List<byte[]>();

        /// <summary>
        /// The segments joined into one array.
        /// </summary>
        public byte[] bytes
        {
            get
            {
                int length = 0;
                foreach (byte[] segment in segments) length += segment.Length;
                byte[] result = new byte[length];
                int offset = 0;
                foreach (byte[] segment in segments)
                {
                    System.Buffer.BlockCopy(segment, 0, result, offset, segment.Length);
                    offset += segment.Length;
                }
                return result;
            }
        }
    }
}
