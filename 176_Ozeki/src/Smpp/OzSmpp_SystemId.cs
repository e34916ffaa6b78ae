/*
 * System id field that inherits all encoding and decoding from its string base class and adds only
 * a description.
 */
namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("System id")]
    public class OzSmpp_SystemId : OzSmpp_PDUFieldString_IsoDecode_NoTrailingZero
    {
        public OzSmpp_SystemId() { }
        public OzSmpp_SystemId(string value) { Value = value; }

        public override string GetDescription() {
            return "Identifies the ESME system requesting to bind as a receiver with the MC.";
        }
    }
}
