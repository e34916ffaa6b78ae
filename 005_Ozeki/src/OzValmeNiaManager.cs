/*
 * Keeps the persistent collection of Valmenia accounts, and the session handling around them,
 * behind a lazily created singleton. Accounts are looked up by email, either directly or through
 * the "ValmeNiaID" value stored in an HTTP session. LoginSynchronized reuses a stored account or
 * builds a temporary one, then sets the given password before calling
 * OzValmeNia.LoginSynchronized. CallOnGuiLogin and CallOnGuiLogout write or clear the session keys
 * and raise the matching events; handler exceptions are only logged.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzValmeNiaManager : OzItemManager<OzValmeNia>
    {
        /// <summary>
        /// Checks if an account with the given email address exists locally.
        /// </summary>
        /// <param name="accountEmail">The account e-mail address to check.</param>
        /// <returns>True if such an account exists, false otherwise.</returns>
        public bool AccountExistLocally(string accountEmail)
        {
            return Select().Where(x => x.Email == accountEmail).First() != null;
        }

        /// <summary>
        /// Checks if an account exists in the account management server.
        /// This check doesn't need a password.
        /// </summary>
        /// <param name="accountEmail">The account email address to check.</param>
        /// <param name="errorMessage">An error message is this function returns false (or if it's unsure if the account exists).</param>
        /// <returns>True if the account exists, false if it doesn't.</returns>
        public bool AccountExistsRemotely(string accountEmail, out string errorMessage)
        {
            // Only the two definite answers set a message here. For any other server result the
            // method returns false and leaves the web client's own error message in place.
            AccountExistResult serverResult = OzValmeNia_WebClient.Instance.AccountExists(accountEmail, out errorMessage);

            if (serverResult == AccountExistResult.AccountExists)
            {
                errorMessage = "";
                return true;
            }

            if (serverResult == AccountExistResult.AccountDoesNotExist)
            {
                errorMessage = "Account does not exist";
                return false;
            }

            return false;
        }

        /// <summary>
        /// Finds an account locally.
        /// </summary>
        /// <param name="accountEmail">Account email to look for</param>
        /// <returns>The account or null if nothing was found.</returns>
        public OzValmeNia FindAccount(string accountEmail)
        {
            // A null or empty email returns null without querying the store.
            if (string.IsNullOrEmpty(accountEmail))
            {
                return null;
            }

            // If several accounts share the email, the first one in the query result is returned.
            List<OzValmeNia> l_accounts = Select().Where(x => x.Email == accountEmail).Query();
            if (l_accounts.Count > 0)
            {
                return l_accounts[0];
            }

            return null;
        }

        /// <summary>
        /// Attempts to login an account to the myOzeki account manager service.
        /// If the account was not previously registered, then a local memory
        /// object is created for logging in.
        /// </summary>
        /// <param name="email">The account email to be logged in.</param>
        /// <param name="password">The account password.</param>
        /// <param name="account">The account, or the created temporary account object.</param>
        /// <param name="errorMessage">Error message if it failed.</param>
        /// <returns>True if login was successful, false otherwise.</returns>
        public bool LoginSynchronized(string email, string password, out OzValmeNia account, out string errorMessage)
        {
            //Find account
            account = FindAccount(email);

            //If not found use a temporary account for login
            if (account == null)
            {
                // The temporary account is returned only through the out parameter. Nothing here
                // adds it to the stored collection.
                account = new OzValmeNia();
                account.Email = email;
            }

            //Use password
            //Must always specify password, because account could exist with an old password
            //and we need the new one
            account.Password = password;

            //Do login
            return account.LoginSynchronized(out errorMessage);
        }

        /// <summary>
        /// Finds an account by looking in the active session.
        /// </summary>
        /// <param name="session">The session object.</param>
        /// <returns>The account object.</returns>
        public OzValmeNia FindAccount(OzHttpSession session)
        {
            // This session key holds the account email written by CallOnGuiLogin. A missing or
            // empty value means nobody is logged in on this session.
            string l_accountEmail = session.GetPersistentSessionData("ValmeNiaID", "");
            if (string.IsNullOrEmpty(l_accountEmail))
            {
                return null;
            }

            OzValmeNia l_account = FindAccount(l_accountEmail);
            if (l_account != null)
            {
                return l_account;
            }

            // The email is in the session but no stored account matches it. The value is read
            // again, and a second lookup is allowed at most once per day.
            session.TryGetPersistentSessionData("ValmeNiaID", out string l_accountEmailTry);

            if (string.IsNullOrEmpty(l_accountEmailTry))
            {
                return null;
            }

            //Check time since registration and don't re-try very often
            session.TryGetPersistentSessionData("ValmeNiaRegDate", out string l_regDateStr);
            DateTime l_regTime;

            // Example: a stored date of 09:00 and a current time of 15:00 on the same day give
            // 0.25 days. That is under 1, so null is returned without looking again. After a full
            // day, the timestamp is refreshed and the lookup is repeated. A missing or unparseable
            // date skips this check.
            if (!string.IsNullOrEmpty(l_regDateStr) && DateTime.TryParse(l_regDateStr, out l_regTime))
            {
                double l_daysPassed = (OzDateTime.Now - l_regTime).TotalDays;

                //Only 1 retry per day
                if (l_daysPassed < 1)
                {
                    return null;
                }
            }


            //Refresh timestamp
            session.AddOrUpdatePersistentSessionData("ValmeNiaRegDate", OzDateTime.Now.ToString());

            //Try again to get account
            return FindAccount(l_accountEmailTry);
        }

        //Event called when someone logs in from the GUI
        public event EventHandler<OzEventArgs<OzValmeNia, OzHttpSession>> OnGuiLogin;

        public void CallOnGuiLogin(OzValmeNia account, OzHttpSession session)
        {
            // The email becomes the session's account key and any stored password value is
            // blanked. The timestamp starts the retry window used by FindAccount(OzHttpSession).
            session.AddOrUpdatePersistentSessionData("ValmeNiaID", account.Email);
            session.AddOrUpdatePersistentSessionData("ValmeNiaPassword", "");
            session.AddOrUpdatePersistentSessionData("ValmeNiaRegDate", OzDateTime.Now.ToString());

            try
            {
                OnGuiLogin?.Raise(this, new OzEventArgs<OzValmeNia, OzHttpSession>(account, session));
            }
            catch (Exception l_exception)
            {
                OzLogger.Log(M.LogSource, LogLevel.ERROR, "Error processing OnGuiLogin event. " + l_exception.Message);
            }
        }

        //Event called when someone logs out from the GUI
        public event EventHandler<OzEventArgs<OzValmeNia, OzHttpSession>> OnGuiLogout;

        /// <summary>
        /// Logs out from GUI
        /// </summary>
        /// <param name="session"></param>
        public void CallOnGuiLogout(OzHttpSession session)
        {
            // When no account can be resolved, including the once-per-day case above, the session
            // keys are left unchanged and no event fires.
            OzValmeNia l_account = FindAccount(session);
            if (l_account == null)
            {
                return;
            }

            CallOnGuiLogout(l_account, session);
        }

        public void CallOnGuiLogout(OzValmeNia account, OzHttpSession session)
        {
            // Only the account and password keys are cleared; ValmeNiaRegDate stays.
            // account.Logout clears the account's logged-in flag before OnGuiLogout is raised
            // here.
            session.AddOrUpdatePersistentSessionData("ValmeNiaID", "");
            session.AddOrUpdatePersistentSessionData("ValmeNiaPassword", "");
            account.Logout();

            try
            {
                OnGuiLogout?.Raise(this, new OzEventArgs<OzValmeNia, OzHttpSession>(account, session));
            }
            catch (Exception l_exception)
            {
                OzLogger.Log(M.LogSource, LogLevel.ERROR, "Error processing OnGuiLogout event. " + l_exception.Message);
            }
        }

        #region Singleton

        /// <summary>
        /// Reading Instance creates the manager on first use through CreateInstance.
        /// </summary>
        public static OzValmeNiaManager Instance
        {
            get
            {
                CreateInstance();
                return _instance;
            }
        }

        private static readonly Object sync = new Object();
        private static OzValmeNiaManager _instance = null;
        /// <summary>
        /// Double-checked locking, so concurrent first calls construct only one manager.
        /// </summary>
        public static void CreateInstance()
        {
            if (_instance != null)
            {
                return;
            }

            lock (sync)
            {
                if (_instance == null)
                {
                    _instance = new OzValmeNiaManager();
                }
            }
        }

        private OzValmeNiaManager()
        {
            // The security key comes from ZaltaVel.PasswordFromHardwareID and is set before
            // MakePersistent. The manager then registers itself as the default item manager for
            // OzValmeNia.
            SetSecurityKey(ZaltaVel.PasswordFromHardwareID);

            MakePersistent("AppData", "AppStore", "Accounts", "Acc_");

            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzValmeNia), this, true);
        }
        #endregion Singleton

    }
}
