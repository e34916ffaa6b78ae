using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A task type with recipient and text fields, which are marked as data members.
    /// </summary>
    [OzA_NiceTypeName("Send e-mail", ShortName = "Email")]
    [OzA_Icon("OzIcon_business_and_people/063-sent.svg")]
    [OzA_Description("Send e-mail to a recipient")]
    [DataContract(Namespace = "Ozeki", Name = "OzBusinessTaskType_SendEmail")]
    public class OzBusinessTaskType_SendEmail : OzBusinessTaskType
    {
        [DataMember]
        public  string To;
        [DataMember]
        public string Text;
    }
}
