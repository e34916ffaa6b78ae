using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// SMS charset attribute class. Derives from OzSMSA class
    /// </summary>
    [Serializable] 
    [DataContract(Name = "OzSMSA_Charset", Namespace = "Ozeki")]
    public class OzSMSA_Charset : OzSMSA
    {
        /// <summary>
        /// Enumeration of the various SMS charset types
        /// </summary>
        public enum CharsetType : byte
        {
            /// <summary>
            /// The nice-type names are display text only; the numeric values are what is serialised
            /// and cast elsewhere.
            /// </summary>
            [OzA_NiceTypeName("None")]
            /// <summary>
            /// No character set
            /// </summary>
            None = 0x00,

            [OzA_NiceTypeName("GSM 7-bit")]
            /// <summary>
            /// Generic mobile phone charset
            /// </summary>
            GSM_7bit = 0x01,         // supported charsets

            [OzA_NiceTypeName("UCS-2")]
            /// <summary>
            /// Generic mobile phone charset
            /// </summary>
            GSM_UCS2_16bit = 0x02,         // supported charsets

            [OzA_NiceTypeName("Binary 8 bit")]
            /// <summary>
            /// Binary encoding
            /// </summary>
            Binary_8bit = 0x03,

            /// <summary>
            /// Values 0x04 to 0x07 must stay equal to the matching OzSMSTextMessageCharset values,
            /// because the two enums are cast to each other by number.
            /// </summary>
            [OzA_NiceTypeName("ISO 8859-1")]
            ISO_8859_1 = 0x04,
            
            [OzA_NiceTypeName("IA5 AT")]
            /// <summary>
            /// Can be used when sending SMS to mobile network operators via SMPP connection
            /// </summary>
            IA5_AT = 0x05,

            [OzA_NiceTypeName("IA5 AO")]
            /// <summary>
            /// Can be used when sending SMS to mobile network operators via SMPP connection
            /// </summary>
            IA5_A0 = 0x06,

            [OzA_NiceTypeName("UTF8")]
            UTF8 = 0x07,

            [OzA_NiceTypeName("SMSC Default")]
            SMSC_Default = 0x08,//supported charsets

            [OzA_NiceTypeName("Undefined")]
            Undefined = 0x09 	// not supported charset
         }

        /// <summary>
        /// Default constructor assigning GSM_7BIT to its data members
        /// </summary>
        public OzSMSA_Charset() :base()
        {
            // New attributes default to GSM 7-bit, the charset every phone supports.
            this.Value = CharsetType.GSM_7bit;
        }

        /// <summary>
        /// The data memeber holding the value of the attribute
        /// </summary>
        [DataMember]
        public CharsetType Value
        {
            get;
            set;
        }
        /// <summary>
        /// Returns a string holding the name of the message charsets the attribute holds
        /// </summary>
        /// <returns>Returns a string holding the name of the message charsets the attribute holds</returns>
        public override string ToString()
        {
            // Returns the enum member name, for example "GSM_7bit", not the nice-type display
            // name.
            return this.Value.ToString();
        }

    }
}
