/*
 * Holds a message id string, and ToString prefixes it with a label.
 */
namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("Message id")]
    public class OzSmpp_MessageId : OzSmpp_PDUFieldString
    {
        /// <summary>
        /// Chaining to the empty string means a default-built id never starts out null.
        /// </summary>
        public OzSmpp_MessageId() : this(string.Empty) { }
        public OzSmpp_MessageId(string value) { Value = value; }

        public override string GetDescription() {
            return "If using broadcast_sm to replace a message, previously submitted for broadcast, then set message_id to the MC assigned message ID allocated to the original message and returned in the broadcast_sm_resp ";
        }

        public override string ToString() {
            return "Message ID: " + Value;
        }
    }
}
