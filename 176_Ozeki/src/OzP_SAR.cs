/*
 * Converts between Ozeki messages and SMS PDUs in both directions and tracks outgoing submissions
 * until every part is acknowledged. On send, PerformSendData wraps the task in an envelope,
 * encodes it as text, submit report or delivery report, and registers it for a timeout. It then
 * passes each PDU down tagged with the envelope, which the success and failure callbacks use to
 * record per-part references. On receive, delivery-report PDUs become report messages and text
 * PDUs become messages, with multipart segments gathered in the static MultipartMessages
 * dictionary shared by all instances. A per-instance background job fails envelopes left without
 * responses.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Security.Authentication;
using System.Threading;
using System.Runtime.Serialization;
using System.Collections.Concurrent;
using System.Linq;
namespace Ozeki{
	/// SAR (segmentation and reassembly) protocol adapter for SMS.

	[DataContract(Namespace="Ozeki", Name="OzP_SAR")]
	public class OzP_SAR : OzP{
        /// This container will store the multipart message parts for reconstruction
        public static ConcurrentDictionary<string, OzSMSMessage> MultipartMessages;
        /// <summary>
        /// Minutes an envelope may wait for all submit responses; CleanUpTimedOutEnvelopes
        /// subtracts it from the current time to get the cut-off.
        /// </summary>
        public const int EnvelopeSubmitTimeout = 2;
        public const string SubmitStartedTimeStamp = "SubmitStartedTimeStamp";

        /// <summary>
        /// Envelopes sent but not yet fully acknowledged, keyed by message ID. Every access locks
        /// the dictionary itself, since the send path, the callbacks and the background cleanup all
        /// touch it. It is created in PerformInitLoadedOrCreated, so it is null before
        /// initialisation.
        /// </summary>
        public Dictionary <string, OzMessageWithPDUList> OutstandingEnvelopeStore;
        /// <summary>
        /// Handle of the recurring cleanup job. It is non-null once scheduled, which stops
        /// ScheduleTimeoutCheck from scheduling twice and tells DisposeWithoutLock what to
        /// unschedule.
        /// </summary>
        private OzHeartBeatEntry hbeCleanup;

        #region SERVER BEHAVIOR.

        protected override OzConnectionState PerformConnect()
        {
            // no specific connect behavior is required.
            return base.PerformConnect();
        }

        protected override void PerformDisconnect()
        {
            // no specific disconnect behavior is required.
            base.PerformDisconnect();
        }

        /// <summary>
        /// Encodes the message as a submit report for the SMSC. 
        /// The message is not actually sent but the SMSC often provides information that can be used.
        /// </summary>
        /// <param name="msg">The message to encode.</param>
        /// <returns>The adapter-specific message encoding.</returns>
        private OzSMSPDUList EncodeAsSubmitReport(OzMessage msg)
        {
            // Logging only; the encoding below runs regardless of the flag.
            if (ConfigOfSAR.CanLogSAR) {
                OzLogger.Log(M.LogSource, LogLevel.Debug, "Encoding information: encoding as submit report.");
            }
            return convertToSubmitReportPDUList(msg);
        }

        /// <summary>
        /// Converts a message into a PDU list that can be used by SAR adapters to send receipts.
        /// </summary>
        /// <param name="message">Message to convert.</param>
        /// <returns>PDU list.</returns>
        private OzSMSPDUList convertToSubmitReportPDUList(OzMessage message)
        {
            // The report is encoded without segmentation (false), so the base list normally holds
            // a single submit report PDU whose fields serve as a template.
            OzSMSPDUList pduList = convertToSubmitReportMessage(message).Encode(ConfigOfSAR, false);
            // A PduCount tag is written by addPDUsToMessageAsTags on received messages and by
            // convertPDUListToTags after a send. Its presence means per-part references may be
            // available to rebuild one report per part.
            bool isMultipushMessage = message.Tags.ContainsTag("PduCount");
            if (!isMultipushMessage) return pduList;

            return createSubmitReportPDUListForMultipartMessage(pduList, message);
        }

        private OzSMSPDUList createSubmitReportPDUListForMultipartMessage(OzSMSPDUList pduList, OzMessage message)
        {
            OzSMSPDUList newPDUList = new OzSMSPDUList();
            // Only the first PDU of the encoded list is used as the template for every part, so
            // the list must hold at least one PDU.
            var currentKey = pduList.Keys.ToList()[0];

            var countPduString = message.Tags.GetTag("PduCount");
            // int.Parse throws on a non-numeric PduCount tag; a value of 0 or less skips the loop
            // and returns an empty list.
            var countPdu = int.Parse(countPduString);
            for (int i = 1; i <= countPdu; i++)
            {
                // Each part gets its own fork of the template, so setting TP_MR and TP_DT on one
                // part does not change the others.
                var orginalPdu = currentKey.M.Fork() as OzPDU_SMS_MO_SUBMIT_REPORT;
                string submitReferenceTag = "PduSubmitReference_" + i;
                // If any part lacks its reference tag, the per-part list is abandoned and the
                // single template report is returned instead. Example: PduCount 3 with
                // PduSubmitReference_1 and _2 but no _3 gives the original one-PDU list.
                if (!message.Tags.ContainsTag(submitReferenceTag)) return pduList;
                string submitReference = message.Tags.GetTag(submitReferenceTag);
                orginalPdu.TP_MR.StringValue = submitReference;

                // SubmitDate is required as well; without it the same fallback to the single
                // report applies.
                if (!message.Tags.ContainsTag("SubmitDate")) return pduList;
                DateTime submitDate = DateTime.Parse(message.Tags.GetTag("SubmitDate"));
                orginalPdu.TP_DT.Value = submitDate;

                // The empty value marks the part as not yet submitted;
                // addPduToMessageDeliveryHistory later fills in its transfer reference.
                newPDUList.Add(orginalPdu, "");
            }

            return newPDUList;
        }

        private OzSMSMessage_SubmitReport convertToSubmitReportMessage(OzMessage msg)
        {
            // The report text is cut through CyneTraStrings.GetFront with a limit of 140, and the
            // same string doubles as MessageData.
            var smsMessage = new OzSMSMessage_SubmitReport {
                MessageText = CyneTraStrings.GetFront(msg.Text, 140, true)
            };
            smsMessage.MessageData = smsMessage.MessageText;
            smsMessage.From = msg.FromAddress;
            smsMessage.To = msg.ToAddress;
            smsMessage.SentTime = msg.CreateDate;
            smsMessage.Charset = ConfigOfSAR.Charset.CharacterSet;
            smsMessage.CharsetPolicy = ConfigOfSAR.Charset.Policy;
            smsMessage.FromTags(msg.Tags.GetTagsCopy());
            return smsMessage;
        }

        /// <summary>
        /// Converts a pdu of SMS type into an Ozeki message with extra tag information.
        /// </summary>
        /// <param name="SMSMessage">The SMS pdu.</param>
        /// <returns>The basic Ozeki message.</returns>
        private OzMessage convertSMSToStandardMessage(OzSMSMessage SMSMessage) 
        {
            var msg = new OzMessage();
            msg.FromAddress = SMSMessage.From;
            msg.ToAddress = SMSMessage.To;
            // MessageData is used as the text whenever MessageText is null.
            msg.Text = SMSMessage.MessageText ?? SMSMessage.MessageData;
            //To verify that this message is a delivery receipt request or not, we will set the isDeliveryReportRequested to true in this case 
            if (SMSMessage.DeliveryReportRequest) msg.IsDeliveryReportRequested = true;
            // Tags are added last, so the resulting message carries PduCount plus a Pdu_n and
            // PduSubmitReference_n pair per part. The report encoders above read these back when
            // the message is later sent as a report.
            addPDUsToMessageAsTags(SMSMessage, msg);
            return msg;
        }

        private void addPDUsToMessageAsTags(OzSMSMessage SMSMessage, OzMessage message)
        {
            // Parts are numbered from 1 in sorted order, so Pdu_1 always belongs to the first
            // entry of GetSortedPDUList. Example: a message assembled from three parts gets
            // PduCount 3 and tags for n = 1 to 3.
            var pduList = SMSMessage.PDUs.GetSortedPDUList();
            message.Tags.AddTag("PduCount", pduList.Count.ToString());
            for (int i = 1; i <= pduList.Count; i++)
            {
                var pdu = pduList[i - 1];
                addTagToMessage_RawPDU(message, pdu, i);
                addTagToMessage_PDUSubmitReference(message, pdu, i);
            }
        }

        private void addTagToMessage_RawPDU(OzMessage message, OzPDU_SMS pdu, int pduNumber)
        {
            // Parts without raw bytes get no Pdu_n tag, so the numbering may have gaps while
            // PduCount still counts every part.
            if (pdu.RawPDU == null) return;
            var tag = "Pdu_" + pduNumber;
            var rawPdu = pdu.RawPDU.Bytes.ToHexString();
            message.Tags.AddTag(tag, rawPdu);
        }

        private void addTagToMessage_PDUSubmitReference(OzMessage message, OzPDU_SMS pdu, int pduNumber)
        {
            // Missing references are skipped; the report encoders then fall back to the single
            // report when they reach that part.
            if (pdu.TP_MR == null || pdu.TP_MR.StringValue == null) return;
            var tag = "PduSubmitReference_" + pduNumber;
            message.Tags.AddTag(tag, pdu.TP_MR.StringValue);
        }

        /// <summary>
        /// Converts a received PDU to an Ozeki message.
        /// The received PDU is an SMS pdu with the sender, the recipient, the message text, etc. 
        /// This function works with plain SMS and non-concat multi-part messages.
        /// </summary>
        /// <param name="pdu">The received SMS PDU.</param>
        /// <returns>A message that contains address, text and additional tags.</returns>
        private OzMessage handleReceivedSMS(OzPDU_SMS pdu)
        {
            // Every PDU is first wrapped as a one-part SMS message. For multipart input, that
            // message also seeds the reassembly entry if none exists yet.
            var SMSMessage = pduToMsg(pdu);

            // Reassembly happens only for multipart PDUs, and only when AssembleIncoming is on and
            // PreserveOriginalPDU is off. Otherwise each segment is passed up as its own message
            // with its PDU kept intact.
            var received = SMSMessage.IsMultiPart() &&
                ConfigOfSAR.AssembleIncoming &&
                !ConfigOfSAR.PreserveOriginalPDU;

            if (!received) {
                var msg = convertSMSToStandardMessage(SMSMessage);
                // Only this non-assembled path copies PduTag*, Protocol* and PduPreserve tags onto
                // the message; assembled messages do not get them.
                copyPDUTagsFromSMSPduToMessage(pdu, msg);
                return msg;
            }
            else {
                // Returns null until the last missing part arrives, which processTextMessage turns
                // into DoNothing.
                return assembleMultipartSMS(SMSMessage, pdu);
            }
        }

        private OzSMSMessage pduToMsg(OzPDU_SMS pdu)
        {
            string from, to;
            determineToAndFrom(pdu, out from, out to);

            var SMSMessage = new OzSMSMessage
            {
                To = to,
                From = from,
                Charset = pdu.TP_UD.Charset.Value
            };
            // The PDU list must be created before the PDU is added. This single PDU also lets
            // isSegmentRegistered see the part's sequence number once the message becomes the
            // reassembly entry.
            SMSMessage.PDUsCreate();
            SMSMessage.PDUs.Add(pdu, "");
            SMSMessage.UdhElements = pdu.TP_UD.Udh.GetAttrs<OzUDHE>();
            SMSMessage.MessageData = pdu.TP_UD.Payload;
            SMSMessage.DeliveryReportRequest = pdu.DeliveryReportReqested;
            return SMSMessage;
        }

        private void determineToAndFrom(OzPDU_SMS pdu, out string from, out string to)
        {
            OzPDU_SMS arrivingPDU = pdu;

            // Destination and origin are normalised the same way. A '+' is prefixed only to a
            // non-empty address that has six or more characters made of digits and '+', does not
            // already start with '+', and has type of number International. Example: '36201234567'
            // with TON International becomes '+36201234567', while '12345' and 'INFO' stay as they
            // are.
            if (arrivingPDU.TP_DA.Address != null)
            {
                to = pdu.TP_DA.Address;

                if (!String.IsNullOrEmpty(to))
                {
                    if (!isAlphaOrShort(to) && !to.StartsWith("+"))
                    {
                        if (pdu.TP_DA.TON.Value == OzSMSA_TON.TonName.International) to = "+" + to;
                    }
                }
            }
            else to = "";
            // Here the whole TP_OA element is checked for null, not only its address.
            if (arrivingPDU.TP_OA != null)
            {
                from = arrivingPDU.TP_OA.Address;

                if (!String.IsNullOrEmpty(from))
                {

                    if (!isAlphaOrShort(from) && !from.StartsWith("+"))
                    {
                        if (pdu.TP_OA.TON.Value == OzSMSA_TON.TonName.International) from = "+" + from;
                    }
                }
            }
            else from = "";
        }

        private OzMessage assembleMultipartSMS(OzSMSMessage msg, OzPDU_SMS pdu)
        {
            // The reference string groups segments of the same concatenated message; it is the key
            // into the static MultipartMessages dictionary shared by all SAR instances.
            var refString = msg.GetMultipartReferenceString();
            if (ConfigOfSAR.CanLogSAR) {
                OzLoggerAdvanced.LogDebug("Received multipart SMS with reference string: " + refString + ", sequence number: " + pdu.SAR_SequenceNumberOfPart());
            }
            // AddOrUpdate with an update function that returns the old value keeps the first
            // stored entry if another thread inserted one between the check and the call. All
            // parts therefore end up in one message object.
            if (!MultipartMessages.ContainsKey(refString)) {
                MultipartMessages.AddOrUpdate(refString, msg, (key, oldvalue) => oldvalue);
            }

            OzSMSMessage mpartmsg;
            // The entry can vanish between the insert and this lookup when another thread
            // completes and removes the message; the part is then dropped and null is returned.
            if (!MultipartMessages.TryGetValue(refString, out mpartmsg)) {
                return null;
            }

            // Locking the shared message object serialises threads adding parts to the same
            // multipart message. The duplicate check, the add and the completeness count therefore
            // all see a consistent PDU list.
            lock (mpartmsg)
            {
                // Duplicates are recognised by sequence number only; a repeated part is ignored
                // but still triggers the completeness check.
                if (!isSegmentRegistered(mpartmsg, pdu)) {
                    mpartmsg.PDUs.Add(pdu, "");
                }
                return messageWithAllParts(mpartmsg, pdu, refString);
            }
        }

        private bool isSegmentRegistered(OzSMSMessage mpartmsg, OzPDU_SMS pdu)
        {
            // Linear scan over the parts collected so far. Example: with parts 1 and 3 stored, an
            // incoming part 3 returns true and part 2 returns false.
            foreach (var registeredPdu in mpartmsg.PDUs.Keys)
            {
                var sequenceNumber = pdu.SAR_SequenceNumberOfPart();
                if (registeredPdu.SAR_SequenceNumberOfPart() == sequenceNumber)
                {
                    return true;
                }
            }
            return false;
        }

        private OzMessage messageWithAllParts(OzSMSMessage mpartmsg, OzPDU_SMS pdu, string refString)
        {
            // The expected total is read from the PDU that just arrived, not from the stored ones.
            // Example: a three-part message returns null after two distinct parts and completes on
            // the third, whatever the arrival order.
            var totalParts = pdu.SAR_TotalNumberOfParts();
            if (mpartmsg.PDUs.Count != totalParts) {
                return null;
            }

            OzSMSMessage completeMsg;
            // The entry is removed before building, so a late duplicate of a finished message
            // starts a new entry instead of completing this one again.
            MultipartMessages.TryRemove(refString, out completeMsg);
            // Built from mpartmsg, the same object that was just removed from the dictionary.
            var msg = buildMessageFromParts(mpartmsg);
            return convertSMSToStandardMessage(msg);
        }

        private OzSMSMessage buildMessageFromParts(OzSMSMessage msg)
        {
            // Sorting restores part order, so out-of-order arrival gives the same result.
            var pdulist = msg.PDUs.GetSortedPDUList();

            var payloads = new List<byte[]>();
            foreach (var part in pdulist) {
                var payload = part.TP_UD.PayloadBytes;
                payloads.Add(payload);
            }
            // MessageData holds the hex of all raw payload bytes joined in order, while
            // MessageText joins the decoded payload strings. Binary content therefore stays
            // available through MessageData.
            var concatPayload = CyneTraStrings.ConcatByteArrays(payloads);
            msg.MessageData = concatPayload.ToHexString();

            var sb = new StringBuilder();
            foreach (var part in pdulist) {
                sb.Append(part.TP_UD.Payload);
            }
            msg.MessageText = sb.ToString();
            // The message class is taken from the first sorted part only. The list always holds at
            // least the part that seeded the entry.
            msg.MessageClass = pdulist[0].TP_DCS.MessageClass.Value;

            return msg;
        }

        /// <summary>
        /// PDU specific tags are stored into the message tags
        /// </summary>
        /// <param name="smsPDU"></param>
        /// <param name="msg"></param>
        private void copyPDUTagsFromSMSPduToMessage(OzPDU_SMS smsPDU, OzMessage msg)
        {
            // Only temporary PDU tags whose keys start with PduTag or Protocol are copied, with
            // their values turned into strings. The Protocol tag is what canSegmentOutgoing later
            // compares with the layer below.
            foreach (var tag in smsPDU.TempTags) {
                if (tag.Key.StartsWith("PduTag") || tag.Key.StartsWith("Protocol")) {
                    msg.Tags.AddTag(tag.Key, tag.Value.ToString());
                }
            }
            // PduPreserve marks the message so that a later send may skip segmentation; see
            // canSegmentOutgoing.
            if (ConfigOfSAR.PreserveOriginalPDU) {
                msg.Tags.AddTag("PduPreserve", "True");
            }
        }

        private OzMessage convertPDUToMessage(OzPDU_SMS_MO_DELIVERY_REPORT pdu)
        {
            string from, to;
            // For a delivery report, the recipient address TP_RA becomes the sender of the Ozeki
            // message and the delivered-to address, and TP_OA becomes the receiver.
            getFromAndToFromPDU(pdu, out from, out to);

            var deliveryReport = new OzDeliveryReport();
            deliveryReport.SubmitDate = pdu.TP_SCTS.Value;
            deliveryReport.SubmitReference = pdu.TP_MR.StringValue;
            deliveryReport.DeliveredToAddress = from;
            deliveryReport.DeliveryDate = pdu.TP_DT.Value;
            deliveryReport.DeliveryStatus = pdu.TP_ST.Value;
            // The report is both rendered as text and stored as tags, so consumers can read either
            // form.
            deliveryReport.StatusMessage = pdu.TP_UD.Payload;

            var msg = new OzMessage {
                FromAddress = from,
                ToAddress = to,
                Text = deliveryReport.ToString()
            };
            // The DeliveryReport tag is what encodeMessage checks to choose report encoding if
            // this message is sent back down.
            msg.Tags.AddTag("DeliveryReport");
            msg.Tags.AddTag(deliveryReport.ToTags(), false);
            return msg;
        }

        /// <summary>
        /// Gets the from and to fields of a delivery report
        /// </summary>
        /// <param name="pdu">PDU carryig the report</param>
        /// <param name="from">sender of the message</param>
        /// <param name="to">recpient of the delivery report</param>
        public void getFromAndToFromPDU(OzPDU_SMS_MO_DELIVERY_REPORT pdu, out string from, out string to)
        {
            OzPDU_SMS_MO_DELIVERY_REPORT arrivingPDU = pdu;

            // Uses the same '+' rule as determineToAndFrom; a missing TP_RA or TP_OA gives an
            // empty string.
            if (arrivingPDU.TP_RA == null) from = "";
            else
            {
                from = arrivingPDU.TP_RA.Address;

                if (!String.IsNullOrEmpty(from) && !isAlphaOrShort(from) && !from.StartsWith("+"))
                {
                    if (pdu.TP_RA.TON.Value == OzSMSA_TON.TonName.International) from = "+" + from;
                }
            }
            if (arrivingPDU.TP_OA == null) to = "";
            else
            {
                to = arrivingPDU.TP_OA.Address;

                if (!String.IsNullOrEmpty(to) && !isAlphaOrShort(to) && !to.StartsWith("+"))
                {
                    if (pdu.TP_OA.TON.Value == OzSMSA_TON.TonName.International) to = "+" + to;
                }
            }
        }

        /// <summary>
        /// Determines if an address is more than a phone number with plus or not.
        /// The address must be a pure phone number to convert it to a destiantion address.
        /// If the number contains any character that is not a decimal digit, and it is not a plus sign, then false is returned.
        /// </summary>
        /// <param name="phoneNum">The phone number to check.</param>
        /// <returns>True if the string contains characters that indicate that it is not a clean phone number.</returns>
        private bool isAlphaOrShort(string phoneNum)
        {
            // Anything shorter than six characters counts as short. Examples: '1234' gives true,
            // 'ABC123456' gives true because of the letters, and '+36201234567' gives false. A '+'
            // is accepted anywhere in the string, not only at the front.
            if (phoneNum.Length < 6) return true;
            for (int i = 0; i < phoneNum.Length; i++)
            {
                char currentChar = phoneNum[i];
                if (currentChar < '0' ||
                    currentChar > '9')
                {
                    if (currentChar != '+') return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Encodes the message.
        /// </summary>
        /// <param name="Msg">The message to encode.</param>
        /// <returns>The encoded message based on the message text and tags.</returns>
        private OzSMSPDUList encodeMessage(OzMessage Msg)
        {
            // Order matters: a message tagged both DeliveryReport and SubmitReport is encoded as a
            // delivery report, and a message with neither tag is treated as an ordinary text
            // message.
            if (Msg.Tags.ContainsTag("DeliveryReport")) {
                return EncodeAsDeliveryReport(Msg);
            }
            if (Msg.Tags.ContainsTag("SubmitReport")) {
                return EncodeAsSubmitReport(Msg);
            }
            return encodeMessageAsMultipart(Msg);
        }

        /// <summary>
        /// Encodes the message as a delivery report for the SMSC. 
        /// The message is not actually sent but the SMSC often provides information that can be used.
        /// </summary>
        /// <param name="msg">The message to encode.</param>
        /// <returns>The adapter-specific message encoding.</returns>
        private OzSMSPDUList EncodeAsDeliveryReport(OzMessage msg)
        {
            return convertToDeliveryReportPDUList(msg);
        }

        /// <summary>
        /// Converts a message into a PDU list that can be used by SAR adapters to send receipts.
        /// </summary>
        /// <param name="message">Message to convert.</param>
        /// <returns>PDU list.</returns>
        private OzSMSPDUList convertToDeliveryReportPDUList(OzMessage message)
        {
            OzSMSPDUList pduList = convertToDeliveryReportMessage(message).Encode(ConfigOfSAR, false);

            bool isMultiPartMessage = message.Tags.ContainsTag("PduCount");
            if (!isMultiPartMessage) return pduList;

            // Uses the same per-part rebuild as for submit reports, except that no SubmitDate is
            // required.
            return createDeliveryReportPDUListForMultipartMessage(pduList, message);
        }

        private OzSMSPDUList createDeliveryReportPDUListForMultipartMessage(OzSMSPDUList pduList, OzMessage message)
        {
            OzSMSPDUList newPDUList = new OzSMSPDUList();
            var currentKey = pduList.Keys.ToList()[0];

            var countPduString = message.Tags.GetTag("PduCount");
            var countPdu = int.Parse(countPduString);
            for (int i = 1; i <= countPdu; i++)
            {
                // CreateNewID gives every forked report its own ID, so the PduID_n tags and
                // delivery history entries differ per part.
                var orginalPdu = currentKey.M.Fork() as OzPDU_SMS_MO_DELIVERY_REPORT;
                orginalPdu.CreateNewID();
                string submitReferenceTag = "PduSubmitReference_" + i;
                // A missing reference for any part discards the per-part list and returns the
                // single report.
                if (!message.Tags.ContainsTag(submitReferenceTag)) return pduList;
                string submitReference = message.Tags.GetTag(submitReferenceTag);
                orginalPdu.TP_MR.StringValue = submitReference;
                newPDUList.Add(orginalPdu, "");
            }

            return newPDUList;
        }

        private OzSMSMessage_DeliveryReport convertToDeliveryReportMessage(OzMessage msg)
        {
            var smsMessage = new OzSMSMessage_DeliveryReport {
                MessageText = CyneTraStrings.GetFront(msg.Text, 140, true)
            };
            smsMessage.MessageData = smsMessage.MessageText;
            smsMessage.From = msg.FromAddress;
            smsMessage.To = msg.ToAddress;
            smsMessage.SentTime = msg.CreateDate;
            smsMessage.Charset = ConfigOfSAR.Charset.CharacterSet;
            smsMessage.CharsetPolicy = ConfigOfSAR.Charset.Policy;
            smsMessage.FromTags(msg.Tags.GetTagsCopy());
            return smsMessage;
        }

        /// <summary>
        ///     This function is called when a submit operation is completed.
        ///     However no success and fail notifications are reported.
        ///     If what went through the underlying layer was an SMS PDU then it is reported as success and a copy of submit report generated.
        ///
        ///     ------------------------------------ NOTE: ------------------------------------
        ///     It is expected that the underlying layer's data structure is an SMS PDU class OzPDU_SMS.
        ///     In order to be able to generate a delivery report this SAR adapter needs the SMS PDU.
        ///     the relationship between this adapter and the underlying SMS PDU class is specific.
        /// </summary>
        /// <remarks>Do not raise CallOnSubmitSuccessful directly. Call this instead.</remarks>
        /// <param name="pdu">The data passed by the underlying layer to indicate submit success.</param>
        /// <param name="transferReferenceID">The transfer reference string passed by the underlying layer in case submit was successful.</param>
        public override void CallOnSubmitSuccessful(object pdu, string transferReferenceID)
        {
            OzMessageDeliveryTask task;
            string refString;
            // A false result means parts are still outstanding, so nothing is reported upward yet;
            // the callback for the last part reports the whole message.
            if (!HandleSubmitSuccessful(pdu, transferReferenceID, out task, out refString)) {
                return;
            }
            base.CallOnSubmitSuccessful(task, refString);
        }

        /// <summary>
        /// Shared by the asynchronous callback and by sendPDU for synchronous results. It returns
        /// false only while some parts lack a transfer reference. On an unknown envelope it returns
        /// true with a null task and an error text in refString. When the last part is in, it stops
        /// the timeout, joins the references, writes PDU tags and adds a Submitted report to the
        /// message.
        /// </summary>
        public bool HandleSubmitSuccessful(object pdu, string transferReferenceID, out OzMessageDeliveryTask task, out string refString)
        {
            refString = null;
            OzPDU_SMS thePDU;
            OzMessageWithPDUList env;
            OzSMSPDUList pduList;
            string errorMessage;
            if (!identifyEnvelope(pdu, out thePDU, out env, out pduList, out errorMessage))
            {
                refString = "Cannot process submit success report. Original message for the pdu was not found " + "'" + pdu.ToString() + "'" + ". " + errorMessage;
                OzLogger.Log(M.LogSource, LogLevel.Error, refString);
                task = null;
                return true;
            }
            addPduToMessageDeliveryHistory(transferReferenceID, env, pdu, out task, pduList, thePDU);
            // Each call records one part before checking, so for a three-part message the first
            // two calls return false here and the third continues.
            if (!IsAllSent(pduList, env, pdu, transferReferenceID)) return false;
            // Unregistering before the reports are added means the cleanup job can no longer fail
            // a message that has just succeeded.
            unregisterFromTimeout(env);
            refString = createRefString(pduList);
            convertPDUListToTags(env.Msg, pduList);
            createSubmitReport(env.Msg, refString);
            addSubmitPduTags(pduList, env);
            // Delivery reports skip the success log but are otherwise handled like text messages.
            if (pdu is OzPDU_SMS_MO_DELIVERY_REPORT) return true;

            if (ConfigOfSAR.CanLogSAR) {
                OzLogger.Log(M.LogSource, LogLevel.Debug, "Message successfully sent. " + env + ". " +
                                                        "Reference Id: '" + refString + "'.");
            }
            return true;
        }

        private void addPduToMessageDeliveryHistory(string transferReferenceID, OzMessageWithPDUList msg, object pdu, out OzMessageDeliveryTask task, OzSMSPDUList pduList, OzPDU_SMS pd)
        {
            // With no reference from the layer below, the PDU's own ID is used. The OzPDU_SMS
            // check runs second, so its ID wins for SMS PDUs.
            if (String.IsNullOrEmpty(transferReferenceID))
            {
                if (pdu is OzPDU)
                {
                    transferReferenceID = (pdu as OzPDU).ID;
                }
                if (pdu is OzPDU_SMS)
                {
                    transferReferenceID = (pdu as OzPDU_SMS).ID;
                }
            }

            // The history shows the raw bytes when available, otherwise the object that was passed
            // in.
            object communicatedData = pd.RawPDU ?? pdu;

            task = msg.Task;
            if (task.Message.DeliveryHistoryEnabled) {
                task.Message.AddToDeliveryHistory("PDU submitted successfully: " + communicatedData + ". " + "Transfer reference ID: " + transferReferenceID);
            }
            // Writing a non-empty reference into the list slot is what IsAllSent counts as sent;
            // an empty reference leaves the part counted as unsent.
            pduList[pd] = transferReferenceID;
        }

        private void addSubmitPduTags(OzSMSPDUList pduList, OzMessageWithPDUList msg)
        {
            // Tags are numbered from 1 in sorted order, matching the PduCount written by
            // convertPDUListToTags.
            var pdus = pduList.GetSortedPDUList();
            for (var pduNumber = 1; pduNumber <= pdus.Count; pduNumber++) {
                var pdu = pdus[pduNumber - 1];
                var rawPDU = pdu.RawPDU;
                if (rawPDU == null) {
                    rawPDU = pdu;
                }

                // Pdu_n holds the string form of the raw PDU, or of the PDU itself when no raw
                // form exists.
                msg.Msg.Tags.AddTag("Pdu_" + pduNumber, rawPDU.ToString());
                msg.Msg.Tags.AddTag("PduID_" + pduNumber, pdu.ID);
            }
        }

        private bool IsAllSent(OzSMSPDUList pduList, OzMessageWithPDUList msg, object pdu, string transferReferenceID)
        {
            bool processed = true;
            int sentPdus = 0;

            // A part counts as sent once its value slot holds a non-empty transfer reference.
            foreach (KeyValuePair<OzPDU_SMS, string> pair in pduList) {
                if (string.IsNullOrEmpty(pair.Value)) {
                    processed = false;
                } else {
                    sentPdus++;
                }
            }

            // Integer floor of the sent fraction. With 2 of 3 parts sent, 2/3.0 = 0.67 floors to
            // 0; only when all 3 are sent does it reach 1.
            int soFarSentPercentage = (int)Math.Floor(sentPdus / (double)pduList.Count);

            if (pdu is OzPDU_SMS_MO_DELIVERY_REPORT) {
                if (ConfigOfSAR.CanLogSAR) {
                    OzLogger.Log(M.LogSource, LogLevel.Debug, "Delivery report sent. " + pdu);
                }
            }
            else if (pduList.Count > 1 && (ConfigOfSAR.CanLogSAR)) {
                OzLogger.Log(M.LogSource, LogLevel.Debug, "Message partially sent. " + msg.Task + ". Progress: " + soFarSentPercentage + ". Partial Reference Id: '" + transferReferenceID + "'.");
            }
            // Progress is reported for every part, including single-part messages and delivery
            // reports; only the logging above depends on the kind of PDU.
            CallOnSubmitSuccessfulPartially(msg.Task, soFarSentPercentage, "", transferReferenceID);
            return processed;
        }

        private void createSubmitReport(OzMessage msg, string refString)
        {
            // The report carries this adapter's ID and the semicolon-joined references.
            var submitReport = new OzSubmitReport(ID, OzSubmitReport.SubmitStatusType.Submitted, refString);
            msg.AddSubmitReport(submitReport);
        }

        private string createRefString(OzSMSPDUList pduList)
        {
            //Creating ref string from pdu list and ref list
            StringBuilder refList = new StringBuilder();
            // Example: parts with references 'a1', 'b2' and 'c3' in sorted order give 'a1;b2;c3';
            // a single part gives just its reference.
            foreach (OzPDU_SMS pdu in pduList.GetSortedPDUList()) {
                if (refList.Length > 0) refList.Append(";");
                refList.Append(pduList[pdu]);
            }
            return refList.ToString();
        }

        private void convertPDUListToTags(OzMessage msg, OzSMSPDUList pduList)
        {
            int pduNumber = 0;
            // PduCount is written with the list size, and the parts are converted in sorted order,
            // numbered from 1.
            msg.Tags.AddTag("PduCount", pduList.Count.ToString());
            foreach (OzPDU_SMS pdu in pduList.GetSortedPDUList()) {
                pduNumber++;
                convertPDUToTags(pduNumber, msg, pdu);
            }
        }

        private void convertPDUToTags(int x, OzMessage msg, OzPDU_SMS pdu)
        {
            var tags = pdu.ToTags(x);
            msg.Tags.AddTag(tags, false);
        }

        /// <summary>
        /// Finds the envelope and the PDU list that a submitted SMS PDU belongs to.
        /// </summary>
        private bool identifyEnvelope(object pduToParse, out OzPDU_SMS pdu, out OzMessageWithPDUList m, out OzSMSPDUList pduList, out string errorMessage)
        {
            errorMessage = "";
            m = null;
            pduList = null;

            // Each step narrows the callback data: it must be an SMS PDU, it must carry an
            // OriginalMessage temp tag set by submitPDUList, that tag must be an envelope, and the
            // envelope must already hold its PDU list. The first failing step fills errorMessage
            // and returns false.
            pdu = pduToParse as OzPDU_SMS;
            if (pdu == null) {
                errorMessage = "The underlying protocol called Submit successful with a non SMS PDU";
                OzLogger.Log(M.LogSource, LogLevel.Error, errorMessage);
                return false;
            }

            object envelope = null;
            if (!pdu.TempTags.TryGetValue("OriginalMessage", out envelope)) {
                errorMessage = "Could not find envelope of PDU. " + "'" + pdu.ToString() + "" + "'" + ".";
                // A missing envelope is logged only at debug level; the caller logs the combined
                // error.
                OzLogger.Log(M.LogSource, LogLevel.Debug, errorMessage);
                return false;
            }

            m = envelope as OzMessageWithPDUList;
            if (m == null) {
                errorMessage = "The envelope is not a PDU list.";
                OzLogger.Log(M.LogSource, LogLevel.Debug, errorMessage);
                return false;
            }

            if (m.PDUList == null) {
                errorMessage = "Could not find PDU list of envelope. " + "" + m.Msg + "" + ".";
                OzLogger.Log(M.LogSource, LogLevel.Debug, errorMessage);
                return false;
            }

            pduList = m.PDUList;
            return true;
        }

        /// <summary>
        ///     This function is called when a submit operation is failed.
        ///     However no success and fail notifications are reported.
        ///     If what went through the underlying layer was an SMS PDU then it is reported as success and a copy of submit report generated.
        ///
        ///     ------------------------------------ NOTE: ------------------------------------
        ///     It is expected that the underlying layer's data structure is an SMS PDU class OzPDU_SMS.
        ///     In order to be able to generate a delivery report this SAR adapter needs the SMS PDU.
        ///     the relationship between this adapter and the underlying SMS PDU class is specific.
        /// </summary>
        /// <remarks>Do not raise CallOnSubmitFailed directly. Call this instead.</remarks>
        /// <param name="pdu">The data passed by the underlying layer to indicate submit failed.</param>
        /// <param name="errorMessage">The error description string passed by the underlying layer in case if submitfailed.</param>
        public override void CallOnSubmitFailed(object pdu, string errorMessage)
        {
            OzMessageDeliveryTask task;
            if (!HandleSubmitFailed(pdu, ref errorMessage, out task)) {
                return;
            }
            base.CallOnSubmitFailed(task, errorMessage);
        }

        public bool HandleSubmitFailed(object pdu, ref string errorMessage, out OzMessageDeliveryTask task)
        {
            task = null;
            OzPDU_SMS thePDU;
            OzMessageWithPDUList env;
            // The timeout cleanup passes the envelope itself, so no PDU lookup is needed; any
            // other input is resolved through its OriginalMessage tag.
            if (pdu is OzMessageWithPDUList)
            {
                env = pdu as OzMessageWithPDUList;
            }
            else
            {
                OzSMSPDUList pduList;
                string parsingMessage;
                if (!identifyEnvelope(pdu, out thePDU, out env, out pduList, out parsingMessage))
                {
                    errorMessage = "Cannot process submit failed report. " + errorMessage + ". " +
                                   "Plus original message for the pdu was not found " + pdu +
                                   "" + ". " + parsingMessage;
                    OzLogger.Log(M.LogSource, LogLevel.Error, errorMessage);
                    // Returns true even when the envelope is unknown, with task left null, so
                    // callers still report the failure.
                    return true;
                }
            }
            // Unregistering first keeps the cleanup job from reporting the same envelope again. A
            // failure of any single part fails the whole message.
            unregisterFromTimeout(env);
            createErrorReport(env.Msg, errorMessage);
            task = env.Task;
            OzLogger.Log(M.LogSource, LogLevel.Debug, "Message submit failed. " + env.Msg + ". " + "Error: " + errorMessage + ".");
            return true;
        }

        private void createErrorReport(OzMessage msg, string errorMessage)
        {
            OzSubmitReport submitReport = new OzSubmitReport(ID, OzSubmitReport.SubmitStatusType.Rejected, "Error", errorMessage);
            msg.AddSubmitReport(submitReport);
        }

        /// <summary>
        /// Converts an Ozeki message into a PDU list that contains all necessary packets that will be sent.
        /// </summary>
        /// <param name="msg">The message that needs to be converted to PDU.</param>
        /// <returns>The PDU list of SMS.</returns>
        private OzSMSPDUList encodeMessageAsMultipart(OzMessage msg)
        {
            var SMSMessage = convertToSMSMessage(msg);
            // An empty recipient yields an empty list, which encodeToPDUs turns into a Rejected
            // result; an empty sender is replaced inside the check.
            if (!isValidToAndFromAddresss(SMSMessage))
            {
                return new OzSMSPDUList();
            }
            var pduList = createSMSPDUList(SMSMessage);

            if (ConfigOfSAR.CanLogSAR) {
                OzLogger.Log(M.LogSource, LogLevel.Debug, "Encoding information: " +
                                                        "Message length is " + SMSMessage.MessageText.Length + ". " +
                                                        "It is encoded as " + OzA_NiceTypeName.Get(SMSMessage.Charset) + ". " +
                                                        "It will be sent in " + pduList.Count + " message(s).");
            }
            return pduList;
        }

        private bool isValidToAndFromAddresss(OzSMSMessage smsMessage)
        {
            if (string.IsNullOrEmpty(smsMessage.To)) {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Encoding information: " +
                    "Message is not encoded. Invalid recipient address.");
                return false;
            }
            if (string.IsNullOrEmpty(smsMessage.From)) {
                // The sender is replaced with '000000' so encoding can proceed.
                smsMessage.From = "000000";
                OzLogger.Log(M.LogSource, LogLevel.Debug, "Encoding information: " +
                    "The sender address in the message was empty. " +
                    "Using sender address: " + 0);
                return true;
            }
            return true;
        }

        private OzSMSMessage convertToSMSMessage(OzMessage msg)
        {
            // The sending connection stands in when the message has no sender address.
            string desiredSender = string.IsNullOrEmpty(msg.FromAddress) ? msg.FromConnection : msg.FromAddress;

            var smsMessage = new OzSMSMessage_TextMessage {
                MessageText = msg.Text,
                From = convertToPhoneNumberOrAlphanumeric(desiredSender),
                To = msg.ToAddress.ToPhoneNumber(),
                SentTime = msg.CreateDate,
                Charset = ConfigOfSAR.Charset.CharacterSet,
                CharsetPolicy = ConfigOfSAR.Charset.Policy,
                TempTags = msg.Tags.GetTagsCopy()
            };
            return smsMessage;
        }

        /// <summary>
        /// Converts a message sender address in order to be able to use it as a valid SMS sender string.
        /// This function checks the presence of phone numbers and short-names.
        /// </summary>
        /// <param name="desiredSender">Sender address of the message.</param>
        private string convertToPhoneNumberOrAlphanumeric(string desiredSender)
        {
            // Senders that ToPhoneNumber leaves unchanged are used as they are. Others lose
            // '@localhost', are cut to 11 characters, and have every character outside the
            // printable range ' ' to '~' replaced by a space. Example: 'helpdesk@localhost'
            // becomes 'helpdesk', and 'NotificationService' becomes 'Notificatio'.
            if (desiredSender.ToPhoneNumber() == desiredSender) {
                return desiredSender;
            }
            if (desiredSender.Contains("@localhost")) {
                desiredSender = desiredSender.Replace("@localhost", "");
            }
            if (desiredSender.Length > 11) {
                desiredSender = desiredSender.Substring(0, 11);
            }
            //Removing all characters that can not be parsed by GSM 7 charset
            var formattedSender = desiredSender;
            // The loop reads the truncated sender while replacing in the copy; Replace swaps every
            // occurrence of a character at once.
            for (int i = 0; i < desiredSender.Length; i++) {
                char currentChar = desiredSender[i];
                if (currentChar < ' ' ||
                currentChar > '~') {
                    formattedSender = formattedSender.Replace(currentChar, ' ');
                }
            }
            return formattedSender;
        }

        private OzSMSPDUList createSMSPDUList(OzSMSMessage smsMessage)
        {
            bool isSegmentable = canSegmentOutgoing(smsMessage);
            // The flag passed to Encode decides whether the text may be split over several PDUs.
            return smsMessage.Encode(ConfigOfSAR, isSegmentable);
        }

        private bool canSegmentOutgoing(OzSMSMessage smsMessage)
        {
            // The flag is true when any of the three segmentation options is on; with all three
            // off, the message is never segmented.
            var disableSegmentation = ConfigOfSAR.SegmentOutgoingTextGsm7 ||
                                      ConfigOfSAR.SegmentOutgoingTextUnicode ||
                                      ConfigOfSAR.SegmentOutgoingBinary;
            if (!disableSegmentation) return false;
            // Segmentation is refused only when PduPreserve is tagged, PreserveOriginalPDU is on,
            // and the message's Protocol tag equals the protocol name of the layer below. In every
            // other case the PduPreserve tag is dropped and segmentation is allowed.
            if (!smsMessage.TempTags.ContainsKey("PduPreserve")) return true;

            //if the pdu needs to be preserved it may still be segmented
            //if the correct protocol is used that allows this kind of segmentation.

            var preservePDU = ConfigOfSAR.PreserveOriginalPDU;
            if (!preservePDU) {
                smsMessage.TempTags.Remove("PduPreserve");
                return true;
            }

            var hasProtocolTag = smsMessage.TempTags.ContainsKey("Protocol");
            if (!hasProtocolTag) {
                smsMessage.TempTags.Remove("PduPreserve");
                return true;
            }

            var protocol = smsMessage.TempTags["Protocol"];
            var protocolMatch = (LayerBelow.ProtocolName == protocol);
            if (!protocolMatch) {
                smsMessage.TempTags.Remove("PduPreserve");
                return true;
            }
            return false;
        }

        private void createOutstandingEnvelopeStore()
        {
            OutstandingEnvelopeStore = new Dictionary<string, OzMessageWithPDUList>();
        }

        public void ScheduleTimeoutCheck()
        {
            //Create quick access reference to the heart beat that is going to be used by this feature
            if (hbeCleanup != null) return;

            // Runs CleanUpTimedOutEnvelopes every minute on the background CPU thread under a job
            // name that includes this adapter's ID. With the two-minute limit, an envelope is
            // failed between two and three minutes after it was registered.
            hbeCleanup =
                OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule(
                    "OzP_SAR/ScheduleTimeoutCheck/" + ID,
                    CleanUpTimedOutEnvelopes, TimeSpan.FromMinutes(1), true);
        }

        public void RegisterForTimeout(OzMessageWithPDUList env)
        {
            // The timestamp is set before the duplicate check, so even an envelope that is not
            // stored gets a fresh time.
            env.SubmitStartedTimeStamp = OzDateTime.Now;
            lock (OutstandingEnvelopeStore) {
                // A second envelope with the same message ID is logged and not stored; the first
                // one keeps its entry and timestamp.
                if (OutstandingEnvelopeStore.ContainsKey(env.Msg.ID)) {
                    OzMessageWithPDUList enve = OutstandingEnvelopeStore[env.Msg.ID];
                    OzLogger.Log(LogSource, LogLevel.Error, "An envelope with the same ID has already been " +
                                                         "submitted. " + "Current: " + env + " " + "Stored:" + enve);
                    return;
                }
                OutstandingEnvelopeStore.Add(env.Msg.ID, env);
            }
        }

        public void unregisterFromTimeout(OzMessageWithPDUList env)
        {
            lock (OutstandingEnvelopeStore) {
                // Absent entries are ignored, so calling this after the cleanup job has already
                // removed the envelope does nothing.
                if (!OutstandingEnvelopeStore.ContainsKey(env.ID)) {
                    return;
                }
                OutstandingEnvelopeStore.Remove(env.ID);
            }
        }

        public void CleanUpTimedOutEnvelopes()
        {
            // Example: at 10:05 the cut-off is 10:03, so an envelope registered at 10:02:30 times
            // out, and one from 10:03:30 waits for the next run.
            var deadlineTime = OzDateTime.Now.AddMinutes(-EnvelopeSubmitTimeout);

            List<OzMessage> timedOutMessages = new List<OzMessage>();
            lock (OutstandingEnvelopeStore) {
                foreach (var env in OutstandingEnvelopeStore.Values) {
                    if (env.SubmitStartedTimeStamp < deadlineTime) {
                        timedOutMessages.Add(env.Msg);
                        // Each expired envelope is failed through a job handed to
                        // OzFeatureBackground.Run. The delegate captures that envelope, adds a
                        // Rejected report and passes the envelope itself to CallOnSubmitFailed,
                        // which HandleSubmitFailed accepts directly.
                        OzFeatureBackground.Instance.Run("OzP_SAR/CleanupTimedOutEnvelopes", OzJobClass.CPU_Sync, delegate() {
                            const string errorMessage = "Timeout. No submit response received for SMS.";
                            OzSubmitReport submitReport = new OzSubmitReport(ID,
                                                                             OzSubmitReport.SubmitStatusType.Rejected,
                                                                             "", errorMessage);
                            env.Msg.AddSubmitReport(submitReport);                                         
                            CallOnSubmitFailed(env, errorMessage);
                        });
                    }
                }
                // Entries are removed after the loop because a Dictionary cannot be changed while
                // it is being enumerated.
                foreach (var message in timedOutMessages) {
                    OutstandingEnvelopeStore.Remove(message.ID);
                }
            }
        }
        #endregion SERVER BEHAVIOR.
        /// <summary>
        /// Constructor for all constructions without an alternative layer below.
        /// </summary>
        public OzP_SAR() : base("P:SAR"){}
        /// <summary>
        /// Constructor for configuration.
        /// </summary>
        public OzP_SAR(OzConf_P conf) : base(conf, "P:SAR (" + conf.Name + ")"){}
        
        /// <summary>
        /// SAR protocol adapter configuration specific initialization.
        /// </summary>
        /// <param name="createAction">Creating new instance.</param>
        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            // The store must exist before the cleanup job is scheduled and before any send, since
            // RegisterForTimeout and the cleanup both lock it.
            base.PerformInitLoadedOrCreated(createAction);
            createOutstandingEnvelopeStore();
            ScheduleTimeoutCheck();
            // The multipart dictionary is static, so it is created once and then shared by every
            // SAR instance.
            if (MultipartMessages == null) {
                MultipartMessages = new ConcurrentDictionary<string, OzSMSMessage>();
            }
        }

        /// <summary>
        /// Ozeki internal call during object destruction process.
        /// </summary>
        protected sealed override void DisposeWithoutLock()
        {
            // There is nothing to unschedule if no job was scheduled or the background thread is
            // gone.
            if (hbeCleanup == null || OzFeatureBackground.Instance.BackgroundThreadCPUAsync == null) {
                return;
            }
            try {
                // Any exception from Unschedule is caught and ignored, so disposal continues.
                OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Unschedule(hbeCleanup);
            }
            catch (Exception) {
                
            }
        }

        /// <summary>
        /// This method is called when data is CPU processed by Ozeki from the underlying layers.
        /// </summary>
        /// <remarks>
        /// By default this method assumes that the sender of data from the underlying layers did not touch the data otherwise this function will yield undefined results.
        /// </remarks>
        /// <param name="data">Data to deliver to the outside world.</param>
        protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
        {
            // Anything that is not an SMS PDU is ignored.
            var smsPDU = data as OzPDU_SMS;
            if (smsPDU == null) return PDUReceivedResultType.DoNothing;

            if (smsPDU.SAR_TotalNumberOfParts() > 1 && ConfigOfSAR.CanLogSAR) {
                OzLoggerAdvanced.LogDebug("Received SMS PDU with multipart reference: " +
                    smsPDU.SAR_MessageReferenceNumber() + " part: " + smsPDU.SAR_SequenceNumberOfPart() +
                    " of " + smsPDU.SAR_TotalNumberOfParts());
            }

            // Delivery reports are handled first and never reach the text path.
            if (processDeliverReport(smsPDU, ref data) == PDUReceivedResultType.SendToLayerAbove)
            {
                return PDUReceivedResultType.SendToLayerAbove;
            }

            return processTextMessage(smsPDU, ref data);
        }

        private PDUReceivedResultType processDeliverReport(OzPDU_SMS smsPDU, ref object data)
        {
            if (!(smsPDU is OzPDU_SMS_MO_DELIVERY_REPORT)) return PDUReceivedResultType.DoNothing;

            data = convertPDUToMessage((OzPDU_SMS_MO_DELIVERY_REPORT) smsPDU);
            return PDUReceivedResultType.SendToLayerAbove;
        }

        private PDUReceivedResultType processTextMessage(OzPDU_SMS smsPDU, ref object data)
        {
            // data is replaced by the converted message, or by null while a multipart message is
            // still incomplete, in which case nothing goes upward.
            data = handleReceivedSMS(data as OzPDU_SMS);
            if (data == null) return PDUReceivedResultType.DoNothing;
            return PDUReceivedResultType.SendToLayerAbove;
        }

        /// <summary>
        /// Sends data to the layer below.
        /// </summary>
        /// <param name="data">Data to deliver.</param>
        /// <param name="transferReferenceIDorErrorMessage">The transfer reference is if OzProcResult.Processed or an error message if OzProcResult.ProcessingError is returned.
        /// This string is null if OzProcResult.Pending has been returned.
        /// </param>
        /// <returns>The outcome of CPU processing the data.</returns>
        protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
        {
            // The task is wrapped in an envelope that carries the message, its PDU list and its
            // timing; the envelope travels with every PDU through the OriginalMessage tag.
            var msgWithPDUList = new OzMessageWithPDUList(data as OzMessageDeliveryTask);

            var r = verifyMessageContent(msgWithPDUList, out transferReferenceIDorErrorMessage);
            if (r == OzProcResult.Rejected) return r;

            r = encodeToPDUs(msgWithPDUList, out transferReferenceIDorErrorMessage);
            if (r == OzProcResult.Rejected) return r;

            // Registration comes after successful encoding, so rejected messages never enter the
            // timeout store. It also comes before sending, so even a synchronous response can
            // unregister the envelope.
            RegisterForTimeout(msgWithPDUList);
            return submitPDUList(msgWithPDUList, out transferReferenceIDorErrorMessage);
        }

        private OzProcResult verifyMessageContent(OzMessageWithPDUList msgWithPDUList, out string transferReferenceIDorErrorMessage)
        {
            // Both checks apply to report messages as well as text messages.
            if (string.IsNullOrEmpty(msgWithPDUList.Msg.ToAddress) ||
                string.IsNullOrEmpty(msgWithPDUList.Msg.Text))
            {
                transferReferenceIDorErrorMessage = "The recipient address or the message text is empty";
                return OzProcResult.Rejected;
            }
            transferReferenceIDorErrorMessage = "";
            return OzProcResult.Pending;
        }

        private OzProcResult encodeToPDUs(OzMessageWithPDUList msgWithPDUList, out string transferReferenceIDorErrorMessage)
        {
            OzSMSPDUList pduList = encodeMessage(msgWithPDUList.Msg);
            if (pduList == null || pduList.Count == 0)
            {
                transferReferenceIDorErrorMessage = "SMS conversion to PDU list failed;";
                OzLogger.Log(M.LogSource, LogLevel.Error, "Could not encode SMS envelope " + msgWithPDUList.Msg + ". "
                    + transferReferenceIDorErrorMessage);
                return OzProcResult.Rejected;
            }
            msgWithPDUList.PDUList = pduList;
            transferReferenceIDorErrorMessage = "";
            return OzProcResult.Pending;
        }

        private OzProcResult submitPDUList(OzMessageWithPDUList msgWithPDUList, out string transferReferenceIDorErrorMessage)
        {
            // PDUs are sent in sorted order, each carrying the envelope as a temp tag so the
            // callbacks can find it. The loop stops on the first result other than Pending: a
            // Rejected part ends the send and the remaining parts are not passed down, and
            // Processed is returned once the last part completes the message.
            var pduItems = msgWithPDUList.PDUList.GetSortedPDUList();
            if (pduItems.Count == 0) {
                transferReferenceIDorErrorMessage = "Empty PDU list found";
                return OzProcResult.Rejected;
            }
            if (!(pduItems[0] is OzPDU_SMS_MO_DELIVERY_REPORT) && ConfigOfSAR.CanLogSAR) {
                OzLogger.Log(M.LogSource, LogLevel.Debug, "Sending message (" + msgWithPDUList.PDUList.Count + " parts). " + msgWithPDUList.Msg);
            }

            foreach (var pduItem in pduItems) {
                pduItem.TempTags.TryAdd("OriginalMessage", msgWithPDUList);
                OzProcResult result = sendPDU(pduItem, out transferReferenceIDorErrorMessage);
                if (result != OzProcResult.Pending)
                {
                    return result;
                }
            }
            transferReferenceIDorErrorMessage = "";
            return OzProcResult.Pending;
        }

        private OzProcResult sendPDU(OzPDU_SMS pdu, out string transferReferenceIDorErrorMessage)
        {
            // Synchronous results from the layer below are handled here rather than in the
            // callbacks. Example with three parts all Processed at once: parts 1 and 2 make
            // HandleSubmitSuccessful return false, so Pending is returned and sending continues;
            // part 3 returns true and Processed. A Pending result from below waits for
            // CallOnSubmitSuccessful or CallOnSubmitFailed.
            OzProcResult ret = SendDataToLayerBelow(pdu, out transferReferenceIDorErrorMessage);
            OzMessageDeliveryTask task;
            string refString;
            if (ret == OzProcResult.Processed &&
                HandleSubmitSuccessful(pdu, transferReferenceIDorErrorMessage, out task, out refString))
            {
                // On completion, the out string becomes the semicolon-joined references of all
                // parts.
                transferReferenceIDorErrorMessage = refString;
                return OzProcResult.Processed;
            }
            if (ret == OzProcResult.Rejected &&
                HandleSubmitFailed(pdu, ref transferReferenceIDorErrorMessage, out task))
            {
                return OzProcResult.Rejected;
            }
            return OzProcResult.Pending;
        }

        /// <summary>
        /// Gets the protocol name.
        /// </summary>
		public override string ProtocolName {
			get {
				return "SAR";
			}
		}

        /// <summary>
        /// Checks if the object is of supported type from above.
        /// </summary>
        /// <param name="data">Data to check.</param>
        /// <returns>TRUE if data is a multipart message. FALSE otherwise.</returns>
        public override bool IsSupportedDataTypeFromAbove(object data){
			// Only delivery tasks whose message text is non-empty are accepted.
			if(data==null || !(data is OzMessageDeliveryTask)) return false;
            return !String.IsNullOrEmpty((data as OzMessageDeliveryTask).Message.Text);
		}
		
        /// <summary>
        /// Checks if the object is of supported type from below.
        /// </summary>
        /// <param name="data">Data to check.</param>
        /// <returns>TRUE if data is an SMS PDU.</returns>
        public override bool IsSupportedDataTypeFromBelow(object data){
			// Accepts SMS PDUs of any kind, delivery reports included.
			return (data is OzPDU_SMS);
		}

        /// <summary>
        /// Returns the SAR protocol adapter "is type of" "specific" configuration. Can be used to customize encoding, such as charset or segmentation etc.
        /// </summary>
        public new OzConf_P_SAR ConfigOfSAR{
            // The cast throws InvalidCastException if the configuration is not an OzConf_P_SAR.
            get{ return (OzConf_P_SAR) Config; }
        }

        /// <summary>
        /// Gets the string of the SAR protocol adapter.
        /// </summary>
        /// <returns>"SAR layer of ... layer"</returns>
        public override string ToString(){
			var s = new StringBuilder();
			s.Append("SAR");
			// Example: with a bottom layer that prints as 'X', the result is 'SAR layer of X';
			// without one, or when this adapter is itself the bottom, it is just 'SAR'.
			if(LayerBelowToTheBottom!=null && LayerBelowToTheBottom!=this){
				s.Append(" layer" + " of " + LayerBelowToTheBottom.ToString() + "");
			}
			return s.ToString();
		}
	}
}
