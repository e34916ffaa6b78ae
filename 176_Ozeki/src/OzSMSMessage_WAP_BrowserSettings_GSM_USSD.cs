using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// WAP browser settings over GSM-USSD. The tree holds no content model for it, so it is declared abstract and none is created.
    /// </summary>
    [DataContract(Name = "OzSMSMessage_WAP_BrowserSettings_GSM_USSD", Namespace = "Ozeki")]
    [OzA_NiceTypeName("WAP Browser Settings GSM-USSD", ShortName = "GSM-USSD")]
    [OzA_Icon("OzSMSMessage_WAP_BrowserSettings_GSM_USSD.svg", Mini16x16 = "OzSMSMessage_WAP_BrowserSettingsMini.png")]
    public abstract class OzSMSMessage_WAP_BrowserSettings_GSM_USSD : OzSMSMessage_WAP_BrowserSettings
    {
    }
}
