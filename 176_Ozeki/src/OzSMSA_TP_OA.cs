/*
 * An address-type PDU field that adds nothing to its base except the description "Originator
 * Address".
 */
namespace Ozeki
{
    using System;
    using System.Runtime.Serialization;
    
    [System.Serializable()]
    [DataContract(Name="OzSMSA_TP_OA", Namespace="Ozeki")]
    public class OzSMSA_TP_OA : OzSMSA_Address
    {
        public override string GetDescription()
        {
            return "Originator Address";
        }
    }
}
