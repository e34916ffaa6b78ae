/*
 * Holds the one-byte sm_default_msg_id as a Name value; reading EValue re-types the base enum
 * value as Name.
 */
namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("Default msg id")]
    public class OzSmpp_DefaultMsgId : OzSmpp_PDUFieldEnum1Byte
    {
        public enum Name { Unused = 0, AllowedValue = 1, Unknown = 2 }

        public new Name EValue { get { return (Name)base.EValue; } set { base.EValue = value; } }
        public OzSmpp_DefaultMsgId() {
            // Only the parameterless constructor assigns PossibleValues; the byte and Name
            // constructors set the value alone.
            PossibleValues = typeof(Name);
        }
        public OzSmpp_DefaultMsgId(byte value) { Value = value; }
        public OzSmpp_DefaultMsgId(Name name) { EValue = name; }

        public override string GetDescription() {
            return "Indicates the short message to send from a list of pre- defined (‘canned’) short messages stored on the receiving MC.  This field is only applicable if this message is being forwarded to another MC.  Set to NULL. If not known or applicable ";
        }
    }
}
