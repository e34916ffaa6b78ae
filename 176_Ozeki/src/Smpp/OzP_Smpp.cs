/*
 * Implements an SMPP protocol layer between SMS PDUs above and raw byte PDUs below, acting as
 * client or as server depending on whether Config is an OzConf_P_SmppClient. Incoming bytes pass
 * through ProcessDataReceivedFromLayerBelow and are split into header and body by decodePDU. They
 * are then dispatched by role and by whether the command is a response. Outgoing SMS parts become
 * submit_sm (client) or deliver_sm (server) PDUs numbered by SeqNumToSend_GetNext. Each
 * non-response PDU sent is stored in OutstandingPDUs under its sequence number, so the later
 * response can be matched back to its request and the SMS part attached to it. The sequence
 * counter, the pending requests and the bind state are reset on each connect.
 */
using Ozeki.Libs.MessageQueue;
using System;
using System.Collections.Generic;
using System.Text;

namespace Ozeki.Smpp
{
    /// <summary>
    /// One instance serves a single connection. The client or server role is decided at each use by
    /// testing the runtime type of Config, not by a stored flag.
    /// </summary>
    public class OzP_Smpp : OzP_NetworkServiceWithKeepalive
    {
        /// <summary>
        /// Requests still waiting for a response, keyed by the sequence number sent in their
        /// header. Filled by SendToLayerBelow, drained by Received_Resp_AsClient and
        /// Received_Resp_AsServer, and cleared by PerformConnect. Every access locks on the
        /// dictionary itself, because responses may be handled on a different thread from the
        /// sends.
        /// </summary>
        public Dictionary<uint, OzPDU_Smpp> OutstandingPDUs = new Dictionary<uint, OzPDU_Smpp>();

        public OzP_Smpp()
        {
            init();
        }
        public OzP_Smpp(OzConf_P_KeepAlive conf)
            : base(conf)
        {
            init();
        }
        
        /// <summary>
        /// Shared by both constructors. clientLoggedIn starts false here, so a server-side peer
        /// must bind before anything other than bind or unbind is processed.
        /// </summary>
        private void init()
        {
            LogFormatter = new OzSmppLogFormatter();
            clientLoggedIn = false;
            CallSubmitEvents = false;
        }

        /// <summary>
        /// Lock object that guards only _seqNumToSend in SeqNumToSend_GetNext.
        /// </summary>
        private object _seqNumObj = new object();
        /// <summary>
        /// Client-side bind state. It is set to Closed by PerformConnect and moved to a Bound_*
        /// value only by ProcessLoginResponseFromServer. PerformDisconnect reads it to decide
        /// whether an unbind is needed.
        /// </summary>
        private enum SmppConnectionState
        {
            Open,
            Bound_TX,
            Bound_RX,
            Bound_TRX,
            Closed
        }

        /// <summary>
        /// Raised once for each incoming submit_sm in server role. A handler can refuse the message
        /// by setting RejectReason to anything other than ESME_ROK.
        /// </summary>
        public event EventHandler<OzPDUArgsSMSAvailableForSubmit> OnSMSAvailableForSubmission;
        /// <summary>
        /// Keys under which appendTags stores the hex text of each raw submit_sm field in the
        /// TempTags of the SMS passed upward.
        /// </summary>
        public const string PDUTAG_SMPP_PDUBody_SubmitSM = "PduTag_SMPP_PDUBody_SubmitSM";
        public const string PDUTAG_SMPP_ServiceType = "PduTag_SMPP_ServiceType";
        public const string PDUTAG_SMPP_SourceAddress = "PduTag_SMPP_SourceAddress";
        public const string PDUTAG_SMPP_DestAddress = "PduTag_SMPP_DestAddress";
        public const string PDUTAG_SMPP_ESM = "PduTag_SMPP_ESM";
        public const string PDUTAG_SMPP_PID = "PduTag_SMPP_PID";
        public const string PDUTAG_SMPP_PriorityFlag = "PduTag_SMPP_PriorityFlag";
        public const string PDUTAG_SMPP_ScheduledDeliveryTime = "PduTag_SMPP_ScheduledDeliveryTime";
        public const string PDUTAG_SMPP_ValidityPeriod = "PduTag_SMPP_ValidityPeriod";
        public const string PDUTAG_SMPP_RegisteredDelivery = "PduTag_SMPP_RegisteredDelivery";
        public const string PDUTAG_SMPP_ReplaceIfPresent = "PduTag_SMPP_ReplaceIfPresent";
        public const string PDUTAG_SMPP_DataCoding = "PduTag_SMPP_DataCoding";
        public const string PDUTAG_SMPP_DefaultMsgId = "PduTag_SMPP_DefaultMsgId";
        public const string PDUTAG_SMPP_SMLength = "PduTag_SMPP_SMLength";
        public const string PDUTAG_SMPP_SM = "PduTag_SMPP_SM";
        public const string PDUTAG_SMPP_TLVCount = "PduTag_SMPP_TLVCount";
        public const string PDUTAG_SMPP_TLVPrefix = "PduTag_SMPP_TLV";

        /// <summary>
        /// Set on the server side to the command id of the bind request that logged in
        /// successfully. It stays null until then.
        /// </summary>
        public OzSmpp_CommandId.Name? BindMode = null;

        bool clientLoggedIn = false;
        /// <summary>
        /// Only the client role uses this field. Server-side login is tracked by clientLoggedIn
        /// instead.
        /// </summary>
        private SmppConnectionState _connState = SmppConnectionState.Closed;

        /// <summary>
        /// Last sequence number handed out. It starts at 0, so the first number after a connect is
        /// 1.
        /// </summary>
        private uint _seqNumToSend = 0;

        #region throttling
        /// <summary>
        /// Returns true when the SMS must be refused, with the SMPP status to send back in
        /// rejectReason. With no subscriber the message is accepted with ESME_ROK. The handler is
        /// copied to a local first, so an unsubscription between the null check and the call cannot
        /// leave a null delegate to invoke.
        /// </summary>
        private bool processSubmitSM_AsServer_RejectSMS(OzPDU_Smpp PDU_Smpp, out OzSmpp_CommandStatus.StatusName rejectReason)
        {
            EventHandler<OzPDUArgsSMSAvailableForSubmit> eh = OnSMSAvailableForSubmission;

            if (eh == null)
            {
                rejectReason = OzSmpp_CommandStatus.StatusName.ESME_ROK;
                return false;
            }

            OzPDUArgsSMSAvailableForSubmit eArgs = new OzPDUArgsSMSAvailableForSubmit(PDU_Smpp);
            eh(this, eArgs);

            rejectReason = eArgs.RejectReason;

            return rejectReason != OzSmpp_CommandStatus.StatusName.ESME_ROK;
        }
        /// <summary>
        /// Hooks this layer into the throttling layer, but only when the layer directly below is an
        /// OzP_Throttling. For any other layer below, or none, it does nothing. It is called from
        /// processBindPDU_AsServer on each successful bind.
        /// </summary>
        void setupThrottlingErrorHandler()
        {
            if (LayerBelow == null)
                return;

            OzP_Throttling tThrot = LayerBelow as OzP_Throttling;

            if (tThrot == null)
                return;
            
            tThrot.OnThrottlingRelevant += new EventHandler<OzPDUArgsThrottlingRelevant>(PThrottling_OnThrottlingRelevant);

            tThrot.OnThrottlingError += new EventHandler<OzPDUArgsThrottlingError>(PThrottling_OnThrottlingError);
        }
        /// <summary>
        /// Lets the throttling layer count only submit_sm PDUs toward its limits.
        /// </summary>
        void PThrottling_OnThrottlingRelevant(object sender, OzPDUArgsThrottlingRelevant e)
        {
            e.IsRelevant = isThrottlingRelevantPDU((OzPDU)e.PDU);
        }
        /// <summary>
        /// Works on the raw bytes, before any SMPP decoding. In the SMPP header, bytes 4 to 7 hold
        /// the big-endian command_id. The PDU matches only when the three high bytes are zero and
        /// the low byte equals submit_sm.
        /// </summary>
        bool isThrottlingRelevantPDU(OzPDU pdu)
        {
            byte[] rawbuff = pdu.Bytes;

            // The length test demands at least 10 bytes, so indexes 4 to 7 can be read. Shorter
            // buffers are never treated as relevant.
            if (rawbuff.Length > 16 - 7) 
            {
                if (rawbuff[4] == 0 && rawbuff[5] == 0 && rawbuff[6] == 0 && rawbuff[7] == (byte)OzSmpp_CommandId.Name.submit_sm)
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Called when the throttling layer refuses a PDU. A refused submit_sm is answered with
        /// ESME_RTHROTTLED and kept from going further up. Other PDUs leave e untouched. A
        /// submit_sm that cannot be decoded is also held back, but gets no response. decodePDU may
        /// disconnect in that case.
        /// </summary>
        void PThrottling_OnThrottlingError(object sender, OzPDUArgsThrottlingError e)
        {
            OzPDU pdu = (OzPDU)e.PDU;

            if (!isThrottlingRelevantPDU(pdu))
                return;

            OzPDU_Smpp pdu_smpp = null;

            if (!decodePDU(pdu, out pdu_smpp))
            {
                e.LetThrough = false;
                return;
            }

            // The raw bytes are logged here because a throttled PDU never reaches
            // ProcessDataReceivedFromLayerBelow.
            if (ConfigServer.CanLogCommunication)
                OzLogger.Log(M.LogSource, LogLevel.Info, LayerBelowToTheBottom.RemoteEndPoint + " -> " + CyneTraStrings.ToHexString(pdu.Bytes));

            string strIntMessageID = ToIntID(pdu_smpp.ID);

            sendSubmitSMResp(pdu_smpp, OzSmpp_CommandStatus.StatusName.ESME_RTHROTTLED);

            e.LetThrough = false;
        }
        #endregion

        #region KeepAlive

        /// <summary>
        /// Runs on each keepalive tick. In server role nothing is sent and the timer is told a
        /// response arrived, so the server never drops a peer for keepalive. In client role an
        /// enquire_link goes out with a fresh sequence number. Its enquire_link_resp is matched
        /// through OutstandingPDUs and ends in ProcessEnquireLinkResp.
        /// </summary>
        protected override void KeepAlivePacketSendToLayerBelow()
        {
            if (!(Config is OzConf_P_SmppClient))
            {
                KeepAliveTimer.KeepAliveResponseReceived();
                return;
            }

            PDUBody_ENQUIRE_LINK PDUBody = new PDUBody_ENQUIRE_LINK();
            OzSmpp_PDUHeader PDUHeader = new OzSmpp_PDUHeader
                (PDUBody.Length + OzSmpp_PDUHeader.HEADERLENGTH, OzSmpp_CommandId.Name.enquire_link, OzSmpp_CommandStatus.StatusName.ESME_ROK, SeqNumToSend_GetNext());

            MySendToLayerBelow(new OzPDU_Smpp(PDUHeader, PDUBody));
        }

        void ProcessEnquireLinkResp()
        {
            KeepAliveResponseOk();
        }
        #endregion

        #region helpers
        /// <summary>
        /// These are null when Config is of the other role's type, so each must only be used on
        /// code paths that belong to its role.
        /// </summary>
        public OzConf_P_SmppClient ConfigClient  { get { return Config as OzConf_P_SmppClient; } }
        public OzConf_P_SMPPServer ConfigServer { get { return Config as OzConf_P_SMPPServer; } }

        #endregion

        #region server role
        /// <summary>
        /// Unbind is handled before the login check in Received_Command_AsServer, so a peer can
        /// unbind without having bound.
        /// </summary>
        bool isUnBindPDU(OzPDU_Smpp pdu)
        {
            return pdu.Header.CommandId.EValue == OzSmpp_CommandId.Name.unbind;
        }
        /// <summary>
        /// The response reuses the request's sequence number, as SMPP requires for any response.
        /// The login state is not changed here.
        /// </summary>
        void processUnBindPDU_AsServer(OzPDU_Smpp pdu)
        {
            PDUBody_UNBIND_RESP PDUBody = new PDUBody_UNBIND_RESP();
            OzPDU_Smpp Response = new OzPDU_Smpp
            (
                new OzSmpp_PDUHeader(PDUBody.Length + OzSmpp_PDUHeader.HEADERLENGTH, OzSmpp_CommandId.Name.unbind_resp, OzSmpp_CommandStatus.StatusName.ESME_ROK, pdu.Header.SequenceNumber.Value), 
                PDUBody
            );

            SendToLayerBelow(Response);
        }
        /// <summary>
        /// Chooses bind_receiver, bind_transmitter or bind_transceiver from the configured bind
        /// type. Any other value falls back to transceiver. The request is registered in
        /// OutstandingPDUs by the send, and the matching bind_*_resp is routed to
        /// ProcessLoginResponseFromServer.
        /// </summary>
        void SendBindRequestAsClient()
        {            
            PDUBody_BIND PDUBody = new PDUBody_BIND(ConfigClient);

            OzSmpp_PDUHeader PDUHeader;

            switch (ConfigClient.SMPP_Bind.Bind)
            {
                case OzConf_SmppBind.BindType.Receiver:
                    {
                        PDUHeader = new OzSmpp_PDUHeader(PDUBody.Length + OzSmpp_PDUHeader.HEADERLENGTH, OzSmpp_CommandId.Name.bind_receiver, OzSmpp_CommandStatus.StatusName.ESME_ROK, SeqNumToSend_GetNext());
                        break;
                    }
                case OzConf_SmppBind.BindType.Transmitter:
                    {
                        PDUHeader = new OzSmpp_PDUHeader(PDUBody.Length + OzSmpp_PDUHeader.HEADERLENGTH, OzSmpp_CommandId.Name.bind_transmitter, OzSmpp_CommandStatus.StatusName.ESME_ROK, SeqNumToSend_GetNext());
                        break;
                    }
                case OzConf_SmppBind.BindType.Transceiver:
                default:
                    {
                        PDUHeader = new OzSmpp_PDUHeader(PDUBody.Length + OzSmpp_PDUHeader.HEADERLENGTH, OzSmpp_CommandId.Name.bind_transceiver, OzSmpp_CommandStatus.StatusName.ESME_ROK, SeqNumToSend_GetNext());
                        break;
                    }
            }

            OzPDU_Smpp pdu = new OzPDU_Smpp(PDUHeader, PDUBody);

            MySendToLayerBelow(pdu);
        }
        /// <summary>
        /// Handles a deliver_sm_resp in server role. The original deliver_sm carries the SMS part
        /// under the "PduPart" tag, attached by SubmitSmppPDU. That part receives a submit report
        /// and triggers the success or failure callback, depending on the response status.
        /// </summary>
        void ProcessDeliverResp(OzPDU_Smpp request, OzPDU_Smpp response)
        {
            object objPduPart = null;

            // A request without the tag, such as a bind or enquire_link, only gets logged.
            if (!request.Tags.TryGetValue("PduPart", out objPduPart))
            {
                OzLogger.Log(this.M.LogSource, LogLevel.Error, "Could not find referenced PDU for SUBMIT_SM_RESP. " + response.ToString());
                return;
            }

            // If the tag holds something other than an OzPDU_SMS, the response is ignored with no
            // log entry.
            OzPDU_SMS pduPart = request.Tags["PduPart"] as OzPDU_SMS;
            if(pduPart == null)
                return;

            // Unlike in ProcessSubmitResp, the message id is kept as received, without
            // upper-casing.
            string messageReferenceString = ((PDUBody_DELIVER_SM_RESP)response.Body).MessageId.Value;

            if(response.Header.CommandStatus.EValue != OzSmpp_CommandStatus.StatusName.ESME_ROK)
            {
                handleDeliverSMResp_Rejected(response, pduPart, messageReferenceString);
                return;
            }

            handleDeliverSMResp_Accepted(request, pduPart, messageReferenceString);
        }
        /// <summary>
        /// The report carries an empty reference and the status name as error code. The callback
        /// receives the human-readable status text.
        /// </summary>
        private void handleDeliverSMResp_Rejected(OzPDU_Smpp response, OzPDU_SMS pduPart, string messageReferenceString)
        {
            OzSubmitReport.SubmitStatusType submitStatus = OzSubmitReport.SubmitStatusType.Rejected;
            string submissionErrorCode = OzA_NiceTypeName.Get(response.Header.CommandStatus.EValue);

            pduPart.SubmitReport = new OzSubmitReport(ID, submitStatus, "", submissionErrorCode);

            string str_SubmitStatusInfo = OzSmpp_CommandStatus.GetErrorMessage(response.Header.CommandStatus.EValue);

            OzLogger.Log(M.LogSource, LogLevel.Error, "Envelope rejected by SMS client. SMPP error: " + str_SubmitStatusInfo + ". Reference Id: '" + messageReferenceString + "'.");

            CallOnSubmitFailedForce(pduPart, str_SubmitStatusInfo);
        }
        private void handleDeliverSMResp_Accepted(OzPDU_Smpp request, OzPDU_SMS pduPart, string messageReferenceString)
        {
            OzSubmitReport.SubmitStatusType submitStatus = OzSubmitReport.SubmitStatusType.Submitted;

            pduPart.SubmitReport = new OzSubmitReport(ID, submitStatus, messageReferenceString);
            
            CallOnSubmitSuccessfulForce(pduPart, messageReferenceString);
        }
        /// <summary>
        /// Client-side counterpart of ProcessDeliverResp for submit_sm_resp. It uses the same
        /// "PduPart" lookup and branches on the command status.
        /// </summary>
        void ProcessSubmitResp(OzPDU_Smpp request, OzPDU_Smpp response)
        {
            object objPduPart = null;

            if (!request.Tags.TryGetValue("PduPart", out objPduPart))
            {
                OzLogger.Log(this.M.LogSource, LogLevel.Error, "Could not find referenced PDU for SUBMIT_SM_RESP. " + response.ToString());
                return;
            }

            OzPDU_SMS pduPart = request.Tags["PduPart"] as OzPDU_SMS;
            if (pduPart == null)
                return;

            // The SMSC's message id is upper-cased, so every reference stored in a submit report
            // has one consistent letter case.
            string messageReferenceString = ((PDUBody_SUBMIT_SM_RESP)response.Body).MessageId.Value.ToUpperInvariant();

            if (response.Header.CommandStatus.EValue != OzSmpp_CommandStatus.StatusName.ESME_ROK)
            {
                handleSubmitSMResp_Rejected(response, pduPart, messageReferenceString);
                return;
            }

            handleSubmitSMResp_Accepted(request, pduPart, messageReferenceString);
        }
        /// <summary>
        /// The reference id is appended to the log text only when the SMSC returned a non-empty
        /// one.
        /// </summary>
        private void handleSubmitSMResp_Rejected(OzPDU_Smpp response, OzPDU_SMS pduPart, string messageReferenceString)
        {
            OzSubmitReport.SubmitStatusType submitStatus = OzSubmitReport.SubmitStatusType.Rejected;
            string submissionErrorCode = OzA_NiceTypeName.Get(response.Header.CommandStatus.EValue);

            pduPart.SubmitReport = new OzSubmitReport(ID, submitStatus, "", submissionErrorCode);

            string str_SubmitStatusInfo = OzSmpp_CommandStatus.GetErrorMessage(response.Header.CommandStatus.EValue);
            string errorMessage = "Envelope rejected by SMSC. SMPP error: " + str_SubmitStatusInfo;

            if (!string.IsNullOrEmpty(messageReferenceString))
            {
                errorMessage += " Reference Id: '" + messageReferenceString;
            }

            OzLogger.Log(M.LogSource, LogLevel.Error, errorMessage);

            CallOnSubmitFailedForce(pduPart, str_SubmitStatusInfo);
        }
        /// <summary>
        /// The request's sequence number appears in the log, which helps match this entry against
        /// the raw traffic.
        /// </summary>
        private void handleSubmitSMResp_Accepted(OzPDU_Smpp request, OzPDU_SMS pduPart, string messageReferenceString)
        {
            OzSubmitReport.SubmitStatusType submitStatus = OzSubmitReport.SubmitStatusType.Submitted;

            pduPart.SubmitReport = new OzSubmitReport(ID, submitStatus, messageReferenceString);

            if (ConfigClient.CanLogMessages)
            {
                OzLogger.Log(M.LogSource, LogLevel.Info, "Message part sent using sequence number " + request.Header.SequenceNumber.Value.ToString() + ". It was accepted by the SMSC with Reference Id: '" + messageReferenceString + "'.");
            }

            CallOnSubmitSuccessfulForce(pduPart, messageReferenceString);
        }

        /// <summary>
        /// Client-side handler for incoming deliver_sm. The converted SMS is passed upward. A
        /// deliver_sm_resp with ESME_ROK and an empty message id is sent in every case, even when
        /// conversion threw, so the SMSC does not resend a PDU that failed to decode.
        /// </summary>
        void ProcessDeliverSm(OzPDU_Smpp pdu)
        {
            try
            {
                PDUBody_DELIVER_SM body = (PDUBody_DELIVER_SM)pdu.Body;

                OzPDU_SMS r = body.convertToSMSPDU();

                CallOnDataReceived(r);
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not decode incoming PDU. " + ex.Message);
            }

            PDUBody_DELIVER_SM_RESP resp_PDUBody = new PDUBody_DELIVER_SM_RESP();
            resp_PDUBody.MessageId.Value = "";

            OzPDU_Smpp response_PDU = new OzPDU_Smpp(
                new OzSmpp_PDUHeader(resp_PDUBody.Length + OzSmpp_PDUHeader.HEADERLENGTH, OzSmpp_CommandId.Name.deliver_sm_resp, OzSmpp_CommandStatus.StatusName.ESME_ROK, pdu.Header.SequenceNumber.Value),
                resp_PDUBody
            );

            SendToLayerBelow(response_PDU);
        }
        /// <summary>
        /// Server-side send path. The outgoing SMS is converted into a deliver_sm and attached
        /// under "PduPart" for ProcessDeliverResp. The out string is always empty here, because the
        /// real outcome only arrives later in the deliver_sm_resp.
        /// </summary>
        private OzProcResult requestDeliverSM_AsServer(OzPDU_SMS pduPart, out string transferReferenceIDorErrorMessage)
        {
            OzPDU_SMS mt_delivery = pduPart;

            PDUBody_DELIVER_SM pduBody = new PDUBody_DELIVER_SM();
            pduBody.convertFromSMSPDU(mt_delivery);

            transferReferenceIDorErrorMessage = "";
           
            return SubmitSmppPDU(OzSmpp_CommandId.Name.deliver_sm, pduBody, "PduPart", mt_delivery);
        }
        /// <summary>
        /// Shared by submit_sm and deliver_sm sends. A result other than Rejected is reported as
        /// Pending, because success or failure is only known when the matching response arrives and
        /// its handler calls the submit callbacks.
        /// </summary>
        private OzProcResult SubmitSmppPDU(OzSmpp_CommandId.Name CommandID, OzSmpp_PDUSegment smppPduBody, string attachName, object attachValue)
        {
            OzPDU_Smpp outgoingPDU = new OzPDU_Smpp(
                new OzSmpp_PDUHeader(smppPduBody.Length + OzSmpp_PDUHeader.HEADERLENGTH, CommandID, OzSmpp_CommandStatus.StatusName.ESME_ROK, SeqNumToSend_GetNext()),
                smppPduBody);

            // The attachment rides on the PDU object that SendToLayerBelow stores in
            // OutstandingPDUs. That stored object is how response handlers find the SMS part
            // again.
            outgoingPDU.Tags.TryAdd(attachName, attachValue);

            OzProcResult result = SendToLayerBelow(outgoingPDU);
            if (result == OzProcResult.Rejected)
                return result;

            return OzProcResult.Pending;
        }
        /// <summary>
        /// Sent in reply to any command other than bind or unbind received before a successful
        /// bind. It is a generic_nack with ESME_RBINDFAIL, an empty body and the request's sequence
        /// number.
        /// </summary>
        void processUnathorizedRequest(OzPDU_Smpp pdu)
        {
            OzSmpp_PDUSegment PDUBody = new OzSmpp_PDUSegment();

            OzPDU_Smpp PDU_Smpp = new OzPDU_Smpp
            (
                new OzSmpp_PDUHeader
                (
                    PDUBody.Length + OzSmpp_PDUHeader.HEADERLENGTH, OzSmpp_CommandId.Name.generic_nack, OzSmpp_CommandStatus.StatusName.ESME_RBINDFAIL, pdu.Header.SequenceNumber.Value),
                PDUBody
            );

            SendToLayerBelow(PDU_Smpp);
        }
        /// <summary>
        /// Server-side keepalive answer. Enquire_link is only processed after a successful bind.
        /// </summary>
        void processEnquireLink_AsServer(OzPDU_Smpp pdu)
        {
            PDUBody_ENQUIRE_LINK_RESP pdu_Body = new PDUBody_ENQUIRE_LINK_RESP();

            OzPDU_Smpp response_PDU = new OzPDU_Smpp
                (
                    new OzSmpp_PDUHeader 
                    (
                        pdu_Body.Length + OzSmpp_PDUHeader.HEADERLENGTH, OzSmpp_CommandId.Name.enquire_link_resp, OzSmpp_CommandStatus.StatusName.ESME_ROK, pdu.Header.SequenceNumber.Value
                    ),
                    pdu_Body
                );

            SendToLayerBelow(response_PDU);
        }
        /// <summary>
        /// Server-side entry for submit_sm. Subscribers of OnSMSAvailableForSubmission may veto the
        /// message first. A vetoed message gets only a submit_sm_resp carrying the veto status.
        /// </summary>
        void processSubmitSM_AsServer(OzPDU_Smpp PDU_Smpp)
        {
            OzSmpp_CommandStatus.StatusName rejectReason;

            if (processSubmitSM_AsServer_RejectSMS(PDU_Smpp, out rejectReason))
            {
                sendSubmitSMResp(PDU_Smpp, rejectReason);
                return;
            }

            processSubmitSM_AsServer_AcceptSMS(PDU_Smpp);
        }
        /// <summary>
        /// The acceptance response goes out before conversion. If conversion then throws, the peer
        /// has already been told ESME_ROK and the failure is only logged.
        /// </summary>
        void processSubmitSM_AsServer_AcceptSMS(OzPDU_Smpp PDU_Smpp)
        {
            // The id returned to the peer is also stored as the SMS message reference. That way
            // the reference the peer received and the one passed upward are the same.
            string strIntMessageID = ToIntID(PDU_Smpp.ID);

            sendSubmitSMResp(PDU_Smpp, OzSmpp_CommandStatus.StatusName.ESME_ROK, strIntMessageID);

            try
            {
                PDUBody_SUBMIT_SM body = (PDUBody_SUBMIT_SM)PDU_Smpp.Body;

                OzPDU_SMS sms = body.convertToSMSPDU(ConfigServer);

                sms.TP_MR.StringValue = strIntMessageID;

                appendTags(sms, PDU_Smpp);

                CallOnDataReceived(sms);
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not convert received data into incoming SMS PDU. " + ex.Message);
            }
        }
        /// <summary>
        /// Copies the raw bytes of each submit_sm field, as hex text, into TempTags so layers above
        /// can see the PDU exactly as received. TryAdd leaves any key that is already present
        /// unchanged. The PDUTAG_SMPP_TLVPrefix key holds all TLV bytes together as one value.
        /// </summary>
        private void appendTags(OzPDU_SMS smspdu, OzPDU_Smpp smpppdu)
        {
            PDUBody_SUBMIT_SM submitBody = (PDUBody_SUBMIT_SM)smpppdu.Body;

            smspdu.TempTags.TryAdd(PDUTAG_SMPP_PDUBody_SubmitSM, CyneTraStrings.ToHexString(submitBody.OriginalBytes));
            smspdu.TempTags.TryAdd("Protocol", ProtocolName);
            smspdu.TempTags.TryAdd(PDUTAG_SMPP_ServiceType, CyneTraStrings.ToHexString(submitBody.ServiceType.OriginalBytes));
            smspdu.TempTags.TryAdd(PDUTAG_SMPP_SourceAddress, CyneTraStrings.ToHexString(submitBody.SourceAddress.OriginalBytes));
            smspdu.TempTags.TryAdd(PDUTAG_SMPP_DestAddress, CyneTraStrings.ToHexString(submitBody.DestAddress.OriginalBytes));
            smspdu.TempTags.TryAdd(PDUTAG_SMPP_ESM, CyneTraStrings.ToHexString(submitBody.EsmClass.OriginalBytes));
            smspdu.TempTags.TryAdd(PDUTAG_SMPP_PID, CyneTraStrings.ToHexString(submitBody.PID.OriginalBytes));
            smspdu.TempTags.TryAdd(PDUTAG_SMPP_PriorityFlag, CyneTraStrings.ToHexString(submitBody.PriorityFlag.OriginalBytes));
            smspdu.TempTags.TryAdd(PDUTAG_SMPP_ScheduledDeliveryTime, CyneTraStrings.ToHexString(submitBody.ScheduledDeliveryTime.OriginalBytes));
            smspdu.TempTags.TryAdd(PDUTAG_SMPP_ValidityPeriod, CyneTraStrings.ToHexString(submitBody.ValidityPeriod.OriginalBytes));
            smspdu.TempTags.TryAdd(PDUTAG_SMPP_RegisteredDelivery, CyneTraStrings.ToHexString(submitBody.RegisteredDelivery.OriginalBytes));
            smspdu.TempTags.TryAdd(PDUTAG_SMPP_ReplaceIfPresent, CyneTraStrings.ToHexString(submitBody.ReplaceIfPresent.OriginalBytes));
            smspdu.TempTags.TryAdd(PDUTAG_SMPP_DataCoding, CyneTraStrings.ToHexString(submitBody.DataCoding.OriginalBytes));
            smspdu.TempTags.TryAdd(PDUTAG_SMPP_DefaultMsgId, CyneTraStrings.ToHexString(submitBody.DefaultMsgId.OriginalBytes));
            smspdu.TempTags.TryAdd(PDUTAG_SMPP_SMLength, CyneTraStrings.ToHexString(submitBody.SmLength.OriginalBytes));
            smspdu.TempTags.TryAdd(PDUTAG_SMPP_SM, CyneTraStrings.ToHexString(submitBody.ShortMessage.OriginalBytes));
            smspdu.TempTags.TryAdd(PDUTAG_SMPP_TLVPrefix, CyneTraStrings.ToHexString(submitBody.TLVs.OriginalBytes));
        }
        /// <summary>
        /// Builds the submit_sm_resp for a received submit_sm. Only an ESME_ROK response carries a
        /// body with a message id, possibly rewritten by adjustSubmitRefernece. Any other status is
        /// logged and sent with an empty body. The request's sequence number is reused.
        /// </summary>
        private void sendSubmitSMResp(OzPDU_Smpp pdu, OzSmpp_CommandStatus.StatusName status, string submitRef = null)
        {
            OzSmpp_PDUSegment body;

            if (status == OzSmpp_CommandStatus.StatusName.ESME_ROK)
            {
                adjustSubmitRefernece(ref submitRef);

                if (ConfigServer.CanLogMessages)
                    OzLogger.Log(M.LogSource, LogLevel.Info, "Message accepted with SMPP ID: " + submitRef);

                PDUBody_SUBMIT_SM_RESP r = new PDUBody_SUBMIT_SM_RESP();
                r.MessageId.Value = submitRef;

                body = r;
            }
            else
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Message rejected. Reason: " + string.Format("0x{0:X}", status) + ". " + OzSmpp_CommandStatus.GetErrorMessage(status));

                body = new OzSmpp_PDUSegment();
            }

            OzPDU_Smpp rPDU = new OzPDU_Smpp(
                new OzSmpp_PDUHeader(body.Length + OzSmpp_PDUHeader.HEADERLENGTH, OzSmpp_CommandId.Name.submit_sm_resp, status, pdu.Header.SequenceNumber.Value),
                body
            );

            SendToLayerBelow(rPDU);
        }
        /// <summary>
        /// Only acts when the server configuration asks for hex references and the reference parses
        /// as a long. A null or non-numeric reference is returned unchanged. The parsed value is
        /// converted by CyneTraStrings.OzIntToHex and then lower-cased if configured.
        /// </summary>
        private void adjustSubmitRefernece(ref string submitRef)
        {
            if (!ConfigServer.SubmitReferenceFormatInHex)
                return;

            long tLongRef;
            if (!long.TryParse(submitRef, out tLongRef))
                return;

            string strHexRef = CyneTraStrings.OzIntToHex(tLongRef);

            if (ConfigServer.SubmitReferenceFormatInLowerCase)
                strHexRef = strHexRef.ToLowerInvariant();

            submitRef = strHexRef;
        }

        /// <summary>
        /// Turns any string into a string of decimal digits, one digit per character, taken as the
        /// character code modulo 10. For example, "AB" gives 65 % 10 = 5 and 66 % 10 = 6, so the
        /// result is "56". An empty input gives "".
        /// </summary>
        public static string ToIntID(string strMessageID)
        {
            string strIntID = "";

            for (int iChar = 0; iChar < strMessageID.Length; iChar++)
            {
                int k = (strMessageID[iChar] % 10);
                strIntID += k;
            }

            // A leading zero is replaced by 1. For example, "(A" gives 40 % 10 = 0 and 5, so "05"
            // becomes "15". The result therefore never starts with 0.
            if ((strIntID.Length > 0) && (strIntID[0] == '0'))
            {
                strIntID = "1" + strIntID.Substring(1);
            }

            // Longer results keep only the last 10 digits. Those digits could start with 0, so the
            // same leading-zero fix is applied again.
            if (strIntID.Length > 10)
            {
                strIntID = strIntID.Substring(strIntID.Length - 10);

                if (strIntID[0] == '0')
                    strIntID = "1" + strIntID.Substring(1);
            }

            return strIntID;
        }
        bool isBindPDU(OzPDU_Smpp pdu)
        {
            return (pdu.Header.CommandId.EValue == OzSmpp_CommandId.Name.bind_transceiver) || 
                (pdu.Header.CommandId.EValue == OzSmpp_CommandId.Name.bind_transmitter) ||
                (pdu.Header.CommandId.EValue == OzSmpp_CommandId.Name.bind_receiver);
        }
        /// <summary>
        /// Authenticates the bind through Auth.CallOnLoginRequest using the system id and password.
        /// The response command type matches the bind type that was requested. On failure the
        /// response carries ESME_RBINDFAIL and a body whose fields were never created.
        /// </summary>
        void processBindPDU_AsServer(OzPDU_Smpp pdu)
        {
            PDUBody_BIND pduBody = (PDUBody_BIND)pdu.Body;

            PDUBody_BIND_RESP respPduBody;
            OzSmpp_CommandId.Name respCommandID;

            createResponsePduBody(pdu.Header.CommandId.EValue, out respPduBody, out respCommandID);
            
            OzAuthenticationRequestSynchronized tAuthenRequest = Auth.CallOnLoginRequest(pduBody.SystemId.Value, pduBody.Password.Value, LayerAboveToTheTop);

            OzSmpp_CommandStatus.StatusName status = OzSmpp_CommandStatus.StatusName.ESME_ROK;

            if (tAuthenRequest.Result == null || tAuthenRequest.Result.Status != OzAuthenticationStatus.UserSuccessfullyLoggedIn)
            {
                logFailedLogin(pdu, tAuthenRequest);
                status = OzSmpp_CommandStatus.StatusName.ESME_RBINDFAIL;
            }
            else
            {
                // Set only on this success path. It lets Received_Command_AsServer process
                // submit_sm and enquire_link from this peer.
                clientLoggedIn = true;

                logSuccessfullLogin(pdu);
                setupThrottlingErrorHandler();

                LayerAboveToTheTop.DisplayInfo = pduBody.SystemId.Value;

                // CreateFields and AddFields must run before SystemId is set, or the success
                // response body would have no fields to fill.
                respPduBody.CreateFields();
                respPduBody.AddFields();

                respPduBody.SystemId.Value = "OZEKISYSTEM";

                BindMode = pdu.Header.CommandId.EValue;
            }

            OzPDU_Smpp response_PDU = new OzPDU_Smpp
            (new OzSmpp_PDUHeader(respPduBody.Length + OzSmpp_PDUHeader.HEADERLENGTH, respCommandID, status, pdu.Header.SequenceNumber.Value), respPduBody);

            SendToLayerBelow(response_PDU);
        }
        void logFailedLogin(OzPDU_Smpp pdu, OzAuthenticationRequestSynchronized loginRequest)
        { 
            PDUBody_BIND pduBody = (PDUBody_BIND)pdu.Body;
        }
        /// <summary>
        /// Builds a single info line from the bind body. System type and address range are included
        /// only when they are non-empty.
        /// </summary>
        void logSuccessfullLogin(OzPDU_Smpp pdu)
        {
            PDUBody_BIND pduBody = (PDUBody_BIND)pdu.Body;

            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append("Successful login for user " + pduBody.SystemId.Value + ". ");
            strBuilder.Append("Mode: " + OzA_NiceTypeName.Get(pdu.Header.CommandId.EValue) + ". ");

            if(!String.IsNullOrEmpty(pduBody.SystemType.Value))
                strBuilder.Append("System type: " + pduBody.SystemType.Value + ". ");

            strBuilder.Append("Protocol version: " + CyneTraStrings.ToHexString((byte)pduBody.InterfaceVersion.Value) + ". ");
            
            if (!String.IsNullOrEmpty(pduBody.AddressRange.Value))
                strBuilder.Append("Number range: " + pduBody.AddressRange.Value);

            string str_SuccessfulLoginInfo = strBuilder.ToString();
            OzLogger.Log(M.LogSource, LogLevel.Info, str_SuccessfulLoginInfo);
        }
        /// <summary>
        /// Maps each bind command to its response body type and response command id. Any other
        /// command id falls back to the transceiver response, the same default used in
        /// SendBindRequestAsClient.
        /// </summary>
        private void createResponsePduBody(OzSmpp_CommandId.Name commandId, out PDUBody_BIND_RESP respPduBody, out OzSmpp_CommandId.Name respCommandID)
        {
            switch (commandId)
            {
                case OzSmpp_CommandId.Name.bind_transmitter:
                    {
                        respPduBody = new PDUBody_BIND_TRANSMITTER_RESP();
                        respCommandID = OzSmpp_CommandId.Name.bind_transmitter_resp;
                        break;
                    }
                case OzSmpp_CommandId.Name.bind_receiver:
                    {
                        respPduBody = new PDUBody_BIND_RECEIVER_RESP();
                        respCommandID = OzSmpp_CommandId.Name.bind_receiver_resp;
                        break;
                    }
                case OzSmpp_CommandId.Name.bind_transceiver:
                default:
                    {
                        respPduBody = new PDUBody_BIND_TRANSCEIVER_RESP();
                        respCommandID = OzSmpp_CommandId.Name.bind_transceiver_resp;
                        break;
                    }
            }
        }
        #endregion
        

        #region recieve handling

        /// <summary>
        /// Server-role dispatch, split by the response bit of the command id.
        /// </summary>
        void SmppPDUReceivedInServerRole(OzPDU_Smpp pdu)
        {
            if (pdu.Header.CommandId.IsResp)
            {
                Received_Resp_AsServer(pdu);
                return;
            }

            Received_Command_AsServer(pdu);
        }
        /// <summary>
        /// Bind and unbind are checked before the login flag, so they work at any time. Once logged
        /// in, only submit_sm and enquire_link are handled, and other commands are silently
        /// ignored. Before login, every other command gets a generic_nack.
        /// </summary>
        void Received_Command_AsServer(OzPDU_Smpp pdu)
        {
            if (isBindPDU(pdu))
            {
                processBindPDU_AsServer(pdu);
                return;
            }

            if (isUnBindPDU(pdu))
            {
                processUnBindPDU_AsServer(pdu);
                return;
            }

            if (clientLoggedIn)
            {
                switch (pdu.Header.CommandId.EValue)
                {
                    case OzSmpp_CommandId.Name.submit_sm: { processSubmitSM_AsServer(pdu); break; }
                    case OzSmpp_CommandId.Name.enquire_link: { processEnquireLink_AsServer(pdu); break; }
                }
                return;
            }

            processUnathorizedRequest(pdu);
        }

        /// <summary>
        /// Each response is removed from OutstandingPDUs whether or not it is acted on. A response
        /// with no matching request is logged and dropped. Only deliver_sm_resp leads to further
        /// processing in server role.
        /// </summary>
        void Received_Resp_AsServer(OzPDU_Smpp pdu)
        {
            OzPDU_Smpp request = null;

            lock (OutstandingPDUs)
            {
                if (OutstandingPDUs.ContainsKey(pdu.Header.SequenceNumber.Value))
                {
                    request = OutstandingPDUs[pdu.Header.SequenceNumber.Value];
                    OutstandingPDUs.Remove(pdu.Header.SequenceNumber.Value);
                }
            }

            if (request == null)
            {
                OzLogger.Log(this.M.LogSource, LogLevel.Warning, "PDU dropped, because could not find submitted PDU, this response referes to. Received: " + pdu.ToString());
                return;
            }

            if (pdu.Header.CommandId.EValue == OzSmpp_CommandId.Name.deliver_sm_resp)
            {
                ProcessDeliverResp(request, pdu);
            }
        }
        #endregion

        #region client role
        /// <summary>
        /// Client-role dispatch, mirroring SmppPDUReceivedInServerRole.
        /// </summary>
        void SmppPDUReceivedInClientRole(OzPDU_Smpp pdu)
        {
            if (pdu.Header.CommandId.IsResp)
            {
                Received_Resp_AsClient(pdu);
                return;
            }

            Received_Command_AsClient(pdu);
        }
        /// <summary>
        /// A client answers only enquire_link and deliver_sm. Any other incoming command is ignored
        /// without a response.
        /// </summary>
        void Received_Command_AsClient(OzPDU_Smpp pdu)
        {
            switch (pdu.Header.CommandId.EValue)
            {
                case OzSmpp_CommandId.Name.enquire_link: { ProcessEnquireLink(pdu); } break;
                case OzSmpp_CommandId.Name.deliver_sm: { ProcessDeliverSm(pdu); } break;
            }
        }

        /// <summary>
        /// Like Received_Resp_AsServer, it first consumes the matching request. Here bind, unbind,
        /// submit_sm and enquire_link responses are routed to their handlers.
        /// </summary>
        void Received_Resp_AsClient(OzPDU_Smpp pdu)
        {
            OzPDU_Smpp request = null;

            lock (OutstandingPDUs)
            {
                if (OutstandingPDUs.ContainsKey(pdu.Header.SequenceNumber.Value))
                {
                    request = OutstandingPDUs[pdu.Header.SequenceNumber.Value];
                    OutstandingPDUs.Remove(pdu.Header.SequenceNumber.Value);
                }
            }

            if (request == null)
            {
                OzLogger.Log(this.M.LogSource, LogLevel.Warning, "PDU dropped, because could not find submitted PDU, this response referes to. Received: " + pdu.ToString());
                return;
            }

            switch (pdu.Header.CommandId.EValue)
            {
                case OzSmpp_CommandId.Name.bind_transceiver_resp: { ProcessLoginResponseFromServer(request, pdu); break; }
                case OzSmpp_CommandId.Name.bind_transmitter_resp: { ProcessLoginResponseFromServer(request, pdu); break; }
                case OzSmpp_CommandId.Name.bind_receiver_resp: { ProcessLoginResponseFromServer(request, pdu); break; }

                case OzSmpp_CommandId.Name.unbind_resp: { ProcessUnbindResponse(); break; }

                case OzSmpp_CommandId.Name.submit_sm_resp: { ProcessSubmitResp(request, pdu); break; }
                case OzSmpp_CommandId.Name.enquire_link_resp: { ProcessEnquireLinkResp(); break; }
            }
        }
        #endregion

        #region OZ-based Overrides

        public override string ProtocolName
        {
            get { return "SMPP"; }
        }
        public override bool IsSupportedDataTypeFromAbove(object data)
        {
            return data is OzPDU_SMS;
        }

        public override bool IsSupportedDataTypeFromBelow(object data)
        {
            return data is OzPDU;
        }

        public override String ToString()
        {
            if (Config is OzConf_P_SmppClient)
                return "SMPP client";

            return "SMPP server";
        }
        /// <summary>
        /// Each connect starts from a clean slate: sequence numbers restart at 1, leftover requests
        /// from an earlier session are discarded, and the client bind state returns to Closed. A
        /// server connection is reported Connected at once and waits for the peer's bind.
        /// </summary>
        protected override OzConnectionState PerformConnect()
        {
            resetSeqNum();

            lock (OutstandingPDUs)
            {
                OutstandingPDUs.Clear();
            }

            _connState = SmppConnectionState.Closed;

            if (Config is OzConf_P_SmppClient)
            {
                logSpeedLimit();

                SendBindRequestAsClient();
                // The bind response sets the state, even one that came before the send returned.
                return OzConnectionState.Unknown;
            }
            return OzConnectionState.Connected;
        }
        /// <summary>
        /// Bound_* states are reached only through this method, and only from Closed. A second
        /// successful bind response is just logged. A non-OK status is logged with its error text
        /// and the connection is disconnected.
        /// </summary>
        void ProcessLoginResponseFromServer(OzPDU_Smpp request, OzPDU_Smpp response)
        {
            if (response.Header.CommandStatus.EValue == OzSmpp_CommandStatus.StatusName.ESME_ROK)
            {
                if (_connState == SmppConnectionState.Closed)
                {
                    // The state follows the response's command id, not the bind type in the
                    // configuration.
                    switch (response.Header.CommandId.EValue)
                    {
                        case OzSmpp_CommandId.Name.bind_receiver_resp: { _connState = SmppConnectionState.Bound_RX; break; }
                        case OzSmpp_CommandId.Name.bind_transmitter_resp: { _connState = SmppConnectionState.Bound_TX; break; }
                        case OzSmpp_CommandId.Name.bind_transceiver_resp: { _connState = SmppConnectionState.Bound_TRX; break; }
                    }

                    HandleConnected();

                    return;
                }

                OzLogger.Log(M.LogSource, LogLevel.Info, "Connection was already established. No connection procedure performed.");
                return;
            }
            string str_ErrorInfo = OzSmpp_CommandStatus.GetErrorMessage(response.Header.CommandStatus.EValue);

            OzLogger.Log(M.LogSource, LogLevel.Info, "Connection failed. The remote SMPP server returned an error code. Error code: " + str_ErrorInfo);
            this.Disconnect();
        }
        void HandleConnected()
        {
            OzLogger.Log(M.LogSource, LogLevel.Info, "Successful login.");
            OzLogger.Log(M.LogSource, LogLevel.Info, "Connection online.");
            SetConnectionState(OzConnectionState.Connected);
        }
        /// <summary>
        /// An unbind is sent only when the client is bound and the bottom transport is neither
        /// disconnected nor disconnecting. In server role, _connState stays Closed, so this always
        /// returns before sending. The disconnect is finished later by ProcessUnbindResponse when
        /// unbind_resp arrives.
        /// </summary>
        protected override void PerformDisconnect()
        {
            HandleDisconnectRequested();

            if (_connState != SmppConnectionState.Bound_RX && _connState != SmppConnectionState.Bound_TX && _connState != SmppConnectionState.Bound_TRX)
                return;

            if (LayerBelowToTheBottom == null || LayerBelowToTheBottom.ConnectionState == OzConnectionState.Disconnected || LayerBelowToTheBottom.ConnectionState == OzConnectionState.Disconnecting)
                return;

            PDUBody_UNBIND PDUBody = new PDUBody_UNBIND();
            OzPDU_Smpp PDU = new OzPDU_Smpp(
                new OzSmpp_PDUHeader(PDUBody.Length + OzSmpp_PDUHeader.HEADERLENGTH, OzSmpp_CommandId.Name.unbind, OzSmpp_CommandStatus.StatusName.ESME_ROK, SeqNumToSend_GetNext()), 
                PDUBody
            );

            MySendToLayerBelow(PDU);
        }
        /// <summary>
        /// Called when the unbind_resp for the unbind sent by PerformDisconnect arrives. It resumes
        /// the disconnect.
        /// </summary>
        void ProcessUnbindResponse()
        {
            ContinueDisconnect("Unbind request");
        }
        void HandleDisconnectRequested()
        {
        }
        /// <summary>
        /// Client-side answer to the server's keepalive probe. It echoes the request's sequence
        /// number.
        /// </summary>
        void ProcessEnquireLink(OzPDU_Smpp pdu)
        {
            PDUBody_ENQUIRE_LINK_RESP PDUBody = new PDUBody_ENQUIRE_LINK_RESP();
            OzSmpp_PDUHeader PDUHeader = new OzSmpp_PDUHeader(PDUBody.Length + OzSmpp_PDUHeader.HEADERLENGTH, OzSmpp_CommandId.Name.enquire_link_resp, OzSmpp_CommandStatus.StatusName.ESME_ROK, pdu.Header.SequenceNumber.Value);

            MySendToLayerBelow(new OzPDU_Smpp(PDUHeader, PDUBody));
        }
        /// <summary>
        /// Returns numbers in the range 1 to 32767. After 32767 the next value would be 32768,
        /// which is above the limit, so the counter wraps to 1. The lock makes each increment and
        /// wrap atomic across sending threads.
        /// </summary>
        private uint SeqNumToSend_GetNext()
        {
            lock (_seqNumObj)
            {
                _seqNumToSend = _seqNumToSend + 1;

                if (_seqNumToSend > 32767)
                    _seqNumToSend = 1;

                return _seqNumToSend;
            }
        }
        /// <summary>
        /// Called only from PerformConnect, before any send of the new session. That is why it
        /// takes no lock.
        /// </summary>
        private void resetSeqNum()
        {
            _seqNumToSend = 0;
        }
        /// <summary>
        /// Client-side send path. It may block in limitSpeed before building the submit_sm. The SMS
        /// part is attached under "PduPart" for ProcessSubmitResp.
        /// </summary>
        private OzProcResult requestSubmitSM_AsClient(OzPDU_SMS pduPart, out string transferReferenceIDorErrorMessage)
        {
            limitSpeed();

            OzPDU_SMS_MO_SUBMIT tsubmit = pduPart as OzPDU_SMS_MO_SUBMIT;

            PDUBody_SUBMIT_SM pduBody = new PDUBody_SUBMIT_SM();
            pduBody.CreateFromSMSPDU(tsubmit, ConfigClient);

            transferReferenceIDorErrorMessage = "";

            return SubmitSmppPDU(OzSmpp_CommandId.Name.submit_sm, pduBody, "PduPart", tsubmit);
        }
        
        /// <summary>
        /// Tick at which the last permitted send started. It can point into the future, because a
        /// delayed send records its planned start time.
        /// </summary>
        int lastSendStartTick = 0;
        /// <summary>
        /// Spaces sends at least 60000 / MaxSpeed milliseconds apart by sleeping the calling
        /// thread. For example, MaxSpeed 120 gives 500 ms. With a last start of 1000 and a current
        /// tick of 1200, diff is 200, so the thread sleeps 300 ms and 1500 is stored.
        /// </summary>
        void limitSpeed()
        {
            if (!ConfigClient.ThrottlingConfig.LimitSpeed)
                return;

            int current = Environment.TickCount;

            int speedtick = 60000 / ConfigClient.ThrottlingConfig.MaxSpeed;

            // A stored start later than now, such as after Environment.TickCount wraps to a
            // negative value, cannot be measured. The code then resets to now and waits one full
            // interval.
            if (lastSendStartTick > current)
            {
                lastSendStartTick = current;

                System.Threading.Thread.Sleep(speedtick);

                return;
            }

            int diff = current - lastSendStartTick;
            // More than one interval since the last start means no wait is needed, and now becomes
            // the new reference.
            if (diff > speedtick)
            {
                lastSendStartTick = current;
                return;
            }

            int pauseticks = speedtick - diff;

            System.Threading.Thread.Sleep(pauseticks);
            lastSendStartTick = current + pauseticks;
        }

        void logSpeedLimit()
        {
            if (!ConfigClient.ThrottlingConfig.LimitSpeed)
                return;

            OzLogger.Log(M.LogSource, LogLevel.Info, "Speed limti set (MPM): " + ConfigClient.ThrottlingConfig.MaxSpeed);
        }

        /// <summary>
        /// Cumulative tick totals over all received PDUs since the instance was created. They are
        /// reported as they are by GetPerformanceInfo, not as averages.
        /// </summary>
        int decodingSpeed = 0;
        int processingSpeed = 0;

        public override string GetPerformanceInfo()
        {
            StringBuilder str_lines = new StringBuilder();

            str_lines.AppendLine(base.GetPerformanceInfo());
            
            str_lines.AppendLine("Decoding ticks: " + decodingSpeed);
            str_lines.AppendLine("Processing ticks: " + processingSpeed);

            return str_lines.ToString();
        }
        /// <summary>
        /// Decodes each raw PDU and handles it inside this layer, replacing pdu with the decoded
        /// form. It always returns DoNothing, so the framework forwards nothing upward itself. SMS
        /// data reaches the layer above only through CallOnDataReceived.
        /// </summary>
        protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object pdu)
        {
            int decodingticks = Environment.TickCount;

            OzPDU_Smpp pdusmpp ;
            if (!decodePDU((OzPDU)pdu, out pdusmpp))
                return PDUReceivedResultType.DoNothing;

            pdu = pdusmpp;


            decodingSpeed += (Environment.TickCount - decodingticks);


            int processingTicks = Environment.TickCount;

            SmppPDUReceived(pdusmpp);

            processingSpeed += (Environment.TickCount - processingTicks);

            return PDUReceivedResultType.DoNothing;
        }
        /// <summary>
        /// Splits the buffer into header and body. A buffer shorter than the header, or a command
        /// id for which DecodeBody returns null, is treated as a broken stream and disconnects. A
        /// body that decodes with an ErrorMessage only drops that one PDU.
        /// </summary>
        private bool decodePDU(OzPDU rawpdu, out OzPDU_Smpp decodedpdu)
        {
            decodedpdu = null;

            byte[] raw_buffer = rawpdu.Bytes;

            if (raw_buffer == null || raw_buffer.Length < OzSmpp_PDUHeader.HEADERLENGTH)
            {
                OzLogger.Log(this.LogSource, LogLevel.Error, "Invalid SMPP PDU header received. PDU dropped.");
                Disconnect();
                return false;
            }

            OzSmpp_PDUHeader pHeader = new OzSmpp_PDUHeader();

            byte[] headerPart = new byte[OzSmpp_PDUHeader.HEADERLENGTH];
            Buffer.BlockCopy(raw_buffer, 0, headerPart, 0, OzSmpp_PDUHeader.HEADERLENGTH);

            pHeader.DecodeFast(headerPart);

            // Everything after the header counts as the body. For a buffer exactly one header long
            // this is an empty array.
            byte[] body_rawPDU = new byte[raw_buffer.Length - OzSmpp_PDUHeader.HEADERLENGTH];
            Buffer.BlockCopy(raw_buffer, OzSmpp_PDUHeader.HEADERLENGTH, body_rawPDU, 0, body_rawPDU.Length);

            OzSmpp_PDUSegment pBody = OzPDU_Smpp.DecodeBody(pHeader.CommandId.EValue, body_rawPDU);

            if (pBody == null)
            {
                OzLogger.Log(this.LogSource, LogLevel.Error, "Invalid SMPP PDU header received. PDU dropped.");
                Disconnect();
                return false;
            }

            if (!String.IsNullOrEmpty(pBody.ErrorMessage))
            {
                OzLogger.Log(this.LogSource, LogLevel.Error, "Invalid SMPP PDU body received. PDU dropped. Reason: " + pBody.ErrorMessage + ". PDU: " + CyneTraStrings.ToHexString(body_rawPDU));
                return false;
            }

            decodedpdu = new OzPDU_Smpp(pHeader, pBody);

            return true;
        }

        /// <summary>
        /// The role is taken from the runtime type of Config, the same test used by ToString,
        /// PerformConnect and PerformSendData.
        /// </summary>
        private void SmppPDUReceived(OzPDU_Smpp pdu)
        {
            if (Config is OzConf_P_SmppClient)
            {
                SmppPDUReceivedInClientRole(pdu);
            }
            else
            {
                SmppPDUReceivedInServerRole(pdu);
            }
        }
        /// <summary>
        /// Submit reports are refused with Error. Other SMS PDUs become submit_sm in client role
        /// and deliver_sm in server role. Anything that is not an OzPDU_SMS is Rejected with a
        /// message in the out string.
        /// </summary>
        protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
        {
            if (data is OzPDU_SMS_MO_SUBMIT_REPORT)
            {
                transferReferenceIDorErrorMessage = "Submit reports are not supported by SMPP";
                return OzProcResult.Error;
            }

            if (Config is OzConf_P_SmppClient)
            {
                OzPDU_SMS pduSMS = data as OzPDU_SMS;
                if (pduSMS == null)
                {
                    transferReferenceIDorErrorMessage = "the data to send is not an SMS PDU";
                    return OzProcResult.Rejected;
                }

                return requestSubmitSM_AsClient(pduSMS, out transferReferenceIDorErrorMessage);
            }

            OzPDU_SMS pduSMS_forServer = data as OzPDU_SMS;
            if (pduSMS_forServer == null)
            {
                transferReferenceIDorErrorMessage = "the data to send is not an SMS PDU";
                return OzProcResult.Rejected;
            }

            return requestDeliverSM_AsServer(pduSMS_forServer, out transferReferenceIDorErrorMessage);
        }
        #endregion

        private OzProcResult MySendToLayerBelow(OzPDU_Smpp pdu)
        {
            return SendToLayerBelow(pdu);
        }
        /// <summary>
        /// Encodes the PDU and records each request in OutstandingPDUs before sending, so a
        /// response that arrives while the send is still running can already be matched. A reused
        /// sequence number, possible after the counter wraps, overwrites the older entry. Responses
        /// are not recorded. Only a Rejected result is logged, together with the encoded bytes.
        /// </summary>
        private OzProcResult SendToLayerBelow(OzPDU_Smpp pdu)
        {
            byte[] buffData = pdu.Encode();

            if (!pdu.Header.CommandId.IsResp)
            {
                lock (OutstandingPDUs)
                {
                    if (OutstandingPDUs.ContainsKey(pdu.Header.SequenceNumber.Value))
                    {
                        OutstandingPDUs[pdu.Header.SequenceNumber.Value] = pdu;
                    }
                    else
                    {
                        OutstandingPDUs.Add(pdu.Header.SequenceNumber.Value, pdu);
                    }
                }
            }

            string str_ErrorInfo;

            OzProcResult res = SendDataToLayerBelow(new OzPDU(buffData), out str_ErrorInfo);

            if (res == OzProcResult.Rejected)
                OzLogger.Log(M.LogSource, LogLevel.Error, "Could not send data. " + str_ErrorInfo + " Data: " + CyneTraStrings.ToHexString(buffData));

            return res;
        }
    }
}
