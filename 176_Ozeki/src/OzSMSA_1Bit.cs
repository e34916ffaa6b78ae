using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Fixed-length SMS attribute class. Allows for one bit long attributes 
    /// (usuallly Boolean values) to be decoded or encoded.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzSMSA_1Bit", Namespace = "Ozeki")]
    public class OzSMSA_1Bit : OzSMSA
    {
        /// <summary>
        /// Encoded value
        /// </summary>
		[DataMember]
		public virtual bool BoolValue
        {
            get;
            set;
        }

        /// <summary>
        /// Sets the value of the attribute from an integer.
        /// </summary>
        /// <param name="i">The integer value to convert</param>
        public virtual void Parse(int i)
		{
            // The integer to bool conversion is left to CyneTraStrings; Encode uses the matching
            // reverse call so values round trip.
            BoolValue = CyneTraStrings.IntToBool(i);
        }
        
        /// <summary>
        /// Return the attribute value encoded as an integer
        /// </summary>
        /// <returns></returns>
        public virtual int Encode()
        {
            return CyneTraStrings.BoolToInt(BoolValue);
        }

        /// <summary>
        /// Set the value from method call
        /// </summary>
        /// <param name="value">Value to be encoded</param>
        public void Set(bool value)
        {
            // Same as setting BoolValue directly.
            BoolValue = value;
        }

        /// <summary>
        /// Get the decoded value of the attribute
        /// </summary>
        /// <returns>The decoded value of the attribute</returns>
        public bool Get()
        {
            return BoolValue;
        }
    }
}
