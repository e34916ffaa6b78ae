/*
 * Password field that inherits all encoding and decoding from its string base class and adds only
 * a description.
 */
namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("Password")]
    public class OzSmpp_Password : OzSmpp_PDUFieldString_IsoDecode_NoTrailingZero
    {
        public OzSmpp_Password() { }
        public OzSmpp_Password(string value) { Value = value; }

        public override string GetDescription() {
            return "The password may be used by the MC for security reasons to authenticate the ESME requesting to bind.";
        }
    }
}
