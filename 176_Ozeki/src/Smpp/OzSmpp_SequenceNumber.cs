/*
 * Holds the PDU sequence number as a four-byte integer field.
 */
using Ozeki;

namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("Sequence number")]
    public class OzSmpp_SequenceNumber : OzSmpp_PDUField4ByteInt
    {
        public OzSmpp_SequenceNumber() { }
        public OzSmpp_SequenceNumber(uint value) { Value = value; }
    }


}
