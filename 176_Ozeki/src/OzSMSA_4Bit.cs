using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Fixed-length SMS attribute class. Allows for 4 bit long attributes
    /// to be decoded or encoded.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzSMSA_4Bit", Namespace = "Ozeki")]
    public class OzSMSA_4Bit : OzSMSA
    {
               
    }
}
