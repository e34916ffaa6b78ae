namespace Ozeki
{
    /// <summary>
    /// Whether a connection takes part in messaging: normal connections send and receive messages
    /// through their messaging power, non-messaging ones (e.g. plain apps) have no queues.
    /// </summary>
    public enum OzMessagingModeType
    {
        [OzA_NiceTypeName("Messaging")]
        Mod_Execute_Normal = 0,

        [OzA_NiceTypeName("No messaging")]
        NonMessaging = 1
    }
}
