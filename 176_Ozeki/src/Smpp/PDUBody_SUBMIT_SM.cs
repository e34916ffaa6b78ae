/*
 * Represents an SMPP submit_sm body and converts between it and the internal SMS PDU.
 * CreateFromSMSPDU fills the fields for sending from an SMS and the client configuration, setting
 * the delivery report request, addresses, esm_class, protocol id, data coding and finally the user
 * data. The user data header goes either inside short_message or into SAR TLVs. convertToSMSPDU
 * works the other way for a decoded submit_sm received by a server. Fields are added in submit_sm
 * order, which the inherited decoding walks, and any TLVs are appended after them.
 */
using System.Collections.Generic;

namespace Ozeki.Smpp
{
    public class PDUBody_SUBMIT_SM : OzSmpp_PDUMessage
    {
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
        /// <summary>
        /// Hex text of a whole body carried in the SMS temp tags. When it is set, Encode sends it
        /// as given instead of the fields.
        /// </summary>
        private string preservedPDU;

        public override byte[] Encode()
        {
            if (!string.IsNullOrEmpty(preservedPDU))
            {
                // Preserved PDU from external event, when client is used as gateway
                return CyneTraStrings.FromHexStringToBytes(preservedPDU);
            }
            return base.Encode();
        }

        public override bool Decode(byte[] bytes, ref string errorMessage)
        {
            return base.Decode(bytes, ref errorMessage);
        }

        /// <summary>
        /// With OverrideESM, the configured byte replaces the whole esm_class. Otherwise only the
        /// reply path, SRR and UDHI parts are set, each either copied from the SMS first octet or
        /// cleared, depending on the configuration.
        /// </summary>
        private void SetESMClass(OzPDU_SMS sms, OzConf_P_SmppClient ConfigClient)
        {
            if (ConfigClient.ESM.OverrideESM == true)
            {
                this.EsmClass.Value = ConfigClient.ESM.ESM;
            }
            else
            {   //--- Reply path
                if (ConfigClient.ESM.IncludeRP)
                {
                    this.EsmClass.ReplyPath = sms.FirstOctet.TP_RP;
                }
                else
                {
                    this.EsmClass.ReplyPath.Value = OzSMSA_TP_RP.PathType.NotPresent;
                }

                //--- SRR
                if (ConfigClient.ESM.IncludeSRR)
                {
                    this.EsmClass.Srr = sms.FirstOctet.TP_SRR;
                }
                else
                {
                    this.EsmClass.Srr.Value = OzSMSA_TP_SRR.SRRType.SRR_NotRequested;
                }

                //--- UDHI
                if (putUdhInUd(ConfigClient, sms))
                {
                    // UDHI is copied only when the header travels inside the short message. When
                    // the header goes by TLV, UDHI keeps the value the field was created with.
                    this.EsmClass.Udhi = sms.FirstOctet.TP_UDHI;
                }
            }
        }

        /// <summary>
        /// When the header is not put inside the short message, concatenation info from the SMS
        /// header is sent as sar_msg_ref_num, sar_segment_seqnum and sar_total_segments TLVs.
        /// Single-part messages get none of these.
        /// </summary>
        private void appendTLVforSegmentation(OzConf_P_SmppClient ConfigClient, OzPDU_SMS sms)
        {
            if (putUdhInUd(ConfigClient, sms))
            {
                return;
            }
            if (!isMultipartSms(sms))
            {
                return;
            }
            int messageReference;
            int totalParts;
            int sequenceNumber;
            getMultipartParams(sms, out messageReference, out totalParts, out sequenceNumber);
            // A 16-bit concatenation reference fits this ushort cast unchanged.
            var msgRefNum = new OzSmpp_PDUFieldTLV_SAR_MessageReferenceNum((ushort)messageReference);
            Fields.Add(msgRefNum);
            var sarSegSeqNum = new OzSmpp_PDUFieldTLV_SARSegmentSeqNum(sequenceNumber);
            Fields.Add(sarSegSeqNum);
            var sarTotSeg = new OzSmpp_PDUFieldTLV_SAR_Total_Segments(totalParts);
            Fields.Add(sarTotSeg);
        }

        /// <summary>
        /// With UseTLVforUD, the user data goes into a message_payload TLV, and short_message is
        /// left empty with length 0. Otherwise the bytes fill short_message, and sm_length is set
        /// to their count.
        /// </summary>
        private void SetUD(OzPDU_SMS sms, OzConf_P_SmppClient ConfigClient)
        {
            var smBytes = getSMBytes(ConfigClient, sms);
            int submitUdl;
            byte[] submitUd;
            getSubmitUD(ConfigClient, sms, smBytes, out submitUdl, out submitUd);

            //------------ Set UDL and UD
            if (ConfigClient.UD.UseTLVforUD == true)
            {
                SmLength.Value = 0;
                ShortMessage.Bytes = new byte[] { };
                var tlvMsgPayload = new OzSmpp_PDUFieldTLV_MessagePayLoad(submitUd);
                Fields.Add(tlvMsgPayload);
            }
            else
            {
                SmLength.Value = (byte)submitUdl;
                ShortMessage.Bytes = submitUd;
            }

            // Called last, so the SAR TLVs are appended to Fields after any message_payload TLV.
            appendTLVforSegmentation(ConfigClient, sms);
        }

        /// <summary>
        /// GSM 7-bit text is packed only when UseGSM7BitPacked is set, and UCS-2 text is converted
        /// before byte conversion. Any other charset returns directly from EncodePayLoad as
        /// ISO-8859-1.
        /// </summary>
        private byte[] getSMBytes(OzConf_P_SmppClient ConfigClient, OzPDU_SMS sms)
        {
            var shortMessage = sms.TP_UD.PayloadOriginalUnencoded;
            switch (sms.TP_DCS.CharSet.Value)
            {
                case OzSMSA_Charset.CharsetType.GSM_7bit:
                    if (ConfigClient.UD.UseGSM7BitPacked)
                    {
                        shortMessage = OzSMSA_TP_UD.encode7Bit(shortMessage);
                    }
                    break;
                case OzSMSA_Charset.CharsetType.GSM_UCS2_16bit:
                    shortMessage = CyneTraStrings.String2Ucs2(shortMessage);
                    break;
                default:
                    return sms.TP_UD.EncodePayLoad(shortMessage, OzSMSA_Charset.CharsetType.ISO_8859_1);
            }
            return CyneTraStrings.StringToByteArray(shortMessage);
        }

        /// <summary>
        /// Tries the packed GSM 7-bit case first. Otherwise the length and bytes are either the
        /// message alone or the SMS header bytes followed by the message, when the header goes
        /// inside the user data.
        /// </summary>
        private void getSubmitUD(OzConf_P_SmppClient ConfigClient, OzPDU_SMS sms, byte[] smBytes, out int submitUdl, out byte[] submitUd)
        {
            if (getSubmitUDGsm7Packed(ConfigClient, sms, smBytes, out submitUdl, out submitUd))
            {
                return;
            }

            if (!putUdhInUd(ConfigClient, sms))
            {
                submitUdl = (byte)smBytes.Length;
                submitUd = smBytes;
                return;
            }

            // Contains UDH_Content_Text
            submitUdl = (byte)(sms.TP_UD.Udh.Bytes.Length + smBytes.Length);
            // Example: a 6-byte header and 153 message bytes give 159 bytes of user data, with the
            // header first.
            submitUd = CyneTraStrings.ConcatByteArrays(new List<byte[]>() { sms.TP_UD.Udh.Bytes, smBytes });
        }

        /// <summary>
        /// Returns false with empty outputs when packing is off, leaving the choice to getSubmitUD.
        /// </summary>
        private bool getSubmitUDGsm7Packed(OzConf_P_SmppClient ConfigClient, OzPDU_SMS sms, byte[] smBytes, out int submitUdl, out byte[] submitUd)
        {
            submitUdl = 0;
            submitUd = new byte[] { };
            if (!ConfigClient.UD.UseGSM7BitPacked)
            {
                return false;
            }
            if (putUdhInUd(ConfigClient, sms))
            {
                submitUdl = (byte)(sms.TP_UD.Udh.Bytes.Length + smBytes.Length);
                submitUd = CyneTraStrings.ConcatByteArrays(new List<byte[]>() { sms.TP_UD.Udh.Bytes, smBytes });
                return true;
            }
            submitUdl = smBytes.Length;
            submitUd = smBytes;
            return true;
        }

        /// <summary>
        /// With both TLV flags on, every header goes by TLV. With one flag on, only that kind of
        /// message uses TLVs, and binary and UCS-2 share the binary flag. Example: with only
        /// UseTLVforUDHBin set, a UCS-2 message gives false and a GSM 7-bit text gives true.
        /// </summary>
        private bool putUdhInUd(OzConf_P_SmppClient ConfigClient, OzPDU_SMS sms)
        {
            var isBinaryOrUCS2SMS = sms.IsBinaryOrUCS2();
            if (ConfigClient.UD.UseTLVforUDHBin && ConfigClient.UD.UseTLVforUDHText)
            {
                return false;
            }
            if (ConfigClient.UD.UseTLVforUDHBin && isBinaryOrUCS2SMS)
            {
                return false;
            }
            if (ConfigClient.UD.UseTLVforUDHText && !isBinaryOrUCS2SMS)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies the reply path, UDHI and SRR parts of esm_class into the SMS first octet and
        /// marks the header present from UDHI. The whole esm_class is also kept as an attribute.
        /// </summary>
        private void parseESM(OzPDU_SMS ret)
        {
            ret.FirstOctet.TP_RP = this.EsmClass.ReplyPath;
            ret.FirstOctet.TP_UDHI = this.EsmClass.Udhi;
            ret.FirstOctet.TP_SRR = this.EsmClass.Srr;

            ret.TP_UD.Udh.Presence = this.EsmClass.Udhi;

            ret.AddAttr<OzSmpp_EsmClass>(this.EsmClass);
        }

        /// <summary>
        /// Builds an SMS PDU from a decoded body, attaching submit_sm fields that have no SMS
        /// counterpart as attributes. A true RegisteredDelivery also sets DeliveryReportReqested.
        /// </summary>
        public OzPDU_SMS convertToSMSPDU(OzConf_P_SMPPServer config)
        {
            var ret = new OzPDU_SMS();
            ret.AddAttr(this.ServiceType);

            var sourceAddress = this.SourceAddress.ToMsgA<OzSMSA_TP_OA>();
            ret.TP_OA = sourceAddress;
            var destAddr = this.DestAddress.ToMsgA<OzSMSA_TP_DA>();
            ret.TP_DA = destAddr;
            parseESM(ret);

            ret.TP_PID = this.PID.ToMsgA() as OzSMSA_TP_PID;
            ret.AddAttr(this.PriorityFlag);
            ret.AddAttr(this.ScheduledDeliveryTime);
            ret.AddAttr(this.ValidityPeriod.ToMsgA());
            ret.AddAttr(this.RegisteredDelivery.ToMsgA());
            if (this.RegisteredDelivery.BoolValue == true)
            {
                ret.DeliveryReportReqested = true;
            }

            ret.AddAttr(this.ReplaceIfPresent);
            ret.TP_DCS.MessageClass = this.DataCoding.MessageClass;
            ret.TP_DCS.CharSet = this.DataCoding.Charset;
            ret.TP_UD = convertTo_TP_UD();
            ret.AddAttr(this.DataCoding);
            ret.AddAttr(this.DefaultMsgId);
            ret.AddAttr(this.SmLength);
            ret.AddAttr(this.ShortMessage);

            return ret;
        }

        /// <summary>
        /// The order matters: setDeliveryReportRequest writes the configured request into the SMS's
        /// TP_SRR before SetESMClass may copy it into esm_class. SetUD runs last because it appends
        /// TLVs after the fixed fields.
        /// </summary>
        public void CreateFromSMSPDU(OzPDU_SMS sms, OzConf_P_SmppClient ConfigClient)
        {
            // Both tags are needed. PduPreserve alone leaves preservedPDU empty, and the fields
            // are encoded normally.
            if (sms.TempTags.ContainsKey("PduPreserve") && sms.TempTags.ContainsKey("PduTag_SMPP_PDUBody_SubmitSM"))
            {
                preservedPDU = sms.TempTags["PduTag_SMPP_PDUBody_SubmitSM"].ToString();
            }

            setDeliveryReportRequest(sms, ConfigClient);

            this.ServiceType.Value = ""; // default service type

            setSenderAddress(sms, ConfigClient);
            DestAddress.FromMsgA(sms.TP_DA);

            SetESMClass(sms, ConfigClient);

            // Protocol ID;
            PID.FromMsgA(sms.TP_PID);
            PriorityFlag.Value = ConfigClient.PriorityFlag.PriorityFlag.Value;
            ScheduledDeliveryTime.Value = "";
            ValidityPeriod.Value = "";
            ReplaceIfPresent.EValue = OzSmpp_ReplaceIfPresent.Name.DontReplace;
            setDCS(sms, ConfigClient);

            DefaultMsgId.EValue = OzSmpp_DefaultMsgId.Name.Unused;

            SetUD(sms, ConfigClient);
        }

        /// <summary>
        /// Overwrites TP_SRR on the caller's SMS with the configured request, whatever the SMS
        /// asked for, then derives registered_delivery from it.
        /// </summary>
        private void setDeliveryReportRequest(OzPDU_SMS sms, OzConf_P_SmppClient ConfigClient)
        {
            sms.FirstOctet.TP_SRR.BoolValue = ConfigClient.DeliveryReportRequest;   // <- this based on config
            this.RegisteredDelivery.FromMsgA(sms.FirstOctet.TP_SRR);
        }

        /// <summary>
        /// Uses the SMS originator when it has one, otherwise the configured phone number. With the
        /// configured TON/NPI policy, those values replace the address's own. Any other policy
        /// leaves SourceAddress unset.
        /// </summary>
        private void setSenderAddress(OzPDU_SMS smsPdu, OzConf_P_SmppClient ConfigClient)
        {
            var SenderAddress = new OzSMSA_Address(ConfigClient.PhoneNumber);
            if (smsPdu.TP_OA.Address != null && smsPdu.TP_OA.Address.Length > 0)
                SenderAddress = smsPdu.TP_OA;
            switch (ConfigClient.SenderAddressPolicy)
            {
                case OzConf_P_SmppClient.SenderAddressPolicyOption.DetermineTONNPIAutomatically:
                    SourceAddress.FromMsgA(SenderAddress);
                    break;
                case OzConf_P_SmppClient.SenderAddressPolicyOption.UseConfiguredTONNPI:
                    SenderAddress.TON.EValue = ConfigClient.SenderTon;
                    SenderAddress.NPI.EValue = ConfigClient.SenderNpi;
                    SourceAddress.FromMsgA(SenderAddress);
                    break;
            }
        }

        /// <summary>
        /// The override writes the whole data coding byte. Otherwise message class and charset come
        /// from the SMS DCS.
        /// </summary>
        private void setDCS(OzPDU_SMS sms, OzConf_P_SmppClient ConfigClient)
        {
            if (ConfigClient.DCS.UseDCSOverride)
            {
                DataCoding.Value = ConfigClient.DCS.DCS;
                return;
            }
            DataCoding.MessageClass = sms.TP_DCS.MessageClass;
            DataCoding.Charset = sms.TP_DCS.CharSet;
        }

        private bool isMultipartSms(OzPDU_SMS sms)
        {
            if (sms.TP_UD.Udh.HasAttr(typeof(OzUDHE_Concatenated_8_bit)))
            {
                return true;
            }
            if (sms.TP_UD.Udh.HasAttr(typeof(OzUDHE_Concatenated_16_bit)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks the 8-bit element before the 16-bit one. Without either, it reports reference 0
        /// as part 1 of 1.
        /// </summary>
        private void getMultipartParams(OzPDU_SMS sms, out int messageReference, out int totalParts, out int sequenceNumber)
        {
            if (sms.TP_UD.Udh.HasAttr(typeof(OzUDHE_Concatenated_8_bit)))
            {
                messageReference = sms.TP_UD.Udh.GetAttr<OzUDHE_Concatenated_8_bit>().MessageReferenceNumber;
                totalParts = sms.TP_UD.Udh.GetAttr<OzUDHE_Concatenated_8_bit>().TotalNumberOfParts;
                sequenceNumber = sms.TP_UD.Udh.GetAttr<OzUDHE_Concatenated_8_bit>().SequenceNumber;
                return;
            }
            if (sms.TP_UD.Udh.HasAttr(typeof(OzUDHE_Concatenated_16_bit)))
            {
                messageReference = sms.TP_UD.Udh.GetAttr<OzUDHE_Concatenated_16_bit>().MessageReferenceNumber;
                totalParts = sms.TP_UD.Udh.GetAttr<OzUDHE_Concatenated_16_bit>().TotalNumberOfParts;
                sequenceNumber = sms.TP_UD.Udh.GetAttr<OzUDHE_Concatenated_16_bit>().SequenceNumber;
                return;
            }

            messageReference = 0;
            totalParts = 1;
            sequenceNumber = 1;
        }

        /// <summary>
        /// Creates the fields and adds them in submit_sm order, which DecodeClassicFields relies
        /// on, with sm_length before short_message.
        /// </summary>
        public PDUBody_SUBMIT_SM()
        {
            CreateFields();
            AddFields();
        }

        public PDUBody_SUBMIT_SM(byte[] bodyBytes)
            : base(bodyBytes)
        {
        }

        public override void CreateFields()
        {
            ServiceType = new OzSmpp_ServiceType();
            SourceAddress = new OzSmpp_Address();
            DestAddress = new OzSmpp_Address();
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
