/*
 * Implements the authenticate API command, which checks a username and password against a named
 * authentication provider and, on success, returns a per-user secret. Execute validates its inputs
 * in a fixed order, may decrypt the password, picks the provider, runs the check and maps the
 * resulting status to a response. The secret is stored in a file under the data directory. It is
 * created on the user's first successful login and read back on later ones, so repeat logins for
 * one user return the same value. Every response is built by createResonse with the command name
 * authenticate.
 */
using System;
using System.IO;
using System.Linq;
namespace Ozeki
{
    /// <summary>
    /// The 'OzApi_Command_Authenticate' class represents a http reqeust issued on the Ozeki 10 HTTP API. Using this command it is possible to authenticate a user.
    /// </summary>
    [OzA_NiceTypeName("Authenticate")]
    [OzA_Api_CommandResponseType(typeof(OzApi_CommandResultBasic))]
    [OzA_Description("This method can be used to authenticate a user. The user is identified by a username and password. The provided username and password is checked against a configured authentication provider.")]
    public class OzApi_Command_Authenticate : OzApi_Command
    {
        #region Constructor






        #endregion

        #region interface

        /// <summary>
        /// Defines if this command requires athentication. If 'true' the command can be called without authenitcation.
        /// </summary>
        public override bool RequiresAuthorization { get { return false; } }

        /// <summary>
        /// The name of the command e.g.: 'authenticate', 'sendsms', etc.
        /// </summary>
        public override string Name
        {
            get
            {
                return "authenticate";
                
            }
        }
        /// <summary>
        /// Specifies the Authentication provider. The authentication provider is the module that checks the username and password. Authentication providers, such as LDAP, Radius, SQL can be configured in Ozeki 10.
        /// </summary>
        [OzA_Api_Param("authprovider", "Specifies the Authentication provider. The authentication provider is the module that checks the username and password. Authentication providers, such as LDAP, Radius, SQL can be configured in Ozeki 10.", "authprovider=Local+system+users", false, false)]
        public string authprovider { get; set; }

        /// <summary>
        /// Specifies the username. The username and password parameters are used to authenticate the user. When you send an message it will be sent in the name of the authenticated user. The value must be urlencoced.
        /// </summary>
        [OzA_Api_Param("username", "Specifies the username. The username and password parameters are used to authenticate the user. When you send an message it will be sent in the name of the authenticated user. The value must be urlencoced.", "username=httpuser1", true, false)]
        public string username { get; set; }

        /// <summary>
        /// Specifies the password. The username and password parameters are used to authenticate the user. When you send an message it will be sent in the name of the authenticated user. The value must be urlencoced.
        /// </summary>
        [OzA_Api_Param("password", "Specifies the password. The username and password parameters are used to authenticate the user. When you send an message it will be sent in the name of the authenticated user. The value must be urlencoced.", "password=password123", true, false)]
        public string password { get; set; }

        /// <summary>
        /// After the gateway accepts the authentication request, the gateway will return a response page indicating that the authentication was successful. The content of the webpage is formatted according to the responseformat parameter. Possible values are: xml | json | html.
        /// </summary>
        [OzA_Api_Param("responseformat", "After the gateway accepts the authentication request, the gateway will return a response page indicating that the authentication was successful. The content of the webpage is formatted according to the responseformat parameter. Possible values are: json | xml | html", "responseformat=json", false, false)]
        public string responseformat { get; set; }


        /// <summary>
        /// Method to execute the function of the command.
        /// </summary>
        public override OzApi_CommandResult Execute(OzApi_Context context)
        {

            
            // The username is checked first, so a request missing both fields reports the
            // username.
            if (string.IsNullOrEmpty(username))
                return createResonse(OzApi_ResponseCodes.InvalidParameter, "The 'username' parameter cannot be empty");

            // A password longer than 20 characters is treated as encrypted and replaced by its
            // decrypted form; a value of 20 characters or fewer is used as sent. This runs before
            // the empty check below, so a decryption that yields an empty string is reported as
            // undecryptable rather than empty.
            if (password != null && password.Length>20)
            {
                var s = OzFeatureEncryption.Decrypt(password);
                if(string.IsNullOrEmpty(s))
                    return createResonse(OzApi_ResponseCodes.InvalidParameter, "The 'password' parameter could not be decrypted");
                this.password = s;
            }

            if (string.IsNullOrEmpty(password))
                return createResonse(OzApi_ResponseCodes.InvalidParameter, "The 'password' parameter cannot be empty");
            // A missing provider name, or one equal to the literal authenticate, falls back to the
            // provider named Local system users.
            if (string.IsNullOrEmpty(authprovider) || authprovider == "authenticate")
            {  
                authprovider = "Local system users";
                
            }

            // Providers are matched by exact, case-sensitive name.
            var provider = OzAuthenticationProviderManager.Instance.Select().Where(x => x.Name == authprovider).First();
            if (provider == null)
                return createResonse(OzApi_ResponseCodes.InvalidParameter, "The authentiation provider was not found");

            OzApi_CommandResultBasic result = null;

            var authRequest = new OzAuthenticationRequest();
            authRequest.Username = username;
            authRequest.Password = password;
            var authResult = provider.Authenticate(authRequest);
            // A failed logon and an unknown user get the same message, so the response does not
            // reveal which one happened. Every other status, listed here or not, goes on to the
            // secret lookup.
            switch (authResult.Status)
            {
                case OzAuthenticationStatus.UserLogonFailed:
                case OzAuthenticationStatus.UserNotFound:
                    result = createResonse(OzApi_ResponseCodes.AuthFailed, "Invalid username or password");
                    break;
                case OzAuthenticationStatus.UserSuccessfullyLoggedIn:
                default:
                    string secret; string errorMessage;
                    if (!loadOrCreateUserSecret(username, out secret, out errorMessage))
                        result = createResonse(OzApi_ResponseCodes.AuthFailed, "Cannot load ozeki 10 session key.");
                    else
                    {
                        result = createResonse(OzApi_ResponseCodes.Ok, "Successful authentication");
                        // The secret is returned as an extra response parameter alongside the Ok
                        // code.
                        result.ResponseParams.Add("secret", secret);
                    }
                break;
            }
            return result;

        }
        /// <summary>
        /// ZenbeNex.CreateDirIfNe is called first for the Users folder and then for the per-user
        /// folder. That folder's name is the username after CyneTraStrings.ToFileName, not the raw
        /// value.
        /// </summary>
        private bool loadOrCreateUserSecret(string username, out string authsession, out string errorMessage)
        {
            errorMessage = "";
            ZenbeNex.CreateDirIfNe(Path.Combine(ZenbeNex.DataDir, "Authentication", "Users"));
            username = CyneTraStrings.ToFileName(username);
            string path = Path.Combine(ZenbeNex.DataDir, "Authentication", "Users", username);
            ZenbeNex.CreateDirIfNe(path);
            string authsessionFilePath = Path.Combine(path, "authsession.txt");
            // When no authsession.txt exists yet, a 64-character random string is generated, saved
            // and returned with true, without reading the file.
            if (!File.Exists(authsessionFilePath))
            {
                authsession = CyneTraStrings.RandomString(64);
                ZenbeNex.SaveFile(authsessionFilePath, authsession);
                return true;
            }
            // A read failure returns false with the reader's error message. Otherwise the stored
            // secret is trimmed of surrounding whitespace before it is returned.
            if (!ZenbeNex.ReadFile(authsessionFilePath, out authsession, out errorMessage, null))
                return false;
            authsession = authsession.Trim();
            return true;
        }
        
        /// <summary>
        /// Both arguments are optional, so createResonse() alone gives an Ok result with an empty
        /// message. The enum value is cast to its integer to form the response code.
        /// </summary>
        private OzApi_CommandResultBasic createResonse(OzApi_ResponseCodes errorCode = OzApi_ResponseCodes.Ok, string errorMessage = "")
        {
            var res = new OzApi_CommandResultBasic()
            {
                Command = "authenticate",
                Code = (int)errorCode,
                Message = errorMessage
            };
            
            return res;
        }

        /// <summary>
        /// Returns a sample request URL that passes action, username, password and authprovider as
        /// query parameters.
        /// </summary>
        public override string GetExampleRequestHeader()
        {

            return "https://127.0.0.1:9508/api?action=authenticate&username=user123&password=password123&authprovider=Local+system+users";
        }

        #endregion

    }
}
