using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The tunnel chat service, among the chat services to install (Loader_P2P registers its
    /// type). The tunnels it listens for are the relay controller's (OzControlledTunnel, 173).
    /// </summary>
    [OzA_NiceTypeName("Tunnel listener")]
    [OzA_Description("Accepts tunnel requests of the chat network.")]
    [DataContract(Name = "OzTunnelListener", Namespace = "Ozeki")]
    public class OzTunnelListener : OzC_ChatService
    {
    }
}
