/*
 * A per-connection IMAP protocol layer. It turns text lines from the layer below into one command
 * object at a time and writes that command's response back down. Line handling runs under _sync,
 * so responses and pushed mailbox notices are never interleaved. Selecting a folder opens a
 * per-session copy of the mailbox, whose update event pushes notices only while the idle flag is
 * set. Closing is deferred: a flag set by a failing or finishing command makes the next successful
 * write disconnect.
 */
using Ozeki.Ext.Email;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace Ozeki
{
	[DataContract(Name = "OzP_EmailImapServer", Namespace = "Ozeki")]
    public class OzP_EmailImapServer :
		OzP_NetworkService
	{
		public OzC_NetworkUser_ImapServer C;

		/// <summary>
		/// Held while a line is processed and while idle notices are sent, so only one of them
		/// writes at a time.
		/// </summary>
		private readonly object _sync = new object();

		/// <summary>
		/// While set, a mailbox change event writes notices straight to the client. The flag is
		/// cleared after one batch.
		/// </summary>
		private bool _isIdleCommadActive;

		/// <summary>
		/// Set together by OpenMailbox and cleared together by CloseMailbox; null means no folder
		/// is selected.
		/// </summary>
		private OzQueue _selectedFolder;
		private OzImapMailboxCopy _mailboxCopy;

		private bool closeAfterWrite;

		public OzImapStateType CurrentState = OzImapStateType.NotAuthenticated;

		/// <summary>
		/// This command stays pending across lines until it reports completion, so continuation
		/// lines are appended to it.
		/// </summary>
		private OzImapCommand currentCommand;

		public override bool IsSupportedDataTypeFromBelow(object data)
		{
			return data is OzPDUString;
		}
		public OzConf_P_EmailImapServer ConfigOfEmailImapServer
		{
			get
			{
				return (OzConf_P_EmailImapServer)Config;
			}
		}
		public OzP_EmailImapServer()
			: base()
		{
		}
		public OzP_EmailImapServer(OzConf_P conf)
			: base(conf)
		{
		}

		public override string ToString()
		{
			StringBuilder result = new StringBuilder();
			result.Append("Imap");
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
			CurrentState = OzImapStateType.NotAuthenticated;
			send(msg);
			return base.PerformConnect();
		}
		private string clientConnectedGreetingMessage()
		{
			return "* OK [CAPABILITY " + OzImapCommand_Capability.NonAuthenticatedCapabilites() + "] Ozeki ready." + "\r\n";
		}

		protected override void PerformDisconnect()
		{
			CloseMailbox();
		}

		public void SendAllUpdateMessagesIfIdle()
		{
			// Checked before the lock too: the caller may hold the shared mailbox lock, which a busy
			// session that is not idling can be waiting for under _sync.
			if (! _isIdleCommadActive)
			{
				return;
			}
			lock (_sync)
			{
				// The check is repeated under the lock because the flag, or the mailbox, may have
				// changed before _sync was acquired.
				if (! _isIdleCommadActive || _mailboxCopy == null)
				{
					return;
				}

				// The copy gets a limit of one line, then the flag is cleared, so later changes
				// wait until notification is enabled again.
				SendAllUpdateMessages(1);
				DisableNewTaskNotification();
			}
		}

		public void EnableNewTaskNotification()
        {
			_isIdleCommadActive = true;
        }
		public void DisableNewTaskNotification()
		{
			_isIdleCommadActive = false;
		}

		internal object MailboxSync
        {
			get
            {
				// Valid only while a folder is selected.
				return _mailboxCopy.MailboxSync;
            }
        }

		internal OzImapMailboxCopy Mailbox
		{
			get
            {
				return _mailboxCopy;
			}
		}
		internal OzQueue SelectedFolder
		{
			get
            {
				return _selectedFolder;
			}
		}

		internal void OpenMailbox(OzQueue selectedFolder)
        {
			// Releasing the previous copy first means reselecting never leaves two event
			// subscriptions behind.
			CloseMailbox();

			_selectedFolder = selectedFolder;
			_mailboxCopy = OzImapMailbox.GetCopy(this, _selectedFolder);

			_mailboxCopy.OnUpdateRequired += mailboxCopy_OnUpdateRequired;

			CurrentState = OzImapStateType.Selected;
		}
		internal void CloseMailbox()
		{
			// Returns early when nothing is selected, so disconnect and OpenMailbox can both call
			// it in any state.
			if (_selectedFolder == null ||
				_mailboxCopy == null)
			{
				return;
			}

			_selectedFolder = null;

			_mailboxCopy.OnUpdateRequired -= mailboxCopy_OnUpdateRequired;
			_mailboxCopy.Dispose();
			_mailboxCopy = null;

			CurrentState = OzImapStateType.Authenticated;
		}

		private void mailboxCopy_OnUpdateRequired(object? sender, EventArgs e)
        {
			SendAllUpdateMessagesIfIdle();
		}

		protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
		{
			lock (_sync)
			{
				OzPDUString line = data as OzPDUString;
				bool disconnect = false;
				string responseData = null;
				try
				{
					responseData = onLineReceived(line, out disconnect);
				}
				catch (Exception ex)
				{
					// Any exception ends the session: the pending command is dropped, an untagged
					// BYE is queued and the close flag is set.
					OzLogger.Log(M.LogSource, LogLevel.Error, "Could not parse command '" + line.ToString() + "' " + ex.Message);
					disconnect = true;
					currentCommand = null;
					responseData = "* BYE Server error\r\n";
				}

				// The OR keeps an earlier close request; a false value here never cancels one.
				this.closeAfterWrite |= disconnect;

				if (string.IsNullOrEmpty(responseData) == false)
				{
					sendData(responseData);
				}

				return PDUReceivedResultType.DoNothing;
			}
		}

		private void sendData(string text)
		{
			// For example, "a OK\r\nb" logs the tail "\r\nb" and is sent as "a OK\r\nb\r\n".
			if (text.EndsWith("\r\n") == false)
			{
				int startIndex = text.LastIndexOf("\r\n");
				if (startIndex < 0)
				{
					startIndex = 0;
				}
				string partOfTextWithoutTrailingCharacters = text.Substring(startIndex, text.Length - startIndex);
				OzLogger.Log(LogSource, LogLevel.Protocol, "IMAP command response does not end with CRLF: ..." + partOfTextWithoutTrailingCharacters);
				text += "\r\n";
			}

			send(text);
		}

		private string onLineReceived(OzPDUString pdu, out bool disconnect)
		{
			disconnect = false;

			string command = pdu.Str;
			// A new command starts only when none is pending and the line splits into a tag and a
			// rest. For "A1 SELECT INBOX", A1 is the tag and ChopFront takes the command name from
			// the front of "SELECT INBOX".
			if (currentCommand == null && tryParseCompleteCommand(command, out string tag, out string restOfCommand))
			{
				string imapCommandName = CyneTraStrings.ChopFront(ref restOfCommand, " ");

				currentCommand = OzImapCommandFactory.CreateCommand(imapCommandName, CurrentState);
				
				currentCommand.Tag = tag;
				currentCommand.Session = this;

				if (restOfCommand.Length > 0)
				{
					currentCommand.AppendCommandParams(restOfCommand);
				}

				return returnCommandResponseIfPossible();
			}

			// A line without a space, such as "NOOP", gets a BAD command tagged "1".
			if (currentCommand == null)
			{
				currentCommand = OzImapCommandFactory.CreateCommand("BAD", CurrentState);
				currentCommand.Tag = "1";
				currentCommand.Session = this;

				return returnCommandResponseIfPossible();
			}

			// While a command is pending, every line is appended to it as data, even one that
			// looks like a new tagged command.
			currentCommand.AppendCommandData(command);

			return returnCommandResponseIfPossible();
		}
		private bool tryParseCompleteCommand(string line, out string tag, out string command)
		{
			tag = "";
			command = "";

			string[] tagAndCommand = line.Trim().Split(new char[] { ' ' }, 2);
			if (tagAndCommand.Length != 2)
			{
				return false;
            }


			tag = tagAndCommand[0];
			command = tagAndCommand[1];

            return true;
		}

		private string returnCommandResponseIfPossible()
		{
			// Returns an empty string while more data is needed, so the caller sends nothing.
			if (currentCommand.IsResponseAvailable() == false)
			{
				return "";
			}

			string response = currentCommand.GetResponse();

			if (currentCommand.CloseAfterWrite() == true)
			{
				this.closeAfterWrite = true;
			}

			// Only a completed command is cleared; otherwise further lines go to it.
			if (currentCommand.IsCompleted())
			{
				currentCommand = null;
			}

			return response;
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

			// This is the deferred close: it runs once a write has been accepted below.
			if (closeAfterWrite == true)
			{
				this.Disconnect();
			}
		}

		public int MaxUid
        {
			get
            {
				return _mailboxCopy.MaxUid;
            }
        }
		public int UidValidity 
		{
			get
			{
				return _mailboxCopy.UidValidity;
			}
		}

		#region Update messages
		public void SendAllUpdateMessages(int maxLineCount = int.MaxValue)
		{
			StringBuilder sb = new StringBuilder();
			AppendUpdateMessagesAll(sb, maxLineCount);
			var updateMessages = sb.ToString();

			if (string.IsNullOrEmpty(updateMessages))
			{
				return;
			}

			sendData(updateMessages);
		}

		/// <summary>
		/// Returns new arrival and expunge messages
		/// </summary>
		public void AppendUpdateMessagesAll(StringBuilder sb,  int maxLineCount = int.MaxValue)
		{
            // SendAllUpdateMessagesIfIdle passes a limit of 1; other callers get int.MaxValue.
            List<string> updateMessages = _mailboxCopy.SyncMailboxNowAll(maxLineCount);
			appendUpdateMessages(sb, updateMessages);
        }
		public void AppendUpdateMessagesWithoutExpunges(StringBuilder sb)
		{
			List<string> updateMessages = _mailboxCopy.SyncMailboxNowWithoutExpunges();
			appendUpdateMessages(sb, updateMessages);
		}
		public void AppendUpdateMessagesOnlyExpunges(StringBuilder sb)
		{
			List<string> updateMessages = _mailboxCopy.SyncMailboxNowOnlyExpunges();
			appendUpdateMessages(sb, updateMessages);
		}
		private void appendUpdateMessages(StringBuilder sb, List<string> messages)
		{
			if (messages.Count == 0)
			{
				return;
			}

			foreach (string msg in messages)
			{
				sb.Append(msg + "\r\n");
			}
        }

        #endregion
    }
}
