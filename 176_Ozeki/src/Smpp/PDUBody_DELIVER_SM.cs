/*
 * Converts between an SMPP DELIVER_SM body and the internal SMS PDU model, in both directions. The
 * constructors create the field objects and register them in Fields, and the byte-array
 * constructor then decodes into them. convertFromSMSPDU fills the fields in a fixed sequence from
 * an SMS PDU; for a delivery report it first rewrites the payload as receipt text, so the later
 * user-data encoding picks that text up. convertToSMSPDU picks a plain or delivery-report PDU by
 * inspecting the short message text and maps the fields back. For a report, it then parses the
 * receipt text and an optional receipted-message-id TLV into the report's date, status and
 * reference fields.
 */
using System;
using System.Text;
using Ozeki.Smpp;
namespace Ozeki.Smpp
{
    /// <summary>
    /// Represents the DELIVER_SM PDU body.
    /// </summary>
    public class PDUBody_DELIVER_SM : OzSmpp_PDUMessage
    {
        /// <summary>
        /// These fields and the base-class EsmClass, DataCoding, SmLength and ShortMessage are only
        /// assigned in CreateFields, so they must not be read before it runs.
        /// </summary>
        public OzSmpp_ServiceType ServiceType;

        public OzSmpp_Address SourceAddress;
        public OzSmpp_Address DestAddress;
        public OzSmpp_ProtocolID PID;
        public OzSmpp_PriorityFlag PriorityFlag;
        public OzSmpp_ScheduledDeliveryTime ScheduledDeliveryTime;
        public OzSmpp_ValidityPeriod ValidityPeriod;
        public OzSmpp_RegisteredDelivery RegisteredDelivery;
        public OzSmpp_ReplaceIfPresent ReplaceIfPresent;
        public OzSmpp_DefaultMsgId DefaultMsgId;

        #region Convert SMS PDU => PDUBody

        /// <summary>
        /// Fills this PDU body from an sms pdu.
        /// </summary>
        public void convertFromSMSPDU(OzPDU_SMS pdu)
        {
            // This step must stay first: it replaces TP_UD.PayloadOriginalUnencoded with receipt
            // text, which createSmLengthAndSM later reads through getSMBytes; moved later, the
            // report's original text would be encoded instead.
            createTextForDeliveryReport(pdu);
            createServiceType(pdu);
            createSourceAddress(pdu);
            createDestAddress(pdu);
            createEsmClass(pdu);
            createPID(pdu);
            createPriorityFlag(pdu);
            createScheduledDeliveryTime(pdu);
            createValidityPeriod(pdu);
            createRegisteredDelivery(pdu);
            createReplaceIfPresent(pdu);
            createDataCoding(pdu);
            createDefaultMsgId(pdu);
            // Besides SmLength and ShortMessage, this may append SAR TLVs to Fields, after every
            // mandatory field.
            createSmLengthAndSM(pdu);
            createTLVS(pdu);
        }

        /// <summary>
        /// Several create methods ignore the sms and write fixed values: empty service type,
        /// scheduled delivery time and validity period, priority 0, don't-replace and an unused
        /// default message id.
        /// </summary>
        private void createServiceType(OzPDU_SMS sms)
        {
            ServiceType.Value = "";
        }

        private void createSourceAddress(OzPDU_SMS sms)
        {
            SourceAddress.FromMsgA(sms.TP_OA);
        }

        private void createDestAddress(OzPDU_SMS sms)
        {
            DestAddress.FromMsgA(sms.TP_DA);
        }

        private void createEsmClass(OzPDU_SMS sms)
        {
            SetESMClass(sms);
        }

        /// <summary>
        /// Creates the pid.
        /// </summary>
        private void createPID(OzPDU_SMS sms)
        {
            PID.FromMsgA(sms.TP_PID);
        }

        private void createPriorityFlag(OzPDU_SMS sms)
        {
            PriorityFlag.Value = 0x00;
        }

        private void createScheduledDeliveryTime(OzPDU_SMS sms)
        {
            ScheduledDeliveryTime.Value = "";
        }

        private void createValidityPeriod(OzPDU_SMS sms)
        {
            ValidityPeriod.Value = "";
        }

        private void createRegisteredDelivery(OzPDU_SMS sms)
        {
            // Registered delivery comes from the status-report-request bit of the first octet.
            RegisteredDelivery.FromMsgA(sms.FirstOctet.TP_SRR);
        }

        private void createReplaceIfPresent(OzPDU_SMS sms)
        {
            ReplaceIfPresent.EValue = OzSmpp_ReplaceIfPresent.Name.DontReplace;
        }

        private void createDataCoding(OzPDU_SMS sms)
        {
            SetDCS(sms);
        }

        private void createDefaultMsgId(OzPDU_SMS sms)
        {
            DefaultMsgId.EValue = OzSmpp_DefaultMsgId.Name.Unused;
        }

        private void createSmLengthAndSM(OzPDU_SMS sms)
        {
            SetUD(sms);
        }

        private void createTLVS(OzPDU_SMS sms)
        {
            return;
        }

        /// <summary>
        /// A delivery report only sets the SRI flag and returns, so its Udhi is left untouched; in
        /// every other case Udhi is copied from TP_UDHI, whatever the charset.
        /// </summary>
        private void SetESMClass(OzPDU_SMS sms)
        {
            if (sms is OzPDU_SMS_MO_DELIVERY_REPORT)
            {
                EsmClass.Sri.BoolValue = true;
                return;
            }

            if (sms.TP_DCS.CharSet.Value == OzSMSA_Charset.CharsetType.Binary_8bit || sms.TP_DCS.CharSet.Value == OzSMSA_Charset.CharsetType.GSM_UCS2_16bit)
                EsmClass.Udhi = sms.FirstOctet.TP_UDHI;
            else
                EsmClass.Udhi = sms.FirstOctet.TP_UDHI;
        }

        private void SetDCS(OzPDU_SMS sms)
        {
            // The charset copied here is the same one getSMBytes uses to choose the encoding,
            // which keeps the declared data coding and the short message bytes consistent.
            DataCoding.MessageClass = sms.TP_DCS.MessageClass;
            DataCoding.Charset = sms.TP_DCS.CharSet;
        }

        private void SetUD(OzPDU_SMS sms)
        {
            // Encodes the payload, stores it with its length and then adds the segmentation TLVs;
            // the length is taken from the encoded bytes, not from the SMS user data length.
            byte[] smBytes = getSMBytes(sms);
            bool binary = sms.IsBinaryOrUCS2();
            int submitUdl = 0;
            byte[] submitUd = null;
            getSubmitUD(sms, binary, smBytes, out submitUdl, out submitUd);
            SmLength.Value = (byte)submitUdl;
            ShortMessage.Bytes = submitUd;
            appendTLVforSegmentation(sms, binary);
        }

        private byte[] getSMBytes(OzPDU_SMS sms)
        {
            byte[] bytes = null;
            // The original unencoded text is re-encoded here rather than reusing existing
            // user-data bytes; for delivery reports this is the receipt text built by
            // createTextForDeliveryReport.
            string text = sms.TP_UD.PayloadOriginalUnencoded;
            // UCS2 text is turned into bytes directly. Binary payload is encoded as 8-bit binary.
            // Every other charset is encoded as GSM 7-bit.
            if (sms.TP_DCS.CharSet.Value == OzSMSA_Charset.CharsetType.GSM_UCS2_16bit)
                bytes = CyneTraStrings.StringToByteArray(text);
            else if (sms.TP_DCS.CharSet.Value == OzSMSA_Charset.CharsetType.Binary_8bit)
                bytes = sms.TP_UD.EncodePayLoad(text, OzSMSA_Charset.CharsetType.Binary_8bit);
            else
                bytes = sms.TP_UD.EncodePayLoad(text, OzSMSA_Charset.CharsetType.GSM_7bit);
            return bytes;
        }

        private void appendTLVforSegmentation(OzPDU_SMS sms, bool binary)
        {
            // SAR TLVs are added only when the UDH carries an 8-bit or 16-bit concatenation
            // element. For example, reference 42, part 2 of 3, appends reference 42, sequence 2
            // and total 3 in that order.
            if (IsMultipartSms(sms))
            {
                int messageReference, totalParts, sequenceNumber;
                GetMultipartParams(sms, out messageReference, out totalParts, out sequenceNumber);
                // The reference is narrowed to ushort, which holds both an 8-bit and a 16-bit
                // concatenation reference.
                OzSmpp_PDUFieldTLV_SAR_MessageReferenceNum sarRef = new OzSmpp_PDUFieldTLV_SAR_MessageReferenceNum((ushort)messageReference);
                Fields.Add(sarRef);
                OzSmpp_PDUFieldTLV_SARSegmentSeqNum sarSegmSeq = new OzSmpp_PDUFieldTLV_SARSegmentSeqNum(sequenceNumber);
                Fields.Add(sarSegmSeq);
                OzSmpp_PDUFieldTLV_SAR_Total_Segments sarTotalSegm = new OzSmpp_PDUFieldTLV_SAR_Total_Segments(totalParts);
                Fields.Add(sarTotalSegm);
            }
        }

        private void getSubmitUD(OzPDU_SMS sms, bool binary, byte[] smBytes, out int submitUdl, out byte[] submitUd)
        {
            // Because the length and the bytes come from the same array, SmLength always matches
            // the ShortMessage byte count.
            submitUdl = (byte)smBytes.Length; // note: that is correct! not TP_UD.Length !!!!!
            submitUd = smBytes;
        }

        private bool IsMultipartSms(OzPDU_SMS sms)
        {
            return sms.TP_UD.Udh.HasAttr(typeof(OzUDHE_Concatenated_8_bit))
                || sms.TP_UD.Udh.HasAttr(typeof(OzUDHE_Concatenated_16_bit));
        }

        /// <summary>
        /// When both concatenation elements are present, the 8-bit one wins. Without either, the
        /// defaults are reference 0 and part 1 of 1.
        /// </summary>
        private void GetMultipartParams(OzPDU_SMS sms, out int messageReference, out int totalParts, out int sequenceNumber)
        {
            if (sms.TP_UD.Udh.HasAttr(typeof(OzUDHE_Concatenated_8_bit)))
            {
                messageReference = sms.TP_UD.Udh.GetAttr<OzUDHE_Concatenated_8_bit>().MessageReferenceNumber;
                totalParts = sms.TP_UD.Udh.GetAttr<OzUDHE_Concatenated_8_bit>().TotalNumberOfParts;
                sequenceNumber = sms.TP_UD.Udh.GetAttr<OzUDHE_Concatenated_8_bit>().SequenceNumber;
            }
            else if (sms.TP_UD.Udh.HasAttr(typeof(OzUDHE_Concatenated_16_bit)))
            {
                messageReference = sms.TP_UD.Udh.GetAttr<OzUDHE_Concatenated_16_bit>().MessageReferenceNumber;
                totalParts = sms.TP_UD.Udh.GetAttr<OzUDHE_Concatenated_16_bit>().TotalNumberOfParts;
                sequenceNumber = sms.TP_UD.Udh.GetAttr<OzUDHE_Concatenated_16_bit>().SequenceNumber;
            }
            else
            { // not a multipart sms
                messageReference = 0;
                totalParts = 1;
                sequenceNumber = 1;
            }
        }

        #endregion

        #region Convert PDUBody => SMS PDU

        /// <summary>
        /// Initializes a new instance of the <see cref="PDUBody_DELIVER_SM"/> class.
        /// </summary>
        public PDUBody_DELIVER_SM()
        {
            // CreateFields must come before AddFields, because AddFields registers the instances
            // CreateFields creates.
            CreateFields();
            AddFields();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PDUBody_DELIVER_SM"/> class.
        /// </summary>
        /// <param name='bytes'>
        /// Bytes.
        /// </param>
        public PDUBody_DELIVER_SM(byte[] bytes) : this()
        {
            // Decoding starts at offset 0 of the body bytes; the error message it produces is not
            // kept or reported.
            int index = 0;
            string errorMsg = null;
            Decode(bytes, ref index, ref errorMsg);
        }

        /// <summary>
        /// Recognises receipt text by two alternative key sets; e.g. "id:7 sub:001 dlvrd:001 ..."
        /// matches the first. Matching is case-sensitive, and null or empty text is never a report.
        /// </summary>
        private bool isDeliveryReport(string messageText)
        {
            if (string.IsNullOrEmpty(messageText)) return false;
            if (messageText.Contains("id:") && messageText.Contains("sub:") && messageText.Contains("dlvrd:"))
                return true;
            if (messageText.Contains("id:") && messageText.Contains("submit date:") && messageText.Contains("done date:"))
                return true;
            return false;
        }

        private void parseAsDeliveryReport(OzPDU_SMS_MO_DELIVERY_REPORT pdu)
        {
            // TP_MR first takes the reference from the receipt text; a usable receipted-message-id
            // TLV below overrides it.
            OzSmppDeliveryReport dr = new OzSmppDeliveryReport();
            dr.Parse(ShortMessage.Value);
            pdu.TP_SCTS.Value = dr.SubmitDate;
            pdu.TP_DT.Value = dr.DeliveryDate;
            pdu.TP_ST.Value = dr.DeliveryStatus;
            pdu.TP_MR.StringValue = dr.SubmitReference;
            // try parse SMSC reference as TLV
            if (TLVs == null) return;
            if (TLVs.Tlvs == null) return;
            // Each missing link in the TLV chain returns early, keeping the reference parsed from
            // the text.
            if (!TLVs.Tlvs.ContainsKey(OzSmpp_PDUFieldTlvType.TypeName.ReceiptedMessageId)) return;
            OzSmpp_PDUField id = TLVs.Tlvs[OzSmpp_PDUFieldTlvType.TypeName.ReceiptedMessageId].TlvValue;
            if (id == null) return;
            byte[] bytes = id.Bytes;
            if (bytes == null) return;
            // Values shorter than three bytes are ignored, leaving the text reference in place.
            if (bytes.Length < 3) return;
            try
            {
                string idText = System.Text.Encoding.UTF8.GetString(bytes);
                // Only one trailing NUL is removed; any decoding failure is swallowed and leaves
                // the text reference unchanged.
                if (idText.EndsWith("\0")) // some makes seems to add a TERMINATOR NULL octet at the end 
                {
                    idText = idText.Substring(0, idText.Length - 1); // remove 
                }
                // Updates both the PDU reference and the parsed report, so they agree.
                pdu.TP_MR.StringValue = dr.SubmitReference = idText;
            }
            catch { }

        }
        #region SMS PDU => PDU body

        private void createTextForDeliveryReport(OzPDU_SMS pdu)
        {
            // Only delivery reports are rewritten; any other PDU keeps its payload and
            // IsDeliveryReport is not set here.
            if (!(pdu is OzPDU_SMS_MO_DELIVERY_REPORT)) return;
            IsDeliveryReport = true;
            OzPDU_SMS_MO_DELIVERY_REPORT dr = pdu as OzPDU_SMS_MO_DELIVERY_REPORT;
            StringBuilder s = new StringBuilder();
            appendId(s, dr);
            appendSub(s, dr);
            appendDlvrd(s, dr);
            appendSubmitDate(s, dr);
            appendDoneDate(s, dr);
            appendStat(s, dr);
            appendErr(s, dr);
            // The result has the form "id:X sub:001 dlvrd:001 submit date:yyMMddHHmm done
            // date:yyMMddHHmm stat:DELIVRD err:000 text:...", with each field but the last
            // followed by a space.
            appendText(s, dr);
            pdu.TP_UD.PayloadOriginalUnencoded = s.ToString();
        }

        private void appendId(StringBuilder s, OzPDU_SMS_MO_DELIVERY_REPORT dr)
        {
            string uuid = dr.TP_MR.StringValue;
            // Falls back to the numeric form of the report ID when TP_MR has no string value.
            string refNum = string.IsNullOrEmpty(uuid) ? OzP_Smpp.ToIntID(dr.ID) : uuid;
            s.Append("id:" + refNum + " ");
        }

        private void appendSub(StringBuilder s, OzPDU_SMS_MO_DELIVERY_REPORT dr)
        {
            s.Append("sub:001 ");
        }

        private void appendDlvrd(StringBuilder s, OzPDU_SMS_MO_DELIVERY_REPORT dr)
        {
            // Only the Delivered status counts as delivered, and every other status gives 000.
            if (dr.TP_ST.Value == OzDeliveryReport.DeliveryStatusType.Delivered)
                s.Append("dlvrd:001 "); // delivered
            else
                s.Append("dlvrd:000 "); // not delivered
        }

        private void appendSubmitDate(StringBuilder s, OzPDU_SMS_MO_DELIVERY_REPORT dr)
        {
            s.Append("submit date:");
            // The two-digit year and minute precision drop the century and seconds from the
            // timestamps.
            string submitDate = dr.TP_SCTS.Value.ToString("yyMMddHHmm");
            s.Append(submitDate + " ");
        }

        private void appendDoneDate(StringBuilder s, OzPDU_SMS_MO_DELIVERY_REPORT dr)
        {
            s.Append("done date:");
            string doneDate = dr.TP_DT.Value.ToString("yyMMddHHmm");
            s.Append(doneDate + " ");
        }

        private void appendStat(StringBuilder s, OzPDU_SMS_MO_DELIVERY_REPORT dr)
        {
            s.Append("stat:");
            // Delivered maps to DELIVRD and Unknown to UNKNOWN; every other status is written as
            // REJECTD.
            if (dr.TP_ST.Value == OzDeliveryReport.DeliveryStatusType.Delivered)
            {
                s.Append("DELIVRD ");
            }
            else if (dr.TP_ST.Value == OzDeliveryReport.DeliveryStatusType.Unknown)
            {
                s.Append("UNKNOWN ");
            }
            else
            {
                s.Append("REJECTD "); ;
            }
        }

        private void appendErr(StringBuilder s, OzPDU_SMS_MO_DELIVERY_REPORT dr)
        {
            // The error code follows the same rule as dlvrd: 000 only for Delivered, 008 for every
            // other status, Unknown included.
            if (dr.TP_ST.Value == OzDeliveryReport.DeliveryStatusType.Delivered)
            {
                s.Append("err:000 ");
            }
            else
            {
                s.Append("err:008 ");
            }
        }

        private void appendText(StringBuilder s, OzPDU_SMS_MO_DELIVERY_REPORT dr)
        {
            s.Append("text:");
            // The text field comes last and gets no trailing space; its content is the report's
            // original payload passed through GetFront with 160 and true.
            string text = CyneTraStrings.GetFront(dr.TP_UD.PayloadOriginalUnencoded, 160, true);
            s.Append(text);
        }
        #endregion

        #region PDU body => SMS PDU

        public OzPDU_SMS convertToSMSPDU()
        {
            OzPDU_SMS pdu = null;
            // The PDU type is chosen from the message text alone, not from the esm class SRI flag.
            if (isDeliveryReport(ShortMessage.Value))
                pdu = new OzPDU_SMS_MO_DELIVERY_REPORT();
            else
                pdu = new OzPDU_SMS();
            pdu.AddAttr<OzSmpp_ServiceType>(ServiceType);
            pdu.TP_OA = convertTo_TP_OA();
            pdu.TP_DA = convertTo_TP_DA();
            pdu.TP_PID = PID.ToMsgA() as OzSMSA_TP_PID;
            // TP_VP is set only when a validity period string is present; otherwise the new PDU
            // keeps its own value.
            if (!string.IsNullOrEmpty(ValidityPeriod.Value))
                pdu.TP_VP = ValidityPeriod.ToMsgA() as OzSMSA_TP_VP;
            pdu.TP_DCS = DataCoding.ToMsgA() as OzSMSA_TP_DCS;
            pdu.AddAttr<OzSmpp_EsmClass>(EsmClass);
            pdu.AddAttr<OzSmpp_PriorityFlag>(PriorityFlag);
            pdu.AddAttr<OzSmpp_ScheduledDeliveryTime>(ScheduledDeliveryTime);
            // Registered delivery is attached in its converted form, while the other SMPP fields
            // are attached as they are.
            pdu.AddAttr(RegisteredDelivery.ToMsgA());
            pdu.AddAttr<OzSmpp_ReplaceIfPresent>(ReplaceIfPresent);
            pdu.AddAttr<OzSmpp_DefaultMsgId>(DefaultMsgId);
            pdu.AddAttr<OzSmpp_ShortMessage>(ShortMessage);
            pdu.TP_UDL = SmLength.ToMsgA() as OzSMSA_TP_UDL;
            pdu.TP_UD = convertTo_TP_UD();
            // The report fields are parsed after TP_UD is set, so the values from the receipt text
            // and TLV are applied last.
            if (pdu is OzPDU_SMS_MO_DELIVERY_REPORT)
                parseAsDeliveryReport(pdu as OzPDU_SMS_MO_DELIVERY_REPORT);
            return pdu;
        }

        private OzSMSA_TP_OA convertTo_TP_OA()
        {
            // TON and NPI are converted through their own ToMsgA; the address string is copied as
            // it is.
            return new OzSMSA_TP_OA()
            {
                TON = (OzSMSA_TON)SourceAddress.TON.ToMsgA(),
                NPI = (OzSMSA_NPI)SourceAddress.NPI.ToMsgA(),
                Address = SourceAddress.Address.Value
            };
        }

        private OzSMSA_TP_DA convertTo_TP_DA()
        {
            return new OzSMSA_TP_DA()
            {
                TON = (OzSMSA_TON)DestAddress.TON.ToMsgA(),
                NPI = (OzSMSA_NPI)DestAddress.NPI.ToMsgA(),
                Address = DestAddress.Address.Value
            };
        }
        #endregion
        #endregion

        /// <summary>
        /// Each call creates new instances, so a second call would leave Fields holding the earlier
        /// objects.
        /// </summary>
        public override void CreateFields()
        {
            ServiceType = new OzSmpp_ServiceType();
            SourceAddress = new OzSmpp_Address(OzSmpp_Address.SmppAddressType.Source);
            DestAddress = new OzSmpp_Address(OzSmpp_Address.SmppAddressType.Destination);
            EsmClass = new OzSmpp_EsmClass();
            PID = new OzSmpp_ProtocolID();
            PriorityFlag = new OzSmpp_PriorityFlag();
            ScheduledDeliveryTime = new OzSmpp_ScheduledDeliveryTime();
            ValidityPeriod = new OzSmpp_ValidityPeriod();
            RegisteredDelivery = new OzSmpp_RegisteredDelivery();
            ReplaceIfPresent = new OzSmpp_ReplaceIfPresent();
            DataCoding = new OzSmpp_DataCoding();
            DefaultMsgId = new OzSmpp_DefaultMsgId();
            SmLength = new OzSmpp_SmLength();
            ShortMessage = new OzSmpp_ShortMessage();
        }

        public override void AddFields()
        {
            // Fields are listed in the SMPP DELIVER_SM mandatory parameter order, from
            // service_type through short_message.
            Fields.Add(ServiceType);
            Fields.Add(SourceAddress);
            Fields.Add(DestAddress);
            Fields.Add(EsmClass);
            Fields.Add(PID);
            Fields.Add(PriorityFlag);
            Fields.Add(ScheduledDeliveryTime);
            Fields.Add(ValidityPeriod);
            Fields.Add(RegisteredDelivery);
            Fields.Add(ReplaceIfPresent);
            Fields.Add(DataCoding);
            Fields.Add(DefaultMsgId);
            Fields.Add(SmLength);
            Fields.Add(ShortMessage);
        }
    }
}
