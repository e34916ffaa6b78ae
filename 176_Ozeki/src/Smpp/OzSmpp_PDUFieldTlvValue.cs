/*
 * Holds a TLV value whose byte count comes from Length, which is set in the constructor or
 * directly. Decode copies that many bytes, starting at pos, into OriginalBytes.
 */
using System;

namespace Ozeki.Smpp
{
    public class OzSmpp_PDUFieldTlvValue : OzSmpp_PDUField
    {
        public uint Length;

        public OzSmpp_PDUFieldTlvValue()
        {
        }

        public OzSmpp_PDUFieldTlvValue(uint length)
        {
            this.Length = length;
        }

        public override string GetDescription()
        {
            return "TLV Value defined by the TLV length field.";
        }

        public override bool Decode(byte[] pdu, ref int pos, ref string errorMessage)
        {
            // An int plus a uint is computed as a long, so the sum cannot overflow. For example,
            // with pos 10 and Length 4, pdu.Length must be at least 14.
            if (pdu.Length < pos + Length)
            {
                errorMessage = "Decode function was not overriden for field " + GetType().Name;
                return false;
            }

            this.OriginalBytes = new byte[Length];
            Buffer.BlockCopy(pdu, pos, this.OriginalBytes, 0, (int) Length);
            return true;
        }
    }
}
