/*
 * Represents one chat user identity and drives its lifecycle on the P2P chat network. After load
 * or creation, InitLoadedOrCreated resets the connection fields, marks any stored availability
 * disconnected, subscribes to the global OzFeatureP2P.ChatNetwork events and creates the session
 * list. Login completes at once for a localhost account on this station. For other accounts it
 * connects the network, sends the login and arms a retry timer; the network's success event then
 * stores the RSA key, goes available and pulls friends and conversations. Every account receives
 * every network event, so each handler first checks Domain or the account reference. Disposal
 * unsubscribes and deletes this account's friendships, availabilities and conversations.
 */
using System;
using Ozeki;
using System.Runtime.Serialization;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    [OzA_NiceTypeName("Chat account", ShortName = "Account")]
    [DataContract(Name = "OzChatAccount", Namespace = "Ozeki")]
    public partial class OzChatAccount : OzManagedItem, IOzConnectionManagement, IOzLogSource, IOzAccount
    {
        /// <summary>
        /// Holds the IDs of HTTP sessions attached to this account. Every access takes
        /// lock(sessionList). The list is only created in createSessionList, so it does not exist
        /// before InitLoadedOrCreated has run.
        /// </summary>
        List<string> sessionList;

        /// <summary>
        /// Holds the decoded key pair in memory. The RSAKey getter rebuilds it from _RSAKeyEncoded
        /// on first use, but only when Password is set.
        /// </summary>
        private OzRSAKeys _RSAKey;
        /// <summary>
        /// Holds the private key as PEM protected with Password. This is the form that is
        /// serialized with the account; the decoded key is not.
        /// </summary>
        [DataMember] private string _RSAKeyEncoded;
        /// <summary>
        /// Is set by sendLoginRequestNow and cleared by the success, failure and logout callbacks.
        /// If the network link drops while it is set, the drop is reported as a login failure.
        /// </summary>
        private bool _loginInProgress;
        /// <summary>
        /// Limits loginTimeout to one network reset and resend per armed timer. setLoginTimeout
        /// clears it each time a new attempt starts.
        /// </summary>
        private bool _secondTryPerformed;

        [DataMember(IsRequired = false)] public string NickName;

        /// <summary>
        /// Holds the handle of the scheduled loginTimeout job, so that clearLoginTimeout can
        /// unschedule it when the login ends.
        /// </summary>
        private OzHeartBeatEntry hbeLogintTimeout;

        /// <summary>
        /// Backing field of ConnectionState. Assigning the field directly raises neither the
        /// property change nor the connection events; only the property setter does.
        /// </summary>
        private OzConnectionState _connectionState;

        [DataMember] public string TypeName;
        [DataMember] public string TypeNameNice;
        [DataMember] public bool AddressRequired;
        [DataMember] public DateTime DateCreated;
        [DataMember] public DateTime DateLastSuccessfulLogin;
        [DataMember] public bool IsConversationHost;
        [DataMember] public bool IsSigner;
        [DataMember] public string Tag;
        [DataMember] public int GuiFontSize;
        [DataMember] public bool GuiEmojiReplaceDisabled;


        /// <summary>
        /// Sets defaults for a new instance. InitLoadedOrCreated resets the connection fields
        /// again, for both loaded and newly created accounts.
        /// </summary>
        public OzChatAccount() : base()
        {
            ConnectionState = OzConnectionState.Disconnected;
            TypeName = "OzUser";
            DateCreated = OzDateTime.Now;
        }

        /// <summary>
        /// The base class is initialised first, then connection defaults, availability reset, event
        /// subscription and session list. The handlers subscribed here stay attached until
        /// SafeDispose removes them.
        /// </summary>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            base.InitLoadedOrCreated(createAction);
            setupConnectionManagement();
            setupAvailabiltiy();
            subscribeChatNetworkEvents();
            createSessionList();
        }


        #region network events

        /// <summary>
        /// Fetches the friend list and friend availabilities from the network and merges them into
        /// the local managers; localhost accounts skip this. A failed call is only logged. A null
        /// server list leaves local state untouched, whereas an empty list makes
        /// synchronizeFriendList remove every local friendship of this account.
        /// </summary>
        private void ChatNetwork_DownloadFriendList()
        {
            if (IsLocalAccount())
            {
                return;
            }

            List<OzFriend> friendsOnServer;
            List<OzAvailability> friendAvailabilities;
            string errorMessage;
            if (!OzFeatureP2P.ChatNetwork.FriendList(this, out friendsOnServer, out friendAvailabilities,
                out errorMessage))
            {
                OzLogger.Log(LogSource, LogLevel.Error,
                    "Cannot synchronizie friend list. " + errorMessage);
                return;
            }

            if (friendsOnServer == null)
            {
                return;
            }

            List<OzFriend> myFriends =
                OzFriendshipManagerOfClient.Instance.GetFriendsOf(this.ToFriend());
            synchronizeFriendList(myFriends, friendsOnServer);
            synchronizeAvailabilities(friendAvailabilities);
        }


        /// <summary>
        /// For each connection, the store keeps either a station-independent entry ("%") or
        /// station-specific entries, never both. Example: local records alice@x at stations S1 and
        /// S2, and the incoming record is alice@x with "%". S1 and S2 are removed, then the "%"
        /// record is stored through UpdateAvailability. An incoming S3 record would instead remove
        /// an existing "%" record.
        /// </summary>
        private void synchronizeAvailabilities(List<OzAvailability> friendAvailabilities)
        {
            foreach (OzAvailability av in friendAvailabilities)
            {
                bool created = false;
                bool updated = false;

                if (av.StationID == "%")
                {
                    List<OzAvailability> avs = OzAvailabilityManagerOfClient.Instance
                        .Select()
                        .Where(x => (x.ConnectionID == av.ConnectionID) && (x.StationID != "%"))
                        .Query();
                    OzAvailabilityManagerOfClient.Instance.Remove(avs, true);
                }
                else
                {
                    List<OzAvailability> avs = OzAvailabilityManagerOfClient.Instance
                        .Select()
                        .Where(x => (x.ConnectionID == av.ConnectionID) && (x.StationID == "%"))
                        .Query();
                    OzAvailabilityManagerOfClient.Instance.Remove(avs, true);
                }


                OzAvailabilityManagerOfClient.Instance.UpdateAvailability(av, out created, out updated);
            }
        }

        /// <summary>
        /// Works out the difference through Matches. removed starts as every old friend and added
        /// as every new friend, and each matched pair is struck from both lists and gets its name
        /// refreshed. Example: old {A,B} and new {B,C}: B matches, so A's friendship is removed and
        /// one for C is created.
        /// </summary>
        private void synchronizeFriendList(List<OzFriend> oldFriendList, List<OzFriend> newFriendList)
        {
            OzFriend mySelf = ToFriend();
            List<OzFriend> removed = oldFriendList.ToList();
            List<OzFriend> added = newFriendList.ToList();
            foreach (OzFriend addOrUpdated in newFriendList)
            {
                foreach (OzFriend exists in oldFriendList)
                {
                    if (exists.Matches(addOrUpdated))
                    {
                        added.Remove(addOrUpdated);
                        removed.Remove(exists);
                        updateFriendDetails(exists, addOrUpdated);
                    }
                }
            }

            foreach (OzFriend del in removed)
            {
                OzFriendshipManagerOfClient.Instance.RemoveFriendship(mySelf, del);
            }

            foreach (OzFriend add in added)
            {
                OzFriendshipManagerOfClient.Instance.FindOrCreateFriendship(mySelf, add, out var created);
            }
        }

        /// <summary>
        /// Propagates only a change of Name. The friend record is saved, then this account's
        /// friendship that matches the friend is saved again; when there is no such friendship,
        /// nothing more happens.
        /// </summary>
        private void updateFriendDetails(OzFriend friendExists, OzFriend friendUpdated)
        {
            if (friendExists.Name == friendUpdated.Name)
            {
                return;
            }

            friendExists.Name = friendUpdated.Name;
            OzFriendManagerOfClient.Instance.UpdateItem(friendExists);

            OzFriendship friendship = OzFriendshipManagerOfClient.Instance
                .GetFriendshipsOf(this.ToFriend())
                .FirstOrDefault(f => f.Matches(friendExists));

            if (friendship == null)
            {
                return;
            }

            OzFriendshipManagerOfClient.Instance.UpdateItem(friendship);
        }

        /// <summary>
        /// Clears the local messages first, then asks the network to resend the conversation. The
        /// returned error message is not examined.
        /// </summary>
        public void SyncConversation(OzFriend f)
        {
            clearLocalConversation(f);
            OzFeatureP2P.ChatNetwork.ReSynchronizeConversation(this, f, out var errorMessage);
        }

        private void createSessionList()
        {
            sessionList = new List<string>();
        }

        /// <summary>
        /// Takes a snapshot under the lock, so callers can iterate without holding it while
        /// sessions connect or disconnect.
        /// </summary>
        public List<string> GetSessionListCopy()
        {
            List<string> clone = new List<string>();
            lock (sessionList)
            {
                clone.AddRange(sessionList);
            }

            return clone;
        }

        /// <summary>
        /// Runs the script only in sessions that still exist in OzHttpSessionManager and report
        /// being the embedded browser. IDs of sessions that no longer exist are skipped but stay in
        /// the list.
        /// </summary>
        public void ExecuteIfOurEmbeddedBrowser(string jsScript)
        {
            foreach (string session in GetSessionListCopy())
            {
                OzHttpSession sess = OzHttpSessionManager.Instance[session];
                if (sess == null)
                {
                    continue;
                }

                if (sess.IsOurEmbeddedBrowser())
                {
                    sess.Execute(jsScript);
                }
            }
        }

        /// <summary>
        /// Adding an ID that is already present does nothing, so the list holds no duplicates.
        /// </summary>
        public void ConnectSession(string sessionID)
        {
            lock (sessionList)
            {
                if (sessionList.Contains(sessionID))
                {
                    return;
                }

                sessionList.Add(sessionID);
            }
        }

        /// <summary>
        /// Removing an ID that is not present does nothing.
        /// </summary>
        public void DisconnectSession(string sessionID)
        {
            lock (sessionList)
            {
                if (!sessionList.Contains(sessionID))
                {
                    return;
                }

                sessionList.Remove(sessionID);
            }
        }

        /// <summary>
        /// Called by Logout to detach every session at once.
        /// </summary>
        private void diconnectAllSessions()
        {
            lock (sessionList)
            {
                sessionList.Clear();
            }
        }

        /// <summary>
        /// This is the P2P network host station, that this chat account connected to.
        /// </summary>
        public OzP2PRemoteStation Relay
        {
            // Each read performs the DNS lookup again, through RelayStationID.
            get { return OzP2PRemoteStationManager.Instance[RelayStationID]; }
        }

        public string RelayStationID
        {
            get { return GetRelayStationID(); }
        }

        /// <summary>
        /// Looks up the DNS record for Domain and returns its RelayStationID. When no record is
        /// found, a warning is logged and null is returned.
        /// </summary>
        private string GetRelayStationID()
        {
            OzChatDNSRecord t = OzChatDNSClient.Instance.LookupDNSRecord(Domain, true);
            if (t == null)
            {
                OzLogger.Log(OzChatClient.Instance.LogSource, LogLevel.Warning,
                    "Could not determine hosting relay for: " + Domain);
                return null;
            }

            return t.RelayStationID;
        }

        public OzChatDNSRecord DNS
        {
            get { return GetDNS(); }
        }

        /// <summary>
        /// Performs the same lookup as GetRelayStationID but returns the whole record, or null with
        /// the same warning text.
        /// </summary>
        private OzChatDNSRecord GetDNS()
        {
            OzChatDNSRecord t = OzChatDNSClient.Instance.LookupDNSRecord(Domain, true);
            if (t == null)
            {
                OzLogger.Log(OzChatClient.Instance.LogSource, LogLevel.Warning,
                    "Could not determine hosting relay for: " + Domain);
                return null;
            }

            return t;
        }


        /// <summary>
        /// The events belong to the shared ChatNetwork, so they are raised for all accounts. Each
        /// handler below filters by Domain or by the account reference before acting.
        /// </summary>
        private void subscribeChatNetworkEvents()
        {
            OzFeatureP2P.ChatNetwork.OnNetworkConnection_Established += ChatNetwork_OnNetworkConnection_Established;
            OzFeatureP2P.ChatNetwork.OnNetworkConnection_Lost += ChatNetwork_OnNetworkConnection_Lost;
            OzFeatureP2P.ChatNetwork.OnLoginSuccesful += ChatNetwork_OnLoginSuccesful;
            OzFeatureP2P.ChatNetwork.OnLoginFailed += ChatNetwork_OnLoginFailed;
        }

        private void unsubscribeChatNetworkEvents()
        {
            OzFeatureP2P.ChatNetwork.OnNetworkConnection_Established -= ChatNetwork_OnNetworkConnection_Established;
            OzFeatureP2P.ChatNetwork.OnNetworkConnection_Lost -= ChatNetwork_OnNetworkConnection_Lost;
            OzFeatureP2P.ChatNetwork.OnLoginSuccesful -= ChatNetwork_OnLoginSuccesful;
            OzFeatureP2P.ChatNetwork.OnLoginFailed -= ChatNetwork_OnLoginFailed;
        }


        /// <summary>
        /// Acts only on connections for this account's Domain. A simple client that is already
        /// connecting or connected does not start a second login.
        /// </summary>
        private void ChatNetwork_OnNetworkConnection_Established(object sender, OzEventArgs<string> e)
        {
            if (e.Item != this.Domain)
            {
                return;
            }

            if (OzFeatureP2P.IsSimpleClient && this.ConnectionState != OzConnectionState.Disconnected)
            {
                return;
            }

            chatnetwork_StartLogin();
        }

        /// <summary>
        /// Sends the login only while DesiredConnectionState is Connected. Logout resets that, so a
        /// later network reconnect does not log the account back in.
        /// </summary>
        private void chatnetwork_StartLogin()
        {
            if (this.DesiredConnectionState != OzDesiredConnectionState.Connected)
            {
                return;
            }

            this.ConnectionState = OzConnectionState.Connecting;
            OzFeatureP2P.ChatNetwork.Login(this);
        }

        /// <summary>
        /// A drop during a login attempt is first reported through CallOnLoginFailed, which already
        /// sets Disconnected. The state is then set to Disconnected in every case; OnDisconnected
        /// fires only if the state actually changes.
        /// </summary>
        private void ChatNetwork_OnNetworkConnection_Lost(object sender, OzEventArgs<string, string> e)
        {
            if (e.Item1 != Domain)
            {
                return;
            }

            string reason = e.Item2;
            if (_loginInProgress)
            {
                CallOnLoginFailed(reason);
            }

            ConnectionState = OzConnectionState.Disconnected;
        }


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

        /// <summary>
        /// Any messages held for this friend until the friendship existed are sent first, and only
        /// then is the event raised.
        /// </summary>
        public void CallOnFriendAvailabiltyUpdated(OzFriend friend)
        {
            sendStoredMessagesToFriend(friend);
            OnFriendAvailabiltyUpdated.Raise(this, new OzEventArgs<OzFriend>(friend));
        }
        #endregion

        #region RSA keys

        /// <summary>
        /// Returns the cached key when there is one. Without a Password nothing can be decoded, so
        /// null is returned. decodeRSAKey can still leave the result null when no PEM is stored.
        /// </summary>
        public OzRSAKeys RSAKey
        {
            get
            {
                if (_RSAKey != null)
                {
                    return _RSAKey;
                }

                if (string.IsNullOrEmpty(this.Password))
                {
                    return null;
                }

                decodeRSAKey();
                return _RSAKey;
            }
            set { this._RSAKey = value; }
        }

        /// <summary>
        /// Returns the stored PEM if present. Otherwise it exports the current key under Password
        /// and caches the result; it returns null when there is no key at all.
        /// </summary>
        public string RSAKeyEncoded
        {
            get
            {
                if (_RSAKeyEncoded != null)
                {
                    return _RSAKeyEncoded;
                }

                if (RSAKey == null)
                {
                    return null;
                }

                _RSAKeyEncoded = RSAKey.ExportPrivateKeyAsPEM(this.Password);
                return _RSAKeyEncoded;
            }
        }

        /// <summary>
        /// Unlike RSAKeyEncoded, creates a fresh key pair from OzRSAKeyMaker when no PEM is stored.
        /// It then encodes the pair under Password and persists the account immediately.
        /// </summary>
        private string getRSAKeyEncoded()
        {
            if (!string.IsNullOrEmpty(_RSAKeyEncoded))
            {
                return _RSAKeyEncoded;
            }

            this.RSAKey = OzRSAKeyMaker.Instance.PopKeys("OzChatAccount/Login");
            _RSAKeyEncoded = this.RSAKey.ExportPrivateKeyAsPEM(this.Password);
            OzChatAccountManager.Instance.UpdateItem(this);
            return _RSAKeyEncoded;
        }

        /// <summary>
        /// Takes the decoded private key received at login, replaces the in-memory key with it and
        /// re-encodes it under the current Password.
        /// </summary>
        private void setRSAKeyEncoded(string privateKeyDecoded)
        {
            this.RSAKey = new OzRSAKeys(privateKeyDecoded);
            _RSAKeyEncoded = this.RSAKey.ExportPrivateKeyAsPEM(this.Password);
        }

        /// <summary>
        /// Decoding needs both a Password and a stored PEM. When either is missing, _RSAKey is left
        /// exactly as it was.
        /// </summary>
        private void decodeRSAKey()
        {
            if (string.IsNullOrEmpty(this.Password))
            {
                return;
            }

            if (this._RSAKeyEncoded == null)
            {
                return;
            }

            RSAKey = OzRSAKeys.CreateFromPEM(this._RSAKeyEncoded, Password);
        }

        #endregion

        #region communication events

        public event EventHandler<OzEventArgs<OzMessage>> OnMessageReceived;

        /// <summary>
        /// Sends the receipt to the sender before local subscribers see the message.
        /// </summary>
        public void CallOnMessageReceived(OzMessage message)
        {
            NotifySenderAboutReceivedStatus(message);
            var d = new OzEventArgs<OzMessage>(message);
            OnMessageReceived.Raise(this, d);
        }

        public event EventHandler<OzEventArgs<OzMessage, OzMessageSystem>> OnConversationOpen;

        public void CallOnConversationOpen(OzMessage msg, OzMessageSystem sysmsg)
        {
            var d = new OzEventArgs<OzMessage, OzMessageSystem>(msg, sysmsg);
            OnConversationOpen.Raise(this, d);
        }

        public event EventHandler<OzEventArgs<OzMessage, string>> OnFileMessageReceived;

        /// <summary>
        /// Raises the event only for system messages whose decoded command is FILE_MESSAGE. The
        /// event carries the attachment path read from the Attachment_Path__1 tag.
        /// </summary>
        public void CallOnFileMessageReceived(OzMessage msg)
        {
            if (!msg.IsSystemMessage())
            {
                return;
            }

            var sysmsg = OzMessageSystem.Decode(msg);
            if (sysmsg == null)
            {
                return;
            }

            if (sysmsg.Command != "FILE_MESSAGE")
            {
                return;
            }

            string path = msg.Tags.GetTag("Attachment_Path__1");

            var d = new OzEventArgs<OzMessage, string>(msg, path);
            OnFileMessageReceived.Raise(this, d);
        }

        /// <summary>
        /// Moves the received attachment into toDirectory under its attachment name; the file is
        /// not copied. It fails when the message is not a FILE_MESSAGE system message, the
        /// directory cannot be created, the combined path leaves the directory or the target file
        /// exists. Exceptions become an error text, and both path outputs stay null on failure.
        /// </summary>
        public bool SaveFileMessageTo(OzMessage msg, string toDirectory, out string pathWithFilename,
            out string niceName, out string error)
        {
            pathWithFilename = null;
            niceName = null;

            if (!msg.IsSystemMessage())
            {
                error = "This is not a system message containing a file";
                return false;
            }

            var sysmsg = OzMessageSystem.Decode(msg);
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
            string fromPath = msg.Tags.GetTag("Attachment_Path__1");

            try
            {
                if ((!Directory.Exists(toDirectory)) && (!ZenbeNex.CreateDirIfNe(toDirectory)))
                {
                    error = "Could not find or create to directory: " + toDirectory;
                    return false;
                }

                // Path.Combine follows dotted or rooted names. Example: under C:\in, the name
                // "..\a.txt" resolves to C:\a.txt, which isInsideDirectory rejects.
                string toFilePath = Path.Combine(toDirectory, attachmentName);
                if (!isInsideDirectory(toDirectory, toFilePath))
                {
                    error = "Invalid attachment name: " + attachmentName;
                    return false;
                }

                if (File.Exists(toFilePath))
                {
                    error = "File in the destination location already exist.";
                    return false;
                }

                File.Move(fromPath, toFilePath);
                pathWithFilename = toFilePath;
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

        /// <summary>
        /// Normalises the directory to a full path ending in exactly one separator before the
        /// prefix test. Example: the base becomes "C:\in\", so "C:\inbox\x" is not accepted. An
        /// empty directory means the current directory, and the comparison ignores case.
        /// </summary>
        private static bool isInsideDirectory(string directory, string path)
        {
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }


        /// <summary>
        /// A clear request is applied only when the conversation exists and its ID equals the ID
        /// built from the pdu's own sender and recipient. This limits the clear to the conversation
        /// between those two ends. The messages are then removed and a notice from the sender is
        /// added.
        /// </summary>
        internal void processFromUser_Conversation_Clear(OzPDU_U2U_Conversation_Clear pdu)
        {
            if (!OzConversationManagerLocal.Instance.ContainsKey(pdu.ConversationID))
            {
                OzLogger.Log(LogSource, LogLevel.Warning,
                    "Clear conversation request received. Could not find matching conversation. " + pdu.ConversationID);
                return;
            }

            OzFriend f1 = new OzFriend(pdu.FromConnection, pdu.FromAddress);
            OzFriend f2 = new OzFriend(pdu.ToConnection, pdu.ToAddress);
            string expectedID = OzConversation.CreateID(new List<OzFriend>() { f1, f2 });

            if (expectedID != pdu.ConversationID)
            {
                OzLogger.Log(LogSource, LogLevel.Warning,
                    "Clear conversation request dropped. Conversation id is different from expected. " + f1 + "," +
                    f2);
                return;
            }

            OzConversation c = OzConversationManagerLocal.Instance[pdu.ConversationID];
            if (c == null)
            {
                return;
            }

            c.Messages.Clear(true, true);

            string txt = "Conversation cleared by " + f1.GetConnectionIDWithOptionalAddress();
            OzMessage msgInfo = new OzMessage(pdu.FromConnection, pdu.FromAddress, pdu.ToConnection, pdu.ToAddress,
                txt);
            c.AddIfNotAdded_FromP2PNetwork(msgInfo);
        }

        /// <summary>
        /// A Connected update switches this account to Connected at once. Any other update leaves
        /// it Connected while some stored availability for NameAtDomain is still Connected, and
        /// sets Disconnected only when none is. Example: stations S1 and S2 are connected and S2
        /// reports a disconnect; S1 still counts, so the state stays Connected.
        /// </summary>
        public void HandleAvailabilityUpdate(OzAvailability av)
        {
            if ((av.ConnectionState == OzConnectionState.Connected) && (_connectionState != OzConnectionState.Connected))
            {
                ConnectionState = OzConnectionState.Connected;
                return;
            }

            bool anyConnected = OzAvailabilityManagerOfClient.Instance
                                    .Select()
                                    .Where(x => (x.ConnectionID == NameAtDomain) &&
                                                (x.ConnectionState == OzConnectionState.Connected))
                                    .Query().Count
                                > 0;

            if (anyConnected)
            {
                return;
            }

            ConnectionState = OzConnectionState.Disconnected;
        }

        #endregion       


        #region IOzConnection events

        public event EventHandler<OzConnEventArgs> OnConnecting;

        public void CallOnConnecting()
        {
            OnConnecting.Raise(this, new OzConnEventArgs(this));
        }

        public event EventHandler<OzConnEventArgs> OnConnected;

        public void CallOnConnected()
        {
            OnConnected.Raise(this, new OzConnEventArgs(this));
        }


        public event EventHandler<OzConnEventArgs> OnDisconnecting;

        public void CallOnDisconnecting()
        {
            OnDisconnecting.Raise(this, new OzConnEventArgs(this));
        }

        public event EventHandler<OzConnEventArgs> OnDisconnected;

        public void CallOnDisconnected()
        {
            OnDisconnected.Raise(this, new OzConnEventArgs(this));
        }

        public event EventHandler<OzConnStateTextArgs> OnStatusTextChanged;

        public void CallOnStatusTextChanged(string stateText, string previousState)
        {
            OnStatusTextChanged.Raise(this, new OzConnStateTextArgs(stateText, previousState));
        }

        public event EventHandler OnDisposed;

        public void CallOnDisposed()
        {
            OnDisposed.Raise(this, new EventArgs());
        }

        #endregion   
        
        #region login management

        public OzLogSource LogSource
        {
            get { return M.LogSource; }
            set { M.LogSource = value; }
        }

        /// <summary>
        /// A localhost account on this station logs in on the caller's thread. Other accounts run
        /// loginInThread through BackgroundThreadCPUSync.RunJobSync.
        /// </summary>
        public void Login()
        {
            if (IsLocalAccount())
            {
                loginInThread();
                return;
            }

            OzFeatureBackground.Instance.BackgroundThreadCPUSync.RunJobSync("OzFeatureP2P/GUI_OnAuthenticationResult",
                new Action(loginInThread));
        }

        /// <summary>
        /// The session is attached before logging in, so it stays listed even when the login fails.
        /// </summary>
        public void Login(string session)
        {
            ConnectSession(session);
            Login();
        }

        public bool IsLoggedIn()
        {
            return ConnectionState == OzConnectionState.Connected;
        }

        /// <summary>
        /// An account counts as local only when Domain is "localhost" and StationID equals this
        /// computer's station.
        /// </summary>
        private bool IsLocalAccount()
        {
            if ((this.Domain != "localhost"))
            {
                return false;
            }

            if (this.StationID != OzFeatureMyComputer.StationID)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Runs the steps in this order: password check for remote accounts; desired state stored
        /// and saved; already-connected shortcut; local login without network; domain validation;
        /// network login. The desired state is saved before any network step, so a later connection
        /// event can still start the login.
        /// </summary>
        private void loginInThread()
        {
            if (!IsLocalAccount())
            {
                if (string.IsNullOrEmpty(this.Password))
                {
                    this.CallOnLoginFailed("Cannot login with an empty password");
                    return;
                }
            }

            this.DesiredConnectionState = OzDesiredConnectionState.Connected;
            OzChatAccountManager.Instance.UpdateItem(this);

            if (this.ConnectionState == OzConnectionState.Connected)
            {
                this.CallOnLoginSuccessful();
                return;
            }

            if (IsLocalAccount())
            {
                // Local accounts use the application's own RSA key and take their Name as
                // nickname. These are fed into the same success handler that the network would
                // call.
                string pemprivatekeyDecoded = OzFeatureEncryption.RSAKey.PrivateKey;
                this.NickName = Name;
                var e = new OzEventArgs<OzChatAccount, string, string>(this, pemprivatekeyDecoded, this.NickName);
                ChatNetwork_OnLoginSuccesful(null, e);
                return;
            }

            if (!isValidDomain(out string errorMessage))
            {
                CallOnLoginFailed(errorMessage);
                return;
            }

            sendLoginRequestWithTimeoutChecks();
        }

        /// <summary>
        /// Removes any earlier timer before arming a new one, so each attempt has a single retry
        /// timer.
        /// </summary>
        private void sendLoginRequestWithTimeoutChecks()
        {
            clearLoginTimeout();
            setLoginTimeout();
            sendLoginRequestNow();
        }

        /// <summary>
        /// _loginInProgress is set before connecting. If the network cannot be connected, only
        /// simple clients report a failure; others return and rely on the retry timer. On success
        /// the login is sent only when DesiredConnectionState is Connected. Exceptions are logged,
        /// not rethrown.
        /// </summary>
        private void sendLoginRequestNow()
        {
            try
            {
                _loginInProgress = true;
                if (!OzFeatureP2P.ChatNetwork.IsNetworkConnected(this))
                {
                    if (!OzFeatureP2P.ChatNetwork.ConnectNetwork(this))
                    {
                        if (OzFeatureP2P.IsSimpleClient)
                        {
                            this.CallOnLoginFailed("Cannot connect to chat domain " + this.Domain);
                        }

                        return;
                    }
                }

                chatnetwork_StartLogin();
            }
            catch (Exception e)
            {
                OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Error,
                    "Error while sending login request. Chataccount/sendLoginRequestNow(. " + e.Message);
            }
        }

        private void clearLoginTimeout()
        {
            if (hbeLogintTimeout != null)
            {
                OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Unschedule(hbeLogintTimeout);
            }
        }

        private void setLoginTimeout()
        {
            _secondTryPerformed = false;
            // Schedules loginTimeout once, 15 seconds after the attempt starts.
            hbeLogintTimeout = OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule(
                "OzChatAccount/sendLoginRequest", new Action(loginTimeout), DateTime.Now.AddSeconds(15), false);
        }

        /// <summary>
        /// Runs 15 s after the attempt if neither success nor failure has unscheduled it. It resets
        /// the network link once and resends the login. A second run in the same attempt returns
        /// without acting, and a failed reset is logged and stops the retry.
        /// </summary>
        private void loginTimeout()
        {
            if (_secondTryPerformed)
            {
                return;
            }

            _secondTryPerformed = true;
            try
            {
                OzFeatureP2P.ChatNetwork.ResetNetwork(this);
            }
            catch (Exception e)
            {
                OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Error,
                    "Error while while resetting chat network link. Chataccount/LoginTimeout. " + e.Message);
                return;
            }

            sendLoginRequestNow();
        }

        /// <summary>
        /// Full clients need a Domain that is a valid hostname or IP address. Simple clients only
        /// need a non-empty Domain.
        /// </summary>
        private bool isValidDomain(out string errorMessage)
        {
            if ((!OzFeatureP2P.IsSimpleClient) && (!CyneTraStrings.IsValidHostnameOrIP(Domain)))
            {
                errorMessage = "This is not a valid IP address or domain name";
                return false;
            }

            if (OzFeatureP2P.IsSimpleClient && (string.IsNullOrEmpty(Domain)))
            {
                errorMessage = "This is not a valid domain name";
                return false;
            }

            errorMessage = "";
            return true;
        }

        /// <summary>
        /// Ignores failures of other accounts by comparing the reference. Otherwise it cancels the
        /// timer, logs the failure and reports it, which sets Disconnected, then marks the stored
        /// availability disconnected.
        /// </summary>
        private void ChatNetwork_OnLoginFailed(object sender, OzEventArgs<OzChatAccount, string> e)
        {
            if (e.Item1 != this)
            {
                return;
            }

            this.clearLoginTimeout();
            string message = e.Item2;
            OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Warning,
                this.NameAtDomain +
                " login failed into chat domain. The Domain controller returned a loginfailed response. The username/password could be incorrect. You may also check the logs in the Chat server, to find out what caused this failure.");
            this.CallOnLoginFailed("Could not login. " + message);
            this.GoUnavailable();
        }

        /// <summary>
        /// An empty private key is turned into a failure. Otherwise the steps run in this order:
        /// nickname, key save (which needs Password to encode), success event, going available,
        /// friend and conversation sync, conversation request, and a final save of the account.
        /// </summary>
        private void ChatNetwork_OnLoginSuccesful(object sender, OzEventArgs<OzChatAccount, string, string> e)
        {
            if (e.Item1 != this)
            {
                return;
            }

            this.clearLoginTimeout();
            string pemprivatekeyDecoded = e.Item2;
            if (string.IsNullOrEmpty(pemprivatekeyDecoded))
            {
                string error = "Empty private key received";
                this.ChatNetwork_OnLoginFailed(sender, new OzEventArgs<OzChatAccount, string>(e.Item1, error));
                return;
            }

            this.updateNickname(e.Item3);
            this.saveRSAKeys(pemprivatekeyDecoded);
            this.CallOnLoginSuccessful();
            this.GoAvailable();
            this.ChatNetwork_DownloadFriendList();
            this.ChatNetwork_SynchronizeConversations();
            OzConversationSynchronizer.Instance.send_ConversationsOf_Req(this);
            OzChatAccountManager.Instance.UpdateItem(this);
        }

        private void ChatNetwork_SynchronizeConversations()
        {
            if (IsLocalAccount())
            {
                return;
            }

            string errorMessage;
            if (!OzFeatureP2P.ChatNetwork.SynchronizeConversations(this, out errorMessage))
            {
                OzLogger.Log(LogSource, LogLevel.Error,
                    "Cannot synchronizie Conversations. " + errorMessage);
                return;
            }
        }

        /// <summary>
        /// Re-encodes the received key under Password and saves the account. It then publishes the
        /// public key on this account's own friend record, together with a sha256 of Password (null
        /// when no password is set), and on its availability record. RSAKey here is the key
        /// setRSAKeyEncoded has just set.
        /// </summary>
        private void saveRSAKeys(string RSAPrivateKey)
        {
            if (RSAPrivateKey == null)
            {
                return;
            }

            setRSAKeyEncoded(RSAPrivateKey);
            OzChatAccountManager.Instance.UpdateItem(this);

            string pwdHash = null;
            if (!string.IsNullOrEmpty(Password))
            {
                pwdHash = CyneTraStrings.sha256(Password);
            }

            OzFriend me = OzFriendManagerOfClient.Instance.FindOrCreateFriend(ToFriend());
            me.UpdateKeysIfPasswordUpdated(RSAKey.PublicKey, _RSAKeyEncoded, pwdHash);
            OzFriendManagerOfClient.Instance.UpdateItem(me);


            OzAvailability av = new OzAvailability(this);
            OzAvailability available;
            available = OzAvailabilityManagerOfClient.Instance.FindOrCreateAvailability(av, out var created);
            available.RSAPublicKeyUser = RSAKey.PublicKey;
            OzAvailabilityManagerOfClient.Instance.UpdateItem(available);
        }

        /// <summary>
        /// Does nothing when the nickname is unchanged. Otherwise it saves the account and copies
        /// the nickname into the Name of its own friend record.
        /// </summary>
        private void updateNickname(string nickname)
        {
            if (this.NickName == nickname)
            {
                return;
            }

            this.NickName = nickname;
            OzChatAccountManager.Instance.UpdateItem(this);

            OzFriend me = OzFriendManagerOfClient.Instance.FindOrCreateFriend(ToFriend());
            me.Name = NickName;
            OzFriendManagerOfClient.Instance.UpdateItem(me);
        }


        public event EventHandler OnLoginSuccessful;

        /// <summary>
        /// Clears the in-progress flag and stamps DateLastSuccessfulLogin, then persists the
        /// account before subscribers are notified.
        /// </summary>
        public void CallOnLoginSuccessful()
        {
            this._loginInProgress = false;
            DateLastSuccessfulLogin = OzDateTime.Now;
            OzChatAccountManager.Instance.UpdateItem(this);
            OnLoginSuccessful.Raise(this, new EventArgs());
        }

        public event EventHandler<OzEventArgs<string>> OnLoginFailed;

        /// <summary>
        /// Setting Disconnected raises OnDisconnected when the state changes, and that happens
        /// before OnLoginFailed is raised.
        /// </summary>
        public void CallOnLoginFailed(string errorMessage)
        {
            this._loginInProgress = false;
            ConnectionState = OzConnectionState.Disconnected;
            OnLoginFailed.Raise(this, new OzEventArgs<string>(errorMessage));
        }

        public event EventHandler OnLogout;

        /// <summary>
        /// Only clears the flag and raises the event. The state changes on logout are done by
        /// Logout in the connection-management code.
        /// </summary>
        public void CallOnLogout()
        {
            this._loginInProgress = false;
            OnLogout.Raise(this, new EventArgs());
        }

        #endregion


        /// <summary>
        /// Unsubscribes first, so no network event reaches the account while its records are being
        /// removed. OnDisposed is raised before the base disposal runs.
        /// </summary>
        protected override void SafeDispose()
        {
            unsubscribeChatNetworkEvents();
            removeFriendships();
            removeAvailbilities();
            removeConversations();
            disposeSearchHost();

            CallOnDisposed();
            base.SafeDispose();
        }

        /// <summary>
        /// Removes every friendship in which either side's ConnectionID equals NameAtDomain.
        /// </summary>
        private void removeFriendships()
        {
            OzFriendshipManagerOfClient.Instance.Remove(x =>
                (x.Friend1.ConnectionID == NameAtDomain) || (x.Friend2.ConnectionID == NameAtDomain));
        }

        private void removeAvailbilities()
        {
            OzAvailabilityManagerOfClient.Instance.Remove(x => x.ConnectionID == NameAtDomain);
        }

        /// <summary>
        /// Removes every conversation in which this account's own friend record is a participant.
        /// </summary>
        private void removeConversations()
        {
            List<OzConversation> removeConversations = OzConversationManagerLocal.Instance
                .Select().Where(x => x.ParticipantExists(this.ToFriend())).Query();
            OzConversationManagerLocal.Instance.Remove(removeConversations, true);
        }
    }
}
