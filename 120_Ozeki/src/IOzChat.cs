namespace Ozeki
{
    /// <summary>
    /// Marks a connection that takes part in chat conversations.
    /// </summary>
    public interface IOzChat
    {
    }
}
