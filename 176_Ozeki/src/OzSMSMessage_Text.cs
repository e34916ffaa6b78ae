using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Base class for all text SMS messages. Serves as  a base for the following classes:
    /// OzSMSMessage_Voice, OzSMSMessage_Video, OzSMSMessage_Fax, OzSMSMessage_Email
    /// OzSMSMessage_IndicationMessages, OzSMSMessage_TextMessage, OzSMSMessage_Indication_Combined
    /// </summary>
    [DataContract(Name = "OzSMSMessage_Text", Namespace = "Ozeki")]
    [KnownType(typeof(OzSMSMessage_IndicationMessages))]
    [KnownType(typeof(OzSMSMessage_Indication_Combined))]
    [KnownType(typeof(OzSMSMessage_Indication_Email))]
    [KnownType(typeof(OzSMSMessage_Indication_Fax))]
    [KnownType(typeof(OzSMSMessage_Indication_Video))]
    [KnownType(typeof(OzSMSMessage_Indication_Voice))]
    [KnownType(typeof(OzSMSMessage_TextMessage))]
    public class OzSMSMessage_Text : OzSMSMessage
    {
        /// <summary>
        /// The charsets that are used with attributes
        /// </summary>
        public Dictionary<OzSMSA_Charset.CharsetType, string> Charsets { get; private set; }

        /// <summary>
        /// Enumeration of the allowed charsets.
        /// </summary>
        public enum OzSMSTextMessageCharset : byte
        {
            /// <summary>
            ///  Generic mobile phone charset
            /// </summary>
            [OzA_NiceTypeName("GSM 7-bit")]
            GSM_7bit = 1,

            /// <summary>
            ///  Generic mobile phone charset
            /// </summary>
            [OzA_NiceTypeName("UCS-2")]
            GSM_UCS2_16bit = 2,

            /// <summary>
            ///  Backward compatible ISO latin 1 like charset
            /// </summary>
            [OzA_NiceTypeName("ISO 8859-1")]
            ISO_8859_1 = 4,

            /// <summary>
            ///  Backward compatible IA5 charset
            /// </summary>
            [OzA_NiceTypeName("IA5 AT")]
            IA5_AT = 5,

            /// <summary>
            ///  Backward compatible IA5 charset
            /// </summary>
            [OzA_NiceTypeName("IA5 AO")]
            IA5_A0 = 6,

            /// <summary>
            ///  Backward compatible UTF-8
            /// </summary>        
            [OzA_NiceTypeName("UTF8")]
            UTF8 = 7
        };

        /// <summary>
        /// Form image property of the charset attribute
        /// </summary>
        [OzA_Form("Charset",
            Type = typeof(OzGPC_ComboBox_Enum<OzSMSTextMessageCharset>),
            Label = "Charset",
            TabPage = "Advanced",
            GroupBox = "Charset",
            Description = "GSM 7-bit and UCS-2 are the character sets supported by all mobile phones. The other charsets are used to send SMS messages to mobile network operators using IP SMS connections. If you use a GSM modem to send SMS messages, please select GSM 7-bit or UCS-2.")]
        public OzSMSTextMessageCharset MessageCharset
        {
            // Cast by number between the two enums, so a Charset with no matching member, such as
            // SMSC_Default, shows up as an unnamed value.
            get { return (OzSMSTextMessageCharset)Charset; }
            set { Charset = (OzSMSA_Charset.CharsetType)value; }
        }

        /// <summary>
        /// The charset of the message
        /// </summary>
        [DataMember]
        public override OzSMSA_Charset.CharsetType Charset
        {
            get;
            set;
        }

        /// <summary>
        /// The message class of the message
        /// </summary>
        [DataMember]
        [OzA_Form("Message class",
            Type = typeof(OzGPC_ComboBox_Enum<OzSMSA_MessageClass.MessageClassType>),
            Label = "Message class",
            TabPage = "Advanced",
            GroupBox = "Message class",
            Description = "Classes identify the importance of an SMS message and also the location where it must be stored.")]
        public override OzSMSA_MessageClass.MessageClassType MessageClass
        {
            get;
            set;
        }

        /// <summary>
        /// True if a delivery report is requested for the message
        /// </summary>
        [DataMember]
        [OzA_Form("",
            Type = typeof(OzGPC_CheckBox),
            TabPage = "Advanced",
            GroupBox = "Delivery report",
            After = "Request delivery report",
            Description = "The ability to check the status of a text message to see if it was delivered to the recipient.")]
        public override bool DeliveryReportRequest
        {
            get;
            set;
        }

        /// <summary>
        /// Class constructor initializing the data members with their default values
        /// </summary>
        public OzSMSMessage_Text()
        {
            this.DeliveryReportRequest = true;
            // GSM 7-bit by default, since it is the charset all phones support.
            this.Charset = OzSMSA_Charset.CharsetType.GSM_7bit;
            this.MessageClass = OzSMSA_MessageClass.MessageClassType.NotPresent;
            // Charsets is not a data member, so it is rebuilt here and again after
            // deserialisation.
            this.Init();
        }

        /// <summary>
        /// Calls the base class OnDeserialized method and thus calls the Init function
        /// </summary>
        protected override void OnDeserialized()
        {
            base.OnDeserialized();
            // Without this the Charsets dictionary would be null after deserialisation and
            // EncodeMessageData would throw in its default branch.
            this.Init();
        }

        /// <summary>
        /// Initializes the charset dictionary
        /// </summary>
        private void Init()
        {
            // Only UTF-8 and ISO 8859-1 go through a .NET Encoding; the other charsets have their
            // own branches.
            Charsets = new Dictionary<OzSMSA_Charset.CharsetType, string>();
            Charsets.Add(OzSMSA_Charset.CharsetType.UTF8, "utf-8");
            Charsets.Add(OzSMSA_Charset.CharsetType.ISO_8859_1, "iso-8859-1");
        }

        /// <summary>
        /// Encodes the message text into message data according to the message chaset
        /// </summary>
        /// <returns>The encode message data string</returns>
        public override String EncodeMessageData()
        {
            switch (this.Charset)
            {
                case OzSMSA_Charset.CharsetType.GSM_7bit:
                    this.MessageData = OzSMSCharset_GSM7bit.Instance.Encode(MessageText);
                    break;
                case OzSMSA_Charset.CharsetType.IA5_A0:
                    this.MessageData = OzSMSCharset_IA5_AO.Instance.Encode(MessageText);
                    break;
                case OzSMSA_Charset.CharsetType.IA5_AT:
                    this.MessageData = OzSMSCharset_IA5_AT.Instance.Encode(MessageText);
                    break;
                case OzSMSA_Charset.CharsetType.GSM_UCS2_16bit:
                    this.MessageData = CyneTraStrings.String2Ucs2(MessageText);
                    break;
                default:
                    // Charsets without a branch and without a codepage entry, such as Binary_8bit,
                    // leave MessageData unchanged.
                    if (this.Charsets.ContainsKey(this.Charset))
                    {
                        string codepage = this.Charsets[this.Charset];
                        // Encoding to bytes and decoding back replaces characters the codepage
                        // cannot hold, so MessageData is the text as the codepage can carry it,
                        // not a byte string.
                        byte[] enc = Encoding.GetEncoding(codepage).GetBytes(MessageText);
                        this.MessageData = Encoding.GetEncoding(codepage).GetString(enc);
                    }
                    break;
            }
            return this.MessageData;
        }


        /// <summary>
        /// Decodes the message data based on the message charset
        /// </summary>
        /// <param name="messageData">The input message data</param>
        /// <returns>The string message text decoded from the message data</returns>
        public override string DecodeMessageData(string messageData)
        {
            // Switches on MessageCharset, which is the same number as Charset; UTF-8 and ISO
            // 8859-1 fall to default and are returned unchanged.
            switch (this.MessageCharset)
            {
                case OzSMSTextMessageCharset.GSM_7bit:
                    return OzSMSCharset_GSM7bit.Instance.Decode(messageData);
                case OzSMSTextMessageCharset.GSM_UCS2_16bit:
                    return CyneTraStrings.Ucs2ToString(messageData);
                case OzSMSTextMessageCharset.IA5_AT:
                    return OzSMSCharset_IA5_AT.Instance.Decode(messageData);
                case OzSMSTextMessageCharset.IA5_A0:
                    return OzSMSCharset_IA5_AO.Instance.Decode(messageData);
                default:
                    return messageData;
            }
        }
    }
}
