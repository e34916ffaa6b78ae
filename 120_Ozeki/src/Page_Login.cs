/*
 * Renders a login page that shows either a login form or a list of users saved in the session, and
 * turns each login attempt into one authentication request per allowed provider. IndexB first
 * handles the forget, logout and saved-user select query parameters, then picks which content to
 * show. Form submissions and saved-user selections both end in tryLogin, which sends the requests
 * out. Results come back through AuthProvider_OnAuthenticationResult, which counts down a
 * per-session provider counter, reports the first success, and reports failure once every provider
 * has answered. Saved users live in persistent session data under keys built from a prefix, the
 * instance postfix and a 1-based index, plus a stored count. The static helpers work on those keys
 * for any given postfix.
 */
using System;
using Ozeki;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class Page_Login : OzGPC_Container, IOzLoginPage, IDisposable
    {
        /// <summary>
        /// The constructor appends "_" to the postfix it is given, so with "A" every per-instance
        /// key looks like "StoredUser_A_1". saveRequestParamsInSession strips that trailing
        /// underscore again.
        /// </summary>
        private string _sessionVarPostFix;

        /// <summary>
        /// The Stored prefixes are joined as prefix + postfix + 1-based index, and the count key
        /// has no index. For example, user 2 under postfix "A_" is "StoredUser_A_2", and its
        /// password is "StoredPassword_A_2".
        /// </summary>
        private const string SessionVarPrefix_StoreUserCount = "StoredUserCount_";
        public const string SessionVarPrefix_StoreUser = "StoredUser_";
        private const string SessionVarPrefix_StorePassword = "StoredPassword_";
        private const string SessionVarPrefix_StoreDetails = "StoredDetails_";
        
        /// <summary>
        /// The UserID key holds "username@domain" after a successful login and is deleted again in
        /// CallOnLogout.
        /// </summary>
        public const string SessionVarPrefix_UserID = "UserID_";
        /// <summary>
        /// This is the name of the request parameter that saveRequestParamsInSession adds, holding
        /// the postfix without its trailing underscore.
        /// </summary>
        public const string SessionVarPostfix = "SessionVarPostfix";

        /// <summary>
        /// Form fields other than the credentials are stored as this prefix + postfix + "_" + field
        /// name. With postfix "A_" and field "Lang", the key is "LoginForm_A__Lang".
        /// </summary>
        public const string LoginFormPrefix = "LoginForm_";

        /// <summary>
        /// This mode is handed to the login form when createLoginForm builds it.
        /// </summary>
        OzSubmitMode SubmitMode;

        /// <summary>
        /// This persistent "true"/"false" flag is reset to "false" at each new attempt. The first
        /// successful provider result sets it to "true", so results that arrive later are ignored.
        /// </summary>
        private string SessionVar_AlreadyLoggedOn
        {
            get
            {
                return "AlreadySignedIn_" + _sessionVarPostFix;
            }
        }

        /// <summary>
        /// This key sits in non-persistent session data and holds, as an int, how many providers
        /// still owe a final result for the current attempt.
        /// </summary>
        private string SessionVar_AuthProviderCount
        {
            get
            {
                return "AuthProviderCount_" + _sessionVarPostFix;
            }
        }

        /// <summary>
        /// This is the per-instance count key. The indexed keys below get a 1-based number
        /// appended, e.g. SessionVar_StoreUser + "3".
        /// </summary>
        private string SessionVar_StoreUserCount
        {
            get
            {
                return SessionVarPrefix_StoreUserCount + _sessionVarPostFix;
            }
        }

        private string SessionVar_StoreUser
        {
            get
            {
                return SessionVarPrefix_StoreUser + _sessionVarPostFix;
            }
        }

        private string SessionVar_StorePassword
        {
            get
            {
                return SessionVarPrefix_StorePassword + _sessionVarPostFix;
            }
        }

        private string SessionVar_StoreDetails
        {
            get
            {
                return SessionVarPrefix_StoreDetails + _sessionVarPostFix;
            }
        }

        private string SessionVar_UserID
        {
            get
            {
                return SessionVarPrefix_UserID + _sessionVarPostFix;
            }
        }

        /// <summary>
        /// A request with formselect=LoginForm forces the login form even when saved users exist.
        /// </summary>
        public const string HttpGetParamter_FormSelect = "formselect";
        public const string HttpGetParamter_FormSelect_LoginForm = "LoginForm";

        /// <summary>
        /// When this is true, isLoginFormRequested always returns true, so the saved-user list is
        /// never shown.
        /// </summary>
        private bool _isSavedUserListDisabled;
        /// <summary>
        /// This is built once in displaySavedUserList and reused afterwards.
        /// </summary>
        private OzGPC _savedUserList;

        /// <summary>
        /// When this is null, sendRequestToAuthProviders falls back to the global list in
        /// OzFeatureAuthentication. Progress subscriptions always use the global list.
        /// </summary>
        public List<Type> AllowedAuthenticationProviders;

        /// <summary>
        /// This holds the requests of the most recent attempt. AuthProvider_OnLoginProgress drops
        /// progress messages tied to any other request.
        /// </summary>
        private List<OzAuthenticationRequest> lastRequestList;

        protected override List<OzHtmlHead> HeadElements()
        {
            return new List<OzHtmlHead>
            {
                new OzHtmlHead_Script("LoginForm/RSA.min.js"),
                new OzHtmlHead_CSS("LoginForm/3/LoginForm.css"),
                new OzHtmlHead_CSS("LoginForm/6/SavedUsers.css"),
                new OzHtmlHead_Script("LoginForm/14/Login.js")
            };
        }

        public override void Dispose()
        {
            // IsDisposed is checked outside the lock for a quick return, then again inside it,
            // because another thread may have finished disposing in between. Provider events are
            // detached before the form is disposed, so no progress arrives into a disposed page.
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                unsubscribeProgressIndicationEvents();
                disposeLoginFormNow();

                base.Dispose();
            }
        }

        private void disposeLoginFormNow()
        {
            // The handler is detached before Dispose, and the field is set to null, so
            // createLoginForm would build a fresh form.
            if (_loginForm == null)
                return;

            _loginForm.OnLoginRequested -= LoginComp_OnLoginRequested;
            _loginForm.Dispose();
            _loginForm = null;
        }

        public  event EventHandler<OzEventArgs<OzAuthenticationResult, OzHttpSession>> OnLoginSuccess;
        public  void CallOnSuccessFulLogin(OzAuthenticationResult result, OzHttpSession session)
        {
            // UserID is written before the event is raised, so handlers already see the
            // "username@domain" value.
            session.AddOrUpdatePersistentSessionData(SessionVar_UserID, result.Request.Username + "@" + result.Request.Domain);
            OnLoginSuccess.Raise(this, new OzEventArgs<OzAuthenticationResult, OzHttpSession>(result, session));
        }

        public event EventHandler<OzEventArgs<OzHttpSession, string>> OnLoginRequest;
        public void CallOnLoginRequest(OzHttpSession session, string username)
        {
            OnLoginRequest.Raise(this, new OzEventArgs<OzHttpSession, string>(session, username));
        }

        public event EventHandler<OzEventArgs<OzHttpRequestParams>> OnLogout;

        public void CallOnLogout(OzHttpRequestParams r)
        {
            // The session gets a new ID and the browser script overwrites the username cookie
            // before handlers run. handleLogoutRequest calls this after removing the session from
            // the manager.
            r.Session.DeletePersistentSessionData(SessionVar_UserID);
            r.Session.CreateNewID();
            r.Response.ExecuteInCurrentResponse("document.cookie = \"username=JohnDoe; path=/\";");

            OnLogout.Raise(this, new OzEventArgs<OzHttpRequestParams>(r));
        }

        public override void IndexB(OzHttpRequestParams r)
        {
            // A forget request does not end the request, so the list shown below already reflects
            // it. A logout or a saved-user selection each end the request when handled. Otherwise
            // the content is chosen, pending browser executes and old progress are cleared, the
            // User-Agent is stored, and the base class renders.
            handleUserForgetRequest(r);

            if (handleLogoutRequest(r))
                return;

            if (handleUserSelectRequest(r))
                return;

            displayLoginForm_or_SavedUsers(r);

            ClearExecutesFromAllBrowsers();
            clearProgressIndication();

            setUserAgentFromRequest(r);

            base.IndexB(r);
        }

        //Handle User-Agent when login request is sent
        private void setUserAgentFromRequest(OzHttpRequestParams r)
        {
            // A missing or empty User-Agent leaves the value stored earlier in place. A new value
            // is written to persistent data and the session is pushed back to the manager.
            if (!r.RequestParamList.ContainsKey("User-Agent"))
                return;
            string newuseragent = r.RequestParamList["User-Agent"];

            if (string.IsNullOrEmpty(newuseragent))
                return;
            r.Session.AddOrUpdatePersistentSessionData("User-Agent", newuseragent);
            OzHttpSessionManager.Instance.UpdateItem(r.Session);
        }

        private void displayLoginForm_or_SavedUsers(OzHttpRequestParams r)
        {
            // The login form is also shown whenever password saving is switched off in
            // configuration, since no saved list could be offered.
            if (isLoginFormRequested(r) || !OzFeatureAuthentication.Instance.ConfLoginSessions.SavePasswords)
            {
                displayLoginForm(r);
                return;
            }

            displaySavedUserList(r);
        }

        private bool isLoginFormRequested(OzHttpRequestParams r)
        {
            // A Username parameter means the form itself was posted, so the form must stay on
            // screen to show the outcome.
            if (r.RequestParamList.ContainsKey("Username"))
                return true;

            if (_isSavedUserListDisabled)
                return true;

            // With no stored users there is nothing to list, so the form is shown instead.
            if (GetStoredUserCount(r.Session) == 0)
                return true;

            string sender;
            if (r.RequestParamList.TryGetValue(HttpGetParamter_FormSelect, out sender))
                if (sender == HttpGetParamter_FormSelect_LoginForm)
                    return true;

            return false;
        }

        private void displayLoginForm(OzHttpRequestParams r = null)
        {
            // If the form is already showing, nothing happens: there is no refresh and no focus
            // script.
            if (Content != null && Content == _loginForm)
                return;

            Content = createLoginForm(r);

            OzGPC_LoginForm_Base loginform = Content as OzGPC_LoginForm_Base;
            if (loginform != null)
                loginform.Owner = this;

            Refresh();
            // r is null when HandleTwoFactorResult calls this from a provider callback, and then
            // no focus script is sent.
            if(r != null)
                r.Response.ExecuteInCurrentResponse("setTimeout(SetFocus,500);");
        }

        private void displaySavedUserList(OzHttpRequestParams r)
        {
            // This always sets Content and refreshes, even when the list was already showing.
            if (_savedUserList == null)
                _savedUserList = createSavedUserList(r);

            Content = _savedUserList;
            Refresh();
        }

        private void LoginComp_OnLoginRequested(object sender, OzLoginEventArgs e)
        {
            // Old progress is cleared and AlreadyLoggedOn is reset before IsSuccess is checked, so
            // a rejected form submission still wipes the previous attempt's messages.
            AddProgressIndication("Login request from session " + e.Request.Session.ID);

            clearPreviousLoginRequests(e.Request.Session);

            string username = e.Username;
            string password = e.Password;
            string domain = "";

            if (!e.IsSuccess)
            {
                AddProgressIndication("Login failed: " + e.Error);
                return;
            }

            saveRequestParamsInSession(e);

            if (username.Contains("@"))
            {
                string[] usrdom = username.Split('@');
                domain = usrdom[usrdom.Length - 1];
                username = username.Substring(0, username.Length - domain.Length - 1);
            }

            tryLogin(username, domain, password, null, e.Request.Request);
        }

        private void LoginForm_OnTwoFactorSendCodeRequested(object sender, OzTwoFactorSendCodeEventArgs e)
        {
            // The send-code request is put on the original request object and sent again through
            // the provider that produced the result. The answer comes back through the same
            // ResultHandler.
            OzAuthenticationRequest request = e.AuthenticationResult.Request;
            request.TwoFactorSendCodeRequest = e.SendCodeRequest;

            // repeat request
            e.AuthenticationResult.Provider.Authenticate(request);
        }

        private void LoginForm_OnTwoFactorVerifyCodeRequested(object sender, OzTwoFactorVerifyCodeEventArgs e)
        {
            // This works like the send-code case, but carries the code the user entered for
            // verification.
            OzAuthenticationRequest request = e.AuthenticationResult.Request;
            request.TwoFactorVerifyCodeRequest = e.VerifyCodeRequest;

            // repeat request
            e.AuthenticationResult.Provider.Authenticate(request);
        }

        private void saveRequestParamsInSession(OzLoginEventArgs r)
        {
            if (string.IsNullOrEmpty(_sessionVarPostFix))
                return;

            // Every submitted field except the credentials and system parameters is copied into
            // persistent session data under the LoginForm prefix.
            foreach (KeyValuePair<string, string> entry in r.Request.RequestParameters)
            {
                if (entry.Key == "Username")
                    continue;

                if (entry.Key == "Password")
                    continue;

                if (OzHttpSession.IsSytemHttpRequestParameter(entry.Key))
                    continue;

                r.Request.Session.AddOrUpdatePersistentSessionData(Page_Login.LoginFormPrefix + _sessionVarPostFix + "_" + entry.Key, entry.Value);
            }

            // The postfix is added without its trailing underscore, so "A_" becomes "A".
            r.Request.RequestParameters.Add(SessionVarPostfix, _sessionVarPostFix.Substring(0, _sessionVarPostFix.Length - 1));
        }

        private void tryLogin(string username, string domain, string password, string details, OzHttpRequestParams r)
        {
            string usernameAtdomain = username;

            OzHttpSession session = r.Session;

            // An empty domain becomes "localhost", so every request carries a domain. Session
            // Domain and LastKnownUsername describe this attempt until
            // sendNotificationAboutFailedLogin clears them.
            if (string.IsNullOrEmpty(domain))
                domain = "localhost";

            usernameAtdomain = username + "@" + domain;

            session.Domain = domain;
            session.LastKnownUsername = usernameAtdomain;

            OzHttpSessionManager.Instance.UpdateItem(session);

            if (!string.IsNullOrEmpty(domain))
                AddProgressIndication("Trying to login " + usernameAtdomain);

            string rememberDeviceToken;
            // A remember-device token from the browser, if present, is passed to every provider so
            // an earlier two-factor approval can be reused.
            OzHttpSession.TryGetRememberDeviceTokenFromBrowser(r.Context, out rememberDeviceToken);

            OzLogger.Log(OzFeatureAuthentication.Instance.LogSource, LogLevel.Info, "Sending login request to authentication providers...");

            sendRequestToAuthProviders(username, domain, password, details, r, rememberDeviceToken);
        }

        private void clearPreviousLoginRequests(OzHttpSession session)
        {
            // Resetting this flag keeps a success from an earlier attempt from silencing the
            // results of this one.
            session.AddOrUpdatePersistentSessionData(SessionVar_AlreadyLoggedOn, "false");
            clearProgressIndication();
            AddProgressIndication("Authenticating with username and password...");
        }

        private void sendRequestToAuthProviders(string username, string domain, string password, string details, OzHttpRequestParams r, string rememberDeviceToken = null)
        {
            lock (SYNC)
            {
                // Providers are matched by exact runtime type, so subclasses of an allowed type
                // are not included.
                List<OzAuthenticationProvider> allProviders = OzAuthenticationProviderManager.Instance.Select().Query();
                List<Type> allowedAuthenticationProviders = AllowedAuthenticationProviders ?? OzFeatureAuthentication.AllowedAuthenticationProviders;
                List<OzAuthenticationProvider> allowedProviders = new List<OzAuthenticationProvider>();

                foreach (OzAuthenticationProvider provider in allProviders)
                {
                    if (!allowedAuthenticationProviders.Contains(provider.GetType()))
                        continue;
                    // The user name "admin" is only sent to OzAuthenticationProviderBasic
                    // providers, and the is check here does accept subclasses of that type.
                    if (username == "admin" && !(provider is OzAuthenticationProviderBasic))
                        continue;

                    allowedProviders.Add(provider);
                }

                // Unsubscribing first resets the subscribed flag and removes the handler from
                // every provider. Subscribing then attaches it afresh, including to providers
                // added since the last attempt.
                unsubscribeProgressIndicationEvents();
                subscribeProgressIndicationEvents();

                lastRequestList = new List<OzAuthenticationRequest>();

                // The count is stored before any Authenticate call, because a provider may answer
                // at once and decrement it. With no allowed provider the count is 0 and no request
                // is sent.
                r.Session.AddOrUpdateSessionData(SessionVar_AuthProviderCount, allowedProviders.Count);

                CallOnLoginRequest(r.Session, username);

                // Each provider gets its own request object, and lastRequestList keeps them all so
                // progress from this attempt can be recognised.
                foreach (OzAuthenticationProvider provider in allowedProviders)
                {
                    AddProgressIndication("Using " + provider.ToString());

                    OzAuthenticationRequestHttp request = new OzAuthenticationRequestHttp();

                    request.Username = username;
                    request.Password = password;
                    request.Details = details;
                    request.Domain = domain;
                    request.RememberDeviceToken = rememberDeviceToken;
                    request.StateObject = r.Session;
                    request.Request = r;
                    request.ResultHandler = AuthProvider_OnAuthenticationResult;

                    lastRequestList.Add(request);

                    provider.Authenticate(request);
                }
            }
        }

        private void AuthProvider_OnAuthenticationResult(object sender, OzAuthenticationResult Result)
        {
            // Pending results are ignored. Two-factor results are handled without touching the
            // counter, so that provider stays counted until its final answer.
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                if (Result.Status == OzAuthenticationStatus.Pending)
                    return;

                OzHttpSession session = Result.Request.StateObject as OzHttpSession;

                if (session == null)
                    return;

                if (HandleTwoFactorResult(Result, session))
                    return;

                // Example with three providers: the first fails and leaves 2, with no message. The
                // second succeeds, sets the flag and reports success. The third leaves 0 but
                // returns at the flag check. If all three fail, the third result reaches 0 and its
                // error is the one reported.
                int authProviderCount = (int)session.GetSessionData(SessionVar_AuthProviderCount, null);
                authProviderCount--;

                if (authProviderCount >= 0)
                    session.AddOrUpdateSessionData(SessionVar_AuthProviderCount, authProviderCount);

                if (CyneTraStrings.StringToBoolTrueFalse(session.GetPersistentSessionData(SessionVar_AlreadyLoggedOn, "false")))
                    return;

                if (Result.Status == OzAuthenticationStatus.UserSuccessfullyLoggedIn)
                {
                    session.AddOrUpdatePersistentSessionData(SessionVar_AlreadyLoggedOn, "true");
                    sendNotificationAboutSuccessLogin(Result, session);
                    return;
                }

                if (authProviderCount == 0)
                    sendNotificationAboutFailedLogin(Result, session);
            }
        }

        private bool HandleTwoFactorResult(OzAuthenticationResult authResult, OzHttpSession session)
        {
            // Every two-factor status returns true here, including ones not tested below, so none
            // of them reaches the counter.
            if (!authResult.Status.IsTwoFactor())
                return false;

            if (authResult.Status == OzAuthenticationStatus.TwoFactorRequired)
            {
                // The form is switched in without a request and then handed the providers that can
                // complete the second factor.
                var providers = authResult.Provider.GetValidTwoFactorProviders(authResult.Request);
                var types = providers.Select(p => p.ProviderType);

                AddProgressIndication("2FA required. Providers: " + string.Join(", ", types));

                displayLoginForm();
                _loginForm?.TwoFactorRequired(authResult, session, providers);
                return true;
            }

            if (authResult.Status == OzAuthenticationStatus.TwoFactorChallengeGenerated)
            {
                AddProgressIndication($"2FA required. Challenge generated: {authResult.TwoFactorChallange.ProviderType}");
                return true;
            }

            if(authResult.Status == OzAuthenticationStatus.TwoFactorFailed)
            {
                AddProgressIndication("2FA failed. " + authResult.ErrorMessage);
                return true;
            }

            return true;
        }

        private void sendNotificationAboutFailedLogin(OzAuthenticationResult Result, OzHttpSession session)
        {
            // This clears the Domain and LastKnownUsername that tryLogin set, and logs the user
            // name and remote network ID.
            if (_loginForm != null)
                _loginForm.LoginFailed(Result, session);

            session.Domain = null;
            session.LastKnownUsername = null;

            OzLogger.Log(OzFeatureAuthentication.Instance.LogSource, LogLevel.Info,
                    $"Unsuccessful GUI login. User '{Result.Request.Username}'. " +
                    $"From: {session.RemoteNetworkId}" +
                    ". Error: " + Result.ErrorMessage +
                    " Provider: " + Result.Provider.ToString());

            AddProgressIndication("Login failed. " + Result.ErrorMessage);
        }

        private void sendNotificationAboutSuccessLogin(OzAuthenticationResult result, OzHttpSession session)
        {
            // The user is saved before CallOnSuccessFulLogin runs, so event handlers already see
            // the updated saved-user list and UserID.
            if (_loginForm != null)
                _loginForm.LoginSuccess(result, session);

            session.ExecutesClear();
            registerUserInSavedUserList(result.Request.Username + "@" + result.Request.Domain, result.Request.Password, result.Request.Details, session);

            SaveRememberDeviceTokenInBrowser(result, session);

            CallOnSuccessFulLogin(result, session);
        }

        private void registerUserInSavedUserList(string username, string password, string details, OzHttpSession session)
        {
            if(username.IndexOf("[at]") > 0)
            {
                int index = username.IndexOf("@");

                username = username.Substring(0, index);

                username = username.Replace("[at]", "@");
            }

            // A known user keeps its slot and only gets its password and details overwritten. A
            // new user is appended at count + 1.
            int userIndex = findStoredUserIndex(session, username);

            if (userIndex == -1)
            {
                userIndex = GetStoredUserCount(session);
                userIndex++;
                session.AddOrUpdatePersistentSessionData(SessionVar_StoreUserCount, userIndex.ToString());

                string varName = SessionVar_StoreUser + userIndex.ToString();
                session.AddOrUpdatePersistentSessionData(varName, username);
            }

            string encryptedPassword = OzFeatureEncryption.Encrypt(password);

            // If encryption yields nothing, the user entry and count already written stay without
            // a password. handleUserSelectRequest then returns false for that user.
            if (string.IsNullOrEmpty(encryptedPassword))
                return;

            string varNamePass = SessionVar_StorePassword + userIndex.ToString();

            session.AddOrUpdatePersistentSessionData(varNamePass, encryptedPassword);

            string varNameDetails = SessionVar_StoreDetails + userIndex.ToString();
            session.AddOrUpdatePersistentSessionData(varNameDetails, details);
        }

        private void SaveRememberDeviceTokenInBrowser(OzAuthenticationResult authResult, OzHttpSession session)
        {
            // The token is only present when the provider put it into Tags. It is scheduled on the
            // session rather than written directly.
            if (authResult.Tags == null)
                return;

            string token;
            if (!authResult.Tags.TryGetValue("2FA_RememberDeviceToken", out token))
                return;

            session.ScheduleSaveRememberDeviceTokenInBrowser(token);
        }


        public const string HttpGetParamter_UserSelect = "userselect";
        public const string HttpGetParamter_UserForget = "userforget";

        private bool handleUserSelectRequest(OzHttpRequestParams r)
        {
            string userselect;

            // Any missing piece returns false, so IndexB goes on to normal display.
            if (!r.RequestParamList.TryGetValue(HttpGetParamter_UserSelect, out userselect))
                return false;

            userselect = CyneTraStrings.UrlDecode(userselect);

            int userIndex = findStoredUserIndex(r.Session, userselect);

            if (userIndex == -1)
                return false;

            string userVarName = SessionVar_StoreUser + userIndex.ToString();
            string username;

            if (!r.Session.TryGetPersistentSessionData(userVarName, out username))
                return false;

            string passVarName = SessionVar_StorePassword + userIndex.ToString();
            string encryptedPassword;

            if (!r.Session.TryGetPersistentSessionData(passVarName, out encryptedPassword))
                return false;

            string decryptedPassword = OzFeatureEncryption.Decrypt(encryptedPassword);

            // A stored password that no longer decrypts removes the whole entry, which shifts the
            // later slots down.
            if (string.IsNullOrEmpty(decryptedPassword))
            {
                ForgetSavedUser(r.Session, userIndex);
                return false;
            }

            string detailsVarName = SessionVar_StoreDetails + userIndex.ToString();
            string details;

            // Details are optional and may stay null.
            r.Session.TryGetPersistentSessionData(detailsVarName, out details);

            clearPreviousLoginRequests(r.Session);
            // The decrypted password is sent to the browser before login starts.
            r.Session.SavePasswordToBrowser(r.Context, decryptedPassword);

            loginSelectedUser(username, decryptedPassword, details, r);
            return true;
        }

        private void loginSelectedUser(string usernameAtDomain, string password, string details, OzHttpRequestParams r)
        {
            string username;
            string domain;
            // Stored ids have the "user@domain" form written by registerUserInSavedUserList.
            CyneTraStrings.GetUsernameAndDomain(usernameAtDomain, out username, out domain);

            tryLogin(username, domain, password, details, r);
        }

        private void handleUserForgetRequest(OzHttpRequestParams r)
        {
            string userforget;

            if (!r.RequestParamList.TryGetValue(HttpGetParamter_UserForget, out userforget))
                return;

            // Unknown ids are ignored by ForgetStoredUser.
            ForgetStoredUser(userforget, r.Session);
        }

        public void ForgetStoredUser(string userid, OzHttpSession session)
        {
            int userIndex = findStoredUserIndex(session, userid);

            if (userIndex == -1)
                return;

            ForgetSavedUser(session, userIndex);
        }

        public static void ForgetStoredUsers(string userid, OzHttpSession session)
        {
            // This scans every persistent key starting with "StoredUser_" for one whose value
            // equals userid. The postfix is the remainder cut after its first underscore:
            // "StoredUser_A_2" gives remainder "A_2" and postfix "A_". If several keys match, the
            // last one wins.
            string postfix = null;
            // Get the storeuser id for current userid
            foreach (KeyValuePair<string, string> kvp in session.GetPersistentSessionDataCopy())
            {                 
                if (kvp.Key.StartsWith(SessionVarPrefix_StoreUser))
                {
                    //Found the user
                    if(kvp.Value == userid)
                    {
                        postfix = kvp.Key.Replace(SessionVarPrefix_StoreUser, "");
                        int index = postfix.IndexOf("_");
                        if(index < 0)
                        {
                            postfix = null;
                        }
                        else
                        {
                            postfix = postfix.Substring(0, index + 1);
                        }
                    }
                }
            } 
            if(postfix == null)
            {
                return;
            }
            int userIndex = findStoredUserIndex(session, userid, postfix);

            if (userIndex == -1)
                return;

            ForgetSavedUser(session, userIndex, postfix);
        }

        private int findStoredUserIndex(OzHttpSession s, string userid)
        {
            // This uses the instance postfix, which already carries its trailing underscore.
            return findStoredUserIndex(s, userid, _sessionVarPostFix);
        }

        private static int findStoredUserIndex(OzHttpSession s, string userid, string postfix)
        {
            // This is a linear search over slots 1..count that returns the first exact match or
            // -1. Slots with no entry are skipped.
            int userIndex = -1;

            int userCount = GetStoredUserCount(s, postfix);

            for (int i = 1; i <= userCount; i++)
            {
                string varName = SessionVarPrefix_StoreUser + postfix + i.ToString();
                string value;

                if (!s.TryGetPersistentSessionData(varName, out value))
                    continue;

                if (value != userid)
                    continue;

                return i;
            }

            return userIndex;
        }

        private void ForgetSavedUser(OzHttpSession s, int x)
        {
            ForgetSavedUser(s, x, _sessionVarPostFix);
        }

        public static void ForgetSavedUser(OzHttpSession s, int x, string postfix)
        {
            // An index above the count is ignored.
            int userCount = GetStoredUserCount(s, postfix);

            if (x > userCount)
                return;

            // Each user, password and details entry above x moves down one slot, and the last slot is then
            // removed. Example: with count 3, forgetting 2 copies slot 3 into 2, deletes 3 and
            // stores count 2.
            for (int i = x; i < userCount; i++)
            {
                string varName = SessionVarPrefix_StoreUser + postfix + i.ToString();
                string varName1 = SessionVarPrefix_StoreUser + postfix + (i + 1).ToString();
                string value;

                if (s.TryGetPersistentSessionData(varName1, out value))
                    s.AddOrUpdatePersistentSessionData(varName, value);


                string varNamePass = SessionVarPrefix_StorePassword + postfix + i.ToString();
                string varNamePass1 = SessionVarPrefix_StorePassword + postfix + (i + 1).ToString();
                string valuePass;

                if (s.TryGetPersistentSessionData(varNamePass1, out valuePass))
                    s.AddOrUpdatePersistentSessionData(varNamePass, valuePass);

                string varNameDetails = SessionVarPrefix_StoreDetails + postfix + i.ToString();
                string varNameDetails1 = SessionVarPrefix_StoreDetails + postfix + (i + 1).ToString();
                string valueDetails;

                // If the next slot has no details, this slot's details are deleted so they do not
                // stay attached to the user moved in.
                if (s.TryGetPersistentSessionData(varNameDetails1, out valueDetails))
                    s.AddOrUpdatePersistentSessionData(varNameDetails, valueDetails);
                else
                    s.DeletePersistentSessionData(varNameDetails);
            }

            string varNameLast = SessionVarPrefix_StoreUser + postfix + userCount.ToString();
            s.DeletePersistentSessionData(varNameLast);

            string varNameLastPass = SessionVarPrefix_StorePassword + postfix + userCount.ToString();
            s.DeletePersistentSessionData(varNameLastPass);

            string varNameLastDetails = SessionVarPrefix_StoreDetails + postfix + userCount.ToString();
            s.DeletePersistentSessionData(varNameLastDetails);

            userCount--;

            // The count is stored as its old value minus one.
            s.AddOrUpdatePersistentSessionData(SessionVarPrefix_StoreUserCount + postfix, userCount.ToString());
        }

        private bool handleLogoutRequest(OzHttpRequestParams r)
        {
            string a = null;
            string logout_val;

            // If a Logout parameter is present, "a" is never read, so only Logout decides.
            // Otherwise a=exit, in any case, triggers logout.
            if (!r.RequestParamList.TryGetValue("Logout", out logout_val) && !r.RequestParamList.TryGetValue("a", out a))
                return false;

            if (logout_val != "true" && (a == null || a.ToLower() != "exit"))
                return false;

            // While the admin account still has its default password, logout redirects to the
            // password help page instead.
            if (r.Session.UserID == "admin@localhost")
            {
                OzUserAdmin uadmin = OzConnectionManager.Instance.FindConnectionByName("admin@localhost") as OzUserAdmin;
                if (uadmin.IsDefaultPasswordSet())
                {
                    r.Context.Response.StatusCode = 302;
                    r.Context.Response.AddHeader("Location", "/Help/?a=Password" + CyneTraStrings.NoCacheRandomString());
                    r.Context.Response.Close();
                    return true;
                }
            }
            
            // The saved-user entries are copied out first and written back after the persistent
            // session is deleted, so saved users survive logout. The session is re-added under a
            // new ID, and the cookie is refreshed to match.
            Dictionary<string, string> survivalKeys = loadSurvivalSessionData(r.Session);

            OzHttpSessionManager.Instance.Remove(r.Session);
            CallOnLogout(r);
            r.Session.Reset();
            r.Session.DeletePersistentSession();
            r.Session.CreateNewID();
            OzHttpSessionManager.Instance.Add(r.Session);

            saveSurvivalSessionData(r.Session, survivalKeys);
            OzHttpSessionManager.Instance.RefreshSessionCookie(r.Context, r.Session.SessionId);

            r.Context.Response.StatusCode = 302;
            // The redirect goes to the login page with a no-cache string appended.
            r.Context.Response.AddHeader("Location", "/?a=Login" + CyneTraStrings.NoCacheRandomString());
            r.Context.Response.Close();
            return true;
        }

        private Dictionary<string, string> loadSurvivalSessionData(OzHttpSession session)
        {
            // Only the count and the indexed entries under this instance's postfix are collected.
            Dictionary<string, string> dict = new Dictionary<string, string>();

            int savedUserCount = GetStoredUserCount(session);

            dict.Add(SessionVar_StoreUserCount, savedUserCount.ToString());

            for (int i = 1; i < savedUserCount + 1; i++)
            {
                string userVarName = SessionVar_StoreUser + i.ToString();

                string value;
                if (session.TryGetPersistentSessionData(userVarName, out value))
                    dict.Add(userVarName, value);

                string passVarName = SessionVar_StorePassword + i.ToString();
                string passValue;

                if (session.TryGetPersistentSessionData(passVarName, out passValue))
                    dict.Add(passVarName, passValue);

                string detailsVarName = SessionVar_StoreDetails + i.ToString();
                string details;
                if (session.TryGetPersistentSessionData(detailsVarName, out details))
                    dict.Add(detailsVarName, details);
            }

            return dict;
        }

        public int GetStoredUserCount(OzHttpSession session)
        {
            return GetStoredUserCount(session, _sessionVarPostFix);
        }

        public static int GetStoredUserCount(OzHttpSession session, string postfix)
        {
            // A missing or non-numeric count gives 0. For example, "abc" fails TryParse, numStr
            // stays "0", and 0 is returned.
            string numStr = "0";

            string varValue;
            int retInt;
            if (session.TryGetPersistentSessionData(SessionVarPrefix_StoreUserCount + postfix, out varValue))
            {
                if (int.TryParse(varValue, out retInt))
                    numStr = varValue;
            }

            int.TryParse(numStr, out retInt);

            return retInt;
        }

        public string GetStoredPassword(OzHttpSession session, int x)
        {
            // This returns the encrypted value, or an empty string when the slot has none.
            string varName = SessionVar_StorePassword + x.ToString();

            string varValue;

            if (!session.TryGetPersistentSessionData(varName, out varValue))
                return string.Empty;

            return varValue;
        }

        string GetStoredPasswordDecrypted(OzHttpSession session, int x)
        {
            // An empty stored value maps to null without calling Decrypt.
            string varValue = GetStoredPassword(session, x);
            
            if (string.IsNullOrEmpty(varValue))
                return null;

            return OzFeatureEncryption.Decrypt(varValue);
        }

        string GetStoredUser(OzHttpSession session, int x)
        {
            // This returns an empty string when the slot has no user.
            string varName = SessionVar_StoreUser + x.ToString();

            string varValue;

            if (!session.TryGetPersistentSessionData(varName, out varValue))
                return string.Empty;

            return varValue;
        }
        
        private void saveSurvivalSessionData(OzHttpSession session, Dictionary<string, string> data)
        {
            // Each entry is written back under the same key it was read from.
            foreach (KeyValuePair<string, string> keyvaluepair in data)
            {
                session.AddOrUpdatePersistentSessionData(keyvaluepair.Key, keyvaluepair.Value);
            }
        }

        /// <summary>
        /// This flag guards against attaching the progress handler twice.
        /// </summary>
        bool subscribedForProgressIndicationEvents;
        /// <summary>
        /// One progress list is shared by the login form, as its StatusIndication, and by the
        /// saved-user list, so messages appear whichever is shown.
        /// </summary>
        private OzGPC_List _loginProgress;
        /// <summary>
        /// This type is instantiated by Activator, so it must derive from OzGPC_LoginForm_Base and
        /// have a public parameterless constructor.
        /// </summary>
        private Type _loginFormType;
        private OzGPC_LoginForm_Base _loginForm;

        private void subscribeProgressIndicationEvents()
        {
            if (subscribedForProgressIndicationEvents)
                return;

            subscribedForProgressIndicationEvents = true;
            List<OzAuthenticationProvider> allProviders = OzAuthenticationProviderManager.Instance.Select().Query();
            // This always uses the global allowed list, not the instance's
            // AllowedAuthenticationProviders.
            List<Type> allowedAuthenticationProviders = OzFeatureAuthentication.AllowedAuthenticationProviders;
            
            // only listen to allowed providers (all or special allowed providers)
            foreach (OzAuthenticationProvider provider in allProviders)
            {
                if (!allowedAuthenticationProviders.Contains(provider.GetType()))
                    continue;

                provider.OnLoginProgress += AuthProvider_OnLoginProgress;
            }
        }

        private void unsubscribeProgressIndicationEvents()
        {
            // The handler is removed from every provider, not only from allowed ones.
            subscribedForProgressIndicationEvents = false;
            foreach (OzAuthenticationProvider provider in OzAuthenticationProviderManager.Instance.Select().Query())
            {
                provider.OnLoginProgress -= AuthProvider_OnLoginProgress;
            }
        }

        private void AuthProvider_OnLoginProgress(object sender, OzEventArgs<OzAuthenticationRequest, string> e)
        {
            // Messages not tied to a request, messages arriving before any attempt, and messages
            // from the current attempt are shown. Messages from older requests are dropped.
            if (e.Item1 == null || lastRequestList == null || lastRequestList.Contains(e.Item1))
                AddProgressIndication(e.Item2);
        }

        private void createLoginProgress()
        {
            // This runs in the constructor, so the clear and add methods always have a list to
            // work on.
            _loginProgress = new OzGPC_LoginProgress();
            _loginProgress.ItemDistance = "0";
            _loginProgress.CSS.Box.MaxWidth = "360px";
            _loginProgress.CSSUpdate();
        }

        private void clearProgressIndication()
        {
            _loginProgress.Clear(false);
            _loginProgress.Refresh();
        }

        public void AddProgressIndication(string info)
        {
            // Each message becomes a 9px, left-aligned label, and the list is refreshed after
            // every addition.
            OzGPC_Label label = new OzGPC_Label(info);
            label.CSS.Text.FontSize = "9px";
            label.CSS.Text.TextAlign = TextAlign.Left;
            label.CSSUpdate();

            _loginProgress.Add(label);
            _loginProgress.Refresh();
        }

        public Page_Login(string sessionVarPostFix, Type loginFormType = null, bool isSavedUserListDisabled = false, OzSubmitMode submitMode = OzSubmitMode.Page)
        {
            SubmitMode = submitMode;

            _isSavedUserListDisabled = isSavedUserListDisabled;

            _loginFormType = loginFormType;

            // Without a given type, the two-factor login form is used.
            if (_loginFormType == null)
                _loginFormType = typeof(OzGPC_LoginWithTwoFactor);

            createLoginProgress();

            SocketLinkEnabled = true;

            // The trailing underscore keeps the index apart from the postfix in keys like
            // "StoredUser_A_1".
            _sessionVarPostFix = sessionVarPostFix + "_";
        }

        private OzGPC createLoginForm(OzHttpRequestParams r = null)
        {
            // The existing form is reused. Owner is set in displayLoginForm, not here.
            if (_loginForm != null)
                return _loginForm;

            // The form is wired to the login handler and given the shared progress list and the
            // submit mode.
            OzGPC_LoginForm_Base newForm = Activator.CreateInstance(_loginFormType) as OzGPC_LoginForm_Base;
            _loginForm = newForm;

            _loginForm.OnLoginRequested += LoginComp_OnLoginRequested;
            _loginForm.StatusIndication = _loginProgress;
            _loginForm.SubmitMode = SubmitMode;

            return _loginForm;
        }
        private OzGPC_SavedUsers _loginSavedUsers;

        private OzGPC_SavedUsers createSavedUserList(OzHttpRequestParams r)
        {
            if (_loginSavedUsers != null)
                return _loginSavedUsers;

            // The list gets the shared progress list and the same underscored postfix used for the
            // stored keys.
            _loginSavedUsers = new OzGPC_SavedUsers(_loginProgress, _sessionVarPostFix);
            return _loginSavedUsers;
        }
    }
}
