namespace Ozeki
{
    /// <summary>
    /// Marks a connection that answers conversation open/close system messages by subscribing or unsubscribing the sender (see OzMH_SystemMessages).
    /// </summary>
    public interface IOzMH_SubscriptionHandler
    {
    }
}
