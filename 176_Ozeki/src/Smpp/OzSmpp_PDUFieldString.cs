/*
 * Reads and writes an ISO-8859-1 text field that either ends at a zero byte or runs to the end of
 * the buffer, depending on TrailingZero.
 */
using System;

namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("Octet string")]
    public class OzSmpp_PDUFieldString : OzSmpp_PDUField
    {
        public String Value;

        protected bool TrailingZero = false;

        public OzSmpp_PDUFieldString() : base()
        {
            // Both constructors turn the terminator on; the run-to-end form applies only when
            // TrailingZero is changed afterwards.
            TrailingZero = true;
        }

        public OzSmpp_PDUFieldString(String val) : this()
        {
            Value = val;
            TrailingZero = true;
        }

        public override byte[] Bytes
        {
            get { return Encode(); }
            set { DecodeBytes(value); }
        }

        public override byte[] Encode()
        {
            return OzSmpp_PDUField_Parser.EncodeString(Value, TrailingZero);
        }

        public override void DecodeBytes(byte[] bytesOfField)
        {
            Value = OzSmpp_PDUField_Parser.DecodeString(bytesOfField);
        }

        public override bool Decode(byte[] pdu, ref int pos, ref string errorMessage)
        {
            var endOfStringPos = pos;

            if (TrailingZero)
            {

                // The scan stops just past the first zero byte, so endOfStringPos points one after
                // the terminator.
                while (endOfStringPos < pdu.Length)
                {
                    if (pdu[endOfStringPos++] == 0) { break; }
                }


                // Fails when pos is already at or beyond the end, or when no zero byte was found
                // before the buffer ran out.
                if (endOfStringPos <= pos || pdu[endOfStringPos - 1] != 0)
                {
                    errorMessage = "Invalid string parameter in pdu '" + CyneTraStrings.ToHexString(pdu) + "' for type " + this.GetType().Name;
                    return false;
                }
            }
            else
                endOfStringPos = pdu.Length;

            // Example: bytes 'A', 'B', 0 starting at pos 5 give endOfStringPos 8, a 2-byte text,
            // and pos advanced to 8, past the terminator.
            byte[] stringBytes = new byte[(endOfStringPos - pos) - CyneTraStrings.BoolToInt(TrailingZero)];

            var len = stringBytes.Length;

            Buffer.BlockCopy(pdu, pos, stringBytes, 0, len);

            pos = pos + (stringBytes.Length + CyneTraStrings.BoolToInt(TrailingZero));

            // Keeps the raw bytes in OriginalBytes and fills Value through DecodeBytes.
            OriginalBytes = stringBytes;
            DecodeBytes(stringBytes);

            return true;
        }

        String FieldName()
        {
            return EntityDescription.NiceTypeName;
        }

        public override string ToString()
        {
            return CyneTraStrings.ToHexString(Encode()) + " - '" + Value + "' (" + FieldName() + ") \r\n";
        }
    }
}
