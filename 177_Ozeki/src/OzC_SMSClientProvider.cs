using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Base of the service provider specific SMS clients (Nexmo, Vonage, MessageBird, Galrotro and
    /// the REST providers): an SMS client that is offered among the SMS service provider
    /// connections. Each provider builds its own protocol stack in PerformConnect2.
    /// </summary>
    [DataContract(Name = "OzC_SMSClientProvider", Namespace = "Ozeki")]
    public abstract class OzC_SMSClientProvider : OzC_SMSClient, IOzSMSNetConnection
    {
    }
}
