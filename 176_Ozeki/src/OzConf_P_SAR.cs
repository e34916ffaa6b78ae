/*
 * Holds the SAR settings of an SMS connection as a data contract, shown as form fields on the
 * Advanced tab. The constructor fills in the defaults for a new configuration. The SMPP client
 * connection settings create one of these for their Advanced tab.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Settings of the SAR (segmentation and reassembly) layer of an SMS connection: the charset
    /// of outgoing texts, cutting long messages into parts and joining incoming parts.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzConf_P_SAR", Namespace = "Ozeki")]
    [KnownType(typeof(OzConf_SmppClientCharset))]
    [KnownType(typeof(OzConf_SmppSrvCharset))]
    public class OzConf_P_SAR : OzConf_P
    {
        /// <summary>
        /// Declared as the base charset type. The KnownType attributes on the class let
        /// data-contract serialization write and read the SMPP client or server charset subclass
        /// stored here.
        /// </summary>
        [DataMember]
        [OzA_Form("Charset", TabPage = "Advanced")]
        public OzConf_Charset Charset { get; set; }

        /// <summary>
        /// The empty Label with the text in After shows a checkbox with its caption beside it. The
        /// Long SMS group box around these fields is hidden.
        /// </summary>
        [DataMember]
        [OzA_Form("SegmentOutgoingTextGsm7", Label = "", After = "Send long GSM 7-bit texts in parts", Type = typeof(OzGPC_CheckBox), TabPage = "Advanced", GroupBox = "Long SMS", GroupBoxHidden = true)]
        public bool SegmentOutgoingTextGsm7 { get; set; }

        [DataMember]
        [OzA_Form("SegmentOutgoingTextUnicode", Label = "", After = "Send long Unicode texts in parts", Type = typeof(OzGPC_CheckBox), TabPage = "Advanced", GroupBox = "Long SMS", GroupBoxHidden = true)]
        public bool SegmentOutgoingTextUnicode { get; set; }

        [DataMember]
        [OzA_Form("SegmentOutgoingBinary", Label = "", After = "Send long binary messages in parts", Type = typeof(OzGPC_CheckBox), TabPage = "Advanced", GroupBox = "Long SMS", GroupBoxHidden = true)]
        public bool SegmentOutgoingBinary { get; set; }

        [DataMember]
        [OzA_Form("AssembleIncoming", Label = "", After = "Join the parts of incoming long messages", Type = typeof(OzGPC_CheckBox), TabPage = "Advanced", GroupBox = "Long SMS", GroupBoxHidden = true)]
        public bool AssembleIncoming { get; set; }

        /// <summary>
        /// The constructor leaves this false, so original PDUs are not kept unless it is ticked.
        /// </summary>
        [DataMember]
        [OzA_Form("PreserveOriginalPDU", Label = "", After = "Preserve the original PDUs", Type = typeof(OzGPC_CheckBox), TabPage = "Advanced", GroupBox = "Long SMS", GroupBoxHidden = true)]
        public bool PreserveOriginalPDU { get; set; }

        /// <summary>
        /// Also left false by the constructor, so SAR logging is off by default.
        /// </summary>
        [DataMember]
        [OzA_Form("CanLogSAR", Label = "", After = "Log segmentation and reassembly", Type = typeof(OzGPC_CheckBox), TabPage = "Advanced", GroupBox = "Logging", GroupBoxHidden = true)]
        public bool CanLogSAR { get; set; }

        /// <summary>
        /// The defaults are GSM 7-bit text, segmenting for all three outgoing kinds, and joining
        /// incoming parts. The data-contract serializer does not run constructors, so a member
        /// missing from stored data reads as false or null, not as these defaults.
        /// </summary>
        public OzConf_P_SAR() : base("SAR")
        {
            Charset = new OzConf_Charset { CharacterSet = OzSMSA_Charset.CharsetType.GSM_7bit };
            SegmentOutgoingTextGsm7 = true;
            SegmentOutgoingTextUnicode = true;
            SegmentOutgoingBinary = true;
            AssembleIncoming = true;
        }
    }
}
