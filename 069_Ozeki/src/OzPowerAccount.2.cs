/*
 * Ties a connection to a chat account held by OzChatAccountManager and keeps the two states in
 * step. When the owner is set, an account keyed by C.ID is found or created, unless C.Name is
 * empty or the domain is localhost. Start attaches only after the P2P feature's services have
 * started. A connection-less connection without a GUI access power makes its account available at
 * once. One with a GUI access power logs the account in when the GUI user logs in, waiting for the
 * network if needed. A connection-oriented connection copies its connected and disconnected state
 * into the account. Account events flow back: connect and disconnect are raised on connection-less
 * owners, and a failed login or a logout sends matching embedded-browser sessions to the login
 * page. Detach removes every handler and the account.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Account")]
    [OzA_Description("Let this connection chat with other on the chat network")]
    [DataContract(Name = "OzPowerChat_ChatAccount", Namespace = "Ozeki")]
    public class OzPowerAccount : OzPowerOfC
    {

        /// <summary>
        /// Null until createAccount or SetupAccount runs. OzPowerChat_ConversationHost and
        /// OzPowerChat_Sign read it through the power host without a null check.
        /// </summary>
        public OzChatAccount Account;
        /// <summary>
        /// Keeps attach from running twice, which would add every event handler a second time.
        /// attach clears it again when no account could be made, so a later start can try again.
        /// </summary>
        private bool started;
        /// <summary>
        /// GUI session ID waiting for the network before login. It is written and cleared only
        /// while _sessionIdSync is held.
        /// </summary>
        private string _sessionId;
        private readonly object _sessionIdSync = new object();
        /// <summary>
        /// Every owner is accepted.
        /// </summary>
        public override bool OwnerAllowed(OzManagedItem owner)
        {
            return true;
        }
        protected override void OwnerSet()
        {
            createAccount();
        }
        /// <summary>
        /// If the P2P services are not up yet, nothing is attached; attaching waits for a later
        /// call to StartIfFeatureP2PStarted.
        /// </summary>
        protected override void Start()
        {
            StartIfFeatureP2PStarted();
        }
        public void StartIfFeatureP2PStarted()
        {
            if (started)
            {
                return;
            }
            if (!OzFeatureP2P.ServicesStarted)
            {
                return;
            }
            // Set before attach runs; attach resets it if no account exists.
            started = true;
            attach();
        }

        public override void GetReadyForUninstall()
        {
            Detach();
        }
        /// <summary>
        /// Example: a connection whose Domain is localhost gets no account here. One with a name
        /// and any other domain uses C.ID as the account's name-at-domain.
        /// </summary>
        private void createAccount()
        {
            if (string.IsNullOrEmpty(C.Name))
            {
                return;
            }
            if (C.Domain == "localhost")
            {
                return;
            }
            string accountnameAtDomain = C.ID;
            SetupAccount(accountnameAtDomain);
        }

        /// <summary>
        /// Find-or-create gives one account per name-at-domain, so a repeat call rebinds to the
        /// same account. The type and address-required flags are refreshed, and the manager is
        /// updated only when one of them changed.
        /// </summary>
        public void SetupAccount(string accountnameAtDomain)
        {
            Account = OzChatAccountManager.Instance.FindOrCreateChatAccount(
                accountnameAtDomain,
                null
            );
            Account.M.LogSource = C.LogSource;
            updateType();
            updateAddressRequired();
        }

        /// <summary>
        /// Builds the name-at-domain as userid@domain (user "u" and domain "d" give "u@d"). The
        /// password is set after the account is found or created.
        /// </summary>
        public void SetupAccount(string userid, string password, string domain = "http://chatservice.example/index.php")
        {
            SetupAccount(userid + "@" + domain);
            Account.Password = password;
        }

        private void attach()
        {
            if (Account == null)
            {
                createAccount();
            }
            if (Account == null)
            {
                // A connection of the localhost domain: its conversation host sets the account up
                // and starts this power again.
                started = false;
                return;
            }
            setupLocalStationAvailability();
            subscribeForAccountEvents();
        }

        /// <summary>
        /// Stores the runtime class name and its nice name on the account. UpdateItem is called
        /// only when the stored name differs.
        /// </summary>
        private void updateType()
        {
            Type t = C.GetType();
            string typename = t.Name;
            if (Account.TypeName != typename)
            {
                Account.TypeName = typename;
                Account.TypeNameNice = OzA_NiceTypeName.GetName(t);
                OzChatAccountManager.Instance.UpdateItem(Account);
            }
        }

        /// <summary>
        /// The manager is updated only when the flag actually changes.
        /// </summary>
        private void updateAddressRequired()
        {
            bool required = C.IsToAddressRequired();
            if (Account.AddressRequired != required)
            {
                Account.AddressRequired = required;
                OzChatAccountManager.Instance.UpdateItem(Account);
            }
        }

        /// <summary>
        /// Also removes the account from the manager, so a later attach creates a new one. Without
        /// an account (a connection of the localhost domain) attach subscribed to nothing.
        /// </summary>
        public void Detach()
        {
            if (Account == null)
                return;
            unsubscribeFromAccountEvents();
            unsubscribeForGuiLoginEvents();
            unsubscribeFromLocalStation_ConnectedDisconnected_Events();
            unsubscribeFromNetworkConnectionEvent();
            OzChatAccountManager.Instance.Remove(Account);//!-PowerChatDisconnectingOnClientOnly
        }

        private void subscribeForAccountEvents()
        {
            Account.OnConnected += Account_OnConnected;
            Account.OnDisconnected += Account_OnDisconnected;
            Account.OnLoginSuccessful += Account_OnLoginSuccessful;
            Account.OnLoginFailed += Account_OnLoginFailed;
            Account.OnLogout += Account_OnLogout;
        }

        private void unsubscribeFromAccountEvents()
        {
            Account.OnLogout -= Account_OnLogout;
            Account.OnLoginSuccessful -= Account_OnLoginSuccessful;
            Account.OnLoginFailed -= Account_OnLoginFailed;
            Account.OnConnected -= Account_OnConnected;
            Account.OnDisconnected -= Account_OnDisconnected;
        }

        /// <summary>
        /// Connection-oriented owners report their own connection state, so account events are
        /// passed on only for connection-less ones. The property change on On refreshes the online
        /// status.
        /// </summary>
        private void Account_OnDisconnected(object sender, OzConnEventArgs e)
        {
            var C = Owner as OzC;
            if (C == null)
            {
                return;
            }
            if (C.ConnectionMode == OzConnectionMode.ConnectionOriented)
            {
                return;//! the OnLine and LastOnline
            }
            //!-connection in OzNet.Connections is disconnected. 
            C.CallOnDisconnected();
            //!-update OnLine and LastOnline. 
            C.CallOnPropertyChanged(OzC.EPropertyNames.On);
        }
        private void Account_OnConnected(object sender, OzConnEventArgs e)
        {
            var C = Owner as OzC;
            if (C == null)
            {
                return;
            }
            if (C.ConnectionMode == OzConnectionMode.ConnectionOriented)
            {
                return;//! the OnLine and LastOnline
            }
            //!-connection in OzNet.Connections is connected. 
            C.CallOnConnected();
            C.CallOnPropertyChanged(OzC.EPropertyNames.On);
        }
        private void Account_OnLoginSuccessful(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// A failed login and a logout both send the user's embedded-browser sessions back to the
        /// login page.
        /// </summary>
        private void Account_OnLoginFailed(object sender, OzEventArgs<string> e)
        {
            logoutFromGUI();
        }

        private void Account_OnLogout(object sender, EventArgs e)
        {
            logoutFromGUI();
        }

        /// <summary>
        /// Sessions are matched by a UserID equal to the connection ID and must be our embedded
        /// browser. Other sessions of the same user stay logged in.
        /// </summary>
        private void logoutFromGUI()
        {
            var C = Owner as OzC;
            if (C == null)
            {
                return;
            }
            foreach (var gui in OzHttpSessionManager.Instance.Select().Where(x => x.UserID == C.ID && x.IsOurEmbeddedBrowser()).Query())
            {
                gui.LogoutAndGoToLogin();
            }
        }

        /// <summary>
        /// For a connection-less connection, one of its two branches always returns true. So the
        /// connection-oriented path runs only for other modes.
        /// </summary>
        private void setupLocalStationAvailability()
        {
            if (setupLocalStationAvailability_ConnectionLess())
            {
                return;
            }
            setupLocalStationAvailability_ConnectionOriented();
        }
        private bool setupLocalStationAvailability_ConnectionLess()
        {
            if (C.ConnectionMode != OzConnectionMode.ConnectionLess)
            {
                return false;
            }

            //- setup onTop (no gui)
            if (setupLocalStationAvailability_ConnectionLess_WithoutGUIAccess())
            {
                return true;
            }
                
            //- setup onGUI
            if (setupLocalStationAvailability_ConnectionLess_WithGUIAccess())
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// With no GUI access power there is no user login to wait for, so the account goes
        /// available straight away.
        /// </summary>
        private bool setupLocalStationAvailability_ConnectionLess_WithoutGUIAccess()
        {
            if (C.PowerHost.HasPower<OzPowerGUIAccess>())
            {
                return false;
            }
            Account.GoAvailable();
            return true;
        }

        private bool setupLocalStationAvailability_ConnectionLess_WithGUIAccess()
        {
            // Handlers are subscribed before the login state is read, so a GUI login after this
            // point is still caught. An existing login is handled both inside the subscribe call
            // and by Login here.
            var pwr = PowerHost.GetPower<OzPowerGUIAccess>();
            subscribeForGuiLoginEvents(pwr);
            if (pwr.IsLoggedInOnGui())
            {
                Account.Login();
            }
            return true;
        }
        private void subscribeForGuiLoginEvents(OzPowerGUIAccess pwr)
        {
            pwr.OnLoggedIn += GuiAccess_OnLoggedIn;
            pwr.OnLoggedOut += GuiAccess_OnLoggedOut;
            // Covers a GUI login that happened before the handlers were attached. loginNow returns
            // early if the account is already connected.
            if (pwr.LoggedInOnGUI(out string sessionID))
            {
                //! gui was loggedin early 
                loginNow(sessionID);
            }

        }

        /// <summary>
        /// Checks the same conditions under which the GUI handlers were subscribed, so Detach
        /// touches the GUI power only for connection-less connections that have one.
        /// </summary>
        private void unsubscribeForGuiLoginEvents()
        {
            if (C.ConnectionMode != OzConnectionMode.ConnectionLess)
            {
                return;
            }
            if (!C.PowerHost.HasPower<OzPowerGUIAccess>())
            {
                return;
            }
            var pwr = C.PowerHost.GetPower<OzPowerGUIAccess>();
            pwr.OnLoggedIn -= GuiAccess_OnLoggedIn;
            pwr.OnLoggedOut -= GuiAccess_OnLoggedOut;
        }

        /// <summary>
        /// The session is parked and the network event subscribed before availability is checked. A
        /// network that comes up right after the check still triggers login, because its handler
        /// waits on the same lock. If the network is already up, the subscription is dropped and
        /// login runs now.
        /// </summary>
        private void GuiAccess_OnLoggedIn(object sender, OzEventArgs<string> e)
        {
            lock (_sessionIdSync)
            {
                _sessionId = e.Item;
                subscribeForNetworkConnectionEvent();
                if (!OzFeatureMyComputer.Instance.IsNetworkConnectionAvailable())
                {
                    return;
                }

                unsubscribeFromNetworkConnectionEvent();
                loginNow(_sessionId);
                _sessionId = null;
            }
        }

        

        /// <summary>
        /// Skips login when the account is already connected, or for the fixed admin account at
        /// localhost.
        /// </summary>
        private void loginNow(string sessionID)
        {
            if (Account.ConnectionState == OzConnectionState.Connected)
            {
                return;
            }

            if (Account.NameAtDomain == "admin@localhost")
            {
                return;
            }

            //!-continue login if password is set. Otherwise GoBackTologin
            //make sure, user/pw in OUR browser forget it! Otherwise we will do it again and again. 
            if (string.IsNullOrEmpty(Account.Password))
            {
                //-go back to login
                OzHttpSessionManager.Instance[sessionID].Reset();
                logoutFromGUI();
                return;
            }

            Account.Login(sessionID);
        }
        /// <summary>
        /// The password is cleared first, so a later GUI login with no new password is sent back to
        /// the login page by loginNow.
        /// </summary>
        private void GuiAccess_OnLoggedOut(object sender, EventArgs e)
        {
            Account.ClearPassword();
            Account.Logout();
        }

        /// <summary>
        /// Subscribes before the state is read, so a change right after the check is still caught.
        /// If the connection is already connected, the account goes available now.
        /// </summary>
        private void setupLocalStationAvailability_ConnectionOriented()
        {
            subscribeForLocalStation_ConnectedDisconnected_Events();
            if (C.ConnectionState == OzConnectionState.Connected)
            {
                Account.DesiredConnectionState = OzDesiredConnectionState.Connected;
                Account.GoAvailable();
            }
        }
        private void subscribeForLocalStation_ConnectedDisconnected_Events()
        {
            C.OnConnected += C_OnConnected;
            C.OnDisconnected += C_OnDisconnected;
        }
        private void unsubscribeFromLocalStation_ConnectedDisconnected_Events()
        {
            C.OnConnected -= C_OnConnected;
            C.OnDisconnected -= C_OnDisconnected;
        }

        /// <summary>
        /// The desired state is set together with the availability call, so the two stay consistent
        /// with the connection.
        /// </summary>
        private void C_OnDisconnected(object sender, OzConnEventArgs e)
        {
            Account.DesiredConnectionState = OzDesiredConnectionState.Disconnected;
            Account.GoUnavailable();
        }
        private void C_OnConnected(object sender, OzConnEventArgs e)
        {
            Account.DesiredConnectionState = OzDesiredConnectionState.Connected;
            Account.GoAvailable();
        }



        private void subscribeForNetworkConnectionEvent()
        {
            OzFeatureMyComputer.Instance.OnNetworkConnectionEstablished += featureMyComputer_OnNetworkConnectionEstablished;
        }
        private void unsubscribeFromNetworkConnectionEvent()
        {
            OzFeatureMyComputer.Instance.OnNetworkConnectionEstablished -= featureMyComputer_OnNetworkConnectionEstablished;
        }
        /// <summary>
        /// Unsubscribes first, so it runs once per parked login. An empty session ID means no GUI
        /// login is pending.
        /// </summary>
        private void featureMyComputer_OnNetworkConnectionEstablished(object sender, EventArgs e)
        {
            unsubscribeFromNetworkConnectionEvent();
            lock (_sessionIdSync)
            {
                if (string.IsNullOrEmpty(_sessionId))
                {
                    return;
                }

                loginNow(_sessionId);
                _sessionId = null;
            }
        }
    }
}
