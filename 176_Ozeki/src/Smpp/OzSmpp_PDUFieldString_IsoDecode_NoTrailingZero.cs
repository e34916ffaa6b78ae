/*
 * After the base string decoding succeeds, the value is replaced by the field's OriginalBytes read
 * as ISO-8859-1, so each byte becomes exactly one character.
 */
using System.Text;

namespace Ozeki.Smpp
{
    public class OzSmpp_PDUFieldString_IsoDecode_NoTrailingZero : OzSmpp_PDUFieldString
    {
        public override bool Decode(byte[] pdu, ref int pos, ref string errorMessage)
        {
            if (!base.Decode(pdu, ref pos, ref errorMessage))
            {
                return false;
            }
            this.Value = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(OriginalBytes);
            return true;
        }
    }
}
