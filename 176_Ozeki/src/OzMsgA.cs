/*
 * Serves as a base message PDU whose text form is the nice type name from its entity description;
 * GetDescription supplies that text, and ToString returns it.
 */
using System;

namespace Ozeki
{
    using System.Runtime.Serialization;

    //-----------------------------------------------------------------------------------------//
    //  OzMsgA.
    //-----------------------------------------------------------------------------------------//
    [Serializable]
    [DataContract(Name = "OzMsgA", Namespace = "Ozeki")]
    public class OzMsgA : OzPDU
    {
        public OzMsgA()
        {
        }

        /// <summary>
        /// Virtual, so a subclass that overrides it also changes what ToString returns.
        /// </summary>
        public virtual String GetDescription()
        {
            return EntityDescription.NiceTypeName;
        }
        public override string ToString()
        {
            return GetDescription();
        }
    }
}
