using System;
using System.Runtime.Serialization;


namespace Ozeki
{
    /// <summary>
    /// Basic SMS attribute class that is derived from OzMsgA.
    /// It is used as base class to construct fixed-length attributes.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzSMSA", Namespace = "Ozeki")]
    public class OzSMSA : OzMsgA
    {
        /// <summary>
        /// Decodes a byte array holding the attribute data
        /// </summary>
        /// <param name="bytes">Input byte array</param>
        /// <param name="errorMessage">Out parameter setting an error message when encountering error</param>
        /// <returns>Status indicating successfull decoding</returns>
		public virtual bool Decode( byte[] bytes, ref string errorMessage )
		{
			// Base attributes carry no data, so decoding always succeeds; fixed-length subclasses
			// override this.
			return true;
		}

        /// <summary>
        /// Decodes a byte string holding the attribute data
        /// </summary>
        /// <param name="pdu"></param>
        /// <param name="errorMessage"></param>
        /// <returns>Status indicating successfull decoding</returns>
		public virtual bool Decode( ref string pdu, ref string errorMessage )
		{
			// Takes the string by ref so overrides can remove the characters they consume from the
			// front.
			return true;
		}

        /// <summary>
        /// Overriden method returning a string describing the function of the attribute
        /// </summary>
        /// <returns></returns>
		public override string GetDescription()
		{
            // Generic text returned unless a subclass overrides it.
            return "This is an SMS attribute";
		}
	}
}
