using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Object = System.Object;

namespace Ozeki {
    /// <summary>
    /// SMS PDU modelled as a list of attributes. Each TP_ field also points at the attribute object
    /// the constructor registered, so writes through either path change the same instance.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzSMSPDU", Namespace = "Ozeki")]
    [KnownType("GetKnownTypes")]
    public class OzPDU_SMS : OzMsgAList
    {        
        [DataMember][OzA_Fork] public OzSMSA_TP_MR TP_MR;
        [DataMember][OzA_Fork] public OzSMSA_TP_DA TP_DA;
        [DataMember][OzA_Fork] public OzSMSA_TP_PID TP_PID;
        [DataMember][OzA_Fork] public OzSMSA_TP_DCS TP_DCS;
        [DataMember][OzA_Fork] public OzSMSA_TP_VP TP_VP;
        [DataMember][OzA_Fork] public OzSMSA_TP_UDL TP_UDL;
        [DataMember][OzA_Fork] public OzSMSA_TP_OA TP_OA;
        [DataMember][OzA_Fork] public OzSMSA_Date SentTime;
        [DataMember][OzA_Fork] public OzSMSA_Date ReceivedTime;
        [DataMember][OzA_Fork] public OzPDU RawPDU;
        /// <summary>
        /// Octets of user data (TP_UD) used in a concatenated message.
        /// </summary>
        [DataMember][OzA_Fork] public OzSMSA_TP_UD TP_UD;
        /// <summary>
        /// In the response for a message sent over GSM network.
        /// </summary>
        public OzSubmitReport SubmitReport;
        
        #region MultipartMessage and Concatenated Messages

        /// <summary>
        /// This function could be useful when digging into Concatenated Messages 
        /// received from the SMSC, since a message will be a part of a 
        /// Concatenated message if the TotalNumberOfParts is more than 1.
        /// </summary>
        /// <returns>TotalNumberOfParts is more than 1</returns>
        public bool IsMultiPartMsgSegment()
        {
            // A message without a concatenation header counts as one part, so it is never a
            // segment.
            return SAR_TotalNumberOfParts() > 1;
        }

        /// <summary>
        /// Used when assembling a message together from its content 
        /// received in different Concatenated Messages. 
        /// The message is ready on which the last segment is received.
        /// </summary>
        /// <returns>This message is ready to serve</returns>
        public bool IsLastMultiPartMsgSegment()
        {
            // Compares the total with the one-based sequence number. With no concatenation header
            // both calls return 1, so a single-part message is excluded by IsMultiPartMsgSegment.
            return IsMultiPartMsgSegment() && SAR_TotalNumberOfParts() == SAR_SequenceNumberOfPart();
        }
        
        /// <summary>
        /// This function could be useful when digging into Concatenated Messages 
        /// received from the SMSC, since a message will be a part of a 
        /// Concatenated message if the TotalNumberOfParts is more than 1
        /// </summary>
        /// <returns>Total number of parts of a Concatenated Message. 
        /// By default the value is 1.</returns>   
        public int SAR_TotalNumberOfParts()
        {
            // TP_UD is set in the constructor. If it is replaced with null, or its Udh is null,
            // this line throws.
            OzSMSA_TP_UDH UDH = TP_UD.Udh;
            // The 8-bit reference form is checked first. If a header somehow holds both forms, the
            // 8-bit values win.
            if ( UDH.HasAttr( typeof( OzUDHE_Concatenated_8_bit ) ) )
            {
                return ( ( OzUDHE_Concatenated_8_bit ) UDH.GetAttr( typeof( OzUDHE_Concatenated_8_bit ) ) ).TotalNumberOfParts;
            }
            if ( UDH.HasAttr( typeof( OzUDHE_Concatenated_16_bit ) ) )
            {
                return ( ( OzUDHE_Concatenated_16_bit ) UDH.GetAttr( typeof( OzUDHE_Concatenated_16_bit ) ) ).TotalNumberOfParts;
            }
           
            // Default for messages with no concatenation element. The other SAR_ methods use the
            // same fallback of 1.
            return 1;
        }

        /// <summary>
        /// This number shows the order (or place) of that 
        /// Concatenated Message among its parts.
        /// </summary>
        /// <returns>The order of the Concatenated Message in the 
        /// Concatenated Messages, which store this message. 
        /// By default is always 1.</returns>
        public int SAR_SequenceNumberOfPart()
        {
            OzSMSA_TP_UDH UDH = TP_UD.Udh;
            if ( UDH.HasAttr( typeof( OzUDHE_Concatenated_8_bit ) ) )
            {
                return ( ( OzUDHE_Concatenated_8_bit ) UDH.GetAttr( typeof( OzUDHE_Concatenated_8_bit ) ) ).SequenceNumber;
            }
            if ( UDH.HasAttr( typeof( OzUDHE_Concatenated_16_bit ) ) )
            {
                return ( ( OzUDHE_Concatenated_16_bit ) UDH.GetAttr( typeof( OzUDHE_Concatenated_16_bit ) ) ).SequenceNumber;
            }
            return 1;
        }

        /// <summary>
        /// To identify the part of a concatenated message
        /// </summary>
        /// <returns>Each Concatenated Message can store a part of 
        /// a message. This function identifies the message to which the CM 
        /// belongs to, while the SAR_SequenceNumberOfPart identifies the order of a CM.
        /// </returns>
        public int SAR_MessageReferenceNumber()
        {
            OzSMSA_TP_UDH UDH = TP_UD.Udh;
            if ( UDH.HasAttr( typeof( OzUDHE_Concatenated_8_bit ) ) )
            {
                return ( ( OzUDHE_Concatenated_8_bit ) UDH.GetAttr( typeof( OzUDHE_Concatenated_8_bit ) ) ).MessageReferenceNumber;
            }
            if ( UDH.HasAttr( typeof( OzUDHE_Concatenated_16_bit ) ) )
            {
                return ( ( OzUDHE_Concatenated_16_bit ) UDH.GetAttr( typeof( OzUDHE_Concatenated_16_bit ) ) ).MessageReferenceNumber;
            }
            // Messages without a concatenation element all share reference 1, so callers grouping
            // parts by reference must check IsMultiPartMsgSegment first.
            return 1;
        }

        #endregion        
        
        /// <summary>
        /// The initializer instance is replaced by the constructor's AddAttr result. Only the
        /// registered attribute is kept.
        /// </summary>
        [DataMember][OzA_Fork] public OzPDU_SMS_MO_FirstOctet FirstOctet = new OzPDU_SMS_MO_FirstOctet();

        public OzPDU_SMS () {
            // Each AddAttr result is stored in its field so the typed field and the attribute list
            // refer to the same object. Assigning a new object to a field later would unlink the
            // two.
            FirstOctet = AddAttr<OzPDU_SMS_MO_FirstOctet>();
            TP_MR = AddAttr<OzSMSA_TP_MR>();
            TP_DA = AddAttr<OzSMSA_TP_DA>();
            TP_PID = AddAttr<OzSMSA_TP_PID>();
            TP_DCS = AddAttr<OzSMSA_TP_DCS>();
            TP_VP = AddAttr<OzSMSA_TP_VP>();
            TP_UDL = AddAttr<OzSMSA_TP_UDL>();
            TP_UD = AddAttr<OzSMSA_TP_UD>();
            TP_OA = AddAttr<OzSMSA_TP_OA>();
            // SentTime and ReceivedTime are both added as OzSMSA_Date. Type-based lookups such as
            // GetAttr(typeof(OzSMSA_Date)) cannot tell them apart, so use the fields.
            SentTime = AddAttr<OzSMSA_Date>();
            ReceivedTime = AddAttr<OzSMSA_Date>();
        }

        /// <summary>
        /// Empty here. Derived PDU types supply the decoding and report problems through
        /// errorMessage.
        /// </summary>
        public virtual void Decode(ref string pdu, ref string errorMessage)
        {
        }

        public bool IsBinaryOrUCS2()
        {
            // Returns false rather than throwing when no DCS attribute is registered. IsBinary and
            // IsUCS2 follow the same rule.
            if ( !HasAttr( typeof( OzSMSA_TP_DCS ) ) ) return false;
            OzSMSA_TP_DCS dcs = (OzSMSA_TP_DCS) GetAttr( typeof( OzSMSA_TP_DCS ) );
            return ( dcs.CharSet.Value == OzSMSA_Charset.CharsetType.Binary_8bit ) || ( dcs.CharSet.Value == OzSMSA_Charset.CharsetType.GSM_UCS2_16bit );
        }

        public bool IsBinary()
        {
            if ( !HasAttr( typeof( OzSMSA_TP_DCS ) ) ) return false;
            OzSMSA_TP_DCS dcs = (OzSMSA_TP_DCS) GetAttr( typeof( OzSMSA_TP_DCS ) );
            return ( dcs.CharSet.Value == OzSMSA_Charset.CharsetType.Binary_8bit );
        }

        public bool IsUCS2()
        {
            if ( !HasAttr( typeof( OzSMSA_TP_DCS ) ) ) return false;
            OzSMSA_TP_DCS dcs = (OzSMSA_TP_DCS) GetAttr( typeof( OzSMSA_TP_DCS ) );
            return ( dcs.CharSet.Value == OzSMSA_Charset.CharsetType.GSM_UCS2_16bit );
        }

        #region utility nice

        /// <summary>
        /// Convenience accessors are marked never to fork, so copies take the underlying attributes
        /// rather than these derived views.
        /// </summary>
        [OzA_Fork(Mode = OzA_Fork.ForkMode.Ignore)]
        public DateTime NiceSentTime { set { SentTime.Value = value;  }}

        [OzA_Fork(Mode = OzA_Fork.ForkMode.Ignore)]
        public DateTime NiceReceivedTime { set { ReceivedTime.Value = value; } }

        [OzA_Fork(Mode = OzA_Fork.ForkMode.Ignore)]
        public string NiceRecipient { get { return TP_DA.Address; } set { TP_DA.Set(value);  } }

        [OzA_Fork(Mode = OzA_Fork.ForkMode.Ignore)]
        public string NiceOriginator { get { return TP_OA.Address; } set { TP_OA.Set(value);  } }
        
        [OzA_Fork(Mode = OzA_Fork.ForkMode.Ignore)]
        public bool UdhPresent
        {
            get
            {
                // An explicit UDHI flag in the first octet takes priority. Only when it is neither
                // value does the header length decide, e.g. 6 header bytes means true.
                if ( FirstOctet.TP_UDHI.Value
                     == OzSMSA_TP_UDHI.UDHIType.UDH_Present ) return true;
                if ( FirstOctet.TP_UDHI.Value
                     == OzSMSA_TP_UDHI.UDHIType.UDH_NotPresent ) return false;
                return TP_UD.Udh.Bytes.Length > 0;
            }
        }
        [OzA_Fork(Mode = OzA_Fork.ForkMode.Ignore)]
        public string UdhHexString
        {
            get { return CyneTraStrings.ToHexString( TP_UD.Udh.Bytes ); }
        }

        [OzA_Fork(Mode = OzA_Fork.ForkMode.Ignore)]
        public string UdHexString
        {
            get { return CyneTraStrings.ToHexString( TP_UD.Bytes ); }
        }
        [OzA_Fork(Mode = OzA_Fork.ForkMode.Ignore)]
        public string UdWithoutUdhHexString
        {
            get { return CyneTraStrings.ToHexString( TP_UD.PayloadBytes ); }
        }

        /// <summary>
        /// TP_RA: Recipient address
        /// </summary>
        public OzSMSA_TP_DA TP_RA
        {
            get
            {
                return TP_DA;
            }
        }
        [OzA_Fork(Mode = OzA_Fork.ForkMode.Ignore)]
        public bool DeliveryReportReqested
        {
            get
            {
                return FirstOctet.TP_SRR.Value == OzSMSA_TP_SRR.SRRType.SRR_Requested;
            }
            set
            {
                if(value){
                    FirstOctet.TP_SRR.Value = OzSMSA_TP_SRR.SRRType.SRR_Requested;
                } else {
                    FirstOctet.TP_SRR.Value = OzSMSA_TP_SRR.SRRType.SRR_NotRequested;
                }
            }
        }

        #endregion

        #region Temp Tags

        [OzA_Fork(OzA_Fork.ForkMode.CopySerialized)]
        [XmlIgnore]
        public virtual ConcurrentDictionary<string, object> TempTags {
            // Created lazily on first read. GetTempTagIfExists reads the backing field directly,
            // so it does not allocate a dictionary.
            get { return _tempTags ?? (_tempTags = new ConcurrentDictionary<string, object>()); }
            set { _tempTags = value; }
        }

        public T GetTempTagIfExists<T>(string tagName) {
            if (_tempTags == null) return default(T);
            // The cast throws InvalidCastException when a stored value is not a T. A missing key
            // gives default(T).
            return _tempTags.ContainsKey(tagName) ? (T) _tempTags[tagName] : default(T);
        }

        #endregion

        /// <summary>
        /// The loop body is empty, so the result is always an empty dictionary and prefix is
        /// unused.
        /// </summary>
        public Dictionary<string, string> ToTags(int prefix)
        {
            Dictionary<string, string> retval = new Dictionary<string, string>();

            foreach (KeyValuePair<string, List<OzMsgA>> keyValue in Attr) {
                
            }

            return retval;
        }

        private ConcurrentDictionary<string, object> _tempTags;
        private static Type[] _knownTypes = null;

        /// <summary>
        /// Runs once before first use, so GetKnownTypes can serve the cached array to the
        /// DataContract serializer without scanning the assemblies again.
        /// </summary>
        static OzPDU_SMS()
        {
            loadKnownTypes();
        }

        private static void loadKnownTypes()
        {
            _knownTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzPDU_SMS), false);
        }

        /// <summary>
        /// The KnownType attribute finds this private method by name, so renaming it breaks
        /// serialization.
        /// </summary>
        [OzA_DoNotObfuscate]
        private static Type[] GetKnownTypes()
        {
            return _knownTypes;
        }

        public override string ToString()
        {
            return "UD: "+this.TP_UD;
        }
    }
}
