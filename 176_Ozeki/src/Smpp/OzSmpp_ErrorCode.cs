/*
 * Holds a one-byte network error code for failed delivery; the value is stored as given, without a
 * range check.
 */
namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("Error code")]
    public class OzSmpp_ErrorCode : OzSmpp_PDUField1Byte
    {
        public OzSmpp_ErrorCode(byte value) { Value = value; }
        public OzSmpp_ErrorCode() { }

        public override string GetDescription() {
            return "Where appropriate this holds a network error code defining the reason for failure of message delivery. The range of values returned depends on the underlying telecommunications network.";
        }
    }
}
