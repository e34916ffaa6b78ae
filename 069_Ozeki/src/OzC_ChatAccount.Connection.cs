/*
 * A chat connection that logs a chat account into the chat network and carries messages both ways.
 * PerformConnect runs configureAccount, which reuses or replaces the shared account object, and
 * then StartMessaging, which subscribes to the account's events and logs in; a successful login
 * marks the connection as connected. Outgoing messages arrive in In, are forked, re-addressed to
 * chat IDs and sent through the account. Incoming chat messages are forked, re-addressed for local
 * routing and passed to Msg.Out. A Friends tab shows the account's friends and is redrawn whenever
 * the account changes or a friendship update arrives while the connection is started.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzC_ChatAccount", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Ozeki chat account", ShortName = "Chat")]
    [OzA_Description(
        "Connect to Ozeki Chat to send chat messages and push notifications free of charge to mobile clients. " +
        "Setup your own on-premises chat server or use Ozeki's chat service free of charge. More information is available at " +
        "<a href='https://chatservice.example'>https://chatservice.example</a>",
        DescriptionTitle = "Chat connections",
        Order = -895)]
    [OzA_Icon("OzIcon_social_media/030-website-1.svg")]
    public partial class OzC_ChatAccount : OzC, IOzSMSNetConnection, IOzMonitored, IOzDisplayName, IOzChatAccount
    {
        public override string CreateName(Type t)
        {
            return OzManagedItem_NameMaker.CreateNameByType(t, this);
        }

        /// <summary>
        /// Backing field for Account. Going through the setter also redraws the friends tab.
        /// </summary>
        OzChatAccount _account;
        public OzChatAccount Account
        {
            get
            {
                return _account;
            }
            set
            {
                _account = value;
                updateFriendList();
            }
        }

        /// <summary>
        /// Returns false when credentials are missing. An existing account whose name or password
        /// no longer matches is unsubscribed, logged out and removed before a fresh one is created;
        /// _started is reset so StartMessaging logs the new account in.
        /// </summary>
        bool configureAccount()
        {
            if (isLiveAccount())
            {
                if (isLiveAccountMatches())
                    return true;

                //Account is deleted or the username is changed. It has to be removed to create a new one.
                unsubscribeAccountEvents();
                Account.ClearPassword();
                Account.Logout();
                OzChatAccountManager.Instance.Remove(Account);
            }

            // Credentials are checked only after a stale account has been removed, so clearing the
            // username or password also drops the old account.
            if (string.IsNullOrEmpty(NameAtDomain) || string.IsNullOrEmpty(Password))
                return false;

            // The setter also refreshes the friends tab.
            Account = OzChatAccountManager.Instance.FindOrCreateChatAccount(NameAtDomain, Password);
            _started = false;
            return true;
        }

        /// <summary>
        /// NameAtDomain is derived from the username and the workspace, so changing either of them,
        /// or the password, counts as a mismatch and forces a new account.
        /// </summary>
        bool isLiveAccountMatches()
        {
            if (Account == null)
                return false;

            if (Account.NameAtDomain != NameAtDomain)
                return false;

            if (Account.Password != Password)
                return false;

            return true;
        }

        bool isLiveAccount()
        {
            if (Account == null)
                return false;

            return true;
        }


        //============
        // IOzDisplayName

        public string GetDisplayName()
        {
            // Shows the username as typed, not the hashed chat ID.
            return UserName;
        }

        //============

        [DataMember]
        [OzA_Details_ControlTable("Workspace", Label = "Workspace", Section = "Chat")]
        [OzA_Form(
            "Workspace",
            GroupBox = "Account",
            TabPage = "General",
            Order = 30,
            Type = typeof(OzGPC_TextBox),
            Description = "Please provide the workspace name. This is the hostname of the chat server you wish to use. You can download and setup your own chatserver by visiting https://chatservice.example",
            Popup = "To use the chat network, you need to connect to a chat server. You can use chatserver.example as your chat server or you can setup your own.",
            Label = "Workspace",
            LabelPosition = OzA.LabelPosition.Above)]
        public string Workspace
        {
            get
            {
                return _workspace;
            }
            set
            {
                // A null or empty workspace leaves Domain at its previous value.
                _workspace = value;
                if (!string.IsNullOrEmpty(_workspace))
                {
                    Domain = removeHttps(_workspace);
                }
            }
        }

        [DataMember]
        [OzA_Details_ControlTable("UserName", Label = "Login", Section = "Chat")]
        [OzA_Form(
            "UserName",
            GroupBox = "Account",
            TabPage = "General",
            Order = 35,
            Type = typeof(OzGPC_TextBox),
            Description = "Please provide the username and password to connect to the chat network. Username should be in user@domain format.",
            Popup = "To use the chat network, create your chat domain. More information is available at www.chatdomain.example.",
            Label = "Username (E-mail)",
            LabelPosition = OzA.LabelPosition.Above)]
        public string UserName
        {
            get
            {
                return _username;
            }
            set
            {
                _username = value;
                // An empty username leaves the item name unchanged.
                if (!string.IsNullOrEmpty(_username))
                {
                    // The item name is the MD5 of the username, the same hash NameAtDomain uses
                    // for the chat ID.
                    this.Name = CyneTraStrings.md5(value);
                }
            }
        }

        [OzA_Details_ControlTable("NameAtDomain", Label = "Chat ID", Section = "Chat")]
        [OzA_Form("NameAtDomain", Visibility = OzVisibility.Hidden)]
        public override string NameAtDomain
        {
            get
            {
                // With no username there is no chat ID, and the empty string makes
                // configureAccount refuse to create an account.
                if (string.IsNullOrEmpty(UserName))
                    return "";

                string md5_username = CyneTraStrings.md5(UserName);

                // Reading the chat ID can write to the object: an empty workspace is replaced by
                // the default, and that also sets Domain.
                if (string.IsNullOrEmpty(Workspace))
                    Workspace = "chatserver.example";

                return md5_username + "@" + removeHttps(Workspace);
            }
        }

        private string removeHttps(string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;

            string withoutScheme = s;
            if (withoutScheme.StartsWith("http://"))
            {
                withoutScheme = withoutScheme.Substring(7);
            }
            if (withoutScheme.StartsWith("https://"))
            {
                withoutScheme = withoutScheme.Substring(8);
            }

            return withoutScheme;
        }

        /// <summary>
        /// The password is compared with the live account's password when connecting, so editing it
        /// replaces the account on the next connect.
        /// </summary>
        [DataMember]
        [OzA_Form(
            "AccountPassword",
            GroupBox = "Account",
            TabPage = "General",
            Order = 40,
            Type = typeof(OzGPC_PasswordBox),
            Label = "Password",
            LabelPosition = OzA.LabelPosition.Above)]
        public string Password { get; set; }

        protected override void CreateDefaultConfig()
        {
            base.CreateDefaultConfig();

            // Messaging events and message details are not logged by default.
            this.Config.CanLogMessagingEvents = false;
            this.Config.CanLogMessageDetails = false;
            // Setting Workspace also sets Domain through its setter.
            Workspace = "chatserver.example";
        }

        protected override bool IsLogToFile()
        {
            return true;
        }

        /// <summary>
        /// Passive mode: the connection logs in and waits for the chat network rather than polling.
        /// </summary>
        public override OzConnectionMode ConnectionMode { get { return OzConnectionMode.Passive; } }

        public override OzDeliveryReportMethod IsDeliveryReportRequested()
        {
            // Chat messages never request delivery reports through this connection.
            return OzDeliveryReportMethod.None;
        }

        protected override void PerformConnect()
        {
            // Without credentials the connection just stays idle. No login is attempted and no
            // disconnected event is raised here.
            if (!configureAccount())
                return;

            StartMessaging();
        }

        protected override void PerformDisconnect()
        {
            StopMessaging();
        }

        protected override void StartImplementation()
        {
            // Paired with StopImplementation. Leaving a subscription behind would keep redrawing
            // the friends tab after the connection stops.
            OzFriendshipManagerOfClient.Instance.OnItemUpdated += Friendlist_Updated;
        }

        protected override void StopImplementation()
        {
            OzFriendshipManagerOfClient.Instance.OnItemUpdated -= Friendlist_Updated;
        }

        /// <summary>
        /// A fork with a new ID is sent, so the local message keeps its own routing; the original
        /// addresses survive as tags.
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            OzMessage msg = task.Message.Fork();
            msg.CreateNewID();

            // The original addresses are copied into tags before setTo and
            // setFromAddressesForChatNetwork overwrite the routing fields.
            msg.Tags.AddTag("FromConnectionOriginal", task.Message.FromConnection);
            msg.Tags.AddTag("FromAddressOriginal", task.Message.FromAddress);
            msg.Tags.AddTag("ToConnectionOriginal", task.Message.ToConnection);
            msg.Tags.AddTag("ToAddressOriginal", task.Message.ToAddress);

            OzLogger.Log(LogSource, LogLevel.Information, "[" + getToName(msg) + "] <--- " + msg.Text);
            // A message without a recipient address fails here, and the reason is recorded in the
            // original message's delivery history.
            if (!setTo(msg))
            {
                string reason = "Invalid recipient address for chat message. You must provide the recipient address in name@domain format";
                task.Message.AddToDeliveryHistory(reason);
                OzLogger.Log(LogSource, LogLevel.Error, "Connection send message to the chat network " + task.ToString() + ". Reason: " + reason);

                return OzProcResult.Failed;
            }

            // The sender is rewritten only after the recipient has been accepted, so a failed
            // message is left with its original sender.
            setFromAddressesForChatNetwork(msg);

            Account.SendChatMessage(msg);
            return OzProcResult.Success;
        }

        /// <summary>
        /// Display order: an explicit ToDisplayName tag, then the name of a matching friend, and
        /// finally the raw address.
        /// </summary>
        private string getToName(OzMessage msg)
        {
            if (msg.Tags.ContainsTag("ToDisplayName"))
                return msg.Tags.GetTag("ToDisplayName");

            OzFriend f;
            if (!OzFriendManagerOfClient.Instance.FindFriend(msg.ToAddress, out f))
                return msg.ToAddress;
            return f.Name;
        }

        /// <summary>
        /// Used only for outgoing messages, after setTo has succeeded.
        /// </summary>
        private void setFromAddressesForChatNetwork(OzMessage msg)
        {
            // The account's chat ID becomes the sender, and the local sender address is cleared
            // before the message leaves.
            msg.FromConnection = Account.NameAtDomain;
            msg.FromAddress = "";
        }

        private bool setTo(OzMessage msg)
        {
            if (string.IsNullOrEmpty(msg.ToAddress))
                return false;

            string username;
            string domain;
            // Example: for "user@host", "user" is not an MD5, so ToConnection becomes
            // CreateSimpleID(md5("user@host"), md5(UserName)). For an address whose user part is
            // already an MD5, the whole address is used as ToConnection.
            CyneTraStrings.GetUsernameAndDomain(msg.ToAddress, out username, out domain);

            // An address whose user part is already an MD5 is treated as a chat ID and used as is;
            // otherwise the target is a simple conversation ID built from the hashed address and
            // this account's hashed username.
            if (CyneTraStrings.IsMd5(username))
            {
                msg.ToConnection = msg.ToAddress;
                return true;
            }

            string md5_toAddress = CyneTraStrings.md5(msg.ToAddress);
            string conversationID = OzConversation.CreateSimpleID(md5_toAddress, CyneTraStrings.md5(UserName));
            
            msg.ToConnection = conversationID;
            return true;
        }

        /// <summary>
        /// Returns early when there is no account or when login has already started.
        /// </summary>
        private void StartMessaging()
        {
            if (Account == null)
                return;

            // Guards against logging in twice; configureAccount and StopMessaging reset the flag.
            if (_started)
                return;

            // The flag is set before Login, so a repeated connect during a slow login does not
            // subscribe the handlers twice.
            _started = true;

            OzLogger.Log(LogSource, LogLevel.Information, "Logging into chat account " + Account.NameAtDomain);
            subscribeAccountEvents();
            Account.Login();
        }

        private void StopMessaging()
        {
            if (Account == null)
                return;

            // Handlers are detached before logout, so the logout cannot raise this connection's
            // login or message callbacks.
            unsubscribeAccountEvents();
            Account.ClearPassword();
            Account.Logout();
            _started = false;
        }

        private void subscribeAccountEvents()
        {
            if (Account == null)
                return;

            // The account logs under this connection's log source for as long as it is subscribed.
            Account.LogSource = LogSource;
            // Marks this account as the conversation host for messages it carries.
            Account.IsConversationHost = true;
            // The handlers added here must match the ones removed in unsubscribeAccountEvents
            // exactly, or events would be delivered twice after reconnecting.
            Account.OnLoginSuccessful += Account_OnLoginSuccessful;
            Account.OnLoginFailed += Account_OnLoginFailed;

            Account.OnMessageReceived += Account_OnChatMessageReceived;
        }

        private void unsubscribeAccountEvents()
        {
            if (Account == null)
                return;

            Account.OnLoginSuccessful -= Account_OnLoginSuccessful;
            Account.OnLoginFailed -= Account_OnLoginFailed;

            Account.OnMessageReceived -= Account_OnChatMessageReceived;
        }

        private void Account_OnLoginSuccessful(object sender, EventArgs e)
        {
            OzLogger.Log(LogSource, LogLevel.Information, "Login to chat network successful.");
            // The account is set to available before the connection reports itself connected.
            Account.GoAvailable();
            CallOnConnected();
        }

        private void Account_OnLoginFailed(object sender, OzEventArgs<string> e)
        {
            OzLogger.Log(LogSource, LogLevel.Warning, "Login to chat network failed. " + e.Item);
            // A failed login only raises the disconnected event; the account stays subscribed and
            // _started stays set.
            CallOnDisconnected();
        }

        private void Account_OnChatMessageReceived(object sender, OzEventArgs<OzMessage> e)
        {
            // Drops echoes of this account's own messages, plus system and WebRTC traffic.
            if (e.Item.FromConnection == Account.NameAtDomain)
                return;

            if (e.Item.IsSystemMessage())
                return;

            OzMessage localMsg = e.Item.Fork();
            localMsg.CreateNewID();
            // Re-addressed for local routing: this connection becomes the sender and the remote
            // chat ID the sender address; ToConnection is left null for routing to decide.
            localMsg.FromConnection = this.ID;
            localMsg.FromAddress = e.Item.FromConnection;
            localMsg.ToConnection = null;
            localMsg.ToAddress = e.Item.ToConnection;

            // The tags keep the full original addressing, stations included, because the routing
            // fields above have just been rewritten.
            localMsg.Tags.AddTag("FromConnectionOriginal", e.Item.FromConnection);
            localMsg.Tags.AddTag("FromAddressOriginal", e.Item.FromAddress);
            localMsg.Tags.AddTag("FromStationOriginal", e.Item.FromStation);

            localMsg.Tags.AddTag("ToConnectionOriginal", e.Item.ToConnection);
            localMsg.Tags.AddTag("ToAddressOriginal", e.Item.ToAddress);
            localMsg.Tags.AddTag("ToStationOriginal", e.Item.ToStation);

            // The display-name tag is set before logging, so getFromName can show the friend's
            // name.
            setSenderDisplayName(localMsg);
            OzLogger.Log(LogSource, LogLevel.Information, "[" + getFromName(localMsg) + "] ---> " + localMsg.Text);

            Msg.Out(localMsg);
        }

        private string getFromName(OzMessage msg)
        {
            if (msg.Tags.ContainsTag("FromDisplayName"))
                return msg.Tags.GetTag("FromDisplayName");

            OzFriend f;
            if (!OzFriendManagerOfClient.Instance.FindFriend(msg.FromAddress, out f))
                return msg.FromAddress;
            return f.Name;
        }

        /// <summary>
        /// No tag is added when the sender is not a known friend, and getFromName then shows the
        /// raw address.
        /// </summary>
        private void setSenderDisplayName(OzMessage msg)
        {
            string fromAddress = msg.FromAddress;
            OzFriend f;
            if (!OzFriendManagerOfClient.Instance.FindFriend(fromAddress, out f))
                return;

            string displayname = f.Name;
            msg.Tags.AddTag("FromDisplayName", displayname);
        }

        protected override void CreatePowers()
        {
            this.CreatePower(typeof(OzPowerEventLog));
            this.CreatePower(typeof(OzPowerUninstall));
        }

        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            List<OzProvidedTabPage> list = base.GetTabs(r);

            // The Friends tab always comes after the base tabs.
            list.Add(createTabsFriends());

            return list;
        }

        /// <summary>
        /// Every call creates a new container and replaces the one kept in _friendsContainer, so
        /// only the tab built last is redrawn by later updates.
        /// </summary>
        private OzProvidedTabPage createTabsFriends()
        {
            string s_tab = "Friends";

            OzGPC_Container c = new OzGPC_Container();
            // The container is kept so friend-list and account changes can redraw it later.
            _friendsContainer = c;
            updateFriendList();
            return new OzProvidedTabPage(s_tab, c, null, OzVisibility.Hidden, "OzBlueControlButton OzControlButton", false);
        }

        private void updateFriendList()
        {
            // Nothing is drawn until both an account and the tab exist.
            if (Account == null)
                return;

            if (_friendsContainer == null)
                return;

            _friendList = createFriendList();
            _friendsContainer.Content = _friendList;
            _friendsContainer.Refresh();
        }

        /// <summary>
        /// Lists the friends of this account's own friend entry, one labelled LED control per
        /// friend.
        /// </summary>
        OzGPC createFriendList()
        {
            OzGPC_List list = new OzGPC_List();
            list.ItemDistance = "5px";
            list.CSS.Box.Padding = "10px";
            list.CSSUpdate();

            List<OzFriend> friends = OzFriendshipManagerOfClient.Instance.GetFriendsOf(Account.ToFriend());

            foreach (OzFriend friend in friends)
            {
                list.Add<OzGPC_FriendLabelWithLed>(new OzGPC_FriendLabelWithLed(friend));
            }

            return list;
        }

        /// <summary>
        /// Any friendship change redraws the whole list, whichever account the change belongs to.
        /// </summary>
        private void Friendlist_Updated(object sender, OzEventArgs<OzFriendship> e)
        {
            updateFriendList();
        }

        string _workspace;
        string _username;
        /// <summary>
        /// Set by StartMessaging, and cleared by StopMessaging and by configureAccount when it
        /// creates a new account.
        /// </summary>
        private bool _started;
        OzGPC_Container _friendsContainer;
        OzGPC _friendList;

        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            base.PerformInitLoadedOrCreated(createAction);
        }
    }
}
