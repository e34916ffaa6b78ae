/*
 * Implements a UCP protocol layer between an upper SMS layer and a lower string transport. It runs
 * as a client or a server depending on the runtime type of Config. Incoming strings go through
 * ParsePDUString, which checks the checksum, splits the header and dispatches on OR and OT to
 * typed PDU objects. While the layer is Connecting, each parsed PDU goes to the login handler.
 * Otherwise results are matched to stored operations by TRN, and operations are handled and
 * answered with exactly one response. Outgoing SMS become OT 51 submits on the client or OT 52/53
 * PDUs on the server, are stored under their TRN and sent down. PerformConnect must run before any
 * send or receive, because it creates the TRN lock, the counter and the transaction table that the
 * other methods use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using Ozeki.Common;

namespace Ozeki.Smpp
{
    public class OzP_Ucp : OzP_NetworkServiceWithKeepalive
    {
        #region members

        /// <summary>
        /// Guards the "disable keepalive" hint in handleKeepAliveResponse so that it is logged at
        /// most once. PerformInitLoadedOrCreated sets it to true.
        /// </summary>
        bool keepAliveSuggestionReported;

        // Used to generate unique and increasing timestamp fields for SubmitDate
        long lastSCTS = 0;

        /// <summary>
        /// Server-side login flag. ConnectAsServer clears it, a successful OT 60 session management
        /// sets it, and handleIn_OT_51_SubmitShortMessage rejects submits while it is false. Once
        /// set, it stays true until the next connect.
        /// </summary>
        bool clientLoggedIn;
        /// <summary>
        /// Client-side flag for the pending OT 60 login. It is set before the request is sent and
        /// cleared by whichever comes first, handleLoginResponse or handleLoginTimeout, so the
        /// later of the two becomes a no-op.
        /// </summary>
        bool loginInProgress;
        /// <summary>
        /// Maps a TRN string to the operation sent with it. storePDU adds entries, deleteTRN
        /// removes them, and handleIn_Result looks them up to reach the originating SMS through the
        /// PDU's Tag. Add and remove lock on this dictionary itself, and PerformConnect replaces it
        /// on every connect.
        /// </summary>
        Dictionary<string, OzUCPTransaction> UCPTransactionsSent;
        /// <summary>
        /// Source of TRNs. getNextEmptyTRN turns it into the decimal strings "0" to "99" and wraps
        /// it back to 0 after 99, so the byte never exceeds 100.
        /// </summary>
        byte trnCounter;
        /// <summary>
        /// Serialises getNextEmptyTRN. PerformConnect creates it, so requesting a TRN before a
        /// connect would lock on null.
        /// </summary>
        object trnLock;

        #endregion

        #region 6.1 Section (other handling) error codes
        /// <summary>
        /// UCP error codes that serve as keys of UcpErrorMessages. handleSubmitSMResp_Rejected
        /// reads them from a negative response's EC field, and this layer itself sends code 7 on
        /// failed logins and on submits before login.
        /// </summary>
        public const int UCP_ERR_NoError = 0x00;
        public const int UCP_ERR_ChecksumError = 0x01;
        public const int UCP_ERR_SyntaxError = 0x02;
        public const int UCP_ERR_OperationNotSupportedBySystem = 0x03;
        public const int UCP_ERR_OperationNotAllowed = 0x04;
        public const int UCP_ERR_CallBarringActive = 0x05;
        public const int UCP_ERR_AdCinvalid = 0x06;
        public const int UCP_ERR_AuthenticationFailure = 0x07;
        public const int UCP_ERR_LegitimisationCodeForAllCallsFailure = 0x08;

        public const int UCP_ERR_GANotValid = 0x09;
        public const int UCP_ERR_RepetitionNotAllowed = 0x0A;

        public const int UCP_ERR_LegitimisationCodeForRepetitionFailure = 0x0B;
        public const int UCP_ERR_PriorityCallNotAllowed = 0x0C;
        public const int UCP_ERR_LegitimisationCodeForPriorityCallFailure = 0x0D;
        public const int UCP_ERR_UrgentMessageNotAllowed = 0x0E;
        public const int UCP_ERR_LegitimisationCodeForUrgentMessageFailure = 0x0F;
        public const int UCP_ERR_ReverseChargingNotAllowed = 0x10;
        public const int UCP_ERR_LegitimisationCodeForRevChargingFailure = 0x11;
        public const int UCP_ERR_DeferredDeliveryNotAllowed = 0x12;
        public const int UCP_ERR_NewACNotValid = 0x13;
        public const int UCP_ERR_NewLegitimisationCodeNotValid = 0x14;
        public const int UCP_ERR_StandardTextNotValid = 0x15;

        public const int UCP_ERR_TimePeriodNotValid = 0x16;
        public const int UCP_ERR_MessageTypeNotSupportedBySystem = 0x17;
        public const int UCP_ERR_MessageTooLong = 0x18;
        public const int UCP_ERR_RequestedStandardTextNotValid = 0x19;
        public const int UCP_ERR_MessageTypeNotValidForThePagerType = 0x1A;
        public const int UCP_ERR_MessageNotFoundInSMSC = 0x1B;

        // 28, 29 reserved
        public const int UCP_ERR_SubscriberHangUp = 0x1E;

        public const int UCP_ERR_FaxGroupNotSupported = 0x1F;
        public const int UCP_ERR_FaxMessageTypeNotSupported = 0x20;
        public const int UCP_ERR_AddressAlreadyInList60Series = 0x21;
        public const int UCP_ERR_AddressNotInList60Series = 0x22;
        public const int UCP_ERR_ListFullCannotAddAddressToList60Series = 0x23;
        public const int UCP_ERR_RPIDAlreadyInUse = 0x24;
        public const int UCP_ERR_DeliveryInProgress = 0x25;
        public const int UCP_ERR_MessageForwarded = 0x26;




        /// <summary>
        /// Static, so it is shared by every instance. The first call to initErrorMessages fills it,
        /// and lookups use the integer parsed from a response's EC string.
        /// </summary>
        static Dictionary<int, string> UcpErrorMessages;

        #endregion
        #region 6.2 Section (delivery status code) error codes
        /// <summary>
        /// These values match the Dst strings that decodeDst and createDst use as literals: "0"
        /// delivered, "1" buffered (mapped to Pending), "2" not delivered.
        /// </summary>
        public const int UCP_DeliveryStatusDelivered = 0;
        public const int UCP_DeliveryStatusBuffered = 1;
        public const int UCP_DeliveryStatusNotDelivered = 2;
        #endregion
        #region 6.3 Section (failure cause code) error codes
        /// <summary>
        /// Reason codes are looked up by decodeRsn after parsing the Rsn field as decimal. For
        /// example, Rsn "108" parses to 108 = 0x6C, which maps to "Delivery fail", and "107" = 0x6B
        /// maps to "Absent subscriber".
        /// </summary>
        public const int UCP_REASON_UnknownSubscriber = 0x00;
        public const int UCP_REASON_ServiceTemporaryNotAvailable1 = 0x01;
        public const int UCP_REASON_ServiceTemporaryNotAvailable2 = 0x02;
        public const int UCP_REASON_ServiceTemporaryNotAvailable3 = 0x03;
        public const int UCP_REASON_ServiceTemporaryNotAvailable4 = 0x04;
        public const int UCP_REASON_ServiceTemporaryNotAvailable5 = 0x05;
        public const int UCP_REASON_ServiceTemporaryNotAvailable6 = 0x06;
        public const int UCP_REASON_ServiceTemporaryNotAvailable7 = 0x07;
        public const int UCP_REASON_ServiceTemporaryNotAvailable8 = 0x08;
        public const int UCP_REASON_IllegalErrorCode = 0x09;
        public const int UCP_REASON_NetworkTimeOut = 0x0A;

        public const int UCP_REASON_FacilityNotSupported = 0x64;
        public const int UCP_REASON_UnknownSubscriber101 = 0x65;
        public const int UCP_REASON_FacilityNotProvided = 0x66;
        public const int UCP_REASON_CallBarred = 0x67;
        public const int UCP_REASON_OperationBarred = 0x68;
        public const int UCP_REASON_SCCongestion = 0x69;
        public const int UCP_REASON_FacilityNotSupported106 = 0x6A;
        public const int UCP_REASON_AbsentSubscriber = 0x6B;
        public const int UCP_REASON_DeliveryFail = 0x6C;
        public const int UCP_REASON_ScCongestion = 0x6D;
        public const int UCP_REASON_ProtocolError = 0x6E;
        public const int UCP_REASON_MSNotEquipped = 0x6F;
        public const int UCP_REASON_UnknownSC = 0x70;
        public const int UCP_REASON_SCcongestion = 0x71;
        public const int UCP_REASON_IllegalMS = 0x72;
        public const int UCP_REASON_MSNotASubscriber = 0x73;
        public const int UCP_REASON_ErrorInMS = 0x74;
        public const int UCP_REASON_SMSLowerLayerNotProvisioned = 0x75;
        public const int UCP_REASON_SystemFail = 0x76;
        public const int UCP_REASON_PLMNSystemFailure = 0x77;
        public const int UCP_REASON_HLRSystemFailure = 0x78;
        public const int UCP_REASON_VLRSystemFailure = 0x79;
        public const int UCP_REASON_PreviousVLRSystemFailure = 0x7A;
        public const int UCP_REASON_ControllingMSCSystemFailure = 0x7B;
        public const int UCP_REASON_VMSCSystemFailure = 0x7C;
        public const int UCP_REASON_EIRSystemFailure = 0x7D;
        public const int UCP_REASON_SystemFailure = 0x7E;
        public const int UCP_REASON_UnexpectedDataValue = 0x7F;

        public const int UCP_REASON_ErrorInAddressServiceCentre = 0xC8;
        public const int UCP_REASON_InvalidAbsoluteValidityPeriod = 0xC9;
        public const int UCP_REASON_ShortMessageExceedsMaximum = 0xCA;
        public const int UCP_REASON_UnableToUnpackGSMMessage = 0xCB;
        public const int UCP_REASON_UnableToConvertToIRAALPHABET = 0xCC;
        public const int UCP_REASON_InvalidValidityPeriodFormat = 0xCD;
        public const int UCP_REASON_InvalidDestinationAddress = 0xCE;
        public const int UCP_REASON_DuplicateMessageSubmit = 0xCF;
        public const int UCP_REASON_InvalidMessageTypeIndicator = 0xD0;

        /// <summary>
        /// Static and shared like UcpErrorMessages. initReasonMessages fills it once, and decodeRsn
        /// needs it filled before any OT 53 arrives.
        /// </summary>
        static Dictionary<int, string> UcpReasonMessages;
        #endregion

        #region UCP Protocol incoming operation handlers

        /// <summary>
        /// Handle incoming PDU 53.
        /// </summary>
        void handleIn_OT_53_DeliveryNotification(OzPDU_UCP_OT_53_DeliveryNotification pdu, ref OzPDU_UCP_Res respdu)
        {
            // handleIncomingOT passes the incoming operation to every handler through an as-cast,
            // so each handler except the one matching the actual type receives null and must
            // return at once without touching respdu.
            if (pdu == null) return;

            OzPDU_SMS_MO_DELIVERY_REPORT sms = new OzPDU_SMS_MO_DELIVERY_REPORT();
            // A leading "00" is rewritten to "+" for the address in both fields, so "0044123"
            // becomes "+44123". Only a prefix at the very start matches, and a string without it
            // is left unchanged.
            sms.NiceRecipient = Regex.Replace(pdu.OAdC, "^00", "+");
            sms.TP_RA.Set(Regex.Replace(pdu.OAdC, "^00", "+"));
            // The notification's OAdC becomes the report's recipient and its AdC becomes the
            // originator, which mirrors how create_PDU_53_DeliveryNotification fills those fields
            // when sending.
            sms.NiceOriginator = pdu.AdC;
            sms.SentTime.Value = OzPDU_UCP.getDateTimeFromStringDayFirst(pdu.SCTS);
            sms.TP_DT.Value = OzPDU_UCP.getDateTimeFromStringDayFirst(pdu.DSCTS);
            // The message reference is Tail(OAdC, 7) + "_" + SCTS. handleSubmitSMResp_Accepted
            // builds the submit reference in the same Tail(…, 7) + "_" + timestamp form, so a
            // report can be paired with its submit when the address tail and the timestamp agree.
            sms.TP_MR.StringValue = CyneTraStrings.Tail(pdu.OAdC, 7) + "_" + pdu.SCTS;

            OzDeliveryReport.DeliveryStatusType dst = decodeDst(pdu);
            sms.TP_ST.SetValue(dst);
            sms.TP_ST.Reason = decodeRsn(pdu);
            decodePayload(pdu, sms);

            // Buffered ("1") notifications are decoded but not passed up, because only a final
            // state becomes a delivery report. The peer still gets a positive response below, so
            // it will not resend.
            if (dst != OzDeliveryReport.DeliveryStatusType.Pending) CallOnDataReceived(sms);

            string resid = createResponseID(pdu);

            // The response reuses the notification's TRN so that the peer can match it, with the
            // ID built by createResponseID.
            respdu = new OzPDU_UCP_53_ResPositive(pdu.header.TRN, resid);
        }

        string createResponseID(OzPDU_UCP_OT_53_DeliveryNotification pdu)
        {
            // Uses the configured LAid (trimmed) only when UseLAidInResponses is on and LAid is
            // not blank. Otherwise it uses the notification's AdC. Either way ":" and the SCTS
            // follow, so LAid " 12345 " gives "12345:<SCTS>".
            if (ConfUcpClient.UseLAidInResponses && !string.IsNullOrWhiteSpace(ConfUcpClient.LAid))
                return ConfUcpClient.LAid.Trim() + ":" + pdu.SCTS;
            else
                return pdu.AdC + ":" + pdu.SCTS;

        }

        OzDeliveryReport.DeliveryStatusType decodeDst(OzPDU_UCP_OT_53_DeliveryNotification pdu)
        {
            // Only the exact strings "0" and "1" are recognised. Anything else, including null,
            // empty or "2", is reported as NotDelivered.
            if (pdu.Dst == "0") return OzDeliveryReport.DeliveryStatusType.Delivered;
            if (pdu.Dst == "1") return OzDeliveryReport.DeliveryStatusType.Pending;
            return OzDeliveryReport.DeliveryStatusType.NotDelivered;
        }

        string decodeRsn(OzPDU_UCP_OT_53_DeliveryNotification pdu)
        {
            // Empty or null Rsn gives "". Text that Int32.Parse rejects is returned unchanged, and
            // a number not in the table is also returned as the raw text, so the caller always
            // gets something printable. Leading zeros are accepted, so "0107" maps the same as
            // "107".
            string strRsn = pdu.Rsn;
            if (String.IsNullOrEmpty(strRsn)) return "";
            int intRsn;
            try { intRsn = Int32.Parse(strRsn); }
            catch { return strRsn; }

            if (!UcpReasonMessages.ContainsKey(intRsn)) return strRsn;
            return UcpReasonMessages[intRsn];
        }

        #endregion

        #region OzP_Ucp members

        OzConnectionState ConnectAsServer()
        {
            // Seeds the submit-reference clock with the current Unix time, so
            // getSubmitReferenceSCTS starts near now instead of at 0.
            lastSCTS = OzDateTime.DateTimeToUnix(DateTime.Now);
            clientLoggedIn = false;

            // Always disable this
            ConfUcpServer.TimerConfig.KeepalivePingsEnabled = false;

            // Always disable this
            ConfUcpServer.TimerConfig.KeepConnectionEnabled = false;

            // The server reports Connected at once. Authentication is enforced later, per submit,
            // through clientLoggedIn rather than at connect time.
            return OzConnectionState.Connected;
        }

        OzPDU_UCP_OT_53_DeliveryNotification create_PDU_53_DeliveryNotification(OzPDU_SMS_MO_DELIVERY_REPORT sms)
        {
            OzPDU_UCP_OT_53_DeliveryNotification result = new OzPDU_UCP_OT_53_DeliveryNotification();
            // Takes a fresh TRN for the notification, so storePDU can match the client's response
            // to it.
            result.setPDUHeader(getNextEmptyTRN(), "O", "53");

            // UCP address fields are sent without "+", so the "+" added by the incoming handlers
            // is removed here.
            result.AdC = sms.NiceOriginator.Replace("+", "");
            result.OAdC_Without_OTOA = sms.NiceRecipient.Replace("+", "");
            if ( ( sms.TP_DA.TON.Value == OzSMSA_TON.TonName.International )
                &&  ( ! result.OAdC_Without_OTOA.StartsWith("00") ) ) result.OAdC_Without_OTOA = "00" + result.OAdC;
            // The SCTS sent to the client is whatever string is in TP_MR, so the reference placed
            // there by handleIn_OT_51_SubmitShortMessage comes back as the notification's SCTS.
            result.SCTS = sms.TP_MR.StringValue;
            result.Dst = createDst(sms);
            result.Rsn = createRsn(sms);
            result.DSCTS = OzPDU_UCP.getDateTimeAsStringDayFirst(sms.TP_DT.Value);
            result.MT = "3"; // IRA SMS
            // The report's text is sent as IRA-encoded alphanumeric data, matching MT "3".
            result.AMsg = OzPDU_UCP_IRAEncoder.EncodeStringDataToIRA(sms.TP_UD.PayloadOriginalUnencoded);

            // Tag carries the source report, so that ProcessDefaultSubmitResponse can find it
            // through the stored transaction when the client answers.
            result.Tag = sms;

            return result;
        }

        string createDst(OzPDU_SMS_MO_DELIVERY_REPORT sms)
        {
            // The inverse of decodeDst: Delivered gives "0", Pending gives "1", and every other
            // status gives "2".
            if (sms.TP_ST.Value == OzDeliveryReport.DeliveryStatusType.Delivered) return "0";
            if (sms.TP_ST.Value == OzDeliveryReport.DeliveryStatusType.Pending) return "1";
            return "2";
        }

        string createRsn(OzPDU_SMS_MO_DELIVERY_REPORT sms)
        {
            if (sms.TP_ST.Value == OzDeliveryReport.DeliveryStatusType.Delivered) return "";
            // "108" is the decimal form of UCP_REASON_DeliveryFail (0x6C), so decodeRsn on a
            // receiving instance turns it back into "Delivery fail". Delivered and Pending send an
            // empty Rsn.
            if (sms.TP_ST.Value == OzDeliveryReport.DeliveryStatusType.NotDelivered) return "108"; // delivery failed
            return ""; // pending is not an error in itself
        }

        // ================================
        // XSer
        // ================================

        string createXSer(OzPDU_SMS sms)
        {
            // Builds XSer as concatenated TT LL DD hex triplets in this order: DCS, UDH,
            // originator TON, originator NPI, recipient TON, recipient NPI, delivery report
            // request. For example, DCS 0x08 contributes "020108". UDH and the report request may
            // contribute nothing.
            System.Text.StringBuilder b = new StringBuilder();
            b.Append(createXSerDCS(sms.TP_DCS.Value));
            b.Append(createXSerUDH(sms));
            b.Append(createXSerOriginatorTON(sms));
            b.Append(createXSerOriginatorNPI(sms));
            b.Append(createXSerRecipientTON(sms));
            b.Append(createXSerRecipientNPI(sms));
            b.Append(createXSerDeliveryReportRequest(sms));
            return b.ToString();
        }

        string createXSerDCS(byte DCS)
        {
            const string prefix = "02";
            const string lengthstring = "01"; //Length is 1 byte
            // Two lowercase hex digits, so DCS 0xF5 gives "f5" and the item is "0201f5". The tag
            // 02 matches case 2 in DecodeXSerItem.
            string s = String.Format("{0:x2}", (int)DCS);
            return prefix + lengthstring + s;
        }

        string createXSerUDH(OzPDU_SMS sms)
        {
            // If payload is binary or ucs2: no UDH
            if (sms.IsBinaryOrUCS2()) return string.Empty;

            // Only a UDH that is marked present is encoded. Binary and UCS2 payloads return
            // earlier, so they never carry an 01 item here.
            OzSMSA_TP_UDH udh = sms.TP_UD.Udh;
            if (udh.Presence.Value != OzSMSA_TP_UDHI.UDHIType.UDH_Present) return string.Empty;

            const string prefix = "01";
            byte[] rawUdh = udh.Bytes;
            int length = rawUdh.Length;
            // The length is the UDH byte count as two hex digits. A 6-byte UDH gives "0106"
            // followed by 12 hex characters, and any count up to 255 fits in two digits.
            string lengthstring = String.Format("{0:x2}", length);//Length can be maximum 140

            string hexudh = CyneTraStrings.ToHexString(rawUdh);
            return prefix + lengthstring + hexudh;
        }

        string createXSerOriginatorTON(OzPDU_SMS sms)
        {
            // Tag 0E is 14 decimal, the case that DecodeXSerItem uses for originator TON, so this
            // item round-trips through ParseXSer.
            OzSMSA_TON ton = sms.TP_OA.TON;
            const string prefix = "0E";
            const string lengthstring = "01"; //Length is 1 byte
            string s = String.Format("{0:x2}", ton.UintValue);
            return prefix + lengthstring + s;
        }

        string createXSerOriginatorNPI(OzPDU_SMS sms)
        {
            // Tag 0F is 15 decimal, read back by case 15 as the originator NPI.
            OzSMSA_NPI npi = sms.TP_OA.NPI;
            const string prefix = "0F";
            const string lengthstring = "01"; //Length is 1 byte
            string s = String.Format("{0:x2}", npi.UintValue);
            return prefix + lengthstring + s;
        }

        string createXSerRecipientTON(OzPDU_SMS sms)
        {
            // Tag 10 is 16 decimal, read back by case 16 as the recipient TON.
            OzSMSA_TON ton = sms.TP_DA.TON;
            const string prefix = "10";
            const string lengthstring = "01"; //Length is 1 byte
            string s = String.Format("{0:x2}", ton.UintValue);
            return prefix + lengthstring + s;
        }

        string createXSerRecipientNPI(OzPDU_SMS sms)
        {
            // Tag 11 is 17 decimal, read back by case 17 as the recipient NPI.
            OzSMSA_NPI npi = sms.TP_DA.NPI;
            const string prefix = "11";
            const string lengthstring = "01"; //Length is 1 byte
            string s = String.Format("{0:x2}", npi.UintValue);
            return prefix + lengthstring + s;
        }

        string createXSerDeliveryReportRequest(OzPDU_SMS sms)
        {
            // No Nrq needed here if delivery report is not requested
            // The Nrq 'xser item' is used by the server to
            // understand that delivery report is requested by the client
            if (sms.FirstOctet.TP_SRR.Value == OzSMSA_TP_SRR.SRRType.SRR_NotRequested) return string.Empty;

            // Tag 07 is 7 decimal. DecodeXSerItem's case 7 turns the data byte 01 back into a
            // requested status report through IntToBool.
            const string prefix = "07";
            const string lengthstring = "01"; //Length is 1 byte
            const string qos = "01"; //Transaktion mode (TMo) is 1, means 'Store and forward'
            return prefix + lengthstring + qos;
        }

        // ------------- parse xser

        void decodeXSer(string hexString, OzPDU_SMS sms)
        {
            // Items are applied in the order they appear, so a repeated tag overwrites the earlier
            // value, and tags without a case in DecodeXSerItem are ignored.
            List<OzPDU_UCPXSer_Item> items = ParseXSer(hexString);
            foreach (OzPDU_UCPXSer_Item i in items)
            {
                DecodeXSerItem(i, sms);
            }
        }

        void DecodeXSerItem(OzPDU_UCPXSer_Item xsi, OzPDU_SMS sms)
        {
            // TT is the raw tag byte, so the decimal cases stand for the hex tags written by
            // createXSer: "0E" is 14, "11" is 17 and "07" is 7.
            switch (xsi.TT)
            {
                // User data header information
                case 1: sms.TP_UD.Udh.DecodeUDHBytesWithUDHL(xsi.DD); return;

                // Data coding scheme
                case 2: sms.TP_DCS.Value = xsi.DD[0]; return;

                // Originator type of number
                case 14: sms.TP_OA.TON.UintValue = xsi.DD[0]; return;

                // Originator numbering plan indicator
                case 15: sms.TP_OA.NPI.UintValue = xsi.DD[0]; return;

                // Recipient type of number
                case 16: sms.TP_DA.TON.UintValue = xsi.DD[0]; return;

                // Recipient numbering plan indicator
                case 17: sms.TP_DA.NPI.UintValue = xsi.DD[0]; return;

                // Delivery report request (QoS item)
                case 7: sms.FirstOctet.TP_SRR.BoolValue = CyneTraStrings.IntToBool(xsi.DD[0]); return;
            }
        }

        List<OzPDU_UCPXSer_Item> ParseXSer(string hexString)
        {
            List<OzPDU_UCPXSer_Item> resultList = new List<OzPDU_UCPXSer_Item>();
            // Null or empty XSer yields an empty list, so decodeXSer changes nothing on the SMS.
            if (String.IsNullOrEmpty(hexString)) return resultList;
            // parse to ByteArray

            byte[] bytes = CyneTraStrings.FromHexStringSafe(hexString);

            OzPDU_UCPXSer_Item xsi;
            // Consumes items until getNextXSerItem returns null. Trailing bytes that do not form a
            // complete item are dropped without error, so "020108" followed by "0E01" yields just
            // the DCS item.
            do
            {
                xsi = getNextXSerItem(ref bytes);
                if (xsi != null) resultList.Add(xsi);
            } while (xsi != null);

            return resultList;
        }

        // Read the next Xser item from byte array,
        // and remove the from the beginning of the xted byte array.
        // If returned null, then no item could be parsed
        OzPDU_UCPXSer_Item getNextXSerItem(ref byte[] bytes)
        {
            // At least TT, LL and one more byte are required. A final item with LL 0 (two bytes)
            // is therefore not parsed, while an LL 0 item followed by more data is.
            if (bytes.Length < 3) return null;

            byte TT = bytes[0];
            byte LL = bytes[1];

            // If the declared length runs past the end, parsing stops and the remaining bytes are
            // discarded.
            if ((LL + 2) > bytes.Length) return null;

            // The data starts after the two header bytes and is exactly LL bytes long.
            byte[] dataOnly = CyneTraStrings.GetByteArraySubstring(bytes, 2, LL);

            // If this item is the last in the array, then return with empty array
            if ((LL + 2) == bytes.Length)
            {
                bytes = new byte[] { };
                return new OzPDU_UCPXSer_Item(TT, LL, dataOnly);
            }

            // Keeps only the unread tail. For 02 01 08 0E 01 01, LL is 1, so 6 − 1 − 2 = 3 bytes
            // remain: 0E 01 01.
            byte[] restBytes = CyneTraStrings.GetByteArraySubstring(bytes, LL + 2, bytes.Length - LL - 2);
            bytes = restBytes;
            return new OzPDU_UCPXSer_Item(TT, LL, dataOnly);
        }

        #endregion

        #region Keepalive

        protected override void KeepAlivePacketSendToLayerBelow()
        {
            // A server sends no keepalive. It marks the keepalive as answered at once so that the
            // base timer does not treat the silence as a failure.
            if (!(Config is OzConf_UcpClient))
            {
                KeepAliveTimer.KeepAliveResponseReceived();
                return;
            }

            OzPDU_UCP_OT_31_SMTAlert alert = null;
            // A null Username becomes "" so that the OT 31 constructor always receives a string.
            string username = ConfUcpClient.Username ?? "";

            // smtid chooses the address put into the OT 31 alert and its code. In the ClientAdC
            // and CustomAdC cases, AlwaysUseOAdCInKeepaliveMessage replaces that address with the
            // username.
            switch (ConfUcpClient.smtid)
            {
                case OzConf_Ucp_SMTIdentification.ClientAdC:
                    string clientadc = ConvertAdC(LocalEndPoint);
                    // ConvertAdC returns "" for end points it cannot turn into an address. The
                    // alert then stays null and the fallback below is used.
                    if (clientadc != "")
                        alert = new OzPDU_UCP_OT_31_SMTAlert(getNextEmptyTRN(), ConfUcpClient.AlwaysUseOAdCInKeepaliveMessage ? username : clientadc, "0539");
                    break;

                case OzConf_Ucp_SMTIdentification.CustomAdC:
                    if (ConfUcpClient.CustomAdc != "")
                        alert = new OzPDU_UCP_OT_31_SMTAlert(getNextEmptyTRN(), ConfUcpClient.AlwaysUseOAdCInKeepaliveMessage ? username : ConfUcpClient.CustomAdc, "0539");
                    break;

                case OzConf_Ucp_SMTIdentification.OAdC:
                    alert = new OzPDU_UCP_OT_31_SMTAlert(getNextEmptyTRN(), username, "0639");
                    break;

                // No alert is built here, so the fallback below sends one with the username.
                case OzConf_Ucp_SMTIdentification.Empty: break;
            }

            // Covers the Empty case and the failed address cases. A TRN is taken only for the
            // alert actually built, because each branch creates at most one.
            if (alert == null) alert = new OzPDU_UCP_OT_31_SMTAlert(getNextEmptyTRN(), username, "0539");
            if (alert.header.TRN == "") return;

            // sendUCPPDU stores operations by TRN, so the answer reaches handleIn_Result, which
            // routes OT 31 results to handleKeepAliveResponse.
            sendUCPPDU(alert);
        }

        // Converts an "ip:port" end point to a 12 digit ip address followed by the port
        static string ConvertAdC(string smtadc)
        {
            // For dotted "host:port" input, each of the four parts is left-padded to three digits
            // ("7" becomes "007") and the port is appended unpadded, giving twelve address digits
            // followed by the port.
            if (smtadc.Contains("."))
            {
                string[] hostAndPort = smtadc.Split(':');
                string[] ipParts = hostAndPort[0].Split('.');
                // Requires exactly one ':' and exactly four dotted parts. Anything else yields "",
                // which callers treat as "no address".
                if (hostAndPort.Length != 2 || ipParts.Length != 4) return "";
                return ipParts[0].PadLeft(3, '0') + ipParts[1].PadLeft(3, '0') + ipParts[2].PadLeft(3, '0') + ipParts[3].PadLeft(3, '0') + hostAndPort[1];
            }

            // Input without a dot is returned unchanged if it is 1 to 17 characters long. Empty
            // input and input of 18 or more characters give "".
            if (smtadc.Length > 0 && smtadc.Length < 18) return smtadc;
            return "";
        }

        #endregion

        #region Constructor and ovverrides

        public OzP_Ucp() { }

        public OzP_Ucp(OzConf_P_KeepAlive acc):base(acc)
        {}

        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            // The base class initialises first, and the plain text log formatter is set after it.
            base.PerformInitLoadedOrCreated(createAction);
            LogFormatter = new OzLogFormatter_PlainText();
            if (createAction == OzCreateAction.Loaded) CallSubmitEvents = false;
            keepAliveSuggestionReported = true;
            // The static code tables are filled here, before any PDU handling. The null guards
            // inside make later instances skip the work.
            initErrorMessages();
            initReasonMessages();
        }

        public override string ProtocolName
        {
            get { return "UCP"; }
        }

        bool IsHeaderProccessed { get; set; }

        int PduLength { get; set; }

        /// <summary>
        /// Returns null when running as a server, because of the as-cast. Code that reads client
        /// settings depends on being reached only in client mode.
        /// </summary>
        OzConf_UcpClient ConfUcpClient
        {
            get { return Config as OzConf_UcpClient; }
        }

        /// <summary>
        /// Returns null when running as a client, because of the as-cast.
        /// </summary>
        OzConf_UcpServer ConfUcpServer
        {
            get { return Config as OzConf_UcpServer; }
        }

        bool isClient()
        {
            return Config is OzConf_UcpClient;
        }

        public override string ToString()
        {
            return "UCP Protocol Layer (" + (isClient() ? "Client" : "Server") + ")";
        }

        #endregion

        #region peroform connect

        protected override OzConnectionState PerformConnect()
        {
            // Each connect starts with a new lock, with TRNs counting from "0" again, and with an
            // empty transaction table, so responses to operations sent before a reconnect no
            // longer match.
            trnLock = new object();
            trnCounter = 0;
            UCPTransactionsSent = new Dictionary<string, OzUCPTransaction>();

            // The runtime type of Config alone decides whether this layer logs in as a client or
            // waits as a server.
            if ( Config is OzConf_UcpClient ) return ConnectAsClient();
            return ConnectAsServer();
        }

        OzConnectionState ConnectAsClient()
        {
            // While the state is Connecting, ProcessDataReceivedFromLayerBelow hands every parsed
            // PDU to handleLoginResponse.
            SetConnectionState(OzConnectionState.Connecting);
            if (Config is OzConf_UcpClient)
            {
                sendLoginRequest();
                // The login answer or its timeout sets the state, even one that came before the send returned.
                return OzConnectionState.Unknown;
            } OzLogger.Log(LogSource, LogLevel.Error, "Invalid configuration type for UCP protocol");
            return OzConnectionState.Disconnected;
        }
 
        void sendLoginRequest()
        {
            string username = ConfUcpClient.Username;
            string password = ConfUcpClient.Password;
            // The login is an OT 60 session management operation with a fresh TRN. sendUCPPDU
            // stores it, and handleLoginResponse removes it again.
            OzPDU_UCP_60_Operation_SessionManagement loginrequest = new OzPDU_UCP_60_Operation_SessionManagement(getNextEmptyTRN(), username, "1", password, false);

            loginrequest.OTON = "6"; // recommended in UCP spec
            loginrequest.ONPI = "5"; // recommended in UCP spec
            // OPID is set only when configured. Otherwise the field keeps whatever the constructor
            // gave it.
            if (!string.IsNullOrEmpty(ConfUcpClient.OPIDforOT60)) loginrequest.OPID = ConfUcpClient.OPIDforOT60;

            // The flag is raised before the timeout is scheduled and before the send, so a
            // response that arrives very fast still finds it set and clears it.
            loginInProgress = true;
            // Schedules handleLoginTimeout 20 seconds ahead on the background thread. If no answer
            // has cleared loginInProgress by then, the layer disconnects.
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule("OzP_UCP/sendLoginRequest", handleLoginTimeout, OzDateTime.Now.AddSeconds(20), false);
            this.sendUCPPDU(loginrequest);
        }

        private void handleLoginTimeout()
        {
            // The response has already been handled, so the scheduled timeout does nothing.
            if (!loginInProgress) return;

            loginInProgress = false;
            OzLogger.Log(LogSource, LogLevel.Error, "No response received from UCP server. Login timed out!");
            Disconnect();
        }

        void handleLoginResponse(OzPDU_UCP receivedData)
        {
            // Clearing the flag first turns the pending timeout into a no-op. The TRN is freed
            // because the login request was stored when it was sent.
            loginInProgress = false;
            deleteTRN(receivedData.header.TRN);

            // Only OzPDU_UCP_60_ResPositive connects, and only OzPDU_UCP_ResNegative disconnects.
            // Any other PDU that arrives while connecting still clears the flag and the TRN but
            // leaves the state unchanged.
            if (receivedData is OzPDU_UCP_60_ResPositive)
            {
                OzLogger.Log(LogSource, LogLevel.Info, "Successfull login");
                SetConnectionState(OzConnectionState.Connected);
            }
            else if (receivedData is OzPDU_UCP_ResNegative)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Unsuccessfull login. Invalid username or password.");
                Disconnect("Invalid username or password");
            }
        }
        #endregion

        void decodePayload(OzPDU_UCP_50_Operation pdu, OzPDU_SMS smsPDU)
        {
            // MT selects the field that holds the text: "4" reads TMsg as IRA-encoded bytes, "3"
            // reads AMsg and "2" reads NMsg. Any other MT leaves the payload untouched.
            if (pdu.MT == "4")
            { // Binary
                // The charset is set before Decode so that the bytes are interpreted as UCS2. The
                // decoded text returned through txt is not used afterwards.
                smsPDU.TP_UD.Charset.Value = OzSMSA_Charset.CharsetType.GSM_UCS2_16bit;
                byte[] bytes = OzPDU_UCP_IRAEncoder.DecodeByteDataFromIRA(pdu.TMsg);
                string txt = "";
                smsPDU.TP_UD.Decode(bytes, ref txt);
            }
            else if (pdu.MT == "3")
            { // Alpha numeric
                string txt = OzPDU_UCP_IRAEncoder.DecodeStringDataFromIRA(pdu.AMsg);
                smsPDU.TP_UD.PayloadOriginalUnencoded =  txt;
            }
            else if (pdu.MT == "2")
            { // Numeric
                string txt = OzPDU_UCP_IRAEncoder.DecodeStringDataFromIRA(pdu.NMsg);
                smsPDU.TP_UD.PayloadOriginalUnencoded = txt;
            }
        }

        /// <summary>
        /// Handle incoming SMS
        /// </summary>
        void handleIn_OT_52_DeliveryShortMessage(OzPDU_UCP_OT_52_DeliveryShortMessage pdu, ref OzPDU_UCP_Res respdu)
        {
            // Server-side counterpart of this handler receives OT 52. Like the other handlers, it
            // returns on null because handleIncomingOT offers every operation to every handler.
            if (pdu == null) return;
            OzPDU_SMS sms = new OzPDU_SMS();
            // Unlike the OT 51 and OT 53 handlers, the addresses are taken as given, with no
            // rewriting of "00" to "+".
            sms.NiceRecipient = pdu.AdC;// AdC
            sms.NiceOriginator = pdu.OAdC;// OAdC

            //SCTS
            sms.SentTime.Value = OzPDU_UCP.getDateTimeFromStringDayFirst(pdu.SCTS);

            //MCLs
            if (CyneTraStrings.IsNumber(pdu.MCLs)) sms.TP_DCS.MessageClass.Parse(int.Parse(pdu.MCLs));

            //XSer
            decodeXSer(pdu.XSer, sms);

            // Message type
            decodePayload(pdu, sms);

            //Replace PID
            if (!string.IsNullOrEmpty(pdu.RPID)) sms.TP_PID.Value = CyneTraStrings.FromHexStringSafe(pdu.RPID)[0];


            // By this point, SentTime, the message class (only when MCLs is all digits), the XSer
            // items, the payload and the PID (first byte of the hex RPID) have been filled in that
            // order, so XSer values are set before the payload is decoded.
            CallOnDataReceived(sms);

            //Creating response
            string resid = pdu.AdC + ":" + pdu.SCTS;
            // The positive response echoes the TRN and uses AdC and SCTS joined by ":" as its ID.
            respdu = new OzPDU_UCP_52_ResPositive(pdu.header.TRN, resid);
        }

        /// <summary>
        /// Handle incoming submitted SMS (server side)
        /// </summary>
        void handleIn_OT_51_SubmitShortMessage(OzPDU_UCP_OT_51_SubmitShortMessage inucp_pdu, ref OzPDU_UCP_Res respdu)
        {
            if (inucp_pdu == null) return;

            // The login gate applies only to the server. A client accepts OT 51 without it. The
            // rejection carries code 7 and its table text.
            if (!isClient() && !clientLoggedIn)
            {
                OzLogger.Log(M.LogSource, LogLevel.Warning, "Submit received before successful login. Submit rejected.");
                respdu = new OzPDU_UCP_ResNegative(inucp_pdu.header.TRN, inucp_pdu.header.OT,
                    UCP_ERR_AuthenticationFailure, UcpErrorMessages[UCP_ERR_AuthenticationFailure]);
                return;
            }

            // The recipient is kept exactly as received so that the response echoes it unchanged,
            // while the SMS gets the "+" form below.
            string recipient = inucp_pdu.AdC;
            string scts = getSubmitReferenceSCTS();

            OzPDU_SMS sms = new OzPDU_SMS();
            // "00" at the start becomes "+", so "0044123" becomes "+44123".
            sms.NiceOriginator = Regex.Replace(inucp_pdu.OAdC, "^00", "+");
            if ((inucp_pdu.OTOA == "1139") && (!sms.NiceOriginator.StartsWith("+"))) sms.NiceOriginator = "+" + sms.NiceOriginator;
            sms.NiceRecipient = Regex.Replace(recipient, "^00", "+");

            decodeXSer(inucp_pdu.XSer, sms);
            decodePayload(inucp_pdu, sms);

            // The generated SCTS is stored as the message reference and is also returned in the
            // response below, so the client's reference matches the one carried by the SMS passed
            // up.
            sms.TP_MR.StringValue = scts;
            // The raw UCP text is kept on the SMS for upper layers.
            sms.RawPDU = new OzPDUString(inucp_pdu.RawPDU);

            CallOnDataReceived(sms);

            string systemMessage = "";
            // The positive response carries the submit's TRN, an empty system message, the echoed
            // recipient and the reference SCTS.
            respdu = new OzPDU_UCP_51_ResPositive(inucp_pdu.header.TRN, systemMessage, recipient, scts);
        }

        string getSubmitReferenceSCTS()
        {
            // Makes each reference strictly increasing: if two submits arrive in the same second
            // with lastSCTS already at that second, they get that second plus 1 and plus 2. The
            // value is formatted as yyMMddHHmmss, so references stay distinct at one-second
            // resolution.
            long now = OzDateTime.UnixNow;
            if (now <= lastSCTS) now = lastSCTS + 1;
            lastSCTS = now;
            return OzDateTime.UnixToDateTime(lastSCTS).ToString("yyMMddHHmmss");
        }

        #region UCP Parsing

        void parseOt(OzPDU_UCPHeader header, string[] dataPDUData, out OzPDU_UCP data)
        {
            // A missing header or OT throws. The exception reaches parseReceivedData, which logs
            // it and drops the PDU.
            if (header == null || String.IsNullOrEmpty(header.OT)) throw new Exception("OT Error!");

            // all 01 ops
            if (header.OT == "01")
            {
                parseOt01(dataPDUData, out data);
                return;
            }

            // Dispatches on the first OT digit to the 3x, 5x and 6x families. Any other first
            // digit throws.
            switch (header.OT[0])
            {
                case '3':
                    parseOt30(header, dataPDUData, out data);
                    break;
                case '5':
                    parseOt50(header, dataPDUData, out data);
                    break;
                case '6':
                    parseOt60(header, dataPDUData, out data);
                    break;
                default:
                    throw new Exception("OT Error!");
            }
        }

        void parseOt30(OzPDU_UCPHeader header, String[] dataPDUData, out OzPDU_UCP data)
        {
            data = null;
            if (header == null || String.IsNullOrEmpty(header.OT) || header.OT.Length < 2)
                throw new Exception("OT Error!"); //Default error code
            // OT "31" becomes an SMT alert, and every other 3x becomes the generic 30 operation.
            if (header.OT[1] == '1')
            {
                data = new OzPDU_UCP_OT_31_SMTAlert();
            }
            else
            {
                data = new OzPDU_UCP_30_Operation();
            }
            data.SetValuesFromStringArray(LogSource, dataPDUData);
        }

        void parseOt50(OzPDU_UCPHeader header, String[] dataPDUData, out OzPDU_UCP data)
        {
            data = null;
            if (header == null || String.IsNullOrEmpty(header.OT) || header.OT.Length < 2)
                throw new Exception("OT Error!"); //Default error code
            // The second digit selects the concrete type. "53" becomes a delivery notification,
            // while "50" or any unlisted digit such as "59" falls back to the generic 50
            // operation.
            switch (header.OT[1])
            {
                // MT operation
                case '1':
                    data = new OzPDU_UCP_OT_51_SubmitShortMessage();
                    break;
                // SMS delivery
                case '2':
                    data = new OzPDU_UCP_OT_52_DeliveryShortMessage();
                    break;
                // Delivery notification
                case '3':
                    data = new OzPDU_UCP_OT_53_DeliveryNotification();
                    break;
                // Replace SMS of default action
                case '4':
                    data = new OzPDU_UCP_54_Operation_ModifyShortMessage();
                    break;
                // Enquire SMS, do not remove
                case '5':
                    data = new OzPDU_UCP_55_Operation_InquiryMessage();
                    break;
                // Cancel SMS
                case '6':
                    data = new OzPDU_UCP_56_Operation_DeleteMessage();
                    break;
                // Enquire acknowledge
                case '7':
                    data = new OzPDU_UCP_57_Operation_ResponseInquiryMessage();
                    break;
                // Cancel acknowledge
                case '8':
                    data = new OzPDU_UCP_58_Operation_ResponseDeleteMessage();
                    break;
                default:
                    data = new OzPDU_UCP_50_Operation();
                    break;
            }
            data.SetValuesFromStringArray(LogSource, dataPDUData);
        }

        void parseOt60(OzPDU_UCPHeader header, String[] dataPDUData, out OzPDU_UCP data)
        {
            data = null;
            if (header == null || String.IsNullOrEmpty(header.OT) || header.OT.Length < 2)
                throw new Exception("OT Error!"); //Default error code

            // "60" means session management (login), "61" means provisioning, and any other 6x
            // becomes the generic 60 operation.
            switch (header.OT[1])
            {
                // Session management (Login)
                case '0':
                    data = new OzPDU_UCP_60_Operation_SessionManagement();
                    break;
                // Provisioning action
                case '1':
                    data = new OzPDU_UCP_61_Operation_ProvisioningActions();
                    break;
                default:
                    data = new OzPDU_UCP_60_Operation();
                    break;
            }
            data.SetValuesFromStringArray(LogSource, dataPDUData);
        }

        void parseOt01(String[] dataPDUData, out OzPDU_UCP data)
        {
            data = new OzPDU_UCP_01_Operation();
            data.SetValuesFromStringArray(LogSource, dataPDUData);
        }

        void parseRes(OzPDU_UCPHeader header, String[] dataPDUData, out OzPDU_UCP data)
        {
            // A response with no OT yields null data, which ParsePDUString logs as an unexpected
            // response and reports as false.
            if (header == null || String.IsNullOrEmpty(header.OR) || header.OR.Length < 1)
                throw new Exception("OR Error!"); //Default error code
            if (String.IsNullOrEmpty(header.OT))
            {
                data = null;
                return;
            }

            // Haven't seen any examples and specification of these yet
            if (header.OT == "01")
            {
                parseRes01(dataPDUData, out data);
                return;
            }

            // Same first-digit dispatch as parseOt, so responses to 3x, 5x and 6x operations are
            // handled here.
            switch (header.OT[0])
            {
                case '3':
                    parseRes30(header, dataPDUData, out data);
                    break;
                case '5':
                    parseRes50(header, dataPDUData, out data);
                    break;
                case '6':
                    parseRes60(header, dataPDUData, out data);
                    break;
                default:
                    throw new Exception("OT Error!");
            }
        }

        void parseRes30(OzPDU_UCPHeader header, String[] dataPDUData, out OzPDU_UCP data)
        {
            data = null;
            if (header == null || String.IsNullOrEmpty(header.OT) || header.OT.Length < 2)
                throw new Exception("OT Error!"); //Default error code
            char OTsecondDigit = header.OT[1];
            // The first data field must be "A" or "N". An empty data array throws
            // IndexOutOfRangeException, which parseReceivedData catches and logs.
            if (dataPDUData[0] != "A" && dataPDUData[0] != "N") throw new Exception("ACK/NACK Error!");
            // Every negative response is the shared OzPDU_UCP_ResNegative type regardless of OT,
            // so callers must read header.OT to tell which operation was refused.
            if (OTsecondDigit == '1')
            {
                if (dataPDUData[0] == "A")
                {
                    data = new OzPDU_UCP_31_ResPositive();
                }
                else
                {
                    data = new OzPDU_UCP_ResNegative();
                }
            }
            else
            {
                if (dataPDUData[0] == "A")
                {
                    data = new OzPDU_UCP_30_ResPositive();
                }
                else
                {
                    data = new OzPDU_UCP_ResNegative();
                }
            }
            data.SetValuesFromStringArray(LogSource, dataPDUData);
        }

        void parseRes50(OzPDU_UCPHeader header, String[] dataPDUData, out OzPDU_UCP data)
        {
            data = null;
            if (header == null || String.IsNullOrEmpty(header.OT) || header.OT.Length < 2)
                throw new Exception("OT Error!"); //Default error code
            char OTsecondDigit = header.OT[1];
            if (dataPDUData[0] != "A" && dataPDUData[0] != "N") throw new Exception("ACK/NACK Error!");
            // Positive responses get an OT-specific type for each second digit 1 to 8, and any
            // other 5x digit becomes OzPDU_UCP_50_ResPositive. Negative responses are always the
            // shared type.
            switch (OTsecondDigit)
            {
                // MT short message
                case '1':
                    if (dataPDUData[0] == "A")
                    {
                        data = new OzPDU_UCP_51_ResPositive();
                    }
                    else
                    {
                        data = new OzPDU_UCP_ResNegative();
                    }
                    break;
                // MO short message
                case '2':
                    if (dataPDUData[0] == "A")
                    {
                        data = new OzPDU_UCP_52_ResPositive();
                    }
                    else
                    {
                        data = new OzPDU_UCP_ResNegative();
                    }
                    break;
                // Delivery notification
                case '3':
                    if (dataPDUData[0] == "A")
                    {
                        data = new OzPDU_UCP_53_ResPositive();
                    }
                    else
                    {
                        data = new OzPDU_UCP_ResNegative();
                    }
                    break;
                // Replace short message of default service
                case '4':
                    if (dataPDUData[0] == "A")
                    {
                        data = new OzPDU_UCP_54_ResPositive();
                    }
                    else
                    {
                        data = new OzPDU_UCP_ResNegative();
                    }
                    break;
                // Response to inquiry Message.
                case '5':
                    if (dataPDUData[0] == "A")
                    {
                        data = new OzPDU_UCP_55_ResPositive();
                    }
                    else
                    {
                        data = new OzPDU_UCP_ResNegative();
                    }
                    break;
                // Response to MT Short message deletion
                case '6':
                    if (dataPDUData[0] == "A")
                    {
                        data = new OzPDU_UCP_56_ResPositive();
                    }
                    else
                    {
                        data = new OzPDU_UCP_ResNegative();
                    }
                    break;
                // Response to Inquiry message response
                case '7':
                    if (dataPDUData[0] == "A")
                    {
                        data = new OzPDU_UCP_57_ResPositive();
                    }
                    else
                    {
                        data = new OzPDU_UCP_ResNegative();
                    }
                    break;
                // Response to Deletion message response
                case '8':
                    if (dataPDUData[0] == "A")
                    {
                        data = new OzPDU_UCP_58_ResPositive();
                    }
                    else
                    {
                        data = new OzPDU_UCP_ResNegative();
                    }
                    break;
                default:
                    if (dataPDUData[0] == "A")
                    {
                        data = new OzPDU_UCP_50_ResPositive();
                    }
                    else
                    {
                        data = new OzPDU_UCP_ResNegative();
                    }
                    break;
            }
            data.SetValuesFromStringArray(LogSource, dataPDUData);
        }

        void parseRes60(OzPDU_UCPHeader header, String[] dataPDUData, out OzPDU_UCP data)
        {
            data = null;
            if (header == null || String.IsNullOrEmpty(header.OT) || header.OT.Length < 2)
                throw new Exception("OT Error!"); //Default error code
            char OTsecondDigit = header.OT[1];
            if (dataPDUData[0] != "A" && dataPDUData[0] != "N") throw new Exception("ACK/NACK Error!");
            // Only "61" counts as provisioning. Every other 6x result, "60" included, becomes a
            // session management response, which handleLoginResponse checks for.
            if (OTsecondDigit == '1') // Provisioning action
            {
                if (dataPDUData[0] == "A")
                {
                    data = new OzPDU_UCP_61_ResPositive();
                }
                else
                {
                    data = new OzPDU_UCP_ResNegative();
                }
            }
            else // Session management (*, not only '0')
            {
                if (dataPDUData[0] == "A")
                {
                    data = new OzPDU_UCP_60_ResPositive();
                }
                else
                {
                    data = new OzPDU_UCP_ResNegative();
                }
            }
            data.SetValuesFromStringArray(LogSource, dataPDUData);
        }

        void parseRes01(String[] dataPDUData, out OzPDU_UCP data)
        {
            // OT 01 results follow the same A/N rule as the other families, throwing on any other
            // first field.
            if (dataPDUData[0] == "A")
            {
                data = new OzPDU_UCP_01_ResPositive();
                data.SetValuesFromStringArray(LogSource, dataPDUData);
                return;
            }
            if (dataPDUData[0] == "N")
            {
                data = new OzPDU_UCP_ResNegative();
                data.SetValuesFromStringArray(LogSource, dataPDUData);
                return;
            }

            throw new Exception("ACK/NACK Error!");
        }

        bool verifyChecksum(string pdu)
        {
            // The last two characters are the received checksum, and the checksum is computed over
            // everything before them. Input shorter than two characters makes Substring throw.
            string actual = OzPDU_UCP.CalculateChecksum(pdu.Substring(0, pdu.Length - 2)); //All except the checksum
            string received = pdu.Substring(pdu.Length - 2); //Checksum
            // Exact string comparison, so the received hex digits must match CalculateChecksum's
            // output character for character, including letter case.
            return actual == received;
        }

        public bool ParsePDUString(string PDUData, out OzPDU_UCP data)
        {
            bool result = true; //Process result
            string strPDU = PDUData;

            // Every incoming PDU is checked. A mismatch throws, and parseReceivedData logs and
            // drops it.
            if (!verifyChecksum(strPDU)) throw new Exception("Checksum error!");

            // The first four '/'-separated fields form the header and the last field is the
            // checksum. The fields in between are the data. For example, a PDU with 12 fields
            // gives 12 − 5 = 7 data fields.
            string[] PDUStructure = strPDU.Split('/');
            OzPDU_UCPHeader header = parseHeader(PDUStructure);
            data = null;
            string[] dataFields = new string[PDUStructure.Length - 5];
            // Copies from index 4, leaving out the header and the trailing checksum field. With
            // fewer than five fields the array size is negative and the allocation above throws.
            Array.Copy(PDUStructure, 4, dataFields, 0, PDUStructure.Length - 5);
            // OR "O" marks an operation and "R" a result. Any other value throws.
            if (header.OR == "O")
            {
                parseOt(header, dataFields, out data);
            }
            else if (header.OR == "R")
            {
                parseRes(header, dataFields, out data);
            }
            else
            {
                throw new Exception("OR Error!");
            }
            // Null data only comes from parseRes when the header has no OT.
            if (data == null)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Unexpected response received: '" + PDUData + "'");
                return false;
            }
            // The header is attached afterwards, because SetValuesFromStringArray only received
            // the data fields.
            data.header = header;
            return result;
        }

        /// <summary>
        /// Parses the UCP header.
        /// </summary>
        OzPDU_UCPHeader parseHeader(string[] splitPDUData)
        {
            OzPDU_UCPHeader header = new OzPDU_UCPHeader();
            string[] headerfields = new string[4];
            // Copies exactly the first four fields. A PDU with fewer fields makes Array.Copy
            // throw.
            Array.Copy(splitPDUData, 0, headerfields, 0, 4);
            header.SetValuesFromStringArray(LogSource, headerfields);
            return header;
        }

        static void tryToFixDataValuesForADT50_Operation(string[] dataPDUData, out string[] fixedDataPDUData)
        {
            fixedDataPDUData = new string[UCP_ERR_AddressAlreadyInList60Series]; //There are always 33 fields for OT 50 operations
            for (int i = 0; i < fixedDataPDUData.Length; i++)
            {
                if (i < dataPDUData.Length && dataPDUData[i] != null)
                {
                    fixedDataPDUData[i] = dataPDUData[i];
                }
                else
                {
                    fixedDataPDUData[i] = "";
                }
            }
        }

        #endregion

        #region Incoming PDU's from the socket (handler), Packet handlers
        // Incoming PDU's from the socket (handler),
        // Packet handlers, basically the interface towards the upper layer (parent procotol)

        void handleIn_Result(OzPDU_UCP_Res inucp_pdu)
        {
            try
            {
                // A result whose TRN was never stored, or has already been removed, is ignored.
                // The early return also skips the deleteTRN at the end.
                if (!UCPTransactionsSent.ContainsKey(inucp_pdu.header.TRN) || UCPTransactionsSent[inucp_pdu.header.TRN] == null)
                {
                    OzLogger.Log(LogSource, LogLevel.Warning, "Response received for a PDU not sent by us. The trn does not match.");
                    return;
                }

                // Keepalive results bypass the submit handling. Their stored OT 31 entry is
                // removed before returning.
                if (inucp_pdu.header.OT == "31")
                {
                    handleKeepAliveResponse(inucp_pdu);
                    deleteTRN(inucp_pdu.header.TRN);
                    return;
                }
                //Handle sending and submitreport
                if (inucp_pdu.header.OT == "51" || inucp_pdu.header.OT == "01")
                {
                    // OT 51 and 01 results complete submits. The 52 and 53 checks below handle
                    // results to PDUs this side sent as a server. The checks are independent, and
                    // only one can match.
                    ProcessDefaultSubmitResponse(inucp_pdu);
                }
                //Handle delivery responses here
                if (inucp_pdu.header.OT == "52")
                {
                    ProcessDefaultSubmitResponse(inucp_pdu);
                }
                if (inucp_pdu.header.OT == "53")
                {
                    ProcessDefaultSubmitResponse(inucp_pdu);
                }
            }
            catch (Exception exc)
            {
                // A failure inside the handlers is logged but does not stop the TRN from being
                // freed below.
                OzLogger.Log(LogSource, LogLevel.Error, "Error while processing UCP response. " + inucp_pdu.ToString() + ". " + exc.Message);
            }
            // Every result that matched a stored TRN, including OTs with no handler above, frees
            // its transaction here, so the TRN can be reused after wrapping.
            deleteTRN(inucp_pdu.header.TRN);
        }

        void handleKeepAliveResponse(OzPDU_UCP_Res inucp_pdu)
        {
            if ((inucp_pdu.header.OR == "N") && (!keepAliveSuggestionReported))
            {
                keepAliveSuggestionReported = true;
                OzLogger.Log(LogSource, LogLevel.Warning, "You may disable keepalive in the configuration of the UCP client connection.");
            }
            // Any keepalive result, positive or negative, tells the base timer that the link is
            // alive.
            KeepAliveResponseOk();
        }
        #endregion

        #region Local error handling

        void ProcessDefaultSubmitResponse(OzPDU_UCP_Res inucp_pdu)
        {
            // The stored operation's Tag holds the SMS given to the send call. If Tag is not an
            // OzPDU_SMS, pduPart is null and the handlers below throw into handleIn_Result's
            // catch.
            string trn = inucp_pdu.header.TRN;
            if (!UCPTransactionsSent.ContainsKey(trn)) return;
            OzPDU_SMS pduPart = UCPTransactionsSent[trn].pdu.Tag as OzPDU_SMS;
            ProcessSubmitResp(pduPart, inucp_pdu);
        }

        void ProcessSubmitResp(OzPDU_SMS request, OzPDU_UCP_Res response)
        {
            // A negative result produces a rejected report. A positive result produces an accepted
            // report only if it is an OzPDU_UCP_50_ResPositive, and any other result type produces
            // no report.
            if (response is OzPDU_UCP_ResNegative)
            {
                handleSubmitSMResp_Rejected(response as OzPDU_UCP_ResNegative, request);
                return;
            }

            if (response is OzPDU_UCP_50_ResPositive)
            {
                handleSubmitSMResp_Accepted(response as OzPDU_UCP_50_ResPositive, request);
                return;
            }
        }

        void handleSubmitSMResp_Rejected(OzPDU_UCP_ResNegative response, OzPDU_SMS pduPart)
        {
            string systemMessage = response.SM;
            // The SMSC's system message is recorded as the rejection detail on the SMS itself.
            pduPart.SubmitReport = new OzSubmitReport(ID, OzSubmitReport.SubmitStatusType.Rejected, "", systemMessage);

            string errorText = "Submit error";
            try
            {
                // EC is parsed as decimal, so "07" gives 7 and "Authentication failure".
                // Non-numeric or unknown codes keep the generic "Submit error" text.
                int errorCode = int.Parse(response.EC);
                if (UcpErrorMessages.ContainsKey(errorCode)) errorText = UcpErrorMessages[errorCode];
            }
            catch { }

            OzLogger.Log(M.LogSource, LogLevel.Error, "Envelope rejected by SMSC. SMPP error: " + errorText + ". " + systemMessage);
            CallOnSubmitFailedForce(pduPart, errorText);
        }

        void handleSubmitSMResp_Accepted(OzPDU_UCP_50_ResPositive response, OzPDU_SMS pduPart)
        {
            // The reference is Tail(NiceRecipient, 7), "_" and the timestamp part of SM. For SM
            // "AdC:<ts>" that is the recipient tail, "_" and <ts>, the same shape
            // handleIn_OT_53_DeliveryNotification writes into TP_MR for the later report.
            string reference = CyneTraStrings.Tail(pduPart.NiceRecipient, 7) + "_" + getTimeStampFromMessageReference(response.SM);
            pduPart.SubmitReport = new OzSubmitReport(ID, OzSubmitReport.SubmitStatusType.Submitted, reference);

            string referenceInfo = "  with Reference Id: '" + reference + "'.";
            OzLogger.Log(M.LogSource, LogLevel.Info, "Message part sent as sequence " + response.header.TRN + " was accepted by remote server." + referenceInfo);
            CallOnSubmitSuccessfulForce(pduPart, reference);
        }

        string getTimeStampFromMessageReference(string sm)
        {
            // Returns the text after the first ':' when it has at least four characters. Otherwise
            // the whole SM is returned. "x:12" stays "x:12", and null or empty SM is returned
            // unchanged.
            if (string.IsNullOrEmpty(sm)) return sm;
            if (!sm.Contains(":")) return sm;

            string[] parts = sm.Split(':');
            if (parts.Length < 2) return sm;

            string timestamp = parts[1];
            if (timestamp.Length < 4) return sm;
            return timestamp;
        }

        #endregion

        private void handleIn_OT_60(OzPDU_UCP_60_Operation inucp_pdu, ref OzPDU_UCP_Res respdu)
        {
            if (inucp_pdu == null) return;
            // Only session management is answered. Any other 60 series operation leaves respdu
            // null, so handle_Unsupported_Operation replies with error 03.
            if (inucp_pdu is OzPDU_UCP_60_Operation_SessionManagement)
            {
                handleIn_OT_60_SessionManagement(inucp_pdu as OzPDU_UCP_60_Operation_SessionManagement, ref respdu);
            }
        }

        private void handleIn_OT_60_SessionManagement(OzPDU_UCP_60_Operation_SessionManagement inucp_pdu, ref OzPDU_UCP_Res respdu)
        {
            string user = inucp_pdu.OAdC;
            // The user is the OAdC field, and the password travels IRA-encoded in PWD, so it is
            // decoded before checking.
            string pass = OzPDU_UCP_IRAEncoder.DecodeFromIRA(inucp_pdu.PWD);

            // Authentication is handed to the Auth component together with the topmost layer, and
            // its synchronous result decides the reply.
            OzAuthenticationRequestSynchronized r = Auth.CallOnLoginRequest(user, pass, LayerAboveToTheTop);
            // A missing result or any status other than a successful login gets code 7.
            // clientLoggedIn is not changed, so an earlier successful login still counts.
            if (r.Result == null || r.Result.Status != OzAuthenticationStatus.UserSuccessfullyLoggedIn)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Login failed for user (OAdC) " + user + "." + ((r.Result == null) ? "" : "Reason: " + r.Result.ErrorMessage));
                respdu = new OzPDU_UCP_ResNegative(inucp_pdu.header.TRN, inucp_pdu.header.OT,
                    UCP_ERR_AuthenticationFailure, UcpErrorMessages[UCP_ERR_AuthenticationFailure]);
                return;
            }

            // Unlocks OT 51 submits on this connection until ConnectAsServer clears the flag
            // again.
            clientLoggedIn = true;
            OzLogger.Log(M.LogSource, LogLevel.Info, "Successful login for user (OAdC) " + user + ".");
            LayerAboveToTheTop.DisplayInfo = user;
            respdu = new OzPDU_UCP_60_ResPositive_SessionManagement(inucp_pdu.header.TRN, "Login successful");
        }

        #region new

        OzByteSegmentList inputBuffer = new OzByteSegmentList();
        private string[] testInPDU = new string[] { };


        protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
        {
            // Unparseable input has already been logged by parseReceivedData, so a null result is
            // simply dropped.
            OzPDU_UCP inubop = parseReceivedData(data as OzPDUString);

            if (inubop == null) return PDUReceivedResultType.DoNothing;

            // While connecting, every parsed PDU, even an operation, is treated as the login
            // answer, and no response is sent for it.
            if (ConnectionState == OzConnectionState.Connecting)
            {
                handleLoginResponse(inubop);
                return PDUReceivedResultType.DoNothing;
            }

            handleIncomingPDU(inubop);
            return PDUReceivedResultType.DoNothing;
        }

        /// <summary>
        /// Will return null on error report already logged.
        /// </summary>
        private OzPDU_UCP parseReceivedData(OzPDUString data)
        {
            OzPDU_UCP result;

            try
            {
                // ParsePDUString throws on checksum, structure, OR and OT errors. Every exception
                // is logged here with the raw text, and null is returned.
                ParsePDUString(data.Str, out result);
                result.RawPDU = data.Str;
            }
            catch ( Exception e )
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not parse incoming pdu '" + data.Str + "' " + e.Message);
                return null;
            }

            return result;
        }

        /// <summary>
        /// Handles all types of incoming pdu
        /// </summary>
        private void handleIncomingPDU(OzPDU_UCP inucp_pdu)
        {
            try
            {
                // Results are tried first, then operations. A PDU that is neither is logged and
                // dropped.
                if (handleIncomingResult(inucp_pdu)) return;
                if (handleIncomingOT(inucp_pdu)) return;

                OzLogger.Log(LogSource, LogLevel.Error, "The received PDU is not an OT or a Res. It is going to be dropped.");
            }
            catch (Exception e)
            {
                // Exceptions from the handlers or from sending the response end up here. They are
                // logged, and nothing further is sent for that PDU.
                OzLogger.Log(LogSource, LogLevel.Error, "Could not handle incoming UCP PDU." + e.Message);
            }
        }

        bool handleIncomingResult(OzPDU_UCP inucp_pdu)
        {
            if (!(inucp_pdu is OzPDU_UCP_Res)) return false;
            OzPDU_UCP_Res receivedres = inucp_pdu as OzPDU_UCP_Res;
            handleIn_Result(receivedres);
            return true;
        }

        bool handleIncomingOT(OzPDU_UCP inucp_pdu)
        {
            if (!(inucp_pdu is OzPDU_UCP_Ot)) return false;

            OzPDU_UCP_Res respdu = null;
            // Each handler receives the PDU through an as-cast, so only the one whose type matches
            // sees a non-null argument and can set respdu. The 60 handler runs first and may leave
            // respdu null.
            handleIn_OT_60(inucp_pdu as OzPDU_UCP_60_Operation, ref respdu);
            handleIn_OT_31_SMTAlert(inucp_pdu as OzPDU_UCP_OT_31_SMTAlert, ref respdu);
            handleIn_OT_51_SubmitShortMessage(inucp_pdu as OzPDU_UCP_OT_51_SubmitShortMessage, ref respdu);
            handleIn_OT_52_DeliveryShortMessage(inucp_pdu as OzPDU_UCP_OT_52_DeliveryShortMessage, ref respdu);
            handleIn_OT_53_DeliveryNotification(inucp_pdu as OzPDU_UCP_OT_53_DeliveryNotification, ref respdu);

            // Fills respdu only when no handler produced one, so every operation gets exactly one
            // answer.
            handle_Unsupported_Operation(inucp_pdu, ref respdu);

            // The response carries the peer's TRN. Its header is not "O", so sendUCPPDU does not
            // store it.
            sendUCPPDU(respdu);

            return true;


        }

        /// <summary>
        /// Check if the client sent an Operation that server cannot handle.
        /// If found, prepares an error message to be sent back
        /// </summary>
        void handle_Unsupported_Operation(OzPDU_UCP pdu, ref OzPDU_UCP_Res respdu)
        {
            if (respdu != null) return;

            // "03" is UCP_ERR_OperationNotSupportedBySystem written as a string, and the
            // operation's TRN and OT are echoed so that the peer can match the refusal.
            respdu = new OzPDU_UCP_ResNegative(pdu.header.TRN, pdu.header.OT,
                "03", "Unsupported operation");
        }

        void handleIn_OT_31_SMTAlert(OzPDU_UCP_OT_31_SMTAlert inucp_pdu, ref OzPDU_UCP_Res respdu)
        {
            if (inucp_pdu == null) return;
            // Keepalive alerts are always acknowledged positively with an empty field, whatever
            // their content.
            respdu = new OzPDU_UCP_31_ResPositive(inucp_pdu.header.TRN, "");
        }

        OzProcResult sendUCPPDU(OzPDU_UCP pdu)
        {
            // Only operations are stored, because only they expect a result that handleIn_Result
            // must match by TRN.
            if (pdu.header.OR == "O") storePDU(pdu);
            OzPDU res = createRawPDU(pdu);
            string tr;
            return SendDataToLayerBelow(res, out tr);
        }

        OzPDU createRawPDU(OzPDU_UCP pdu)
        {
            // The checksum setting is read from the server configuration.
            return new OzPDUString(pdu.BuildPDU(ConfUcpServer.IncludeChecksumInPDU));
        }

        void storePDU(OzPDU_UCP pdu)
        {
            // The send time is kept with the stored PDU.
            OzUCPTransaction transaction = new OzUCPTransaction();
            transaction.pdu = pdu;
            transaction.timeStamp = DateTime.Now;

            lock (UCPTransactionsSent)
            {
                // An entry whose ToString is "RESERVED" is treated as a placeholder and replaced
                // by the real transaction.
                if (UCPTransactionsSent.ContainsKey(pdu.header.TRN) && (UCPTransactionsSent[pdu.header.TRN] != null) && UCPTransactionsSent[pdu.header.TRN].ToString() == "RESERVED")
                {
                    UCPTransactionsSent.Remove(pdu.header.TRN);
                }

                // A TRN that is still waiting for its result throws "TRN Error". Because TRNs wrap
                // after "99", this happens when "0" is reused while its earlier operation is still
                // unanswered.
                if (!UCPTransactionsSent.ContainsKey(pdu.header.TRN) || UCPTransactionsSent[pdu.header.TRN] == null)
                {
                    UCPTransactionsSent.Add(pdu.header.TRN, transaction);
                }
                else throw new Exception("TRN Error");
            }
        }

        #endregion


        #region TRN factory

        string getNextEmptyTRN()
        {
            // Returns the counter as an unpadded decimal string, then advances it. At 99 it
            // returns "99", increments to 100 and resets to 0, so the next TRN is "0".
            lock (trnLock)
            {
                string s = trnCounter.ToString();
                trnCounter++;
                if (trnCounter > 99) trnCounter = 0;
                return s;
            }
        }

        void deleteTRN(string trn)
        {
            // Locks the same dictionary object as storePDU, so adding and removing never overlap.
            // An unknown TRN is a no-op.
            lock (UCPTransactionsSent)
            {
                if (!UCPTransactionsSent.ContainsKey(trn)) return;
                UCPTransactionsSent.Remove(trn);
            }
        }

        #endregion

        #region Send

        // by API
        protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
        {
            if (data is OzPDU_SMS_MO_SUBMIT_REPORT)
            {
                transferReferenceIDorErrorMessage = "Submit reports are not supported by UCP";
                // Submit reports have no UCP form. They are dropped but reported as Successful,
                // with the explanation in the out string.
                return OzProcResult.Successful; // just silently discard submit reports
            } 

            // The role decides the PDU: a client sends OT 51 submits, and a server sends OT 52
            // deliveries or OT 53 notifications.
            if (isClient()) return PerformSendDataAsClient(data, out transferReferenceIDorErrorMessage);
            return PerformSendDataAsServer(data, out transferReferenceIDorErrorMessage);
        }

        // by API
        protected OzProcResult PerformSendDataAsServer(object data, out string transferReferenceIDorErrorMessage)
        {
            transferReferenceIDorErrorMessage = "";
            OzPDU_SMS sms = data as OzPDU_SMS;

            OzPDU_UCP ucppdu;
            try
            {
                // Any exception while building the PDU turns into a Rejected result after logging.
                ucppdu = create_PDU(sms);
            }
            catch
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not encode SMS messages int UCP PDU. " + sms.ToString());
                return OzProcResult.Rejected;
            }

            // The raw text is built first, then the PDU is stored under its TRN, then the text is
            // kept on the SMS. storePDU can still throw on a busy TRN.
            OzPDU rawdata = createRawPDU(ucppdu);
            storePDU(ucppdu);

            sms.RawPDU = rawdata;

            return SendDataToLayerBelow(rawdata, out transferReferenceIDorErrorMessage);
        }

        OzPDU_UCP create_PDU(OzPDU_SMS sms)
        {
            // Delivery reports go out as OT 53 notifications, and every other SMS goes out as an
            // OT 52 delivery.
            if (sms is OzPDU_SMS_MO_DELIVERY_REPORT) return create_PDU_53_DeliveryNotification(sms as OzPDU_SMS_MO_DELIVERY_REPORT);
            return create_PDU_52_Operation_DeliveryShortMessage(sms);
        }

        OzPDU_UCP_OT_52_DeliveryShortMessage create_PDU_52_Operation_DeliveryShortMessage(OzPDU_SMS sms)
        {
            // Binary and UCS2 payloads use MT "4" (bytes in TMsg), and everything else uses MT "3"
            // (IRA text in AMsg).
            string mt = sms.IsBinaryOrUCS2() ? "4" : "3";
            OzPDU_UCP_OT_52_DeliveryShortMessage result = new OzPDU_UCP_OT_52_DeliveryShortMessage(getNextEmptyTRN(), mt, sms.TP_UD.Payload.Length);
            result.setPDUHeader(getNextEmptyTRN(), "O", "52");

            result.AdC = sms.NiceRecipient.Replace("+", "");
            result.OAdC = sms.NiceOriginator.Replace("+", "");
            result.SCTS = CreateSentTimeStamp(sms);
            // The message class is sent as its integer value, and
            // handleIn_OT_52_DeliveryShortMessage parses it back when it is numeric.
            result.MCLs = sms.TP_DCS.MessageClass.ValueAsInt.ToString();

            if (sms.IsBinaryOrUCS2())
            { // Binary
                byte[] bytes = sms.TP_UD.Bytes;
                result.MT = "4";
                result.XSer = createXSer(sms);
                // NB is the payload size in bits, so 140 bytes give "1120".
                result.NB = (bytes.Length * 8).ToString();
                result.TMsg = OzPDU_UCP_IRAEncoder.EncodeByteDataToIRA(bytes);
            }
            else
            { // Alpha numeric
                string txt = sms.TP_UD.PayloadOriginalUnencoded;
                result.MT = "3";
                result.XSer = createXSer(sms);
                result.AMsg = OzPDU_UCP_IRAEncoder.EncodeStringDataToIRA(txt);
            }

            // RPID is two lowercase hex digits, so PID 0x41 gives "41", which the OT 52 handler
            // reads back with FromHexStringSafe.
            result.RPID = String.Format("{0:x2}", (int)sms.TP_PID.Value);
            // MMS is "1" when the more-messages flag is set. Otherwise it is empty.
            result.MMS = sms.FirstOctet.TP_MMS.BoolValue ? "1" : "";
            result.Tag = sms;

            return result;
        }

        public static string CreateSentTimeStamp(OzPDU_SMS sms)
        {
            // DateTime.MinValue means no send time was set, so the current local time is used
            // instead.
            if (sms.SentTime.Value == DateTime.MinValue) return OzPDU_UCP.getDateTimeAsStringDayFirst(DateTime.Now);
            return OzPDU_UCP.getDateTimeAsStringDayFirst(sms.SentTime.Value);
        }

        // by API
        protected OzProcResult PerformSendDataAsClient(object data, out string transferReferenceIDorErrorMessage)
        {
            OzPDU_SMS sms = data as OzPDU_SMS;
            transferReferenceIDorErrorMessage = "";
            
            // Anything that is not an SMS is rejected with a message, and nothing is stored or
            // sent.
            if (sms == null) { transferReferenceIDorErrorMessage = "This is not an SMS PDU"; return OzProcResult.Rejected; }

            OzPDU_UCP_OT_51_SubmitShortMessage submitucp = create_PDU_51_Operation_SubmitShortMessage(sms);
            // A null PDU means the text charset is not accepted and text mode is not forced in the
            // configuration.
            if (submitucp == null) { transferReferenceIDorErrorMessage = "Unsupported character set"; return OzProcResult.Rejected; }
            submitucp.Tag = sms;

            // The setters run in this order, so later ones override earlier ones: the "mcls" tag
            // in setMcls replaces the class set by setMessageClass.
            setMessageClass(sms, submitucp);
            setUDHandDCSasXSer(sms, submitucp);
            setMcls(sms, submitucp);
            setPid(sms, submitucp);
            setDeliveryReportRequest(sms, submitucp);
            setValidityPeriod(sms, submitucp);
            setMultipart(sms, submitucp);

            // As on the server side, the raw text is built before the transaction is stored, and
            // the stored entry is what handleIn_Result later matches.
            OzPDU rawdata = createRawPDU(submitucp);
            storePDU(submitucp);

            sms.RawPDU = rawdata;

            // send the UCP OT51 PDU down to the socket
            return SendDataToLayerBelow(rawdata, out transferReferenceIDorErrorMessage);
        }

        void setMessageClass(OzPDU_SMS sms, OzPDU_UCP_OT_51_SubmitShortMessage ucp_pdu)
        {
            // With no class present, MCLs is left as the constructor set it. Class0, Class2 and
            // Class3 map to their digits, and every other class maps to "1".
            if (sms.TP_DCS.MessageClass.Value == OzSMSA_MessageClass.MessageClassType.NotPresent) return;
            switch (sms.TP_DCS.MessageClass.Value)
            {
                case OzSMSA_MessageClass.MessageClassType.Class0: ucp_pdu.MCLs = "0"; return;
                case OzSMSA_MessageClass.MessageClassType.Class2: ucp_pdu.MCLs = "2"; return;
                case OzSMSA_MessageClass.MessageClassType.Class3: ucp_pdu.MCLs = "3"; return;
                default: ucp_pdu.MCLs = "1"; return;
            }
        }

        OzPDU_UCP_OT_51_SubmitShortMessage create_PDU_51_Operation_SubmitShortMessage(OzPDU_SMS sms)
        {
            string TRN = getNextEmptyTRN();

            string destinationaddress = sms.TP_DA.Address;
            // With ConvertPlusSignToLeadingZeros on, international numbers get "00" in front, so
            // "44123" becomes "0044123". The originator below follows the same rule.
            if ((sms.TP_DA.TON.Value == OzSMSA_TON.TonName.International) && ConfUcpClient.ConvertPlusSignToLeadingZeros)
                destinationaddress = "00" + destinationaddress;

            string originator = sms.TP_OA.Address;
            if ((sms.TP_OA.TON.Value == OzSMSA_TON.TonName.International) && ConfUcpClient.ConvertPlusSignToLeadingZeros)
                originator = "00" + originator;
            // A missing originator falls back to the login username.
            if (originator == null) originator = ConfUcpClient.Username;

            // Binary and UCS2 messages go as MT "4". UCS2 payloads are first converted with
            // String2Ucs2, and the charset switch below is skipped.
            if ( sms.IsBinaryOrUCS2()) return new OzPDU_UCP_OT_51_SubmitShortMessage(TRN, destinationaddress, originator, "4", sms.IsUCS2() ? CyneTraStrings.String2Ucs2(sms.TP_UD.Payload) : sms.TP_UD.Payload, false);

            // GSM 7-bit and the two IA5 charsets are sent as text. Any other charset is refused
            // unless UseTextModeInAllCases is set, in which case it is also sent as text.
            switch (sms.TP_DCS.CharSet.Value)
            {
                case OzSMSA_Charset.CharsetType.GSM_7bit: break; // ok
                case OzSMSA_Charset.CharsetType.IA5_A0: break; // ok
                case OzSMSA_Charset.CharsetType.IA5_AT: break; // ok
                default: if (!ConfUcpClient.UseTextModeInAllCases) return null; break;
            }

            // Text messages use MT "3" with the original, unencoded payload.
            return new OzPDU_UCP_OT_51_SubmitShortMessage(TRN, destinationaddress, originator, "3", sms.TP_UD.PayloadOriginalUnencoded, true);
        }

        void setUDHandDCSasXSer(OzPDU_SMS sms, OzPDU_UCP_OT_51_SubmitShortMessage ucp_pdu)
        {
            // XSer is the UDH item, then the DCS item, then any raw "xserappend" tag. A non-empty
            // "xser" tag replaces the whole result.
            string xser = "";
            xser += setUdh(sms);
            xser += setDcs(sms);
            xser += setXSerAppendFromTags(sms);
            string xserOverride = getXSerOverride(sms);
            if (xserOverride != "") xser = xserOverride;
            ucp_pdu.XSer = xser;
        }

        string setUdh(OzPDU_SMS sms)
        {
            string strUdh = sms.UdhHexString;
            if (string.IsNullOrEmpty(strUdh)) return "";
            string udh = strUdh;
            // The length is the hex string's byte count in two uppercase hex digits.
            // "050003A10201" has 12 characters, so 6 bytes, giving "0106050003A10201".
            int len = strUdh.Length / 2;
            return "01" + len.ToString("X2") + udh;
        }

        string setDcs(OzPDU_SMS sms)
        {
            byte dcs = sms.TP_DCS.Bytes[0];
            // Tag 02 with length 01 and the DCS byte in uppercase hex, so DCS 8 gives "020108".
            return "0201" + (dcs & 0xFF).ToString("X2");
        }

        string setXSerAppendFromTags(OzPDU_SMS sms)
        {
            // The tag value is appended as given, so it must already be well-formed TT LL DD hex.
            if (sms.TempTags.ContainsKey("xserappend")) return sms.TempTags["xserappend"] as string;
            return "";
        }

        string getXSerOverride(OzPDU_SMS sms)
        {
            if (sms.TempTags.ContainsKey("xser")) return sms.TempTags["xser"] as string;
            return "";
        }

        void setMcls(OzPDU_SMS sms, OzPDU_UCP_OT_51_SubmitShortMessage ucp_pdu)
        {
            if (sms.TempTags.ContainsKey("mcls")) ucp_pdu.MCLs = sms.TempTags["mcls"] as string; 
        }

        void setPid(OzPDU_SMS sms, OzPDU_UCP_OT_51_SubmitShortMessage ucp_pdu)
        {
            // PID 0 leaves RPID as the constructor set it.
            if (sms.TP_PID.Value == 0) return;
            // Written as four decimal digits, so PID 65 gives "0065". An "rpid" tag then replaces
            // it entirely.
            ucp_pdu.RPID = sms.TP_PID.Value.ToString("D4");
            if(sms.TempTags.ContainsKey("rpid")) ucp_pdu.RPID = sms.TempTags["rpid"] as string;
        }

        void setDeliveryReportRequest(OzPDU_SMS sms, OzPDU_UCP_OT_51_SubmitShortMessage ucp_pdu)
        {
            // Nothing is added unless a report was requested. With
            // OnlyLastPartRequiredDeliveryReport on, only the final segment of a multipart message
            // asks for one.
            if (!sms.DeliveryReportReqested) return;
            if ((ConfUcpClient.OnlyLastPartRequiredDeliveryReport) && (sms.IsMultiPartMsgSegment()) && (!sms.IsLastMultiPartMsgSegment())) return;

            ucp_pdu.NRq = "1";
            ucp_pdu.NT = ConfUcpClient.SMTIdentification;

            // smtid picks the notification address and its code. No address is set when ConvertAdC
            // fails or CustomAdc is empty, and NotificationAddressAlwaysUseEmptyValue blanks NAdC
            // while NPID is still set.
            switch (ConfUcpClient.smtid)
            {
                case OzConf_Ucp_SMTIdentification.ClientAdC:
                    string cltvalue = ConvertAdC(LocalEndPoint);
                    if (cltvalue != "")
                    {
                        ucp_pdu.NAdC = ConfUcpClient.NotificationAddressAlwaysUseEmptyValue ? "" : cltvalue;
                        ucp_pdu.NPID = "0539";
                    }
                    break;

                case OzConf_Ucp_SMTIdentification.CustomAdC:
                    if (ConfUcpClient.CustomAdc != "")
                    {
                        ucp_pdu.NAdC = ConfUcpClient.NotificationAddressAlwaysUseEmptyValue ? "" : ConfUcpClient.CustomAdc;
                        ucp_pdu.NPID = "0539";
                    }
                    break;

                case OzConf_Ucp_SMTIdentification.OAdC:
                    ucp_pdu.NAdC = ConfUcpClient.NotificationAddressAlwaysUseEmptyValue ? "" : ConfUcpClient.Username;
                    ucp_pdu.NPID = "0639";
                    break;

                case OzConf_Ucp_SMTIdentification.Empty: break;              
            }
        }

        void setValidityPeriod(OzPDU_SMS sms, OzPDU_UCP_OT_51_SubmitShortMessage ucp_pdu)
        {
            // The "vp" tag is parsed with DateTime.TryParse, so culture rules apply. An unparsable
            // value leaves VP unset, and a parsed one is written as ddMMyyHHmm.
            if (!sms.TempTags.ContainsKey("vp")) return;
            DateTime vp;
            if (!DateTime.TryParse(sms.TempTags["vp"] as string, out vp)) return;
            try { ucp_pdu.VP = vp.ToString("ddMMyyHHmm"); }
            catch {  }

        }

        void setMultipart(OzPDU_SMS sms, OzPDU_UCP_OT_51_SubmitShortMessage ucp_pdu)
        {
            // MMS "1" is set on every segment except the last, and a single-part message keeps the
            // field as the constructor set it.
            if (!sms.IsMultiPartMsgSegment()) return;
            if (sms.IsLastMultiPartMsgSegment()) return;
            ucp_pdu.MMS = "1";
        }

        #endregion

        #region init error messages

        void initErrorMessages()
        {
            // The table is static and built only once. Later instances find it already filled and
            // return at once.
            if (UcpErrorMessages != null) return;
            
            UcpErrorMessages = new Dictionary<int, string>();
            UcpErrorMessages.Add(UCP_ERR_NoError, "No Error");
            UcpErrorMessages.Add(UCP_ERR_ChecksumError, "Checksum error");
            UcpErrorMessages.Add(UCP_ERR_SyntaxError, "Syntax error");
            UcpErrorMessages.Add(UCP_ERR_OperationNotSupportedBySystem, "Operation not supported by system");
            UcpErrorMessages.Add(UCP_ERR_OperationNotAllowed, "Operation not allowed");
            UcpErrorMessages.Add(UCP_ERR_CallBarringActive, "Call barring active");
            UcpErrorMessages.Add(UCP_ERR_AdCinvalid, "AdC invalid");
            UcpErrorMessages.Add(UCP_ERR_AuthenticationFailure, "Authentication failure");
            UcpErrorMessages.Add(UCP_ERR_LegitimisationCodeForAllCallsFailure, "Legitimisation code for all calls, failure");
            UcpErrorMessages.Add(UCP_ERR_GANotValid, "GA not valid");
            UcpErrorMessages.Add(UCP_ERR_RepetitionNotAllowed, "Repetition not allowed");
            UcpErrorMessages.Add(UCP_ERR_LegitimisationCodeForRepetitionFailure, "Legitimisation code for repetition, failure");
            UcpErrorMessages.Add(UCP_ERR_PriorityCallNotAllowed, "Priority call not allowed");
            UcpErrorMessages.Add(UCP_ERR_LegitimisationCodeForPriorityCallFailure, "Legitimisation code for priority call, failure");
            UcpErrorMessages.Add(UCP_ERR_UrgentMessageNotAllowed, "Urgent message not allowed");
            UcpErrorMessages.Add(UCP_ERR_LegitimisationCodeForUrgentMessageFailure, "Legitimisation code for urgent message, failure");
            UcpErrorMessages.Add(UCP_ERR_ReverseChargingNotAllowed, "Reverse charging not allowed");
            UcpErrorMessages.Add(UCP_ERR_LegitimisationCodeForRevChargingFailure, "Legitimisation code for rev. charging, failure");
            UcpErrorMessages.Add(UCP_ERR_DeferredDeliveryNotAllowed, "Deferred delivery not allowed");
            UcpErrorMessages.Add(UCP_ERR_NewACNotValid, "New AC not valid");
            UcpErrorMessages.Add(UCP_ERR_NewLegitimisationCodeNotValid, "New legitimisation code not valid");
            UcpErrorMessages.Add(UCP_ERR_StandardTextNotValid, "Standard text not valid");
            UcpErrorMessages.Add(UCP_ERR_TimePeriodNotValid, "Time period not valid");
            UcpErrorMessages.Add(UCP_ERR_MessageTypeNotSupportedBySystem, "Message type not supported by system");
            UcpErrorMessages.Add(UCP_ERR_MessageTooLong, "Message too long");
            UcpErrorMessages.Add(UCP_ERR_RequestedStandardTextNotValid, "Requested standard text not valid");
            UcpErrorMessages.Add(UCP_ERR_MessageTypeNotValidForThePagerType, "Message type not valid for the pager type");
            UcpErrorMessages.Add(UCP_ERR_MessageNotFoundInSMSC, "Message not found in SMSC");
            UcpErrorMessages.Add(UCP_ERR_SubscriberHangUp, "Subscriber hang-up");
            UcpErrorMessages.Add(UCP_ERR_FaxGroupNotSupported, "Fax group not supported");
            UcpErrorMessages.Add(UCP_ERR_FaxMessageTypeNotSupported, "Fax message type not supported");
            UcpErrorMessages.Add(UCP_ERR_AddressAlreadyInList60Series, "Address already in list (60 series)");
            UcpErrorMessages.Add(UCP_ERR_AddressNotInList60Series, "Address not in list (60 series)");
            UcpErrorMessages.Add(UCP_ERR_ListFullCannotAddAddressToList60Series, "List full, cannot add address to list (60 series)");
            UcpErrorMessages.Add(UCP_ERR_RPIDAlreadyInUse, "RPID already in use");
            UcpErrorMessages.Add(UCP_ERR_DeliveryInProgress, "Delivery in progress");
            UcpErrorMessages.Add(UCP_ERR_MessageForwarded, "Message forwarded");
        }

        void initReasonMessages()
        {
            // Built once like the error table. Several reason codes share the same text, but the
            // keys differ, so Add never sees a duplicate.
            if (UcpReasonMessages != null) return;
            UcpReasonMessages = new Dictionary<int, string>();
            UcpReasonMessages.Add(UCP_REASON_UnknownSubscriber, "Unknown subscriber");
            UcpReasonMessages.Add(UCP_REASON_ServiceTemporaryNotAvailable1, "Service temporary not available");
            UcpReasonMessages.Add(UCP_REASON_ServiceTemporaryNotAvailable2, "Service temporary not available");
            UcpReasonMessages.Add(UCP_REASON_ServiceTemporaryNotAvailable3, "Service temporary not available");
            UcpReasonMessages.Add(UCP_REASON_ServiceTemporaryNotAvailable4, "Service temporary not available");
            UcpReasonMessages.Add(UCP_REASON_ServiceTemporaryNotAvailable5, "Service temporary not available");
            UcpReasonMessages.Add(UCP_REASON_ServiceTemporaryNotAvailable6, "Service temporary not available");
            UcpReasonMessages.Add(UCP_REASON_ServiceTemporaryNotAvailable7, "Service temporary not available");
            UcpReasonMessages.Add(UCP_REASON_ServiceTemporaryNotAvailable8, "Service temporary not available");
            UcpReasonMessages.Add(UCP_REASON_IllegalErrorCode, "Illegal error code");
            UcpReasonMessages.Add(UCP_REASON_NetworkTimeOut, "Network time-out");
            UcpReasonMessages.Add(UCP_REASON_FacilityNotSupported, "Facility not supported");
            UcpReasonMessages.Add(UCP_REASON_UnknownSubscriber101, "Unknown subscriber");
            UcpReasonMessages.Add(UCP_REASON_FacilityNotProvided, "Facility not provided");
            UcpReasonMessages.Add(UCP_REASON_CallBarred, "Call barred");
            UcpReasonMessages.Add(UCP_REASON_OperationBarred, "Operation barred");
            UcpReasonMessages.Add(UCP_REASON_SCCongestion, "SC congestion");
            UcpReasonMessages.Add(UCP_REASON_FacilityNotSupported106, "Facility not supported");
            UcpReasonMessages.Add(UCP_REASON_AbsentSubscriber, "Absent subscriber");
            UcpReasonMessages.Add(UCP_REASON_DeliveryFail, "Delivery fail");
            UcpReasonMessages.Add(UCP_REASON_ScCongestion, "Sc congestion");
            UcpReasonMessages.Add(UCP_REASON_ProtocolError, "Protocol error");
            UcpReasonMessages.Add(UCP_REASON_MSNotEquipped, "MS not equipped");
            UcpReasonMessages.Add(UCP_REASON_UnknownSC, "Unknown SC");
            UcpReasonMessages.Add(UCP_REASON_SCcongestion, "SC congestion");
            UcpReasonMessages.Add(UCP_REASON_IllegalMS, "Illegal MS");
            UcpReasonMessages.Add(UCP_REASON_MSNotASubscriber, "MS not a subscriber");
            UcpReasonMessages.Add(UCP_REASON_ErrorInMS, "Error in MS");
            UcpReasonMessages.Add(UCP_REASON_SMSLowerLayerNotProvisioned, "SMS lower layer not provisioned");
            UcpReasonMessages.Add(UCP_REASON_SystemFail, "System fail");
            UcpReasonMessages.Add(UCP_REASON_PLMNSystemFailure, "PLMN system failure");
            UcpReasonMessages.Add(UCP_REASON_HLRSystemFailure, "HLR system failure");
            UcpReasonMessages.Add(UCP_REASON_VLRSystemFailure, "VLR system failure");
            UcpReasonMessages.Add(UCP_REASON_PreviousVLRSystemFailure, "Previous VLR system failure");
            UcpReasonMessages.Add(UCP_REASON_ControllingMSCSystemFailure, "Controlling MSC system failure");
            UcpReasonMessages.Add(UCP_REASON_VMSCSystemFailure, "VMSC system failure");
            UcpReasonMessages.Add(UCP_REASON_EIRSystemFailure, "EIR system failure");
            UcpReasonMessages.Add(UCP_REASON_SystemFailure, "System failure");
            UcpReasonMessages.Add(UCP_REASON_UnexpectedDataValue, "Unexpected data value");
            UcpReasonMessages.Add(UCP_REASON_ErrorInAddressServiceCentre, "Error in address service centre");
            UcpReasonMessages.Add(UCP_REASON_InvalidAbsoluteValidityPeriod, "Invalid absolute Validity Period");
            UcpReasonMessages.Add(UCP_REASON_ShortMessageExceedsMaximum, "Short message exceeds maximum");
            UcpReasonMessages.Add(UCP_REASON_UnableToUnpackGSMMessage, "Unable to Unpack GSM message");
            UcpReasonMessages.Add(UCP_REASON_UnableToConvertToIRAALPHABET, "Unable to convert to IRA ALPHABET");
            UcpReasonMessages.Add(UCP_REASON_InvalidValidityPeriodFormat, "Invalid validity period format");
            UcpReasonMessages.Add(UCP_REASON_InvalidDestinationAddress, "Invalid destination address");
            UcpReasonMessages.Add(UCP_REASON_DuplicateMessageSubmit, "Duplicate message submit");
            UcpReasonMessages.Add(UCP_REASON_InvalidMessageTypeIndicator, "Invalid message type indicator");
        }
        #endregion

    }

}
