/*
 * Builds the header text of an MM4 delivery report response for a received delivery report
 * request, echoing that request's transaction and message IDs with status OK.
 */
using System;
using System.Text;

namespace dorlaNex
{
	/// <summary>
	/// Reply that acknowledges a delivery report.
	/// </summary>
	public class ElreZo_DeliveryReportRes : ElreZo_Message
	{
		public const String MessageType = "MM4_delivery_report.RES";

		public ElreZo_DeliveryReportRes()
		{
			// Each instance gets a new GUID as its own message ID; GetRequest writes the request's
			// ID instead.
			MessageId = Guid.NewGuid().ToString();
		}

		public String GetRequest(ElreZo_DeliveryReportReq request)
		{
			StringBuilder response = new StringBuilder();

			response.AppendFormatLine("X-Mms-3GPP-MMS-Version: {0}", MmsVersion);
			response.AppendFormatLine("X-Mms-Message-Type: {0}", MessageType);
			response.AppendFormatLine("X-Mms-Transaction-ID: \"{0}\"", request.TransactionId);
			response.AppendFormatLine("X-Mms-Message-ID: \"{0}\"", request.MessageId);
			response.AppendFormatLine("X-Mms-Request-Status-Code: OK");

			return response.ToString();
		}
	}
}
