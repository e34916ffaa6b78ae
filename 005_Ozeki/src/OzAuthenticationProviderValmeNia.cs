/*
 * Authenticates users against Valmenia accounts for the authentication framework, and is reached
 * through a lazily created singleton. DoAuthenticate turns the request's username into an email
 * address and passes it with the password to LoginAccount. LoginAccount delegates to
 * OzValmeNiaManager.LoginSynchronized. Every outcome is reported through
 * CallOnAuthenticationResult before it is returned. The request's StateObject may be an
 * OzHttpSession, which is used for the embedded-browser check and as a fallback domain, or an
 * OzStateObjectValmeNia, which receives the logged-in account.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Valmenia holders")]
    [OzA_Description("Users are authenticated using their Valmenia.")]
    [DataContract(Name = "OzAuthenticationProviderValmeNia", Namespace = "Ozeki")]
    public class OzAuthenticationProviderValmeNia : OzAuthenticationProvider
    {
        private static OzAuthenticationProviderValmeNia _instance = null;

        /// <summary>
        /// Runs from the private constructor. The ContainsKey guard stops the shared Valmenia group
        /// from being added again when Groups already holds it.
        /// </summary>
        private void Init()
        {
            Name = "Valmenia holders";

            //Create default group
            OzUserGroup l_group = OzUserGroupManager.Instance.GroupValmeNia;
            if (!Groups.ContainsKey(l_group.ID))
            {
                Groups.Add(l_group);
            }
        }

        protected override OzAuthenticationResult DoAuthenticate(OzAuthenticationRequest request)
        {
            // StateObject is cast to two types. Either cast may yield null, and the code below
            // checks each one before using it.
            OzStateObjectValmeNia l_state = request.StateObject as OzStateObjectValmeNia;
            OzHttpSession l_httpSession = request.StateObject as OzHttpSession;

            OzAuthenticationResult l_result;

            if (l_httpSession != null)
            {
                // Requests from the embedded chat browser are refused before any network login is
                // tried. The refusal still goes through CallOnAuthenticationResult, like every
                // other outcome.
                if (l_httpSession.IsOurEmbeddedBrowser())
                {
                    l_result = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserLogonFailed, "Valmenia authentication is not allowed in the chat client");
                    CallOnAuthenticationResult(l_result);
                    return l_result;
                }
            }

            CyneTraStrings.GetUsernameAndDomain(request.Username, out string l_username_norm, out string l_customerdomain);

            if (string.IsNullOrEmpty(l_customerdomain) && l_httpSession != null)
            {
                l_customerdomain = l_httpSession.Domain;
            }

            string l_email = l_username_norm + "@" + l_customerdomain;

            //Search for customer. If found then can authenticate
            bool l_success = LoginAccount(l_email, request.Password, out OzValmeNia l_account, out string l_errorMessage);

            if (l_success)
            {
                //Found
                if (l_state != null)
                {
                    l_state.Account = l_account;
                }
                l_result = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserSuccessfullyLoggedIn);
                CallOnAuthenticationResult(l_result);
                return l_result;
            }

            //Not found or error - return reason
            l_result = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserLogonFailed, l_errorMessage);
            CallOnAuthenticationResult(l_result);
            return l_result;
        }

        public override string ToString()
        {
            return "Valmenia authentication";
        }

        /// <summary>
        /// Called to attempt logging in an account.
        /// Warning: Do not call this function from user interfaces, since attempting login in the user interface may cause deadlocks, due to blocking network access.
        /// Use OzValmeNiaManager.LoginSynchronized from a background job to synchronize two accounts.
        /// </summary>
        /// <param name="email">Account email</param>
        /// <param name="password">Account password</param>
        /// <param name="account">Resulting account, null if failed</param>
        /// <param name="errorMessage">If failed, this is the reason</param>
        /// <returns>True if login was successful, false otherwise</returns>
        public bool LoginAccount(string email, string password, out OzValmeNia account, out string errorMessage)
        {
            //Searching for account...
            if (OzValmeNiaManager.Instance.LoginSynchronized(email, password, out account, out errorMessage))
            {
                // Found
                errorMessage = "";
                // On success the error message is reset to empty and a debug line is written to
                // the account's own log source.
                OzLogger.Log(account.M.LogSource, LogLevel.DEBUG, "Successful login");
                return true;
            }

            // Not found or server error
            errorMessage = "Account not found.";
            // Any failure, whether the account is missing or the server call failed, overwrites
            // the manager's message with this fixed text.
            return false;
        }

        #region Singleton

        public static OzAuthenticationProviderValmeNia Instance
        {
            get
            {
                // Every read goes through CreateInstance, so the first read of Instance constructs
                // the provider.
                return CreateInstance();
            }
        }

        private static readonly Object sync = new Object();
        /// <summary>
        /// Double-checked locking. The unlocked check handles the common case cheaply, and the
        /// second check inside the lock stops two threads that both saw null from each constructing
        /// a provider.
        /// </summary>
        public static OzAuthenticationProviderValmeNia CreateInstance()
        {
            if (_instance != null)
            {
                return _instance;
            }

            lock (sync)
            {
                if (_instance != null)
                {
                    return _instance;
                }

                _instance = new OzAuthenticationProviderValmeNia();
                return _instance;
            }
        }

        /// <summary>
        /// Private, so instances come only from CreateInstance. Init runs after the base
        /// constructor has finished.
        /// </summary>
        private OzAuthenticationProviderValmeNia()
            : base()
        {
            Init();
        }

        private void setupLogging()
        {
            M.LogSource = OzFeatureValmeNia.Instance.LogSource;
        }

        //Destructor
        protected override void SafeDispose()
        {
            base.SafeDispose();
        }

        #endregion Singleton
    }

    //State obejct
    internal class OzStateObjectValmeNia
    {
        /// <summary>
        /// Set by DoAuthenticate after a successful login, so the caller that supplied this state
        /// object can read the account.
        /// </summary>
        public OzValmeNia Account = null;
        public OzHttpSession Session = null;
    }
}
