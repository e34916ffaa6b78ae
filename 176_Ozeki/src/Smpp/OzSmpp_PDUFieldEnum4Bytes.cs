/*
 * Encodes and decodes an enum field four bytes wide, read in big-endian order.
 */
using System;

namespace Ozeki.Smpp
{
    public class OzSmpp_PDUFieldEnum4Bytes : OzSmpp_PDUFieldEnum
    {
        public override byte[] Encode()
        {
            return OzSmpp_PDUField_Parser.EncodeInt(this.Value, 4);
        }

        public override bool Decode(byte[] pdu, ref int pos, ref string errorMessage)
        {
            // Requires four bytes from pos: with a 12-byte pdu, pos 8 is the last accepted start.
            if (pos + 3 >= pdu.Length)
            {
                errorMessage = "Cannot decode 4 byte enum value in " + this.GetType().Name;
                return false;
            }

            var uintBytes = new byte[4];

            Buffer.BlockCopy(pdu, pos, uintBytes, 0, 4);
            pos = pos + 4;

            // Copied before DecodeUInt32 reverses uintBytes in place.
            this.OriginalBytes = new byte[4];
            Buffer.BlockCopy(uintBytes, 0, OriginalBytes, 0, 4);

            this.Value = OzSmpp_PDUField_Parser.DecodeUInt32(uintBytes);

            return true;
        }

    }
}
