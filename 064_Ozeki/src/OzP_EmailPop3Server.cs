/*
 * A per-connection POP3 protocol layer that answers one text line at a time. Each line is split
 * into an upper-cased command and a parameter. It is offered to CAPA handling, then to the
 * authorisation handler while unauthenticated, then to the transaction handlers after login. A
 * successful PASS loads a snapshot of the owner's inbox into inboxCache, and every message command
 * works on that snapshot by one-based number. DELE only marks messages, QUIT removes the marked
 * ones and RSET clears the marks. A response that ends the session sets a flag, and the next
 * successful write then disconnects.
 */
using Ozeki.Ext.Email;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;

namespace Ozeki
{
	[DataContract(Name = "OzP_EmailPop3Server", Namespace = "Ozeki")]
	public class OzP_EmailPop3Server : OzP_NetworkService
	{
		/// <summary>
		/// The owning user account. OzC_NetworkUser_Pop3Server sets it when a client connects, and
		/// it is needed to load the inbox and to remove deleted messages.
		/// </summary>
		public OzC_NetworkUser_Pop3Server C;

		/// <summary>
		/// Filled from USER and PASS. Before a successful PASS, USER may be sent again to replace
		/// the name.
		/// </summary>
		private string username = "";
		private string password = "";

		private bool closeAfterWrite = false;

		/// <summary>
		/// Session states. The state moves only from AUTH to TRANSACTION, on a successful PASS, and
		/// nothing here moves it back.
		/// </summary>
		private const int CLIENTSTATE_AUTH = 0;
		private const int CLIENTSTATE_TRANSACTION = 1;

		private int currentState = CLIENTSTATE_AUTH;

		/// <summary>
		/// The inbox list taken once at login. Message number n is the element at index n - 1.
		/// </summary>
		private List<OzMessageDeliveryTask> inboxCache;

		private bool Authenticated = false;

		public override bool IsSupportedDataTypeFromBelow(object data)
		{
			return (data is OzPDUString);
		}

		public OzConf_P_EmailPop3Server ConfigOfEmailPopServer
		{
			get
			{
				return (OzConf_P_EmailPop3Server)Config;
			}
		}

		public OzP_EmailPop3Server()
			: base()
		{
		}

		public OzP_EmailPop3Server(OzConf_P conf)
			: base(conf)
		{
		}

		public override string ToString()
		{
			StringBuilder result = new StringBuilder();
			result.Append("POP3");
			if (LayerBelowToTheBottom != null &&
				LayerBelowToTheBottom != this)
			{
				result.Append(" layer of " + LayerBelowToTheBottom.ToString());
			}
			return result.ToString();
		}

		protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
		{
			base.PerformInitLoadedOrCreated(createAction);
			Authenticated = false;
			this.closeAfterWrite = false;
		}

		protected override OzConnectionState PerformConnect()
		{
			// When the bottom layer is a TCP server, connect reports success at once: no greeting
			// is sent and the base connect is skipped.
			if ((LayerBelowToTheBottom is OzP_TCPServer) == true)
				return OzConnectionState.Connected;

			// Tell the client who we are
			this.closeAfterWrite = false;
			string msg = clientConnectedGreetingMessage();
			send(msg);
			return base.PerformConnect();
		}
		private string clientConnectedGreetingMessage()
		{
			return "+OK OZEKI server ready" + "\r\n";
		}

		protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
		{
			OzPDUString line = data as OzPDUString;
			string responseData;
			bool disconnect;
			responseData = onLineReceived(line, out disconnect);

			// The OR keeps an earlier close request, so a later line cannot cancel one.
			closeAfterWrite |= disconnect;

			if (string.IsNullOrEmpty(responseData) == false)
			{
				send(responseData);
			}

			return PDUReceivedResultType.DoNothing;
		}

		public string onLineReceived(OzPDUString pdu, out bool disconnect)
		{
			disconnect = false;
			string ret;

			// Trimming removes surrounding whitespace, including any CR left before the line feed.
			string line = pdu.Str.Trim();

			string ucommand, param;
			parseCommand(line, out ucommand, out param);

			// CAPA is answered in any state. While unauthenticated, the auth handler claims every
			// line, so transaction handling runs only after login.
			if (handleCapa(line, ucommand, param, out ret, out disconnect) == true)
			{
				return ret;
			}

			if (handleAuth(line, ucommand, param, out ret, out disconnect) == true)
			{
				return ret;
			}

			handleTransaction(line, ucommand, param, out ret, out disconnect);

			return ret;
		}

		private void parseCommand(string line, out string ucommand, out string param)
		{
			string command = line;
			param = "";
			// Splits at the first space only. "RETR 2" gives RETR and "2", "TOP 1 10" gives TOP
			// and "1 10", and a bare "LIST" gives an empty parameter.
			if (line.IndexOf(' ') > 0)
			{
				var pair = line.Split(new char[] { ' ' }, 2);
				command = pair[0];
				param = pair[1];
			}

			ucommand = command.ToUpper(CultureInfo.InvariantCulture);
			string dummy = param.ToUpper(CultureInfo.InvariantCulture);
		}

		private bool handleCapa(string line, string ucommand, string param, out string ret, out bool disconnect)
		{
			disconnect = false;
			ret = "";

			// A multi-line reply, closed by a line holding only a dot.
			if (ucommand == "CAPA")
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("+OK capability list follows\r\n");
				sb.Append("QUIT\r\n");
				sb.Append("STAT\r\n");
				sb.Append("LIST\r\n");
				sb.Append("RETR\r\n");
				sb.Append("DELE\r\n");
				sb.Append("NOOP\r\n");
				sb.Append("RSET\r\n");
				sb.Append("TOP\r\n");
				sb.Append("UIDL\r\n");
				sb.Append(".\r\n");

				ret = sb.ToString();
				return true;
			}

			return false;
		}

		private bool handleAuth(string line, string ucommand, string param, out string ret, out bool disconnect)
		{
			disconnect = false;
			ret = "";

			if (currentState != CLIENTSTATE_AUTH)
			{
				return false;
			}

			// QUIT before login ends the session without touching the inbox.
			if (ucommand == "QUIT")
			{
				ret = "+OK OZEKI server signing off\r\n";
				disconnect = true;
				return true;
			}

			if (ucommand == "USER")
			{
				username = param;
				ret = "+OK User name accepted, password please\r\n";
				return true;
			}

			if (ucommand == "PASS")
			{
				password = param;
				// On success, the state becomes TRANSACTION and the inbox snapshot is loaded. On
				// failure, the error echoes the user name and the session closes after that write.
				if (handleIn_AuthenticationRequest(username, password) == true)
				{
					currentState = CLIENTSTATE_TRANSACTION;
					openInbox();
					ret = "+OK Mailbox open\r\n";
					return true;
				}

				ret = "-ERR Invalid user name or password (" + username + ")\r\n";
				disconnect = true;
				return true;
			}

			// AUTH and any other unrecognised command get a bare -ERR, and the session stays open.
			if (ucommand == "AUTH")
			{
				ret = "-ERR\r\n";
				return true;
			}

			ret = "-ERR\r\n";
			return true;
		}

		private bool handleTransaction(string line, string ucommand, string param, out string ret, out bool disconnect)
		{
			ret = "-ERR you are not authenticated, please provide a valid username and password first\r\n";
			disconnect = false;

			if(currentState != CLIENTSTATE_TRANSACTION)
			{
				return false;
			}

			if(ucommand == "QUIT")
			{
				// Marked messages are removed before signing off; RSET before QUIT keeps them.
				deleteMessagesMarkedAsDeleted();
				ret = "+OK OZEKI server signing off\r\n";
				disconnect = true;
				return true;
			}

            if (handleTransaction(ucommand, param, out ret) == true)
            {
				return true;
            }

			return false;
		}

		private void openInbox()
		{
			// Without an owner, inboxCache stays null. Later message commands then throw, and
			// handleTransaction answers them with "-ERR unknown error".
			if (C == null)
			{
				OzLogger.Log(LogSource, LogLevel.Error, "Could not open inbox. No user found.");
				return;
			}

			inboxCache = C.Msg.Qm.In.Select().Query();
		}

		private bool handleIn_AuthenticationRequest(string user, string pass)
		{
			// Only a non-null result with the logged-in status counts as success; anything else is
			// logged with the reason, when there is one.
			OzAuthenticationRequestSynchronized authReq = Auth.CallOnLoginRequest(user, pass, this.LayerAboveToTheTop);
			if (authReq.Result == null ||
				authReq.Result.Status != OzAuthenticationStatus.UserSuccessfullyLoggedIn)
			{
				OzLogger.Log(LogSource, LogLevel.Error, "Login failed for user " + user + "." + ((authReq.Result == null) ? "" : "Reason: " + authReq.Result.ErrorMessage));
				Authenticated = false;
			}
			else
			{
				OzLogger.Log(LogSource, LogLevel.Diagnostics, "Successful login for user " + user + ".");
				Authenticated = true;
			}
			return Authenticated;
		}

		protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
		{
			transferReferenceIDorErrorMessage = "The E-mail SMTP server cannot be used to deliver messages. This feature is not yet implemented. Use an e-mail client connection instead.";
			return OzProcResult.Failed;
		}

		private void send(string str)
		{
			OzPDUString pdu = new OzPDUString(str);
			string transferReferenceID;
			if (this.SendDataToLayerBelow(pdu, out transferReferenceID) ==
				OzProcResult.Failed)
			{
				OzLogger.Log(M.LogSource, LogLevel.Protocol, "Could not send data to network client: " + str);

				this.Disconnect();
			}
		}

		public override void CallOnSubmitSuccessful(object pdu, string transferReferneceID)
		{
			base.CallOnSubmitSuccessful(pdu, transferReferneceID);

			if (closeAfterWrite == true)
			{
				this.Disconnect();
			}
		}

        #region Transactional command handlers

		/// <summary>
		/// The command is already upper-cased. An unknown command returns false with "-ERR not
		/// supported". An exception from any handler is logged and answered with "-ERR unknown
		/// error", which still counts as handled.
		/// </summary>
		private bool handleTransaction(string command, string arguments, out string response)
		{
			try
			{
				switch (command)
				{
					case "STAT":
						response = handleStatCommand();
						return true;
					case "LIST":
						response = handleListCommand(arguments);
						return true;
					case "RETR":
						response = handleRetrCommand(arguments);
						return true;
					case "DELE":
						response = handleDeleCommand(arguments);
						return true;
					case "NOOP":
						response = handleNoopCommand();
						return true;
					case "RSET":
						response = handleRsetCommand();
						return true;
					case "TOP":
						response = handleTopCommand(arguments);
						return true;
					case "UIDL":
						response = handleUidlCommand(arguments);
						return true;

					default:
						response = errNoSuchMessage("", "not supported");
						return false;
				}
			}
			catch (Exception)
			{
				OzLogger.Log(LogSource, LogLevel.Error, "Error occured while processing command '" + command);
				response = errNoSuchMessage("", "unknown error");
				return true;
			}
		}
		private string handleStatCommand()
		{
			// Sizes are the character lengths of the rendered messages. For example, two messages
			// of 120 and 80 characters give "+OK 2 200".
			int inboxCount = inboxCache.Count;
			int inboxSize = 0;

			for(int i = 0; i < inboxCount; i++)
			{
				string email = OzEmailServerCommon.EnvToEmail(inboxCache[i], ConfigOfEmailPopServer.Pop3Domain);
				inboxSize += email.Length;
			}

			return "+OK " + inboxCount.ToString() + " " + inboxSize.ToString() + "\r\n";
		}

		private string handleListCommand(string arguments)
		{
			if (string.IsNullOrEmpty(arguments) == true)
			{
				return createMultiLineResponseForListCommand();
			}

			int messageNumber;
			// Numbers are one-based, and "0", negative or non-numeric values get "-ERR no such
			// message". With 3 messages, "LIST 5" gives "-ERR no such message, only 3 messages in
			// maildrop".
			if (int.TryParse(arguments, out messageNumber) == false)
			{
				return errNoSuchMessage();
			}
			if (messageNumber < 1)
			{
				return errNoSuchMessage();
			}
			if (inboxCache.Count < messageNumber)
			{
				return errNoSuchMessage(", only " + inboxCache.Count.ToString() + " messages in maildrop");
			}

			string email = OzEmailServerCommon.EnvToEmail(inboxCache[messageNumber - 1], ConfigOfEmailPopServer.Pop3Domain);
			return "+OK " + messageNumber.ToString() + " " + email.Length.ToString() + "\r\n";
		}

		private string createMultiLineResponseForListCommand()
		{
			StringBuilder response = new StringBuilder("+OK scan listing follows" + "\r\n");
			for (int i = 0; i < inboxCache.Count; i++)
			{
				string email = OzEmailServerCommon.EnvToEmail(inboxCache[i], ConfigOfEmailPopServer.Pop3Domain);

				// Each scan line is the one-based number and the size, such as "1 120".
				string responseLine = (i + 1).ToString() + " " + email.Length.ToString();
				response.Append(responseLine + "\r\n");
			}
			response.Append(".\r\n");

			return response.ToString();
		}

		private string handleRetrCommand(string arguments)
		{
			int messageNumber;
			if (int.TryParse(arguments, out messageNumber) == false)
			{
				return errNoSuchMessage();
			}
			if (messageNumber < 1)
			{
				return errNoSuchMessage();
			}
			if (inboxCache.Count < messageNumber)
			{
				return errNoSuchMessage(", only " + inboxCache.Count.ToString() + " messages in maildrop");
			}

			string email = OzEmailServerCommon.EnvToEmail(inboxCache[messageNumber - 1], ConfigOfEmailPopServer.Pop3Domain);
			// The reply is a status line with the character count, then the rendered message, then
			// the closing dot line.
			return "+OK " + email.Length.ToString() + " octects" + "\r\n" + email + ".\r\n";
		}

		private string handleDeleCommand(string arguments)
		{
			int messageNumber;
			if (int.TryParse(arguments, out messageNumber) == false)
			{
				return errNoSuchMessage();
			}
			if (messageNumber < 1)
			{
				return errNoSuchMessage();
			}
			if (inboxCache.Count < messageNumber)
			{
				return errNoSuchMessage(", only " + inboxCache.Count.ToString() + " messages in maildrop");
			}

			var messageToDelete = inboxCache[messageNumber - 1];

			// A repeated DELE of the same number is refused, with for example "-ERR message 2
			// already deleted".
			if (markMessageAsDeleted(messageToDelete) == false)
			{
				return errNoSuchMessage("", "message " + messageNumber.ToString() + " already deleted");
			}
			return "+OK message " + messageNumber.ToString() + " deleted" + "\r\n";
		}
		/// <summary>
		/// Created on the first DELE. It holds marked tasks until QUIT removes them or RSET clears
		/// them; duplicates are detected with Contains.
		/// </summary>
		List<OzMessageDeliveryTask>? _messagesMarkedAsDeleted;
		private bool markMessageAsDeleted(OzMessageDeliveryTask deliveryTask)
		{
			if (_messagesMarkedAsDeleted == null)
			{
				_messagesMarkedAsDeleted = new List<OzMessageDeliveryTask>();
			}

			if (_messagesMarkedAsDeleted.Contains(deliveryTask))
			{
				return false;
			}

			_messagesMarkedAsDeleted.Add(deliveryTask);

			return true;
		}
		private void deleteMessagesMarkedAsDeleted()
		{
			if (_messagesMarkedAsDeleted == null)
			{
				return;
			}

            if (_messagesMarkedAsDeleted.Count == 0)
            {
				return;
            }

			// All marked tasks are removed in one call. The list is then emptied, so a later QUIT
			// finds nothing left to remove.
			C.Msg.Qm.In.Remove(_messagesMarkedAsDeleted, true);
			_messagesMarkedAsDeleted.Clear();
		}

		private string handleNoopCommand()
		{
			return "+OK" + "\r\n";
		}

		private string handleRsetCommand()
		{
			// Clears the marks, then reports the same totals as STAT in sentence form, such as
			// "+OK maildrop has 2 messages (200 octets)".
			unmarkMessagesMarkedAsDeleted();

			int inboxCount = inboxCache.Count;
			int inboxSize = 0;

			for (int i = 0; i < inboxCount; i++)
			{
				string email = OzEmailServerCommon.EnvToEmail(inboxCache[i], ConfigOfEmailPopServer.Pop3Domain);
				inboxSize += email.Length;
			}

			return "+OK maildrop has " + inboxCount.ToString() + " messages (" + inboxSize.ToString() + " octets)\r\n";
		}

		private void unmarkMessagesMarkedAsDeleted()
		{
			if (_messagesMarkedAsDeleted == null)
			{
				return;
			}

			_messagesMarkedAsDeleted.Clear();
		}

		private string handleTopCommand(string arguments)
		{
			if (string.IsNullOrEmpty(arguments) == true)
			{
				return errNoSuchMessage();
			}

			// Split() with no arguments splits on any whitespace character and keeps empty
			// entries. "1 10" gives two parts, but "1  10" with two spaces gives three and is
			// rejected.
			var parts = arguments.Split();
			if (parts.Length != 2)
			{
				return errNoSuchMessage();
			}

			int messageNumber;
			if (int.TryParse(parts[0], out messageNumber) == false)
			{
				return errNoSuchMessage();
			}
			if (messageNumber < 1)
			{
				return errNoSuchMessage();
			}
			if (inboxCache.Count < messageNumber)
			{
				return errNoSuchMessage(", only " + inboxCache.Count.ToString() + " messages in maildrop");
			}

			int numberOfLines;
			if (int.TryParse(parts[1], out numberOfLines) == false)
			{
				return errNoSuchMessage();
			}
			// Zero is accepted; GetMessageBodyEncoded decides how much of the body a given count
			// yields.
			if (numberOfLines < 0)
			{
				return errNoSuchMessage();
			}

			var message = inboxCache[messageNumber - 1];

			return createResponseForTopCommand(message, numberOfLines);
		}
		private string createResponseForTopCommand(OzMessageDeliveryTask message, int numberOfLines)
		{
			StringBuilder response = new StringBuilder();
			response.Append("+OK top of message follows" + "\r\n");
			// The headers come first, then a blank line, then the limited body, then the closing
			// dot line.
			response.Append(OzEmailServerCommon.GetMessageHeaders(message, ConfigOfEmailPopServer.Pop3Domain));
			response.Append("\r\n");
			response.Append(OzEmailServerCommon.GetMessageBodyEncoded(message, numberOfLines));
			response.Append(".\r\n");

			return response.ToString();
		}

		private string handleUidlCommand(string arguments)
		{
			if (string.IsNullOrEmpty(arguments) == true)
			{
				return createMultiLineResponseForUidlCommand();
			}

			int messageNumber;
			if (int.TryParse(arguments, out messageNumber) == false)
			{
				return errNoSuchMessage();
			}
			if (messageNumber < 1)
			{
				return errNoSuchMessage();
			}
			if (inboxCache.Count < messageNumber)
			{
				return errNoSuchMessage(", only " + inboxCache.Count.ToString() + " messages in maildrop");
			}

			// The delivery task's ID serves as the message's unique id, both here and in the full
			// listing.
			return "+OK " + messageNumber.ToString() + " " + inboxCache[messageNumber - 1].ID + "\r\n";
		}

		private string createMultiLineResponseForUidlCommand()
		{
			StringBuilder response = new StringBuilder("+OK unique-id listing follows" + "\r\n");
			for (int i = 0; i < inboxCache.Count; i++)
			{
				string responseLine = (i + 1).ToString() + " " + inboxCache[i].ID;
				response.Append(responseLine + "\r\n");
			}
			response.Append(".\r\n");

			return response.ToString();
		}

		/// <summary>
		/// The default text comes first and the extra text after it. For example,
		/// errNoSuchMessage(", only 3 messages in maildrop") gives "-ERR no such message, only 3
		/// messages in maildrop".
		/// </summary>
		private string errNoSuchMessage(string message = "", string defaultMessage = "no such message")
        {
			return "-ERR " + defaultMessage + message + "\r\n";
        }
        #endregion
    }
}
