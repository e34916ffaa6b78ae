/*
 * Encodes and decodes an enum field two bytes wide, read in big-endian order.
 */
using System;

namespace Ozeki.Smpp
{
    public class OzSmpp_PDUFieldEnum2Bytes : OzSmpp_PDUFieldEnum
    {
        public override byte[] Encode()
        {
            return OzSmpp_PDUField_Parser.EncodeInt(this.Value, 2);
        }

        public override bool Decode(byte[] pdu, ref int pos, ref string errorMessage)
        {
            // Needs two bytes from pos; pos and the field stay unchanged when they are missing.
            if (pos + 1 >= pdu.Length)
            {
                errorMessage = "Cannot decode 2 byte enum value in " + this.GetType().Name;
                return false;
            }

            var uintBytes = new byte[2];

            Buffer.BlockCopy(pdu, pos, uintBytes, 0, 2);
            pos = pos + 2;

            // The raw bytes are saved before DecodeUInt16 reverses its array in place.
            this.OriginalBytes = new byte[2];
            this.OriginalBytes[0] = uintBytes[0];
            this.OriginalBytes[1] = uintBytes[1];

            this.Value = OzSmpp_PDUField_Parser.DecodeUInt16(uintBytes);

            return true;
        }
    }
}
