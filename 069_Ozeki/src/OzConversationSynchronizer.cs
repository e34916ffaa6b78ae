namespace Ozeki
{
    /// <summary>
    /// Asks the conversation synchronizer of the relay (POST /convsync, 173) for the
    /// conversations of a chat account after its login. The requests and the server are 173's,
    /// which this build does not hold yet: the request is logged only.
    /// </summary>
    public class OzConversationSynchronizer
    {
        private static readonly object _sync = new object();
        private static OzConversationSynchronizer _instance;

        public static OzConversationSynchronizer Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;
                lock (_sync)
                {
                    if (_instance == null)
                        _instance = new OzConversationSynchronizer();
                }
                return _instance;
            }
        }

        public void send_ConversationsOf_Req(OzChatAccount account)
        {
            OzLogger.Log(account.LogSource, LogLevel.Debug, "Conversations of " + account.NameAtDomain + " are not requested from a conversation synchronizer: none is built.");
        }
    }
}
