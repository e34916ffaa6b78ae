/*
 * Data response body: the message ID followed by a TLV collection.
 */
namespace Ozeki.Smpp
{
    /// <summary>
    /// Represents a data sm response body.
    /// </summary>
    public class PDUBody_DATA_SM_RESP : OzSmpp_PDUSegment
    {
        /// <summary>
        /// On DataSmResp EmseClients return the serverside messageId.
        /// </summary>
        public OzSmpp_MessageId MessageId { get; set; }
        public OzSmpp_PDUFieldTLVCollection TLVs { get; set; }

        #region Constructors
        public PDUBody_DATA_SM_RESP()
        {
            CreateFields();
            AddFields();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so MessageId exists before the given ID is
        /// written into it. PDUBody_BROADCAST_SM_RESP does the same steps inline.
        /// </summary>
        public PDUBody_DATA_SM_RESP(string messageId) : this()
        {
            this.MessageId.Value = messageId;
        }

        public PDUBody_DATA_SM_RESP(byte[] bytes) : base(bytes) { }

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
