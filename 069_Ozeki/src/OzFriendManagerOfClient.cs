/*
 * Singleton friend store for the chat client, persisted to files under "P2P". The constructor
 * registers it and sets up persistence, and setup then restores connection state on the loaded
 * friends and subscribes to deletions in the connection and availability managers. A friend is
 * removed when its connection is deleted or its last matching availability disappears. Each
 * removal also removes that friend's friendships, availabilities and conversations.
 */
using System.Linq;

namespace Ozeki
{
    public class OzFriendManagerOfClient : OzFriendManager
    {
        #region singleton
        /// <summary>
        /// Lock object for the double-checked singleton creation in CreateInstance.
        /// </summary>
        private static readonly object _sync = new object();
        private static OzFriendManagerOfClient _instance;

        public override bool MasterAdd(OzFriend item, OzUpdateEventType eventMode, out string errorMessage)
        {
            return base.MasterAdd(item, eventMode, out errorMessage);
        }

        /// <summary>
        /// Returns the first stored friend that matches, or null when none does.
        /// </summary>
        public OzFriend Get(OzFriend friend)
        {
            var friends = Select().Where(x => x.Matches(friend)).Query();
            if (friends.Count == 0) { return null; }
            return friends[0];
        }

        public static OzFriendManagerOfClient Instance
        {
            get
            {
                if (_instance == null)
                {
                    CreateInstance();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The second null check inside the lock stops two racing callers from both constructing an
        /// instance. setup runs once, right after construction.
        /// </summary>
        public static void CreateInstance()
        {
            if (_instance != null) { return; }
            lock (_sync)
            {
                if (_instance != null) { return; }
                _instance = new OzFriendManagerOfClient();
                _instance.setup();
            }
        }

        private OzFriendManagerOfClient() : base()
        {
            Name = "Friends at client";
            // Registers this manager as the default manager for OzFriend items.
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzFriend), this, true);

            var config = CreatePersistanceFileConfig("P2P", "P2P_FriendsAtClient", "Frnd_");
            // Persisted file names are MD5-hashed rather than taken directly from item keys.
            config.Md5FileNames = true;
            MakePersistent(config);
        }
        #endregion

        /// <summary>
        /// Friends loaded from persistence get their connection state first; the event
        /// subscriptions come after that.
        /// </summary>
        private void setup()
        {
            setupFriendConnectionStates();
            subscribeForCDeletedEvent();
            subscribeAvailabiltyDeleted();
        }

        private void setupFriendConnectionStates()
        {
            var profiles = Select().Query();
            foreach (var item in profiles)
            {
                item.setupConnectionState();
            }
        }

        /// <summary>
        /// New friends get their connection state set before the base add runs, in the same way as
        /// friends loaded in setup.
        /// </summary>
        protected override void CallOnItemAdded(OzFriend item)
        {
            item.setupConnectionState();
            base.CallOnItemAdded(item);
        }

        /// <summary>
        /// Detaches from the other managers' events before base disposal, so deletions elsewhere no
        /// longer reach this instance.
        /// </summary>
        protected override void SafeDispose()
        {
            unsubscribeFromCDeletedEvent();
            unsubscribeAvailabiltyDeleted();
            base.SafeDispose();
        }

        private void subscribeAvailabiltyDeleted()
        {
            OzAvailabilityManagerOfClient.Instance.OnItemDeleted += AvailabilityManager_OnItemDeleted;
        }

        private void unsubscribeAvailabiltyDeleted()
        {
            OzAvailabilityManagerOfClient.Instance.OnItemDeleted -= AvailabilityManager_OnItemDeleted;
        }

        /// <summary>
        /// A friend is removed only when no availability with the same connection ID and address
        /// remains. For example, if two availabilities share the same connection and address,
        /// deleting one leaves the friend in place, and deleting the second removes it.
        /// </summary>
        private void AvailabilityManager_OnItemDeleted(object sender, OzEventArgs<OzAvailability> e)
        {
            var availabilities = OzAvailabilityManagerOfClient.Instance.Select().Where(x => x.ConnectionID == e.Item.ConnectionID && x.Address == e.Item.Address).Query();
            if (availabilities.Count > 0) { return; }

            var friends = Select().Where(x => x.ConnectionID == e.Item.ConnectionID && x.Address == e.Item.Address).Query();
            foreach (var friend in friends)
            {
                OzChatClient.Instance.NotifyRelevantPartiesAboutFriendDelete(friend);
                Remove(friend);
            }
        }

        private void subscribeForCDeletedEvent()
        {
            OzConnectionManager.Instance.OnItemDeleted += ConnectionManager_OnItemDeleted;
        }

        private void unsubscribeFromCDeletedEvent()
        {
            OzConnectionManager.Instance.OnItemDeleted -= ConnectionManager_OnItemDeleted;
        }

        private void ConnectionManager_OnItemDeleted(object sender, OzEventArgs<OzC> e)
        {
            // Rebuilds a friend from the deleted connection so it can be looked up by ID.
            // Connections with no stored friend are ignored.
            var friend = OzFriend.CreateFromC(e.Item);
            if (!ContainsKey(friend.ID)) { return; }
            OzChatClient.Instance.NotifyRelevantPartiesAboutFriendDelete(friend);

            Remove(friend);
        }

        /// <summary>
        /// Runs the cascade (friendships, availabilities, conversations) before calling the base,
        /// which does the actual deletion.
        /// </summary>
        protected override void CallOnItemDeleted(OzFriend friend, bool raiseEvent = true)
        {
            OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Info, "Removing friend: " + friend.ID);
            var friendships = OzFriendshipManagerOfClient.Instance.GetFriendshipsOf(friend);
            OzFriendshipManagerOfClient.Instance.Remove(friendships, true);
            OzAvailabilityManagerOfClient.Instance.RemoveAvailability(friend);
            OzConversationManagerLocal.Instance.RemoveConversations(friend);
            base.CallOnItemDeleted(friend, raiseEvent);
        }
    }
}
