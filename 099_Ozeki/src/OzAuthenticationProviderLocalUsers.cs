/*
 * Checks a login against a folder layout on disk. The name user@domain is md5-hashed to find a
 * folder under the registrations directory of the OzFeatureMyOzeki data folder. The password is
 * accepted when that folder holds a file named after the password's sha512 hash. DoAuthenticate
 * maps the two-flag outcome of that check onto one of three result statuses and raises the result
 * event before returning it. Create registers the provider type, then either protects an instance
 * that already exists or creates and protects a new one.
 */
using System.Runtime.Serialization;

using Ozeki;

namespace Ozeki
{
    [OzA_Description("Users are authenticated using the local user direcotry.")]
    [OzA_NiceTypeName("Local user auth", ShortName = "Local")]
    [OzA_Icon("OzAddressBook_LDAP.svg", Mini16x16 = "OzAddressBook_LDAPMini.svg")]
    [DataContract(Name = "OzAuthenticationProviderChatserver", Namespace = "Ozeki")]
    public class OzAuthenticationProviderLocalUsers : OzAuthenticationProvider
    {
        public OzAuthenticationProviderLocalUsers()
        {
            this.Name = ToString();
        }

        /// <summary>
        /// Returns true only when both the user folder and the password file exist. userFound tells
        /// the caller which step failed, so a false result with userFound true means a wrong
        /// password.
        /// </summary>
        private bool checkUsernameAndPassword(string username, string password, out bool userFound, out string errorMessage)
        {
            errorMessage = string.Empty;
            userFound = false;

            string usernameMd5 = CyneTraStrings.md5(username);
            string userDirectory = System.IO.Path.Combine(OzFeatureMyOzeki.DataDir, "registrations", usernameMd5);

            // Could not find directory
            if (System.IO.Directory.Exists(userDirectory) == false)
            {
                errorMessage = "Invalid user name";
                userFound = false;
                return false;
            }
            userFound = true;
            var password512 = CyneTraStrings.sha512(password);
            // For example, folder registrations/<md5 of name> must contain privatekey_<sha512 of
            // password>.txt. The password itself is never stored or compared as text here.
            if (System.IO.File.Exists(System.IO.Path.Combine(userDirectory, "privatekey_" + password512 + ".txt")))
            {
                return true;
            }

            errorMessage = "Invalid password";
            return false;
        }

        protected override OzAuthenticationResult DoAuthenticate(OzAuthenticationRequest request)
        {
            // The folder key includes the domain, so the same user name under two domains maps to
            // two different folders.
            string username = request.Username + "@" + request.Domain;
            string password = request.Password;

            bool result = this.checkUsernameAndPassword(username, password, out bool userFound, out string errorMessage);

            if (userFound == false)
            {
                OzAuthenticationResult noResult = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserNotFound, "");
                base.CallOnAuthenticationResult(noResult);
                return noResult;
            }

            if (result == true)
            {
                OzAuthenticationResult okResult = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserSuccessfullyLoggedIn, "");
                base.CallOnAuthenticationResult(okResult);
                return okResult;
            }

            OzAuthenticationResult failResult = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserLogonFailed, "");
            base.CallOnAuthenticationResult(failResult);
            return failResult;
        }

        public static void Create()
        {
            OzFeatureAuthentication.AddAuthenticationProviderType(typeof(OzAuthenticationProviderLocalUsers));

            // When an instance already exists, only its type is protected, so calling Create again
            // does not add a second provider.
            var found = OzAuthenticationProviderManager.Instance.GetItemOfType(typeof(OzAuthenticationProviderLocalUsers));
            if (found != null)
            {
                OzAuthenticationProviderManager.Instance.AddProtectedType(typeof(OzAuthenticationProviderLocalUsers));
                return;
            }
            OzAuthenticationProviderLocalUsers entry = new OzAuthenticationProviderLocalUsers();
            OzAuthenticationProviderManager.Instance.AddProtectedType(entry);
        }

        public override string ToString()
        {
            return "Local user autnetication";
        }
    }

}
