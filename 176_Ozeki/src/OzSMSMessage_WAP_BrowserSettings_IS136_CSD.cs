using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// WAP browser settings over IS-136-CSD. The tree holds no content model for it, so it is declared abstract and none is created.
    /// </summary>
    [DataContract(Name = "OzSMSMessage_WAP_BrowserSettings_IS136_CSD", Namespace = "Ozeki")]
    [OzA_NiceTypeName("WAP Browser Settings IS-136-CSD", ShortName = "IS-136-CSD")]
    [OzA_Icon("OzSMSMessage_WAP_BrowserSettings_IS136_CSD.svg", Mini16x16 = "OzSMSMessage_WAP_BrowserSettingsMini.png")]
    public abstract class OzSMSMessage_WAP_BrowserSettings_IS136_CSD : OzSMSMessage_WAP_BrowserSettings
    {
    }
}
