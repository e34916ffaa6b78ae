/*
 * Builds a one-byte TLV tagged SarTotalSegments, giving how many segments make up the message.
 */
namespace Ozeki.Smpp
{
    public class OzSmpp_PDUFieldTLV_SAR_Total_Segments : OzSmpp_PDUFieldTLV
    {
        public OzSmpp_PDUFieldTLV_SAR_Total_Segments()
        {
            TlvType.EValue = OzSmpp_PDUFieldTlvType.TypeName.SarTotalSegments;
        }

        public OzSmpp_PDUFieldTLV_SAR_Total_Segments(int totalSegments)
        {
            TlvType.EValue = OzSmpp_PDUFieldTlvType.TypeName.SarTotalSegments;
            // The cast keeps only the low byte, so totalSegments 3 gives 0x03 while 300 gives
            // 0x2C.
            TlvValue.Bytes = new[] {(byte) totalSegments};
        }
    }
}
