/*
 * Reads and writes an unsigned value stored as four big-endian bytes, keeping the raw bytes in
 * OriginalBytes alongside the number.
 */
using System;

namespace Ozeki.Smpp
{
    public class OzSmpp_PDUField4ByteInt : OzSmpp_PDUField
    {
        public uint Value;

        public override byte[] Encode()
        {
            return OzSmpp_PDUField_Parser.EncodeInt(Value, 4);
        }

        public override bool Decode(byte[] pdu, ref int pos, ref string errorMessage)
        {
            // Requires four bytes from pos onward: a 12-byte pdu accepts pos 8 and rejects pos 9.
            if (pos + 3 >= pdu.Length)
            {
                errorMessage = "Cannot decode 4 byte int value in " + this.GetType().Name;
                return false;
            }

            var intBytes = new byte[4];

            Buffer.BlockCopy(pdu, pos, intBytes, 0, 4);
            pos = pos + 4;

            // Copied before the reversal below so OriginalBytes keeps wire order.
            OriginalBytes = new byte[4];
            Buffer.BlockCopy(intBytes, 0, OriginalBytes, 0, 4);

            if(BitConverter.IsLittleEndian)
            {
                Array.Reverse(intBytes);
            }

            this.Value = BitConverter.ToUInt32(intBytes, 0);

            return true;
        }

        public override string ToString()
        {
            var ret = CyneTraStrings.ToHexString(Encode()) + " - " + Value.ToString();

            var description = this.GetDescription();

            // The generic ManagedItem description is left out of the text, as is an empty one.
            if (String.IsNullOrEmpty(description) || description == "ManagedItem")
                return ret;

            return ret + " (" + description + ") \n";
        }
    }
}
