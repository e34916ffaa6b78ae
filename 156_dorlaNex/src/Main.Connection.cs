/*
 * Runs setup and the inbound side of the MM4 connection. OnInit fills in the description and
 * creates the error reporter and the pending-message table. OnConfigure reads the host, port,
 * acknowledgement and version settings into fields and static properties, then rebuilds the
 * listening client. Each received text is parsed on a new task and dispatched: a forward response
 * settles a pending submission by its transaction id. Delivery and read-reply reports are passed
 * on or logged and, when asked for, answered over a fresh outgoing client that is disposed after
 * sending.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using ozConnectionAPI;
using CyneTra;
using quareZo;
using System.Collections.Generic;
using System.Windows.Forms;

namespace dorlaNex
{
	public partial class Main : OzConnectionEventsImpl
	{
		public const String NewLine = "\r\n";
		/// <summary>
		/// CRLF, a lone dot, CRLF: the SMTP end-of-data sequence.
		/// </summary>
		public const String DataEnd = "\r\n.\r\n";

        #region Fields

        private Form m_configForm;
		private OzMm4Client m_receiver;
		/// <summary>
		/// Holds submissions that are awaiting an MM4_forward.RES, keyed by transaction id; each
		/// entry stores the time it was added and the sms to accept or reject later.
		/// </summary>
		private Dictionary<String, Tuple<DateTime, OzConnectionSMS>> m_pendingMessages;
		private String m_host;
		private Int32 m_port;
		/// <summary>
		/// Static so that static code such as ElreZo_ResponseParser can report through Main.Error;
		/// it stays null until OnInit runs with a server present.
		/// </summary>
		private static OzError m_error;

        #endregion

		internal static OzError Error
		{
			get
			{
				return m_error;
			}
		}

		#region events

		public override Form OnGetConfigformControl()
		{
			// Created on first request and reused afterwards.
			return m_configForm ?? (m_configForm = new DorlaNexConfigForm());
		}

		public override String OnGetConfigFormControlName()
		{
			return "dorlaNex.DorlaNexConfigForm";
		}

		public override void OnInit()
		{
			Description.ServiceProviderConnectionName = "MM4 Connection";
			Description.ServiceProviderConnectionDescription = "The MM4 connection allows you to send MMS messages to MMSC. The messages are submitted over the Internet. The specified protocol is SMTP.";
			Description.ServiceProviderProtocol = "MM4MMS";
			Description.Page = "IP MMS connections (MMS)";
			Description.LicenceName = "MM4";
			Description.Order = 29;

			// Without a server, neither the error reporter nor the pending table is created.
			if (SmsServer != null)
			{
				m_error = new OzError(SmsServer.Logwriter);
				m_pendingMessages = new Dictionary<String, Tuple<DateTime, OzConnectionSMS>>();
			}
        }

		public override void OnConfigure(ozHashtable settings, StringBuilder error)
		{
			OzValueProperties op = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "Host", settings, "", error);
			m_host = op.GetStringParamValue;

			op = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "Port", settings, "", error);
			m_port = op.GetInt32ParamValue;

			op = OzValueValidator.CheckValueOnOffOff(SmsServer.Logwriter, "AckRequest", settings, error);
			ElreZo_ForwardReq.AckRequest = op.GetBoolParamValue;

			op = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "OriginatorSystem", settings, "", error);
			ElreZo_ForwardReq.OriginatorSystem = op.GetStringParamValue;

			// Only values listed in ElreZo_MmsVersion are accepted, with "6.10.0" as the default.
			op = OzValueValidator.CheckValue(SmsServer.Logwriter, "MmsVersion", settings, new ElreZo_MmsVersion(), "6.10.0", true, false, false, OzValueValidator.ValueCheckGeneral, false, error);
			ElreZo_Message.MmsVersion = op.GetStringParamValue;

			// With acknowledgements off, no entries are added and no forward response settles the
			// existing ones, so they are dropped.
			if (!NeedAck())
			{
				m_pendingMessages.Clear();
			}

			// Runs last so that the listener is built with the port just read.
			InitSocket();
		}

		#endregion
		
		private void SendDeliveryReportResp(ElreZo_DeliveryReportReq request)
		{
			try
			{
				// Replies only when the request asks for it; any failure is reported rather than
				// thrown, after the report has already been handed to the server.
				if (request.NeedAck())
				{
					OzMm4Client client = CreateSocket();
					client.Connect();

					ElreZo_DeliveryReportRes response = new ElreZo_DeliveryReportRes();
					String responseString = response.GetRequest(request);

				    client.SendAsync(new OzMm4MMSMessage(responseString, request.From, request.To));
                }
            }
            catch (Exception ex)
            {
				Error.Report(4881, "ERROR", ex.Message);
			}
        }

		private void SendReadReplyResp(ElreZo_ReadReplyReportReq request)
		{
			try
			{
				// NeedAck is true only for an x-mms-ack-request header equal to "yes", compared
				// without regard to case.
				if (request.NeedAck())
				{
					OzMm4Client client = CreateSocket();
					client.Connect();

					ElreZo_ReadReplyReportRes response = new ElreZo_ReadReplyReportRes();
					String responseString = response.GetRequest(request);

                    client.SendAsync(new OzMm4MMSMessage(responseString, request.From, request.To));
                }
            }
            catch (Exception ex)
            {
				Error.Report(4881, "ERROR", ex.Message);
			}
        }

		private OzMm4Client CreateSocket()
		{
			OzMm4SocketInformation info = new OzMm4SocketInformation(m_host, m_port);
			OzMm4Client client = new OzMm4Client(info);
			// Each outgoing client disposes itself through SendCompleted once its send finishes,
			// so callers don't keep it.
			client.SendCompletedAsync = SendCompleted;
			
			return client;
		}

		private void SendCompleted(OzMm4Client client)
		{
			client.SendCompletedAsync = null;
			client.Dispose();
		}

		private bool NeedAck()
		{
			// Acknowledgements are in use only when they are switched on and an originator system
			// is set; both values come from OnConfigure.
			return ElreZo_ForwardReq.AckRequest && !String.IsNullOrWhiteSpace(ElreZo_ForwardReq.OriginatorSystem);
		}

		private void ProcessMessage(ElreZo_Message message)
		{
			// A null message from the parser matches no branch and is ignored.
			if (message is ElreZo_ForwardRes)
			{
				ProcessForwardRes(message as ElreZo_ForwardRes);
			}
			else if (message is ElreZo_DeliveryReportReq)
			{
				ProcessDeliveryReportReq(message as ElreZo_DeliveryReportReq);
				SendDeliveryReportResp(message as ElreZo_DeliveryReportReq);
			}
			else if (message is ElreZo_ReadReplyReportReq)
			{
				ProcessReadReplyReq(message as ElreZo_ReadReplyReportReq);
				SendReadReplyResp(message as ElreZo_ReadReplyReportReq);
			}
		}

		private void ProcessForwardRes(ElreZo_ForwardRes message)
		{
			// A response with an unknown transaction id is ignored, which includes every response
			// while acknowledgements are off.
			if (m_pendingMessages.ContainsKey(message.TransactionId))
			{
				Tuple<DateTime, OzConnectionSMS> smsInfo = m_pendingMessages[message.TransactionId];
				// The entry is removed before the result is reported, so a repeated response for
				// the same id does nothing.
				m_pendingMessages.Remove(message.TransactionId);

				String errorInfo;
				RequestStatus status = message.GetRequestStatus(out errorInfo);
				if (status == RequestStatus.Ok)
				{
					SmsServer.OnSubmitAccepted(smsInfo.Item2);
				}
				else
				{
					SmsServer.OnSubmitRejected(smsInfo.Item2);
					if (!String.IsNullOrWhiteSpace(errorInfo))
					{
						Error.Report(4898, "ERROR", errorInfo);
					}
				}
			}
		}

		private void ProcessDeliveryReportReq(ElreZo_DeliveryReportReq message)
		{
			OzConnectionDeliveryReport report = new OzConnectionDeliveryReport()
			{
			    ReferenceMessageId = message.MessageId,
			    Sender = message.From,
			    Receiver = message.To,
			    SentTime = message.ParseDateTime(),
			    ReceivedTime = OzDateTimeLazy.Now,
			    StatusCode = message.ParseStatusCode(),
			};

			SmsServer.DeliveryReportReceived(report);
		}

		private void ProcessReadReplyReq(ElreZo_ReadReplyReportReq message)
		{
			String msgId = message.MessageId;
			String statusReport = message.GetStatusReport();

			// Read replies are only logged with the message id and status text, e.g. "Read. Text:
			// ok".
			Error.Report(4899, "MSGID", msgId, "STATUS", statusReport);
		}

		private void InitSocket()
		{
			// The previous listener is unsubscribed and disposed before a new one replaces it.
			if (m_receiver != null)
			{
				m_receiver.OnMessageReceived -= Receiver_OnMessageReceived;
				m_receiver.Dispose();
				m_receiver = null;
			}
			// The listener is built from the port alone, while CreateSocket uses both host and
			// port for outgoing clients.
			OzMm4SocketInformation info = new OzMm4SocketInformation(m_port);
			m_receiver = new OzMm4Client(info);
			m_receiver.OnMessageReceived += Receiver_OnMessageReceived;
		}

		private void Receiver_OnMessageReceived(Object sender, OzMm4MessageReceivedArgs e)
		{
			// Parsing and processing run on a separate task, so the receive callback returns at
			// once.
			new Task(() =>
			{
				ElreZo_Message message = ElreZo_ResponseParser.Parse(e.Message);
				ProcessMessage(message);
			}).Start();
		}

		private String ConvertAttachments(MMSMessageAttachmentCollection attachments, String boundary)
		{
			StringBuilder sb = new StringBuilder();
			foreach (MMSMessageAttachment attachment in attachments)
			{
				String body = attachment.makeBody(MMSMessageAttachment.BodyFormat.BASE64);
				String fileName = attachment.getFileName();

				// Each part opens with "--" plus the boundary and the body closes with "--" on
				// both sides, so boundary "b1" gives "--b1" lines and a final "--b1--".
				sb.AppendFormatLine("--{0}", boundary);
				sb.AppendFormatLine("Content-Type: {0}; name={1}", attachment.contentType, fileName);
				sb.AppendFormatLine("MIME-Version: 1.0");
				sb.AppendFormatLine("Content-Disposition: attachment; filename={0}", fileName);
				sb.AppendFormatLine("Content-location: {0}", fileName);
				sb.AppendFormatLine("Content-ID: \"<{0}>\"", fileName);
				sb.AppendFormatLine("Content-Transfer-Encoding: base64");
				sb.AppendLine();
				sb.AppendFormatLine(body);
			}
			sb.AppendFormat("--{0}--", boundary);

			return sb.ToString();
		}

		private void AddSmil(MMSMessage mms)
		{
			// A SMIL part is built from the message only when none is attached yet.
			if (!mms.attachments.hasSMIL())
			{
				String smilbody = new SMIL().buildFromMMS(mms);
				mms.attachments.addSMIL(smilbody);
			}
		}

        private void HandleBarcodeType(OzConnectionSMS sms, MMSMessage mms, string attachmentPath)
        {
            if (sms.MessageType.ToUpperInvariant() == "MMS:BARCODE:EAN13")
            {
                // The bitmap name is the subject without semicolons, trimmed: subject "1234;"
                // gives "1234.bmp" in the attachment folder.
                string filePath = Path.Combine(attachmentPath, mms.subject.Replace(";", "").Trim() + ".bmp");
                mms.addAttachment(filePath);
            }
        }
    }
}
