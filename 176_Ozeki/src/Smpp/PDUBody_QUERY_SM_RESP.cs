/*
 * Body of a query_sm response with four fields in this order: message id, final date, message
 * state and error code. The string constructor runs the default setup before setting the message
 * id.
 */
namespace Ozeki.Smpp
{
	public class PDUBody_QUERY_SM_RESP : OzSmpp_PDUSegment
	{
		public OzSmpp_MessageId MessageId { get; set; }
		public OzSmpp_FinalDate FinalDate { get; set; }
		public OzSmpp_MessageState MessageState { get; set; }
		public OzSmpp_ErrorCode ErrorCode { get; set; }


		public PDUBody_QUERY_SM_RESP()
		{
			CreateFields();
			AddFields();
		}


		public PDUBody_QUERY_SM_RESP(string messageId)
			: this()
		{
			MessageId.Value = messageId;
		}


		public PDUBody_QUERY_SM_RESP(byte[] bytes)
			: base(bytes)
		{
		}


		public override void CreateFields()
		{
			MessageId = new OzSmpp_MessageId();
			FinalDate = new OzSmpp_FinalDate();
			MessageState = new OzSmpp_MessageState();
			ErrorCode = new OzSmpp_ErrorCode();
		}


		public override void AddFields()
		{
			Fields.Add(MessageId);
			Fields.Add(FinalDate);
			Fields.Add(MessageState);
			Fields.Add(ErrorCode);
		}

		/// <summary>
		/// Only the message id is shown; final date, state and error code are left out of the text.
		/// </summary>
		public override string ToString()
		{
			return "Message ID:" + MessageId;
		}
	}
}
