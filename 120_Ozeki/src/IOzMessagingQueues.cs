namespace Ozeki
{
    /// <summary>
    /// Marks a connection whose message queues are shown and managed by the user.
    /// </summary>
    public interface IOzMessagingQueues
    {
    }
}
