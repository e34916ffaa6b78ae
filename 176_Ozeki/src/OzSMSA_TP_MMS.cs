/*
 * Reads the More Messages to Send flag from bit 0x04 of the PDU's first character into the
 * inherited BoolValue.
 */
namespace Ozeki
{
    using System.Runtime.Serialization;
    
    [System.Serializable()]
    [DataContract(Name="OzSMSA_TP_MMS", Namespace="Ozeki")]
    public class OzSMSA_TP_MMS : OzSMSA_1Bit
    {
        public override bool Decode(ref string pdu, ref string errorMessage)
        {
            // Only inspects the first character and leaves it in pdu for other flag fields; the
            // mask yields 0 or 4, so default is never reached.
            switch (pdu[0] & 0x04)
            {
                case 0:
                    this.BoolValue = false;
                    return true;
                case 4:
                    this.BoolValue = true;
                    return true;
                default:
                    return false;
            }
        }

        public override string GetDescription()
        {
            return "More Messages to Send";
        }
    }
}
