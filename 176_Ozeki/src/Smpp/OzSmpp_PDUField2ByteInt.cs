/*
 * Reads and writes an unsigned value stored in two bytes, keeping the raw two bytes in
 * OriginalBytes alongside the decoded number.
 */
using System;

namespace Ozeki.Smpp
{
    public class OzSmpp_PDUField2ByteInt : OzSmpp_PDUField
    {
        public uint Value;


        public override byte[] Encode()
        {
            return OzSmpp_PDUField_Parser.EncodeInt(Value, 2);
        }

        public override bool Decode(byte[] pdu, ref int pos, ref string errorMessage)
        {
            // Needs positions pos and pos+1 in range; with a 10-byte pdu, pos 8 passes and pos 9
            // fails.
            if (pos + 1 >= pdu.Length)
            {
                errorMessage = "Cannot decode 2 byte int value in " + this.GetType().Name;
                return false;
            }

            byte[] intBytes = new byte[2];

            Buffer.BlockCopy(pdu, pos, intBytes, 0, 2);
            pos = pos + 2;

            // The raw copy is taken before DecodeUInt16, which reverses its argument in place on
            // little-endian hosts.
            OriginalBytes = new byte[2];
            Buffer.BlockCopy(intBytes, 0, OriginalBytes, 0, 2);

            this.Value = OzSmpp_PDUField_Parser.DecodeUInt16(intBytes);

            return true;
        }


        public override string ToString()
        {
            var ret = CyneTraStrings.ToHexString(Encode()) + " - " + Value.ToString();

            string name = GetDescription();
            if (String.IsNullOrEmpty(name))
                return ret;

            return ret + " (" + name + ") \n";
        }
    }
}
