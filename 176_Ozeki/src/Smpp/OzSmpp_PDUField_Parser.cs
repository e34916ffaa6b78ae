/*
 * Static helpers that turn strings, integers and enums into wire bytes and back. Strings use
 * ISO-8859-1 with an optional zero terminator, and the 16- and 32-bit decoders read big-endian
 * bytes on any host by reversing them on little-endian machines.
 */
using System;
using System.Text;

namespace Ozeki.Smpp
{
    /// <summary>
    /// Parser class for SMPP PDUs
    /// </summary>
    public static class OzSmpp_PDUField_Parser
    {
        public static byte[] EncodeString(string stringToEncode, bool appendTailZero = true)
        {
            // Null, empty and the literal text NULL all encode as no content: a single zero byte
            // with the terminator, or an empty array without it.
            if (String.IsNullOrEmpty(stringToEncode) || stringToEncode.Equals("NULL"))
            {
                return (appendTailZero) ? new byte[1] : new byte[0];
            }
             
            
            byte[] stringBytes = Encoding.GetEncoding("iso-8859-1").GetBytes(stringToEncode);

            if (!appendTailZero)
            {
                return stringBytes;
            }

            // The extra last byte stays zero from array creation and serves as the terminator, so
            // 'AB' becomes 41 42 00.
            byte[] retBytes = new byte[stringBytes.Length + 1];

            Buffer.BlockCopy(stringBytes, 0, retBytes, 0, stringBytes.Length);

            return retBytes;
        }

        public static byte[] EncodeInt(UInt32 intToEncode, int length = 2)
        {
            return CyneTraStrings.GetBytes(intToEncode, length);
        }

        public static byte[] EncodeEnum(Enum enumToEncode, int length = 2)
        {
            // ChangeType with the enum's own type code yields its underlying number;
            // Convert.ToUInt32 then throws OverflowException for a negative one.
            var en = Convert.ChangeType(enumToEncode, enumToEncode.GetTypeCode());

            if (en == null)
            {
                return new byte[1];
            }

            return EncodeInt(Convert.ToUInt32(en), length);
        }


        /// <summary>
        /// Gets bytes from pdu from correct position and increments position.
        /// </summary>
        public static byte[] getBytesFromPDU(byte[] pdu, ref int decodingPosition, int numBytes)
        {
            byte[] returnBytes;

            returnBytes = new byte[numBytes];

            // On overrun the method logs, returns a zero-filled array of numBytes and leaves the
            // position unchanged.
            if (decodingPosition + numBytes > pdu.Length)
            {
                OzLogger.Log(OzFeatureSMS.Instance.LogSource, LogLevel.Error, "Trying to get " + numBytes + " from PDU at positoin " + decodingPosition);
                return returnBytes;
            }
               
            Buffer.BlockCopy(pdu, decodingPosition, returnBytes, 0, numBytes);
            decodingPosition = decodingPosition + numBytes;

            return returnBytes;
        }

        public static String DecodeString(byte[] bytes)
        {
            if (bytes.Length == 0)
                return "";

            // Only one trailing zero is removed; bytes 41 00 decode to 'A'.
            if (bytes[bytes.Length - 1] != 0)
                return Encoding.GetEncoding("iso-8859-1").GetString(bytes);
            else
            {
                byte[] bytesNoTrailingZero = new byte[bytes.Length - 1];
                Buffer.BlockCopy(bytes, 0, bytesNoTrailingZero, 0, bytes.Length - 1);
                return Encoding.GetEncoding("iso-8859-1").GetString(bytesNoTrailingZero);
            }
        }

        public static UInt32 DecodeUInt16(byte[] bytes)
        {
            // Check for endiannes
            if (BitConverter.IsLittleEndian)
            {
                // Reverses the caller's array in place, so a caller that needs the original order
                // must copy it first. Example: 01 02 reads as 258.
                Array.Reverse(bytes);
            }

            return BitConverter.ToUInt16(bytes, 0);
        }

        public static UInt32 DecodeUInt32(byte[] bytes)
        {
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            return BitConverter.ToUInt32(bytes, 0);
        }
    }
}
