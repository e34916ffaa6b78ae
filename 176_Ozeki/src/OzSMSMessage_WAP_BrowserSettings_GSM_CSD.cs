using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// WAP browser settings over GSM-CSD. The tree holds no content model for it, so it is declared abstract and none is created.
    /// </summary>
    [DataContract(Name = "OzSMSMessage_WAP_BrowserSettings_GSM_CSD", Namespace = "Ozeki")]
    [OzA_NiceTypeName("WAP Browser Settings GSM-CSD", ShortName = "GSM-CSD")]
    [OzA_Icon("OzSMSMessage_WAP_BrowserSettings_GSM_CSD.svg", Mini16x16 = "OzSMSMessage_WAP_BrowserSettings_GSM_CSDMini.png")]
    public abstract class OzSMSMessage_WAP_BrowserSettings_GSM_CSD : OzSMSMessage_WAP_BrowserSettings
    {
    }
}
