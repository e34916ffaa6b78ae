/*
 * Broadcast response body: a message ID followed by a TLV collection. Both the parameterless and
 * the message-ID constructors create them.
 */
namespace Ozeki.Smpp
{
    public class PDUBody_BROADCAST_SM_RESP : OzSmpp_PDUSegment
    {
        public OzSmpp_MessageId MessageId { get; set; }
        public OzSmpp_PDUFieldTLVCollection TLVs { get; set; }

        #region Constructors

        public PDUBody_BROADCAST_SM_RESP()
        {
            CreateFields();
            AddFields();
        }

        /// <summary>
        /// Does the same as the parameterless constructor, then stores the given ID.
        /// </summary>
        public PDUBody_BROADCAST_SM_RESP(string messageId)
        {
            CreateFields();
            AddFields();

            MessageId.Value = messageId;
        }

        public PDUBody_BROADCAST_SM_RESP(byte[] bytes) : base(bytes) { }
        #endregion

        #region Fields

        public override void CreateFields()
        {
            MessageId = new OzSmpp_MessageId();
            TLVs = new OzSmpp_PDUFieldTLVCollection();
        }

        public override void AddFields()
        {
            Fields.Add(MessageId);
            Fields.Add(TLVs);
        }
        #endregion

        /// <summary>
        /// If MessageId is null, the result is only "Message ID:".
        /// </summary>
        public override string ToString()
        {
            return "Message ID:" + MessageId?.ToString();
        }
    }
}
