/*
 * Body of a submit_sm response with one plain string field, MessageId, which is rebuilt from the
 * raw body bytes after the base decode.
 */
using System.Text;
using Ozeki.Libs.Rest;

namespace Ozeki.Smpp
{
	public class PDUBody_SUBMIT_SM_RESP : OzSmpp_PDUSegment
	{
		public OzSmpp_PDUFieldString MessageId { get; set; }


		public PDUBody_SUBMIT_SM_RESP()
		{
			CreateFields();
			AddFields();
		}


		public PDUBody_SUBMIT_SM_RESP(string messageID)
		{
			CreateFields();
			AddFields();
			MessageId.Value = messageID;
		}


		public PDUBody_SUBMIT_SM_RESP(byte[] bytes)
			: base(bytes)
		{
		}


		public override void CreateFields()
		{
			MessageId = new OzSmpp_PDUFieldString();
		}


		public override void AddFields()
		{
			Fields.Add(MessageId);
		}


		public override bool Decode(byte[] pdu, ref int pos, ref string errorMessage)
		{
			if (!base.Decode(pdu, ref pos, ref errorMessage))
			{
				return false;
			}
			// Uses the segment's own OriginalBytes, not the field's. ISO-8859-1 maps each byte to
			// one character, and ChopTrailingZero then works on that text.
			MessageId.Value = CyneTraStrings.ChopTrailingZero(UTF8Encoding.GetEncoding("iso-8859-1").GetString(OriginalBytes));
			return true;
		}

		public override string ToString()
		{
			return "Message ID:" + MessageId;
		}
	}
}
