/*
 * Protocol layer for a JSON-over-text protocol with an SMS server: outgoing message delivery tasks
 * become sms PDUs, and incoming UTF-8 strings from the layer below are parsed into PDU objects and
 * dispatched by their action. On connect it resets both sequence counters, sends a login, and
 * waits for login_resp or a ten-second timeout before becoming Connected. Each sent SMS waits in a
 * store keyed by its generated message ID until its sms_resp arrives or a periodic cleanup fails
 * it after 60 seconds. Incoming SMS and delivery reports are checked against the last accepted
 * server sequence, acknowledged, and passed up as OzMessage objects.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Ozeki
{
    [DataContract(Namespace = "Ozeki")]
    internal class OzP_AndroidSMS : OzP_KeepAlive
    {
        /// <summary>
        /// Sent SMS waiting for an sms_resp, keyed by the generated MessageID, with the time each
        /// was registered; every access locks on the dictionary itself.
        /// </summary>
        private Dictionary<string, Tuple<OzMessageDeliveryTask, DateTime>> _outgoingMessageStore;

        /// <summary>
        /// Used both as the delay when scheduling cleanupTimedOutMessages and as the age at which a
        /// waiting message is failed.
        /// </summary>
        private const int MESSAGE_SUBMIT_TIMEOUT_IN_MS = 60000;

        /// <summary>
        /// Handle of the scheduled cleanup, kept so PerformDisconnect can unschedule it.
        /// </summary>
        private OzHeartBeatEntry _hbeCleanup;
        /// <summary>
        /// 1 while a login awaits its answer, 0 otherwise; it is an int so Interlocked lets only
        /// the first of the login response and the login timeout find it at 1 and act.
        /// </summary>
        private int _loginInProgress;
        private JsonConverter _converter;

        /// <summary>
        /// Guards _sequenceNumber only; _sequenceNumberServer is read and written without it.
        /// </summary>
        private object _sequenceNumberSync;
        /// <summary>
        /// Last sequence number given to an outgoing PDU; after a reset the values are odd numbers
        /// starting at 1.
        /// </summary>
        private ushort _sequenceNumber;
        /// <summary>
        /// Last sequence number accepted from the server by acceptPDU.
        /// </summary>
        private ushort _sequenceNumberServer;

        #region Implementation of CUD1Node

        public override bool IsSupportedDataTypeFromAbove(object data)
        {
            // Only delivery tasks whose message has non-empty text are accepted from the layer
            // above.
            if (!(data is OzMessageDeliveryTask @delivery))
            {
                return false;
            }

            return !string.IsNullOrEmpty(@delivery.Message.Text);
        }

        public override bool IsSupportedDataTypeFromBelow(object data)
        {
            return data is OzPDUString;
        }

        public override string ToString()
        {
            return "TCP Android SMS";
        }

        #endregion
        #region OzP_General

        /// <summary>
        /// Null when Config is not an OzConf_P_AndroidSMS.
        /// </summary>
        public OzConf_P_AndroidSMS ConfigOfImpl => Config as OzConf_P_AndroidSMS;

        protected override void PerformDisconnect()
        {
            // Clearing the flag makes a pending handleLoginTimeout or a late login_resp return
            // without acting.
            Interlocked.Exchange(ref _loginInProgress, 0);

            unscheduleTimeoutCheck();
            // Messages still waiting are dropped without a failure callback.
            clearOutgoingMessageStore();
        }

        public override void CallOnSubmittingData(object pdu)
        {
            // We do not support other than message delivery tasks, and we do not trigger anything
            // in these cases. This is still not an error.
            if (!(pdu is OzMessageDeliveryTask))
            {
                return;
            }

            base.CallOnSubmittingData(pdu);
        }

        public override void CallOnSubmitSuccessful(object pdu, string transferReferenceID)
        {
            // We do not support other than message delivery tasks, and we do not trigger anything
            // in these cases. This is still not an error.
            if (!(pdu is OzMessageDeliveryTask))
            {
                return;
            }

            base.CallOnSubmitSuccessful(pdu, transferReferenceID);
        }

        public override void CallOnSubmitFailed(object pdu, string errorMessage)
        {
            // We do not support other than message delivery tasks, and we do not trigger anything
            // in these cases. This is still not an error.
            if (!(pdu is OzMessageDeliveryTask))
            {
                return;
            }

            base.CallOnSubmitFailed(pdu, errorMessage);
        }

        #endregion
        #region OzP_KeepAlive

        protected override void KeepAlivePacketSendToLayerBelow()
        {
            // Each keepalive takes the next outgoing sequence number; the send result is ignored,
            // and the answer is handled in handleKeepaliveResponse.
            var keepAlivePDU = createPDU_Keepalive();
            sendDataToLayerBelow(keepAlivePDU, out _);
        }

        private OzPDU_AndroidSMS_Keepalive createPDU_Keepalive()
        {
            return new OzPDU_AndroidSMS_Keepalive
            {
                Sequence = incrementSequenceNumber()
            };
        }

        #endregion
        #region Logging

        private void logInfo(string text)
        {
            log(LogLevel.Info, text);
        }

        private void logWarning(string text)
        {
            log(LogLevel.Warning, text);
        }

        private void logError(string text)
        {
            log(LogLevel.Error, text);
        }

        private void log(LogLevel logLevel, string text)
        {
            // Logging is suppressed only when a config exists and disables communication logging;
            // with no config, text is still logged.
            if (ConfigOfImpl != null && !ConfigOfImpl.CanLogCommunication)
            {
                return;
            }

            OzLogger.Log(LogSource, logLevel, text);
        }

        #endregion
        #region Outgoing Message Store

        private void registerOutgoingMessage(string transferReferenceId, OzMessageDeliveryTask task)
        {
            lock (_outgoingMessageStore)
            {
                // Dictionary.Add throws on a duplicate key; the keys come from a new GUID per SMS
                // in createPDU_SMS.
                _outgoingMessageStore.Add(transferReferenceId, new Tuple<OzMessageDeliveryTask, DateTime>(task, OzDateTime.Now));
            }
        }

        private OzMessageDeliveryTask removeOutgoingMessage(string transferReferenceId)
        {
            lock (_outgoingMessageStore)
            {
                // An unknown ID, such as one already removed by cleanupTimedOutMessages, returns
                // null.
                if (!_outgoingMessageStore.TryGetValue(transferReferenceId, out var taskWithDate))
                {
                    return null;
                }

                _outgoingMessageStore.Remove(transferReferenceId);
                return taskWithDate.Item1;
            }
        }

        private void clearOutgoingMessageStore()
        {
            lock (_outgoingMessageStore)
            {
                _outgoingMessageStore.Clear();
            }
        }

        private void scheduleTimeoutCheck()
        {
            // Schedules cleanupTimedOutMessages with a delay equal to the submit timeout and
            // stores the handle for unscheduleTimeoutCheck.
            _hbeCleanup = OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule("OzP_TcpAndroidSMS/scheduleCheckOutgoingMessages",
                cleanupTimedOutMessages, TimeSpan.FromMilliseconds(MESSAGE_SUBMIT_TIMEOUT_IN_MS), true);
        }

        private void unscheduleTimeoutCheck()
        {
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Unschedule(_hbeCleanup);
        }

        private void cleanupTimedOutMessages()
        {
            lock (_outgoingMessageStore)
            {
                // Example: an entry registered 65 s ago is at or before oldestDate and is removed;
                // one registered 30 s ago is after it and is kept.
                var oldestDate = OzDateTime.Now.AddMilliseconds(-MESSAGE_SUBMIT_TIMEOUT_IN_MS);
                // Keys are collected and removed after the loop because a Dictionary cannot be
                // changed while it is being enumerated.
                var removableKeys = new List<string>();

                foreach (var entry in _outgoingMessageStore)
                {
                    var taskWithDate = entry.Value;
                    if (taskWithDate.Item2 > oldestDate)
                    {
                        continue;
                    }

                    removableKeys.Add(entry.Key);

                    // The failure report is queued through OzFeatureBackground.Run rather than
                    // called in the loop; taskWithDate is declared inside the loop body, so each
                    // queued action captures its own task.
                    OzFeatureBackground.Instance.Run("OzP_TcpAndroidSMS/cleanupTimedOutMessages", OzJobClass.CPU_Sync,
                        () =>
                        {
                            callOnSubmitFailed(taskWithDate.Item1, "Timeout. No submit response received for message.");
                        });
                }

                foreach (var entry in removableKeys)
                {
                    _outgoingMessageStore.Remove(entry);
                }
            }
        }

        #endregion
        #region OzL_General

        protected override OzConnectionState PerformConnect()
        {
            // Outgoing numbering restarts at 1, and server checking restarts in its accept-any
            // state, on every connect.
            resetSequenceNumber();
            resetSequenceNumberServer();

            // We are connected. The state and the timeout check are set before the login is sent,
            // so an answer that comes before the send returns finds them.
            SetConnectionState(OzConnectionState.Connecting, "Login required");
            scheduleTimeoutCheck();

            var result = submitLogin();
            if (result == OzProcResult.Error)
            {
                // A failed login send disconnects, which also unschedules the timeout check.
                return OzConnectionState.Disconnected;
            }

            // The login answer or its timeout sets the state from here.
            return OzConnectionState.Unknown;
        }

        private OzProcResult submitLogin()
        {
            var loginPDU = createPDU_Login();

            // The flag is set before the timeout is scheduled and the PDU is sent, so a fast
            // login_resp finds it at 1.
            Interlocked.Exchange(ref _loginInProgress, 1);
            // Ten seconds from now, handleLoginTimeout disconnects unless a login_resp or a
            // disconnect has already cleared the flag.
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule("OzP_TcpAndroidSMS/submitLogin",
                handleLoginTimeout, OzDateTime.Now.AddSeconds(10), false);

            // Returns the lower layer's result; on Error, PerformConnect reports Disconnected.
            return sendDataToLayerBelow(loginPDU, out _);
        }

        private void handleLoginTimeout()
        {
            // CompareExchange changes 1 to 0 and returns the old value; 0 means the response
            // already arrived or the connection was dropped.
            if (Interlocked.CompareExchange(ref _loginInProgress, 0, 1) == 0)
            {
                return;
            }

            logError("Login timed out. No response received from TCP server.");
            Disconnect("Login timed out.");
        }

        private OzPDU_AndroidSMS_Login createPDU_Login()
        {
            // System identifies this product to the server by its title and version.
            return new OzPDU_AndroidSMS_Login
            {
                Sequence = incrementSequenceNumber(),
                Username = ConfigOfImpl.SmsServerUsername,
                Password = ConfigOfImpl.SmsServerPassword,
                System = Labeling.ProductTitle + " v" + Labeling.ProductVersion,
            };
        }
        #endregion
        #region OzL_Upper

        protected override OzProcResult PerformSendData(object data, out string transferReferenceIdOrErrorMessage)
        {
            // The message was already validated this far.
            var task = data as OzMessageDeliveryTask;
            if (task == null)
            {
                // A non-task returns Error with this text in place of a transfer reference.
                transferReferenceIdOrErrorMessage = "Unsupported PDU format.";
                return OzProcResult.Error;
            }

            return submitSMS(task, out transferReferenceIdOrErrorMessage);
        }

        private OzProcResult submitSMS(OzMessageDeliveryTask task, out string transferReferenceIdOrErrorMessage)
        {
            var smsPDU = createPDU_SMS(task.Message);

            // Registered before sending, so an sms_resp that arrives before the send returns still
            // finds the task.
            registerOutgoingMessage(smsPDU.MessageID, task);

            // transferReferenceIdOrErrorMessage comes from the lower layer, not from the GUID
            // MessageID that sms_resp later carries.
            if (sendDataToLayerBelow(smsPDU, out transferReferenceIdOrErrorMessage) == OzProcResult.Error)
            {
                return OzProcResult.Error;
            }

            return OzProcResult.Success;
        }

        private OzPDU_AndroidSMS_SMS createPDU_SMS(OzMessage message)
        {
            // MessageID is a fresh GUID string; it is the store key that handleOutgoingSmsResponse
            // looks up.
            return new OzPDU_AndroidSMS_SMS
            {
                Sequence = incrementSequenceNumber(),
                MessageID = Guid.NewGuid().ToString(),
                Originator = message.FromAddress,
                Recipient = CyneTraStrings.ToPhoneNumber(message.ToAddress),
                Payload = message.Text
            };
        }

        #endregion
        #region OzL_Lower

        private OzProcResult sendDataToLayerBelow(OzPDU_AndroidSMS data, out string transferReferenceIDorErrorMessage)
        {
            // Compact JSON without indentation, encoded as UTF-8 to match the decoding in
            // ProcessDataReceivedFromLayerBelow.
            var dataStr = JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None);
            var pdu = new OzPDUString(Encoding.UTF8.GetBytes(dataStr));
            return SendDataToLayerBelow(pdu, out transferReferenceIDorErrorMessage);
        }

        protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
        {
            var dataPdu = data as OzPDUString;
            if (dataPdu == null)
            {
                return PDUReceivedResultType.InvalidDataReceived;
            }

            // Each received string PDU is handled as one whole JSON document.
            var dataStr = Encoding.UTF8.GetString(dataPdu.Bytes);
            dispatch(dataStr);
            // DoNothing is returned even when parsing fails, because dispatch logs and drops bad
            // input itself.
            return PDUReceivedResultType.DoNothing;
        }

        private void dispatch(string data)
        {
            // Unparsable or incomplete JSON is logged in deserializePDU and dropped without a
            // reply.
            if (!deserializePDU(data, out var pdu))
            {
                return;
            }

            // Each cast relies on _converter returning the subclass whose ACTION matches
            // pdu.Action; a mismatch would throw InvalidCastException.
            switch (pdu.Action)
            {
                case OzPDU_AndroidSMS_LoginResp.ACTION:
                    handleLoginResponse((OzPDU_AndroidSMS_LoginResp)pdu);
                    break;
                case OzPDU_AndroidSMS_SMS.ACTION:
                    handleIncomingSms((OzPDU_AndroidSMS_SMS)pdu);
                    break;
                case OzPDU_AndroidSMS_SMSResp.ACTION:
                    handleOutgoingSmsResponse((OzPDU_AndroidSMS_SMSResp)pdu);
                    break;
                case OzPDU_AndroidSMS_DeliveryReport.ACTION:
                    handleDeliveryReport((OzPDU_AndroidSMS_DeliveryReport)pdu);
                    break;
                case OzPDU_AndroidSMS_KeepaliveResp.ACTION:
                    handleKeepaliveResponse((OzPDU_AndroidSMS_KeepaliveResp)pdu);
                    break;
                // Actions this side only sends or does not handle, such as login or keepalive, end
                // here.
                default:
                    logError("Irrelevant PDU received with action " + pdu.Action + ". PDU dropped.");
                    break;
            }
        }

        private void handleLoginResponse(OzPDU_AndroidSMS_LoginResp data)
        {
            // Only the first of this response and the login timeout proceeds; a login_resp with no
            // login pending is ignored.
            if (Interlocked.CompareExchange(ref _loginInProgress, 0, 1) == 0)
            {
                return;
            }

            if (ConnectionState != OzConnectionState.Connecting)
            {
                // We are not connected or the connection is being terminated.
                return;
            }

            // Any status other than the exact string ok counts as a failed login.
            if (data.Status != "ok")
            {
                logWarning("Login failed. " + data.ErrorMessage);
                Disconnect("Login failed.");
                return;
            }

            logInfo("Login success.");
            SetConnectionState(OzConnectionState.Connected, "Login success.");
        }

        private void handleIncomingSms(OzPDU_AndroidSMS_SMS data)
        {
            // A repeated or lower sequence number is answered with an error sms_resp, and the SMS
            // is not passed up.
            if (!acceptPDU(data))
            {
                var error = createPDU_SMSResp(data, "error", "The PDU has already been received.");
                sendDataToLayerBelow(error, out _);
                return;
            }

            // The ok acknowledgement is sent before the message is handed to the layer above.
            var smsResponse = createPDU_SMSResp(data, "ok");
            sendDataToLayerBelow(smsResponse, out _);

            var message = new OzMessage
            {
                FromAddress = data.Originator,
                ToAddress = data.Recipient,
                Text = data.Payload
            };

            CallOnDataReceived(message);
        }

        /// <summary>
        /// The reply reuses the request's sequence number and MessageID so it can be matched;
        /// errorMessage defaults to empty.
        /// </summary>
        private static OzPDU_AndroidSMS_SMSResp createPDU_SMSResp(OzPDU_AndroidSMS_SMS data, string status, string errorMessage = "")
        {
            return new OzPDU_AndroidSMS_SMSResp()
            {
                Sequence = data.Sequence,
                MessageID = data.MessageID,
                Status = status,
                ErrorMessage = errorMessage
            };
        }

        private void handleOutgoingSmsResponse(OzPDU_AndroidSMS_SMSResp data)
        {
            // Removing the entry first means a second sms_resp for the same ID finds nothing and
            // is only logged.
            var task = removeOutgoingMessage(data.MessageID);
            if (task == null)
            {
                logWarning("Could not find message with transfer reference ID " + data.MessageID + ".");
                return;
            }

            if (data.Status == "ok")
            {
                // On ok, a partial success with a count of 1 is reported first, then the full
                // success, both with the server's MessageID.
                CallOnSubmitSuccessfulPartially(task, 1, "", data.MessageID);
                callOnSubmitSuccessful(task, data.MessageID);
            }
            else
            {
                callOnSubmitFailed(task, data.ErrorMessage);
            }
        }

        private void callOnSubmitSuccessful(OzMessageDeliveryTask task, string transferReferenceId)
        {
            // The report is attached to the message before listeners are notified.
            var submitReport = new OzSubmitReport(ID, OzSubmitReport.SubmitStatusType.Submitted, transferReferenceId);
            task.Message.AddSubmitReport(submitReport);
            CallOnSubmitSuccessful(task, transferReferenceId);
        }

        private void callOnSubmitFailed(OzMessageDeliveryTask task, string errorMessage)
        {
            // A Rejected report with an empty reference and the error text is attached before the
            // failure is raised.
            var submitReport = new OzSubmitReport(ID, OzSubmitReport.SubmitStatusType.Rejected, "", errorMessage);
            task.Message.AddSubmitReport(submitReport);
            CallOnSubmitFailed(task, errorMessage);
        }

        private void handleDeliveryReport(OzPDU_AndroidSMS_DeliveryReport data)
        {
            // Duplicates are answered with an error deliveryreport_resp and are not passed up.
            if (!acceptPDU(data))
            {
                var error = createPDU_DeliveryReportResp(data, "error", "The PDU has already been received.");
                sendDataToLayerBelow(error, out _);
                return;
            }

            var deliveryReportResponse = createPDU_DeliveryReportResp(data, "ok");
            sendDataToLayerBelow(deliveryReportResponse, out _);

            var deliveryReport = createDeliveryReport(data);

            // From and To are swapped relative to the report: the message goes from the SMS
            // recipient to its originator, and its text is the report's string form.
            var message = new OzMessage
            {
                FromAddress = data.Recipient,
                ToAddress = data.Originator,
                Text = deliveryReport.ToString()
            };

            // The DeliveryReport tag and the report's own tags mark this message as a delivery
            // report rather than an ordinary incoming SMS.
            message.Tags.AddTag("DeliveryReport");
            message.Tags.AddTag(deliveryReport.ToTags(), false);

            CallOnDataReceived(message);
        }

        private static OzPDU_AndroidSMS_DeliveryReportResp createPDU_DeliveryReportResp(OzPDU_AndroidSMS_DeliveryReport data, string status, string errorMessage = "")
        {
            return new OzPDU_AndroidSMS_DeliveryReportResp()
            {
                Sequence = data.Sequence,
                MessageID = data.MessageID,
                Status = status,
                ErrorMessage = errorMessage
            };
        }

        private OzDeliveryReport createDeliveryReport(OzPDU_AndroidSMS_DeliveryReport data)
        {
            // Example: status error with deliverydatetimestamp 0 gives NotDelivered and a
            // DeliveryDate of DateTime.MinValue.
            return new OzDeliveryReport
            {
                FromAddress = data.Originator,
                ToAddress = data.Recipient,
                SubmitDate = data.SubmitDateTimestamp > 0 ? OzDateTime.UnixToDateTime(data.SubmitDateTimestamp) : DateTime.MinValue,
                SubmitReference = data.MessageID,
                DeliveryStatus = data.Status == "ok" ? OzDeliveryReport.DeliveryStatusType.Delivered : OzDeliveryReport.DeliveryStatusType.NotDelivered,
                DeliveryDate = data.DeliveryDateTimestamp > 0 ? OzDateTime.UnixToDateTime(data.DeliveryDateTimestamp) : DateTime.MinValue,
                DeliveredToAddress = data.Recipient,
                StatusMessage = data.ErrorMessage,
            };
        }

        private void handleKeepaliveResponse(OzPDU_AndroidSMS_KeepaliveResp data)
        {
            // Any keepalive_resp counts as success, whatever its sequence number.
            KeepAliveResponseOk();
        }

        private bool deserializePDU(string dataStr, out OzPDU_AndroidSMS data)
        {
            try
            {
                // Every property is Required.Always, so a missing or null field makes Json.NET
                // throw and the PDU is rejected here.
                data = JsonConvert.DeserializeObject<OzPDU_AndroidSMS>(dataStr, _converter);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, whether from malformed JSON, a missing field, or the converter,
                // is logged together with the received text.
                logError("Failed to deserialize JSON response. " + ex + " " + CyneTraStrings.GetFrontWithDots(dataStr, 512));
                data = null;
                return false;
            }
        }

        private ushort incrementSequenceNumber()
        {
            lock (_sequenceNumberSync)
            {
                // After a reset the value is 65535, and adding 2 wraps it to 1 in unchecked ushort
                // arithmetic; values then run 1, 3, 5 … 65533, and the next step reaches 65535 and
                // is set back to 1, so 65535 is never handed out.
                _sequenceNumber += 2;
                if (_sequenceNumber == ushort.MaxValue)
                {
                    _sequenceNumber = 1;
                }

                return _sequenceNumber;
            }
        }

        private void resetSequenceNumber()
        {
            // 65535 is chosen so the first increment yields 1.
            _sequenceNumber = ushort.MaxValue;
        }

        private bool acceptPDU(OzPDU_AndroidSMS pdu)
        {
            // A sequence strictly higher than the last accepted one is accepted.
            if (_sequenceNumberServer < pdu.Sequence)
            {
                _sequenceNumberServer = pdu.Sequence;
            }
            else if (_sequenceNumberServer == ushort.MaxValue - 1)
            {
                _sequenceNumberServer = pdu.Sequence;
            }
            else
            {
                // Example: after accepting 10, another 10 or an 8 is rejected.
                logError("PDU with sequence number " + pdu.Sequence + " has already been received. " + pdu);
                return false;
            }

            return true;
        }

        private void resetSequenceNumberServer()
        {
            // 65534 is the accept-any marker that acceptPDU checks.
            _sequenceNumberServer = ushort.MaxValue - 1;
        }

        #endregion

        #region Constructors

        public OzP_AndroidSMS()
        {
        }

        public OzP_AndroidSMS(OzConf_P_AndroidSMS conf) : base(conf)
        {
        }

        #endregion
        #region Constructor method

        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            // Fields are created here, not in the constructors; the store and the sync object must
            // exist before any method that locks on them runs.
            base.PerformInitLoadedOrCreated(createAction);

            _loginInProgress = 0;
            _outgoingMessageStore = new Dictionary<string, Tuple<OzMessageDeliveryTask, DateTime>>();
            _converter = new AndroidSMSPDUConverter();

            _sequenceNumberSync = new object();
        }

        #endregion
    }
}
