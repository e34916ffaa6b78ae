/*
 * Wraps the remote account API. Each public method builds a dictionary of form fields, posts it
 * with OzJsonApiClient.HttpJSONRequest to the configured Url plus an api query, and turns the JSON
 * reply into a bool or AccountExistResult together with an error message that is also logged on
 * failure. Most calls send a userid field produced by CyneTraStrings.md5 from the e-mail; the
 * existence and password-reset checks send the plain e-mail instead. Only AccountLogin changes
 * local state: after a successful reply it registers the account with OzValmeNiaManager and copies
 * changed details onto it. One lazily created instance is reached through Instance.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzValmeNia_WebClient
    {
        /// <summary>
        /// Lock object guarding the creation of _instance in CreateInstance.
        /// </summary>
        private static readonly object sync = new object();
        private static OzValmeNia_WebClient _instance;

        /// <summary>
        /// This method attempts to download the account's security questions.
        /// </summary>
        public bool AccountDownloadSecurityQuestions(string accountEmail, out OzSecurityQuestions secq, out string errorMessage)
        {
            // Every call shares the configured base Url and differs in the api query value and the
            // action field; the download, update and new-password actions all go to the
            // securityquestions endpoint.
            var url = OzFeatureValmeNia.Instance.Config.Url + "?api=api.account.securityquestions";

            var postData = new Dictionary<string, string>();
            postData.Add("action", "api.account.securityquestions.download");
            // Only the userid derived from the e-mail is sent, with no password, to fetch the
            // questions.
            postData.Add("userid", CyneTraStrings.md5(accountEmail));

            Dictionary<string, string> resp;
            string respBody;
            // On transport failure the message from HttpJSONRequest is prefixed with the e-mail
            // and logged, and secq is set to null because every out parameter must be assigned.
            if (!OzJsonApiClient.HttpJSONRequest(url, postData, out resp, out respBody, out errorMessage))
            {
                secq = null;
                errorMessage = "Secuirty question download error " + accountEmail + ". " + errorMessage;
                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, LogLevel.Error, errorMessage);
                return false;
            }


            // Only status OK produces questions; the reply supplies no answers, so Answer1 and
            // Answer2 are never set here.
            if (resp["status"] == "OK")
            {
                errorMessage = "";
                secq = new OzSecurityQuestions();
                secq.Question1 = resp["question1"];
                secq.Question2 = resp["question2"];

                return true;
            }
            else
            {
                secq = null;
                errorMessage = "Could not download security questions. The server says '" + resp["errormessage"] + "'.";
                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, LogLevel.Error, errorMessage);
                return false;
            }
        }


        /// <summary>
        /// Sends both questions and both answers together with the account's current e-mail and
        /// password in one update request.
        /// </summary>
        public bool AccountSetSecurityQuestions(OzValmeNia account, OzSecurityQuestions secq, out string errorMessage)
        {
            var url = OzFeatureValmeNia.Instance.Config.Url + "?api=api.account.securityquestions";

            var postData = new Dictionary<string, string>();
            postData.Add("action", "api.account.securityquestions.update");
            postData.Add("userid", CyneTraStrings.md5(account.Email));
            postData.Add("email", account.Email);
            postData.Add("password", account.Password);
            postData.Add("question1", secq.Question1);
            postData.Add("answer1", secq.Answer1);
            postData.Add("question2", secq.Question2);
            postData.Add("answer2", secq.Answer2);

            Dictionary<string, string> resp;
            string respBody;
            // Unlike the other calls, the transport error message is logged and returned as it is,
            // with no added prefix.
            if (!OzJsonApiClient.HttpJSONRequest(url, postData, out resp, out respBody, out errorMessage))
            {
                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, LogLevel.Error, errorMessage);
                return false;
            }

            if (resp["status"] == "OK")
            {
                errorMessage = "";
                return true;
            }
            else
            {
                errorMessage = "Server response: '" + resp["errormessage"] + "'.";
                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, LogLevel.Error, errorMessage);
                return false;
            }
        }


        /// <summary>
        /// Registers the account on the server only; adding it to OzValmeNiaManager happens in
        /// AccountLogin, not here.
        /// </summary>
        public bool AccountCreate(OzValmeNia accountToCreate, out string errorMessage)
        {
            var url = OzFeatureValmeNia.Instance.Config.Url + "?api=api.account.create";

            var postData = new Dictionary<string, string>();
            postData.Add("action", "api.account.create");
            postData.Add("userid", CyneTraStrings.md5(accountToCreate.Email));
            postData.Add("email", accountToCreate.Email);
            postData.Add("password", accountToCreate.Password);
            postData.Add("fullname", accountToCreate.Name);
            postData.Add("mobile", accountToCreate.PhoneNumber);
            Dictionary<string, string> resp;
            string respBody;
            if (!OzJsonApiClient.HttpJSONRequest(url, postData, out resp, out respBody, out errorMessage))
            {
                errorMessage = "Account creation error " + accountToCreate.Email + ". " + errorMessage;
                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, LogLevel.Error, errorMessage);
                return false;
            }


            if (resp["status"] == "OK")
            {
                errorMessage = "";
                return true;
            }
            else
            {
                errorMessage = "Could not create account. The server says '" + resp["errormessage"] + "'.";
                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, LogLevel.Error, errorMessage);
                return false;
            }
        }


        /// <summary>
        /// Requests a password reset for the specified account and reports whether the account exists.
        /// Errormessage is only set if there was a problem doing the server.
        /// </summary>
        public AccountExistResult AccountPasswordReset(string email, string authcodeprefix, out string errorMessage)
        {
            // The authcodeprefix is passed to the server unchanged, and the reply is read exactly
            // as in AccountExists: found and notfound leave errorMessage empty, anything else is
            // logged as UnknownError.
            string url = OzFeatureValmeNia.Instance.Config.Url + "?api=api.account.passwordreset";

            var postData = new Dictionary<string, string>();
            postData.Add("action", "api.account.passwordreset");
            postData.Add("email", email);
            postData.Add("authcodeprefix", authcodeprefix);

            Dictionary<string, string> resp;
            string respBody;
            if (!OzJsonApiClient.HttpJSONRequest(url, postData, out resp, out respBody, out errorMessage))
            {
                errorMessage = "Could not contact store server to verify account " + email + ". " + errorMessage;
                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, LogLevel.Error, errorMessage);
                return AccountExistResult.UnknownError;
            }

            // The accountstatus key is checked before it is read, so a reply without it becomes
            // UnknownError with the raw body in the message instead of throwing.
            if (!resp.ContainsKey("accountstatus"))
            {
                errorMessage = "Could not verify account. Accountstatus is not present in the response. The store server says '" + respBody + "'.";
                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, LogLevel.Error, errorMessage);
                return AccountExistResult.UnknownError;
            }
            else if (resp["accountstatus"] == "notfound")
            {
                errorMessage = "";
                return AccountExistResult.AccountDoesNotExist;
            }
            else if (resp["accountstatus"] == "found")
            {
                errorMessage = "";
                return AccountExistResult.AccountExists;
            }
            else
            {
                errorMessage = "Could not verify account. The store server says '" + respBody + "'.";
                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, LogLevel.Error, errorMessage);
                return AccountExistResult.UnknownError;
            }
        }


        /// <summary>
        /// Checks whether the specified account exists.
        /// Errormessage is only set if there was a problem doing the server.
        /// </summary>
        public AccountExistResult AccountExists(string email, out string errorMessage)
        {
            // found maps to AccountExists and notfound to AccountDoesNotExist; any other value,
            // such as an empty string, gives UnknownError and is logged with the raw reply body.
            string url = OzFeatureValmeNia.Instance.Config.Url + "?api=api.account.exists";

            var postData = new Dictionary<string, string>();
            postData.Add("action", "api.account.exists");
            postData.Add("email", email);

            Dictionary<string, string> resp;
            string respBody;
            if (!OzJsonApiClient.HttpJSONRequest(url, postData, out resp, out respBody, out errorMessage))
            {
                errorMessage = "Could not contact store server to verify account " + email + ". " + errorMessage;
                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, LogLevel.Error, errorMessage);
                return AccountExistResult.UnknownError;
            }

            if (!resp.ContainsKey("accountstatus"))
            {
                errorMessage = "Could not verify account. Accountstatus is not present in the response. The store server says '" + respBody + "'.";
                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, LogLevel.Error, errorMessage);
                return AccountExistResult.UnknownError;
            }
            else if (resp["accountstatus"] == "notfound")
            {
                errorMessage = "";
                return AccountExistResult.AccountDoesNotExist;
            }
            else if (resp["accountstatus"] == "found")
            {
                errorMessage = "";
                return AccountExistResult.AccountExists;
            }
            else
            {
                errorMessage = "Could not verify account. The store server says '" + respBody + "'.";
                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, LogLevel.Error, errorMessage);
                return AccountExistResult.UnknownError;
            }
        }


        /// <summary>
        /// Attempts to authenticate the account details, creates the account if it doesn't exist locally.
        /// </summary>
        public bool AccountLogin(OzValmeNia account, out string errorMessage)
        {
            string url = OzFeatureValmeNia.Instance.Config.Url + "?api=api.account.login";

            var postData = new Dictionary<string, string>();
            postData.Add("action", "api.account.login");
            postData.Add("userid", CyneTraStrings.md5(account.Email));
            postData.Add("password", account.Password);
            // Besides the credentials, the login reports station, hardware, device, OS, disk,
            // memory and CPU details, so each call queries OzFeatureMyComputer, OzFeatureLicensing
            // and the three information providers before anything is sent.
            postData.Add("stationid", OzFeatureMyComputer.StationID);
            postData.Add("hardwareid", OzFeatureLicensing.Instance.Hardware.ID);
            postData.Add("hardwareserial", OzFeatureMyComputer.HardwareID);
            postData.Add("devicename", OzFeatureMyComputer.Instance.HardwareDescription.DeviceName);
            postData.Add("os", OzFeatureMyComputer.Instance.HardwareDescription.OSVersion);
            postData.Add("hdd", OzHDDInformationProvider.GetDescription());
            postData.Add("ram", OzMemoryInformationProvider.GetDescription());
            postData.Add("cpu", OzCPUInformationProvider.GetCPUDescription());

            Dictionary<string, string> resp;
            string respBody;
            if (!OzJsonApiClient.HttpJSONRequest(url, postData, out resp, out respBody, out errorMessage))
            {
                account = null;
                errorMessage = "Account login error. " + errorMessage;
                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, LogLevel.Error, errorMessage);
                return false;
            }

            // A missing status counts as failure as well; the server's errormessage is used when
            // present, otherwise the whole reply body.
            if (!resp.ContainsKey("status") || resp["status"] != "OK")
            {
                string serverMessage;
                if (!resp.TryGetValue("errormessage", out serverMessage))
                    serverMessage = respBody;
                errorMessage = "Account login error. The server says '" + serverMessage + "'.";
                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, LogLevel.Error, errorMessage);
                return false;
            }

            // if the call to server is successful, it proceeds to find or create the account object.
            // deferring the account modification until after we get the server's response.
            findOrCreateValmeNia(account);

            // update account with details from the server, and save
            updateValmeNia(account, resp);

            OzLogger.Log(account.M.LogSource, LogLevel.Info, "Successful login");
            errorMessage = "";
            return true;
        }


        /// <summary>
        /// Adds the account to OzValmeNiaManager's list when no account with the same e-mail is
        /// registered. The lookup compares e-mails exactly, so a difference in case counts as a
        /// different account.
        /// </summary>
        private void findOrCreateValmeNia(OzValmeNia account)
        {
            // Find an account with this email address, if it doesn't exist, create one.
            // We need to add the account object owned by ValmeNiaManager instance.
            var found = OzValmeNiaManager.Instance.Select().Where(a => a.Email == account.Email).First();
            if (found != null)
            {
                return;
            }

            // The object passed to AccountLogin is added, and updateValmeNia then edits this same
            // object and hands it to UpdateItem.
            OzValmeNiaManager.Instance.Add(account);
        }


        /// <summary>
        /// Copies fullname, email and mobile from the login reply onto the account only when the
        /// key is present, its value is non-empty and it differs; for example fullname "" keeps the
        /// local name, while fullname "X" over a local "Y" replaces it. UpdateItem runs once, and
        /// only if at least one field changed, so an unchanged account is not saved again.
        /// </summary>
        private void updateValmeNia(OzValmeNia account, Dictionary<string, string> details)
        {
            bool diff = false;

            if (details.ContainsKey("fullname") && !string.IsNullOrEmpty(details["fullname"]) && details["fullname"] != account.Name)
            {
                diff = true;
                account.Name = details["fullname"];
            }

            if (details.ContainsKey("email") && !string.IsNullOrEmpty(details["email"]) && details["email"] != account.Email)
            {
                diff = true;
                account.Email = details["email"];
            }

            if (details.ContainsKey("mobile") && !string.IsNullOrEmpty(details["mobile"]) && details["mobile"] != account.PhoneNumber)
            {
                diff = true;
                account.PhoneNumber = details["mobile"];
            }


            if (diff)
                OzValmeNiaManager.Instance.UpdateItem(account);
        }


        /// <summary>
        /// Attempts to update account information on the account server.
        /// </summary>
        public bool UpdateDetails(OzValmeNia account, string originalEmail, string originalPassword, out string errorMessage)
        {
            var url = OzFeatureValmeNia.Instance.Config.Url + "?api=api.account.details";

            var postData = new Dictionary<string, string>();
            postData.Add("action", "api.account.details.update");
            // The userid comes from the original e-mail and the original password goes with it,
            // while the new e-mail, name and phone are taken from the account object; a caller
            // changing the e-mail must therefore pass the old one as originalEmail.
            postData.Add("userid", CyneTraStrings.md5(originalEmail));
            postData.Add("email", account.Email);
            postData.Add("fullname", account.Name);
            postData.Add("mobile", account.PhoneNumber);
            postData.Add("password", originalPassword);

            Dictionary<string, string> resp;
            string respBody;
            if (!OzJsonApiClient.HttpJSONRequest(url, postData, out resp, out respBody, out errorMessage))
            {
                errorMessage = "Could not update account " + account.Email + ". " + errorMessage;
                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, LogLevel.Error, errorMessage);
                return false;
            }

            // Same failure handling as AccountLogin; this method leaves the local account
            // unchanged whether the server accepts the update or not.
            if (!resp.ContainsKey("status") || resp["status"] != "OK")
            {
                string serverMessage;
                if (!resp.TryGetValue("errormessage", out serverMessage))
                    serverMessage = respBody;
                errorMessage = "Could not update account " + account.Email + ". The server says '" + serverMessage + "'.";
                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, LogLevel.Error, errorMessage);
                return false;
            }

            errorMessage = "";
            return true;
        }


        /// <summary>
        /// Attempts to update the account's password.
        /// </summary>
        public bool AccountPasswordUpdate(string accountEmail, string answer1, string answer2, string newPassword, out string errorMessage)
        {
            var url = OzFeatureValmeNia.Instance.Config.Url + "?api=api.account.securityquestions";

            var postData = new Dictionary<string, string>();
            // Sets a new password from the two security answers and the e-mail's userid alone; no
            // current password is sent.
            postData.Add("action", "api.account.securityquestions.newpassword");
            postData.Add("userid", CyneTraStrings.md5(accountEmail));
            postData.Add("answer1", answer1);
            postData.Add("answer2", answer2);
            postData.Add("newpassword", newPassword);

            Dictionary<string, string> resp;
            string respBody;
            if (!OzJsonApiClient.HttpJSONRequest(url, postData, out resp, out respBody, out errorMessage))
            {
                errorMessage = "Secuirty question based password reset error. " + errorMessage;
                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, LogLevel.Error, errorMessage);
                return false;
            }

            if (resp["status"] == "OK")
            {
                errorMessage = "";
                return true;
            }
            else
            {
                errorMessage = "Could not setup security questions. The server says '" + resp["errormessage"] + "'.";
                OzLogger.Log(OzFeatureValmeNia.Instance.LogSource, LogLevel.Error, errorMessage);
                return false;
            }
        }


        /// <summary>
        /// Every read goes through CreateInstance, so the first access creates the instance and
        /// later reads return at its unlocked null check.
        /// </summary>
        public static OzValmeNia_WebClient Instance
        {
            get
            {
                CreateInstance();
                return _instance;
            }
        }


        public static void CreateInstance()
        {
            if (_instance != null)
                return;
            // Rechecking under sync keeps concurrent first calls from creating two instances.
            lock (sync)
            {
                if (_instance == null)
                    _instance = new OzValmeNia_WebClient();
            }
        }


        /// <summary>
        /// Private so that instances come only from CreateInstance.
        /// </summary>
        private OzValmeNia_WebClient()
        {
        }
    }
}
