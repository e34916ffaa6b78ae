using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The first octet of an SMS-STATUS-REPORT (3GPP TS 03.40, 9.2.2.3).
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzPDU_SMS_DR_FirstOctet", Namespace = "Ozeki")]
    public class OzPDU_SMS_DR_FirstOctet : OzPDU_SMS_MO_FirstOctet
    {
    }
}
