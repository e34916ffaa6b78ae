/*
 * Holds a single-byte field value. Decode reads one byte, advances the position and routes it
 * through the Bytes setter, which lands in DecodeBytes and sets both OriginalBytes and Value;
 * Encode returns a fresh one-byte array built from Value.
 */
using System;

namespace Ozeki.Smpp
{
    public class OzSmpp_PDUField1Byte : OzSmpp_PDUField
    {
        private byte _value;
        public byte Value
        {
            get { return _value; }
            // Any assignment, including one made while decoding, marks the field as Encoded.
            set { Encoded = true; _value = value; }
        }

        protected bool Encoded = false;
        

        public override byte[] Encode()
        {
            return new byte[1] { Value };
        }

        public override bool Decode(byte[] pdu, ref int pos, ref string errorMessage)
        {
            if (pos >= pdu.Length)
            {
                errorMessage = "Cannot decode 1 byte value in " + this.GetType().Name;
                return false;
            }

            Bytes = new byte[1] { pdu[pos++] };
            return true;
        }

        public override void DecodeBytes(byte[] bytesOfField)
        {
            OriginalBytes = bytesOfField;
            Value = bytesOfField[0];
        }

        public override string ToString()
        {
            var ret = CyneTraStrings.ToHexString(Encode()) + " - " + Value.ToString();

            if (String.IsNullOrEmpty(this.GetDescription()))
                return ret;

            return ret + " (" + this.EntityDescription.NiceTypeName + ") \r\n";
        }
    }
}
