/*
 * Links a chat account to its owner and keeps that account's login and availability in step with
 * the owner. The account is created when the owner is set, but events are hooked only on Start,
 * and only once the P2P services have started. For a connectionless owner, the account either goes
 * available at once or follows the GUI login and logout. For other owners, the account follows C's
 * connected and disconnected events. A GUI login that arrives while the network is down is parked
 * in _sessionId and completed when the network connection is established, and Detach undoes the
 * subscriptions and removes the account.
 */
using Ozeki;
namespace Ozeki
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    
    [DataContract(Name = "OzPowerChat_ChatAccount", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Account")]
    [OzA_Description("Let this connection chat with other on the chat network")]
    public class OzPowerAccount : OzPowerOfC
    {
        #region instance fields

        /// <summary>
        /// Holds a GUI session ID that is waiting for the network. It is set in
        /// GuiAccess_OnLoggedIn and is consumed and then nulled, either there or in the network
        /// handler.
        /// </summary>
        private string _sessionId;
        /// <summary>
        /// Both handlers take this lock around reading and clearing _sessionId, so a parked session
        /// is logged in at most once.
        /// </summary>
        private readonly object _sessionIdSync = new object();
        /// <summary>
        /// Stays null when C.Name is empty, and every handler that uses it depends on createAccount
        /// having succeeded.
        /// </summary>
        public OzChatAccount Account;
        #endregion
        
        #region code logout upon network connection loss
        private void subscribeForNetworkConnectionEvent()
        {
            OzFeatureMyComputer.Instance.OnNetworkConnectionEstablished += featureMyComputer_OnNetworkConnectionEstablished;
        }

        private void unsubscribeFromNetworkConnectionEvent()
        {
            OzFeatureMyComputer.Instance.OnNetworkConnectionEstablished -= featureMyComputer_OnNetworkConnectionEstablished;
        }

        /// <summary>
        /// Runs only once per subscription because it unsubscribes first. It logs in with the
        /// parked session if one exists, then clears it.
        /// </summary>
        private void featureMyComputer_OnNetworkConnectionEstablished(object sender, EventArgs e)
        {
            unsubscribeFromNetworkConnectionEvent();
            lock (_sessionIdSync)
            {
                if (string.IsNullOrEmpty(_sessionId))
                    return;
                loginNow(_sessionId);
                _sessionId = null;
            }
        }
        #endregion
        
        #region detach

        /// <summary>
        /// The GUI unsubscribe checks its own conditions. The account is touched only if one was
        /// created.
        /// </summary>
        public void Detach()
        {
            if (Account != null)
                unsubscribeFromAccountEvents();
            unsubscribeForGuiLoginEvents();
            unsubscribeFromLocalStation_ConnectedDisconnected_Events();
            unsubscribeFromNetworkConnectionEvent();
            if (Account != null)
                OzChatAccountManager.Instance.Remove(Account);
        }
        #endregion
        
        #region attach

        /// <summary>
        /// The account is keyed by C.ID, although creation is skipped when C.Name is empty. Because
        /// of FindOrCreate, repeated calls reuse the same account, and the two updates write to the
        /// manager only when a value changed.
        /// </summary>
        private void createAccount()
        {
            if (string.IsNullOrEmpty(C.Name))
                return;
            string userid = C.ID;
            Account = OzChatAccountManager.Instance.FindOrCreateChatAccount(userid);
            Account.M.LogSource = C.LogSource;
            updateType();
            updateAddressRequired();
        }
        


        /// <summary>
        /// createAccount is retried here in case OwnerSet produced no account. If there is still
        /// none, nothing is subscribed.
        /// </summary>
        private void attach()
        {
            if (Account == null)
                createAccount();
            if (Account == null)
                return;
            setupLocalStationAvailability();
            subscribeForAccountEvents();
        }

        /// <summary>
        /// If the stored TypeName already equals C's runtime type name, nothing is written.
        /// Otherwise both names are set and the manager is updated once.
        /// </summary>
        private void updateType()
        {
            Type type = C.GetType();
            string typename = type.Name;
            if (Account.TypeName != typename)
            {
                Account.TypeName = typename;
                Account.TypeNameNice = OzA_NiceTypeName.GetName(type);
                OzChatAccountManager.Instance.UpdateItem(Account);
            }
        }

        private void updateAddressRequired()
        {
            bool addressrequired = C.IsToAddressRequired();
            if (Account.AddressRequired != addressrequired)
            {
                Account.AddressRequired = addressrequired;
                OzChatAccountManager.Instance.UpdateItem(Account);
            }
        }

        #endregion

        #region account event subscription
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

        #endregion
        
        #region account event handle
        /// <summary>
        /// Account state is passed to the owner only when the owner is not connection-oriented. For
        /// connection-oriented owners, C's events drive the account instead.
        /// </summary>
        private void Account_OnDisconnected(object sender, OzConnEventArgs e)
        {
            OzC login = Owner as OzC;
            if (login == null)
                return;
            if (login.ConnectionMode == OzConnectionMode.ConnectionOriented)
                return;
            login.CallOnDisconnected();
            login.CallOnPropertyChanged("On");
        }

        private void Account_OnConnected(object sender, OzConnEventArgs e)
        {
            OzC login = Owner as OzC;
            if (login == null)
                return;
            if (login.ConnectionMode == OzConnectionMode.ConnectionOriented)
                return;
            login.CallOnConnected();
            login.CallOnPropertyChanged("On");
        }

        


        private void Account_OnLoginSuccessful(object sender, EventArgs e)
        {
        }

        private void Account_OnLoginFailed(object sender, OzEventArgs<string> e)
        {
            logoutFromGUI();
        }

        private void Account_OnLogout(object sender, EventArgs e)
        {
            logoutFromGUI();
        }

        /// <summary>
        /// Logs out every HTTP session whose UserID equals the owner's ID and that is the embedded
        /// browser, sending each back to login. This does nothing when the owner is not an OzC.
        /// </summary>
        private void logoutFromGUI()
        {
            OzC C = Owner as OzC;
            if (C == null)
                return;
            var sessions = OzHttpSessionManager.Instance.Select().Where(x => x.UserID == C.ID && x.IsOurEmbeddedBrowser()).Query();
            foreach (OzHttpSession sess in sessions)
                sess.LogoutAndGoToLogin();
        }
        #endregion
        
        
        
        #region public methods

        public override bool OwnerAllwed(OzManagedItem owner)
        {
            return true;
        }

        protected override void OwnerSet()
        {
            createAccount();
        }

        protected override void Start()
        {
            StartIfFeatureP2PStarted();
        }
        
        /// <summary>
        /// Set before attach runs, so a second call does nothing. It stays false while the P2P
        /// services are down, so a later call can still attach.
        /// </summary>
        private bool started;
        public void StartIfFeatureP2PStarted()
        {
            if (started) return;
            if (!OzFeatureP2P.ServicesStarted) 
                return;
            started = true;
            attach();
        }

        #endregion

        #region override Power
        public override void GetReadyForUninstall()
        {
            Detach();
        }
        #endregion
        
        #region Availability

        /// <summary>
        /// Only reached after the without-GUI check found the GUI power, so GetPower has a power to
        /// return. Always returns true.
        /// </summary>
        private bool setupLocalStationAvailability_ConnectionLess_WithGUIAccess()
        {
            OzPowerGUIAccess pwr = PowerHost.GetPower<OzPowerGUIAccess>();
            subscribeForGuiLoginEvents(pwr);
            if (pwr.IsLoggedInOnGui())
                Account.Login();
            return true;
        }

        private void subscribeForGuiLoginEvents(OzPowerGUIAccess pwr)
        {
            pwr.OnLoggedIn += GuiAccess_OnLoggedIn;
            pwr.OnLoggedOut += GuiAccess_OnLoggedOut;
            string sessionID;
            // If the GUI already has a logged-in session, the login runs with that session right
            // away instead of waiting for an event.
            if (pwr.LoggedInOnGUI(out sessionID))
                loginNow(sessionID);
        }
        private void unsubscribeForGuiLoginEvents()
        {
            // Mirrors the subscribe path, which is taken only for connectionless owners that have
            // the GUI power.
            if (C.ConnectionMode != OzConnectionMode.ConnectionLess)
                return;
            if (!C.PowerHost.HasPower<OzPowerGUIAccess>())
                return;
            OzPowerGUIAccess pwr = C.PowerHost.GetPower<OzPowerGUIAccess>();
            pwr.OnLoggedIn -= GuiAccess_OnLoggedIn;
            pwr.OnLoggedOut -= GuiAccess_OnLoggedOut;
        }

        /// <summary>
        /// The session is parked and the network event is hooked before the availability check. If
        /// the network is up, the hook is removed and the login happens immediately; otherwise the
        /// network handler finishes it.
        /// </summary>
        private void GuiAccess_OnLoggedIn(object sender, OzEventArgs<string> e)
        {
            lock (_sessionIdSync)
            {
                _sessionId = e.Item;
                subscribeForNetworkConnectionEvent();
                if (!OzFeatureMyComputer.Instance.IsNetworkConnectionAvailable())
                    return;
                
                unsubscribeFromNetworkConnectionEvent();
                loginNow(_sessionId);
                _sessionId = null;
            }
        }

        /// <summary>
        /// Does nothing when Account.ConnectionState is 1. With no stored password, it resets the
        /// HTTP session and logs the GUI out instead of attempting a login.
        /// </summary>
        private void loginNow(string sessionID)
        {
            if (Account.ConnectionState == 1)
                return;
            if (string.IsNullOrEmpty(Account.Password))
            {
                OzHttpSession sess = OzHttpSessionManager.Instance[sessionID];
                sess.Reset();
                logoutFromGUI();
                return;
            }
            Account.Login(sessionID);
        }

        private void GuiAccess_OnLoggedOut(object sender, EventArgs e)
        {
            // Clearing the password means a later GUI login goes down loginNow's empty-password
            // path until a password is set again.
            Account.ClearPassword();
            Account.Logout();
        }

        /// <summary>
        /// Subscribes first, then goes available at once if C.ConnectionState is already 1, so a
        /// connection made before Start is not missed.
        /// </summary>
        private void setupLocalStationAvailability_ConnectionOriented()
        {
            subscribeForLocalStation_ConnectedDisconnected_Events();
            if (C.ConnectionState == 1)
            {
                Account.DesiredConnectionState = OzDesiredConnectionState.Connected; ;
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
        private void C_OnDisconnected(object sender, OzConnEventArgs e)
        {
            Account.DesiredConnectionState = OzDesiredConnectionState.NotConnected;
            Account.GoUnavailable();
        }

        private void C_OnConnected(object sender, OzConnEventArgs e)
        {
            Account.DesiredConnectionState = OzDesiredConnectionState.Connected;
            Account.GoAvailable();
        }

        /// <summary>
        /// Returns false only for owners that are not connectionless, which sends setup down the
        /// connection-oriented path.
        /// </summary>
        private bool setupLocalStationAvailability_ConnectionLess()
        {
            if (C.ConnectionMode != OzConnectionMode.ConnectionLess)
                return false;
            if (setupLocalStationAvailability_ConnectionLess_WithoutGUIAccess())
                return true;
            if (setupLocalStationAvailability_ConnectionLess_WithGUIAccess())
                return true;
            return false;
        }

        /// <summary>
        /// Without the GUI power, the account goes available with no login tracking.
        /// </summary>
        private bool setupLocalStationAvailability_ConnectionLess_WithoutGUIAccess()
        {
            if (C.PowerHost.HasPower<OzPowerGUIAccess>())
                return false;
            Account.GoAvailable();
            return true;
        }

        private void setupLocalStationAvailability()
        {
            if (setupLocalStationAvailability_ConnectionLess())
                return;
            setupLocalStationAvailability_ConnectionOriented();
        }

        #endregion
        
    }
}
