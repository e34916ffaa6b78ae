/*
 * Wraps the SMPP data_coding byte and builds it from a charset and a message class when encoding.
 * If the base marks the field as already encoded, the stored Value is returned instead. Decoding
 * only stores the raw byte. ToMsgA passes the encoded byte on to a TP-DCS object.
 */
using System;
namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("Data coding")]
    [OzA_Description("Defines the encoding scheme of the short message user data")]
    public class OzSmpp_DataCoding : OzSmpp_PDUField1Byte
    {
        public enum DCSType { McSpecified = 0, Ia5 = 1, OctetUnspecified = 2, Latin1 = 3, Jis = 5, Cyrilic = 6, LatinHebrev = 7, Ucs2 = 8, PictogranEncoding = 9, Iso2022Jp = 10, ExtendedKanjiJis = 13, KsC5601 = 14, GsmMwiControl = 192, GsmMessageClassControl = 240, Unknown = 241 }
        public OzSMSA_MessageClass MessageClass;
        public OzSMSA_Charset Charset;

        /// <summary>
        /// Chains to the parameterless constructor first, so MessageClass and Charset exist before
        /// Value is assigned.
        /// </summary>
        public OzSmpp_DataCoding(byte value) : this() { Value = value; }

        public OzSmpp_DataCoding() {
            MessageClass = new OzSMSA_MessageClass();
            Charset = new OzSMSA_Charset();
        }

        /// <summary>
        /// Reading Bytes always re-encodes, so it reflects the current Charset and MessageClass
        /// rather than a cached array.
        /// </summary>
        public override byte[] Bytes { get { return Encode(); } set { base.Bytes = value; } }

        public override byte[] Encode() {
            if (Encoded) return new byte[] { Value };
            // Charset values not matched by any case below leave the byte at 0.
            Int32 b = 0; //GSM 7Bit
            switch (Charset.Value) {
                case OzSMSA_Charset.CharsetType.ISO_8859_1: { b = 3; break; }
                case OzSMSA_Charset.CharsetType.GSM_7bit:
                case OzSMSA_Charset.CharsetType.SMSC_Default: {//7bit
                        b = 0; break;

                    }
                case OzSMSA_Charset.CharsetType.IA5_AT:
                case OzSMSA_Charset.CharsetType.IA5_A0: {//ASCII
                        b = 1; break;
                    }
                case OzSMSA_Charset.CharsetType.GSM_UCS2_16bit: {
                        // Example: UCS2 with a message class present gives 8 | 16 |
                        // MessageClass.Encode(); with NotPresent the byte stays 8.
                        b = 8;
                        if (MessageClass.Value != OzSMSA_MessageClass.MessageClassType.NotPresent) {
                            b |= 16;
                            b |= MessageClass.Encode();
                        }
                        break;
                    }
                case OzSMSA_Charset.CharsetType.Undefined: {
                        // The class bits are merged in without checking whether the class is
                        // NotPresent.
                        b = 240;
                        b |= MessageClass.Encode();
                        break;
                    }
            }
            // http://www.developershome.com/sms/resevedBitsDCS.asp
            return new byte[] { (byte)(b) };
        }
        /// <summary>
        /// Only Value is set; Charset and MessageClass keep whatever they held. An empty array
        /// throws IndexOutOfRangeException.
        /// </summary>
        public override void DecodeBytes(byte[] bytesOfField) {
            Value = bytesOfField[0];
        }

        public override OzMsgA ToMsgA() {
            return new OzSMSA_TP_DCS() { Bytes = Bytes };
        }
    }
}
