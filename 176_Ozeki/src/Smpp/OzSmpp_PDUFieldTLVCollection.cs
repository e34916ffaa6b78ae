using System.Collections.Generic;
using System.Linq;

namespace Ozeki.Smpp
{
    /// <summary>
    /// The FIELD_TYPE.TLV (-TLV) fields have a variable start offset, can span a variable size, and contain
    /// optional fields. The size and the offset may also affect other fields in the PDU.
    /// This is especially important when implementing decoding. In order to decode these in the right way,
    /// you should implement a field class derived from OzSmpp_PDUFieldTLV to handle their interpretations,
    /// and add these classes at a predefined index (their TLV-tag) to the Tlvs collection in this class.
    /// Then implement a decoding method, which will iteratively read out each TLV-field in the pdu stream, until there are no more
    /// bytes left to interpret. This means that a TLV-field must have priority to interpret the whole
    /// pdu stream that it is decoded from, and should normally be implemented last in the decoding
    /// structure of the pdu.
    /// </summary>

    public class OzSmpp_PDUFieldTLVCollection : OzSmpp_PDUField
    {
        /// <summary>
        /// Keyed by tag, so each tag appears at most once per packet.
        /// </summary>
        public Dictionary<OzSmpp_PDUFieldTlvType.TypeName, OzSmpp_PDUFieldTLV> Tlvs;

        public OzSmpp_PDUFieldTLVCollection()
        {
            Tlvs = new Dictionary<OzSmpp_PDUFieldTlvType.TypeName, OzSmpp_PDUFieldTLV>();
        }

        public void AddTLV(OzSmpp_PDUFieldTLV tlv)
        {
            // Throws if a field with the same tag was already added, unlike Decode, where a
            // repeated tag overwrites the earlier one.
            Tlvs.Add(tlv.TlvType.EValue, tlv);
        }

        public bool TryGetTLV(OzSmpp_PDUFieldTlvType.TypeName tlvType, out OzSmpp_PDUFieldTLV tlv)
        {
            if (Tlvs.TryGetValue(tlvType, out var val))
            {
                tlv = val;
                return true;
            }

            tlv = null;
            return false;
        }

        public override bool Decode(byte[] pdu, ref int pos, ref string errMsg)
        {
            // Optional fields run to the end of the packet, so this collection must be decoded
            // last; an empty remainder yields no fields and succeeds.
            while (pos < pdu.Length)
            {
                var start = pos;
                var tlv = new OzSmpp_PDUFieldTLV();
                if (!tlv.Decode(pdu, ref pos, ref errMsg))
                {
                    return false;
                }

                // Guards against a field that reports success without consuming bytes, which would
                // otherwise loop forever at the same position.
                if (pos <= start)
                {
                    errMsg = "TLV field could not be decoded at position " + start;
                    return false;
                }

                // Indexer assignment means the last occurrence of a repeated tag wins.
                Tlvs[tlv.TlvType.EValue] = tlv;
            }

            return true;
        }
    }
}
