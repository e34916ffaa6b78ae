/*
 * Reads fields out of a received buffer while advancing a shared index, so callers chain the calls
 * in wire order.
 */
using System;
using System.Text;

namespace vallaDex.Protocol.Helpers
{
    public static class Decoder
    {
        public static byte Null = 0x00;
        public static uint NotUsed = 0xFFFFFFFF;

        public static byte GetByte(byte[] buffer, ref int index)
        {
            return buffer[index++];
        }

        public static uint GetUint(byte[] buffer, ref int index)
        {
            // Uses host byte order, matching Encoder.GetBytes(uint); BitConverter throws if fewer
            // than four bytes remain.
            var result = BitConverter.ToUInt32(buffer, index);
            index += 4;

            return result;
        }

        public static string GetOctetString(byte[] buffer, ref int index)
        {
            var end = FindNextNullCharacter(buffer, index);

            // With no terminator left, one byte is skipped and an empty string is returned,
            // leaving the rest unread.
            if (end == -1)
            {
                index++;
                return "";
            }

            // For 'a','b',0 starting at index 5, end is 7 and length is 2, so the result is ab and
            // index becomes 8.
            var length = end - index;

            var buff = new byte[length];
            Array.Copy(buffer, index, buff, 0, length);

            index = end + 1;
            return Encoding.ASCII.GetString(buff);
        }

        static int FindNextNullCharacter(byte[] buffer, int index)
        {
            for (var i = index; i < buffer.Length; i++)
            {
                if (buffer[i] == Null)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
