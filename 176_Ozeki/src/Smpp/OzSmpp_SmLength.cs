/*
 * Holds the one-byte sm_length, 0–255. ToMsgA passes its bytes to a TP-UDL object.
 */
namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("Sm length")]
    public class OzSmpp_SmLength : OzSmpp_PDUField1Byte
    {
        public OzSmpp_SmLength() { }

        public override string GetDescription() {
            return "Length in octets of the short_message user data";
        }

        public override OzMsgA ToMsgA() {
            return new OzSMSA_TP_UDL { Bytes = Bytes };
        }
    }
}
