using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// WAP browser settings over GPRS. The tree holds no content model for it, so it is declared abstract and none is created.
    /// </summary>
    [DataContract(Name = "OzSMSMessage_WAP_BrowserSettings_GPRS", Namespace = "Ozeki")]
    [OzA_NiceTypeName("WAP Browser Settings GPRS", ShortName = "GPRS")]
    [OzA_Icon("OzSMSMessage_WAP_BrowserSettings_GPRS.svg", Mini16x16 = "OzSMSMessage_WAP_BrowserSettingsMini.png")]
    public abstract class OzSMSMessage_WAP_BrowserSettings_GPRS : OzSMSMessage_WAP_BrowserSettings
    {
    }
}
