/*
 * Base for SMPP bodies that carry a short message. Decode walks the subclass's Fields in order,
 * then the TLVs; a message_payload TLV replaces the short message, and delivery reports are
 * flagged from esm_class. With UDHI set, the user data header is cut from the front of the short
 * message into decodedUDH. convertTo_TP_UD later merges that header with any SAR TLVs into the SMS
 * user data. Subclasses create EsmClass, DataCoding, SmLength and ShortMessage and must add
 * SmLength to Fields before ShortMessage.
 */
using System;

namespace Ozeki.Smpp
{
    public class OzSmpp_PDUMessage : OzSmpp_PDUSegment
    {
        public OzSmpp_EsmClass EsmClass;
        public OzSmpp_DataCoding DataCoding;
        public OzSmpp_ShortMessage ShortMessage;
        public OzSmpp_SmLength SmLength;
        public bool IsDeliveryReport;

        private OzSMSA_TP_UDH decodedUDH = null; // If UDHI is present it is extracted in Decode()

        public OzSmpp_PDUMessage()
        {
        }

        public OzSmpp_PDUMessage(byte[] bytes)
            : base(bytes)
        {
        }

        /// <summary>
        /// Parse the supplied bytes based on the fields.
        /// </summary>
        public override bool Decode(byte[] pdu, ref int pos, ref string errorMessage)
        {
            //--- Classic fields
            if (!DecodeClassicFields(pdu, ref pos, ref errorMessage))
            {
                return false;
            }

            //--- Variable length fields, TLVs
            DecodeTLVs(pdu, ref pos, ref errorMessage);

            //---SM Stuff
            OzSmpp_PDUFieldTLV msgPaylodTlv;
            // A message_payload TLV carries the text instead of short_message. When it is present,
            // its bytes are decoded with the data coding and replace what the classic fields
            // produced.
            TLVs.TryGetTLV(OzSmpp_PDUFieldTlvType.TypeName.MessagePayload, out msgPaylodTlv);
            if (msgPaylodTlv != null)
            {
                ShortMessage.DecodeFromDCS(msgPaylodTlv.TlvValue.Bytes, DataCoding.Value);
            }

            IsDeliveryReport = OzSmppDeliveryReport.IsSmppDeliveryReport(EsmClass.Value);

            return true;
        }

        /// <summary>
        /// Returns true if the bytes run out before every field is read, leaving the remaining
        /// fields at their defaults. It returns false only when a field's own decode fails.
        /// </summary>
        private bool DecodeClassicFields(byte[] pdu, ref int pos, ref string errorMessage)
        {
            foreach (OzSmpp_PDUField f in Fields)
            {
                if (pos >= pdu.Length)
                {
                    return true;
                }

                var posBeforeField = pos;
                if (f is OzSmpp_ShortMessage)
                {
                    // SmLength must already be decoded at this point. Its value is reduced by the
                    // header size so the message decode reads only the text after the header.
                    byte ref_pduLength = SmLength.Value;
                    extractUDHFromUD(pdu, ref pos, ref ref_pduLength);
                    if (!((OzSmpp_ShortMessage)f).Decode(pdu, ref pos, ref errorMessage, ref_pduLength, this.DataCoding.Value))
                    {
                        return false;
                    }
                }
                else if (!f.Decode(pdu, ref pos, ref errorMessage))
                {
                    return false;
                }

                //--- Extraction of binary data for every field, to support reporting and debugging
                var fLen = pos - posBeforeField;
                f.OriginalBytes = new byte[fLen];
                System.Buffer.BlockCopy(pdu, posBeforeField, f.OriginalBytes, 0, fLen);
            }
            return true;
        }

        /// <summary>
        /// Acts only when UDHI is set and the header fits both the stated length and the remaining
        /// buffer. Otherwise pos is left untouched and the whole short message is decoded as text.
        /// </summary>
        private void extractUDHFromUD(byte[] pdu, ref int pos, ref byte pduLength)
        {
            if (EsmClass.Udhi == null)
            {
                return;
            }
            if (EsmClass.Udhi.BoolValue != true)
            {
                return;
            }
            if (pos >= pdu.Length)
            {
                return;
            }
            byte udhLen = pdu[pos];
            // Example: with sm_length 20 and a first byte of 5, the check passes, six bytes
            // (length byte plus header) are consumed, and pduLength becomes 14.
            if (udhLen + 1 > pduLength || udhLen > pdu.Length - pos - 1)
            {
                return;
            }
            pos++;
            byte[] udhBytes = new byte[udhLen];
            System.Buffer.BlockCopy(pdu, pos, udhBytes, 0, udhLen);
            pos += udhLen;
            decodedUDH = new OzSMSA_TP_UDH();
            decodedUDH.DecodeUDHBytes(udhBytes);
            pduLength = (byte)(pduLength - (udhLen + 1));
        }

        /// <summary>
        /// Needs a prior Decode to have filled ShortMessage, decodedUDH and TLVs. PayLoadLength
        /// counts characters of the decoded string, not bytes.
        /// </summary>
        protected OzSMSA_TP_UD convertTo_TP_UD()
        {
            OzSMSA_TP_UD ret = new OzSMSA_TP_UD();
            ret.Charset = this.DataCoding.Charset;
            if (string.IsNullOrEmpty(ShortMessage.Value))
            {
                ret.PayLoadLength = 0;
                ret.Payload = "";
                ret.PayloadOriginalUnencoded = "";
            }
            else
            {
                ret.PayLoadLength = ShortMessage.Value.Length;
                // ISO-8859-1 text also goes through the GSM 7-bit charset decode. Other charsets
                // keep the string as decoded.
                if (ret.Charset.Value == OzSMSA_Charset.CharsetType.GSM_7bit || ret.Charset.Value == OzSMSA_Charset.CharsetType.ISO_8859_1)
                {
                    ret.Payload = OzSMSCharset_GSM7bit.Instance.Decode(ShortMessage.Value);
                }
                else
                {
                    ret.Payload = ShortMessage.Value;
                }

                ret.PayloadOriginalUnencoded = ShortMessage.Value;
            }

            // Handle UDH, possiblities: part of UD, part of TLVs
            if (decodedUDH != null)
            {
                foreach (var attr in decodedUDH.Attrs)
                {
                    ret.Udh.AddAttr(attr);
                }
            }
            var udhFromTLVS = extractUDHFromTLVS();
            if (udhFromTLVS != null)
            {
                ret.Udh.AddAttr(udhFromTLVS);
            }

            return ret;
        }

        /// <summary>
        /// Returns a concatenation element only when all three SAR TLVs are present. If any one is
        /// missing, it returns null and no element is added.
        /// </summary>
        private OzUDHE extractUDHFromTLVS()
        {
            OzSmpp_PDUFieldTLV tlvMsgRefNum;
            OzSmpp_PDUFieldTLV tlvSarTotalSegments;
            OzSmpp_PDUFieldTLV tlvSarSegSeqnum;
            if (!(TLVs.TryGetTLV(OzSmpp_PDUFieldTlvType.TypeName.SarMsgRefNum, out tlvMsgRefNum)
                && TLVs.TryGetTLV(OzSmpp_PDUFieldTlvType.TypeName.SarTotalSegments, out tlvSarTotalSegments)
                && TLVs.TryGetTLV(OzSmpp_PDUFieldTlvType.TypeName.SarSegmentSeqnum, out tlvSarSegSeqnum)))
            {
                return null;
            }

            var udheConc8Bit = new OzUDHE_Concatenated_8_bit();
            // In SMPP, sar_msg_ref_num is two octets, so index 1 takes its low-order octet. The
            // segment count and sequence number are single octets.
            udheConc8Bit.MessageReferenceNumber = tlvMsgRefNum.TlvValue.Bytes[1];
            udheConc8Bit.TotalNumberOfParts = tlvSarTotalSegments.TlvValue.Bytes[0];
            udheConc8Bit.SequenceNumber = tlvSarSegSeqnum.TlvValue.Bytes[0];
            return udheConc8Bit;
        }
    }
}
