using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// SyncML synchronisation settings sent by WAP push. The tree holds no content model for it, so it is declared abstract and none is created.
    /// </summary>
    [DataContract(Name = "OzSMSMessage_WAP_OTA_SyncML_Settings", Namespace = "Ozeki")]
    [OzA_NiceTypeName("SyncML Settings", ShortName = "SyncML")]
    [OzA_Icon("OzSMSMessage_WAP_OTA_SyncML_Settings.svg", Mini16x16 = "OzSMSMessage_WAP_OTA_SyncML_SettingsMini.png")]
    public abstract class OzSMSMessage_WAP_OTA_SyncML_Settings : OzWapPushBinarySMSMessage
    {
    }
}
