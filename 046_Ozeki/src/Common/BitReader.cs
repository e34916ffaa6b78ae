using System;
using System.IO;

namespace Ozeki.Common
{
    /// <summary>
    /// Helper class for bit-level operations
    /// </summary>
    public class BitReader
    {
        byte _currentByte;

        Stream _stream;

        /// <summary>
        /// 8 means no byte is buffered, so the first ReadBit pulls a new byte from the stream.
        /// </summary>
        int _bit = 8;

        readonly bool _bigEndian;

        /// <summary>
        /// Creates a BitReader which uses the specified stream
        /// </summary>
        /// <param name="stream">Stream to use</param>
        /// <param name="bigEndian">Set to True if stream is a big-endian byte order</param>
        public BitReader(Stream stream, bool bigEndian = false)
        {
            _stream = stream;
            _bigEndian = bigEndian;
        }

        private int ReadBit()
        {
            if (_bit == 8)
            {
                int content = _stream.ReadByte();
                if (content == -1)
                    return -1;//end of stream
                _bit = 0;
                _currentByte = (byte)content;
            }
            int toReturn;
            // Little-endian mode takes bits from the least significant end first, big-endian from
            // the most significant. Byte 0b10110100 yields 1,0,1,1,0,1,0,0 big-endian and
            // 0,0,1,0,1,1,0,1 otherwise.
            if (!_bigEndian)
                toReturn = (_currentByte & (1 << _bit)) >> _bit;
            else
                toReturn = (_currentByte & (1 << (7 - _bit))) >> (7 - _bit);
            _bit++;
            return toReturn;
        }

        private byte[] ReadBits(int numBits)
        {
            byte[] toReturn;

            if (numBits <= 8) toReturn = new byte[1];
            else if (numBits <= 16) toReturn = new byte[2];
            else if (numBits <= 32) toReturn = new byte[4];
            else if (numBits <= 64) toReturn = new byte[8];
            else throw new ArgumentException("Numbits larger than 32");

            // The first bit read becomes bit numBits-1 of the result, with bytes stored low first;
            // for 12 bits it lands in bit 3 of byte 1. At end of stream the remaining low bits
            // stay zero. numBits 0 returns one zero byte.
            for (int i = numBits - 1; i != -1; i--)
            {
                int toSet = ReadBit();
                if (toSet == -1)
                    break;//end of stream
                toReturn[i / 8] = (byte)(toReturn[i / 8] | (((byte)toSet) << (i % 8)));
            }
            return toReturn;
        }

        /// <summary>
        /// Reads an unsigned integer from the first numBits part of the stream
        /// </summary>
        /// <param name="numBits">Length of the part in bits</param>
        /// <returns>Unsigned integer value</returns>
        public uint ReadUnsignedBits(int numBits)
        {
            var allbits = ReadBits(numBits);
            // More than 32 bits throws here, even though ReadBits accepts up to 64.
            if (numBits <= 8) return allbits[0];
            if (numBits <= 16) return BitConverter.ToUInt16(allbits, 0);
            if (numBits <= 32) return BitConverter.ToUInt32(allbits, 0);
            throw new ArgumentException("Numbits larger than 32");
        }

        /// <summary>
        /// Reads a long number from the first numBits part of the stream
        /// </summary>
        /// <param name="numBits">Length of the part in bits</param>
        /// <returns>Long integer value</returns>
        public long ReadLongBits(int numBits)
        {
            var allbits = ReadBits(numBits);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(allbits);//no elegant way to manage different endianness :(
            if (numBits <= 8) return allbits[0];
            if (numBits <= 16) return BitConverter.ToUInt16(allbits, 0);
            if (numBits <= 32) return BitConverter.ToUInt32(allbits, 0);
            // 33 to 64 bits are read as signed, so a top bit of 1 gives a negative value.
            if (numBits <= 64) return BitConverter.ToInt64(allbits, 0);
            throw new ArgumentException("Numbits larger than 32");
        }

        /// <summary>
        /// Reads a unsigned golomb number from the next few bits which can be decoded as golomb numbers
        /// </summary>
        /// <returns>Decoded unsigned integer value</returns>
        public uint ReadUnsignedGolomb()
        {
            // Exp-Golomb code: n leading zeros, a 1, then n bits; the value is 2^n - 1 plus those
            // bits. Bits 00111 give n = 2, suffix 3, value 6. A lone 1 gives 0.
            int numLeadingZeroBits = 0;

            // At end of stream ReadBit returns -1, which ends the count just as a 1 would.
            while (ReadBit() == 0)
            {
                numLeadingZeroBits++;
            }

            uint result = 0;

            if (numLeadingZeroBits > 0)
            {
                long val = ReadLongBits(numLeadingZeroBits);
                result = (uint)((1 << numLeadingZeroBits) - 1 + val);
            }

            return result;
        }

        /// <summary>
        /// Reads a signed golomb number from the next few bits which can be decoded as golomb numbers
        /// </summary>
        /// <returns>Decoded signed integer value</returns>
        public int ReadSignedGolomb()
        {
            uint read = ReadUnsignedGolomb();
            // Odd codes map to positive values and even codes to negative ones: 0→0, 1→1, 2→-1,
            // 3→2, 4→-2.
            int sign = ((int)(read & 1) << 1) - 1;
            return (int)((((long)read >> 1) + (read & 1))) * sign;
        }
    }
}
