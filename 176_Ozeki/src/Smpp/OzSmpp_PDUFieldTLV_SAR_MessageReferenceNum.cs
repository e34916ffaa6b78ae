/*
 * Builds a TLV tagged SarMsgRefNum whose value is the two bytes of a ushort reference number.
 */
using System;

namespace Ozeki.Smpp
{
    public class OzSmpp_PDUFieldTLV_SAR_MessageReferenceNum : OzSmpp_PDUFieldTLV
    {
        public OzSmpp_PDUFieldTLV_SAR_MessageReferenceNum()
        {
            TlvType.EValue = OzSmpp_PDUFieldTlvType.TypeName.SarMsgRefNum;
        }

        public OzSmpp_PDUFieldTLV_SAR_MessageReferenceNum(ushort refNum)
        {
            TlvType.EValue = OzSmpp_PDUFieldTlvType.TypeName.SarMsgRefNum;
            // BitConverter uses the machine's byte order, so on a little-endian host 0x1234
            // becomes 34 12.
            TlvValue.Bytes = BitConverter.GetBytes(refNum);
        }
    }
}
