/*
 * Decodes and encodes one tag-length-value entry: a type field, a two-byte length, then that many
 * value bytes. Decode picks a typed value wrapper by tag, falling back to a plain field holding
 * the raw bytes, and Encode recomputes the length from the value so the two agree.
 */
using System;

namespace Ozeki.Smpp
{
    public class OzSmpp_PDUFieldTLV : OzSmpp_PDUField
    {
        public OzSmpp_PDUFieldTlvType TlvType;
        public OzSmpp_PDUField2ByteInt TlvLength;
        public OzSmpp_PDUField TlvValue;

        public OzSmpp_PDUFieldTLV() : base()
        {
            TlvType = new OzSmpp_PDUFieldTlvType();
            TlvLength = new OzSmpp_PDUField2ByteInt();
            TlvValue = new OzSmpp_PDUField();
        }


        public override bool Decode(byte[] pdu, ref int pos, ref string errMsg)
        {
            if (!TlvType.Decode(pdu, ref pos, ref errMsg)) { return false; }
            if (!TlvLength.Decode(pdu, ref pos, ref errMsg)) { return false; }
            // The length comes straight from the wire, so it is checked against the remaining
            // bytes before copying.
            byte[] tlvValue = new byte[TlvLength.Value];

            if (tlvValue.Length + pos > pdu.Length)
            {
                errMsg = "The PDU does not have enough bytes to decode this TLV. The TLV length parameter suggestes more bytes. " + CyneTraStrings.ToHexString(pdu);
                return false;
            }
            
            Buffer.BlockCopy(pdu, pos, tlvValue, 0, tlvValue.Length);
            pos = pos + tlvValue.Length;

            // Only the interface-version tag gets a dedicated class; every other tag, message
            // payload included, keeps its raw bytes.
            switch(TlvType.EValue)
            {
                case OzSmpp_PDUFieldTlvType.TypeName.ScInterfaceVersion:
                    TlvValue = new TLV_sc_interface_version(tlvValue);
                    break;

                case OzSmpp_PDUFieldTlvType.TypeName.MessagePayload:
                    TlvValue = new OzSmpp_PDUField(tlvValue);
                    break;
                
                default:
                    TlvValue = new OzSmpp_PDUField(tlvValue);
                    break;
            }
            
            return true;
        }

        public override byte[] Encode()
        {
            // Refreshing the length keeps it equal to the value's encoded size; a 3-byte value
            // writes length 3.
            TlvLength.Value = (uint)TlvValue.Bytes.Length;

            byte[] tlvBytes = new byte[TlvType.Bytes.Length + TlvLength.Bytes.Length + TlvValue.Bytes.Length];
            Buffer.BlockCopy(TlvType.Bytes, 0, tlvBytes, 0, TlvType.Bytes.Length);
            // The fixed offsets 2 and 4 rely on the type and the length each encoding to two
            // bytes.
            Buffer.BlockCopy(TlvLength.Bytes, 0, tlvBytes, 2, TlvLength.Bytes.Length);
            Buffer.BlockCopy(TlvValue.Bytes, 0, tlvBytes, 4, TlvValue.Bytes.Length);

            return tlvBytes;
        }

        public override string ToString()
        {
            return CyneTraStrings.ToHexString(Encode()) + " - Type: " + TlvType.ToString() + ", Length: " + TlvLength.ToString() + ", Value: " + TlvValue.ToString() + " (" + TlvType.GetDescription() + ") \n";
        }
    }

}
