/*
 * Holds the fields of a concatenated-message user data header element: the reference number shared
 * by all parts, the total part count and this part's sequence number.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [Serializable]
    [DataContract(Name = "OzUDHE_Concatenated", Namespace = "Ozeki")]
    public class OzUDHE_Concatenated : OzUDHE
    {
        [DataMember]
        public ushort MessageReferenceNumber;

        [DataMember]
        public byte TotalNumberOfParts;

        [DataMember]
        public byte SequenceNumber;

        public OzUDHE_Concatenated() { }

        /// <summary>
        /// Sets only the reference number; the total part count and sequence number stay at zero.
        /// </summary>
        public OzUDHE_Concatenated(byte value)
        {
            MessageReferenceNumber = value;
        }

        /// <summary>
        /// Hands the raw bytes to the OzUDHE constructor.
        /// </summary>
        public OzUDHE_Concatenated(byte[] value)
            : base(value)
        {
        }
    }
}
