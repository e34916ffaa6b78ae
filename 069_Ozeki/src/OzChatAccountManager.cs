/*
 * Keeps the persistent collection of chat accounts, looked up by NameAtDomain, and mirrors each
 * account as a friend entry in the client's friend manager. Friends are created when an account is
 * added and when stored accounts finish loading. A friend is removed with its account only if no
 * friendship still matches it. The single instance is created on first use and gets a name, file
 * persistence and default-manager status. It is also subscribed to HTTP session destruction, so
 * every account drops a destroyed session.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzChatAccountManager : OzItemManager<OzChatAccount>
    {
        public bool TryFindChatAccount(string usernameAtDomain, out OzChatAccount chatAccount)
        {
            chatAccount = FindChatAccount(usernameAtDomain);
            return chatAccount != null;
        }

        /// <summary>
        /// Queries all accounts. When several share the name, the first returned one wins, and null
        /// means none was found.
        /// </summary>
        public OzChatAccount FindChatAccount(string usernameAtDomain)
        {
            List<OzChatAccount> chatAccounts = Select().Where(x => x.NameAtDomain == usernameAtDomain).Query();
            if (chatAccounts.Count == 0)
                return null;

            return chatAccounts[0];
        }

        /// <summary>
        /// A null password leaves the stored one untouched. A differing non-null password replaces
        /// it and is persisted through UpdateItem.
        /// </summary>
        public OzChatAccount FindOrCreateChatAccount(string usernameAtDomain, string password = null)
        {
            List<OzChatAccount> chatAccounts = Select().Where(x => x.NameAtDomain == usernameAtDomain).Query();
            if (chatAccounts.Count == 0)
                return createChatAccount(usernameAtDomain, password);

            OzChatAccount chatAccount = chatAccounts[0];
            // The client app retrieves passwords from the server once,
            // at the very start of the process lifetime.
            // The exception is this function,
            // where a freshly received password can override that initial password. 
            if (password != null)
            {
                if (chatAccount.Password == password)
                    // Nothing changed. This is the most likely possibility.
                    return chatAccount;
                else
                {
                    chatAccount.Password = password;
                    UpdateItem(chatAccount);
                }
            }
            return chatAccount;
        }

        OzChatAccount createChatAccount(string usernameAtDomain, string password)
        {
            string account;
            string domain;
            // The user@domain text is split into the account's Name and Domain.
            CyneTraStrings.GetUsernameAndDomain(usernameAtDomain, out account, out domain);
            OzChatAccount newm = new OzChatAccount();
            newm.Name = account;
            newm.Domain = domain;
            newm.Password = password;
            Add(newm);
            return newm;
        }

        /// <summary>
        /// Finds the account through the connection of the session's user instead of by name. It
        /// returns false only when there is no such connection, and then account stays null.
        /// </summary>
        public bool FindChatAccount(OzHttpRequestParams r, out OzChatAccount account)
        {
            account = null;
            OzC c = OzConnectionManager.Instance[r.Session.UserID];
            if (c == null)
                return false;
            // The conversation host power is installed on the connection before its account power
            // is read.
            c.PowerHost.InstallPower(typeof(OzPowerChat_ConversationHost));
            OzPowerAccount poac = c.PowerHost.GetPower<OzPowerAccount>();
            account = poac.Account;
            return true;
        }

        public override bool MasterAdd(OzChatAccount item, OzUpdateEventType eventMode, out string errorMessage)
        {
            // The friend is created whatever the base add returns, and the base result is passed
            // back unchanged.
            bool ret = base.MasterAdd(item, eventMode, out errorMessage);
            this.createFriend(item);
            return ret;
        }

        void createFriend(OzChatAccount account)
        {
            OzFriend friend = OzFriend.CreateFromAccount(account);
            OzFriendManagerOfClient.Instance.FindOrCreateFriend(friend);
        }

        /// <summary>
        /// Friends for all loaded accounts exist before listeners hear that loading has completed.
        /// </summary>
        protected override void CallOnLoadCompleted()
        {
            createFriends();
            base.CallOnLoadCompleted();
        }

        void createFriends()
        {
            List<OzChatAccount> accounts = Select().Query();
            foreach (var x in accounts)
                createFriend(x);
        }

        public override bool MasterRemove(OzChatAccount item, bool raiseEvent, bool DisposeAfterRemove)
        {
            removeFriendIfNoLongerRelevant(item);
            return base.MasterRemove(item, raiseEvent, DisposeAfterRemove);
        }

        /// <summary>
        /// A friend built from the account serves only as a lookup key. The stored matching friend
        /// is removed only when no friendship matches it, so a contact who is still in a friendship
        /// survives the account's removal.
        /// </summary>
        void removeFriendIfNoLongerRelevant(OzChatAccount account)
        {
            OzFriend f = OzFriend.CreateFromAccount(account);
            OzFriend ffound = OzFriendManagerOfClient.Instance.Get(f);
            if (ffound == null)
                return;

            // Check if it is referenced by a friendship
            var count = OzFriendshipManagerOfClient.Instance.Select().Where(x => x.Matches(ffound)).Query().Count;
            if (count > 0)
                return;

            OzFriendManagerOfClient.Instance.Remove(ffound);
        }

        void setupSessionMonitoring()
        {
            OzHttpSessionManager.Instance.OnSessionDestroyed += Instance_OnSessionDestroyed;
        }


        /// <summary>
        /// Every account is asked to disconnect the destroyed session's ID, whether or not it used
        /// that session.
        /// </summary>
        void Instance_OnSessionDestroyed(object sender, OzEventArgs<OzHttpSession> e)
        {
            var cs = Select().Query();
            foreach (var x in cs)
                x.DisconnectSession(e.Item.ID);
        }


        static readonly object _sync = new object();
        static OzChatAccountManager _instance;
        /// <summary>
        /// The OzChatAccountManager instance.
        /// </summary>
        public static OzChatAccountManager Instance
        {
            get
            {
                // Double-checked locking, with setup also inside the lock, so exactly one instance
                // is created and configured before any caller gets it.
                if (_instance == null)
                    lock (_sync)
                        if (_instance == null)
                        {
                            _instance = new OzChatAccountManager();
                            _instance.setup();
                        }
                return _instance;
            }
        }

        private OzChatAccountManager()
        {
        }

        void setup()
        {
            Name = "Chat accounts";
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzChatAccount), this, true);
            var cfg = CreatePersistanceFileConfig("P2P", "P2P_ChatAccounts", "cacc_");
            // Set before MakePersistent so that hashed file names apply when persistence starts.
            cfg.Md5FileNames = true;
            MakePersistent(cfg);

            setupSessionMonitoring();
        }
    }
}
