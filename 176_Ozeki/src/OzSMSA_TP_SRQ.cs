namespace Ozeki
{
    using System;
    using System.Runtime.Serialization;
    
    [System.Serializable()]
    [DataContract(Name="OzSMSA_TP_SRQ", Namespace="Ozeki")]
    public class OzSMSA_TP_SRQ : OzSMSA_1Bit
    {
        public override string GetDescription()
        {
            return "Status Report Qualifier";
        }
    }
}
