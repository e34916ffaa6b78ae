// Stand-in for the absent media SDK: big-endian reads and writes of packet words.
using System;

namespace Ozeki.Media
{
    public static class Bigendian
    {
        public static uint BigendianToUInt32(byte[] bytes, int offset)
        {
            return (uint)(bytes[offset] << 24 | bytes[offset + 1] << 16 | bytes[offset + 2] << 8 | bytes[offset + 3]);
        }

        public static ushort BigendianToUInt16(byte[] bytes, int offset)
        {
            return (ushort)(bytes[offset] << 8 | bytes[offset + 1]);
        }
    }

    public static class PacketOperations
    {
        /// <summary>The four bytes of a 32-bit word in network order.</summary>
        public static byte[] BigEndianDWord(uint value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        /// <summary>Copies a 4-byte word to the given word index of the target.</summary>
        public static void WordCopy(byte[] word, byte[] target, int wordIndex)
        {
            Array.Copy(word, 0, target, wordIndex * 4, 4);
        }
    }
}
