/*
 * Holds a one-byte message state, set through a uint constructor.
 */
namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("Message state")]
    public class OzSmpp_MessageState : OzSmpp_PDUFieldEnum1Byte
    {
        public OzSmpp_MessageState() { }
        public OzSmpp_MessageState(uint value) { Value = value; }
    }
}
