/*
 * Encodes and decodes an enum field that is one byte wide.
 */
namespace Ozeki.Smpp
{
    public class OzSmpp_PDUFieldEnum1Byte : OzSmpp_PDUFieldEnum
    {
        public override byte[] Encode()
        {
            return OzSmpp_PDUField_Parser.EncodeInt(this.Value, 1);
        }

        public override bool Decode(byte[] pdu, ref int pos, ref string errorMessage)
        {
            // An empty remainder leaves Value untouched and reports the error.
            if (pos >= pdu.Length)
            {
                errorMessage = "Cannot decode 1 byte enum value in " + this.GetType().Name;
                return false;
            }
            
                this.OriginalBytes = new byte[1];
                OriginalBytes[0] = pdu[pos];
                // The byte widens to uint, and the Value setter also maps it to EValue through
                // PossibleValues.
                Value = pdu[pos++];
            
            return true;
        }

        public override string ToString()
        {
            // Unlike the base text, the type name is always appended and no newline follows.
            return CyneTraStrings.ToHexString(Encode()) + " - " + EValue.ToString() + " (" + this.EntityDescription.NiceTypeName + ")";
        }
    }
}
