/*
 * Builds the answer to a read-reply report request. The constructor takes a fresh GUID as the
 * message id, and CreateRequest writes four header lines with an OK status code.
 */
using System;
using System.Text;

namespace dorlaNex
{
	public class ElreZo_ReadReplyReportRes : ElreZo_Message
	{
		#region static

		public new const String MessageType = "MM4_read_reply_report.RES";

		#endregion

		public ElreZo_ReadReplyReportRes()
		{
			MessageId = Guid.NewGuid().ToString();
		}

		public String GetRequest(ElreZo_ReadReplyReportReq request)
		{
			return CreateRequest(request).ToString();
		}

		public StringBuilder CreateRequest(ElreZo_ReadReplyReportReq request)
		{
			StringBuilder request2 = new StringBuilder();

			request2.AppendFormatLine("X-Mms-3GPP-MMS-Version: {0}", MmsVersion);
			request2.AppendFormatLine("X-Mms-Message-Type: {0}", MessageType);
			// The request's transaction id is echoed back inside quotes.
			request2.AppendFormatLine("X-Mms-Transaction-ID: \"{0}\"", request.TransactionId);
			request2.AppendFormatLine("X-Mms-Request-Status-Code: OK");

			return request2;
		}
	}
}
