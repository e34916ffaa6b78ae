using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Messaging power that lets its owner compose and send new messages.
    /// </summary>
    [OzA_NiceTypeName("Compose", ShortName = "Compose")]
    [OzA_Icon("OzIcon_manufacturing/001-maintenance.svg")]
    [OzA_Description("Compose and send new messages")]
    [DataContract(Name = "OzPowerMessaging_Compose", Namespace = "Ozeki")]
    public class OzPowerMessaging_Compose : OzPowerOfC
    {
    }
}
