using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// An SMS: addresses, text or data, charset and the PDUs it travels in. Encode cuts it into
    /// SMS PDUs (a concatenation header on each part of a long message, GSM 7-bit or UCS-2 as the
    /// charset policy allows); a received one holds its PDUs and is joined from them.
    /// </summary>
    [DataContract(Name = "OzSMSMessage", Namespace = "Ozeki")]
    [OzA_NiceTypeName("SMS message", ShortName = "SMS")]
    [OzA_Icon("OzSMSMessage.svg", Mini16x16 = "OzSMSMessageMini.svg")]
    public class OzSMSMessage : OzContent
    {
        /// <summary>Septets of one GSM 7-bit SMS, and of one part of a long one (7 go to the header).</summary>
        public const int MaxSeptets = 160, MaxSeptetsPerPart = 153;
        /// <summary>UCS-2 characters of one SMS, and of one part of a long one.</summary>
        public const int MaxUcs2Chars = 70, MaxUcs2CharsPerPart = 67;
        /// <summary>Octets of one 8-bit SMS, and of one part of a long one.</summary>
        public const int MaxOctets = 140, MaxOctetsPerPart = 134;

        public virtual OzSMSMessageType.Name SMSMessageType
        {
            get { return OzSMSMessageType.Name.SMS_TEXT; }
        }

        [DataMember] public virtual string To { get; set; }
        [DataMember] public virtual string From { get; set; }

        /// <summary>
        /// The content as the SMS carries it (the encoded text, or binary data one character a byte).
        /// </summary>
        [DataMember] public string MessageData { get; set; }

        [DataMember] public DateTime SentTime { get; set; }

        /// <summary>The charset asked for; Encode may choose UCS-2 instead (see CharsetPolicy).</summary>
        [DataMember] public virtual OzSMSA_Charset.CharsetType Charset { get; set; }

        [DataMember] public OzSMSCharsetEncodingPolicy.Name CharsetPolicy { get; set; }

        [DataMember] public virtual OzSMSA_MessageClass.MessageClassType MessageClass { get; set; }

        [DataMember] public virtual bool DeliveryReportRequest { get; set; }

        [DataMember] public virtual int MessageCount { get; set; }

        /// <summary>Header elements of the message (application port, indications ...).</summary>
        public List<OzUDHE> UdhElements { get; set; }

        /// <summary>The PDUs of the message with their transfer references.</summary>
        public OzSMSPDUList PDUs { get; private set; }

        public OzSMSMessage()
        {
            Charset = OzSMSA_Charset.CharsetType.Binary_8bit;
            CharsetPolicy = OzSMSCharsetEncodingPolicy.Name.BestMatch;
            MessageClass = OzSMSA_MessageClass.MessageClassType.NotPresent;
            SentTime = OzDateTime.Now;
            UdhElements = new List<OzUDHE>();
        }

        public void PDUsCreate()
        {
            PDUs = new OzSMSPDUList();
        }

        /// <summary>True when the message is a part of a concatenated (long) SMS.</summary>
        public bool IsMultiPart()
        {
            return PDUs != null && PDUs.Keys.Any(p => p.IsMultiPartMsgSegment());
        }

        /// <summary>
        /// Names the long SMS a part belongs to: sender, recipient, concatenation reference and
        /// number of parts, which all parts of one message share.
        /// </summary>
        public string GetMultipartReferenceString()
        {
            OzPDU_SMS pdu = PDUs == null ? null : PDUs.Keys.FirstOrDefault();
            if (pdu == null) return From + "|" + To;
            return From + "|" + To + "|" + pdu.SAR_MessageReferenceNumber() + "|" + pdu.SAR_TotalNumberOfParts();
        }

        /// <summary>Encodes the content into MessageData; the base keeps MessageData as it is.</summary>
        public virtual string EncodeMessageData()
        {
            return MessageData;
        }

        public virtual string DecodeMessageData(string messageData)
        {
            return messageData;
        }

        /// <summary>The content as text for people.</summary>
        protected virtual string ConvertToMessageText()
        {
            return MessageText ?? MessageData;
        }

        /// <summary>Adds the header elements the content needs (ports, indications) to UdhElements.</summary>
        protected virtual void SetUdh()
        {
        }

        /// <summary>The PDU one part travels in.</summary>
        protected virtual OzPDU_SMS CreatePDU()
        {
            return new OzPDU_SMS_MO_SUBMIT();
        }

        public override void FromTags(Dictionary<string, string> tags)
        {
            TempTags = tags;
        }

        /// <summary>
        /// Chooses the charset a text goes in: with GSM 7-bit asked for, "Best match" keeps it only
        /// when every character has an exact GSM code, "Transformable" also when characters can
        /// be replaced by near ones, "Enforce" always; otherwise the text goes in UCS-2.
        /// </summary>
        public static OzSMSA_Charset.CharsetType ChooseCharset(string text, OzSMSA_Charset.CharsetType preferred, OzSMSCharsetEncodingPolicy.Name policy)
        {
            if (preferred != OzSMSA_Charset.CharsetType.GSM_7bit) return preferred;
            if (policy == OzSMSCharsetEncodingPolicy.Name.Enforce) return preferred;
            OzSMSCharset.EncodingResultType result;
            OzSMSCharset_GSM7bit.Instance.Encode(text ?? "", out result);
            if (result == OzSMSCharset.EncodingResultType.ENCODING_RESULT_ALLACCEPTED) return preferred;
            if (result == OzSMSCharset.EncodingResultType.ENCODING_RESULT_ALLACCEPTEDWITHTRANSFORMATIONS &&
                policy == OzSMSCharsetEncodingPolicy.Name.Transformable) return preferred;
            return OzSMSA_Charset.CharsetType.GSM_UCS2_16bit;
        }

        /// <summary>
        /// Cuts a text into the parts of a long SMS: 160 septets (an escaped GSM character counts
        /// two) or 70 UCS-2 characters or 140 octets fit one SMS; when it is longer, each part holds
        /// 153 septets, 67 characters or 134 octets. A character is never split between parts.
        /// </summary>
        public static List<string> SplitText(string text, OzSMSA_Charset.CharsetType charset, bool segmentable)
        {
            text = text ?? "";
            int single, perPart;
            Func<string, int> size;
            if (charset == OzSMSA_Charset.CharsetType.GSM_7bit)
            {
                single = MaxSeptets; perPart = MaxSeptetsPerPart;
                size = s => OzSMSCharset_GSM7bit.Instance.Encode(s).Length;
            }
            else if (charset == OzSMSA_Charset.CharsetType.GSM_UCS2_16bit)
            {
                single = MaxUcs2Chars; perPart = MaxUcs2CharsPerPart;
                size = s => s.Length;
            }
            else
            {
                single = MaxOctets; perPart = MaxOctetsPerPart;
                size = s => s.Length;
            }
            var parts = new List<string>();
            if (!segmentable || size(text) <= single)
            {
                parts.Add(text);
                return parts;
            }
            int start = 0, used = 0;
            for (int i = 0; i < text.Length; )
            {
                int len = char.IsHighSurrogate(text[i]) && i + 1 < text.Length ? 2 : 1;
                int n = size(text.Substring(i, len));
                if (used + n > perPart)
                {
                    parts.Add(text.Substring(start, i - start));
                    start = i; used = 0;
                }
                used += n; i += len;
            }
            parts.Add(text.Substring(start));
            return parts;
        }

        /// <summary>
        /// Encodes the message into SMS PDUs. A text is cut into parts when segmentable (see
        /// SplitText), each part with an 8-bit concatenation header (one reference, the number of
        /// parts, its own number).
        /// </summary>
        public virtual OzSMSPDUList Encode(OzConf_P_SAR conf, bool segmentable)
        {
            bool binary = Charset == OzSMSA_Charset.CharsetType.Binary_8bit;
            string content = binary ? (EncodeMessageData() ?? "") : (MessageText ?? MessageData ?? "");
            OzSMSA_Charset.CharsetType charset = binary ? Charset : ChooseCharset(content, Charset, CharsetPolicy);

            UdhElements = new List<OzUDHE>();
            SetUdh();

            List<string> parts = SplitText(content, charset, segmentable);
            byte reference = (byte)OzRandomProvider.Instance.GetNext(0, 256);
            var list = new OzSMSPDUList();
            for (int i = 0; i < parts.Count; i++)
            {
                OzPDU_SMS pdu = CreatePDU();
                pdu.TP_DA.Set(To ?? "");
                pdu.TP_OA.Set(From ?? "");
                pdu.TP_DCS.CharSet.Value = charset;
                pdu.TP_DCS.MessageClass.Value = MessageClass;
                pdu.TP_UD.Charset.Value = charset;
                pdu.TP_UD.Payload = parts[i];
                pdu.TP_UD.PayloadOriginalUnencoded = parts[i];
                pdu.TP_UD.PayloadBytes = pdu.TP_UD.EncodePayLoad(parts[i], charset);
                pdu.DeliveryReportReqested = DeliveryReportRequest;
                pdu.NiceSentTime = SentTime;
                foreach (OzUDHE e in UdhElements) pdu.TP_UD.Udh.AddAttr(e);
                if (parts.Count > 1)
                {
                    var concat = new OzUDHE_Concatenated_8_bit(reference);
                    concat.TotalNumberOfParts = (byte)parts.Count;
                    concat.SequenceNumber = (byte)(i + 1);
                    pdu.TP_UD.Udh.AddAttr(concat);
                }
                if (pdu.TP_UD.Udh.Attrs.Count > 0)
                    pdu.FirstOctet.TP_UDHI.Value = OzSMSA_TP_UDHI.UDHIType.UDH_Present;
                foreach (var tag in TempTags) pdu.TempTags[tag.Key] = tag.Value;
                list.Add(pdu, "");
            }
            return list;
        }
    }
}
