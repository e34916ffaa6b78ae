using System;
using System.Text;
using quareZo;

namespace dorlaNex
{
	/// <summary>
	/// MM4_forward.REQ that carries an MMS to the carrier: the mail header block, followed by the
	/// multipart body the caller appends, parts separated by Boundary.
	/// </summary>
	public class ElreZo_ForwardReq : ElreZo_Message
	{
		public const String MessageType = "MM4_forward.REQ";

		/// <summary>
		/// Whether the carrier is asked for an MM4_forward.RES; set from the connection settings.
		/// </summary>
		public static Boolean AckRequest { get; set; }

		public static String OriginatorSystem { get; set; }

		public String Boundary { get; private set; }

		private readonly MMSMessage m_message;

		public ElreZo_ForwardReq(MMSMessage message, String messageId)
		{
			m_message = message;
			MessageId = messageId;
			TransactionId = Guid.NewGuid().ToString();
			Boundary = "----=_Part_" + Guid.NewGuid().ToString("N");
		}

		public String GetRequest()
		{
			StringBuilder request = new StringBuilder();
			String from = m_message.hFrom;

			request.AppendFormatLine("X-Mms-3GPP-MMS-Version: {0}", MmsVersion);
			request.AppendFormatLine("X-Mms-Message-Type: {0}", MessageType);
			request.AppendFormatLine("X-Mms-Transaction-ID: \"{0}\"", TransactionId);
			request.AppendFormatLine("X-Mms-Message-ID: \"{0}\"", MessageId);
			if (AckRequest && !String.IsNullOrWhiteSpace(OriginatorSystem))
			{
				request.AppendFormatLine("X-Mms-Ack-Request: Yes");
				request.AppendFormatLine("X-Mms-Originator-System: {0}", OriginatorSystem);
			}
			request.AppendFormatLine("From: {0}/TYPE=PLMN", from);
			foreach (Object to in m_message.hTo)
			{
				request.AppendFormatLine("To: {0}/TYPE=PLMN", to);
			}
			request.AppendFormatLine("Sender: {0}/TYPE=PLMN", from);
			if (!String.IsNullOrEmpty(m_message.subject))
			{
				request.AppendFormatLine("Subject: {0}", m_message.subject);
			}
			request.AppendFormatLine("Date: {0}", GetDateTime(DateTime.Now));
			request.AppendFormatLine("MIME-Version: 1.0");
			request.AppendFormatLine("Content-Type: multipart/related; type=\"application/smil\"; boundary=\"{0}\"", Boundary);
			request.AppendLine();

			return request.ToString();
		}
	}
}
