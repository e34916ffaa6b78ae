/*
 * Implements the POP3 server protocol layer that sits on a TCP server and a PDU extractor. Each
 * received line is split into an upper-cased command and an argument string. The line is offered
 * first to CAPA, then to the authorization-state handler, then to the transaction-state handler,
 * and the returned text is sent to the layer below. A successful USER/PASS pair switches to
 * transaction state and loads the bound user's inbox into inboxCache, which every numbered command
 * indexes from 1. DELE only marks messages: QUIT removes the marked ones from the inbox queue, and
 * RSET clears the marks. Replies that end the session set closeAfterWrite, so the connection
 * closes after that write is submitted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq.Expressions;
using System.Text;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzP_EmailPop3Server", Namespace = "Ozeki")]
    public class OzP_EmailPop3Server : OzP_NetworkService
    {
        /// <summary>
        /// Set by USER and kept until the next USER; PASS checks this name together with its own
        /// argument.
        /// </summary>
        private string username = "";

        private string password = "";

        /// <summary>
        /// Set by the POP3 user's HandleClientConnected; openInbox reads its Msg.Qm.In queue, and
        /// QUIT removes marked messages from that queue.
        /// </summary>
        public OzC_NetworkUser_Pop3Server C;

        private const int CLIENTSTATE_AUTH = 0;

        private const int CLIENTSTATE_TRANSACTION = 1;

        /// <summary>
        /// Session state, which a successful PASS alone changes from authorization to transaction.
        /// </summary>
        private int currentState = CLIENTSTATE_AUTH;

        /// <summary>
        /// The inbox list loaded at login; a message number is its position in this list plus one.
        /// It stays null until a login succeeds with C set.
        /// </summary>
        private List<OzMessageDeliveryTask> inboxCache;

        /// <summary>
        /// Raised for replies that should end the session; CallOnSubmitSuccessful disconnects once
        /// such a reply has been submitted.
        /// </summary>
        private bool closeAfterWrite = false;

        private bool Authenticated = false;

        /// <summary>
        /// Messages flagged by DELE; the list is created on the first DELE and cleared by RSET or
        /// after QUIT has removed the flagged messages.
        /// </summary>
        private List<OzMessageDeliveryTask> _messagesMarkedAsDeleted;

        public override bool IsSupportedDataTypeFromBelow(object data)
        {
            // Only string PDUs from the layer below are accepted.
            return data is OzPDUString;
        }

        /// <summary>
        /// Casts the layer's config; the POP3 service pushes this layer with an
        /// OzConf_P_EmailPop3Server, and its Pop3Domain is passed to every message rendering.
        /// </summary>
        public OzConf_P_EmailPop3Server ConfigOfEmailPopServer => (OzConf_P_EmailPop3Server)base.Config;

        public OzP_EmailPop3Server()
        {
        }

        public OzP_EmailPop3Server(OzConf_P conf)
            : base(conf)
        {
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("POP3");
            // The bottom layer's name is appended only when a distinct bottom layer exists, giving
            // for example "POP3 layer of " followed by that layer's text.
            if ((base.LayerBelowToTheBottom != null) && (base.LayerBelowToTheBottom != this))
            {
                stringBuilder.Append(" layer of " + base.LayerBelowToTheBottom.ToString());
            }
            return stringBuilder.ToString();
        }

        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            // Login and close flags are reset on load or create, so a restored layer does not
            // start out authenticated or about to close.
            base.PerformInitLoadedOrCreated(createAction);
            Authenticated = false;
            closeAfterWrite = false;
        }

        protected override OzConnectionState PerformConnect()
        {
            // The listening TCP server's stack is connected without a greeting; a client's stack
            // gets the greeting.
            if (base.LayerBelowToTheBottom is OzP_TCPServer)
            {
                return OzConnectionState.Connected;
            }
            // The greeting must not close the session, so any pending close is cleared before it
            // is sent.
            closeAfterWrite = false;
            string text = clientConnectedGreetingMessage();
            send(text);
            return base.PerformConnect();
        }

        private string clientConnectedGreetingMessage()
        {
            return "+OK OZEKI server ready\r\n";
        }

        public string onLineReceived(OzPDUString pdu, out bool disconnect)
        {
            disconnect = false;

            string msg;
            // Trim strips leading and trailing whitespace, including any CR or LF, before parsing.
            string line = pdu.Str.Trim();

            parseCommand(line, out var command, out var arguments);

            // Order matters: CAPA works in either state, and handleAuth claims every command while
            // in authorization state, so handleTransaction is reached only after login. Whatever
            // it leaves in msg is returned even when it declines, for example "-ERR not supported"
            // for an unknown command.
            if (handleCapa(line, command, arguments, out msg, out disconnect))
            {
                return msg;
            }
            if (handleAuth(line, command, arguments, out msg, out disconnect))
            {
                return msg;
            }

            handleTransaction(line, command, arguments, out msg, out disconnect);
            return msg;
        }

        private void parseCommand(string line, out string ucommand, out string param)
        {
            string text = line;
            param = "";
            // The split happens only at the first space, for example "TOP 3 10" gives command TOP
            // and argument "3 10", while "noop" gives NOOP and an empty argument.
            if (line.IndexOf(' ') > 0)
            {
                string[] array = line.Split(new char[] { ' ' }, 2);
                text = array[0];
                param = array[1];
            }
            ucommand = text.ToUpper(CultureInfo.InvariantCulture);
            param.ToUpper(CultureInfo.InvariantCulture);
        }

        private bool handleCapa(string line, string ucommand, string param, out string ret, out bool disconnect)
        {
            disconnect = false;
            ret = "";
            // CAPA answers in either session state with a multi-line list closed by a lone dot;
            // the listed commands are QUIT plus the ones the transaction dispatcher handles.
            if (ucommand == "CAPA")
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("+OK capability list follows\r\n");
                stringBuilder.Append("QUIT\r\n");
                stringBuilder.Append("STAT\r\n");
                stringBuilder.Append("LIST\r\n");
                stringBuilder.Append("RETR\r\n");
                stringBuilder.Append("DELE\r\n");
                stringBuilder.Append("NOOP\r\n");
                stringBuilder.Append("RSET\r\n");
                stringBuilder.Append("TOP\r\n");
                stringBuilder.Append("UIDL\r\n");
                stringBuilder.Append(".\r\n");
                ret = stringBuilder.ToString();
                return true;
            }
            return false;
        }

        private bool handleAuth(string line, string ucommand, string param, out string ret, out bool disconnect)
        {
            disconnect = false;
            var isAuthState = currentState == CLIENTSTATE_AUTH;
            // Outside authorization state this handler declines every command. Inside it, every
            // command is claimed, so AUTH and unknown commands get a bare -ERR.
            if (!isAuthState)
            {
                ret = "";
                return false;
            }
            if (ucommand == "QUIT")
            {
                ret = "+OK OZEKI server signing off\r\n";
                disconnect = true;
                return true;
            }
            if (ucommand == "USER")
            {
                // USER always succeeds; the name is checked only when PASS arrives.
                username = param;
                ret = "+OK User name accepted, password please\r\n";
                return true;
            }
            if (ucommand == "PASS")
            {
                password = param;
                var acceptUser = handleIn_AuthenticationRequest(username, password);
                // On success the state switches before the inbox is opened; on failure the session
                // ends after the -ERR reply.
                if (acceptUser)
                {
                    currentState = CLIENTSTATE_TRANSACTION;
                    openInbox();
                    ret = "+OK Mailbox open\r\n";
                    return true;
                }
                ret = "-ERR Invalid user name or password\r\n";
                disconnect = true;
                return true;
            }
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
            var isInTransactionState = currentState == CLIENTSTATE_TRANSACTION;
            if (!isInTransactionState)
            {
                return false;
            }
            // In this class QUIT is the only caller of deleteMessagesMarkedAsDeleted, so DELE
            // marks take effect only when the client sends QUIT in transaction state.
            if (ucommand == "QUIT")
            {
                deleteMessagesMarkedAsDeleted();
                ret = "+OK OZEKI server signing off\r\n";
                disconnect = true;
                return true;
            }
            if (handleTransaction(ucommand, param, out ret))
            {
                return true;
            }
            return false;
        }

        private void openInbox()
        {
            if (C == null)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not open inbox. No user found.");
                return;
            }
            // The inbox list is loaded once here, and all numbered commands in this session index
            // this list.
            inboxCache = C.Msg.Qm.In.Select().Query();
        }

        protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
        {
            OzPDUString ozPDUString = data as OzPDUString;
            string text = onLineReceived(ozPDUString, out bool disconnect);
            // |= keeps a close that was requested earlier. The reply is sent first, and the
            // disconnect waits for CallOnSubmitSuccessful.
            closeAfterWrite |= disconnect;
            if (!string.IsNullOrEmpty(text))
            {
                send(text);
            }
            return PDUReceivedResultType.DoNothing;
        }

        /// <summary>
        /// Authenticating the user by username and password.
        /// </summary>
        /// <param name="user">Username</param>
        /// <param name="pass">Password</param>
        /// <returns>True if username and password match</returns>
        private bool handleIn_AuthenticationRequest(string user, string pass)
        {
            // Calling the authentication service
            var authenticationResult = this.Auth.CallOnLoginRequest(user, pass, this.LayerAboveToTheTop);

            // Result handling
            if (authenticationResult.Result == null || authenticationResult.Result.Status != OzAuthenticationStatus.UserSuccessfullyLoggedIn)
            {
                // A null result and any status other than UserSuccessfullyLoggedIn both count as
                // failure; the reason text is appended only when a result exists.
                OzLogger.Log(LogSource, LogLevel.Error, "Login failed for user " + user + "." + (authenticationResult.Result == null ? "" : "Reason: " + authenticationResult.Result.ErrorMessage));
                Authenticated = false;
            }
            else
            {
                OzLogger.Log(LogSource, LogLevel.Info, "Successful login for user " + user + ".");
                Authenticated = true;
            }

            // The same value is stored in Authenticated and returned to handleAuth, which decides
            // the state change from it.
            return Authenticated;
        }

        protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
        {
            transferReferenceIDorErrorMessage = "The E-mail SMTP server cannot be used to deliver messages. This feature is not yet implemented. Use an e-mail client connection instead.";
            // Data sent down from layers above is always refused with an error result.
            return OzProcResult.Error;
        }

        private void send(string str)
        {
            OzPDUString data = new OzPDUString(str);
            // A failed write is logged at debug level and drops the connection.
            if (SendDataToLayerBelow(data, out string msg) == OzProcResult.Error)
            {
                OzLogger.Log(M.LogSource, LogLevel.Debug, "Could not send data to network client: " + str);
                Disconnect();
            }
        }

        public override void CallOnSubmitSuccessful(object pdu, string transferReferneceID)
        {
            base.CallOnSubmitSuccessful(pdu, transferReferneceID);
            // Runs after each submitted write; a reply flagged as final, such as QUIT or a failed
            // PASS, closes the connection only at this point, after that reply has been submitted.
            if (closeAfterWrite)
            {
                Disconnect();
            }
        }

        private bool handleTransaction(string command, string arguments, out string response)
        {
            try
            {
                // Dispatches on the upper-cased command, and true means handled. Any exception
                // from a handler, for example when inboxCache is null because no user was bound at
                // login, is logged and answered with "-ERR unknown error" while still reporting
                // handled.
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
                        response = errNoSuchMessage(defaultMessage: "not supported");
                        return false;
                }
            }
            catch (Exception)
            {
                OzLogger.Log(
                    LogSource,
                    LogLevel.Error,
                    "Error occured while processing command '" +
                    command);
                response = errNoSuchMessage(defaultMessage: "unknown error");
                return true;
            }
        }

        private string handleStatCommand()
        {
            var numberOfMessages = inboxCache.Count;
            var numberOfOctets = 0;
            for (int i = 0; i < numberOfMessages; i++)
            {
                // Each message is rendered with the configured Pop3Domain and the string lengths
                // are summed; for example, two messages of 120 and 80 characters give "+OK 2 200".
                // Messages marked by DELE are still counted.
                var message = OzEmailServerCommon.EnvToEmail(inboxCache[i], ConfigOfEmailPopServer.Pop3Domain);
                numberOfOctets += message.Length;
            }
            return "+OK " + numberOfMessages.ToString() + " " + numberOfOctets.ToString() + "\r\n";
        }

        private string handleListCommand(string arguments)
        {
            // With no argument every message is listed. Otherwise the argument must parse as an
            // integer from 1 to the inbox count; "LIST 5" with 3 messages gives "-ERR no such
            // message, only 3 messages in maildrop".
            if (string.IsNullOrEmpty(arguments))
            {
                // Listing all messages in inbox
                return createMultiLineResponseForListCommand();
            }

            if (!int.TryParse(arguments, out var number))
            {
                return errNoSuchMessage();
            }
            if (number < 1)
            {
                return errNoSuchMessage();
            }
            if (inboxCache.Count < number)
            {
                return errNoSuchMessage(", only " + inboxCache.Count.ToString() + " messages in maildrop");
            }

            var message = OzEmailServerCommon.EnvToEmail(inboxCache[number - 1], ConfigOfEmailPopServer.Pop3Domain);
            return "+OK " + number.ToString() + " " + message.Length.ToString() + "\r\n";
        }

        private string createMultiLineResponseForListCommand()
        {
            var response = new StringBuilder("+OK scan listing follows\r\n");
            // One line per message, numbered from 1 and giving its rendered length, then a lone
            // dot line.
            for (int i = 0; i < inboxCache.Count; i++)
            {
                var message = OzEmailServerCommon.EnvToEmail(inboxCache[i], ConfigOfEmailPopServer.Pop3Domain);
                var statusLine = (i + 1).ToString() + " " + message.Length.ToString();
                response.Append(statusLine + "\r\n");
            }
            response.Append(".\r\n");
            return response.ToString();
        }

        private string handleRetrCommand(string arguments)
        {
            if (!int.TryParse(arguments, out var number))
            {
                return errNoSuchMessage();
            }
            if (number < 1)
            {
                return errNoSuchMessage();
            }
            if (inboxCache.Count < number)
            {
                return errNoSuchMessage(", only " + inboxCache.Count.ToString() + " messages in maildrop");
            }

            // The reply is a status line with the rendered length, then the rendered message, then
            // the terminating dot line.
            var message = OzEmailServerCommon.EnvToEmail(inboxCache[number - 1], ConfigOfEmailPopServer.Pop3Domain);
            return "+OK " + message.Length.ToString() + " octects\r\n" +
                message +
                ".\r\n";
        }

        private string handleDeleCommand(string arguments)
        {
            if (!int.TryParse(arguments, out var number))
            {
                return errNoSuchMessage();
            }
            if (number < 1)
            {
                return errNoSuchMessage();
            }
            if (inboxCache.Count < number)
            {
                return errNoSuchMessage(", only " + inboxCache.Count.ToString() + " messages in maildrop");
            }

            // The message stays in inboxCache, so the numbers of the other messages do not shift.
            // A second DELE on the same number answers, for example, "-ERR message 2 already
            // deleted".
            var message = inboxCache[number - 1];
            var success = markMessageAsDeleted(message);
            if (!success)
            {
                return errNoSuchMessage(defaultMessage: "message " + number.ToString() + " already deleted");
            }
            return "+OK message " + number.ToString() + " deleted\r\n";
        }

        private bool markMessageAsDeleted(OzMessageDeliveryTask deliveryTask)
        {
            if (_messagesMarkedAsDeleted == null)
            {
                _messagesMarkedAsDeleted = new List<OzMessageDeliveryTask>();
            }
            // Contains compares tasks with Equals; a task that is already marked gives false and
            // is not added again.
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
            // All marked tasks are removed from the inbox queue in one call, then the marks are
            // cleared so a later call does nothing.
            C.Msg.Qm.In.Remove(_messagesMarkedAsDeleted, true);
            _messagesMarkedAsDeleted.Clear();
        }

        private string handleNoopCommand()
        {
            return "+OK\r\n";
        }

        private string handleRsetCommand()
        {
            // The DELE marks are cleared first. The reply then reports the count and total
            // rendered length of the inbox list, for example "+OK maildrop has 2 messages (200
            // octets)".
            unmarkMessagesMarkedAsDeleted();

            var numberOfMessages = inboxCache.Count;
            var numberOfOctets = 0;
            for (int i = 0; i < numberOfMessages; i++)
            {
                var message = OzEmailServerCommon.EnvToEmail(inboxCache[i], ConfigOfEmailPopServer.Pop3Domain);
                numberOfOctets += message.Length;
            }
            return "+OK maildrop has "
                + numberOfMessages.ToString()
                + " messages (" + numberOfOctets.ToString() + " octets)\r\n";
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
            if (string.IsNullOrEmpty(arguments))
            {
                return errNoSuchMessage();
            }

            // Splitting arguments on white spaces
            var args = arguments.Split();
            if (args.Length != 2)
            {
                return errNoSuchMessage();
            }

            // Checking the message number
            if (!int.TryParse(args[0], out var number))
            {
                return errNoSuchMessage();
            }
            if (number < 1)
            {
                return errNoSuchMessage();
            }
            if (inboxCache.Count < number)
            {
                return errNoSuchMessage(", only " + inboxCache.Count.ToString() + " messages in maildrop");
            }

            // Checking the number of lines
            if (!int.TryParse(args[1], out var numberOfLines))
            {
                return errNoSuchMessage();
            }
            // A line count of 0 is accepted.
            if (numberOfLines < 0)
            {
                return errNoSuchMessage();
            }

            // Response
            var message = inboxCache[number - 1];

            return createResponseForTopCommand(message, numberOfLines);
        }

        private string createResponseForTopCommand(OzMessageDeliveryTask message, int numberOfLines)
        {
            var response = new StringBuilder();
            // The reply is the headers, a blank separator line, the body text that
            // GetMessageBodyEncoded builds from the line count, then the dot line.
            response.Append("+OK top of message follows\r\n");

            // Message headers
            response.Append(OzEmailServerCommon.GetMessageHeaders(message, ConfigOfEmailPopServer.Pop3Domain));
            response.Append("\r\n");

            // Message body
            response.Append(OzEmailServerCommon.GetMessageBodyEncoded(message, numberOfLines));
            response.Append(".\r\n");

            return response.ToString();
        }

        private string handleUidlCommand(string arguments)
        {
            if (string.IsNullOrEmpty(arguments))
            {
                return createMultiLineResponseForUidlCommand();
            }

            if (!int.TryParse(arguments, out var number))
            {
                return errNoSuchMessage();
            }
            if (number < 1)
            {
                return errNoSuchMessage();
            }
            if (inboxCache.Count < number)
            {
                return errNoSuchMessage(", only " + inboxCache.Count.ToString() + " messages in maildrop");
            }
            // The unique-id is the delivery task's ID, and the number is again the 1-based
            // position in inboxCache.
            return "+OK " + number.ToString() + " " + inboxCache[number - 1].ID + "\r\n";
        }

        private string createMultiLineResponseForUidlCommand()
        {
            var response = new StringBuilder("+OK unique-id listing follows\r\n");
            for (int i = 0; i < inboxCache.Count; i++)
            {
                var statusLine = (i + 1).ToString() + " " + inboxCache[i].ID;
                response.Append(statusLine + "\r\n");
            }
            response.Append(".\r\n");
            return response.ToString();
        }

        private string errNoSuchMessage(
            string message="",
            string defaultMessage = "no such message")
        {
            // Callers either append a suffix through message or replace the wording through
            // defaultMessage; defaultMessage "not supported" gives "-ERR not supported".
            return "-ERR " + defaultMessage + message + "\r\n";
        }
    }
}
