/*
 * Implements the OZX exchange protocol layer between a message-delivery layer above and a
 * byte-carrying layer below, acting as client or server depending on the config type. Incoming
 * chunks are appended to inputBuffer under _receiveLock, cut into frames of one command byte plus
 * an optional 4-byte length and payload, and dispatched by command ID to the caseCommand_
 * handlers. Outgoing tasks go through PerformSendData, and sent items wait in _underSubmit until a
 * response accepts or rejects them, a client keepalive tick expires them, or a disconnect fails
 * them all. A client logs in on connect and becomes Connected only after a successful login
 * response; a server checks credentials through Auth and refuses Send commands until a login has
 * succeeded.
 */
using OZX;
using Ozeki;
using System;
using System.Collections.Concurrent;

namespace Ozeki
{
    public partial class OzP_OZX : OzP_NetworkServiceWithKeepalive
    {
        public OzP_OZX()
        {
            init();
        }

        public OzP_OZX(OzConf_P_KeepAlive conf) : base(conf)
        {
            init();
        }

        /// <summary>
        /// Shared by both constructors. It starts unauthenticated with an empty submit table and
        /// sets CallSubmitEvents to false; submit outcomes here are reported through the
        /// CallOnSubmit...Force calls when the peer answers.
        /// </summary>
        private void init()
        {
            LogFormatter = new OzLogFormatter_HexBytes();
            _authState = AuthState.NotAuthenticated;
            _underSubmit = new ConcurrentDictionary<string, OzMessageDeliveryTask>();
            CallSubmitEvents = false;
            _receiveLock = new object();
        }

        /// <summary>
        /// Maps the ID a response will carry to the task waiting for it. The _Resp handlers look up
        /// plain message IDs for messages and the ID plus "_SubmitReport" or "_DeliveryReport" for
        /// reports.
        /// </summary>
        private ConcurrentDictionary<string, OzMessageDeliveryTask> _underSubmit;
        private enum AuthState { NotAuthenticated, Authenticated }
        private AuthState _authState;
        private byte[] inputBuffer = new byte[] { };
        private object _receiveLock;

        /// <summary>
        /// PerformSendData relies on this check, because it converts data to OzMessageDeliveryTask
        /// with a plain as-cast.
        /// </summary>
        public override bool IsSupportedDataTypeFromAbove(object data)
        {
            return data is OzMessageDeliveryTask;
        }

        public override bool IsSupportedDataTypeFromBelow(object data)
        {
            return data is OzPDU;
        }

        public override string ToString()
        {
            return "Ozeki exchange";
        }

        /// <summary>
        /// Null when Config is not an OzConf_P_OZXClient, so use it only on client paths such as
        /// SendLoginRequestAsClient.
        /// </summary>
        private OzConf_P_OZXClient ConfClient => Config as OzConf_P_OZXClient;

        /// <summary>
        /// Answers every keepalive with an empty response, whatever the login state.
        /// </summary>
        private void caseCommand_Keepalive(OzPDU_OZX_Keepalive pdu)
        {
            OzPDU_OZX_Keepalive_Resp pdu_resp = new OzPDU_OZX_Keepalive_Resp();
            byte[] pduBytes = pdu_resp.Encode();
            send(pduBytes);
        }

        private void caseCommand_Keepalive_Resp(OzPDU_OZX_Keepalive_Resp pdu)
        {
            KeepAliveTimer.KeepAliveResponseReceived();
        }

        /// <summary>
        /// Passes the peer's delivery notice upward as a Delivered report with SubmitReference set
        /// to the message ID, then acknowledges the notice with the same ID.
        /// </summary>
        private void caseCommand_Send_DeliverySuccess(OzPDU_OZX_Send_DeliverySuccess pdu)
        {
            OzDeliveryReport deliveryReport = new OzDeliveryReport();
            deliveryReport.SubmitReference = pdu.MessageID;
            deliveryReport.DeliveryDate = pdu.DeliveryDate;
            deliveryReport.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.Delivered;
            CallOnDataReceived(deliveryReport);

            OzPDU_OZX_Send_DeliverySuccess_Resp resp = new OzPDU_OZX_Send_DeliverySuccess_Resp();
            resp.MessageID = pdu.MessageID;
            byte[] pduBytes = resp.Encode();
            send(pduBytes);
        }

        private void caseCommand_Send_DeliveryFailed(OzPDU_OZX_Send_DeliveryFailed pdu)
        {
            OzDeliveryReport deliveryReport = new OzDeliveryReport();
            deliveryReport.SubmitReference = pdu.MessageID;
            deliveryReport.DeliveryDate = pdu.DeliveryFailedDate;
            deliveryReport.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.NotDelivered;
            CallOnDataReceived(deliveryReport);

            OzPDU_OZX_Send_DeliveryFailed_Resp resp = new OzPDU_OZX_Send_DeliveryFailed_Resp();
            resp.MessageID = pdu.MessageID;
            byte[] pduBytes = resp.Encode();
            send(pduBytes);
        }

        /// <summary>
        /// Our delivery reports wait under the message ID plus "_DeliveryReport", so an ID "abc"
        /// resolves the entry "abc_DeliveryReport".
        /// </summary>
        private void caseCommand_Send_DeliverySuccess_Resp(OzPDU_OZX_Send_DeliverySuccess_Resp pdu)
        {
            acceptSubmittedMessage(pdu.MessageID + "_DeliveryReport");
        }

        private void caseCommand_Send_DeliveryFailed_Resp(OzPDU_OZX_Send_DeliveryFailed_Resp pdu)
        {
            acceptSubmittedMessage(pdu.MessageID + "_DeliveryReport");
        }

        /// <summary>
        /// Only acknowledged; no report is raised upward for this notice.
        /// </summary>
        private void caseCommand_Send_Failed(OzPDU_OZX_Send_Failed pdu)
        {
            OzPDU_OZX_Send_Failed_Resp resp = new OzPDU_OZX_Send_Failed_Resp();
            resp.MessageID = pdu.MessageID;
            byte[] pduBytes = resp.Encode();
            send(pduBytes);
        }

        /// <summary>
        /// Submit reports wait under the ID plus "_SubmitReport", so both Send_Failed_Resp and
        /// Send_Success_Resp complete the same kind of entry. Failure on the peer's side still
        /// counts as successful delivery of our report.
        /// </summary>
        private void caseCommand_Send_Failed_Resp(OzPDU_OZX_Send_Failed_Resp pdu)
        {
            acceptSubmittedMessage(pdu.MessageID + "_SubmitReport");
        }

        private void caseCommand_Send_Viewed(OzPDU_OZX_Send_Viewed pdu)
        {
            OzPDU_OZX_Send_Viewed_Resp resp = new OzPDU_OZX_Send_Viewed_Resp();
            resp.MessageID = pdu.MessageID;
            byte[] pduBytes = resp.Encode();
            send(pduBytes);
        }

        /// <summary>
        /// Nothing in _underSubmit waits on a viewed acknowledgement, so there is nothing to
        /// resolve.
        /// </summary>
        private void caseCommand_Send_Viewed_Resp(OzPDU_OZX_Send_Viewed_Resp pdu)
        {
        }

        private void caseCommand_Send_Success_Resp(OzPDU_OZX_Send_Success_Resp pdu)
        {
            acceptSubmittedMessage(pdu.MessageID + "_SubmitReport");
        }

        private void caseCommand_Send_Success(OzPDU_OZX_Send_Success pdu)
        {
            OzPDU_OZX_Send_Success_Resp resp = new OzPDU_OZX_Send_Success_Resp();
            resp.MessageID = pdu.MessageID;
            byte[] pduBytes = resp.Encode();
            send(pduBytes);
        }

        /// <summary>
        /// Runs on each keepalive tick. A server never starts keepalives and marks the tick as
        /// answered itself, so its timer sees a response. A client sends a ping and also uses the
        /// tick to expire stale submissions.
        /// </summary>
        protected override void KeepAlivePacketSendToLayerBelow()
        {
            if (!(Config is OzConf_P_OZXClient))
            {
                //If this is a server, we do not have to send keepalive
                KeepAliveTimer.KeepAliveResponseReceived();
                return;
            }

            SendKeepAliveAsClient();

            // Expiry is checked only here, so on a server an entry leaves _underSubmit only
            // through a response or a disconnect.
            rejectExpiredMessages();
        }

        private void SendKeepAliveAsClient()
        {
            OzPDU_OZX_Keepalive pdu = new OzPDU_OZX_Keepalive();
            byte[] pduBytes = pdu.Encode();
            send(pduBytes);
        }

        /// <summary>
        /// A client refuses inbound logins. On a server the credentials go to Auth and the call
        /// waits for its result. Only UserSuccessfullyLoggedIn sets Authenticated; any other status
        /// sends a failed response carrying the result's error message and leaves the state
        /// unchanged.
        /// </summary>
        private void caseCommand_Login(OzPDU_OZX_Login pdu)
        {
            if (Config is OzConf_P_OZXClient)
            {
                returnLoginFailedResp("Cannot accept login request if you are a client");
                return;
            }

            string username = pdu.Username;
            string password = pdu.Password;
            OzAuthenticationRequestSynchronized reqsync = Auth.CallOnLoginRequest(username, password, this);
            if (reqsync.Result.Status == OzAuthenticationStatus.UserSuccessfullyLoggedIn)
            {
                _authState = AuthState.Authenticated;
                returnLoginSuccessResp();
                return;
            }

            returnLoginFailedResp(reqsync.Result.ErrorMessage);
        }

        private void returnLoginSuccessResp()
        {
            OzPDU_OZX_Login_Resp pdu_accepted = new OzPDU_OZX_Login_Resp();
            pdu_accepted.Success = true;
            byte[] pduBytesAccepted = pdu_accepted.Encode();
            send(pduBytesAccepted);
        }

        private void returnLoginFailedResp(string errorMessage)
        {
            OzPDU_OZX_Login_Resp pdu_accepted = new OzPDU_OZX_Login_Resp();
            pdu_accepted.Success = false;
            pdu_accepted.Message = errorMessage;
            byte[] pduBytesAccepted = pdu_accepted.Encode();
            send(pduBytesAccepted);
        }

        /// <summary>
        /// Only valid when Config is an OzConf_P_OZXClient. PerformConnect, its only caller here,
        /// checks that first.
        /// </summary>
        private void SendLoginRequestAsClient()
        {
            OzPDU_OZX_Login pdu = new OzPDU_OZX_Login();
            pdu.Username = ConfClient.Username;
            pdu.Password = ConfClient.Password;
            byte[] pduBytes = pdu.Encode();
            send(pduBytes);
        }

        /// <summary>
        /// A server ignores login responses. A client treats success as going online and failure as
        /// a reason to disconnect.
        /// </summary>
        private void caseCommand_Login_Accepted(OzPDU_OZX_Login_Resp pdu)
        {
            if (Config is OzConf_P_OZXServer)
                return;

            if (pdu.Success)
            {
                HandleLoginSuccess();
                return;
            }

            string error = pdu.Message;
            HandleLoginFailed(error);
        }

        /// <summary>
        /// Until a login has succeeded the message is refused with a Nack carrying its ID.
        /// Otherwise the Ack is sent before CallOnDataReceived, so it reports acceptance rather
        /// than the outcome of local handling.
        /// </summary>
        private void caseCommand_Send(OzPDU_OZX_Send pdu)
        {
            string error = null;
            if (_authState == AuthState.NotAuthenticated)
            {
                error = "Not logged in";
            }
            if (!string.IsNullOrEmpty(error))
            {
                send_Command_Nack(pdu.Message.ID, error);
                return;
            }

            // Both casts require the decoded message to implement IOzxMessage and derive from
            // OzMessage, as OzMessageX does; any other type throws InvalidCastException.
            IOzxMessage msg = (IOzxMessage)pdu.Message;

            OzMessageDeliveryTask task = new OzMessageDeliveryTask((OzMessage)msg);

            send_Command_Ack(msg.ID);

            CallOnDataReceived(task);
        }

        private void send_Command_Ack(string messageID)
        {
            OzPDU_OZX_Send_Resp pdu = new OzPDU_OZX_Send_Resp();
            pdu.Accepted = true;
            pdu.MessageID = messageID;
            byte[] pduBytes = pdu.Encode();
            send(pduBytes);
        }

        private void send_Command_Nack(string messageID, string errorMessage)
        {
            OzPDU_OZX_Send_Resp pdu = new OzPDU_OZX_Send_Resp();
            pdu.Accepted = false;
            pdu.MessageID = messageID;
            pdu.RejectReason = errorMessage;
            byte[] pduBytes = pdu.Encode();
            send(pduBytes);
        }

        /// <summary>
        /// Tries each kind in turn. Each report helper returns true when it handled the task and
        /// has filled the out values. Only a task that neither report helper claims is sent as a
        /// plain message.
        /// </summary>
        protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
        {
            OzMessageDeliveryTask task = data as OzMessageDeliveryTask;
            OzProcResult procResult;
            if (sendSubmitReport(task, out transferReferenceIDorErrorMessage, out procResult))
            {
                return procResult;
            }
            if (sendDeliveryReport(task, out transferReferenceIDorErrorMessage, out procResult))
            {
                return procResult;
            }
            sendMessage(task, out transferReferenceIDorErrorMessage, out procResult);
            return procResult;
        }

        /// <summary>
        /// A second submit with an ID that is already waiting fails the older task first. Each ID
        /// then has at most one waiter, and the earlier caller still gets an outcome.
        /// </summary>
        private void registerMessageForNetworkDeliveryInProgress(string messageID, OzMessageDeliveryTask task)
        {
            OzMessageDeliveryTask olderTask;
            if (_underSubmit.TryRemove(messageID, out olderTask))
            {
                CallOnSubmitFailedForce(olderTask, "Resubmission with same ID");
            }

            // AddOrUpdate stores this task even if another insert for the same key happened after
            // the TryRemove.
            _underSubmit.AddOrUpdate(messageID, task, (key, val) => { return task; });
        }

        /// <summary>
        /// Encodes a new OzMessageX filled from msg, so clearing ToConnection changes only the
        /// outgoing object and not the caller's message.
        /// </summary>
        private byte[] createPDUFromMessage(OzMessage msg)
        {
            OzPDU_OZX_Send pdu = new OzPDU_OZX_Send();

            OzMessageX msgCopy = new OzMessageX();
            msgCopy.M.CopyFrom(msg);
            // The connection the local router sent the message through (this stack's) names nothing
            // the other side should route to.
            if (Stack != null && msgCopy.ToConnection == Stack.ID)
                msgCopy.ToConnection = null;
            pdu.Message = msgCopy;

            return pdu.Encode();
        }

        /// <summary>
        /// An accepted response completes the entry keyed by the plain message ID; a rejection
        /// fails it with the peer's reason.
        /// </summary>
        private void caseCommand_Send_Resp(OzPDU_OZX_Send_Resp pdu)
        {
            if (pdu.Accepted)
            {
                //Handle ok response
                acceptSubmittedMessage(pdu.MessageID);
                return;
            }
            rejectSubmittedMessage(pdu.MessageID, pdu.RejectReason);
        }

        /// <summary>
        /// Empty, unknown, duplicate or late IDs are ignored, because TryRemove lets only the first
        /// response for an ID complete the task. Success is reported with the task's own message ID
        /// as the reference.
        /// </summary>
        private void acceptSubmittedMessage(string messageID)
        {
            if (string.IsNullOrEmpty(messageID))
            {
                return;
            }

            OzMessageDeliveryTask task;
            if (!_underSubmit.TryRemove(messageID, out task))
                return;

            CallOnSubmitSuccessfulForce(task, task.Message.ID);
        }

        private void rejectSubmittedMessage(string messageID, string error)
        {
            if (string.IsNullOrEmpty(messageID)) return;

            OzMessageDeliveryTask task;
            if (!_underSubmit.TryRemove(messageID, out task))
                return;
            CallOnSubmitFailedForce(task, error);
        }

        /// <summary>
        /// ConcurrentDictionary.Keys returns a snapshot, so removing entries inside the loop does
        /// not disturb the iteration.
        /// </summary>
        private void rejectAllUnderSubmit(string error)
        {
            foreach (string messageID in _underSubmit.Keys)
            {
                rejectSubmittedMessage(messageID, error);
            }
        }

        /// <summary>
        /// Uses a 30-second window: a task submitted at second 100 is failed on the first tick
        /// after second 130.
        /// </summary>
        private void rejectExpiredMessages()
        {
            foreach (OzMessageDeliveryTask task in _underSubmit.Values)
            {
                if (task.Message.SubmittedDate.AddSeconds(30) < OzDateTime.Now)
                    rejectSubmittedMessage(task.Message.ID, "Message submit timeout");
            }
        }

        /// <summary>
        /// Drops any partial frame left from an earlier connection and resets the login state. A
        /// client reports Connecting until the login response arrives; a server is Connected at
        /// once but still refuses Send until the peer logs in.
        /// </summary>
        protected override OzConnectionState PerformConnect()
        {
            lock (_receiveLock)
            {
                inputBuffer = new byte[] { };
            }
            _authState = AuthState.NotAuthenticated;
            if (Config is OzConf_P_OZXClient)
            {
                SendLoginRequestAsClient();
                return OzConnectionState.Connecting;
            }
            return OzConnectionState.Connected;
        }

        /// <summary>
        /// Guards against a repeated success response: only the first one changes the state and
        /// reports Connected.
        /// </summary>
        private void HandleLoginSuccess()
        {
            if (_authState == AuthState.NotAuthenticated)
            {
                _authState = AuthState.Authenticated;
                OzLogger.Log(M.LogSource, LogLevel.Info, "Successful login.");
                OzLogger.Log(M.LogSource, LogLevel.Info, "Connection online.");
                SetConnectionState(OzConnectionState.Connected, null);
                return;
            }
            OzLogger.Log(M.LogSource, LogLevel.Info, "Connection was already established. No connection procedure performed.");
        }

        /// <summary>
        /// The error text is the Message field of the server's login response.
        /// </summary>
        private void HandleLoginFailed(string error)
        {
            OzLogger.Log(M.LogSource, LogLevel.Info, "Connection failed. The remote OZX server returned an error. Error: " + error);
            Disconnect();
        }

        /// <summary>
        /// Fails every task still waiting for a response, so none stays pending across a reconnect.
        /// </summary>
        protected override void PerformDisconnect()
        {
            rejectAllUnderSubmit("Connection was disconnected.");
        }

        /// <summary>
        /// Chunks from below need not line up with frames. Each chunk is appended to inputBuffer,
        /// every complete frame is consumed, and the remainder waits for the next chunk. The lock
        /// keeps appends and parsing from interleaving with each other and with the buffer reset in
        /// PerformConnect.
        /// </summary>
        protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
        {
            lock (_receiveLock)
            {
                OzPDU pdu = (OzPDU)data;
                byte[] pduBytes = pdu.Bytes;

                byte[] joined = new byte[inputBuffer.Length + pduBytes.Length];
                Buffer.BlockCopy(inputBuffer, 0, joined, 0, inputBuffer.Length);
                Buffer.BlockCopy(pduBytes, 0, joined, inputBuffer.Length, pduBytes.Length);
                inputBuffer = joined;

                processInputBuffer();
            }
            return PDUReceivedResultType.DoNothing;
        }

        /// <summary>
        /// Keeps parsing while getNextPdu reports leftover bytes that may hold another frame.
        /// </summary>
        private void processInputBuffer()
        {
            do
            {
            } while (getNextPdu());
        }

        /// <summary>
        /// Consumes at most one frame from the front of inputBuffer. A frame is one command byte,
        /// then, for commands with data, a 4-byte length and that many payload bytes. For example,
        /// a length of 10 gives a 15-byte frame; with only 12 bytes buffered the method returns
        /// false and waits. It returns true only when bytes remain after a consumed frame.
        /// </summary>
        private bool getNextPdu()
        {
            if (inputBuffer.Length < 1)
            {
                return false;
            }

            // An unknown command byte leaves no way to find the frame boundary, so the connection
            // is dropped.
            OzPDU_OZX pdu = OzPDU_OZX.GetCommandInstance(inputBuffer[0]);
            if (pdu == null)
            {
                Disconnect();
                return false;
            }

            int curpos = 0;

            if (!pdu.HasData())
            {
                OnPduReceived(pdu);
                // A command without data is exactly one byte long, so only that byte is removed
                // before parsing continues.
                inputBuffer = inputBuffer.Skip(1).ToArray();
                return inputBuffer.Length > 0;
            }

            if (inputBuffer.Length < 1+4)
            {
                return false;
            }
            byte[] lengthBytes = new byte[4];
            Buffer.BlockCopy(inputBuffer, 1, lengthBytes, 0, 4);
            int pos = 0;
            // The length counts only the payload, not the 5 header bytes; a negative value ends
            // the connection.
            int length = CyneTraBytes.BytesToInt(lengthBytes, ref pos);
            if (length < 0)
            {
                Disconnect();
                return false;
            }
            // The payload is incomplete, so the buffer stays intact until more data arrives.
            if (length > inputBuffer.Length - 1 - 4)
            {
                return false;
            }
            pos = 1 + 4;

            // Decoding starts after the header at offset 5. The buffer then advances by the
            // declared length, not by how far DecodeData moved pos.
            OzPDU_OZX.DecodeData(inputBuffer, ref pos, pdu);

            OnPduReceived(pdu);

            curpos = 1 + 4 + length;

            // If the frame used the whole buffer, the loop stops with an empty buffer; otherwise
            // the remainder moves to the front and parsing continues.
            if (inputBuffer.Length == curpos)
            {
                inputBuffer = new byte[] { };
                return false;
            }

            byte[] newbuffer = new byte[inputBuffer.Length - curpos];
            Buffer.BlockCopy(inputBuffer, curpos, newbuffer, 0, newbuffer.Length);
            inputBuffer = newbuffer;
            return true;
        }

        /// <summary>
        /// Command IDs 1 to 16 come in request/response pairs and route to the matching handler.
        /// Unmatched IDs do nothing here.
        /// </summary>
        private void OnPduReceived(OzPDU_OZX pdu)
        {
            switch (pdu.GetCommandID())
            {
                case 1:
                    caseCommand_Login(pdu as OzPDU_OZX_Login);
                    break;
                case 2:
                    caseCommand_Login_Accepted(pdu as OzPDU_OZX_Login_Resp);
                    break;
                case 3:
                    caseCommand_Keepalive(pdu as OzPDU_OZX_Keepalive);
                    break;
                case 4:
                    caseCommand_Keepalive_Resp(pdu as OzPDU_OZX_Keepalive_Resp);
                    break;
                case 5:
                    caseCommand_Send(pdu as OzPDU_OZX_Send);
                    break;
                case 6:
                    caseCommand_Send_Resp(pdu as OzPDU_OZX_Send_Resp);
                    break;
                case 7:
                    caseCommand_Send_Success(pdu as OzPDU_OZX_Send_Success);
                    break;
                case 8:
                    caseCommand_Send_Success_Resp(pdu as OzPDU_OZX_Send_Success_Resp);
                    break;
                case 9:
                    caseCommand_Send_Failed(pdu as OzPDU_OZX_Send_Failed);
                    break;
                case 10:
                    caseCommand_Send_Failed_Resp(pdu as OzPDU_OZX_Send_Failed_Resp);
                    break;
                case 11:
                    caseCommand_Send_DeliverySuccess(pdu as OzPDU_OZX_Send_DeliverySuccess);
                    break;
                case 12:
                    caseCommand_Send_DeliverySuccess_Resp(pdu as OzPDU_OZX_Send_DeliverySuccess_Resp);
                    break;
                case 13:
                    caseCommand_Send_DeliveryFailed(pdu as OzPDU_OZX_Send_DeliveryFailed);
                    break;
                case 14:
                    caseCommand_Send_DeliveryFailed_Resp(pdu as OzPDU_OZX_Send_DeliveryFailed_Resp);
                    break;
                case 15:
                    caseCommand_Send_Viewed(pdu as OzPDU_OZX_Send_Viewed);
                    break;
                case 16:
                    caseCommand_Send_Viewed_Resp(pdu as OzPDU_OZX_Send_Viewed_Resp);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Writes a 2-byte big-endian length and then the data, advancing pos by 2 + data.Length;
        /// pdu must already have room for both.
        /// </summary>
        private void appendData(ref int pos, byte[] pdu, byte[] data)
        {
            Buffer.BlockCopy(Get2ByteLen(data.Length), 0, pdu, pos, 2);
            pos += 2;
            Buffer.BlockCopy(data, 0, pdu, pos, data.Length);
            pos += data.Length;
        }

        /// <summary>
        /// For example, 300 gives {0x01, 0x2C}; lengths above 65535 lose their high bits.
        /// </summary>
        private byte[] Get2ByteLen(int len)
        {
            return new byte[] { (byte)(len >> 8), (byte)(len & 0xff) };
        }

        /// <summary>
        /// Wraps the raw bytes in an OzPDU and calls the base class's PerformSendData directly,
        /// bypassing this class's override and its task handling.
        /// </summary>
        private OzProcResult send(byte[] data, out string transferReferenceIDorErrorMessage)
        {
            OzPDU pdu = new OzPDU(data);

            return base.PerformSendData(pdu, out transferReferenceIDorErrorMessage);
        }

        /// <summary>
        /// Discards the transfer reference or error, so the protocol replies sent through this
        /// overload ignore send failures.
        /// </summary>
        private OzProcResult send(byte[] data)
        {
            OzPDU pdu = new OzPDU(data);
            string error;
            return base.PerformSendData(pdu, out error);
        }
    }
}
