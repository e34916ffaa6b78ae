/*
 * Runs the server side of an SMTP session, one line at a time, and turns each accepted e-mail into
 * one OzMessage per recipient that is passed to the layer above. ProcessDataReceivedFromLayerBelow
 * sends every received line to onLineReceived, which routes it by currentState to the DATA
 * collector, the command handlers or the two AUTH LOGIN steps, and sends back the reply it gets.
 * The envelope fields collect the sender, recipients and body lines until a lone "." arrives. The
 * body is then parsed, checked for header authentication, given new recipients from the subject if
 * configured, and delivered. Authenticated and closeAfterWrite last for the whole connection,
 * across messages.
 */
using Ozeki.EmailParser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Ozeki
{
	[DataContract(Name = "OzP_EmailSmtpServer", Namespace = "Ozeki")]
	public class OzP_EmailSmtpServer : OzP_NetworkService
	{
		/// <summary>
		/// Accepts only delivery tasks whose message has text; PerformSendData still refuses every
		/// send.
		/// </summary>
		public override bool IsSupportedDataTypeFromAbove(object data) 
		{
			OzMessageDeliveryTask ev = data as OzMessageDeliveryTask;
			if (ev == null) 
				return false;
			return !string.IsNullOrEmpty(ev.Message.Text);
		}

		/// <summary>
		/// Only string PDUs come from below, which ProcessDataReceivedFromLayerBelow relies on when
		/// it casts with "as".
		/// </summary>
		public override bool IsSupportedDataTypeFromBelow(object data) 
		{
			OzPDUString pdu = data as OzPDUString;
			return pdu != null;
		}

		public OzConf_P_EmailSmtpServer ConfigOfEmailSmtpServer { get { return (OzConf_P_EmailSmtpServer)Config; } }

		/// <summary>
		/// Gives "SMTP", or "SMTP layer of X" when a different bottom layer X exists.
		/// </summary>
		public override string ToString ()
		{
			StringBuilder ret = new StringBuilder();
			ret.Append("SMTP");
			if(LayerBelowToTheBottom != null && LayerBelowToTheBottom != this)
				ret.Append(" layer of " + LayerBelowToTheBottom);

			return ret.ToString ();
		}

		/// <summary>
		/// When this holds text, it replaces all received DATA lines as the message body when "."
		/// arrives.
		/// </summary>
		private string emailBodyTest;

		/// <summary>
		/// Envelope of the message being received; initDataStructures resets it after every
		/// message, after RSET and on connect.
		/// </summary>
		string emailFrom;
		List<string> emailRecipients;
		List<byte[]> emailBody;
		List<string> emailNames;

		/// <summary>
		/// Values of currentState: ADDRESSING takes commands, DATA collects body lines, USERNAME
		/// and PASSWORD take the two base64 lines of AUTH LOGIN.
		/// </summary>
		const int CLIENTSTATE_ADDRESSING = 0;
		const int CLIENTSTATE_DATA = 1;
		const int CLIENTSTATE_USERNAME = 2;
		const int CLIENTSTATE_PASSWORD = 3;

		int currentState;

		const string pduTerminator = "\n";
		/// <summary>
		/// Set by QUIT or a bad RCPT; CallOnSubmitSuccessful disconnects once the reply has been
		/// written.
		/// </summary>
		bool closeAfterWrite;

		string username;
		string password;
		/// <summary>
		/// Set only by handleIn_AuthenticationRequest. RSET leaves it unchanged, so a login holds
		/// for later messages on the same connection.
		/// </summary>
		bool Authenticated;

		protected override OzConnectionState PerformConnect ()
		{
			// A layer whose bottom is the TCP server is the listener, not a client session, so it
			// gets no greeting and no envelope buffers.
			if (LayerBelowToTheBottom is OzP_TCPServer)
				return OzConnectionState.Connected;

			// The buffers must exist before the first line arrives, and the client waits for the
			// 220 greeting before sending commands.
			initDataStructures();
			string screenMessage = clientConnectedGreetingMessage();
			send(screenMessage);

			return base.PerformConnect ();
		}

		/// <summary>
		/// Builds "220 &lt;host&gt; ESMTP &lt;product title&gt;; &lt;date&gt;" with the current
		/// time in e-mail date format.
		/// </summary>
		string clientConnectedGreetingMessage()
		{
			return "220 " + "127.0.0.1" + " ESMTP " + Labeling.ProductTitleWithVersion + "; " + OzDateTime.ToEmailDate(DateTime.Now) + "\r\n";
		}

		/// <summary>
		/// A body that can't be parsed or fails header authentication is only logged; the client
		/// has already been told 250 in mailDataFinished.
		/// </summary>
		void processReceivedEmail(string from, List<string> to, byte[] body)
		{
			OzEmailMessageParser parsedMessage;
			try
			{
				parsedMessage = new OzEmailMessageParser(body);
			}
			catch (Exception e)
			{
				OzLogger.Log(M.LogSource, LogLevel.Error, "Could not parse incoming e-mail message. " + e.Message);
				return;
			}

			if (!IsEmailHeaderAuthentication(parsedMessage))
			{
				OzLogger.Log(M.LogSource, LogLevel.Error, "Could not authenticate user with 'X-Ozeki-Auth: user;pass' header. ");
				return;
			}

			// Runs before delivery because it may replace the envelope recipients with numbers
			// from the subject.
			updateRecipientListBasedOnConfig(to, parsedMessage);
			convertEmailToMessages(from, to, parsedMessage);
		}

		/// <summary>
		/// Used only when the recipient type is neither DoNothing nor
		/// ConvertToAddressToPhoneNumber. Example: subject "123; ;abc;456" gives "123" and "456" if
		/// CyneTraStrings.isPhoneNumber accepts them, and "+123" and "+456" when the prefix option
		/// is on.
		/// </summary>
		private void updateRecipientListBasedOnConfig(List<string> to, OzEmailMessageParser parsedMessage)
		{
			if (ConfigOfEmailSmtpServer.EmailRecipeintType == OzEnumEmailRecipientType.DoNothing)
				return;

			if (ConfigOfEmailSmtpServer.EmailRecipeintType == OzEnumEmailRecipientType.ConvertToAddressToPhoneNumber)
				return;

			var subject = parsedMessage.Headers.Subject;

			if (string.IsNullOrEmpty(subject))
				return;

			subject = subject.Trim();
			if (string.IsNullOrEmpty(subject))
				return;

			string[] numbers = subject.Split(new char[] { ';' });

			bool recipientsCleared = false;

			foreach (string number in numbers)
			{
				var isRecipientCanidateNumber = number.Trim();

				if (string.IsNullOrEmpty(isRecipientCanidateNumber))
					continue;

				if (!CyneTraStrings.isPhoneNumber(isRecipientCanidateNumber))
					continue;

				// The first valid number clears the envelope recipients once, so those numbers
				// replace them. If the subject has no valid number, the list is left as it is.
				if (!recipientsCleared)
				{
					to.Clear();
				}

				recipientsCleared = true;

				if (ConfigOfEmailSmtpServer.UseInternationalPhoneNumberPrefix)
				{
					if (!isRecipientCanidateNumber.StartsWith("+"))
						isRecipientCanidateNumber = "+" + isRecipientCanidateNumber;
				}

				to.Add(isRecipientCanidateNumber);
			}
		}

		private void convertEmailToMessages(string from, List<string> to, OzEmailMessageParser parsedMessage)
		{
			// Counts only the top-level MIME parts, which is 0 for a message that isn't multipart.
			var attch = parsedMessage.MessagePart.MessageParts == null ? 0 : parsedMessage.MessagePart.MessageParts.Count;
			OzLogger.Log(M.LogSource, LogLevel.Information, "E-mail received. From: " + from + " To: " + string.Join(",", to) + " " + parsedMessage.Headers.Subject + " Attachments: " + attch);

			// An empty recipient list delivers nothing, even though the message was logged as
			// received.
			foreach (string currentTo in to)
			{
				convertEmailToMessage(from, currentTo, parsedMessage);
			}
		}

		private void convertEmailToMessage(string from, string to, OzEmailMessageParser parsedMessage)
		{
			// Runs once per recipient, so an old message logs one warning for each recipient.
			if (!isEmailDateValid(parsedMessage)) 
			{
				return;
			}

			// Text is first set to the subject and then overwritten below by the configured mix of
			// subject and body.
			OzMessage msg = new OzMessage();
			msg.FromAddress = from;
			msg.ToAddress = to;
			msg.Text = parsedMessage.Headers.Subject;

			var body = parsedMessage.MessagePart;
			var messageBody = getEmailBody(body).Trim();

			var messageText = this.messageText(parsedMessage.Headers.Subject, messageBody);
			// The limit applies after subject and body are joined, so the subject counts toward
			// it.
			if (ConfigOfEmailSmtpServer.IsLimitMessageLength)
				messageText = CyneTraStrings.Substring(messageText, ConfigOfEmailSmtpServer.LimitMessageLength);

			msg.Text = messageText;


			CallOnDataReceived(msg);
		}

		private bool isEmailDateValid(OzEmailMessageParser parsedMessage)
		{
			if (!ConfigOfEmailSmtpServer.UseDateFilter)
				return true;

			int tooOldHours = ConfigOfEmailSmtpServer.TooOldHours;
			// Example: with TooOldHours 24, DateSent must be later than now minus 24 hours;
			// anything at or before that is dropped.
			if (parsedMessage.Headers.DateSent > OzDateTime.Now.AddHours(-1 * tooOldHours))
				return true;

			OzLogger.Log(M.LogSource, LogLevel.Warning, @"E-mail is too old according to the SMTP server configuration. It is not accepted.");
			return false;
		}

		/// <summary>
		/// Example: SubjectAndBody with "Hi" and "there" gives "Hi there". Any other enum value
		/// gives an empty string.
		/// </summary>
		string messageText(string subject, string body)
		{
			string ret = string.Empty;

			switch (ConfigOfEmailSmtpServer.UseMessageText)
			{

				case OzSendAsSMS.SubjectAndBody:
					ret = subject + " " + body;
					break;
				case OzSendAsSMS.Subject:
					ret = subject;
					break;
				case OzSendAsSMS.Body:
					ret = body;
					break;
			}

			return ret;
		}

		/// <summary>
		/// Depth-first search for the first non-empty text. A plain-text part returns its text. A
		/// leaf returns converted HTML only when its media type is text/html. A multipart returns
		/// its first child with text, or else the HTML-converted text of the whole part.
		/// </summary>
		string getEmailBody(OzEmailMessageParsed_MessagePart message)
		{
			if (message.IsPlainText)
			{
				return message.GetBodyAsText();
			}

			var messageParts = message.MessageParts;
			if (messageParts == null)
				return message.ContentType.MediaType == "text/html" ? getEmailHtmlBody(message) : string.Empty;

			string fbBody = string.Empty;

			if (messageParts == null)
				return fbBody;

			foreach (var part in messageParts)
			{
				fbBody = getEmailBody(part);
				if (!string.IsNullOrEmpty(fbBody))
					return fbBody;
			}

			return getEmailHtmlBody(message);
		}

		/// <summary>
		/// Unlike getEmailBody, this converts any part with a Body from HTML to plain text,
		/// whatever its media type. Without a Body, it returns the first child that yields text.
		/// </summary>
		string getEmailHtmlBody(OzEmailMessageParsed_MessagePart message)
		{
			if (message.Body != null)
			{
				var fbBody = message.GetBodyAsText();
				fbBody = CyneTraStrings.HTMLToPlainText(fbBody);
				return fbBody;
			}

			var messageParts = message.MessageParts;

			string fbBody2 = string.Empty;

			if (messageParts == null)
				return fbBody2;

			foreach (var part in messageParts)
			{
				fbBody2 = getEmailHtmlBody(part);
				if (!string.IsNullOrEmpty(fbBody2))
					return fbBody2;
			}
			return string.Empty;
		}

		/// <summary>
		/// emailNames is reset here but never filled.
		/// </summary>
		private void initDataStructures()
		{
			emailRecipients = new List<string>();
			emailBody = new List<byte[]>();
			emailNames = new List<string>();
			emailFrom = "";
		}

		/// <summary>
		/// parseCommand runs first, but in DATA state it leaves the command empty so body lines are
		/// never taken as commands. The handlers are tried in order; each returns false unless
		/// currentState matches it.
		/// </summary>
		public string onLineReceived(OzPDUString pdu)
		{
			string str = pdu.Str.Trim();
			string ucommand, param;
			parseCommand(str, out ucommand, out param);

			string ret;

			if (mailDataFinished(pdu, out ret))
			{
				return ret;
			}
			if (mailCommandReceived(str, ucommand, param, out ret))
			{
				return ret;
			}
			if (usernameReceived(str, ucommand, param, out ret))
			{
				return ret;
			}
			// Reached only in USERNAME or PASSWORD state, since mailCommandReceived answers every
			// line in ADDRESSING state.
			passwordReceived(str, ucommand, param, out ret);

			return ret;
		}

		/// <summary>
		/// Every line in DATA state is consumed here. Other lines keep their raw bytes so that the
		/// parser sees the original encoding.
		/// </summary>
		bool mailDataFinished(OzPDUString pdu, out string ret)
		{
			ret = "";
			if (currentState != CLIENTSTATE_DATA) 
				return false;

			// The check uses the trimmed text, so " . " also ends the data.
			if (pdu.Str.Trim() != ".")
			{
				emailBody.Add(pdu.Bytes);
				return true;
			}

			if (string.IsNullOrEmpty(this.emailBodyTest) == false)
			{
				emailBody = new List<byte[]> { Encoding.UTF8.GetBytes(this.emailBodyTest) };
			}

			// The bytes are joined in the order received, and the list is emptied before
			// processing.
			byte[] body = CyneTraStrings.ConcatByteArrays(emailBody);
			emailBody.Clear();

			processReceivedEmail(emailFrom, emailRecipients, body);

			// The state goes back to ADDRESSING so the client can start the next message on the
			// same connection.
			currentState = CLIENTSTATE_ADDRESSING;

			ret = "250 Message accepted for delivery" + "\r\n";
			initDataStructures();
			
			return true;
		}

		/// <summary>
		/// In ADDRESSING state this always returns true: the first handler whose command matches
		/// builds the reply, and anything unmatched gets 502.
		/// </summary>
		bool mailCommandReceived(string line, string ucommand, string param, out string ret)
		{
			string uparam = param.ToUpperInvariant();
			ret = "";
			if (currentState != CLIENTSTATE_ADDRESSING) 
				return false;

			if (processRSET(line, ucommand, param, out ret))
				return true;

			if (processQUIT(line, ucommand, param, out ret))
				return true;

			if (processHELP(line, ucommand, param, out ret))
				return true;

			if (processHELO(line, ucommand, param, out ret))
				return true;

			if (processEHLO(line, ucommand, param, out ret))
				return true;

			if (processSTARTTLS(line, ucommand, param, out ret))
				return true;

			if (processAUTH(line, ucommand, param, out ret))
				return true;

			if (processMAIL(line, ucommand, param, out ret))
				return true;

			if (processRCPT(line, ucommand, param, out ret))
				return true;

			if (processDATA(line, ucommand, param, out ret))
				return true;

			ret = "502 Command not implemented" + "\r\n";
			return true;
		}

		/// <summary>
		/// Clears the envelope and leaves the authentication result as it is.
		/// </summary>
		bool processRSET(string line, string ucommand, string param, out string ret)
		{
			ret = "";
			if (ucommand != "RSET") 
				return false;

			initDataStructures();
			ret = "250 2.0.0 Reset state" + "\r\n";
			currentState = CLIENTSTATE_ADDRESSING;
			return true;
		}

		bool processQUIT(string line, string ucommand, string param, out string ret)
		{
			ret = "";
			if (ucommand != "QUIT") 
				return false;

			ret = "221 Ozeki Server closing connection" + "\r\n";

			// The reply is still sent; the disconnect waits for CallOnSubmitSuccessful to confirm
			// the write.
			closeAfterWrite = true;

			return true;
		}

		bool processHELP(string line, string ucommand, string param, out string ret)
		{
			ret = "";
			if (ucommand != "HELP") 
				return false;

			ret = "214-2.0.0 Help is available at http://www.vendor.example" + "\r\n";
			ret += "214 2.0.0 end of HELP info" + "\r\n";

			return true;
		}

		bool processHELO(string line, string ucommand, string param, out string ret)
		{
			ret = "";
			if (ucommand != "HELO") 
				return false;

			ret = "250 Ozeki Server, pleased to meet you" + "\r\n";
			return true;
		}

		/// <summary>
		/// Every line but the last has "250-" and the last has "250 ". This ordering keeps that
		/// true when STARTTLS is advertised without AUTH.
		/// </summary>
		bool processEHLO(string line, string ucommand, string param, out string ret)
		{
			ret = "";
			if (ucommand != "EHLO") 
				return false;

			var sb = new StringBuilder();
			if (ConfigOfEmailSmtpServer.STARTTLS)
				sb.Append("250-STARTTLS" + "\r\n");
			if (ConfigOfEmailSmtpServer.SMTPAuthenticationMethod == OzConf_P_EmailSmtpServer.AuthMode.SMTP)
			{
				sb.Append("250-Ozeki Server, pleased to meet you" + "\r\n");
				sb.Append("250 AUTH LOGIN PLAIN" + "\r\n");
			}
			else
				sb.Append("250 Ozeki Server, pleased to meet you" + "\r\n");

			ret = sb.ToString();
			return true;
		}

		/// <summary>
		/// The layer two levels below is cast to OzP_SSL, so this command relies on that layer
		/// being in the stack. The 220 is queued before that layer is told to stop passing the next
		/// input through.
		/// </summary>
		bool processSTARTTLS(string line, string ucommand, string param, out string ret)
		{
			ret = "";
			if (ucommand != "STARTTLS") 
				return false;

			ret = "220 2.0.0 Ready to start TLS" + "\r\n";

			(LayerBelow.LayerBelow as OzP_SSL).DisableSimplePassthroughOnNextInput();
			return true;
		}

		/// <summary>
		/// LOGIN alone starts the two-step exchange. "PLAIN &lt;data&gt;" logs in at once. "LOGIN
		/// &lt;user&gt;" carries the base64 username and skips straight to the password step. PLAIN
		/// is tested before the LOGIN prefix.
		/// </summary>
		bool processAUTH(string line, string ucommand, string param, out string ret)
		{
			string uparam = param.ToUpperInvariant();
			StringComparison OICInvariantComparisonType = StringComparison.InvariantCultureIgnoreCase;
			ret = "";
			if (ucommand != "AUTH") 
				return false;

			if (uparam == "LOGIN" || uparam == "login")
			{
				currentState = CLIENTSTATE_USERNAME;
				// The 334 challenge moves the client to send its base64 username on the next line.
				ret = "334 VXNlcm5hbWU6" + "\r\n";
				return true;
			}
			else if (uparam.StartsWith("PLAIN", OICInvariantComparisonType))
			{
				// The decoded payload is split at zero bytes and must give exactly three parts:
				// the second is the username and the third the password.
				var authParam = param.Replace("PLAIN", "").Replace("plain", "").Trim();
				var authData = CyneTraStrings.SplitBytes(System.Convert.FromBase64String(authParam), 0); 
				if (authData.Count == 3)
				{
					this.username = Encoding.UTF8.GetString(authData[1]);
					this.password = Encoding.UTF8.GetString(authData[2]);
					if (!handleIn_AuthenticationRequest(username, password))
					{
						ret = @"530 Invalid username and password." + "\r\n";
					}
					else
					{
						ret = "235 2.0.0 OK Authenticated" + "\r\n";
						currentState = CLIENTSTATE_ADDRESSING;
					}
				}
				else
					ret = "504 Unrecognized authentication type." + "\r\n";

				return true;
			}
			else if (uparam.StartsWith("LOGIN", OICInvariantComparisonType))
			{
				// Splits "LOGIN dXNlcg==" into the mechanism and the base64 username; without the
				// second word the reply is 504.
				var authParam = param.Split(new[] { ' ' }, 2);
				if (authParam.Length == 2)
				{
					try
					{
						// test if username is base64 encoded or not
						string base64_U = CyneTraStrings.ByteArrayToString(System.Convert.FromBase64String(authParam[1]));
						this.username = base64_U;

						currentState = CLIENTSTATE_PASSWORD;
						ret = "334 UGFzc3dvcmQ6" + "\r\n";
					}
					catch (Exception e)
					{
						ret = "504 Unrecognized authentication type." + "\r\n";
					}
				}
				else
					ret = "504 Unrecognized authentication type." + "\r\n";

				return true;
			}

			ret = "504 Unrecognized authentication type." + "\r\n";
			return true;
		}

		/// <summary>
		/// The sender is only recorded, never checked against any rule.
		/// </summary>
		bool processMAIL(string line, string ucommand, string param, out string ret)
		{
			ret = "";
			if (ucommand != "MAIL") 
				return false;

			// In None mode this logs in as "SmtpServer" so the client needn't authenticate. In
			// Ozeki mode the login happens later, from the X-Ozeki-Auth header of the message.
			if(ConfigOfEmailSmtpServer.SMTPAuthenticationMethod != OzConf_P_EmailSmtpServer.AuthMode.SMTP)
				setupIfNoAuthRequired();

			if (ConfigOfEmailSmtpServer.SMTPAuthenticationMethod == OzConf_P_EmailSmtpServer.AuthMode.SMTP && !Authenticated)
			{
				ret = "530 Authentication required" + "\r\n";
				return true;
			}

			if (param.Length < 4)
			{
				ret = "530 Invalid sender e-mail address" + "\r\n";
				return true;
			}

			int subStart = 5;
			if (param.ToLowerInvariant().Contains("from:"))
				subStart = param.ToLowerInvariant().IndexOf("from:") + 5;

			string email = param.Substring(subStart, param.Length - subStart);
			email = parseEmailAddress(email);
			this.emailFrom = email;
			ret = "250 " + email + "... Sender ok" + "\r\n";

			return true;
		}

		/// <summary>
		/// The recipient is always answered 250. Checks and conversions here only decide what ends
		/// up in emailRecipients.
		/// </summary>
		bool processRCPT(string line, string ucommand, string param, out string ret)
		{
			ret = "";
			if (ucommand != "RCPT") 
				return false;

			if (ConfigOfEmailSmtpServer.SMTPAuthenticationMethod == OzConf_P_EmailSmtpServer.AuthMode.SMTP && !Authenticated)
			{
				ret = "530 Authentication required" + "\r\n";
				return true;
			}

			if (param.Length < 4)
			{
				ret = "530 Unknown RCPT command, RCPT TO: was expected" + "\r\n";
				closeAfterWrite = true;
				return true;
			}

			string email = param.Substring(3, param.Length - 3);
			email = parseEmailAddress(email);

			if (CyneTraStrings.IsEmail2(email))
			{
				addEmailRecipient(email);
				ret = "250 " + email + "... Recipient ok" + "\r\n";
				return true;
			}

			// Example: "IMCEAx-123@host" gives "123@host". The greedy second group makes the last
			// '-' before '@' the split point.
			Match imceMatch = Regex.Match(email, @"^(IMCEA)(.*)-(.*)@(.*)", RegexOptions.IgnoreCase);
			if (imceMatch.Success)
			{
				addEmailRecipient(imceMatch.Groups[3].ToString() + "@" + imceMatch.Groups[4].ToString());
				ret = "250 " + email + "... Recipient ok" + "\r\n";
				return true;
			}

			// Example: "<SMS=123>" has no '@', so parseEmailAddress left it unchanged, and the
			// recipient becomes "123".
			Match smsMatch = Regex.Match(email, @"^(<SMS=)(.*)>", RegexOptions.IgnoreCase);
			if (smsMatch.Success)
			{
				addEmailRecipient(smsMatch.Groups[2].ToString());
				ret = "250 " + email + "... Recipient ok" + "\r\n";
				return true;
			}

			addEmailRecipient(email);
			ret = "250 " + email + "... Recipient ok" + "\r\n";
			return true;
		}

		/// <summary>
		/// With any recipient type other than these two nothing is added here, and the list is
		/// filled later from the subject by updateRecipientListBasedOnConfig.
		/// </summary>
		private void addEmailRecipient(string emailAddress)
		{
			if (ConfigOfEmailSmtpServer.EmailRecipeintType == OzEnumEmailRecipientType.DoNothing)
			{
				this.emailRecipients.Add(emailAddress);
				return;
			}

			// Turns the local part into a phone number. An address that gives no number is dropped
			// silently while the client still receives 250.
			if (ConfigOfEmailSmtpServer.EmailRecipeintType == OzEnumEmailRecipientType.ConvertToAddressToPhoneNumber)
			{
				var toPhoneNumber = CyneTraStrings.GetUsername(emailAddress);				

				toPhoneNumber = CyneTraStrings.ToPhoneNumber(toPhoneNumber);

				if(string.IsNullOrEmpty(toPhoneNumber))
					return;

				if(ConfigOfEmailSmtpServer.UseInternationalPhoneNumberPrefix && !toPhoneNumber.StartsWith("+"))
					toPhoneNumber = "+" + toPhoneNumber;

				this.emailRecipients.Add(toPhoneNumber);
				return;
			}

		}

		/// <summary>
		/// DATA is accepted even with no recipients; such a message is parsed and then delivered to
		/// no one.
		/// </summary>
		bool processDATA(string line, string ucommand, string param, out string ret)
		{
			ret = "";
			if (ucommand != "DATA") return false;

			if (ConfigOfEmailSmtpServer.SMTPAuthenticationMethod == OzConf_P_EmailSmtpServer.AuthMode.SMTP && !Authenticated)
			{
				ret = "530 Authentication required" + "\r\n";
			}
			else
			{
				currentState = CLIENTSTATE_DATA;
				ret = "354 Enter mail, end with \".\" on a line by itself" + "\r\n";
			}

			return true;
		}

		bool usernameReceived(string line, string ucommand, string param, out string ret)
		{
			ret = "";
			if (currentState != CLIENTSTATE_USERNAME)
			{
				return false;
			}

			// The whole trimmed line is the base64 username.
			username = CyneTraStrings.ByteArrayToString(System.Convert.FromBase64String(line));

			currentState = CLIENTSTATE_PASSWORD;
			ret = "334 UGFzc3dvcmQ6" + "\r\n";

			return true;
		}

		bool passwordReceived(string line, string ucommand, string param, out string ret)
		{
			ret = "";
			if (currentState != CLIENTSTATE_PASSWORD)
			{
				return false;
			}


			password = CyneTraStrings.ByteArrayToString(System.Convert.FromBase64String(line));

			if(handleIn_AuthenticationRequest(username, password))
				ret = "235 2.0.0 OK Authenticated" + "\r\n";
			else
				ret = @"530 Invalid username and password." + "\r\n";

			// Returns to ADDRESSING whether the login worked or not, so a failed client can try
			// AUTH again.
			currentState = CLIENTSTATE_ADDRESSING;

			return true;
		}

		void parseCommand(string line, out string ucommand, out string param)
		{
			ucommand = "";
			param = "";

			if (currentState == CLIENTSTATE_DATA)
				return;

			if (line.IndexOf(' ') > 0)
			{
				string[] cmds = line.Split(new[] { ' ' }, 2);
				ucommand = cmds[0].ToUpperInvariant();
				param = cmds[1];
				return;
			}
			ucommand = line.ToUpperInvariant();
		}

		/// <summary>
		/// An empty reply, as for body lines, sends nothing.
		/// </summary>
		protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
		{
			OzPDUString pdu = data as OzPDUString;

			string result = onLineReceived(pdu);
			if (!string.IsNullOrEmpty(result))
				send(result);

			return PDUReceivedResultType.DoNothing;
		}

		void setupIfNoAuthRequired()
		{
			if(ConfigOfEmailSmtpServer.SMTPAuthenticationMethod != OzConf_P_EmailSmtpServer.AuthMode.None)
				return;

			handleIn_AuthenticationRequest("SmtpServer", "");
		}

		/// <summary>
		/// A missing result counts as a failure. The outcome is stored in Authenticated, which
		/// MAIL, RCPT and DATA check in SMTP mode.
		/// </summary>
		bool handleIn_AuthenticationRequest(string user, string pass)
		{
			OzAuthenticationRequestSynchronized response = Auth.CallOnLoginRequest(user, pass, LayerAboveToTheTop);

			if (response.Result == null || response.Result.Status != OzAuthenticationStatus.UserSuccessfullyLoggedIn)
			{
				OzLogger.Log(LogSource, LogLevel.Error, @"Login failed for user " + user + @"." + (response.Result == null ? "" : @"Reason: " + response.Result.ErrorMessage));
				this.Authenticated = false;
			}
			else
			{
				OzLogger.Log(LogSource, LogLevel.Information, @"Successful login for user " + user + @".");
				this.Authenticated = true;
			}
			
			return this.Authenticated;
		}

		/// <summary>
		/// Only in Ozeki mode must each message carry valid credentials; every other mode passes
		/// here.
		/// </summary>
		private bool IsEmailHeaderAuthentication(OzEmailMessageParser parsedMessage)
		{
			if (ConfigOfEmailSmtpServer.SMTPAuthenticationMethod != OzConf_P_EmailSmtpServer.AuthMode.Ozeki)
				return true;

			string username, password;
			if (!IsOzekiAuthHeaderPresent(parsedMessage, out username, out password))
				return false;

			return handleIn_AuthenticationRequest(username, password);
		}

		/// <summary>
		/// X-Ozeki-Auth: username;password
		/// </summary>
		private bool IsOzekiAuthHeaderPresent(OzEmailMessageParser parsedMessage, out string username, out string password)
		{
			username = null;
			password = null;
			if (string.IsNullOrEmpty(parsedMessage.Headers.XOzekiAuth))
				return false;

			if (!parsedMessage.Headers.XOzekiAuth.Contains(";"))
				return false;

			// The split is at the first ';' only, so "bob; s;ecret" gives "bob" and "s;ecret". An
			// empty name or password is rejected.
			var splitted = parsedMessage.Headers.XOzekiAuth.Split(new[] {';'}, 2);

			if (splitted.Length < 2)
				return false;

			username = splitted[0].Trim();
			password = splitted[1].Trim();

			if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
				return false;

			return true;
		}

		/// <summary>
		/// This layer only receives; every outgoing message is refused with this text.
		/// </summary>
		protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
		{
			transferReferenceIDorErrorMessage = "The E-mail SMTP server cannot be used to deliver messages. This feature is not yet implemented. Use an e-mail client connection instead.";
			return OzProcResult.FAIL;
		}

		/// <summary>
		/// A failed write logs the text and drops the connection.
		/// </summary>
		void send(string str)
		{
			OzPDUString pdu = new OzPDUString(str);

			string errorMsg;
			if (SendDataToLayerBelow(pdu, out errorMsg) == OzProcResult.FAIL)
			{
				OzLogger.Log(M.LogSource, LogLevel.Warning, "Could not send data to network client: " + str);
				Disconnect();
			}
		}

		/// <summary>
		/// closeAfterWrite is checked only after the base handling, so the reply is fully written
		/// before the disconnect.
		/// </summary>
		public override void CallOnSubmitSuccessful(object pdu, string transferReferneceID)
		{
			base.CallOnSubmitSuccessful(pdu, transferReferneceID);
			if (closeAfterWrite)
				Disconnect();
		}

		static bool isMobileNumberPrefix(string toEmail)
		{
			string parsedEmail = parseEmailAddress(toEmail);

			if (parsedEmail.StartsWith("grp__"))
				parsedEmail = parsedEmail.Replace("grp__", "grp://");
			else if (parsedEmail.StartsWith("list__"))
				parsedEmail = parsedEmail.Replace("list__", "list://");

			Match sms = Regex.Match(parsedEmail, @"^[+0-9]*@.*");
			if (!sms.Success)
			{
				sms = Regex.Match(parsedEmail, @"^grp://.*@.*");
				if (!sms.Success)
					sms = Regex.Match(parsedEmail, @"^cnt://.*@.*");
			}

			return sms.Success;
		}

		static string parseEmailAddress(string from)
		{
			if (from.IndexOf('<') > -1)
			{
				from = Regex.Replace(from, @".*[<]([\+a-zA-Z0-9\.\-_]+@[a-zA-Z0-9\.\-_]+).*$", "$1");
			}
			return from.Trim();
		}

		/// <summary>
		/// Example: "+123@host" gives "+123". An input with no '@' is unchanged by the regex and so
		/// gives an empty string.
		/// </summary>
		public string parsePhoneNumber(string emailaddress)
		{
			string fbPhone = Regex.Replace(emailaddress, @"([+0-9]*)@.*", "$1");
			if (fbPhone == emailaddress) 
				return string.Empty;
			return fbPhone;
		}

		public string parseDomainName(string emailaddress)
		{
			string fbPhone = Regex.Replace(emailaddress, @".*@(.*)", "$1");
			if (fbPhone == emailaddress) 
				return string.Empty;
			return fbPhone;
		}

		/// <summary>
		/// Generate file name by mime type
		/// </summary>
		private string GenFileName(string contentType, string messageId)
		{
			// The path is AttachmentsDir/messageId/<new GUID> plus an extension. Parameters after
			// ';' are dropped and the type is lowercased, so "image/PNG; name=a" gives ".png".
			// Unknown types get ".tmp".
			string ret = System.IO.Path.Combine(ConfigOfEmailSmtpServer.AttachmentsDir, messageId, Guid.NewGuid().ToString());
			string ext = ".tmp";
			switch (contentType.Split(';')[0].ToLowerInvariant().Trim())
			{
				case "application/smil":
					ext = ".smil";
					break;
				case "video/mp4":
					ext = ".mp4";
					break;
				case "video/mov":
					ext = ".mov";
					break;
				case "video/avi":
					ext = ".avi";
					break;
				case "video/mpg":
					ext = ".mpg";
					break;
				case "video/mpeg":
					ext = ".mpeg";
					break;
				case "video/x-flv":
					ext = ".flv";
					break;
				case "video/divx":
					ext = ".divx";
					break;
				case "video/movie":
					ext = ".movie";
					break;
				case "video/qti":
					ext = ".qti";
					break;
				case "video/qtif":
					ext = ".qtif";
					break;
				case "video/rlm":
					ext = ".rlm";
					break;
				case "video/r3t":
					ext = ".r3t";
					break;
				case "video/rec":
					ext = ".rec";
					break;
				case "video/rpm":
					ext = ".rpm";
					break;
				case "video/x-ogm":
					ext = ".ogm";
					break;
				case "audio/3gp":
					ext = ".3gp";
					break;
				case "audio/aac":
					ext = ".aac";
					break;
				case "image/gif":
					ext = ".gif";
					break;
				case "image/jpg":
					ext = ".jpg";
					break;
				case "image/png":
					ext = ".png";
					break;
				case "image/tif":
					ext = ".tif";
					break;
				case "image/bmp":
					ext = ".bmp";
					break;
				case "image/tiff":
					ext = ".tiff";
					break;
				case "image/vnd.wap.wbmp":
					ext = ".wbmp";
					break;
				case "image/jpeg" :
					ext = ".jpeg";
					break;
				case "image/wav" :
					ext = ".wav";
					break;
				case "audio/mp3":
					ext = ".mp3";
					break;
				case "audio/amr":
					ext = ".amr";
					break;
				case "audio/mid":
					ext = ".mid";
					break;
				case "text/plain":
					ext = ".txt";
					break;
				case "text/html":
					ext = ".html";
					break;
				case "text/vnd.wap.wml":
					ext = ".wml";
					break;
			}
			return ret + ext;
		}

		public OzP_EmailSmtpServer() : base() { }
		public OzP_EmailSmtpServer(OzConf_P conf) : base(conf) { }

		/// <summary>
		/// Resets the connection flags on load or create; the envelope buffers are set up in
		/// PerformConnect.
		/// </summary>
		protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
		{
			base.PerformInitLoadedOrCreated(createAction);

			Authenticated = false;

			closeAfterWrite = false;

			this.emailBodyTest = "";

		}
	}
}
