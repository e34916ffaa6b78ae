/*
 * Body of a deliver_sm response holding one message id field. The string constructor builds the
 * field and then sets its Value, and ToString shows it after a label.
 */
namespace Ozeki.Smpp
{
	public class PDUBody_DELIVER_SM_RESP : OzSmpp_PDUSegment
	{
		public OzSmpp_MessageId MessageId { get; set; }


		public PDUBody_DELIVER_SM_RESP()
		{
			CreateFields();
			AddFields();
		}


		public PDUBody_DELIVER_SM_RESP(string messageId)
			: this()
		{
			this.MessageId.Value = messageId;
		}


		public PDUBody_DELIVER_SM_RESP(byte[] bytes)
			: base(bytes)
		{
		}


		public override void CreateFields()
		{
			MessageId = new OzSmpp_MessageId();
		}


		public override void AddFields()
		{
			Fields.Add(MessageId);
		}

		public override string ToString()
		{
			return "Message ID:" + MessageId;
		}
	}
}
