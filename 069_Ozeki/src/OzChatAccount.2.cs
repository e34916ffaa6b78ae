using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Chat account", ShortName = "Account")]
    [DataContract(Name = "OzChatAccount", Namespace = "Ozeki")]
    public class OzChatAccount : OzManagedItem, IOzAccount
        , IOzConnectionManagement, IOzLogSource
    {
        //=============================================  STATE VARIABLES  =============================================//

        [DataMember(IsRequired = false)]
        public string NickName;

        [DataMember] private string PasswordEncrypted;
        
        [DataMember] public string Name { get; set; }
        [DataMember] public string Domain { get; set; }

        private string _passwordDecrypted;
        public string Password
        {
            get
            {
                if (_passwordDecrypted != null)
                    return _passwordDecrypted;

                if (!string.IsNullOrEmpty(PasswordEncrypted))
                    _passwordDecrypted = OzFeatureEncryption.Decrypt(PasswordEncrypted);

                return _passwordDecrypted;
            }
            set
            {
                _passwordDecrypted = value;

                if (!string.IsNullOrEmpty(value))
                    PasswordEncrypted = OzFeatureEncryption.Encrypt(value);
                else
                    PasswordEncrypted = null;
            }
        }

        [DataMember] public string TypeName = "OzUser";
        [DataMember] public string TypeNameNice;
        [DataMember] public bool AddressRequired = false;
        [DataMember] public DateTime DateCreated = OzDateTime.Now;
        [DataMember] public DateTime DateLastSuccessfulLogin;
        [DataMember] public bool IsConversationHost;
        [DataMember] public bool IsSigner;
        [DataMember] public string Tag;

        [DataMember] public int GuiFontSize;
        [DataMember] public bool GuiEmojiReplaceDisabled;

        ConcurrentDictionary<string, Object> _stateObjects;
        public ConcurrentDictionary<string, Object> StateObjects
        {
            get
            {
                return _stateObjects ?? (_stateObjects = new ConcurrentDictionary<string, Object>());
            }
        }

        public string StationID
        {
            get
            {
                if (Domain == "localhost")
                    return OzFeatureMyComputer.StationID;

                return "%";
            }
        }


        //=============================================  HELPERS  =============================================//

        string _dataDir;
        public string DataDir
        {
            get
            {
                if (_dataDir != null)
                    return _dataDir;

                _dataDir = Path.Combine(ZenbeNex.DataDir, "P2P", "P2P_ChatAccounts", "Data", CyneTraStrings.ToFileName(NameAtDomain));
                ZenbeNex.CreateDirIfNe(_dataDir);

                return _dataDir;
            }
        }

        [OzA_List("ID", Order = 20)]
        public string NameAtDomain
        {
            get
            {
                return Name + "@" + Domain;
            }
        }

        OzFriend _f;

        public OzFriend ToFriend()
        {
            if (_f != null)
                return _f;

            OzFriend f = OzFriend.CreateFromAccount(this);
            _f = OzFriendManagerOfClient.Instance.FindOrCreateFriend(f);
            return _f;
        }

        public override string ToString()
        {
            string s = "";

            if (!string.IsNullOrEmpty(NickName))
                s += NickName + " ";

            if (!string.IsNullOrEmpty(NameAtDomain))
                s += NameAtDomain;

            if (s != "")
                return CyneTraStrings.Trim(s);

            return base.ToString();
        }


        public void setupAvailabiltiy()
        {
            OzAvailability a = new OzAvailability(this);
            OzAvailability ap = OzAvailabilityManagerOfClient.Instance.FindAvailability(a);
            if (ap == null)
                return;

            ap.SetDisconnected();
            OzAvailabilityManagerOfClient.Instance.UpdateItem(ap);
        }

        public void GoAvailable()
        {
            ConnectionState = OzConnectionState.Connected;

            OzAvailability a = new OzAvailability(this);
            OzAvailability ap = OzAvailabilityManagerOfClient.Instance.FindOrCreateAvailability(a, out bool created);
            if (!created && ap.ConnectionState == OzConnectionState.Connected)
                return;

            string errorMessage;
            if (!OzFeatureP2P.ChatNetwork.GoAvailable(this, out errorMessage))
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not go available. " + errorMessage);
                return;
            }

            ap.SetConnected();
            OzAvailabilityManagerOfClient.Instance.UpdateAvailability(ap, out bool _, out bool _);
        }

        public void GoUnavailable()
        {
            OzAvailability a = new OzAvailability(this);
            OzAvailability ap = OzAvailabilityManagerOfClient.Instance.FindAvailability(a);
            if (ap == null)
            {
                ConnectionState = OzConnectionState.Disconnected;
                return;
            }

            ap.SetDisconnected();
            OzAvailabilityManagerOfClient.Instance.UpdateAvailability(ap, out bool _, out bool _);

            string errorMessage;
            if (!OzFeatureP2P.ChatNetwork.GoUnAvailable(this, out errorMessage))
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not go available. " + errorMessage);
                return;
            }
        }

        public event EventHandler OnAway;
        public void GoAway()
        {
            OnAway.Raise(this, EventArgs.Empty);
        }

        public event EventHandler OnPresent;

        public void GoPresent()
        {
            OnPresent.Raise(this, EventArgs.Empty);
        }


        //=============================================  CONNECTION MANAGEMENT  =============================================//


        #region IOzConnectionManagement

        void setupConnectionManagement()
        {
            _connectionState = OzConnectionState.Disconnected;
            DesiredConnectionState = OzDesiredConnectionState.Disconnected;
            ConnectionMode = OzConnectionMode.Remote;
            Enabled = OzEnabledType.Disabled;
        }

        public OzEnabledType Enabled { get; set; }

        public OzConnectionMode ConnectionMode { get; set; }

        public OzDesiredConnectionState DesiredConnectionState { get;  set; }

        public string ConnectionStateInfo { get; set; }

        OzConnectionState _connectionState;
        [OzA_List("ConnectionState", Label = "On", Type = typeof(OzGPC_ConnectionStatusIndicationLed), Order = 10)]
        [OzA_Details_ControlTable("ConnectionState", Section = "Identification")]
        public OzConnectionState ConnectionState
        {
            get
            {
                return _connectionState;
            }
            set
            {
                if (_connectionState == value)
                    return;

                _connectionState = value;
                CallOnPropertyChanged(nameof(ConnectionState));
                callEvents();
            }
        }     

        void callEvents()
        {
            switch (_connectionState.Get)
            {
                case OzConnectionState.Connecting:
                    callOnConnecting();
                    break;
                case OzConnectionState.Connected:
                    callOnConnected();
                    break;
                case OzConnectionState.Disconnecting:
                    callOnDisconnecting();
                    break;
                case OzConnectionState.Disconnected:
                    callOnDisconnected();
                    break;
            }
        }

        public void Connect()
        {
            GoAvailable();
        }

        public void ConnectionLost(string reason = "")
        {
            GoUnavailable();
        }

        public void Disconnect(string reason = "")
        {
            GoUnavailable();
        }

        public event EventHandler<OzConnEventArgs> OnConnecting;
        public event EventHandler<OzConnEventArgs> OnConnected;

        public event EventHandler<OzConnEventArgs> OnDisconnecting;
        public event EventHandler<OzConnEventArgs> OnDisconnected;
        public event EventHandler<OzConnStateTextArgs> OnStatusTextChanged;
        public event EventHandler OnDisposed;

        void callOnConnecting()
        {
            OnConnecting.Raise(this, new OzConnEventArgs(this));
        }

        void callOnConnected()
        {
            OnConnected.Raise(this, new OzConnEventArgs(this));
        }

        void callOnDisconnecting()
        {
            OnDisconnecting.Raise(this, new OzConnEventArgs(this));
        }

        void callOnDisconnected()
        {
            OnDisconnected.Raise(this, new OzConnEventArgs(this));
        }

        void callOnStatusTextChanged(string stateText, string previousState)
        {
            OnStatusTextChanged.Raise(this, new OzConnStateTextArgs(stateText, previousState));
        }

        void callOnDisposed()
        {
            OnDisposed.Raise(this, new EventArgs());
        }

        #endregion IOzConnectionManagement



        public void HandleAvailabilityUpdate(OzAvailability av)
        {
            if (av.ConnectionState == OzConnectionState.Connected
                ||
                ConnectionState != OzConnectionState.Connected)
            {
                ConnectionState = OzConnectionState.Connected;

                return;
            }

            OzQuery<OzAvailability> select = OzAvailabilityManagerOfClient.Instance.Select();
            select = select.Where(x => (x.ConnectionID == this.NameAtDomain) && (ConnectionState == OzConnectionState.Connected));
            if (select.Query().Count > 0)
                return;

            ConnectionState = OzConnectionState.Disconnected;
        }

        void chatNetwork_SynchronizeConversations()
        {
            OzConversation[] convs;
            OzFriend[] participants;
            string errorMessage;
            if (!OzFeatureP2P.ChatNetwork.SynchronizeConversations(this, out convs, out participants, out errorMessage))
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not download conversation list. " + errorMessage);
                return;
            }

            synchronizeConversationList(convs);
            UpdateConversationParticipants(participants);
        }

        void synchronizeConversationList(OzConversation[] convsNew)
        {
            List<OzConversation> convsLocal = OzConversationManagerLocal.Instance.FindConversationsOf(ToFriend());

            List<OzConversation> toAdd = convsNew.ToList();
            List<OzConversation> toDel = convsLocal.ToList();

            foreach (OzConversation remote in convsNew)
                foreach (OzConversation local in convsLocal)
                    if (local.Matches(remote))
                    {
                        toAdd.Remove(remote);
                        toDel.Remove(local);

                        ProcessFromUser_Conversation_AddOrUpdate(remote);
                    }

            foreach (OzConversation conv in toAdd)
                ProcessFromUser_Conversation_AddOrUpdate(conv);

            foreach (OzConversation conv in toDel)
                ProcessFromUser_Conversation_Delete(conv);
        }

        public void UpdateConversationParticipants(OzFriend[] participants)
        {
            List<OzFriend> updated = new List<OzFriend>();
            foreach (OzFriend newFriend in participants)
            {
                OzFriend oldFriend = OzConversationParticipantManager.Instance.FindItem(newFriend.ID);
                if (oldFriend == null || (oldFriend.Name == newFriend.Name))
                    continue;

                oldFriend.Name = newFriend.Name;
                OzConversationParticipantManager.Instance.UpdateItem(oldFriend);
                updated.Add(newFriend);
            }

            updateAffectedConversations(updated);
        }

        void updateAffectedConversations(List<OzFriend> participants)
        {
            if (participants.Count == 0)
                return;

            List<OzConversation> convs = new List<OzConversation>();
            foreach (OzConversation conv in OzConversationManagerLocal.Instance.FindConversationsOf(ToFriend()))
            {
                foreach(OzFriend fr in participants)
                {
                    if (conv.ParticipantExists(fr))
                    {
                        convs.Add(conv);
                        break;
                    }
                }
            }

            foreach (OzConversation conv in convs)
                callOnConversationUpdated(conv);
        }

        //=============================================  FRIEND MANAGEMENT  =============================================//


        public event EventHandler<OzEventArgs<OzFriend>> OnFriendAdded;
        public void CallOnFriendAdded(OzFriend friend)
        {
            OnFriendAdded.Raise(this, new OzEventArgs<OzFriend>(friend));
        }

        public event EventHandler<OzEventArgs<OzFriend>> OnFriendRemoved;
        public void CallOnFriendRemoved(OzFriend friend)
        {
            OnFriendRemoved.Raise(this, new OzEventArgs<OzFriend>(friend));
        }

        public event EventHandler OnFriendListUpdated;
        public void CallOnFriendListUpdated()
        {
            OnFriendListUpdated.Raise(this, new EventArgs());
        }

        public event EventHandler<OzEventArgs<OzFriend>> OnFriendAvailabiltyUpdated;
        public void CallOnFriendAvailabiltyUpdated(OzFriend friend)
        {
            OnFriendAvailabiltyUpdated.Raise(this, new OzEventArgs<OzFriend>(friend));
        }


        void ChatNetwork_DownloadFriendList()
        {
            List<OzFriend> friendsOfRemote;
            List<OzAvailability> friendAvailabilities;
            string errorMessage;
            if (!OzFeatureP2P.ChatNetwork.FriendList(this, out friendsOfRemote, out friendAvailabilities, out errorMessage))
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Cannot synchronizie friend list. " + errorMessage);
                return;
            }

            if (friendsOfRemote == null)
                return;


            List<OzFriend> friendsLocal = OzFriendshipManagerOfClient.Instance.GetFriendsOf(ToFriend());

            synchronizeFriendList(friendsLocal, friendsOfRemote);
            synchronizeAvailabilities(friendAvailabilities);
            UpdateConversationParticipants(friendsOfRemote.ToArray());
        }

        void synchronizeAvailabilities(List<OzAvailability> friendAvailabilities)
        {
            foreach (OzAvailability av in friendAvailabilities)
            {
                if (av.StationID == "%")
                {
                    List<OzAvailability> delete = OzAvailabilityManagerOfClient.Instance.Select()
                                                    .Where(x =>
                                                        x.ConnectionID == av.ConnectionID
                                                        && (x.StationID != "%")
                                                        ).Query();
                    OzAvailabilityManagerOfClient.Instance.Remove(delete, true);
                }
                else
                {
                    List<OzAvailability> delete = OzAvailabilityManagerOfClient.Instance.Select()
                                                    .Where(x =>
                                                        x.ConnectionID == av.ConnectionID
                                                        && x.StationID == "%"
                                                        ).Query();
                    OzAvailabilityManagerOfClient.Instance.Remove(delete, true);
                }

                OzAvailabilityManagerOfClient.Instance.UpdateAvailability(av, out bool _, out bool _);
            }
        }

        void synchronizeFriendList(List<OzFriend> oldFriendList, List<OzFriend> newFriendList)
        {
            OzFriend friend = ToFriend();

            List<OzFriend> toAdd = newFriendList.ToList();
            List<OzFriend> toDel = oldFriendList.ToList();

            foreach (OzFriend remote in newFriendList)
                foreach (OzFriend local in oldFriendList)
                    if (local.Matches(remote))
                    {
                        toAdd.Remove(remote);
                        toDel.Remove(local);

                        updateFriendDetails(local, remote);
                    }

            foreach (OzFriend local in toDel)
                OzFriendshipManagerOfClient.Instance.RemoveFriendship(friend, local);

            foreach (OzFriend remote in toAdd)
                OzFriendshipManagerOfClient.Instance.FindOrCreateFriendship(friend, remote, out bool _);
        }

        void updateFriendDetails(OzFriend friendExists, OzFriend friendUpdated)
        {
            if (friendExists.Name == friendUpdated.Name)
                return;

            friendExists.Name = friendUpdated.Name;
            OzFriendManagerOfClient.Instance.UpdateItem(friendExists);

            OzFriendship fp = OzFriendshipManagerOfClient.Instance.GetFriendshipsOf(ToFriend()).FirstOrDefault(
                f => f.Matches(friendExists)
                );
            if (fp == null)
                return;

            OzFriendshipManagerOfClient.Instance.UpdateItem(fp);
        }


        public bool HandleFriendShipRequested(OzFriendship friendship, out bool updated, out bool created)
        {
            updated = false;
            created = false;

            if (friendship == null)
                return false;

            if (blackListedFriendShip(friendship))
                return false;

            if (!localValidFriendship(friendship))
                return false;

            OzFriendshipManagerOfClient.Instance.UpdateFriendship(friendship, out updated, out created);

            return true;
        }


        bool blackListedFriendShip(OzFriendship friendship)
        {
            if (IsOnBlackList(friendship.Friend1))
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Friendship request rejected because " + friendship.Friend1.ToString() + " is black listed");
                return true;
            }

            if (IsOnBlackList(friendship.Friend2))
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Friendship request rejected because " + friendship.Friend2.ToString() + " is black listed");
                return true;
            }

            return false;
        }

        public bool IsOnBlackList(OzFriend f)
        {
            OzFriend me = ToFriend();
            OzFriendship fo = OzFriendshipManagerOfClient.Instance.FindFriendship(me, f);
            if (fo == null)
                return false;
            if (fo.IsBlockedBy(me))
                return true;
            return false;
        }

        bool localValidFriendship(OzFriendship friendship)
        {
            if (
                !friendship.Friend1.StationIDMatches(OzFeatureMyComputer.StationID)
                &&
                !friendship.Friend2.StationIDMatches(OzFeatureMyComputer.StationID)
                )
                return false;

            OzChatAccount a1 = OzChatAccountManager.Instance.FindChatAccount(friendship.Friend1.ConnectionID);
            OzChatAccount a2 = OzChatAccountManager.Instance.FindChatAccount(friendship.Friend2.ConnectionID);
            if (a1 == null && a2 == null)
                return false;

            return true;
        }

        public void DeleteFriend(OzFriend friend)
        {
            OzFriend initiatingUser = ToFriend();
            string errorMessage;
            if (!OzFeatureP2P.ChatNetwork.FriendDel(this, friend, out errorMessage))
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not delete friend: " + friend.ToString() + ". " + errorMessage);
                return;
            }

            RemoveFriendshipLocally(initiatingUser, friend);
        }

        public void RemoveFriendshipLocally(OzFriend friend1, OzFriend friend2)
        {
            removeFriendShip(friend1, friend2);
            removeConversation(friend1, friend2);
        }

        void removeFriendShip(OzFriend friend1, OzFriend friend2)
        {
            OzFriendship o = OzFriendshipManagerOfClient.Instance.FindFriendship(friend1, friend2);
            if (o == null)
                return;
            OzFriendshipManagerOfClient.Instance.Remove(o);
        }

        void removeConversation(OzFriend initiatingUser, OzFriend targetUser)
        {
            List<OzFriend> participants = new List<OzFriend> { initiatingUser, targetUser };
            OzConversationManagerLocal.Instance.RemoveConversation(participants);
        }

        public void SendFriendshipRequest(OzFriend possibleFriendCandidate)
        {
            
            OzFriend friendship1 = ToFriend().Fork();
            friendship1.ClearStationForNotLocalhost(); // Because I'm not located on the same computer.

            OzFriend friendship2 = possibleFriendCandidate.Fork();
            friendship2.ClearStationForNotLocalhost(); // For us the other friend can be located locally or network, but P2P network have to handle it as network.

            string errorMessage;
            if (!OzFeatureP2P.ChatNetwork.FriendAdd(this, friendship2, out errorMessage))
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not add friend: " + friendship2.ToString() + ". " + errorMessage);
                return;
            }
        }

        public void registerFriendshipLocally(OzFriend initiatingFriend, OzFriend possibleFriend)
        {
            registerAvailabilityForPossibleFriend(possibleFriend);

            OzFriendshipManagerOfClient.Instance.FindOrCreateFriendship(initiatingFriend, possibleFriend, out bool _);
        }

        private void registerAvailabilityForPossibleFriend(OzFriend possibleFriend)
        {
            if (possibleFriend.StationID != OzFeatureMyComputer.StationID)
                return;

            OzAvailability av = new OzAvailability(possibleFriend);
            OzAvailabilityManagerOfClient.Instance.FindOrCreateAvailability(av, out bool _);
        }

        OzFriendSearchHost _searchHost;

        public void SendFriendSearchRequest(string searchQuery)
        {
            if (_searchHost == null)
            {
                _searchHost = new OzFriendSearchHost(this);
                _searchHost.OnSearchResultReceived += _searchHost_OnSearchResultReceived;
            }

            _searchHost.Search(searchQuery);
        }

        private void _searchHost_OnSearchResultReceived(object sender, OzEventArgs<string, List<OzFriend>> e)
        {
            CallOnSearchResponseReceived(e.Item1, e.Item2);
        }

        public event EventHandler<OzEventArgs<string, List<OzFriend>>> OnSearchResponseReceived;

        void CallOnSearchResponseReceived(string query, List<OzFriend> result)
        {
            OnSearchResponseReceived.Raise(this, new OzEventArgs<string, List<OzFriend>>(query, result), delegate (Exception exception) {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not process 'Friend Search Response Received' event. " + exception.Message);
            }); ;
        }

        void disposeSearchHost()
        {
            if (_searchHost == null)
                return;

            _searchHost.OnSearchResultReceived -= _searchHost_OnSearchResultReceived;
            _searchHost.Dispose();
            _searchHost = null;
        }



        //=============================================  RECEIVE ACTION HANDLER  =============================================//

        public OzLogSource LogSource
        {
            get { return M.LogSource; }
            set { M.LogSource = value; }
        }

        void subscribeChatNetworkEvents()
        {
            OzFeatureP2P.ChatNetwork.OnNetworkConnection_Established += ChatNetwork_OnNetworkConnection_Established;
            OzFeatureP2P.ChatNetwork.OnNetworkConnection_Lost += ChatNetwork_OnNetworkConnection_Lost;
            OzFeatureP2P.ChatNetwork.OnLoginSuccesful += ChatNetwork_OnLoginSuccesful;
            OzFeatureP2P.ChatNetwork.OnLoginFailed += ChatNetwork_OnLoginFailed;
        }

        void unsubscribeChatNetworkEvents()
        {
            OzFeatureP2P.ChatNetwork.OnNetworkConnection_Established -= ChatNetwork_OnNetworkConnection_Established;
            OzFeatureP2P.ChatNetwork.OnNetworkConnection_Lost -= ChatNetwork_OnNetworkConnection_Lost;
            OzFeatureP2P.ChatNetwork.OnLoginSuccesful -= ChatNetwork_OnLoginSuccesful;
            OzFeatureP2P.ChatNetwork.OnLoginFailed -= ChatNetwork_OnLoginFailed;
        }

        bool _networkConnected;
        bool _loginInProgress;
        bool _loggedIn;

        private void ChatNetwork_OnNetworkConnection_Established(object sender, OzEventArgs<string> e)
        {
            if (e.Item != Domain)
                return;

            _networkConnected = true;

            if (DesiredConnectionState != OzDesiredConnectionState.Connected)
                return;

            if (_loginInProgress)
                return;

            if (_loggedIn)
            {
                ConnectionState = OzConnectionState.Connected;
                return;
            }

            chatnetwork_StartLogin();
        }

        private void ChatNetwork_OnNetworkConnection_Lost(object sender, OzEventArgs<string, string> e)
        {
            if (e.Item1 != Domain)
                return;

            _networkConnected = false;

            string reason = e.Item2;

            if (_loginInProgress)
                CallOnLoginFailed(reason);

            ConnectionState = OzConnectionState.Disconnected;
        }

        void chatnetwork_StartLogin()
        {
            if (DesiredConnectionState != OzDesiredConnectionState.Connected)
                return;

            _loginInProgress = true;
            _loggedIn = false;

            ConnectionState = OzConnectionState.Connecting;
            OzFeatureP2P.ChatNetwork.Login(this);
        }

        public event EventHandler OnLoginSuccessful;

        public void CallOnLoginSuccessful()
        {
            _loggedIn = true;
            _loginInProgress = false;

            DateLastSuccessfulLogin = OzDateTime.Now;
            OzChatAccountManager.Instance.UpdateItem(this);

            OnLoginSuccessful.Raise(this, new EventArgs());
        }

        public event EventHandler<OzEventArgs<string>> OnLoginFailed;

        public void CallOnLoginFailed(string errorMessage)
        {
            _loggedIn = false;
            _loginInProgress = false;

            ConnectionState = OzConnectionState.Disconnected;

            OnLoginFailed.Raise(this, new OzEventArgs<string>(errorMessage));
        }

        public event EventHandler OnLogout;

        public void CallOnLogout()
        {
            _loggedIn = false;
            _loginInProgress = false;

            OnLogout.Raise(this, new EventArgs());
        }



        //=============================================  NETWORK METHODS  =============================================//

        public void Login()
        {
            OzFeatureBackground.Instance.BackgroundThreadCPUSync.RunJobSync(
                "OzFeatureP2P/GUI_OnAuthenticationResult",
                loginInThread
                );
        }

        public void Login(string session)
        {
            ConnectSession(session);
            Login();
        }

        public bool IsLoggedIn()
        {
            return ConnectionState == OzConnectionState.Connected;
        }

        void loginInThread()
        {
            if (string.IsNullOrEmpty(Password))
            {
                CallOnLoginFailed("Cannot login with an empty password");
                return;
            }

            DesiredConnectionState = OzDesiredConnectionState.Connected;
            OzChatAccountManager.Instance.UpdateItem(this);

            string errorMessage;
            if (!isValidDomain(out errorMessage))
            {
                CallOnLoginFailed(errorMessage);
                return;
            }

            sendLoginRequestWithTimeoutChecks();
        }

        void sendLoginRequestWithTimeoutChecks()
        {
            clearLoginTimeout();
            setLoginTimeout();
            sendLoginRequestNow();
        }

        void sendLoginRequestNow()
        {
            try
            {
                if (!OzFeatureP2P.ChatNetwork.IsNetworkConnected(this))
                {
                    if (!OzFeatureP2P.ChatNetwork.ConnectNetwork(this))
                    {
                        CallOnLoginFailed("Cannot connect to chat domain " + Domain);
                        return;
                    }
                }

                OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Error, "Sending login request for chat account: " + NameAtDomain);
                chatnetwork_StartLogin();
            }
            catch(Exception e)
            {
                OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Error, "Error while sending login request. Chataccount/sendLoginRequestNow(. " + e.Message);
            }
        }

        private void clearLoginTimeout()
        {
            if (hbeLogintTimeout != null)
                OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Unschedule(hbeLogintTimeout);
        }

        private void setLoginTimeout()
        {
            _secondTryPerformed = false;
            hbeLogintTimeout = OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule(
                    "OzChatAccount/sendLoginRequest",
                    loginTimeout,
                    DateTime.Now.AddSeconds(15),
                    false
                    );
        }

        bool _secondTryPerformed = false;
        OzHeartBeatEntry hbeLogintTimeout;
        void loginTimeout()
        {
            if (_secondTryPerformed)    // Allow loopback only one times
                return;

            _secondTryPerformed = true;
            try
            {
                OzFeatureP2P.ChatNetwork.ResetNetwork(this);
            }
            catch (Exception e)
            {
                OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Error, "Error while while resetting chat network link. Chataccount/LoginTimeout. " + e.Message);
                return;
            }

            sendLoginRequestNow();
        }

        bool isValidDomain(out string errorMessage)
        {
            if (!OzFeatureP2P.IsSimpleClient)
                if (!CyneTraStrings.IsValidHostnameOrIP(Domain))
                { 
                    errorMessage = "This is not a valid IP address or domain name";
                    return false;
                }
                    

            if (OzFeatureP2P.IsSimpleClient)
                if (string.IsNullOrEmpty(Domain))
                {
                    errorMessage = "This is not a valid domain name";
                    return false;
                }

            errorMessage = "";
            return true;
        }

        private void ChatNetwork_OnLoginFailed(object sender, OzEventArgs<OzChatAccount, string> e)
        {
            if (e.Item1 != this)
                return;

            clearLoginTimeout();

            string errorMessage = e.Item2;
            OzLogger.Log(
                OzFeatureP2P.Instance.LogSource, 
                LogLevel.Warning, 
                NameAtDomain + " login failed into chat domain. The Domain controller returned a loginfailed response. The username/password could be incorrect. You may also check the logs in the Chat server, to find out what caused this failure."
                );
            CallOnLoginFailed("Could not login. " + errorMessage);
            GoUnavailable();
        }

        private void ChatNetwork_OnLoginSuccesful(object sender, OzEventArgs<OzChatAccount, string, string> e)
        {
            if (e.Item1 != this)
                return;

            clearLoginTimeout();

            string RSAPrivateKey = e.Item2;
            if(String.IsNullOrEmpty(RSAPrivateKey))
            {
                string errorMessage = "Empty private key received";
                ChatNetwork_OnLoginFailed(sender, new OzEventArgs<OzChatAccount, string>(e.Item1, errorMessage));
                return;
            }

            updateNickname(e.Item3);
            saveRSAKeys(RSAPrivateKey);
            GoAvailable();
            CallOnLoginSuccessful();
            ChatNetwork_DownloadFriendList();
            chatNetwork_SynchronizeConversations();

            OzChatAccountManager.Instance.UpdateItem(this);
        }

        private void saveRSAKeys(string RSAPrivateKey)
        {
            if (RSAPrivateKey == null)
                return;

            setRSAKeyEncoded(RSAPrivateKey);
            OzChatAccountManager.Instance.UpdateItem(this); // for the stored RSA keys
            string hash = null;
            if (!String.IsNullOrEmpty(Password))
                hash = CyneTraStrings.sha256(Password);

            OzFriend self = OzFriendManagerOfClient.Instance.FindOrCreateFriend(ToFriend());
            self.UpdateKeysIfPasswordUpdated(RSAKey.PublicKey, _RSAKeyEncoded, hash);
            OzFriendManagerOfClient.Instance.UpdateItem(self);

            OzAvailability a = new OzAvailability(this);
            OzAvailability ap = OzAvailabilityManagerOfClient.Instance.FindOrCreateAvailability(a, out bool _);
            ap.RSAPublicKeyUser = RSAKey.PublicKey;
            OzAvailabilityManagerOfClient.Instance.UpdateItem(ap);
        }

        private void updateNickname(string nickname)
        {
            if (NickName == nickname)
                return;

            NickName = nickname;
            OzChatAccountManager.Instance.UpdateItem(this); // for the stored nickname

            OzFriend f = OzFriendManagerOfClient.Instance.FindOrCreateFriend(ToFriend());
            f.Name = NickName;
            OzFriendManagerOfClient.Instance.UpdateItem(f);
        }

        public void Logout()
        {
            if (ConnectionState == OzConnectionState.Connected)
                GoUnavailable();

            DesiredConnectionState = OzDesiredConnectionState.Disconnected;
            ConnectionState = OzConnectionState.Disconnected;

            _loggedIn = false;
            OzChatAccountManager.Instance.UpdateItem(this);  // because the LoggedIn state, and the disconnected state

            diconnectAllSessions();
        }

        public void ClearPassword()
        {
            this.Password = null;
        }



        public void processFromUser_ChatMessageDecoded(OzMessage message, bool forwardToLocal = true)
        {
            if (IsConversationHost)
                if (AddMessageToConversation(message))
                    return;

            if (
                    (message.FromConnection == NameAtDomain)
                    &&
                    (message.FromStation == OzFeatureMyComputer.StationID)
                )
            {
                return;
            }
            else
            {
                CallOnFileMessageReceived(message);
                CallOnMessageReceived(message);
            }                
        }

        public bool AddMessageToConversation(OzMessage message)
        {
            string convID = CyneTraStrings.md5(message.ToConnection);

            OzConversation conv = OzConversationManagerLocal.Instance.FindConversation(convID);
            if (conv == null)
                return false;

            if (conv.IsGroup)
                addTagsSenderInfo(message, conv);

            conv.AddIfNotAdded_FromP2PNetwork(message);


            if (message.IsSystemMessage())
            {
                OzMessageSystem sysMessage = OzMessageSystem.Decode(message.Text);
                if (sysMessage != null)
                    if (processSystemCommand(message, sysMessage, conv))
                        return true;
            }



            return false;
        }



        bool processSystemCommand(OzMessage message, OzMessageSystem sysmsg, OzConversation conv)
        {
            switch (sysmsg.Command)
            {
                case "FILE_MESSAGE":
                case "MODIFY":
                case "DELETE":
                case "HIGHLIGHT":
                case "UNHIGHLIGHT":
                    CallOnMessageReceived(message);
                    return true;

                case "CONVERSATION_OPEN":
                    CallOnConversationOpen(message, sysmsg);
                    return true;


                case "TYPING":
                    return true;


                case "CONVERSATION_CLOSE":
                    return true;


                case "GPC":
                    return true;



                default:
                    break;
            }

            return false;
        }

        OzMessage findStoredMessage(OzConversation conversation, OzMessage message)
        {
            if (message.Tags.ContainsTag("MessageIDOriginal"))
            {
                string ModifierID = message.Tags.GetTag("MessageIDOriginal");

                OzMessage m = conversation.Messages.FindItem(ModifierID);
                if (m == null) //You cannot modify a message that you don't or that doesn't exist!
                    return null;

                if (m.Tags.ContainsTag("MessageIDModifier")) //Modified messages can be modified, but not by a new message!
                {
                    string lastModifier = m.Tags.GetTag("MessageIDModifier");
                    if (message.ID != lastModifier) //Modified messages can only be modified by the last modifier!
                        return null;
                }

                return m;
            }
            else
            {
                OzMessage m = conversation.Messages.FindItem(message.ID);
                if (m == null) //not even stored
                    return null;

                if (m.Tags.ContainsTag("MessageIDModifier")) //stored one doesn't allow modification!
                    return null;

                return m;
            }
        }

        void addTagsSenderInfo(OzMessage msg, OzConversation conv)
        {
            msg.AddTag("FromConnection", msg.FromConnection);

            OzFriend sender = new OzFriend(msg.FromConnection);
            OzFriend cp = conv.Participants.FirstOrDefault(p => p.Matches(sender));
            if (cp == null)
                return;

            msg.AddTag("FromName", cp.Name);
        }

        void ForwardMessageToLocalConnection(OzMessage message)
        {
            string username;
            string domain;
            string stationID;
            CyneTraStrings.GetUsernameAndDomainAndStation(message.ToConnection, out username, out domain, out stationID);
            string conid = username + "@" + domain;

            OzC connector = OzConnectionManager.Instance[conid];
            if (connector == null)
                return;

            if (!connector.PowerHost.HasPower<OzPowerAccount>())
                return;

            if (string.IsNullOrEmpty(stationID))
                stationID = message.ToStation;

            if (!isMyStation(stationID))
                if (!connector.PowerHost.HasPower<OzPowerChat_DomainLogin>())
                    return;

            OzMessage localMessage = message.M.Fork() as OzMessage;
            localMessage.ToConnection = CyneTraStrings.GetUsernameAndDomainWithoutStation(message.ToConnection);

            OzMessageDeliveryTask dt = new OzMessageDeliveryTask(localMessage);
        }

        bool isMyStation(string stationID)
        {
            if (string.IsNullOrEmpty(stationID))
                return false;

            if (stationID == OzFeatureMyComputer.StationID)
                return true;

            if (stationID == "%")
                return true;

            return false;
        }



        //=============================================  CONVERSATION MANAGEMENT  =============================================//



        internal void ProcessFromUser_Conversation_AddOrUpdate(OzConversation conversation)
        {
            OzConversation convExists = OzConversationManagerLocal.Instance.FindConversation(conversation.ConvID);
            if (convExists == null)
            {
                OzConversationManagerLocal.Instance.Add(conversation);
                OzLogger.Log(LogSource, LogLevel.Information, "Conversation added. Conv: " + conversation.ConvID);
                sendMessagesStoredForLaterDelivery(conversation);
                callOnConversationAdded(conversation);
                return;
            }

            if (conversationMatches(convExists, conversation))
                return;

            convExists.DisplayName = conversation.DisplayName;
            convExists.Participants.Clear();
            convExists.Participants.Add(conversation.Participants.ToList());
            OzConversationManagerLocal.Instance.UpdateItem(convExists);
            OzLogger.Log(LogSource, LogLevel.Information, "Conversation updated. Conv: " + convExists.ID);

            callOnConversationUpdated(convExists);
        }

        private bool conversationMatches(OzConversation conv1, OzConversation conv2)
        {
            if (!conv1.Matches(conv2))
                return false;

            if (conv1.DisplayName != conv2.DisplayName)
                return false;

            return true;
        }

        internal void ProcessFromUser_Conversation_Delete(OzConversation conversation)
        {
            OzConversation convExists = OzConversationManagerLocal.Instance.FindConversation(conversation.ConvID);
            if (convExists == null)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Could not delete conversation. Conversation does not exist. Conv: " + conversation.ConvID);
                return;
            }

            OzConversationManagerLocal.Instance.Remove(convExists);
            OzLogger.Log(LogSource, LogLevel.Information, "Conversation deleted. Conv: " + convExists.ID);

            callOnConversationDeleted(convExists);
        }

        public event EventHandler<OzEventArgs<OzConversation>> OnConversationAdded;
        public event EventHandler<OzEventArgs<OzConversation>> OnConversationUpdated;
        public event EventHandler<OzEventArgs<OzConversation>> OnConversationDeleted;

        void callOnConversationAdded(OzConversation conv)
        {
            OnConversationAdded.Raise(this, new OzEventArgs<OzConversation>(conv));
        }

        void callOnConversationUpdated(OzConversation conv)
        {
            OnConversationUpdated.Raise(this, new OzEventArgs<OzConversation>(conv));
        }

        void callOnConversationDeleted(OzConversation conv)
        {
            OnConversationDeleted.Raise(this, new OzEventArgs<OzConversation>(conv));
        }



        //=============================================  MESSAGE MANAGEMENT  =============================================//

        public event EventHandler<OzEventArgs<OzMessage>> OnMessageReceived;

        public void CallOnMessageReceived(OzMessage message)
        {
            OzEventArgs<OzMessage> ev = new OzEventArgs<OzMessage>(message);
            OnMessageReceived.Raise(this, ev);
        }

        public event EventHandler<OzEventArgs<OzMessage, OzMessageSystem>> OnConversationOpen;

        public void CallOnConversationOpen(OzMessage msg, OzMessageSystem sysmsg)
        {
            OzEventArgs<OzMessage, OzMessageSystem> ev = new OzEventArgs<OzMessage, OzMessageSystem>(msg, sysmsg);
            OnConversationOpen.Raise(this, ev);
        }

        public event EventHandler<OzEventArgs<OzMessage, string>> OnFileMessageReceived;

        public void CallOnFileMessageReceived(OzMessage msg)
        {
            if (!msg.IsSystemMessage())
                return;

            OzMessageSystem sysmsg = OzMessageSystem.Decode(msg);
            if (sysmsg == null)
                return;

            if (sysmsg.Command != "FILE_MESSAGE")
                return;

            string path = msg.Tags.GetTag("Attachment_Path__1"); // Attachment_Path__1: filepath of the sent file, Attachment_Name__1: name of the file
            OzEventArgs<OzMessage, string> ev = new OzEventArgs<OzMessage,string>(msg, path);
            OnFileMessageReceived.Raise(this, ev);
        }

        public bool SaveFileMessageTo(OzMessage msg, string toDirectory, out string pathWithFilename, out string niceName, out string error)
        {
            pathWithFilename = null;
            niceName = null;

            if (!msg.IsSystemMessage())
            {
                error = "This is not a system message containing a file";
                return false;
            }

            OzMessageSystem sysmsg = OzMessageSystem.Decode(msg);
            if (sysmsg == null)
            {
                error = "This is not a file Message";
                return false;
            }

            if (sysmsg.Command != "FILE_MESSAGE")
            {
                error = "This is not a file Message";
                return false;
            }

            string attachmentName = msg.Tags.GetTag("Attachment_Name__1");
            string attachmentPath = msg.Tags.GetTag("Attachment_Path__1");

            try
            {
                if (!Directory.Exists(toDirectory))
                    if (!ZenbeNex.CreateDirIfNe(toDirectory))
                    {
                        error = "Could not find or create to directory: " + toDirectory;
                        return false;
                    }

                string pathDest = Path.Combine(toDirectory, attachmentName);
                if (!isInsideDirectory(toDirectory, pathDest))
                {
                    error = "Invalid attachment file name: " + attachmentName;
                    return false;
                }

                if (File.Exists(pathDest))
                {
                    error = "File in the destination location already exist.";
                    return false;
                }

                File.Move(attachmentPath, pathDest);
                pathWithFilename = pathDest;
                niceName = attachmentName;
            }
            catch (Exception e)
            {
                error = "File create error: " + e.Message;
                return false;
            }

            error = null;
            return true;
        }

        private static bool isInsideDirectory(string directory, string path)
        {
            string baseFull = Path.GetFullPath(directory);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFull += Path.DirectorySeparatorChar;

            string full = Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.Ordinal);
        }

        internal bool HandleDeliveryReport(OzMessage message, OzDeliveryReport report)
        {
            string convID = CyneTraStrings.md5(message.ToConnection);

            OzConversation conv = OzConversationManagerLocal.Instance.FindConversation(convID);
            if (conv == null)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Delivery report received. Could not find matching conversation. " + convID);
                return false;
            }

            OzMessage msg = findStoredMessage(conv, message);
            if (msg == null)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Delivery report received, but it does not belong to any message.");
                return false;
            }

            conv.MessageReceivedByOtherParticipant(msg.ID, report);
            callOnChatMessageDelivered(msg.Fork() as OzMessage, report);

            return true;
        }

        public event EventHandler<OzEventArgs<OzMessage, OzDeliveryReport>> OnChatMessageDelivered;

        void callOnChatMessageDelivered(OzMessage msg, OzDeliveryReport dr)
        {
            OnChatMessageDelivered.Raise(this, new OzEventArgs<OzMessage, OzDeliveryReport>(msg, dr));
        }

        public void HandleSubmitReport(OzMessage message, OzSubmitReport report)
        {
            string convID = CyneTraStrings.md5(message.ToConnection);

            OzConversation conv = OzConversationManagerLocal.Instance.FindConversation(convID);
            if (conv == null)
                return;

            OzMessage msg = findStoredMessage(conv, message);
            if (msg == null)
                return;

            conv.MessageSubmitted(msg.ID, report);
        }

        public void HandleViewReport(OzMessage message, OzViewReport report)
        {
            string convID = CyneTraStrings.md5(message.ToConnection);

            OzConversation conv = OzConversationManagerLocal.Instance.FindConversation(convID);
            if (conv == null)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "View report received. Could not find matching conversation. " + convID);
                return;
            }

            OzMessage msg = findStoredMessage(conv, message);
            if (msg == null)
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "View report received, but it does not belong to any message.");
                return;
            }

            conv.HandleViewReport(msg.ID, report);
        }

        public void NotifySenderAboutViewedConversation(OzConversation conversation)
        {
            string errorMessage;
            OzFeatureP2P.ChatNetwork.NotifySenderAboutViewedConversation(this, conversation, out errorMessage);
        }

        Dictionary<string, List<OzMessage>> storedForLater;

        void storePDUForLaterDelivery(OzFriend to, OzMessage pdu)
        {
            if (storedForLater == null)
                storedForLater = new Dictionary<string, List<OzMessage>>();

            string connID = to.ConnectionID;

            if (!storedForLater.ContainsKey(connID))
            {
                List<OzMessage> l = new List<OzMessage>();
                l.Add(pdu);
                storedForLater.Add(connID, l);
                return;
            }

            storedForLater[connID].Add(pdu);
        }

        void sendMessagesStoredForLaterDelivery(OzConversation conv)
        {
            if (storedForLater == null)
                return;

            if (conv.IsGroup)
                return;

            OzFriend other = conv.OtherParticipant(ToFriend());
            if (other == null)
                return;

            List<OzMessage> messages;
            if (!storedForLater.TryGetValue(conv.ConnectionID, out messages))
                return;

            foreach (OzMessage msg in messages)
            {
                msg.ToConnection = conv.ConnectionID;
                SendChatMessageToConversation(msg);
            }

            messages.Clear();

            storedForLater.Remove(other.ID);
        }



        //=============================================  SIGNED PDUs  =============================================//

        void signMessage(OzMessage msg)
        {
            if (!IsSigner)
                return;

            Sign(msg);
        }

        ///sign pdu using user's certificate
        void Sign(OzMessage message)
        {
            if (CertificateConfig == null)
                return;

            if (CertificateConfig.Certificate == null)
                return;

            message.Sign(CertificateConfig.Certificate.X509Cert);
        }

        OzCertificate _certificate;
        OzCertificate Certificate
        {
            get
            {
                if (_certificate != null)
                    return _certificate;

                if (CertificateConfig == null)
                    return null;

                _certificate = CertificateConfig.Certificate;

                return _certificate;
            }
            set
            {
                _certificate = value;
            }
        }

        OzConf_Certificate _certificateConfig;
        public OzConf_Certificate CertificateConfig
        {
            get
            {
                if (_certificateConfig != null)
                    return _certificateConfig;

                loadCertificate();

                return _certificateConfig;
            }
            set
            {
                _certificateConfig = value;
            }
        }

        const string certName = "PowerChat_Sign.Certificate";
        void loadCertificate()
        {
            try
            {
                string certDir = Path.Combine(DataDir, "PowerChat_Sign", "Certificate");
                string certFilename = Path.Combine(certDir, "Signature.conf");

                ZenbeNex.CreateDirIfNe(certDir);
                if (File.Exists(certFilename))
                {
                    string error;
                    OzConf_Certificate conf = OzSerialize.Deserialize_Env(
                        OzFeatureEncryption.Decrypt(ZenbeNex.ReadFile(certFilename, null)),
                        out error
                        ) as OzConf_Certificate;
                    _certificateConfig = conf;
                }

                if (_certificateConfig != null)
                    return;

                _certificateConfig = new OzConf_Certificate();
            }
            catch (Exception e)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Error while lading certificate. " + e.Message);
                _certificateConfig = new OzConf_Certificate();
            }

            SaveCertficiate();
        }

        public void SaveCertficiate()
        {
            try
            {
                if (_certificateConfig == null)
                    return;

                string certDir = Path.Combine(DataDir, "PowerChat_Sign", "Certificate");
                string certFilename = Path.Combine(certDir, "Signature.conf");

                ZenbeNex.CreateDirIfNe(certDir);
                string certDataSzerialized = OzSerialize.Serialize_Env(_certificateConfig);

                ZenbeNex.SaveFile(certFilename, OzFeatureEncryption.Encrypt(certDataSzerialized));

                _certificate = null;
            }
            catch (Exception e)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Error while saving certificate. " + e.Message);
            }
        }



        //=============================================  CONVERSATION COMMANDS  =============================================//

        public void ClearConversation(string conversationId)
        {
            OzConversation conv = OzConversationManagerLocal.Instance.FindConversation(conversationId);
            if (conv == null)
                return;

            clearLocalConversation(conv);

            string errorMessage;
            OzFeatureP2P.ChatNetwork.ClearConversation(this, conv, out errorMessage);
        }

        void clearLocalConversation(OzConversation conv)
        {
            conv.Messages.Clear(true, true);
        }

        public bool AddParticipantsToGroup(string conversationId, List<OzFriend> participants, out string errorMessage)
        {
            OzConversation conv = OzConversationManagerLocal.Instance.FindConversation(conversationId);
            if (conv == null)
            {
                errorMessage = "Conversation not found: " + conversationId;
                return false;
            }

            if (!conv.IsGroup)
            {
                errorMessage = "Conversation is not a group conversation: " + conversationId;
                return false;
            }

            if (!OzFeatureP2P.ChatNetwork.AddParticipantsToGroupConversation(this, conv, participants, out errorMessage))
                return false;

            conv.Participants.Add(participants);

            ProcessFromUser_Conversation_AddOrUpdate(conv);
            return true;
        }

        public bool CreateGroup(List<OzFriend> participants, string displayName, out string error)
        {
            OzConversation conv;
            if (!OzFeatureP2P.ChatNetwork.CreateConversationGroup(this, participants, displayName, out conv, out error))
                return false;

            ProcessFromUser_Conversation_AddOrUpdate(conv);
            return true;
        }

        public bool EditGroupName(string conversationId, string displayName, out string errorMessage)
        {
            OzConversation conv = OzConversationManagerLocal.Instance.FindConversation(conversationId);
            if (conv == null)
            {
                errorMessage = "Conversation not found: " + conversationId;
                return false;
            }

            if (!conv.IsGroup)
            {
                errorMessage = "Conversation is not a group conversation: " + conversationId;
                return false;
            }

            if (!OzFeatureP2P.ChatNetwork.EditConversationGroupName(this, conv, displayName, out errorMessage))
                return false;

            conv.DisplayName = displayName;

            ProcessFromUser_Conversation_AddOrUpdate(conv);
            return true;
        }

        public bool ExitFromGroup(string conversationId, out string errorMessage)
        {
            OzConversation conv = OzConversationManagerLocal.Instance.FindConversation(conversationId);
            if (conv == null)
            {
                errorMessage = "Conversation not found: " + conversationId;
                return false;
            }

            if (!conv.IsGroup)
            {
                errorMessage = "Conversation is not a group conversation: " + conversationId;
                return false;
            }

            OzFriend myself = ToFriend();
            OzFriend p = conv.Participants.FirstOrDefault(x => x.Matches(myself));
            if (p == null)
            {
                errorMessage = "User is not part of the conversation: " + conversationId;
                return false;
            }

            conv.Participants.Remove(p);
            OzConversationManagerLocal.Instance.UpdateItem(conv);
            callOnConversationUpdated(conv);

            if (!OzFeatureP2P.ChatNetwork.ExitFromConversationGroup(this, conv, out errorMessage))
                OzLogger.Log(LogSource, LogLevel.Error, "Could not exit from group conversation: " + conversationId + ". " + errorMessage);

            return true;
        }

        public void SyncConversation(string conversationId)
        {
            OzConversation conv = OzConversationManagerLocal.Instance.FindConversation(conversationId);
            if (conv == null)
                return;

            clearLocalConversation(conv);

            string errorMessage;
            OzFeatureP2P.ChatNetwork.ResynchronizeConversation(this, conv, out errorMessage);
        }



        //=============================================  SEND/RECEIVE MESSAGE  =============================================//

        public void SendFileMessage(OzFriend fr, string filename)
        {
            string convID = OzConversation.CreateID(fr, ToFriend());
            try
            {
                string dirname = System.IO.Path.GetDirectoryName(filename);
                string finame = System.IO.Path.GetFileName(filename);

                string _ConversationUploadsDir = System.IO.Path.Combine(OzConversation.ConversationUploadsDir, convID);
                ZenbeNex.CreateDirIfNe(_ConversationUploadsDir);

                string nfilename = System.IO.Path.Combine(_ConversationUploadsDir, finame);
                if (!System.IO.File.Exists(nfilename))
                    System.IO.File.Copy(filename, nfilename);
            }
            catch (Exception e)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Cannot send file message. Cannot move file to upload dir. " + e.Message);
                return;
            }

            OzMessage msg = OzMessageSystemFile.Create(filename, convID);
            SendChatMessage(fr, msg);
        }

        public void convertMessageWithFileAttachmentToFileChatMessage(OzMessage msg)
        {
            string path = msg.AttachmentGetFirstPath();
            string convID = OzConversation.CreateID(msg);

            OzMessageSystem sysMessage = new OzMessageSystem();
            sysMessage.Command = "FILE_MESSAGE";
            sysMessage.Params.TryAdd("CONTENT", path);
            sysMessage.Params.TryAdd("CONVID", convID);

            msg.Text = sysMessage.ToString();
        }

        public void SendChatMessageToConversation(OzMessage msg)
        {
            updateAddress(msg);

            signMessage(msg);

            if (ConnectionState == OzConnectionState.Disconnected)
                Login();

            OzConversation conv = new OzConversation() { ConnectionID = msg.ToConnection };
            OzFeatureP2P.ChatNetwork.SendMessage(this, conv, msg);
        }

        private void updateAddress(OzMessage msg)
        {
            if (!string.IsNullOrEmpty(msg.FromConnection))
                return;

            OzFriend user = ToFriend();
            msg.FromConnection = user.ConnectionID;
            msg.FromAddress = user.Address;
        }

        public void SendChatMessage(OzMessage msg)
        {
            string username;
            string domain;
            CyneTraStrings.GetUsernameAndDomain(msg.ToConnection, out username, out domain);
            if (string.IsNullOrEmpty(domain))
                domain = Domain;

            OzFriend to = new OzFriend(username + "@" + domain, msg.ToAddress, msg.ToStation);

            SendChatMessage(to, msg);
        }

        public void SendChatMessage(OzFriend to, string text, string html = null, Dictionary<string, string> tags = null)
        {
            OzMessage message = createMessage(to, text, html, tags);
            SendChatMessage(to, message);
        }

        public void SendChatMessage(OzFriend to, OzMessage msg)
        {
            OzConversation conv = findConversation(to);
            if (conv == null)
            {
                storePDUForLaterDelivery(to, msg);

                OzFriend friend = new OzFriend(to.ConnectionID);
                friend.Name = to.Address;
                SendFriendshipRequest(friend);
                return;
            }

            msg.ToConnection = conv.ConnectionID;
            SendChatMessageToConversation(msg);
        }

        OzConversation findConversation(OzFriend friend)
        { 
            OzFriend me = ToFriend();
            foreach (OzConversation conv in OzConversationManagerLocal.Instance.Select().Query())
            {
                if (conv.ConnectionID == friend.ConnectionID)
                    return conv;

                if (!conv.IsGroup)
                    if (((conv.Participants.Count == 2) && conv.ParticipantExists(me) && conv.ParticipantExists(friend)))
                        return conv;
            }
            return null;
        }

        OzMessage createMessage(OzFriend to, string text, string html = null, Dictionary<string, string> tags = null)
        {
            OzMessage msg = new OzMessage();

            msg.FromConnection = NameAtDomain;
            msg.FromStation = OzFeatureMyComputer.StationID;
            msg.FromAddress = "";
            msg.ToConnection = to.ConnectionID;
            msg.ToStation = to.StationID;
            msg.ToAddress = to.Address;
            msg.Text = text;

            msg.Tags.AddTag("FromConnection", NameAtDomain + "@" + OzFeatureMyComputer.StationID);
            msg.Tags.AddTag("FromAddress", "");
            msg.Tags.AddTag("FromName", Name);


            if (html != null)
                msg.Tags.AddTag("HtmlBody", html);

            if (tags != null)
                foreach (var kp in tags)
                    msg.Tags.AddTag(kp.Key, kp.Value);

            return msg;
        }



        //=============================================  RSA KEYS  =============================================//

        // RSA encryption is used for the user-to-user session owner encryption

        OzRSAKeys _RSAKey;
        public OzRSAKeys RSAKey
        {
            get
            {
                if (_RSAKey != null)
                    return _RSAKey;

                if (String.IsNullOrEmpty(Password))
                    return null;

                decodeRSAKey();

                return _RSAKey;
            }
            set
            {
                _RSAKey = value;
            }
        }
        [DataMember] string _RSAKeyEncoded;
        public string RSAKeyEncoded
        {
            get
            {
                if (_RSAKeyEncoded != null)
                    return _RSAKeyEncoded;

                if (RSAKey == null)
                    return null;


                _RSAKeyEncoded = RSAKey.ExportPrivateKeyAsPEM(Password, OzRSAKeys.OzPrivateKeyProtectionAlgorithm.AES_256_CBC);

                return _RSAKeyEncoded;
            }
        }
        private string getRSAKeyEncoded()
        {
            if (!String.IsNullOrEmpty(_RSAKeyEncoded))
                return _RSAKeyEncoded;

            RSAKey = OzRSAKeyMaker.Instance.PopKeys("OzChatAccount/Login");
            _RSAKeyEncoded = RSAKey.ExportPrivateKeyAsPEM(Password, OzRSAKeys.OzPrivateKeyProtectionAlgorithm.AES_256_CBC);
            OzChatAccountManager.Instance.UpdateItem(this);  // for the stored (RSAKeyEncoded)

            return _RSAKeyEncoded;
        }

        private void setRSAKeyEncoded(string privateKeyDecoded)
        {
            RSAKey = new OzRSAKeys(privateKeyDecoded);
            _RSAKeyEncoded = RSAKey.ExportPrivateKeyAsPEM(Password, OzRSAKeys.OzPrivateKeyProtectionAlgorithm.AES_256_CBC);
        }

        void decodeRSAKey()
        {
            if (string.IsNullOrEmpty(Password))
                return;

            if (_RSAKeyEncoded == null)
                return;

            RSAKey = OzRSAKeys.CreateFromPEM(_RSAKeyEncoded, Password);
        }



        //=============================================  SESSIONS  =============================================//


        void createSessionList()
        {
            sessionList = new List<string>();
        }

        List<string> sessionList;
        public List<string> GetSessionListCopy()
        {
            List<string> copy = new List<string>();
            lock (sessionList)
            {
                copy.AddRange(sessionList);
            }
            return copy;
        }
        // SENDS IT TO EVERY OF THE ACCOUNT'S SESSIONS
        public void ExecuteIfOurEmbeddedBrowser(
                       string jsScript
                       )
        {
            List<string> copy = GetSessionListCopy();

            foreach (string sessionID in copy)
            {
                OzHttpSession session = OzHttpSessionManager.Instance[sessionID];
                if (session == null) //cleared because of an timeout
                    continue;

                if (session.IsOurEmbeddedBrowser())
                    session.Execute(jsScript);
            }
        }
        public void ConnectSession(string sessionID)
        {
            lock (sessionList)
            {
                if (sessionList.Contains(sessionID))
                    return;

                sessionList.Add(sessionID);
            }
        }

        public void DisconnectSession(string sessionID)
        {
            lock (sessionList)
            {
                if (!sessionList.Contains(sessionID))
                    return;

                sessionList.Remove(sessionID);
            }
        }

        void diconnectAllSessions()
        {
            lock (sessionList)
            {
                sessionList.Clear();
            }
        }



        //=============================================  INIT/DISPOSE  =============================================//

        public OzChatAccount()
        {
            ConnectionState = OzConnectionState.Disconnected;
        }

        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            base.InitLoadedOrCreated(createAction);

            setupConnectionManagement();
            setupAvailabiltiy();
            subscribeChatNetworkEvents();

            createSessionList();
        }


        protected override void SafeDispose()
        {
            unsubscribeChatNetworkEvents();
            
            removeFriendships();
            removeAvailbilities();

            removeConversations();
            
            disposeSearchHost();
            callOnDisposed();

            base.SafeDispose();
        }

        void removeFriendships()
        {
            OzFriendshipManagerOfClient.Instance.Remove(x => (x.Friend1.ConnectionID == NameAtDomain) || (x.Friend2.ConnectionID == NameAtDomain));
        }

        void removeAvailbilities()
        {
            OzAvailabilityManagerOfClient.Instance.Remove(x => (x.ConnectionID == NameAtDomain));
        }

        void removeConversations()
        {
            List<OzConversation> participations = OzConversationManagerLocal.Instance.Select().Where(x => x.ParticipantExists(ToFriend())).Query();
            OzConversationManagerLocal.Instance.Remove(participations, true);
        }



    }
}
