/*
 * Runs one IMAP session as a protocol layer above a line-splitting layer. Each received line goes,
 * under a session lock, either into a new command built by a factory for the current state or as
 * more data into the command already in progress. Any response is written below with a closing
 * CRLF. Selecting a folder opens a shared mailbox copy, whose update events are pushed to the
 * client only while the idle flag is set. When a command or an error asks for it, the connection
 * is closed after the next write is confirmed.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// This class extends the OzP_NetworkService class
    /// to implement the IMAP protocol
    /// </summary>
    [DataContract(Name = "OzP_EmailImapServer", Namespace = OzNameSpaces.Ozeki)]
    public class OzP_EmailImapServer : OzP_NetworkService
    {
        /// <summary>
        /// Held while a received line is handled and while idle updates are pushed, so the two
        /// never mix on the wire.
        /// </summary>
        private readonly object _sync = new object();

        /// <summary>
        /// Set while the client is idling; only then does SendAllUpdateMessagesIfIdle push changes
        /// without being asked.
        /// </summary>
        private bool _isIdleCommadActive = false;
        private OzQueue _selectedFolder;
        private OzImapMailboxCopy _mailboxCopy;
        public OzC_NetworkUser_ImapServer C; //Getting the C reference from below
        /// <summary>
        /// The flag is only ever set during a session; it is reset to false on connect and on
        /// initialisation.
        /// </summary>
        private bool closeAfterWrite = false; //Close connection after last write to client or not.

        public OzImapStateType CurrentState;
        private OzImapCommand currentCommand;

        public OzP_EmailImapServer() { }

        public OzP_EmailImapServer(OzConf_P conf) : base(conf) { }

        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            base.PerformInitLoadedOrCreated(createAction);
            closeAfterWrite = false;
        }

        public void SendAllUpdateMessagesIfIdle()
        {
            // Checked before the lock too: the caller may hold the shared mailbox lock, which a busy
            // session that is not idling can be waiting for under _sync.
            if (!_isIdleCommadActive) { return; }
            lock (_sync)
            {
                // Checked again under the lock, since the flag or the mailbox may have changed
                // while waiting for it.
                if (!_isIdleCommadActive || _mailboxCopy == null) { return; }
                // Passes 1 as the maxLineCount of the mailbox sync.
                SendAllUpdateMessages(1);
                // Further changes wait until EnableNewTaskNotification is called again.
                DisableNewTaskNotification();
            }
        }

        public void EnableNewTaskNotification() { _isIdleCommadActive = true; }
        public void DisableNewTaskNotification() { _isIdleCommadActive = false; }

        internal object MailboxSync
        {
            // Requires an open mailbox; _mailboxCopy is null otherwise.
            get { return _mailboxCopy.MailboxSync; }
        }

        internal OzImapMailboxCopy Mailbox
        {
            get { return _mailboxCopy;}
        }

        internal OzQueue SelectedFolder
        {
            get { return _selectedFolder;}
        }

        internal void OpenMailbox(OzQueue selectedFolder)
        {
            // Any mailbox already open is closed first, so a session holds at most one mailbox
            // copy.
            CloseMailbox();
            _selectedFolder = selectedFolder;
            // Sessions that open the same folder share one OzImapMailbox through this copy.
            _mailboxCopy = OzImapMailbox.GetCopy(this, _selectedFolder);
            _mailboxCopy.OnUpdateRequired += mailboxCopy_OnUpdateRequired;
            CurrentState = OzImapStateType.Selected;
        }

        internal void CloseMailbox()
        {
            // Does nothing when no mailbox is open, so it is safe to call on disconnect.
            if(_selectedFolder == null || _mailboxCopy == null) { return; }
            _selectedFolder = null;
            // The handler is removed before Dispose, so a disposed copy cannot call back into this
            // session.
            _mailboxCopy.OnUpdateRequired -= mailboxCopy_OnUpdateRequired;
            _mailboxCopy.Dispose();
            _mailboxCopy = null;
            // The session goes back to the authenticated state.
            CurrentState = OzImapStateType.Authenticated;
        }

        private void mailboxCopy_OnUpdateRequired(object sender, EventArgs e)
        {
            SendAllUpdateMessagesIfIdle();
        }

        public int MaxUid
        {
            // This value and UidValidity require an open mailbox, because they read straight from
            // _mailboxCopy.
            get { return _mailboxCopy.MaxUid; }
        }

        public int UidValidity
        {
            get { return _mailboxCopy.UidValidity; }
        }

        public void SendAllUpdateMessages(int maxLineCount = Int32.MaxValue)
        {
            StringBuilder sb = new StringBuilder();
            AppendUpdateMessagesAll(sb, maxLineCount);
            string messages = sb.ToString();

            // With no pending changes nothing is written, rather than an empty line.
            if (string.IsNullOrEmpty(messages)) { return; }
            sendData(messages);
        }

        public void AppendUpdateMessagesAll(StringBuilder sb, int maxLineCount = Int32.MaxValue)
        {
            List<String> lines = _mailboxCopy.SyncMailboxNowAll(maxLineCount);
            appendUpdateMessages(sb, lines);
        }

        public void AppendUpdateMessagesWithoutExpunges(StringBuilder sb)
        {
            List<String> lines = _mailboxCopy.SyncMailboxNowWithoutExpunges();
            appendUpdateMessages(sb, lines);
        }

        public void AppendUpdateMessagesOnlyExpunges(StringBuilder sb)
        {
            List<String> lines = _mailboxCopy.SyncMailboxNowOnlyExpunges();
            appendUpdateMessages(sb, lines);
        }

        private void appendUpdateMessages(StringBuilder sb, List<String> messages)
        {
            if (messages.Count == 0) { return; }
            foreach (string message in messages)
            {
                // Each line gets its own CRLF, so two lines give "A\r\nB\r\n".
                sb.Append(message + "\r\n");
            }
        }

        public override Boolean IsSupportedDataTypeFromBelow(Object data)
        {
            return data is OzPDUString;
        }

        public OzConf_P_EmailImapServer ConfigOfEmailImapServer
        {
            get { return (OzConf_P_EmailImapServer)Config; }
        }

        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Imap");
            // Gives for example "Imap layer of" followed by the bottom layer's text; only "Imap"
            // when there is no other bottom layer.
            if (LayerBelowToTheBottom != null && LayerBelowToTheBottom != this)
            {
                sb.Append(" layer of " + LayerBelowToTheBottom.ToString());
            }
            return sb.ToString();
        }

        protected override OzConnectionState PerformConnect()
        {
            // The listening TCP server's stack is connected without a greeting; a client's stack
            // gets the greeting.
            if (LayerBelowToTheBottom is OzP_TCPServer)
            {
                return OzConnectionState.Connected;
            }

            // The greeting is queued only after the close flag is reset and the state is set to
            // not authenticated, so the first command is parsed in that state.
            closeAfterWrite = false;
            string introduction = clientConnectedGreetingMessage();

            CurrentState = OzImapStateType.NotAuthenticated;
            send(introduction);

            return base.PerformConnect();
        }

        private String clientConnectedGreetingMessage()
        {
            return "* OK [CAPABILITY " + OzImapCommand_Capability.NonAuthenticatedCapabilites() + "] Ozeki ready.\r\n";
        }

        protected override void PerformDisconnect()
        {
            CloseMailbox();
        }

        protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
        {
            // Holding _sync keeps a push from SendAllUpdateMessagesIfIdle out of the middle of a
            // command's response.
            lock (_sync)
            {
                OzPDUString pdu = data as OzPDUString;
                bool disconnectedByClient = false;
                string responseMessage = null;

                try
                {
                    responseMessage = onLineReceived(pdu, out disconnectedByClient);
                }
                catch (Exception ex)
                {
                    OzLogger.Log(M.LogSource, LogLevel.Error, "Could not parse command '" + pdu + "' " + ex.Message);
                    // Any exception drops the command in progress and sends BYE; the connection
                    // closes once that write is confirmed.
                    disconnectedByClient = true;
                    currentCommand = null;
                    responseMessage = "* BYE Server error\r\n";
                }

                // Combined with |=, so a close request already set by a command is not cleared by
                // a later line.
                closeAfterWrite |= disconnectedByClient;
                if (!string.IsNullOrEmpty(responseMessage))
                {
                    sendData(responseMessage);
                }
                return PDUReceivedResultType.DoNothing;
            }
        }

        private void sendData(string text)
        {
            // Adds a missing closing CRLF and logs the text after the last CRLF; for "A OK\r\nB"
            // the logged tail is "\r\nB".
            if (!text.EndsWith("\r\n"))
            {
                int index = text.LastIndexOf("\r\n");
                if (index < 0) { index = 0; }
                String tail = text.Substring(index, text.Length - index);

                OzLogger.Log(LogSource, LogLevel.Warning, "IMAP command response does not end with CRLF: ..." + tail);
                text += "\r\n";
            }
            send(text);
        }

        // Utility method
        private String onLineReceived(OzPDUString pdu, out bool disconnect)
        {
            disconnect = false;
            String line = pdu.Str;
            string tag;
            string command;

            // Parse command + Validation logic in the constructor
            if (currentCommand == null && tryParseCompleteCommand(line, out tag, out command))
            {
                string commandName = CyneTraStrings.ChopFront(ref command, " ");
               
                // Create command by factory class
                currentCommand = OzImapCommandFactory.CreateCommand(commandName, CurrentState); 
                currentCommand.Tag = tag;
                currentCommand.Session = this;

                // A bare command such as "a1 NOOP" has nothing left after its name, so no
                // parameters are appended.
                if(command.Length > 0)
                {
                    currentCommand.AppendCommandParams(command);
                }

                return returnCommandResponseIfPossible();
            }

            // No command is in progress and the line could not be parsed
            if (currentCommand == null)
            {
                currentCommand = OzImapCommandFactory.CreateCommand("BAD", CurrentState); // BAD
                currentCommand.Tag = "1";
                currentCommand.Session = this;
                return returnCommandResponseIfPossible();
            }
            
            // While a command is in progress, each new line is handed to it as more data, even if
            // it looks like a new command.
            currentCommand.AppendCommandData(line);
            return returnCommandResponseIfPossible();
        }

        private bool tryParseCompleteCommand(String line, out String tag, out String command)
        {
            tag = "";
            command = "";

            // Splits at the first space only, so the command text keeps its own spaces.
            string[] temp = line.Trim().Split(new[] { ' ' }, 2);
            if (temp.Length != 2) { return false; }

            tag = temp[0];
            command = temp[1];
            return true;
        }

        private String returnCommandResponseIfPossible()
        {
            // An empty string tells the caller that nothing should be written yet.
            if (!currentCommand.IsResponseAvailable())
            { return ""; } // nothing yet, continue
            String response = currentCommand.GetResponse();

            if (currentCommand.CloseAfterWrite()) { closeAfterWrite = true; }
            // Only a completed command is cleared; one that still needs data keeps receiving the
            // following lines.
            if (currentCommand.IsCompleted()) { currentCommand = null; }

            return response;
        }

        protected override OzProcResult PerformSendData(Object data, out String transferReferenceIDorErrorMessage)
        {
            // Data sent down into this layer from above is always refused with this message.
            String message = "The E-mail SMTP server cannot be used to deliver messages. This feature is not yet implemented. Use an e-mail client connection instead.";
            transferReferenceIDorErrorMessage = message;
            return OzProcResult.Error;
        }

        private void send(String str)
        {
            OzPDUString pdu = new OzPDUString(str);
            String transferReferenceIDorErrorMessage;
            OzProcResult processStatus = SendDataToLayerBelow(pdu, out transferReferenceIDorErrorMessage);
            // A failed write is logged and ends the session.
            if (processStatus == OzProcResult.Error)
            {
                OzLogger.Log(M.LogSource, LogLevel.Warning, "Could not send data to network client: " + str);
                Disconnect();
                return;
            }
        }

        public override void CallOnSubmitSuccessful(Object pdu, String transferReferneceID)
        {
            base.CallOnSubmitSuccessful(pdu, transferReferneceID);
            // The close is done here, after the write is confirmed, so the final response reaches
            // the client before the connection drops.
            if (closeAfterWrite)
            {
                Disconnect();
            }
        }
    }
}
