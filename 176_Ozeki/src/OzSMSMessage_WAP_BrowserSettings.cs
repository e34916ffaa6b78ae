using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// WAP browser settings sent by WAP push; the subclasses name the bearer. The tree holds no content model for it, so it is declared abstract and none is created.
    /// </summary>
    [DataContract(Name = "OzSMSMessage_WAP_BrowserSettings", Namespace = "Ozeki")]
    [OzA_NiceTypeName("WAP Browser Settings", ShortName = "WAP Browser")]
    [OzA_Icon("OzSMSMessage_WAP_BrowserSettings.svg", Mini16x16 = "OzSMSMessage_WAP_BrowserSettingsMini.png")]
    [KnownType(typeof(OzSMSMessage_WAP_BrowserSettings_GPRS))]
    [KnownType(typeof(OzSMSMessage_WAP_BrowserSettings_GSM_CSD))]
    [KnownType(typeof(OzSMSMessage_WAP_BrowserSettings_GSM_SMS))]
    [KnownType(typeof(OzSMSMessage_WAP_BrowserSettings_GSM_USSD))]
    [KnownType(typeof(OzSMSMessage_WAP_BrowserSettings_IS136_CSD))]
    public abstract class OzSMSMessage_WAP_BrowserSettings : OzWapPushBinarySMSMessage
    {
    }
}
