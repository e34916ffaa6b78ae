using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// WAP browser settings over GSM-SMS. The tree holds no content model for it, so it is declared abstract and none is created.
    /// </summary>
    [DataContract(Name = "OzSMSMessage_WAP_BrowserSettings_GSM_SMS", Namespace = "Ozeki")]
    [OzA_NiceTypeName("WAP Browser Settings GSM-SMS", ShortName = "GSM-SMS")]
    [OzA_Icon("OzSMSMessage_WAP_BrowserSettings_GSM_SMS.svg", Mini16x16 = "OzSMSMessage_WAP_BrowserSettingsMini.png")]
    public abstract class OzSMSMessage_WAP_BrowserSettings_GSM_SMS : OzSMSMessage_WAP_BrowserSettings
    {
    }
}
