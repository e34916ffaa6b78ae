/*
 * Holds the Reject Duplicates flag as an RDType; Parse and Encode convert between it and a 0/1
 * bit, and the enum numbers are the reverse of those bits.
 */
namespace Ozeki
{
    using System;
    using System.Runtime.Serialization;
    
    [System.Serializable()]
    [DataContract(Name="OzSMSA_TP_RD", Namespace="Ozeki")]
    public class OzSMSA_TP_RD : OzSMSA_1Bit
    {
        
        [DataMember()]
        public RDType Value;
        
        public override void Parse(int i)
        {
            if (i == 0)
            {
                this.Value = RDType.RD_DoNotRejectDuplicates;
            }
            else
            {
                this.Value = RDType.RD_RejectDuplicates;
            }
        }
        
        public override int Encode()
        {
            // Value 0 is RD_RejectDuplicates and encodes as 1, which Parse maps back to
            // RD_RejectDuplicates; Parse(0) gives RD_DoNotRejectDuplicates, which encodes as 0.
            if (this.Value == 0)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
        
        public override string GetDescription()
        {
            return "Reject Duplicates";
        }
        
        public enum RDType
        {
            RD_RejectDuplicates = 0,
            RD_DoNotRejectDuplicates = 1,
        }
    }
}
