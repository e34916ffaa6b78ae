/*
 * Adds Ozeki session and user data to a PHP request's CGI environment;
 * IntegrateOzeki10UsersAndSessions has the shape of the PHP filter's ModifyPHPRequest hook. It
 * copies three custom headers into HTTP_ variables, and when the request belongs to a known
 * session it adds the session and user IDs. If the browser also sends a mysessionid cookie, it
 * loads the PHP-side session file named from that token. It stores an md5 user ID and a
 * per-session AES key there, encrypts the user's password with that key into an extra cookie in
 * HTTP_COOKIE, and saves the file back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using System.Security;
using System.Diagnostics;
using System.Collections.Specialized;

using Ozeki;

namespace Ozeki
{
    public class OzMyOzekiIntegration
    {
        /// <summary>
        /// Adds the ozeki10 users and corresponding sessions to the HTTP requests
        /// </summary>
        public static void IntegrateOzeki10UsersAndSessions(IOzHttpListenerContext context, ProcessStartInfo psi)
        {
            addCustomHeader(context.Request.Headers, "Ozeki-User", psi.EnvironmentVariables);
            addCustomHeader(context.Request.Headers, "Ozeki-Station", psi.EnvironmentVariables);
            addCustomHeader(context.Request.Headers, "Ozeki-Signature", psi.EnvironmentVariables);

            connectOzeki10Session(context, psi);
        }

        private static void connectOzeki10Session(IOzHttpListenerContext context, ProcessStartInfo psi)
        {
            // Each step stops quietly on failure: with no session no variables are added, and with
            // no mysessionid cookie the session file is left untouched.
            var ok = identifySession(context, out OzHttpSession session);
            if (ok == false)
            {
                return;
            }

            string ozeki10userid = session.UserID;

            psi.EnvironmentVariables.Add("OZEKI10_SESSIONID", session.ID);
            psi.EnvironmentVariables.Add("OZEKI10_USERID", ozeki10userid);

            ok = loadPHPSession(context, out var tokenSafe, out var sessionFile, out var sessionData);
            if (ok == false)
            {
                return;
            }

            addOzekiUserDetailsToPHPSession(context, session, psi, ozeki10userid, tokenSafe, sessionFile, sessionData);
            return;
        }

        /// <summary>
        /// Looks the header up by its lower-case name and adds it under a CGI name, so
        /// Ozeki-Signature becomes HTTP_Ozeki_Signature. Spaces in the value are turned into +
        /// characters.
        /// </summary>
        private static void addCustomHeader(NameValueCollection Headers, string headerName, StringDictionary vars)
        {
            string headerInLower = headerName.ToLowerInvariant();
            if (Headers[headerInLower] == null)
            {
                return;
            }

            string headerValue = Headers[headerInLower];

            vars.Add("HTTP_" + headerName.Replace("-", "_"), headerValue.Replace(" ", "+"));
        }

        private static bool identifySession(IOzHttpListenerContext context, out OzHttpSession session)
        {
            return OzHttpSessionManager.Instance.FindSession(context, out var sessionDetails, out session);
        }

        private static void addOzekiUserDetailsToPHPSession(IOzHttpListenerContext context, OzHttpSession session, ProcessStartInfo psi, string ozeki10userid, string tokenSafe, string sessionFile, Dictionary<string, object> sessionData)
        {
            if (sessionData == null)
            {
                return;
            }
            // Stored as the lower-case md5 of the Ozeki user ID, overwriting any earlier value.
            sessionData["userid"] = CyneTraStrings.md5(ozeki10userid).ToLowerInvariant();

            // Because the key is saved with the session, later requests reuse it instead of making
            // a new one.
            byte[] key = Convert.FromBase64String(findOrCreatePHPLoginSessionKey(sessionData));

            // An empty string is encrypted when no password can be found.
            string ozekiUserPassword = getOzeki10UserPassword(context, session);


            string cookieName = "valmenia";

            string cookieValue = OzAES.EncryptString(ozekiUserPassword, key);
            DateTime oneYearLater = OzDateTime.Now.AddYears(1);
            addCookieToRequest(context, psi, cookieName, cookieValue, oneYearLater);

            savePHPSession(sessionFile, sessionData);

        }

        /// <summary>
        /// A stored key is reused only when it is 44 characters long, the base64 length of 32 bytes
        /// (ceil(32/3)*4 = 44). A missing value or a value of any other length is replaced with a
        /// newly generated key.
        /// </summary>
        private static string findOrCreatePHPLoginSessionKey(Dictionary<string, object> sessionData)
        {
            if (sessionData.ContainsKey("loginsessionkey") == false || sessionData["loginsessionkey"].ToString().Length != 44)
            {
                string newkey = GenerateSymmectricKeyB64();
                if (sessionData.ContainsKey("loginsessionkey") == false)
                {
                    sessionData.Add("loginsessionkey", newkey);
                }
                else
                {
                    sessionData["loginsessionkey"] = newkey;
                }

            }
            return sessionData["loginsessionkey"].ToString();
        }

        public static string GenerateSymmectricKeyB64()
        {
            var key = OzAES.GenerateSymmetricKey(32);
            return Convert.ToBase64String(key);
        }

        private static bool findAccessToken(IOzHttpListenerContext context, out string accessToken)
        {
            accessToken = null;
            if (context.Request.CookieExists("mysessionid") == false)
            {
                return false;
            }

            accessToken = context.Request.Cookies["mysessionid"].Value;

            return true;
        }

        /// <summary>
        /// The browser's saved password is tried first. If loading fails, the result is empty; if
        /// it succeeds with an empty value, the user account's plain password is used.
        /// </summary>
        private static string getOzeki10UserPassword(IOzHttpListenerContext context, OzHttpSession session)
        {
            // try cookie
            var ok = session.LoadPasswordFromBrowser(context, out var savedPassword, out var passwordDetails);
            if (ok == false)
            {
                return "";
            }

            if (string.IsNullOrEmpty(savedPassword))
            {
                savedPassword = getPasswordFromUserAccount(session.UserID);
            }

            return savedPassword;
        }

        /// <summary>
        /// Returns the account's plain password, or an empty string when the ID is unknown, the
        /// item is not an OzUser, or it has no password.
        /// </summary>
        private static string getPasswordFromUserAccount(string userid)
        {
            var found = OzConnectionManager.Instance.FindItem(userid);
            if (found == null)
            {
                return "";
            }
            var user = found as OzUser;
            if (user == null)
            {
                return "";
            }
            if (string.IsNullOrEmpty(user.PasswordPlain) == false)
            {
                return user.PasswordPlain;
            }

            return "";
        }



        /// <summary>
        /// Rebuilds the Cookie header without any earlier cookie of this name and appends the new
        /// one URL-encoded, so a=1; valmenia=old becomes a=1; valmenia=&lt;new&gt;; and parts
        /// without = are dropped. The old HTTP_COOKIE is removed first because StringDictionary.Add
        /// throws on an existing key.
        /// </summary>
        private static void addCookieToRequest(IOzHttpListenerContext context, ProcessStartInfo psi, string cookiename, string cookievalue, DateTime expires)
        {
            string oldCookies = "";
            if (context.Request.Headers["Cookie"] != null)
            {
                oldCookies = context.Request.Headers["Cookie"];
            }
            string[] cookieParts = oldCookies.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            StringBuilder sbCookie = new StringBuilder();
            foreach (string entry in cookieParts)
            {
                string item = entry.Trim();
                if (item.Contains("="))
                {
                    string[] itemParts = item.Split(new[] { '=' }, 2);
                    if (itemParts[0] != cookiename)
                    {
                        sbCookie.Append(itemParts[0].Trim() + "=" + itemParts[1].Trim() + "; ");

                    }
                }
            }
            sbCookie.Append(cookiename + "=" + CyneTraStrings.UrlEncode(cookievalue) + "; ");
            psi.EnvironmentVariables.Remove("HTTP_COOKIE");
            psi.EnvironmentVariables.Add("HTTP_COOKIE", sbCookie.ToString());

        }

        /// <summary>
        /// Returns false only when there is no mysessionid cookie. A token with no session file yet
        /// gives an empty dictionary, so the file is created on save. The token is passed through
        /// CyneTraStrings.ToFileName before it names a file under sessions/browser.
        /// </summary>
        private static bool loadPHPSession(IOzHttpListenerContext context, out string tokenSafe, out string sessionFile, out Dictionary<string, object> sessionData)
        {
            sessionData = null;
            tokenSafe = null;
            sessionFile = null;
            var ok = findAccessToken(context, out var accessToken);
            if (ok == false)
            {
                return false;
            }

            tokenSafe = CyneTraStrings.ToFileName(accessToken);
            sessionFile = Path.Combine(OzFeatureMyOzeki.DataDir, "sessions", "browser", tokenSafe);
            if (File.Exists(sessionFile) == false)
            {
                sessionData = new Dictionary<string, object>();
                return true;
            }

            string sessionContent = ZenbeNex.ReadFile(sessionFile);

            sessionData = OzSerialize.DeserializeNJSON<Dictionary<string, object>>(sessionContent);

            return true;

        }

        /// <summary>
        /// Writes the whole dictionary back as NJSON, replacing the earlier file content.
        /// </summary>
        private static void savePHPSession(string sessionFile, Dictionary<string, object> sessionData)
        {
            string newSessionContent = OzSerialize.SerializeNJSON(sessionData);
            ZenbeNex.SaveFile(sessionFile, newSessionContent);
        }
    }
}
