/*
 * Holds a per-address submit_multi status as a four-byte integer field; the byte constructor
 * widens its argument.
 */
namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("Error status code")]
    public class OzSmpp_ErrorStatusCode : OzSmpp_PDUField4ByteInt
    {
        public OzSmpp_ErrorStatusCode(byte value) { Value = value; }
        public OzSmpp_ErrorStatusCode() { }

        public override string GetDescription() {
            return "Indicates the success or failure of the submit_multi request to this SME address";
        }
    }
}
