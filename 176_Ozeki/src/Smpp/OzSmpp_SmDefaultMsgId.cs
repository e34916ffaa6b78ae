/*
 * Holds the canned-message id as a string field; ToString adds a label.
 */
namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("SM default message id")]
    public class OzSmpp_SmDefaultMsgId : OzSmpp_PDUFieldString
    {
        public OzSmpp_SmDefaultMsgId() { }
        public OzSmpp_SmDefaultMsgId(string value) { Value = value; }

        public override string GetDescription() {
            return "Indicates the short message to send from a list of predefined ('canned') short messages stored on the MC";
        }
        
        public override string ToString() {
            return "SM default message id: " + Value;
        }
    }
}
