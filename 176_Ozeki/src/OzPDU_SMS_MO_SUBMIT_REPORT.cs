using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// SMS-SUBMIT-REPORT passed back to the sender of a message: its reference (TP_MR), the time
    /// the SMSC took it (TP_SCTS), the discharge time (TP_DT) and the status (TP_ST).
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzPDU_SMS_MO_SUBMIT_REPORT", Namespace = "Ozeki")]
    public class OzPDU_SMS_MO_SUBMIT_REPORT : OzPDU_SMS
    {
        [DataMember] public OzSMSA_TP_SCTS TP_SCTS;
        [DataMember] public OzSMSA_TP_DT TP_DT;
        [DataMember] public OzSMSA_TP_ST TP_ST;

        public OzPDU_SMS_MO_SUBMIT_REPORT()
        {
            TP_SCTS = AddAttr<OzSMSA_TP_SCTS>();
            TP_DT = AddAttr<OzSMSA_TP_DT>();
            TP_ST = AddAttr<OzSMSA_TP_ST>();
        }

        public override string GetDescription()
        {
            return "SMS-SUBMIT-REPORT tells the sender of a message whether the SMSC accepted it.";
        }
    }
}
