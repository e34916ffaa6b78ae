using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Base of the autoreply connections: an SMS application that answers the messages routed to
    /// it. The autoreply type selector lists the types derived from it.
    /// </summary>
    [OzA_NiceTypeName("Autoreply")]
    [DataContract(Name = "OzC_AutoReplyBase", Namespace = "Ozeki")]
    public abstract class OzC_AutoReplyBase : OzC, IOzSMSApplication
    {
    }
}
