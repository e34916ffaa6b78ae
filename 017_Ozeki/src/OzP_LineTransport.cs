/*
 * Line-protocol transport layer that sits between the upper layers and the serial layer below.
 * Incoming PDUs pass a fixed chain of checks: type, Fletcher checksum, transaction-ID and ack
 * handling, then duplicate suppression. After that, transport commands are consumed here and other
 * commands have their "s" and "t" stripped. Outgoing PDUs run as jobs on a single thread module.
 * SubmitPDU stamps, checksums and sends each PDU, then blocks on myMessageSent until an ack, an
 * onerror resend, an ack timeout or a disconnect releases it. PerformConnect must run before any
 * send, because it creates the event, the ack timer and the queue.
 */
namespace Ozeki
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Threading;
    using Ozeki;
    using Timer = System.Timers.Timer;

    [OzA_NiceTypeName("Line protocol transport")]
    [DataContract(Name = "OzP_LineTransport", Namespace = "Ozeki")]
    public class OzP_LineTransport : OzP
    {
        #region Public interface

        public string PortName { get; private set; }

        public override string ToString()
        {
            return "Line protocol transport";
        }

        #endregion

        #region Incoming PDU processing

        /// <summary>
        /// The checksum is checked before the transaction ID is trusted, and the duplicate check
        /// runs last. Any failing step returns InvalidDataReceived.
        /// </summary>
        protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
        {
            OzPDULineProtocol pdu = data as OzPDULineProtocol;
            if (!this.validatePdu(pdu))
            {
                return PDUReceivedResultType.InvalidDataReceived;
            }

            if (!this.validateChecksum(pdu))
            {
                return PDUReceivedResultType.InvalidDataReceived;
            }

            if (!this.handleAckPDU(pdu))
            {
                return PDUReceivedResultType.InvalidDataReceived;
            }

            if (!this.handleDuplicateMessage(pdu))
            {
                return PDUReceivedResultType.InvalidDataReceived;
            }

            // Only PDUs that passed every check become the reference for the next duplicate
            // comparison.
            this._lastCommandReceived = pdu;

            try
            {
                return this.ParseIncomingPDU(pdu) ? PDUReceivedResultType.DoNothing : PDUReceivedResultType.InvalidDataReceived;
            }
            catch (Exception e)
            {
                // Parsing exceptions are logged and turned into InvalidDataReceived instead of
                // propagating to the layer below.
                OzLogger.Log(
                    this.M.LogSource,
                    LogLevel.Normal,
                    $"Error during onDataReceived '{pdu}' on port: '{this.PortName}'. Reason: {e.Message}.");
            }

            return PDUReceivedResultType.InvalidDataReceived;
        }

        /// <summary>
        /// Returns true for application PDUs and for linksetup/linksetup_resp, and false for ack,
        /// onerror and debug, which are fully handled here.
        /// </summary>
        private bool ParseIncomingPDU(OzPDULineProtocol pdu)
        {
            object cmd = OzA_NiceTypeName.GetEnumFromAttributeName(typeof(Commands), pdu.Command);

            // A null result means the command name matches none of the Commands entries, so this
            // is an application PDU; transport-only "s" and "t" are removed before it moves on.
            if (cmd == null)
            {
                if (pdu.Parameters.ContainsKey("s"))
                {
                    pdu.Parameters.Remove("s");
                }

                if (pdu.Parameters.ContainsKey("t"))
                {
                    pdu.Parameters.Remove("t");
                }

                return true;
            }

            switch ((Commands)cmd)
            {
                case Commands.debug:
                    return false;

                case Commands.linksetup:
                case Commands.linksetup_resp:
                    this.processLinkSetupResp(pdu);

                    return true;

                case Commands.ack:
                    this.processCommandAck();

                    return false;

                case Commands.onerror:
                    this.processOnError();

                    return false;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Applies the peer's negotiated settings: "on"/"off" sets AckReplay and
        /// "none"/"fletcher16" sets UseChecksum, both case-insensitively. Any other value leaves
        /// the setting unchanged.
        /// </summary>
        private void processLinkSetupResp(OzPDULineProtocol pdu)
        {
            if (pdu.Parameters.ContainsKey("ack"))
            {
                if (pdu.Parameters["ack"].ToLower() == "on")
                {
                    this.GetConfig().AckReplay = true;
                }

                if (pdu.Parameters["ack"].ToLower() == "off")
                {
                    this.GetConfig().AckReplay = false;
                }
            }

            if (pdu.Parameters.ContainsKey("checksum"))
            {
                if (pdu.Parameters["checksum"].ToLower() == "none")
                {
                    this.GetConfig().UseChecksum = false;
                }

                if (pdu.Parameters["checksum"].ToLower() == "fletcher16")
                {
                    this.GetConfig().UseChecksum = true;
                }
            }

            if (pdu.Parameters.ContainsKey("windowsize"))
            {
                int windowSize = 1;
                int.TryParse(pdu.Parameters["windowsize"], out windowSize);
                this.GetConfig().WindowSize = 1;
            }
        }

        private bool validateChecksum(OzPDULineProtocol pdu)
        {
            if (!this.GetConfig().UseChecksum)
            {
                return true;
            }

            // linksetup is exempt because it is the PDU that negotiates whether checksums are used
            // at all.
            if (pdu.Command == "linksetup")
            {
                return true;
            }

            if (!pdu.Parameters.ContainsKey("s"))
            {
                OzLogger.Log(this.M.LogSource, LogLevel.Warning, "The received PDU does not contain checksum!");
                this.SendOnError();

                return false;
            }

            string checksumOrig = pdu.ToString();
            string hexSerSrc = pdu.Parameters["s"];
            // The checksum covers the text before the last '&', which assumes "s" is the final
            // parameter, as SendCommand arranges by appending it last.
            checksumOrig = checksumOrig.Remove(checksumOrig.LastIndexOf("&"));
            if (!hexSerSrc.Equals(OzChecksumFletcher.GetChecksumHexString(checksumOrig)))
            {
                OzLogger.Log(this.M.LogSource, LogLevel.Warning, "Checksum mismatch!");
                // A corrupt onerror gets no onerror reply, which keeps the two ends from trading
                // error messages forever.
                if (pdu.Command != "onerror")
                {
                    this.SendOnError();
                }

                return false;
            }

            return true;
        }

        private bool validatePdu(OzPDULineProtocol pdu)
        {
            if (pdu == null)
            {
                OzLogger.Log(
                    this.M.LogSource,
                    LogLevel.Normal,
                    "Received data is null or it's type is not OzPDULineProtocol");
                return false;
            }

            return true;
        }

        /// <summary>
        /// A PDU without "t" passes unchecked. A "t" that is not a byte, such as "300", is
        /// rejected. Acks and onerrors must echo our last outgoing ID. Any other PDU records its ID
        /// and may trigger an ack back. debug PDUs are logged and stopped here.
        /// </summary>
        private bool handleAckPDU(OzPDULineProtocol pdu)
        {
            if (!pdu.Parameters.ContainsKey("t"))
            {
                return true;
            }

            byte recTid;
            if (!byte.TryParse(pdu.Parameters["t"], out recTid))
            {
                OzLogger.Log(this.M.LogSource, LogLevel.Warning, "Transaction ID parameter value must be integer!");

                return false;
            }

            if (pdu.Command.Equals("ack") || pdu.Command.Equals("onerror"))
            {
                if (recTid != this.TransactionIDOut)
                {
                    OzLogger.Log(
                        this.M.LogSource,
                        LogLevel.Warning,
                        "ACK transaction ID is wrong, it does not match the PDU we last sent!");

                    return false;
                }
            }
            else
            {
                // TransactionIDInDefined keeps the first PDU after connect from falsely matching
                // the leftover LastTransactionIDIn.
                if (this.TransactionIDInDefined && this.LastTransactionIDIn == recTid)
                {
                    // A repeated ID is only logged; the PDU still passes, and the duplicate check
                    // decides whether it is dropped.
                    OzLogger.Log(this.M.LogSource, LogLevel.Warning, "Ack retransmission requested!");
                }

                this.TransactionIDInDefined = true;
                this.LastTransactionIDIn = recTid;

                if (this.GetConfig().AckReplay && !pdu.Command.Equals("ack") && !pdu.Command.Equals("onerror"))
                {
                    this.SendAckToClient(recTid);
                }

                if (pdu.Command == "debug")
                {
                    OzLogger.Log(this.M.LogSource, LogLevel.Debug, ">>" + pdu.ToString());
                    if (this.GetConfig().AckReplay)
                    {
                        this.SendAckToClient(recTid);
                    }

                    return false;
                }
            }

            return true;
        }

        private bool handleDuplicateMessage(OzPDULineProtocol pdu)
        {
            // Comparing string forms means a byte-identical repeat of the last accepted PDU, same
            // "t" included, is dropped.
            if (this._lastCommandReceived != null && this._lastCommandReceived.ToString() == pdu.ToString())
            {
                OzLogger.Log(this.M.LogSource, LogLevel.Warning, "Last command equals to received pdu!");

                return false;
            }

            return true;
        }

        /// <summary>
        /// Stops the timeout, clears the consecutive-timeout count and releases the SubmitPDU
        /// blocked in waitForAck.
        /// </summary>
        private void processCommandAck()
        {
            this._ackTimerClient.Stop();
            this.ackTimeoutCount = 0;
            this.myMessageSent.Set();
        }

        private void processOnError()
        {
            OzLogger.Log(this.M.LogSource, LogLevel.Warning, "OnError command received!");


            if (this._lastCommandSent != null)
            {
                this.ResendLastCommand();
            }
        }

        /// <summary>
        /// The resend is queued as a priority job. Setting the event releases the sender still
        /// waiting on the original transmission.
        /// </summary>
        private void ResendLastCommand()
        {
            this.myQueue.RunPriorityJobSync(
                "OzP_LineTransport_Receive/ResendLastCommand",
                () => { this.SubmitPDU(this._lastCommandSent); });

            this.ackTimeoutCount = 0;
            this._ackTimerClient.Stop();
            this.myMessageSent.Set();
        }

        #endregion

        #region Outcoming PDU transmission

        protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
        {
            // Non-line PDUs and a queue holding OutBufferMaxSize (100) or more jobs are both
            // reported as "Queue full".
            if (!(data is OzPDULineProtocol) || this.myQueue.QueueSize >= this.OutBufferMaxSize)
            {
                transferReferenceIDorErrorMessage = "Queue full";

                return OzProcResult.Failed;
            }

            this.myQueue.RunJobSync(
                "OzP_LineTransport/PerformSendData",
                () => { this.SubmitPDU((OzPDULineProtocol)data); });

            transferReferenceIDorErrorMessage = string.Empty;

            return OzProcResult.OK;
        }

        private readonly object syncsendbelow = new object();

        private ConcurrentQueue<OzPDU> OutBuffer = new ConcurrentQueue<OzPDU>();

        private int OutBufferMaxSize = 100;

        /// <summary>
        /// Both counters start at 255 so that the first byte increment wraps to 0, making the first
        /// "t" sent "0".
        /// </summary>
        public OzP_LineTransport(OzConf_P_LineTransport config)
            : base(config, "P:LineTransport (" + config.Name + ")")
        {
            config.LineProtocolTransport = this;
            this.TransactionIDOut = 255;
            this.LastTransactionIDIn = 255;
            this.PortName = config.Name;
        }

        /// <summary>
        /// A PDU without "t" gets the next ID, for example 255 → 0. A resent PDU keeps its "t" and
        /// resets TransactionIDOut to it, so the peer's ack still matches. An ack keeps the peer's
        /// ID without touching the counter.
        /// </summary>
        private void SendCommand(OzPDULineProtocol pduLine)
        {
            if (!pduLine.Command.Equals("ack") && !pduLine.Command.Equals("onerror"))
            {
                this._lastCommandSent = pduLine;
            }

            if (!pduLine.Parameters.ContainsKey("t"))
            {
                pduLine.Parameters.Add("t", (++this.TransactionIDOut).ToString());
            }
            else if (pduLine.Command != "ack")
            {
                string strTid = pduLine.Parameters["t"];
                this.TransactionIDOut = byte.Parse(strTid);
            }

            if (pduLine.Parameters.ContainsKey("s"))
            {
                // A stale "s" from an earlier send is removed so the new checksum covers only the
                // body. Adding "s" last puts it after every other parameter.
                pduLine.Parameters.Remove("s");
            }

            if (this.GetConfig().UseChecksum)
            {
                string crc = OzChecksumFletcher.GetChecksumHexString(pduLine.ToString());
                pduLine.Parameters.Add("s", crc);
            }

            // Serialises writes to the layer below, since queued sends and ack or onerror replies
            // from the receive path can overlap.
            lock (this.syncsendbelow)
            {
                this.SendDataToLayerBelow(pduLine, out string strMessage);
            }
        }

        #endregion

        #region Setup link

        /// <summary>
        /// Announces the current ack and checksum modes to the peer. It is queued like any send, so
        /// it waits for an ack when AckReplay is on.
        /// </summary>
        public void SetupLink()
        {
            OzPDULineProtocol linksetup = new OzPDULineProtocol();
            linksetup.Command = "linksetup";
            linksetup.Parameters.Add("ack", this.GetConfig().AckReplay ? "on" : "off");
            linksetup.Parameters.Add("checksum", this.GetConfig().UseChecksum ? "fletcher16" : "none");

            this.myQueue.RunJobSync("OzP_LineTransport/SetupLink", () => { this.SubmitPDU(linksetup); });
        }

        #endregion

        #region Setup ACK/Ping response

        private void SendOnError()
        {
            OzPDULineProtocol pduLine = new OzPDULineProtocol();
            pduLine.Command = "onerror";
            this.SendCommand(pduLine);
        }

        private void SendAckToClient(byte tid)
        {
            OzPDULineProtocol pduLine = new OzPDULineProtocol();
            pduLine.Command = "ack";
            // The ack echoes the peer's transaction ID, which the peer checks against its own last
            // outgoing ID.
            pduLine.Parameters.Add("t", tid.ToString());

            this.SendCommand(pduLine);
        }

        #endregion

        #region Request ACK/Ping response

        /// <summary>Process ack time elapsed.</summary>
        /// <param name="sender">Origin of the event.</param>
        /// <param name="e">      Event information.</param>
        private void _ackTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // quick check
            if (this._lastCommandSent != null)
            {
                // Fires only while a command is outstanding; a timer that elapses with nothing
                // sent does nothing.
                OzLogger.Log(
                    this.M.LogSource,
                    LogLevel.Warning,
                    $"ACK not received for transaction '{this.TransactionIDOut}'!");

                // resend
                {
                    this.myQueue.RunPriorityJobSync(
                        "OzP_LineTransport_Queue/_ackTimer_Elapsed",
                        () => { this.SubmitPDU(this._lastCommandSent); });
                }

                // Stopping the timer and setting the event releases the waiting SubmitPDU so the
                // queued resend can run.
                this._ackTimerClient.Stop();

                this.myMessageSent.Set();

                this.ackTimeoutCount++;

                // The count is cleared by any ack or onerror resend, so the reconnect happens on
                // the sixth consecutive timeout.
                if (this.ackTimeoutCount > 5)
                {
                    this.requestReconnect();
                }
            }
        }

        private void requestReconnect()
        {
            OzLogger.Log(
                this.M.LogSource,
                LogLevel.Warning,
                "Too many ACK timeouts. Connection is broken. Trying to reconnect!");
            // The count is cleared before cycling the connection so the new link starts fresh.
            this.ackTimeoutCount = 0;
            this.Disconnect();
            this.Connect();
        }

        // reconnect if more than 5 ack timeouts appear
        private int ackTimeoutCount = 0;

        private Timer _ackTimerClient;

        private OzThreadModule myQueue;

        private void setupAckTimer()
        {
            this.ackTimeoutCount = 0;
            // The interval comes from AckReplayTimeOut; System.Timers.Timer starts disabled, so
            // waitForAck starts it.
            this._ackTimerClient = new Timer(this.GetConfig().AckReplayTimeOut);
            this._ackTimerClient.Elapsed += this._ackTimer_Elapsed;
        }

        private void killAckTimer()
        {
            Timer ackTimerClient = this._ackTimerClient;
            if (ackTimerClient == null)
            {
                return;
            }

            // Re-reading the field under the timer's lock means two concurrent calls dispose it
            // only once. Unsubscribing first stops a late Elapsed from resending.
            lock (ackTimerClient)
            {
                ackTimerClient = this._ackTimerClient;
                if (ackTimerClient == null)
                {
                    return;
                }

                ackTimerClient.Elapsed -= this._ackTimer_Elapsed;
                ackTimerClient.Stop();
                ackTimerClient.Dispose();
                this._ackTimerClient = null;
            }
        }

        private void SubmitPDU(OzPDULineProtocol pdu)
        {
            // After disconnect, queued jobs become no-ops instead of sending.
            if (this._stopped)
            {
                return;
            }

            // Reset comes before the send, so an ack that arrives immediately sets the event
            // afterwards and is not lost.
            this.myMessageSent.Reset();
            this._lastCommandSent = pdu;
            this.SendCommand(this._lastCommandSent);

            this.waitForAck();
        }

        private const int PostPDUID = 10001;

        /// <summary>
        /// Manual-reset event set by an ack, an onerror resend, an ack timeout or a disconnect;
        /// SubmitPDU resets it before each send.
        /// </summary>
        private ManualResetEvent myMessageSent;

        private byte TransactionIDOut;

        private bool TransactionIDInDefined;

        private byte LastTransactionIDIn;

        private OzPDULineProtocol _lastCommandSent;

        private OzPDULineProtocol _lastCommandReceived;

        private bool _stopped;

        private void waitForAck()
        {
            // Without AckReplay, sends do not block.
            if (this.GetConfig().AckReplay)
            {
                try
                {
                    Timer ackTimerClient = this._ackTimerClient;
                    if (ackTimerClient == null)
                    {
                        // A null timer means the layer is disconnecting, so the method returns
                        // without waiting.
                        return;
                    }

                    ackTimerClient.Stop();
                    ackTimerClient.Start();
                    // Waits with no timeout; release depends on the timer firing or on another
                    // path setting the event.
                    this.myMessageSent.WaitOne();
                    ackTimerClient = this._ackTimerClient;
                    if (ackTimerClient != null)
                    {
                        ackTimerClient.Stop();
                    }
                }
                catch
                {
                    // ignore exception because it possibly signifies dispose of _ackTimerClient
                }
            }
        }

        #endregion

        protected override OzConnectionState PerformConnect()
        {
            // Clears the receive state so a PDU from before the reconnect is not treated as a
            // duplicate. TransactionIDOut is reset so the first "t" is 0 again.
            this._lastCommandReceived = null;
            this._stopped = false;
            this.TransactionIDInDefined = false;
            this.TransactionIDOut = 255;

            if (this.LayerBelow != null)
            {
                // Log messages then go to the same source as the layer below.
                this.M.LogSource = this.LayerBelow.M.LogSource;
            }

            this.myMessageSent = new ManualResetEvent(false);
            this.setupAckTimer();

            this.myQueue = new OzThreadModule("PDUTransportQ");
            this.myQueue.Start();

            return OzConnectionState.Connected;
        }

        protected override void PerformDisconnect()
        {
            // _stopped is set first so queued SubmitPDU jobs return without sending.
            this._stopped = true;
            this.killAckTimer();

            // Releases any sender blocked in waitForAck; without it, StopAndWait could wait on a
            // job that never finishes.
            this.myMessageSent?.Set();

            if (!(this.myQueue is null))
            {
                this.myQueue.StopAndWait(0);
            }
        }

        public OzConf_P_LineTransport GetConfig()
        {
            // A missing or wrongly typed config is replaced by a new one named after the port,
            // which drops any settings it held.
            if (this.Config == null || !(this.Config is OzConf_P_LineTransport))
            {
                this.Config = new OzConf_P_LineTransport(this.PortName);
            }

            return this.Config as OzConf_P_LineTransport;
        }

        #region Nested

        /// <summary>
        /// Transport-level commands matched by their attribute names; other command names are
        /// passed on as application PDUs.
        /// </summary>
        private enum Commands : byte
        {
            [OzA_NiceTypeName("debug")]
            debug = 0,

            [OzA_NiceTypeName("linksetup")]
            linksetup = 1,

            [OzA_NiceTypeName("linksetup_resp")]
            linksetup_resp = 2,

            [OzA_NiceTypeName("ack")]
            ack = 3,

            [OzA_NiceTypeName("onerror")]
            onerror = 4
        }


        #endregion
    }
}
