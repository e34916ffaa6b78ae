namespace Ozeki
{
    /// <summary>
    /// Marks a connection type that can be installed as a chat account.
    /// </summary>
    public interface IOzChatAccount
    {
    }
}
