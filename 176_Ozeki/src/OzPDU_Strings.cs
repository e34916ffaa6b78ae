using System;
using System.Linq;

namespace Ozeki
{
    #region Segment[s] Base

    /// <summary>
    /// A <b>SMS parameter</b> is like a <code>char</code> or <code>int</code> parameter in C#, only used to encode/decode SMS data from a byte array.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract(Namespace = "Ozeki", Name = "OzSMSA_Segment")]
    public partial class OzSMSA_Segment : OzMsgAList
    {
    }
    #region Modify Base Functions

    #region Such as Bytes and Decode to override
    public partial class OzSMSA_Segment
    {
        /// <summary>
        /// Decodes the input bytes to set the class values. Uses the Bytes get property by default to encode data.
        /// Does nothing in this base class.
        /// </summary>
        /// <param name="bytes">the byte array to encode into values in the class</param>
        /// <param name="errorMessage">@outputs an error string if the decoding was not successful</param>
        /// <returns>returns true, if the encoded data was valid</returns>
        public virtual bool Decode(byte[] bytes, ref string errorMessage)
        {
            return true;
        }
        /// <summary>
        /// Decodes the input bytes to set the class values. Uses the Bytes get property by default to encode data.
        /// Does nothing in this base class.
        /// </summary>
        /// <param name="pdu">the byte array to encode into values in the class</param>
        /// <param name="errorMessage">@outputs an error string if the decoding was not successful</param>
        /// <returns>returns true, if the encoded data was valid</returns>
        public virtual bool Decode(ref string pdu, ref string errorMessage)
        {
            return true;
        }
    }
    #endregion

    #region protected function
    public partial class OzSMSA_Segment
    {
        public override string GetDescription()
        {
            return "";
        }
    }
    #endregion

    #endregion
    #endregion
        
    #region SMSA_Bytes

    /// <summary>
    /// Grab leftover PDU data as a byte array.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract(Namespace = "Ozeki", Name = "OzSMSA_Bytes")]
    public class OzSMSA_Bytes : OzSMSA
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public OzSMSA_Bytes()
            : base()
        {

        }
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="bytes">the bytes to set the class as</param>
        public OzSMSA_Bytes(byte[] bytes)
        {
            Bytes = bytes;
        }
    }
    #endregion

    #region SMSA_Address

    /// <summary>
    /// An element in SMS communication. Shows both the phone number (only as a string component),
    /// and the number plan information.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract(Namespace = "Ozeki", Name = "OzSMSA_Address")]
    public partial class OzSMSA_Address : OzSMSA_Segment
    {
        /// <summary>
        /// Constructor. Creates a class with the default Number Plan Information (NPI and TON) settings.
        /// </summary>
        public OzSMSA_Address()
            : base()
        {
            NPI = new OzSMSA_NPI();
            TON = new OzSMSA_TON();
        }
        /// <summary>
        /// Constructor. Creates a class with the default Number Plan Information (NPI and TON) settings.
        /// </summary>
        /// <param name="phoneNumber">the phone number to base the default values on - the presence of leading plus sign, or
        /// a double zero at the start for instance will indicate that the number is international.</param>
        public OzSMSA_Address(string phoneNumber)
            : base()
        {
            NPI = new OzSMSA_NPI();
            TON = new OzSMSA_TON();
            Set(phoneNumber);
        }
    }
    #region variables

    #region encoded PDU

    public partial class OzSMSA_Address
    {
        /// <summary>
        /// The NPI part of the Number Plan Information.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public OzSMSA_NPI NPI;

        /// <summary>
        /// The TON part of the Number Plan Information.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public OzSMSA_TON TON;
    }

    #endregion

    #region unencoded PDU

    public partial class OzSMSA_Address
    {
        /// <summary>
        /// The actual phone number, SMS TPDU global +, alphanumeric, etc.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string Address;
    }

    #endregion

    #endregion
    #region functions

    #region normal getter-setters

    public partial class OzSMSA_Address
    {
        /// <summary>
        /// Normal setter that reformats the input string and sets the object encoded values depending on the input string.
        /// </summary>
        /// <param name="num">the phone number to encode/reformat internally</param>
        /// <remarks>The TON and NPI fields are changed internally depending on the input
        /// string (for instance if the number is a valid phone number, or if the number is international).</remarks>
        public void Set(string num)
        {
            // Set always resets NPI to ISDN, even for alphanumeric input, so any NPI chosen
            // earlier is lost.
            this.NPI.Value = OzSMSA_NPI.NpiName.ISDN;
            num = CyneTraStrings.Trim(num);
            if (CyneTraStrings.isPhoneNumber(num))
            {
                // A bare plus or a bare 00 does not meet these length tests and falls through to
                // the national branch unchanged.
                if (num.Length > 1 && num[0] == '+')
                {
                    this.TON.Value = OzSMSA_TON.TonName.International;
                    this.Address = num.Substring(1); // removing +
                }
                else if (num.Length > 2 && num[0] == '0' && num[1] == '0')
                {
                    this.TON.Value = OzSMSA_TON.TonName.International;
                    this.Address = num.Substring(2); // removing 00
                }
                else
                {
                    this.TON.Value = OzSMSA_TON.TonName.National;
                    this.Address = num;
                }
            }
            else
            {
                this.TON.Value = OzSMSA_TON.TonName.Alphanumeric;
                this.Address = num;
            }
        }

        /// <summary>
        /// Getter-setter for the OzSMSA_Address object, gets the actual number decoded.
        /// </summary>
        /// <returns>the actual, decoded phone number</returns>
        public string Get()
        {
            if (TON.Value == OzSMSA_TON.TonName.Alphanumeric)
            {
                return this.Address;
            }
            switch (TON.Value)
            {
                default:
                    return this.Address;
            }
        }
        /// <summary>
        /// Setter and getter functions for the byte array of the current SMS.
        /// Uses normal parameter encoding/decoding, for instance, given an array and a start index,
        /// returns one byte, representing.
        /// </summary>
        public override byte[] Bytes
        {
            get
            {
                // Only the international case gets the plus back, because Set stripped it from
                // Address when it recorded the TON.
                if (TON.Value == OzSMSA_TON.TonName.International)
                    return CyneTraStrings.EncodePhoneNumber("+" + Address, true);
                else
                    return CyneTraStrings.EncodePhoneNumber(Address, true);
            }
            set
            {
                base.Bytes = value;
            }
        }
    }

    #endregion

    #region encoding decoding override

    public partial class OzSMSA_Address
    {
        /// <summary>
        /// Decodes the phone number from the PDU string. The first char gives the length of the number,
        /// the following segment holds the encoded number.
        /// </summary>
        /// <param name="pdu">The actual PDU message.</param>
        /// <param name="errorMessage">@outputs a string showing where and what error occured during extraction</param>
        /// <returns>true, if a phone number was decoded, false otherwise</returns>
        public override bool Decode(ref string pdu, ref string errorMessage)
        {
            //The numberLength is an integer type, because "1." in C# is 1, not 1.0.
            //We need a int value because it will be an index.
            //in this function: first char of PDU is the number length, counted by number, not bytes!
            int numberLength = 0;

            // Fails when only one char or none is left, since a length char with nothing after it
            // cannot hold a number.
            if (pdu.Length > 1)
            {
                numberLength = CyneTraStrings.ChopChar(ref pdu); // picks off first char and sets string
            }
            else
            {
                errorMessage = "Cannot find phone number length byte in PDU.";
                return false;
            }

            if (numberLength > 0) // normal number
            {
                // numberLength counts digits, and each byte holds two of them, so it is rounded
                // up; the extra 1 is the type-of-number byte. Example: 11 digits need ceil(11/2)+1
                // = 7 bytes.
                int requiredSegmentLength = (int)Math.Ceiling((double)numberLength / 2) + 1; // convert length to byte value

                // A strict greater-than is required, so input exactly as long as the segment is
                // still rejected.
                if (pdu.Length > requiredSegmentLength)
                {
                    string numberSegment = CyneTraStrings.ChopBytes(ref pdu, requiredSegmentLength); // chop off segment and set string

                    this.Address = CyneTraSms.DecodePhoneNumber(numberLength, numberSegment);
                    return true;
                }
                else
                {
                    errorMessage = "Invalid phone number format in PDU.";
                    return false;
                }
            }
            else // empty number
            {
                // A zero length still consumes one more char and returns false with errorMessage
                // left unchanged, so callers cannot tell an empty address from a failure by the
                // message alone.
                this.Address = "";
                CyneTraStrings.ChopChar(ref pdu); // remove null char at end
                return false;
            }
        }
    }

    #endregion

    
    #endregion
    #region ToString

    #region ToString override

    public partial class OzSMSA_Address
    {
        public override string ToString()
        {
            return Get();
        }
    }

    #endregion

    #endregion

    #endregion
    #region SMSA_Int

    /// <summary>
    /// Grabs 1 byte from input PDU, saves it as an integer.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract(Namespace = "Ozeki", Name = "OzSMSA_Int")]
    public class OzSMSA_Int : OzSMSA
    {
        /// <summary>
        /// Normal getter-setter for the Value parameter.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int Value;

        /// <summary>
        /// Decoding from byte array. Sets Value param from the first byte, if available.
        /// </summary>
        /// <param name="bytes">the input byte array to check</param>
        /// <param name="errorMessage">@outputs an error string, if the decoding operation fails</param>
        /// <returns>true, if the decoding works, false otherwise, in which case the Value param remains unchanged</returns>
        public override bool Decode(byte[] bytes, ref string errorMessage)
        {
            if (bytes.Length <= 0)
            {
                errorMessage = "Could not decode byte value, because the input was empty";
                return false;
            }
            // One byte gives 0-255. The Bytes getter casts back to byte, so values outside that
            // range are truncated; 300 becomes 44.
            this.Value = bytes[0];
            return true;
        }

        /// <summary>
        /// Encodes the Value of the property to the Bytes property,
        /// and decodes the Bytes property to the Value param.
        /// </summary>
        public override byte[] Bytes
        {
            get
            {
                return new byte[] { (byte)this.Value };
            }
            set
            {
                base.Bytes = value;
                if (value.Length > 0)
                {
                    this.Value = value[0];
                }
            }
        }
    }
    #endregion
    #region SMSA_Date

    /// <summary>
    /// A date segment of the PDU.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract(Namespace = "Ozeki", Name = "OzSMSA_Date")]
    public class OzSMSA_Date : OzSMSA_Segment
    {
        /// <summary>
        /// Normal getter-setter for the date value.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public DateTime Value
        { get; set; }

        /// <summary>
        /// Constructor with the current time.
        /// </summary>
        public OzSMSA_Date()
            : this(OzDateTime.Now)
        {
        }

        /// <summary>
        /// Constructor with a given date.
        /// </summary>
        /// <param name="dateTime">the date to set the class as</param>
        public OzSMSA_Date(DateTime dateTime)
        {
            Value = dateTime;
        }

        public override string ToString()
        {
            string baseStr = base.ToString();
            // Appends the local culture's rendering of Value, so the text depends on the culture
            // and is not meant for parsing.
            return baseStr + " " + Value.ToString();
        }
    }
    #endregion
    #region SMSA_Enum

    /// <summary>
    /// A segment type consisting of one byte, with multiple bits signalling multiple meaning.
    /// Use this class to exploit object oriented enum-like parameters.
    /// The use is different than language specific enums, since this class encodes values even when they are not
    /// explicitly in the enum definition.
    /// To use this then requires a Typecast, like ((int)EnumType) to be done by the end user.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract(Namespace = "Ozeki", Name = "OzSMSA_Enum")]
    public class OzSMSA_Enum : OzSMSA
    {
        /// <summary>
        /// Constructing does not initialize the default values of the inheriting classes.
        /// </summary>
        public OzSMSA_Enum()
            : base()
        { }

        /// <summary>
        /// The enum type whose values this class represents.
        /// </summary>
        public Type PossibleValues;

        /// <summary>
        /// A getter-setter that returns the encoded values of the EValue getter-setter, even if those values
        /// are not present in the <see cref="PossibleValues"/> enumeration.
        /// </summary>
        public uint UintValue
        {
            get
            {
                //numbers outside of enums are represented as Int32
                return _value;
            }
            set
            {
                _value = value;
                // PossibleValues must be assigned before this setter runs; the derived
                // constructors set it first for this reason. Enum.ToObject also accepts values
                // that are not named in the enum.
                this.EValue = (Enum)Enum.ToObject(this.PossibleValues, value);
            }
        }

        /// <summary>
        /// A getter-setter that can be used to set the Enum style attribute of the UintValue field.
        /// Has a wraparound issue, but solvable by using an Uint value directly. The real value is encoded
        /// to the Uint and not the Enum, since numbers outside of the enum are represented as an <b>int</b> per default.
        /// </summary>
        public Enum EValue
        {
            get
            {
                return _eValue;
            }
            set
            {
                _eValue = value;
                // Calls GetType on the value, so a null value throws. Enums that are neither uint
                // nor byte are unboxed as Int32, and a non-int underlying type such as long would
                // throw here. A negative int wraps, so -1 stores 0xFFFFFFFF.
                var type = Enum.GetUnderlyingType(value.GetType());
                if (type == typeof(UInt32))
                    this._value = (UInt32)(object)value;
                else if (type == typeof(byte))
                    this._value = (byte)(object)value;
                else
                    //all else is reinterpreted from being of type Int32
                    this._value = (UInt32)(Int32)(object)value;
            }
        }

        /// <summary>
        /// A field that stores the true value of the EValue param, in case the enum type is different than a <b>uint</b>.
        /// The values stored may or may not be in the enum.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        private UInt32 _value;
        /// <summary>
        /// A field that stores the actual enum value.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        private Enum _eValue;
    };
    #endregion
    
    #region OzSMSA_MessageClass

    /// <summary>
    /// An integer representing the four different msg classes based on value:
    /// 0 - Class0,
    /// 1 - Class1_Default,
    /// 2 - Class2,
    /// 3 - Class3
    /// WARNING: There is no 'Other' class, which has to be handled by the Data Coding Scheme parameter.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract(Namespace = "Ozeki", Name = "OzSMSA_MessageClass")]
    public class OzSMSA_MessageClass : OzSMSA
    {
        /// <summary>
        /// The message class type enum.
        /// </summary>
        public enum MessageClassType : byte
        {
            /// <summary>
            /// Useful for tasks that will later bother the user.
            /// </summary>
            [OzA_NiceTypeName("Class 0 (Flash SMS)")]
            Class0,
            /// <summary>
            /// Default
            /// </summary>
            [OzA_NiceTypeName("Class 1 (Default, ME specific)")]
            Class1_Default,
            /// <summary>
            /// Saved to SIM
            /// </summary>
            [OzA_NiceTypeName("Class 2 (SIM specific)")]
            Class2,
            /// <summary>
            /// Saved to other sources
            /// </summary>
            [OzA_NiceTypeName("Class 3 (TE specific)")]
            Class3,
            /// <summary>
            /// Message class not present, but value cannot really be null in here.
            /// If not present, then the DCS does not set it to any class.
            /// </summary>
            [OzA_NiceTypeName("Not present")]
            NotPresent
        }

        [System.Runtime.Serialization.DataMember]
        public MessageClassType Value;
        /// <summary>
        /// Convenience function to return Encode()
        /// </summary>
        public int ValueAsInt => this.Encode();
        /// <summary>
        /// Parsing value from int (first two bits parsed, from value directly!).
        /// Sets the value to NotPresent if a class not defined is sent.
        /// </summary>
        /// <param name="i">the integer to parse as a message class</param>
        /// <returns>the input parameter value, as an OzSMSA_MessageClass.MessageClassType enum class</returns>
        public MessageClassType Parse(int i)
        {
            // Only 0-3 are classes; any other input, negatives included, becomes NotPresent.
            switch (i)
            {
                case 0:
                    Value = MessageClassType.Class0;
                    break;
                case 1:
                    Value = MessageClassType.Class1_Default;
                    break;
                case 2:
                    Value = MessageClassType.Class2;
                    break;
                case 3:
                    Value = MessageClassType.Class3;
                    break;
                default:
                    Value = MessageClassType.NotPresent;
                    break;
            }
            return Value;
        }
        /// <summary>
        /// Encodes the current Value to the appropriate int.
        /// </summary>
        /// <returns>the 0-3 int depending on the current value</returns>
        public int Encode()
        {
            switch (Value)
            {
                case MessageClassType.Class0:
                    return 0;
                case MessageClassType.Class1_Default:
                    return 1;
                case MessageClassType.Class2:
                    return 2;
                case MessageClassType.Class3:
                    return 3;
                default:
                    // NotPresent encodes as 0, the same as Class0, so callers must check for
                    // NotPresent themselves, as the DCS Encode does.
                    return 0;
            }
        }
    }

    #endregion

    #region OzPDU_SMS_MO_FirstOctet
    /// <summary>
    /// This first part of PDU is always there. It contains information of PDU type, VPF and some other.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract(Namespace = "Ozeki", Name = "OzPDU_SMS_MO_FirstOctet")]
    public class OzPDU_SMS_MO_FirstOctet : OzMsgAList
    {
        /// <summary>
        /// Normal getter-setter
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public OzSMSA_TP_RP TP_RP;
        /// <summary>
        /// Normal getter-setter
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public OzSMSA_TP_UDHI TP_UDHI;
        /// <summary>
        /// Normal getter-setter
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public OzSMSA_TP_SRR TP_SRR;
        /// <summary>
        /// Normal getter-setter
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public OzSMSA_TP_VPF TP_VPF;
        /// <summary>
        /// Normal getter-setter
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public OzSMSA_TP_RD TP_RD;
        /// <summary>
        /// Normal getter-setter
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public OzSMSA_TP_MTI_MO TP_MTI;
        /// <summary>
        /// Normal getter-setter
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public OzSMSA_TP_MMS TP_MMS;
        /// <summary>
        /// Normal getter-setter
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public OzSMSA_TP_MTI_MT TP_MT;

        /// <summary>
        /// Function that parses the first octet value and splits it up into OzPDU_SMS_MO_FirstOctet elements.
        /// </summary>
        /// <param name="FirstOctet">Value of the first octet.</param>
        public virtual void Parse(int FirstOctet)
        {
            // Masks take bits high to low: 0x80 is RP, 0x40 UDHI, 0x20 SRR, 0x18 VPF, 0x04 RD and
            // 0x03 MTI. Example: 0x11 gives VPF 2 and MTI 1, with all else 0.
            TP_RP.Parse((FirstOctet & 0x80) >> 7);   // First bit.
            TP_UDHI.Parse((FirstOctet & 0x40) >> 6); // Second bit.
            TP_SRR.Parse((FirstOctet & 0x20) >> 5);  // Third bit.
            TP_VPF.Parse((FirstOctet & 0x18) >> 3);  // Fourth and fifth bit.
            TP_RD.Parse((FirstOctet & 0x04) >> 2);   // Sixth bit.
            TP_MTI.Parse((FirstOctet & 0x03));       // Seventh and eigth bit.
        }

        /// <summary>
        /// Encode the elements to the first octet integer value.
        /// </summary>
        /// <returns>The first octet value</returns>
        public virtual int Encode()
        {
            // Mirrors Parse bit for bit. TP_MMS and TP_MT take no part in the octet value, so they
            // do not survive a Bytes round trip.
            return (TP_RP.Encode() << 7) |
                    (TP_UDHI.Encode() << 6) |
                    (TP_SRR.Encode() << 5) |
                    (TP_VPF.Encode() << 3) |
                    (TP_RD.Encode() << 2) |
                    (TP_MTI.Encode());
        }

        /// <summary>
        /// Decoding function that reads the PDU and splits it up to the OzPDU_SMS_MO_FirstOctet elements.
        /// </summary>
        /// <param name="pdu">PDU input.</param>
        /// <param name="errorMessage">@outputs an error string, if the decoding fails</param>
        /// <returns></returns>
        public virtual bool Decode(ref string pdu, ref string errorMessage)
        {
            if (pdu.Length > 0)
            {
                // Each field's Decode works on the same string in turn, and their results and
                // messages are ignored. The ChopChar afterwards consumes one more char, which
                // OzSMSA_MO_MessageType.Decode does not do.
                TP_MT.Decode(ref pdu, ref errorMessage);
                TP_MMS.Decode(ref pdu, ref errorMessage);
                TP_VPF.Decode(ref pdu, ref errorMessage);
                TP_SRR.Decode(ref pdu, ref errorMessage);
                TP_UDHI.Decode(ref pdu, ref errorMessage);
                TP_RP.Decode(ref pdu, ref errorMessage);
                CyneTraStrings.ChopChar(ref pdu);

                return true;
            }
            else
            {
                errorMessage = "Cannot find message type field in PDU.";
                return false;
            }
        }


        /// <summary>
        /// Constructing doesn't set fields to any defaults, unless explicitly initialized.
        /// </summary>
        public OzPDU_SMS_MO_FirstOctet()
            : base()
        {
        }


        /// <summary>
        /// Initializes the class on creating/loading.
        /// This override is added, so that fields and objects may be initialized even if the constructor was not called.
        /// Constructors are not called for OzSerializable classes necessarily on deserialization,
        /// the fields of the class are directly initialized instead of the constructors.
        /// </summary>
        /// <param name="createAction">how and when the class was initialized/Loaded/Created, this override ignores this parameter</param>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            // Runs on creation and also on load, because deserialization can skip constructors.
            // Without it the TP fields would stay null and Parse would throw.
            this.Init();

            base.InitLoadedOrCreated(createAction);
        }

        /// <summary>
        /// Don't use this function.
        /// Used to initialize the class when created or loaded.
        /// </summary>
        private void Init()
        {
            // The ?? keeps a field that was already deserialized and creates only the missing
            // ones, so each one is registered exactly once per Init call.
            this.AddAttr(TP_RP ?? (TP_RP = new OzSMSA_TP_RP()));
            this.AddAttr(TP_UDHI ?? (TP_UDHI = new OzSMSA_TP_UDHI()));
            this.AddAttr(TP_SRR ?? (TP_SRR = new OzSMSA_TP_SRR()));
            this.AddAttr(TP_VPF ?? (TP_VPF = new OzSMSA_TP_VPF()));
            this.AddAttr(TP_RD ?? (TP_RD = new OzSMSA_TP_RD()));
            this.AddAttr(TP_MTI ?? (TP_MTI = new OzSMSA_TP_MTI_MO()));
            this.AddAttr(TP_MMS ?? (TP_MMS = new OzSMSA_TP_MMS()));
            this.AddAttr(TP_MT ?? (TP_MT = new OzSMSA_TP_MTI_MT()));
        }

        /// <summary>
        /// Normal bytes getter-setter
        /// </summary>
        public override byte[] Bytes
        {
            get
            {
                return new byte[] { (byte)this.Encode() };
            }
            set
            {
                base.Bytes = value;
                // Tests base.Bytes after assignment, so an empty array leaves the fields
                // unchanged.
                if (base.Bytes.Length > 0)
                {
                    this.Parse(base.Bytes[0]);
                }
            }
        }
    }
    #endregion
    #region OzPDU_SMS_MO_MessageType
    /// <summary>
    /// A segment of a PDU, containing OzSMS_tp_s with values for the Message Type.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract(Namespace = "Ozeki", Name = "OzSMSA_MO_MessageType")]
    public class OzSMSA_MO_MessageType : OzMsgAList
    {
        /// <summary>
        /// None of the values are initialized in the constructor, only the current OzSMSA_TP_ classes provided.
        /// </summary>
        public OzSMSA_MO_MessageType()
            : base()
        {
            // The fields are built and registered here in the constructor, so unlike the first
            // octet class they can be null after a load that skips constructors.
            TP_MT = this.AddAttr<OzSMSA_TP_MTI_MT>();
            TP_MMS = this.AddAttr<OzSMSA_TP_MMS>();
            TP_VPF = this.AddAttr<OzSMSA_TP_VPF>();
            TP_SRR = this.AddAttr<OzSMSA_TP_SRR>();
            TP_UDHI = this.AddAttr<OzSMSA_TP_UDHI>();
            TP_RP = this.AddAttr<OzSMSA_TP_RP>();
        }
        /// <summary>
        /// Normal getter-setter.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public OzSMSA_TP_MTI_MT TP_MT
        { get; set; }
        /// <summary>
        /// Normal getter-setter.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public OzSMSA_TP_MMS TP_MMS
        { get; set; }
        /// <summary>
        /// Normal getter-setter.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public OzSMSA_TP_VPF TP_VPF
        { get; set; }
        /// <summary>
        /// Normal getter-setter.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public OzSMSA_TP_SRR TP_SRR
        { get; set; }
        /// <summary>
        /// Normal getter-setter.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public OzSMSA_TP_UDHI TP_UDHI
        { get; set; }
        /// <summary>
        /// Normal getter-setter.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public OzSMSA_TP_RP TP_RP
        { get; set; }

        public bool Decode(ref string pdu, ref string errorMessage)
        {
            if (pdu.Length > 0)
            {
                TP_MT.Decode(ref pdu, ref errorMessage);
                TP_MMS.Decode(ref pdu, ref errorMessage);
                TP_VPF.Decode(ref pdu, ref errorMessage);
                TP_SRR.Decode(ref pdu, ref errorMessage);
                TP_UDHI.Decode(ref pdu, ref errorMessage);
                TP_RP.Decode(ref pdu, ref errorMessage);

                return true;
            }
            else
            {
                errorMessage = "Cannot find message type field in PDU.";
                return false;
            }
        }
    }
    #endregion

    #region OzSMSA_TP_NPI
    /// <summary>
    /// Egy Alcim tipus
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract(Namespace = "Ozeki", Name = "OzSMSA_TP_NPI")]
    public class OzSMSA_NPI : OzSMSA_Enum
    {
        /// <summary>
        /// Enum value of the current NPI.
        /// </summary>
        public enum NpiName
        {
            [OzA_NiceTypeName("Undefined (0x00)")]
            Unknown = 0x0,
            [OzA_NiceTypeName("ISDN (0x01)")]
            ISDN = 0x1,
            [OzA_NiceTypeName("Data (0x02)")]
            Data = 0x2,
            [OzA_NiceTypeName("Telex (0x03)")]
            Telex = 0x3,
            [OzA_NiceTypeName("LandMobile (0x06)")]
            LandMobile = 0x6,
            [OzA_NiceTypeName("National (0x08)")]
            National = 0x8,
            [OzA_NiceTypeName("Private (0x09)")]
            Private = 0x9,
            /// <summary>
            /// Several labels do not match their values: ERMES is 0xA, Internet 0xE and WAPClientId
            /// 0x12. Their numbers must stay as written, since they are what gets encoded.
            /// </summary>
            [OzA_NiceTypeName("ERMES (0x10)")]
            ERMES = 0xA,
            [OzA_NiceTypeName("Internet (0x14)")]
            Internet = 0xE,
            [OzA_NiceTypeName("WAP Client ID (0x18)")]
            WAPClientId = 0x12

        }
        /// <summary>
        /// Normal getter-setter.
        /// </summary>
        public NpiName Value
        {
            get
            {
                return (NpiName)EValue;
            }
            set
            {
                EValue = value;
            }
        }

        /// <summary>
        /// Ti. megnevezes
        /// </summary>
        /// <returns>A megnevezes</returns>
        public override string GetDescription() { return "Npi - number plan indication"; }


        /// <summary>
        /// Constructor.
        /// </summary>
        public OzSMSA_NPI()
            : base()
        {
            PossibleValues = typeof(NpiName);
            // Sets EValue after PossibleValues so that UintValue can be built with the right type.
            // EValue itself does not read PossibleValues.
            EValue = NpiName.ISDN;
        }

        /// <summary>
        /// Constructor with uint value.
        /// </summary>
        /// <param name="value">the uint value to set the class as</param>
        public OzSMSA_NPI(uint value)
            : this()
        {
            this.UintValue = value;
        }

        /// <summary>
        /// Constructor with NpiName value.
        /// </summary>
        /// <param name="name">the NpiName enum</param>
        public OzSMSA_NPI(NpiName name)
            : this()
        {
            this.EValue = name;
        }
        public override string ToString()
        {
            return OzA_NiceTypeName.Get(EValue);
        }
    }
    #endregion


    
    #region OzSMSA_SCA_Address

    /// <summary>
    /// The provider of SMS services. The service center can be contacted to envelope SMS messages
    /// (with or without additional services such as receipts).
    /// It can also provide SMS message forwarding for mobile devices that are not able to receive them.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract(Namespace = "Ozeki", Name = "OzSMSA_SCA_Address")]
    public class OzSMSA_SCA_Address : OzSMSA_Address
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public OzSMSA_SCA_Address()
        {
            Length = new OzSMSA_SCA_Length();
        }


        /// <summary>
        /// Normal getter-setter for the two main data.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public OzSMSA_SCA_Length Length
        { get; set; }
        /// <summary>
        /// Normal getter-setter for the two main data.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string Value
        { get; set; }


        /// <summary>
        /// Normal getter-setter that encodes the Value and sets the Length appropriately using the CyneTraStrings.
        /// Decoding the byte value involves using an intermediary byte
        /// array, to which the Bytes setter is called, saving the results to the Value field.
        /// See CyneTraString.ConcatByteArrays and CyneTraStrings.EncodePhone number.
        /// </summary>
        public override byte[] Bytes
        {
            set
            {
                base.Bytes = value;
            }
            get
            {
                // The length prefix is the byte count of the encoded number, while Length.Value is
                // set one higher; these two must not be confused when changing either.
                byte[] num = CyneTraStrings.EncodePhoneNumber(Value, false);
                Length.Value = (byte)(num.Length + 1);
                return CyneTraStrings.ConcatByteArrays(new byte[] { (byte)num.Length }, num);
            }
        }

        /// <summary>
        /// Decodes from input byte array: Length and Value accordingly.
        /// Decoding and separating of bytes to ints is done with the CyneTra functions.
        /// The regex.Match(string) function is used to determine whether the number is a valid telephone number
        /// afterwards.
        /// </summary>
        /// <param name="pdu">the byte array to decode encoded values from</param>
        /// <param name="errorMessage">@outputs an error string if the decoding was not successful</param>
        /// <returns>true, if the decoding was successful, false otherwise</returns>
        public override bool Decode(ref string pdu, ref string errorMessage)
        {
            if (pdu.Length > 0)
            {
                // First chop the service center length (this is hexa encoded).
                Length.Value = (byte)CyneTraStrings.ChopChar(ref pdu);
            }
            else
            {
                errorMessage = "Cannot find service center address in PDU.";
                return false;
            }

            // Length.Value counts bytes here, the type byte included, unlike the digit count in
            // OzSMSA_Address.Decode. A strict greater-than is used, so the length must leave at
            // least one char over.
            if (pdu.Length > Length.Value) // inside of the smsc length
            {
                if (Length.Value > 0)
                {
                    // Chop of string including the SCA number and set the pdu string.
                    string smscSegment = CyneTraStrings.ChopBytes(ref pdu, Length.Value);
                    // Convert service center number to string
                    this.Value = CyneTraSms.DecodePhoneNumber(Length.Value, smscSegment);

                    System.Text.RegularExpressions.Regex regex;
                    // Check if it is real phone number or not.
                    string checkPhoneNumber = this.Value;
                    // A leading plus is dropped so that only digits are checked. The match result
                    // becomes the return value, so a non-numeric centre address fails without
                    // setting errorMessage.
                    if (checkPhoneNumber.StartsWith("+"))
                    {
                        checkPhoneNumber = checkPhoneNumber.Substring(1);
                    }
                    regex = new System.Text.RegularExpressions.Regex(@"^[0-9][0-9]*$");
                    return regex.Match(checkPhoneNumber).Success;
                }

                // Zero length means no service centre address is present, which counts as success
                // with Value left unchanged.
                return true;
            }

            errorMessage = "Cannot find service center address in PDU.";
            return false;
        }
    }
    #endregion
    #region OzSMSA_SCA_Length

    /// <summary>
    /// Length of the service center address.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract(Namespace = "Ozeki", Name = "OzSMSA_SCA_Length")]
    public class OzSMSA_SCA_Length : OzSMSA_1Byte
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public OzSMSA_SCA_Length()
        {
        }
    }
    #endregion


    /// <summary>
    /// Alcim tipus
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract(Namespace = "Ozeki", Name = "OzSMSA_TP_TON")]
    public class OzSMSA_TON : OzSMSA_Enum
    {
        /// <summary>
        /// Enum class for the current parameter.
        /// </summary>
        public enum TonName
        {
            [OzA_NiceTypeName("Undefined (0x00)")]
            Unknown = 0x0,
            [OzA_NiceTypeName("International (0x01)")]
            International = 0x1,
            [OzA_NiceTypeName("National (0x02)")]
            National = 0x2,
            [OzA_NiceTypeName("NetworkSpecific (0x03)")]
            NetworkSpecific = 0x3,
            [OzA_NiceTypeName("SubscriberNumber (0x04)")]
            SubscriberNumber = 0x4,
            [OzA_NiceTypeName("Alphanumeric (0x05)")]
            Alphanumeric = 0x5,
            [OzA_NiceTypeName("Abbreviated (0x06)")]
            Abbreviated = 0x6,
            [OzA_NiceTypeName("Reserved (0x07)")]
            Reserved = 0x7
        }
        /// <summary>
        /// Normal getter-setter.
        /// </summary>
        public TonName Value
        {
            get
            {
                return (TonName)EValue;
            }
            set
            {
                EValue = value;
            }
        }

        /// <summary>
        /// Ti. megnevezes
        /// </summary>
        /// <returns>A megnevezes</returns>
        public override string GetDescription() { return "TON: Type of Number"; }


        /// <summary>
        /// Constructor.
        /// </summary>
        public OzSMSA_TON()
            : base()
        {
            PossibleValues = typeof(TonName);
            // The default TON is International, but both Address constructors immediately create a
            // fresh TON, and Set overwrites it when a number is given.
            EValue = TonName.International;
        }
        /// <summary>
        /// Constructor with uint.
        /// </summary>
        /// <param name="value">the uint to set the class</param>
        public OzSMSA_TON(uint value)
            : this()
        {
            this.UintValue = value;
        }
        /// <summary>
        /// Constructor with TonName parameter.
        /// </summary>
        /// <param name="name">the value to set the class enum</param>
        public OzSMSA_TON(TonName name)
            : this()
        {
            this.EValue = name;
        }
        /// <summary>
        /// Normal getter-setter for the byte value.
        /// </summary>
        public override byte[] Bytes
        {
            get
            {
                // Only two fixed bytes are produced: 0x5B for International and 0x51 for every
                // other TON, including Alphanumeric and Unknown.
                if (Value == TonName.International)
                    return new byte[] { 0x5B };
                else
                    return new byte[] { 0x51 };
            }
            set
            {
                base.Bytes = value;
            }
        }
        public override string ToString()
        {
            return OzA_NiceTypeName.Get(EValue);
        }
    }
    #region OzSMSA_TP_CDL

    [Serializable]
    [System.Runtime.Serialization.DataContract(Namespace = "Ozeki", Name = "OzSMSA_TP_CDL")]
    public class OzSMSA_TP_CDL : OzSMSA_1Bit
    {
        /// <summary>
        /// Ti. megnevezes
        /// </summary>
        /// <returns>A megnevezes</returns>
        public override string GetDescription() { return "Command Data Length"; }
    }
    #endregion
    #region OzSMSA_TP_CD

    [Serializable]
    [System.Runtime.Serialization.DataContract(Namespace = "Ozeki", Name = "OzSMSA_TP_CD")]
    public class OzSMSA_TP_CD : OzSMSA_Bytes
    {
        /// <summary>
        /// Ti. megnevezes
        /// </summary>
        /// <returns>A megnevezes</returns>
        public override string GetDescription() { return "Command Data"; }
    }
    #endregion
    #region OzSMSA_TP_CT

    [Serializable]
    [System.Runtime.Serialization.DataContract(Namespace = "Ozeki", Name = "OzSMSA_TP_CT")]
    public class OzSMSA_TP_CT : OzSMSA_1Bit
    {
        /// <summary>
        /// Ti. megnevezes
        /// </summary>
        /// <returns>A megnevezes</returns>
        public override string GetDescription() { return "Command Type"; }
    }
    #endregion
    #region OzSMSA_TP_DA

    [Serializable]
    [System.Runtime.Serialization.DataContract(Namespace = "Ozeki", Name = "OzSMSA_TP_DA")]
    public class OzSMSA_TP_DA : OzSMSA_Address
    {
        /// <summary>
        /// Ti. megnevezes
        /// </summary>
        /// <returns>A megnevezes</returns>
        public override string GetDescription() { return "Destination Address"; }
    }
    #endregion
    #region OzSMSA_TP_DCS

    /// <summary>
    /// Data Coding Scheme PDU param.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract(Namespace = "Ozeki", Name = "OzSMSA_TP_DCS")]
    public class OzSMSA_TP_DCS : OzSMSA_1Byte
    {
        /// <summary>
        /// The coding group of the current DCS, always called CG1-6. CG3 is reserved.
        /// verbose descriptions added as a comment for this enum bacause of language limitations.
        /// </summary>
        public enum CodingGroupType
        {
            /// <summary>
            /// general data coding.
            /// </summary>
            CG1_General_Data_Coding,
            /// <summary>
            /// message marked for automatic deletion.
            /// </summary>
            CG2_Message_Marked_for_Automatic_Deletion,
            /// <summary>
            /// reserved.
            /// </summary>
            CG3_Reserved,
            /// <summary>
            /// message waiting indication, discard message.
            /// </summary>
            CG4_Message_Waiting_Info_Discard_Message,
            /// <summary>
            /// message waiting indication, store message.
            /// </summary>
            CG5_Message_Waiting_Info_Store_Message,
            /// <summary>
            /// data coding/message class.
            /// </summary>
            CG6_Data_Coding_Message_Class
        };
        /// <summary>
        /// Different enum type, due to udhi preset indications.
        /// </summary>
        public enum IndicationType
        {
            VoiceMail = 0,
            Fax = 1,
            Email = 2,
            Other = 3,
            Undefined = 4
        }

        [System.Runtime.Serialization.DataMember]
        public CodingGroupType CodingGroup;
        [System.Runtime.Serialization.DataMember]
        public OzSMSA_MessageClass MessageClass;
        [System.Runtime.Serialization.DataMember]
        public OzSMSA_Charset CharSet;
        /// <summary>
        /// The message is compressed, set to false or true appropriately
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public bool Compressed;
        /// <summary>
        /// Delete message after reading, if set to true, as opposed to storing the message.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public bool DeleteAfterReading;
        /// <summary>
        /// Allowing the message writing/reading indications to turn on/off the indicator light.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public bool IndicationActive;
        /// <summary>
        /// Reserved based on Coding Group value within the DCS.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public bool Reserved;
        /// <summary>
        /// The type of the indicator ling, based on the UDHI messages.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public IndicationType Indication;

        /// <summary>
        /// Parsing function for the DCS PDU param.
        /// </summary>
        /// <param name="DCS">the input byte to parse</param>
        public void Parse(byte DCS)
        {
            // Value is written before any branch so the raw byte survives, and the CG3 reserved
            // case later re-encodes exactly this byte. Groups are tested independently, so a byte
            // in 0x40-0x7F first runs the bit-7-clear branch and then has CodingGroup overwritten
            // with CG3_Reserved.
            base.Value = DCS;
            if ((DCS & (0x80)) == 0x00)
            {
                //General Data Coding or Message Marked as Automatic Deletion 
                //--> available only when bit 7, 6, 5 of the DCS is 0
                //Set CG1 or CG2
                if ((DCS & (0x40)) > 0x00)
                {
                    DeleteAfterReading = true;
                    CodingGroup = CodingGroupType.CG2_Message_Marked_for_Automatic_Deletion;
                }
                else
                {
                    DeleteAfterReading = false;
                    CodingGroup = CodingGroupType.CG1_General_Data_Coding;
                }

                if ((DCS & (0x20)) > 0x00)
                {
                    Compressed = true;
                }
                else
                {
                    Compressed = false;
                }

                // When bit 4 is clear, the low two bits are not read as a class, and NotPresent
                // records that. Encode then leaves bit 4 and bits 1-0 clear.
                if ((DCS & 0x10) == 0)
                {
                    //If bit 4 == 0, the Message Class do not mean anything.
                    MessageClass.Value = OzSMSA_MessageClass.MessageClassType.NotPresent;
                }
                else
                {
                    //Else, messages in "Default meaning" Message on Classes are allowed.
                    //Set two first bits into MessageClass...
                    MessageClass.Parse(DCS & 0x03);
                }

                // Bits 3-2 select the charset: 0x00 gives GSM 7-bit, 0x04 gives 8-bit binary, 0x08
                // gives UCS2 and 0x0C gives Undefined. Example: 0x18 has bit 4 set, charset 2 and
                // class 0, so it decodes to UCS2 Class0.
                int charSetNum = (DCS & 0x0C) >> 2;
                //Next to of the possible situations are presented here:
                switch (charSetNum)
                {
                    case 0: CharSet.Value = OzSMSA_Charset.CharsetType.GSM_7bit; break;
                    case 1: CharSet.Value = OzSMSA_Charset.CharsetType.Binary_8bit; break;
                    case 2: CharSet.Value = OzSMSA_Charset.CharsetType.GSM_UCS2_16bit; break;
                    case 3: CharSet.Value = OzSMSA_Charset.CharsetType.Undefined; break;
                }
            }
            //All of the following possible states could get this coding without the first if clause as well:
            if (((DCS & 0xF0) >= 0x40) & ((DCS & 0xF0) <= 0xB0))
            {
                CodingGroup = CodingGroupType.CG3_Reserved;
                base.Value = DCS;
            }
            // Indication is reset to Undefined on every parse, so only a message waiting byte
            // (nibble C, D or E) leaves it set to something else.
            Indication = OzSMSA_TP_DCS.IndicationType.Undefined;
            if (((DCS & 0xF0) == 0xC0) || ((DCS & 0xF0) == 0xD0) || ((DCS & 0xF0) == 0xE0))
            {
                //Message Waiting Indication Group:
                //--> available only when bit 7, 6 of the DCS is 1 and bit 5 of the DCS is 0
                //Same as before but with a small change:
                //examining if there are discard messages or store messages:
                if (DCS >= 0xC0 && DCS <= 0xCF)
                    CodingGroup = CodingGroupType.CG4_Message_Waiting_Info_Discard_Message;
                // Nibbles D and E both map to the store group; nibble E marks the UCS2 variant,
                // which is picked up further down through CharSet. Example: 0xE9 gives CG5,
                // IndicationActive true and Fax.
                if (DCS >= 0xD0 && DCS <= 0xEF)
                    CodingGroup = CodingGroupType.CG5_Message_Waiting_Info_Store_Message;

                // Look for the fourth bit to set the indication functionality;
                if ((DCS & 0x8) == 0)
                    IndicationActive = false;
                else
                    IndicationActive = true;

                // Look for the fifth bit to show that fourth bit was reserved; check error later.
                if ((DCS & 0x4) > 0x00)
                {
                    Reserved = true;
                }
                else
                {
                    Reserved = false;
                }

                //Determine which is active.
                switch (DCS & 0x3)
                {
                    case 0x0:
                        Indication = OzSMSA_TP_DCS.IndicationType.VoiceMail;
                        break;
                    case 0x1:
                        Indication = OzSMSA_TP_DCS.IndicationType.Fax;
                        break;
                    case 0x2:
                        Indication = OzSMSA_TP_DCS.IndicationType.Email;
                        break;
                    case 0x3:
                        Indication = OzSMSA_TP_DCS.IndicationType.Other;
                        break;
                }

                // Within the message waiting groups only the charset tells nibble D from nibble E,
                // and Encode relies on this to pick between 0x20 and 0x10.
                if ((DCS & 0xF0) == 0xE0)
                    CharSet.Value = OzSMSA_Charset.CharsetType.GSM_UCS2_16bit;
                else
                    CharSet.Value = OzSMSA_Charset.CharsetType.GSM_7bit;
            }

            // Check if data coding group or message class group:
            // --> available only when bit 7, 6, 5, 4 of the DCS is 1
            //Set the Coding group, Charset and messageclass appropriately.
            if ((DCS & 0xF0) == 0xF0)
            {
                // In this group bit 3 is kept in Reserved and bit 2 chooses only between 8-bit and
                // GSM 7-bit, so UCS2 cannot be expressed here. Example: 0xF5 decodes to
                // Binary_8bit Class1_Default.
                CodingGroup = CodingGroupType.CG6_Data_Coding_Message_Class;

                if ((DCS & 0x08) > 0)
                {
                    Reserved = true;
                }
                else
                {
                    Reserved = false;
                }

                if ((DCS & 0x04) > 0)
                {
                    CharSet.Value = OzSMSA_Charset.CharsetType.Binary_8bit;
                }
                else
                {
                    CharSet.Value = OzSMSA_Charset.CharsetType.GSM_7bit;
                }

                MessageClass.Parse(DCS & 0x03);
            }
        }
        /// <summary>
        /// Encodes the current DCS elements into a single byte.
        /// </summary>
        /// <returns>the byte representing the current DCS elements</returns>
        public byte Encode()
        {
            // Encode rebuilds the byte from the parsed fields alone, except in CG3, where the
            // stored raw byte is returned unchanged. Round trip example: parsing 0x11 (class bit,
            // class 1) and encoding gives 0x11 again.
            int DCS = 0;
            
            switch (CodingGroup)
            {
                case CodingGroupType.CG1_General_Data_Coding:
                case CodingGroupType.CG2_Message_Marked_for_Automatic_Deletion:
                    DCS |= CyneTraStrings.BoolToInt(DeleteAfterReading) << 6;
                    DCS |= CyneTraStrings.BoolToInt(Compressed) << 5;

                    // Bit 4 is set whenever a class is present, and the class bits are ORed in
                    // only in that case, because NotPresent would otherwise encode as class 0.
                    bool mCI = !(MessageClass.Value == OzSMSA_MessageClass.MessageClassType.NotPresent);
                    DCS |= CyneTraStrings.BoolToInt(mCI) << 4;
                    
                    switch (CharSet.Value)
                    {
                        case OzSMSA_Charset.CharsetType.Binary_8bit:
                            DCS |= 0x4; break;
                        case OzSMSA_Charset.CharsetType.GSM_UCS2_16bit:
                            DCS |= 0x8; break;
                        case OzSMSA_Charset.CharsetType.Undefined:
                            DCS |= 0xC; break;
                        default:
                            break;
                    }

                    if (MessageClass.Value != OzSMSA_MessageClass.MessageClassType.NotPresent)
                    {
                        DCS |= MessageClass.Encode();
                    }
                    break;
                case CodingGroupType.CG3_Reserved:
                    // Reads the stored byte directly, not the overridden Value getter, since that
                    // getter calls Encode and would recurse without end.
                    DCS = base.Value;
                    break;
                case CodingGroupType.CG4_Message_Waiting_Info_Discard_Message:
                case CodingGroupType.CG5_Message_Waiting_Info_Store_Message:
                    // Both waiting groups share 0xC0. The discard group adds nothing more, so it
                    // always encodes with nibble C.
                    DCS |= 0xC0;
                    if (CodingGroup == CodingGroupType.CG5_Message_Waiting_Info_Store_Message)
                    {
                        //Message coding group is store message
                        if (CharSet.Value == OzSMSA_Charset.CharsetType.GSM_UCS2_16bit)
                        {
                            DCS |= 0x20;
                        }
                        else
                        {
                            // The store group uses nibble D for GSM 7-bit and nibble E for UCS2,
                            // the reverse of the charset test in Parse. Example: CG5 with UCS2
                            // gives 0xE0 plus the indication bits.
                            DCS |= 0x10;
                        }
                    }

                    DCS |= CyneTraStrings.BoolToInt(IndicationActive) << 3;
                    DCS |= CyneTraStrings.BoolToInt(Reserved) << 2;

                    switch (Indication)
                    {
                        case OzSMSA_TP_DCS.IndicationType.VoiceMail:
                            break;
                        case OzSMSA_TP_DCS.IndicationType.Fax:
                            DCS |= 0x1;
                            break;
                        case OzSMSA_TP_DCS.IndicationType.Email:
                            DCS |= 0x2;
                            break;
                        case OzSMSA_TP_DCS.IndicationType.Other:
                            DCS |= 0x3;
                            break;
                    }
                    break;
                case CodingGroupType.CG6_Data_Coding_Message_Class:
                    // The charset bit is set only for Binary_8bit, so any other charset encodes as
                    // GSM 7-bit in this group.
                    DCS |= 0xF0;
                    DCS |= CyneTraStrings.BoolToInt(Reserved) << 3;
                    DCS |=  CyneTraStrings.BoolToInt((CharSet.Value == OzSMSA_Charset.CharsetType.Binary_8bit)) << 2;

                    DCS |= MessageClass.Encode();
                    break;
            }

            // Stores the encoded byte so base.Value always matches the current fields; CG3 depends
            // on this stored byte.
            base.Value = (byte)DCS;
            return (byte)DCS;
        }

        /// <summary>
        /// Decodes the input bytes to set the class values. Uses the Bytes get property by default to encode data.
        /// Decodes from the first byte of the input array, if available.
        /// </summary>
        /// <param name="bytes">the byte array to encode into values in the class</param>
        /// <param name="errorMessage">@outputs an error string if the decoding was not successful</param>
        /// <returns>returns true, if the encoded data was valid</returns>
        public override bool Decode(byte[] bytes, ref string errorMessage)
        {
            // Reads bytes[0] without a length check, so an empty array throws here instead of
            // returning false like OzSMSA_Int.Decode does.
            Parse(bytes[0]);
            return true;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public OzSMSA_TP_DCS()
        {
            // These defaults make Encode return 0x11 (bit 4 plus class 1, GSM 7-bit) before any
            // Parse call. MessageClass and CharSet must exist before Parse, which writes into them
            // without creating them.
            CodingGroup = CodingGroupType.CG1_General_Data_Coding;
            DeleteAfterReading = false;
            Compressed = false;
            MessageClass = new OzSMSA_MessageClass();
            MessageClass.Value = OzSMSA_MessageClass.MessageClassType.Class1_Default;
            Reserved = false;
            CharSet = new OzSMSA_Charset();
            CharSet.Value = OzSMSA_Charset.CharsetType.GSM_7bit;
            IndicationActive = true;
        }
        /// <summary>
        /// Ti. megnevezes
        /// </summary>
        /// <returns>A megnevezes</returns>
        public override string GetDescription() { return "Data Coding Scheme"; }

        /// <summary>
        /// Normal getter-setter. Wraparound functionality present in setter, decoding occurs from input.
        /// </summary>
        public override byte Value {
            get
            {
                // The getter re-encodes on every read and the setter re-parses, so Value and the
                // decoded fields cannot drift apart.
                return Encode();
            }
            set
            {
                Parse(value);
            }
        }
    }
    #endregion

    #region OzSMSA_TP_DT

    /// <summary>
    /// Discharge time segment of the PDU.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract(Namespace = "Ozeki", Name = "OzSMSA_TP_DT")]
    public class OzSMSA_TP_DT : OzSMSA_Date
    {
        /// <summary>
        /// Normal getter-setter
        /// </summary>
        public TimeSpan ReceivedTimeZone
        { get; set; }

        /// <summary>
        /// Function for decoding which is overrided
        /// </summary>
        /// <param name="pdu">PDU input.</param>
        /// <param name="errorMessage">@outputs an error string, if the decoding fails</param>
        /// <returns>true, if the timestamp was decoded, false otherwise</returns>
        public override bool Decode(ref string pdu, ref string errorMessage)
        {
            // Needs more than 7 chars and consumes 7 bytes through ChopBytes, which is the same
            // length measure the address decoders use.
            if (pdu.Length > 7) // Date is 7
            {
                // Grab the segment, set string.
                string dateSegment = CyneTraStrings.ChopBytes(ref pdu, 7);
                TimeSpan timeZone;
                // The zone is returned apart from the DateTime, because DateTime here carries no
                // offset.
                this.Value = CyneTraStrings.DecodeDateTime(dateSegment, out timeZone);
                this.ReceivedTimeZone = timeZone;
                return true;
            }
            else
            {
                errorMessage = "Cannot find discharge timestamp in PDU.";
                return false;
            }
        }
        /// <summary>
        /// Ti. megnevezes
        /// </summary>
        /// <returns>A megnevezes</returns>
        public override string GetDescription() { return "Discharge Time"; }
    }
    #endregion
    #region OzSMSA_TP_FCS

    [Serializable]
    [System.Runtime.Serialization.DataContract(Namespace = "Ozeki", Name = "OzSMSA_TP_FCS")]
    public class OzSMSA_TP_FCS : OzSMSA_1Bit
    {
        /// <summary>
        /// Ti. megnevezes
        /// </summary>
        /// <returns>A megnevezes</returns>
        public override string GetDescription() { return "Failure Cause"; }
    }
    #endregion
    #region OzSMSA_TP_LP

    [Serializable]
    [System.Runtime.Serialization.DataContract(Namespace = "Ozeki", Name = "OzSMSA_TP_LP")]
    public class OzSMSA_TP_LP : OzSMSA_1Bit
    {
        /// <summary>
        /// Ti. megnevezes
        /// </summary>
        /// <returns>A megnevezes</returns>
        public override string GetDescription() { return "Loop prevention"; }
    }
    #endregion
}
