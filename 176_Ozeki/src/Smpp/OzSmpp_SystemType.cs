/*
 * System type field that inherits all encoding and decoding from its string base class and adds
 * only a description.
 */
namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("System type")]
    public class OzSmpp_SystemType : OzSmpp_PDUFieldString_IsoDecode_NoTrailingZero
    {
        public OzSmpp_SystemType() { }
        public OzSmpp_SystemType(string value) { Value = value; }

        public override string GetDescription() {
            return "Identifies the type of ESME system requesting to bind as a receiver with the MC.";
        }
    }
}
