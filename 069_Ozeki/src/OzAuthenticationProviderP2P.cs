/*
 * Supports chat logins that finish later, after the chat account answers. isChatLoginAllowed gates
 * the request, and determineDomain resolves its domain. registerSessionForResponse parks the
 * request in stateObjects under user@domain, and reportPendingState reports it as Pending. When an
 * account raises its success or failure event, the handlers detach themselves and pass the outcome
 * to loginResult, which takes the parked request back out and raises the final authentication
 * result. clearOutdatedStateOjbects empties the pending map when no login has come for 20 seconds.
 * Construction and deserialization both name the provider Chat and attach the Chat and System
 * users groups.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Chat authentication", ShortName = "Chat authentication")]
    [OzA_Icon("OzAddressBook_LDAP.svg", Mini16x16 = "databases_top_menu.svg")]
    [DataContract(Name = "OzAuthenticationProviderP2P", Namespace = "Ozeki")]
    [OzA_Description("Users are authenticated by remote chat servers.")]
    public abstract class OzAuthenticationProviderP2P : OzAuthenticationProvider
    {
        /// <summary>
        /// Pending login requests keyed by user@domain. Use it only through the stateObjects
        /// property, which creates the dictionary on demand.
        /// </summary>
        private ConcurrentDictionary<string, object> _stateObjects = null;

        /// <summary>
        /// Environment.TickCount, in milliseconds, of the last clearOutdatedStateOjbects call. It
        /// starts at zero.
        /// </summary>
        private int lastLoginRequest = 0;

        /// <summary>
        /// Completes one pending login. A result is raised only if a request is still parked under
        /// the account's user@domain. If none is there (never registered, already answered or
        /// cleared as outdated), the call returns silently, so each parked request gets at most one
        /// result. On success handleSuccessfulLogin runs before the result event, so derived code
        /// acts before listeners see the result.
        /// </summary>
        private void loginResult(OzChatAccount account, bool IsSuccess, string errorMessage)
        {
            string userName = account.NameAtDomain;
            object state = null;
            if (!stateObjects.TryRemove(userName, out state)) return;
            OzAuthenticationRequest session = (OzAuthenticationRequest)state;
            // A non-empty account nickname replaces the nickname on the request; an empty one
            // keeps it.
            if (!String.IsNullOrEmpty(account.NickName)) session.UserNickname = account.NickName;

            logLoginResponse(session, IsSuccess, errorMessage);
            OzAuthenticationResult result;
            if (IsSuccess)
            {
                result = new OzAuthenticationResult(this, session, OzAuthenticationStatus.UserSuccessfullyLoggedIn, errorMessage);
                handleSuccessfulLogin(account, session);

            }
            else
            {
                result = new OzAuthenticationResult(this, session, OzAuthenticationStatus.UserLogonFailed, errorMessage);
                CallOnLoginProgress(session, "Login failed: " + errorMessage);
            }
            CallOnAuthenticationResult(result);
        }

        /// <summary>
        /// Hooks for derived providers; they do nothing by default.
        /// </summary>
        protected virtual void logLoginResponse(OzAuthenticationRequest session, bool success, String error)
        {
        }

        protected virtual void handleSuccessfulLogin(OzChatAccount account, OzAuthenticationRequest req)
        {

        }

        protected virtual void logLoginRequest(OzAuthenticationRequest request, String domain)
        {
        }


        /// <summary>
        /// Both handlers detach both events from the account before reporting. A later event from
        /// the same account then cannot report this login a second time.
        /// </summary>
        protected void Account_OnLoginFailed(object sender, OzEventArgs<string> e)
        {
            OzChatAccount account = (OzChatAccount)sender;
            account.OnLoginSuccessful -= Account_OnLoginSuccessful;
            account.OnLoginFailed -= Account_OnLoginFailed;
            loginResult(account, false, e.Item);
        }

        protected void Account_OnLoginSuccessful(object sender, EventArgs e)
        {
            OzChatAccount account = (OzChatAccount)sender;
            account.OnLoginSuccessful -= Account_OnLoginSuccessful;
            account.OnLoginFailed -= Account_OnLoginFailed;
            loginResult(account, true, null);
        }

        /// <summary>
        /// Checks three conditions in order: the global login mode is not Disabled, the request
        /// comes from an HTTP session, and in Local mode that session is a local client. Each
        /// refusal already raises the failed result itself, so a caller only needs to return ret;
        /// on success ret is null. Example: mode Local with a remote browser session passes the
        /// first two checks and fails the third.
        /// </summary>
        protected bool isChatLoginAllowed(OzAuthenticationRequest request, out OzAuthenticationResult ret)
        {
            if (OzFeatureP2PTransport.Config.ChatLoginMode == OzConf_Chat.OzChatLoginMode.Disabled)
            {
                ret = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserLogonFailed, "Chat user logins are disabled.");
                CallOnAuthenticationResult(ret);
                return false;
            }

            OzHttpSession session = (request.StateObject as OzHttpSession);
            if (session == null)
            {
                ret = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserLogonFailed, "Chat user logins are only allowed from a webbrowser or the ozeki chat client.");
                CallOnAuthenticationResult(ret);
                return false;
            }

            if ((OzFeatureP2PTransport.Config.ChatLoginMode == OzConf_Chat.OzChatLoginMode.Local) && (!session.IsLocalClient))
            {
                ret = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserLogonFailed, "Chat user logins are not allowed from remote browsers.");
                CallOnAuthenticationResult(ret);
                return false;
            }

            ret = null;
            return true;
        }

        /// <summary>
        /// A request without an HTTP session gets localhost and nothing is stored. With a session,
        /// an empty or localhost domain is normalised to localhost, written to the session and
        /// saved through the session manager. Any other domain is returned as given and the session
        /// is left unchanged.
        /// </summary>
        protected string determineDomain(OzAuthenticationRequest request)
        {
            OzHttpSession session = (request.StateObject as OzHttpSession);
            if (session == null) return "localhost";

            string domain = request.Domain;
            if (String.IsNullOrEmpty(domain) || domain == "localhost")
            {
                domain = "localhost";
                session.Domain = domain;
                OzHttpSessionManager.Instance.UpdateItem(session);
            }

            return domain;
        }

        /// <summary>
        /// A new request for the same user@domain replaces the older one, so only the latest
        /// request receives the later login result.
        /// </summary>
        protected void registerSessionForResponse(OzAuthenticationRequest request, string usernameAtDomain)
        {
            string pendingLoginKey = usernameAtDomain;
            if (stateObjects.ContainsKey(pendingLoginKey))
            {
                object x;
                stateObjects.TryRemove(pendingLoginKey, out x);
            }
            stateObjects.TryAdd(pendingLoginKey, request);
        }

        /// <summary>
        /// Reports Pending with an empty message; the final result comes later from loginResult.
        /// </summary>
        protected void reportPendingState(OzAuthenticationRequest request, out OzAuthenticationResult ret)
        {
            ret = new OzAuthenticationResult(this, request, OzAuthenticationStatus.Pending, "");
            CallOnAuthenticationResult(ret);
        }


        protected OzAuthenticationProviderP2P()
            : base()
        {
            setupGroups();
        }

        /// <summary>
        /// Repeats the constructor's setup, so the name and groups are in place whether the
        /// provider is constructed or loaded.
        /// </summary>
        protected override void OnDeserialized()
        {
            base.OnDeserialized();
            setupGroups();
        }

        protected ConcurrentDictionary<string, object> stateObjects
        {
            get
            {
                // Created on first use, so callers never see null even if the field was left
                // unset.
                return _stateObjects ?? (_stateObjects = new ConcurrentDictionary<string, object>());
            }
        }

        /// <summary>
        /// Clears every pending request when more than 20000 ms have passed since the previous
        /// call, then records the current time. Example: previous call at 5000 and now 30000 gives
        /// a gap of 25000, so the map is emptied; now 15000 gives 10000, so it is kept. Because
        /// lastLoginRequest starts at zero, the first call clears unless TickCount is still within
        /// 20 seconds of zero.
        /// </summary>
        protected void clearOutdatedStateOjbects()
        {
            if (Math.Abs(Environment.TickCount - lastLoginRequest) > 20000)
            {
                stateObjects.Clear();
            }
            lastLoginRequest = Environment.TickCount;
        }


        /// <summary>
        /// Renames the provider to Chat and attaches the Chat and System users groups, creating
        /// them if missing. The ID check attaches each group only once, even when this runs again
        /// after loading.
        /// </summary>
        private void setupGroups()
        {
            Name = "Chat";

            var chatGroup = OzUserGroupManager.Instance.FindOrCreateGroup("Chat", true);
            if (!Groups.ContainsKey(chatGroup.ID)) Groups.Add(chatGroup);
            var systemGroup = OzUserGroupManager.Instance.FindOrCreateGroup("System users", true);
            if (!Groups.ContainsKey(systemGroup.ID)) Groups.Add(systemGroup);
        }


        public override String ToString()
        {
            return "Chat network authentication";
        }


    }
}
