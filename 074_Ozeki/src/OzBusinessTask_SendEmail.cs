/*
 * Runnable e-mail task with To and Text fields. Neither field has DataMember, so data contract
 * serialization leaves them out.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Send e-mail", ShortName = "Email")]
    [OzA_Icon("OzIcon_business_and_people/063-sent.svg")]
    [OzA_Description("Send e-mail to a recipient")]
    [DataContract(Namespace = "Ozeki", Name = "OzBusinessTask_SendEmail")]
    public class OzBusinessTask_SendEmail : OzBusinessTask
    {
        public string To;
        public string Text;
    }
}
