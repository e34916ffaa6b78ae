using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Fixed-length SMS attribute class. Allows for one byte long attributes to be decoded or encoded.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzSMSA_1Byte", Namespace = "Ozeki")]
    public class OzSMSA_1Byte : OzSMSA
    {
        /// <summary>
        /// The encoded value of the attribute
        /// </summary>
        [field: DataMember(Name = "Value")]
        public virtual byte Value
        {
            get;
            set;
        }

        /// <summary>
        /// Decodes a byte array holding the attribute data
        /// </summary>
        /// <param name="bytes">Input byte array</param>
        /// <param name="errorMessage">Out parameter setting an error message when encountering error</param>
        /// <returns>Status indicating successfull decoding</returns>
		public override bool Decode(byte[] bytes, ref string errorMessage)
		{
            // Only the first byte is used; extra bytes are ignored, and an empty array is the only
            // failure case.
            if (bytes.Length == 0)
            {
                errorMessage = "Could not decode byte value, because the input was empty";
                return false;
            }
			Value = bytes[0];
			return true;
		}

        /// <summary>
        /// Decodes a byte string holding the attribute data
        /// </summary>
        /// <param name="pdu"></param>
        /// <param name="errorMessage"></param>
        /// <returns>Status indicating successfull decoding</returns>
        public override bool Decode(ref string pdu, ref string errorMessage)
		{
			// Removes one character from the front of pdu and keeps its low 8 bits as the value.
			byte b = (byte)CyneTraStrings.ChopChar(ref pdu);
            return Decode(new byte[] { b }, ref errorMessage);
		}

        /// <summary>
        /// Returns a byte array holding the attribute data
        /// </summary>
        public override byte[] Bytes
		{
			get
			{
                // Always a one-byte array built from Value, so whatever was passed to the setter
                // beyond the first byte is not returned.
                return new byte[] { Value };
			}
			set
			{
                base.Bytes = value;
                // An empty array leaves Value at its previous value instead of throwing.
                if (value.Length != 0)
                {
                    Value = value[0];
                }
			}

		}
    }
}
