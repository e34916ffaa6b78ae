/*
 * Authenticates chat users against remote chat servers and starts the matching chat account login.
 * DoAuthenticate first checks that chat login is allowed and that the request is usable. It then
 * derives a display name and a hashed account ID from the user name, domain and server, and writes
 * them into the request, the HTTP session and an optional persistent session variable. It returns
 * a pending result, and the final outcome comes later from the chat account's login events. One
 * provider instance is shared through Instance, reusing one already held by the provider manager.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Chat authentication", ShortName = "Chat authentication")]
    [OzA_Icon("OzAddressBook_LDAP.svg", Mini16x16 = "databases_top_menu.svg")]
    [DataContract(Name = "OzAuthenticationProviderP2PSimple", Namespace = "Ozeki")]
    [OzA_Description("Users are authenticated by remote chat servers.")]
    public class OzAuthenticationProviderP2PSimple : OzAuthenticationProviderP2P
    {
        /// <summary>
        /// Suffix of the persistent session variable name that saveChatAccountID builds.
        /// </summary>
        public const string ChatAccountPostfix = "_ChatAccount";
        protected override OzAuthenticationResult DoAuthenticate(OzAuthenticationRequest request)
        {
            clearOutdatedStateOjbects();

            OzAuthenticationResult ret;
            if (!isChatLoginAllowed(request, out ret))
                return ret;

            string domain;
            string server;
            if (!isValidAuthenticationRequests(request, out domain, out server, out ret))
                return ret;

            string username;
            string userid;
            username = determineAccountName(request, domain, server);
            userid = determineAccountID(request, domain, server);

            // Stored only when the HTTP request carries a SessionVarPostfix parameter.
            saveChatAccountID(request, userid);

            request.Username = username;
            request.UserID = userid;
            // Domain receives the server value, which is null when only a domain was found. In
            // that case the ID above was built with the domain instead.
            request.Domain = server;

            string sid = null;
            OzHttpSession sesion = request.StateObject as OzHttpSession;
            if (sesion != null)
                sid = sesion.ID;

            sesion.Domain = request.Domain;
            sesion.LastKnownUsername = userid;

            // The session's new Domain and LastKnownUsername take effect in the session manager
            // through this update.
            OzHttpSessionManager.Instance.UpdateItem(sesion);

            registerSessionForResponse(request, userid);
            reportPendingState(request, out ret);
            logLoginRequest(request, userid);

            // An existing account keeps its stored password unless this request brings a different
            // one. The handlers are attached before Login, so a result raised during Login reaches
            // them. The value returned below is the pending result set by reportPendingState.
            OzChatAccount chatAccount = OzChatAccountManager.Instance.FindOrCreateChatAccount(userid, request.Password);
            chatAccount.OnLoginSuccessful += Account_OnLoginSuccessful;
            chatAccount.OnLoginFailed += Account_OnLoginFailed;
            chatAccount.Login(sid);
            return ret;
        }

        string determineAccountName(OzAuthenticationRequest request, string domain, string server)
        {
            string un = encodeName(request.Username + "@" + domain);
            if (server == null)
                un = un + "@" + domain;
            else
                un = un + "@" + server;

            return un;
        }

        string determineAccountID(OzAuthenticationRequest request, string domain, string server)
        {
            string un = CyneTraStrings.md5(request.Username + "@" + domain);
            if( server != null )
                un = un + "@" + server;
            else
                un = un + "@" + domain;

            return un;
        }

        /// <summary>
        /// Each failure builds ret, reports it through CallOnAuthenticationResult and returns
        /// false. On success ret is null. Domain starts as "localhost" and stays that way unless
        /// determineDomain returns another value.
        /// </summary>
        bool isValidAuthenticationRequests(OzAuthenticationRequest request, out string domain, out string server,
            out OzAuthenticationResult ret)
        {
            server = null;
            domain = "localhost";

            if (request.Username == "admin" || request.Username == "Guest")
            {
                ret = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserLogonFailed,
                    "The " + request.Username + " user cannot be used as a chat user");
                base.CallOnAuthenticationResult(ret);
                return false;
            }

            if (!(request.StateObject is OzHttpSession))
            {
                ret = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserLogonFailed,
                        "The login request did not contain a login session");
                base.CallOnAuthenticationResult(ret);
                return false;
            }

            server = determineServer(request);
            domain = determineDomain(request);
            // The request is accepted when either a non-"localhost" domain or a server was found.
            if (domain == "localhost" && server == null)
            {
                ret = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserLogonFailed,
                        "The login request did not contain a valid chat domain");
                base.CallOnAuthenticationResult(ret);
                return false;
            }

            // Stores the server in Details. determineServer reads it back on a later request that
            // has no Server parameter.
            request.Details = server;

            ret = null;
            return true;
        }

        /// <summary>
        /// The HTTP request's Server parameter wins, even when it is empty. Otherwise Details is
        /// used, but only when it starts with "http". Non-HTTP requests always give null.
        /// </summary>
        string determineServer(OzAuthenticationRequest request)
        {
            OzAuthenticationRequestHttp httpRequest = request as OzAuthenticationRequestHttp;
            if (httpRequest == null)
                return null;
            string rqServer;
            if (httpRequest.Request.RequestParamList.TryGetValue("Server", out rqServer))
                return rqServer;

            if (request.Details == null)
                return null;

            if (request.Details.StartsWith("http"))
                return request.Details;

            return null;
        }

        void saveChatAccountID(OzAuthenticationRequest request, string chataccountid)
        {
            OzAuthenticationRequestHttp httpRequest = request as OzAuthenticationRequestHttp;
            if (httpRequest == null)
                return;
            string vpos;
            if( !httpRequest.Request.RequestParamList.TryGetValue("SessionVarPostfix", out vpos))
                return;
            // Example: SessionVarPostfix "A" gives "LoginForm_A_ChatAccount".
            string varName = "LoginForm_" + vpos + ChatAccountPostfix;
            httpRequest.Request.Session.AddOrUpdatePersistentSessionData(varName, chataccountid);
        }

        /// <summary>
        /// Replaces every "@" with "[at]", so the user@domain part cannot be confused with the "@"
        /// separator appended after it. decodeName reverses this.
        /// </summary>
        static string encodeName(string nameAtDomain)
        {
            return nameAtDomain.Replace("@", "[at]");
        }
        static string decodeName(string nameAtDomain)
        {
            return nameAtDomain.Replace("[at]", "@");
        }

        static OzAuthenticationProviderP2PSimple _instance;
        /// <summary>
        /// The OzAuthenticationProviderP2PSimple instance.
        /// </summary>
        public static OzAuthenticationProviderP2PSimple Instance
        {
            get
            {
                return CreateInstance();
            }
        }

        /// <summary>
        /// The instance is created lazily without a lock. The provider type is registered with
        /// OzFeatureAuthentication only on a call that finds _instance still null.
        /// </summary>
        public static OzAuthenticationProviderP2PSimple CreateInstance()
        {
            if (_instance != null)
                return _instance;
            _instance = FindOrCreateInstance();
            OzFeatureAuthentication.AddAuthenticationProviderType(typeof(OzAuthenticationProviderP2PSimple));
            return _instance;
        }

        private static OzAuthenticationProviderP2PSimple FindOrCreateInstance()
        {
            // A provider of this type already held by the manager is reused instead of creating a
            // second one. Either way, the type is added to the manager's protected types.
            OzAuthenticationProvider ret = OzAuthenticationProviderManager.Instance.GetItemOfType(typeof(OzAuthenticationProviderP2PSimple));
            if (ret != null)
            {
                OzAuthenticationProviderManager.Instance.AddProtectedType(typeof(OzAuthenticationProviderP2PSimple));
                return (OzAuthenticationProviderP2PSimple)ret;
            }
            OzAuthenticationProviderP2PSimple authProvider = new OzAuthenticationProviderP2PSimple();
            OzAuthenticationProviderManager.Instance.AddProtectedType(authProvider);
            return authProvider;
        }

    }
}
