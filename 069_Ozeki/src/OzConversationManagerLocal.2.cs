/*
 * Process-wide conversation manager: the first read of Instance builds it under a lock. Its
 * constructor registers it as the default manager for OzConversation and makes it persistent. It
 * also publishes message-added and message-viewed events and forwards outgoing messages to the
 * chat client.
 */
using System;

namespace Ozeki
{
    [OzA_NiceTypeName("Local Conversations")]
    [OzA_Description("Supervise conversations")]
    [OzA_Icon("OzConversationManager.svg")]
    public class OzConversationManagerLocal : OzConversationManagerBase
    {
        public const string Conversation_icon = "OzConversationManager.svg";
        private static OzConversationManagerLocal _instance;

        /// <summary>
        /// True only for a recipient other than the sender whose domain is localhost and whose
        /// station is empty, the "%" wildcard or this computer's station ID.
        /// </summary>
        private bool IsLocalRecipient(OzC senderUser, string recipient)
        {
            if (senderUser.ID == recipient)
                return false;
            //same user - dont send messages like this

            string d = CyneTraStrings.GetDomain(recipient);
            string s = CyneTraStrings.GetStation(recipient);

            if (d != "localhost")
                return false;
            //its for another domain.
            if ((s == "") || (s == "%") || (s == OzFeatureMyComputer.StationID))
                return true;
            //its for another station.

            return false;
            //none of the above tests passed - this test fails
        }

        public event EventHandler<OzEventArgs<OzConversation, OzMessage>> OnMessageAdded;
        public void CallOnMessageAdded(OzConversation conv, OzMessage msg)
        {
            OzEventArgsExtension.Raise(OnMessageAdded, this, new OzEventArgs<OzConversation, OzMessage>(conv, msg), null);
        }

        public event EventHandler<OzEventArgs<OzConversation, OzMessage, OzFriend>> OnMessageViewed;
        public void CallOnMessageViewed(OzConversation conv, OzMessage msg, OzFriend viewedby)
        {
            OzEventArgsExtension.Raise(OnMessageViewed, this, new OzEventArgs<OzConversation, OzMessage, OzFriend>(conv, msg, viewedby), null);
        }

        /// <summary>
        /// Raises no event; the message goes to the chat network through the account, with
        /// shortLived passed on.
        /// </summary>
        public void CallOnSendMessage(OzConversation conv, OzMessage msg, bool shortLived = false)
        {
            OzChatClient.Instance.SendMessageToChatNetwork_ThroughAccount(conv, msg, shortLived);
        }

        #region for singleton
        private static readonly object _sync = new object();
        #endregion

        public static OzConversationManagerLocal Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from creating two
                // managers.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzConversationManagerLocal();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzConversationManagerLocal()
        {

            // Registration and persistence run once, since the private constructor is reached only
            // from Instance.
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzConversation), this, true);
            this.MakePersistent("P2P", "P2P_Conversations", "Conversation");
        }
    }
}
