/*
 * Carries the short_message user data as a string without a trailing zero. Decoding needs the
 * sm_length and data_coding values from earlier fields. Decode checks the length against the
 * remaining PDU, copies that many bytes and advances pos. DecodeFromDCS then keeps the raw bytes
 * in OriginalBytes and picks the text conversion from the DCS.
 */
using System;
using System.Text;
namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("Short message")]
    public class OzSmpp_ShortMessage : OzSmpp_PDUFieldString
    {
        public OzSmpp_ShortMessage() {
            TrailingZero = false;
        }

        public OzSmpp_ShortMessage(string value) : this() { Value = value; }

        public override byte[] Encode() {
            return OzSmpp_PDUField_Parser.EncodeString(Value, false);
        }

        public bool Decode(byte[] pdu, ref int pos, ref string errorMessage, int length, int dcs) {
            // Example: pos 10, length 5 and a 14-byte PDU give 15 > 14, so it fails with pos
            // unchanged.
            if (pos + length > pdu.Length) {
                errorMessage = "Invalid 'short_message' parameter. The 'sm_length' parameter is longer than the remaining PDU's size.";
                return false;
            }

            byte[] bytesOfField = new byte[length];
            Buffer.BlockCopy(pdu, pos, bytesOfField, 0, length);
            pos += length;
            DecodeFromDCS(bytesOfField, dcs);
            return true;
        }

        public void DecodeFromDCS(byte[] bytes, int dcs) {
            string vs = string.Empty;

            OriginalBytes = bytes;
            // Only DCS 8 is read as UCS2; 0, 3 and every other value are read as ISO-8859-1, one
            // character per byte.
            switch (dcs) {
                case 0: // GSM 7bit
                    {
                        Value = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(OriginalBytes);
                        break;
                    }
                case 3: // Latin1
                default:
                    {
                        Value = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(OriginalBytes);
                        break;
                    }
                case 8: // unicode
                    {
                        // The bytes are first turned into a string form by CyneTraStrings and then
                        // converted from UCS2.
                        vs = CyneTraStrings.ByteArrayToString(OriginalBytes);
                        Value = CyneTraStrings.Ucs2ToString(vs);
                        break;
                    }
            }
        }

        public override string GetDescription() {
            return "Up to 255 octets of short message user data. The exact physical limit for short_message size may vary according to the underlying network  Note: this field is superceded by the message_payload TLV if specified. Ref. 4.8.4.36 Applications which need to send messages longer than 255 octets should use the message_payload TLV. In this case the sm_length field should be set to zero";
        }
    }
}
