/*
 * A one-bit PDU field that adds nothing to its base except the description text "Message Number".
 */
namespace Ozeki
{
    using System;
    using System.Runtime.Serialization;
    
    [System.Serializable()]
    [DataContract(Name="OzSMSA_TP_MN", Namespace="Ozeki")]
    public class OzSMSA_TP_MN : OzSMSA_1Bit
    {
        public override string GetDescription()
        {
            return "Message Number";
        }
    }
}
