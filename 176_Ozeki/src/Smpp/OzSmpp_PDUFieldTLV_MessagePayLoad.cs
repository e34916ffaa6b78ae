/*
 * Builds a TLV tagged MessagePayload; the byte-array constructor assigns the given array to the
 * value's Bytes, and the parameterless constructor sets only the tag.
 */
namespace Ozeki.Smpp
{
    public class OzSmpp_PDUFieldTLV_MessagePayLoad : OzSmpp_PDUFieldTLV
    {
        public OzSmpp_PDUFieldTLV_MessagePayLoad()
        {
            TlvType.EValue = OzSmpp_PDUFieldTlvType.TypeName.MessagePayload;
        }

        public OzSmpp_PDUFieldTLV_MessagePayLoad(byte[] smbytes)
        {
            TlvType.EValue = OzSmpp_PDUFieldTlvType.TypeName.MessagePayload;
            TlvValue.Bytes = smbytes;
        }
    }
}
