/*
 * Keeps the relay controller's conversations as one shared, file-backed collection. Instance
 * creates it lazily on first access, and the private constructor names it and sets up its file
 * storage, so every caller works on the same stored set.
 */
namespace Ozeki
{
    /// <summary>
    /// Conversations at relay kept by the relay controller of this station, stored in files under P2P/P2P_ConversationsAtRelay.
    /// </summary>
    public class OzConversationManagerOfRelay : OzConversationManagerBase
    {
        private static readonly object _sync = new object();
        private static OzConversationManagerOfRelay _instance;

        public static OzConversationManagerOfRelay Instance
        {
            get
            {
                // The outer check skips the lock once the manager exists; the inner check stops
                // two threads that both saw null from each building a manager.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzConversationManagerOfRelay();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzConversationManagerOfRelay()
        {
            Name = "Conversations at relay";
            var config = CreatePersistanceFileConfig("P2P", "P2P_ConversationsAtRelay", "Conv_");
            config.Md5FileNames = true;
            MakePersistent(config);
        }
    }
}
