/*
 * Sits between message delivery tasks from the layer above and raw byte PDUs from the layer below,
 * turning outgoing messages into send commands and splitting the incoming byte stream into command
 * PDUs. Received bytes are appended to inputBuffer under _receiveLock, cut into frames by
 * getNextPdu and handed to OnPduReceived, whose per-command handlers answer with response PDUs or
 * pass delivery reports and tasks upward. Outgoing tasks wait in _underSubmit, keyed by message
 * ID, until a send response, a failed low-level send, a 30-second timeout or a disconnect settles
 * them. Each connect resets the buffer and the auth state; a client then sends a login and stays
 * Connecting until a successful login response, while a server is Connected at once but accepts
 * send commands only after a successful login.
 */
using System;
using System.Collections.Concurrent;

namespace Ozeki.Smpp
{
public class OzP_OZX : OzP_NetworkServiceWithKeepalive
{
    /// <summary>
    /// Tasks sent but not yet answered, keyed by message ID; AddOrUpdate in PerformSendData lets a
    /// second submit with the same ID replace the earlier task, and every settle path removes the
    /// entry before firing its callback.
    /// </summary>
    private ConcurrentDictionary<string, OzMessageDeliveryTask> _underSubmit;
    /// <summary>
    /// Reset to NotAuthenticated on every PerformConnect; on a server caseCommand_Login sets it and
    /// caseCommand_Send checks it, on a client HandleLoginSuccess uses it to ignore a repeated
    /// success.
    /// </summary>
    private AuthState _authState;
    /// <summary>
    /// Guards inputBuffer while appending and parsing and while it is cleared on connect, so every
    /// command handler reached from parsing runs with this lock held.
    /// </summary>
    private object _receiveLock;

    public override bool IsSupportedDataTypeFromAbove(object data) { return data is OzMessageDeliveryTask; }
    public override bool IsSupportedDataTypeFromBelow(object data) { return data is OzPDU; }
    public override string ToString() { return "Ozeki exchange"; }
    /// <summary>
    /// Null when Config is not a client configuration; it is read only on the client branch of
    /// PerformConnect.
    /// </summary>
    private OzConf_P_OZXClient ConfClient { get { return this.Config as OzConf_P_OZXClient; } }

    #region Receive data

    /// <summary>
    /// Received bytes that do not yet form a complete PDU; processInputBuffer drops consumed bytes
    /// after each parse.
    /// </summary>
    byte[] inputBuffer = new byte[0];

    /// <summary>
    /// A keepalive request from the peer is answered at once, whatever the auth state.
    /// </summary>
    private void caseCommand_Keepalive(OzPDU_OZX_Keepalive pdu)
    {
        OzPDU_OZX_Keepalive_Resp resp = new OzPDU_OZX_Keepalive_Resp();
        byte[] k_resp = resp.Encode();

        send(k_resp);
    }

    private void caseCommand_Keepalive_Resp(OzPDU_OZX_Keepalive_Resp pdu)
    {
        // Completes the cycle started by SendKeepAliveAsClient, so the keepalive timer does not
        // count this round as unanswered.
        KeepAliveTimer.KeepAliveResponseReceived();
    }

    /// <summary>
    /// The message ID becomes the report's SubmitReference so the layer above can match it to its
    /// submit; the acknowledgement is sent after the report is passed up.
    /// </summary>
    private void caseCommand_Send_DeliverySuccess(OzPDU_OZX_Send_DeliverySuccess pdu)
    {
        OzDeliveryReport rep = new OzDeliveryReport();
        rep.SubmitReference = pdu.MessageID;
        rep.DeliveryDate = pdu.DeliveryDate;
        rep.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.Delivered;

        CallOnDataReceived(rep);

        OzPDU_OZX_Send_DeliverySuccess_Resp resp = new OzPDU_OZX_Send_DeliverySuccess_Resp();
        resp.MessageID = pdu.MessageID;
        byte[] dss_resp = resp.Encode();

        send(dss_resp);
    }

    /// <summary>
    /// Mirrors the success case but marks the report NotDelivered and takes its date from
    /// DeliveryFailedDate.
    /// </summary>
    private void caseCommand_Send_DeliveryFailed(OzPDU_OZX_Send_DeliveryFailed pdu)
    {
        OzDeliveryReport rep = new OzDeliveryReport();
        rep.SubmitReference = pdu.MessageID;
        rep.DeliveryDate = pdu.DeliveryFailedDate;
        rep.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.NotDelivered;

        CallOnDataReceived(rep);

        OzPDU_OZX_Send_DeliveryFailed_Resp resp = new OzPDU_OZX_Send_DeliveryFailed_Resp();
        resp.MessageID = pdu.MessageID;
        byte[] dfs_resp = resp.Encode();

        send(dfs_resp);
    }

    /// <summary>
    /// Acknowledgements of our own acknowledgements need no action.
    /// </summary>
    private void caseCommand_Send_DeliverySuccess_Resp(OzPDU_OZX_Send_DeliverySuccess_Resp pdu)
    {}

    private void caseCommand_Send_DeliveryFailed_Resp(OzPDU_OZX_Send_DeliveryFailed_Resp pdu)
    {}

    /// <summary>
    /// Only acknowledged; this neither settles the _underSubmit entry nor raises a delivery report.
    /// </summary>
    private void caseCommand_Send_Failed(OzPDU_OZX_Send_Failed pdu)
    {
        OzPDU_OZX_Send_Failed_Resp resp = new OzPDU_OZX_Send_Failed_Resp();
        resp.MessageID = pdu.MessageID;
        byte[] sf_resp = resp.Encode();

        send(sf_resp);
    }

    private void caseCommand_Send_Failed_Resp(OzPDU_OZX_Send_Failed_Resp pdu)
    {}

    private void caseCommand_Send_Viewed(OzPDU_OZX_Send_Viewed pdu)
    {
        OzPDU_OZX_Send_Viewed_Resp resp = new OzPDU_OZX_Send_Viewed_Resp();
        resp.MessageID = pdu.MessageID;
        byte[] sv_resp = resp.Encode();

        send(sv_resp);
    }

    private void caseCommand_Send_Viewed_Resp(OzPDU_OZX_Send_Viewed_Resp pdu)
    {}

    private void caseCommand_Send_Success_Resp(OzPDU_OZX_Send_Success_Resp pdu)
    {
    }

    /// <summary>
    /// Only acknowledged, like a send-failed notice; pending submits are settled by the send
    /// response instead.
    /// </summary>
    private void caseCommand_Send_Success(OzPDU_OZX_Send_Success pdu)
    {
        OzPDU_OZX_Send_Success_Resp resp = new OzPDU_OZX_Send_Success_Resp();
        resp.MessageID = pdu.MessageID;
        byte[] ss_resp = resp.Encode();
        
        send(ss_resp);
    }

    #endregion


    /// <summary>
    /// Called on each keepalive tick; a side that is not a client marks the response as received
    /// itself so its timer never waits for an answer, and returns before the expiry sweep, which
    /// therefore runs only on clients.
    /// </summary>
    protected override void KeepAlivePacketSendToLayerBelow()
    {
        if (!(Config is OzConf_P_OZXClient))
        {
            // Only clients can send keepalience request
            KeepAliveTimer.KeepAliveResponseReceived();
            return;
        }

        SendKeepAliveAsClient();

        // The timeout sweep rides on the keepalive tick, so a message can stay pending up to 30
        // seconds plus one keepalive period.
        rejectExpiredMessages();
    }

    private void SendKeepAliveAsClient()
    {
        OzPDU_OZX_Keepalive penq = new OzPDU_OZX_Keepalive();
        byte[] penqa_pdu = penq.Encode();

        send(penqa_pdu);
    }

    #region Authentication

    private enum AuthState { NotAuthenticated, Authenticated }

    /// <summary>
    /// Server-side login: a client configuration answers with a failure, otherwise the credentials
    /// go to Auth.CallOnLoginRequest and only a UserSuccessfullyLoggedIn result marks the session
    /// authenticated, so that later send commands are accepted.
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
        OzAuthenticationRequestSynchronized t = Auth.CallOnLoginRequest(username, password, this);
        if (t.Result.Status == OzAuthenticationStatus.UserSuccessfullyLoggedIn)
        {
            _authState = AuthState.Authenticated;
            returnLoginSuccessResp();
            return;
        }

        // Any other status is returned to the peer with the error message from the authentication
        // result.
        returnLoginFailedResp(t.Result.ErrorMessage);
    }

    private void returnLoginSuccessResp()
    {
        OzPDU_OZX_Login_Resp resp = new OzPDU_OZX_Login_Resp();
        resp.Success = true;
        byte[] login_resp = resp.Encode();

        send(login_resp);
    }

    private void returnLoginFailedResp(string errorMessage)
    {
        OzPDU_OZX_Login_Resp resp = new OzPDU_OZX_Login_Resp();
        resp.Success = false;
        resp.Message = errorMessage;
        byte[] login_resp = resp.Encode();

        send(login_resp);
    }

    /// <summary>
    /// Sends the credentials from the client configuration; reached only from the client branch of
    /// PerformConnect, where ConfClient is not null.
    /// </summary>
    private void SendLoginRequestAsClient()
    {
        OzPDU_OZX_Login l = new OzPDU_OZX_Login();
        l.Username = this.ConfClient.Username;
        l.Password = this.ConfClient.Password;
        byte[] login = l.Encode();
            
        send(login);
    }

    /// <summary>
    /// A server ignores login responses; on a client success moves the connection to Connected and
    /// failure logs the peer's message and disconnects.
    /// </summary>
    private void caseCommand_Login_Accepted(OzPDU_OZX_Login_Resp pdu)
    {
        if (Config is OzConf_P_OZXServer) return;

        if (pdu.Success)
        {
            HandleLoginSuccess();
        }
        else
        {
            string result = pdu.Message;
            HandleLoginFailed(result);
        }
    }

    #endregion

    #region Submit message

    /// <summary>
    /// Server-side submit: without a login the command is refused with a nack carrying the
    /// message's own ID so the peer can match it; otherwise the ack goes out before the task is
    /// passed up, so acceptance does not depend on what the layer above does with it.
    /// </summary>
    private void caseCommand_Send(OzPDU_OZX_Send pdu)
    {
        string errorMessage = null;
        if (_authState == AuthState.NotAuthenticated) { errorMessage = "Not logged in"; }

        // errorMessage stays null only when the session is authenticated.
        if (!String.IsNullOrEmpty(errorMessage)) { send_Command_Nack(pdu.Message.ID, errorMessage); }
        else
        {
            OzMessage msg = pdu.Message;
            OzMessageDeliveryTask dTask = new OzMessageDeliveryTask(msg);

            send_Command_Ack(msg.ID);
            CallOnDataReceived(dTask);
        }
    }

    private void send_Command_Ack(string messageID)
    {
        OzPDU_OZX_Send_Resp resp = new OzPDU_OZX_Send_Resp();
        resp.Accepted = true;
        resp.MessageID = messageID;
        byte[] ack_resp = resp.Encode();

        send(ack_resp);
    }

    private void send_Command_Nack(string messageID, string errorMessage)
    {
        OzPDU_OZX_Send_Resp resp = new OzPDU_OZX_Send_Resp();
        resp.Accepted = false;
        resp.MessageID = messageID;
        resp.RejectReason = errorMessage;
        byte[] nack_resp = resp.Encode();
        send(nack_resp);
    }

    #endregion

    #region Send data

    /// <summary>
    /// SubmittedDate is the start point that rejectExpiredMessages measures the timeout from; a
    /// failed low-level send is settled at once as rejected, and the method always returns Done
    /// because outcomes are reported through the submit callbacks.
    /// </summary>
    protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
    {
        OzMessageDeliveryTask task = data as OzMessageDeliveryTask;
        task.Message.SubmittedDate = OzDateTime.Now;
        // Registered before sending so a response that arrives quickly still finds the task.
        _underSubmit.AddOrUpdate(task.Message.ID, task, (key, val) => task);

        byte[] pdu = createPDUFromMessage(task.Message);

        OzProcResult r = send(pdu, out transferReferenceIDorErrorMessage);
        if (r == OzProcResult.Failed) { rejectSubmittedMessage(task.Message.ID, "Could not submit"); }
        return OzProcResult.Done;
    }

    private byte[] createPDUFromMessage(OzMessage msg)
    {
        OzPDU_OZX_Send pdu = new OzPDU_OZX_Send();
        pdu.Message = msg;
        byte[] encodedpdu = pdu.Encode();

        return encodedpdu;
    }

    #endregion

    #region Submit failed/successful

    /// <summary>
    /// The peer's answer to our send command; either branch removes the pending entry and fires the
    /// matching callback.
    /// </summary>
    private void caseCommand_Send_Resp(OzPDU_OZX_Send_Resp pdu)
    {
        if (pdu.Accepted)
        {
            acceptSubmittedMessage(pdu.MessageID);
        }
        else rejectSubmittedMessage(pdu.MessageID, pdu.RejectReason);
    }

    /// <summary>
    /// If the ID is no longer pending, for example because it already expired, TryRemove leaves
    /// task null and the callback still runs with null.
    /// </summary>
    private void acceptSubmittedMessage(string messageID)
    {
        OzMessageDeliveryTask task;
        _underSubmit.TryRemove(messageID, out task);
        CallOnSubmitSuccessfulForce(task, messageID);
    }

    private void rejectSubmittedMessage(string messageID, string error)
    {
        OzMessageDeliveryTask task;
        _underSubmit.TryRemove(messageID, out task);
        CallOnSubmitFailedForce(task, error);
    }

    /// <summary>
    /// ConcurrentDictionary.Keys returns a snapshot, so removing entries inside the loop does not
    /// disturb it.
    /// </summary>
    private void rejectAllUnderSubmit(string error)
    {
        var ids = _underSubmit.Keys;
        foreach (string messageID in ids)
        {
            rejectSubmittedMessage(messageID, error);
        }
    }

    private void rejectExpiredMessages()
    {
        var underSubmit = _underSubmit.Values;
        foreach (OzMessageDeliveryTask task in underSubmit)
        {
            // With SubmittedDate at 0s, a sweep at 31s sees 30s < 31s and rejects; a sweep at
            // exactly 30s does not, because the comparison is strict.
            if (task.Message.SubmittedDate.AddSeconds(30) < OzDateTime.Now) rejectSubmittedMessage(task.Message.ID, "Message submit timeout");
        }
    }
    #endregion

    #region Connection process

    /// <summary>
    /// Clearing the buffer drops partial frames left over from the previous connection; the lock
    /// keeps this from racing a parse in progress.
    /// </summary>
    protected override OzConnectionState PerformConnect()
    {
        lock (_receiveLock)
        {
            inputBuffer = new byte[0];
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
    /// Only the first success changes state and reports Connected; later ones are logged and
    /// ignored.
    /// </summary>
    private void HandleLoginSuccess()
    {
        if (_authState == AuthState.NotAuthenticated)
        {
            _authState = AuthState.Authenticated;
            OzLogger.Log(M.LogSource, LogLevel.Information, "Successful login.");
            OzLogger.Log(M.LogSource, LogLevel.Information, "Connection online.");

            SetConnectionState(OzConnectionState.Connected, null);
        }
        else
            OzLogger.Log(M.LogSource, LogLevel.Information, "Connection was already established. No connection procedure performed.");
    }

    private void HandleLoginFailed(string error)
    {
        OzLogger.Log(M.LogSource, LogLevel.Information, "Connection failed. The remote OZX server returned an error. Error: " + error);
        Disconnect();
    }

    #endregion

    #region Disconnect process

    /// <summary>
    /// Every pending submit fails with the same reason, so no task is left waiting on a response
    /// that can no longer arrive.
    /// </summary>
    protected override void PerformDisconnect()
    {
        rejectAllUnderSubmit("Connection was disconnected.");
    }

    #endregion


    public OzP_OZX() { init(); }
    public OzP_OZX(OzConf_P_KeepAlive conf) : base(conf) { init(); }

    private void init()
    {
        LogFormatter = new OzLogFormatter_HexBytes();
        _authState = AuthState.NotAuthenticated;
        _underSubmit = new ConcurrentDictionary<string, OzMessageDeliveryTask>();
        CallSubmitEvents = false;
        _receiveLock = new object();
    }

    private void appendData(ref int pos, byte[] pdu, byte[] data)
    {
        byte[] len2Byte = Get2ByteLen(data.Length);
        Buffer.BlockCopy(len2Byte, 0, pdu, pos, 2);
        pos += 2;
        Buffer.BlockCopy(data, 0, pdu, pos, data.Length);
        pos += data.Length;
    }

    private byte[] Get2ByteLen(int len)
    {
        byte[] ret = new byte[2];
        ret[0] = (byte)(len >> 8);
        ret[1] = (byte)(len & 0xff);
        return ret;
    }

    /// <summary>
    /// Both overloads wrap the bytes in an OzPDU and hand them to the base send; this one passes
    /// back the lower layer's reference or error text, the other discards it.
    /// </summary>
    private OzProcResult send(byte[] data, out string transferReferenceIDorErrorMessage)
    {
        OzPDU pdu = new OzPDU(data);

        return base.PerformSendData(pdu, out transferReferenceIDorErrorMessage);
    }

    private OzProcResult send(byte[] data)
    {
        OzPDU pdu = new OzPDU(data);
        
        string dummy;
        return base.PerformSendData(pdu, out dummy);
    }

    /// <summary>
    /// The new chunk is appended to the leftover bytes and all complete PDUs are parsed and
    /// dispatched here, so the result is always DoNothing.
    /// </summary>
    protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
    {
        lock (_receiveLock)
        {
            byte[] bufferNew = ((OzPDU)data).Bytes;
            byte[] bufferCat = new byte[inputBuffer.Length + bufferNew.Length];
            Buffer.BlockCopy(inputBuffer, 0, bufferCat, 0, inputBuffer.Length);
            Buffer.BlockCopy(bufferNew, 0, bufferCat, inputBuffer.Length, bufferNew.Length);

            inputBuffer = bufferCat;
            processInputBuffer();
        }

        return PDUReceivedResultType.DoNothing;
    }

    /// <summary>
    /// Example: in a 10-byte buffer with one complete 7-byte PDU followed by a partial one, the
    /// loop stops with offset 7 and the 3 trailing bytes are kept for the next chunk.
    /// </summary>
    private void processInputBuffer()
    {
        int offset = 0;

        while (getNextPdu(ref offset)) ;

        byte[] rest = new byte[inputBuffer.Length - offset];
        Buffer.BlockCopy(inputBuffer, offset, rest, 0, rest.Length);
        inputBuffer = rest;
    }

    /// <summary>
    /// Frame layout: one command byte, then for commands with data a 4-byte length and that many
    /// data bytes; an incomplete frame returns false with offset reset to start, while an unknown
    /// command byte or a negative length discards the whole buffer and disconnects.
    /// </summary>
    private bool getNextPdu(ref int offset)
    {
        if (inputBuffer.Length <= offset) return false;

        int start = offset;
        OzPDU_OZX pdu = OzPDU_OZX.GetCommandInstance(inputBuffer[offset]);
        if (pdu == null) { offset = inputBuffer.Length; Disconnect(); return false; }
        offset++;

        if (!pdu.HasData())
        {
            OnPduReceived(pdu);
            return true;
        }

        // The 4-byte length must be fully present before it is read; BytesToInt moves offset past
        // it.
        if ((inputBuffer.Length) < (offset + 4)) { offset = start; return false; }

        int pdu_length = CyneTraBytes.BytesToInt(inputBuffer, ref offset);
        if (pdu_length < 0) { offset = inputBuffer.Length; Disconnect(); return false; }
        if ((inputBuffer.Length - offset) < pdu_length) { offset = start; return false; }

        int dataStart = offset;
        OzPDU_OZX.DecodeData(inputBuffer, ref offset, pdu);
        // The next frame starts at the declared length, not at wherever DecodeData stopped; with
        // data at 5 and length 20 the next command byte is read at 25.
        offset = dataStart + pdu_length;
        OnPduReceived(pdu);
        return true;
    }

    /// <summary>
    /// Command IDs outside 1 to 16 are ignored; each cast relies on GetCommandInstance having built
    /// the type that matches the ID.
    /// </summary>
    private void OnPduReceived(OzPDU_OZX pdu)
    {
        switch (pdu.GetCommandID())
        {
            case 1:
                caseCommand_Login((OzPDU_OZX_Login)pdu);
                break;
            case 2:
                caseCommand_Login_Accepted((OzPDU_OZX_Login_Resp)pdu);
                break;
            case 3:
                caseCommand_Keepalive((OzPDU_OZX_Keepalive)pdu);
                break;
            case 4:
                caseCommand_Keepalive_Resp((OzPDU_OZX_Keepalive_Resp)pdu);
                break;
            case 5:
                caseCommand_Send((OzPDU_OZX_Send)pdu);
                break;
            case 6:
                caseCommand_Send_Resp((OzPDU_OZX_Send_Resp)pdu);
                break;
            case 7:
                caseCommand_Send_Success((OzPDU_OZX_Send_Success)pdu);
                break;
            case 8:
                caseCommand_Send_Success_Resp((OzPDU_OZX_Send_Success_Resp)pdu);
                break;
            case 9:
                caseCommand_Send_Failed((OzPDU_OZX_Send_Failed)pdu);
                break;
            case 10:
                caseCommand_Send_Failed_Resp((OzPDU_OZX_Send_Failed_Resp)pdu);
                break;
            case 11:
                caseCommand_Send_DeliverySuccess((OzPDU_OZX_Send_DeliverySuccess)pdu);
                break;
            case 12:
                caseCommand_Send_DeliverySuccess_Resp((OzPDU_OZX_Send_DeliverySuccess_Resp)pdu);
                break;
            case 13:
                caseCommand_Send_DeliveryFailed((OzPDU_OZX_Send_DeliveryFailed)pdu);
                break;
            case 14:
                caseCommand_Send_DeliveryFailed_Resp((OzPDU_OZX_Send_DeliveryFailed_Resp)pdu);
                break;
            case 15:
                caseCommand_Send_Viewed((OzPDU_OZX_Send_Viewed)pdu);
                break;
            case 16:
                caseCommand_Send_Viewed_Resp((OzPDU_OZX_Send_Viewed_Resp)pdu);
                break;
        }
    }
}
}
