/*
 * Builds a one-byte TLV tagged SarSegmentSeqnum, giving a segment's position in the sequence.
 */
namespace Ozeki.Smpp
{
    public class OzSmpp_PDUFieldTLV_SARSegmentSeqNum : OzSmpp_PDUFieldTLV
    {
        public OzSmpp_PDUFieldTLV_SARSegmentSeqNum()
        {
            TlvType.EValue = OzSmpp_PDUFieldTlvType.TypeName.SarSegmentSeqnum;
        }

        public OzSmpp_PDUFieldTLV_SARSegmentSeqNum(int num)
        {
            TlvType.EValue = OzSmpp_PDUFieldTlvType.TypeName.SarSegmentSeqnum;
            // The cast keeps only the low byte, so num 1 gives 0x01 and num 257 also gives 0x01.
            TlvValue.Bytes = new[] {(byte) num};
        }
    }
}
