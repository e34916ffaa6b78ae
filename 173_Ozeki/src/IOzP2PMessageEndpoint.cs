namespace Ozeki
{
    /// <summary>
    /// A service of this station that takes P2P user-to-user messages addressed to it (the domain
    /// controller and the relay controller). Returns true when the message was handled.
    /// </summary>
    public interface IOzP2PMessageEndpoint
    {
        bool OnP2PMessageReceived(OzPDU_U2U pdu);
    }
}
