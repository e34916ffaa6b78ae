namespace Ozeki
{
    /// <summary>
    /// The participants of the conversations (OzConversation.Participants selects from it), kept
    /// under P2P/P2P_ConversationParticipants with MD5-hashed file names, like the friends at
    /// client (OzFriendManagerOfClient).
    /// </summary>
    public class OzConversationParticipantManager : OzItemManager<OzFriend>
    {
        private static readonly object _sync = new object();
        private static OzConversationParticipantManager _instance;

        public static OzConversationParticipantManager Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;
                lock (_sync)
                {
                    if (_instance == null)
                        _instance = new OzConversationParticipantManager();
                }
                return _instance;
            }
        }

        private OzConversationParticipantManager()
        {
            Name = "Conversation participants";
            var config = CreatePersistanceFileConfig("P2P", "P2P_ConversationParticipants", "Prt_");
            config.Md5FileNames = true;
            MakePersistent(config);
        }
    }
}
