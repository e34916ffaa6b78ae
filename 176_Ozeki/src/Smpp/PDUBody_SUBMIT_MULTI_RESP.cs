/*
 * Body of a submit_multi response with three fields in order: MessageId, NoUnsuccess and
 * UnsuccessSme. The string constructor runs the default setup and then sets the message id.
 */
namespace Ozeki.Smpp
{
	public class PDUBody_SUBMIT_MULTI_RESP : OzSmpp_PDUSegment
	{
		public OzSmpp_MessageId MessageId { get; set; }
		public OzSmpp_NoUnsuccess NoUnsuccess { get; set; }
		public OzSmpp_UnSuccessSme UnsuccessSme { get; set; }


		public PDUBody_SUBMIT_MULTI_RESP()
		{
			CreateFields();
			AddFields();
		}


		public PDUBody_SUBMIT_MULTI_RESP(string messageId)
			: this()
		{
			MessageId.Value = messageId;
		}


		public PDUBody_SUBMIT_MULTI_RESP(byte[] bytes)
			: base(bytes)
		{
		}


		public override void CreateFields()
		{
			MessageId = new OzSmpp_MessageId();
			NoUnsuccess = new OzSmpp_NoUnsuccess();
			UnsuccessSme = new OzSmpp_UnSuccessSme();
		}


		public override void AddFields()
		{
			Fields.Add(MessageId);
			Fields.Add(NoUnsuccess);
			Fields.Add(UnsuccessSme);
		}

		/// <summary>
		/// Only the message id appears in the text; the other two fields are omitted.
		/// </summary>
		public override string ToString()
		{
			return "Message ID:" + MessageId;
		}
	}
}
