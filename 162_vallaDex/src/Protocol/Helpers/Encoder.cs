/*
 * Produces the wire layouts that Decoder reads back.
 */
using System;
using System.Text;

namespace vallaDex.Protocol.Helpers
{
    public static class Encoder
    {
        public static byte Null = 0x00;
        public static uint NotUsed = 0xFFFFFFFF;

        public static byte[] GetBytes(string octetString)
        {
            // Null and empty both become a single zero byte, which decodes back as an empty
            // string.
            return string.IsNullOrEmpty(octetString) ? new byte[1] : Encoding.ASCII.GetBytes(octetString + "\x0");
        }

        public static byte[] GetBytes(uint uInt)
        {
            return BitConverter.GetBytes(uInt);
        }
    }
}
