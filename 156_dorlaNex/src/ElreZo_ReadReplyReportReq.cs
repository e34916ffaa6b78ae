/*
 * Holds an MM4 read-reply report request that is filled header by header. ParseParameter keeps
 * sender, recipient and read status as properties, stores the listed optional headers under their
 * lowercased names and hands the rest to the base class. Main uses NeedAck to decide whether to
 * reply and GetStatusReport for its log entry.
 */
using System;
using System.Linq;

namespace dorlaNex
{
	public class ElreZo_ReadReplyReportReq : ElreZo_Message
	{
		#region static

		public new const String MessageType = "MM4_read_reply_report.REQ";

		#endregion

		public String From
		{
			get;
			set;
		}

		public String To
		{
			get;
			set;
		}

		public String ReadStatus
		{
			get;
			set;
		}

		public ElreZo_ReadReplyReportReq()
		{
		}

		public override void ParseParameter(String key, String value)
		{
			switch (key = key.ToLower())
			{
				case "from":
					From = ParseAddress(value);
					break;
				case "to":
					To = ParseAddress(value);
					break;
				case "x-mms-read-status":
					ReadStatus = value;
					break;
				case "date":
				case "x-mms-ack-request":
				case "x-mms-status-text":
				case "sender":
				case "x-mms-originator-system":
					OptionalParameters.Add(key, value);
					break;
				default:
					base.ParseParameter(key, value);
					break;
			}
		}

		public Boolean NeedAck()
		{
			return OptionalParameters.ContainsKey("x-mms-ack-request") && OptionalParameters["x-mms-ack-request"].ToLower() == "yes";
		}

		public String GetStatusReport()
		{
			String statusReport = String.Empty;
			OptionalParameters.TryGetValue("x-mms-status-text", out statusReport);

			// With status "Read" and no text this gives "Read."; with status text "ok" it gives
			// "Read. Text: ok".
			return String.IsNullOrWhiteSpace(statusReport) ? String.Format("{0}.", ReadStatus) : String.Format("{0}. Text: {1}", ReadStatus, statusReport);
		}
	}
}
