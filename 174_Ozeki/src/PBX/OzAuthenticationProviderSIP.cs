/*
 * Checks SIP digest logins by recomputing the response the phone should have sent and comparing it
 * with the one it did send. The extension is looked up by username in the connection manager, and
 * its stored password hash serves as the first digest part. The request's Password field carries
 * the phone's computed response, not a clear-text password. Every outcome, including a wrong
 * request type or an unknown user, is passed to CallOnAuthenticationResult before it is returned.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Ozeki.PBX
{
    /// <summary>
    /// Carries the digest inputs from the SIP challenge and reply; the inherited Password holds the
    /// client's response hash.
    /// </summary>
    public class OzAuthenticationRequestSIP : OzAuthenticationRequest
    {
        public string Method;
        public string Nonce;
        public string Uri;
    }

    [OzA_NiceTypeName("SIP authentication", ShortName = "SIP")]
    [OzA_Icon("ozauthentication-provider-sip.svg")]
    [OzA_Description("Users are authenticated using SIP. This is used by VoIP phones to login to your PBX service.")]
    [OzA_FormHeader(DescriptionLabel = "SIP authentication")]
    [DataContract(Name = "OzAuthenticationProviderSIP", Namespace = "Ozeki.PBX")]
    public class OzAuthenticationProviderSIP : OzAuthenticationProvider
    {
        public OzAuthenticationProviderSIP()
        {
            Name = "SIP extensions";
        }

        protected override OzAuthenticationResult DoAuthenticate(OzAuthenticationRequest request)
        {
            OzAuthenticationRequestSIP r = request as OzAuthenticationRequestSIP;

            if (null == r)
            {
                OzAuthenticationResult result2 = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserLogonFailed, "Request is not a SIP authentication request");
                CallOnAuthenticationResult(result2);

                return result2;
            }

            string username = r.Username;
            string password = r.Password;
            // First throws when no connection has this name. A null here means a connection was
            // found but is not a SIP phone extension.
            OzC_PbxExtension_SipPhone c = OzConnectionManager.Instance.Select().Where(x => x.Name == username).First() as OzC_PbxExtension_SipPhone;

            if (null == c)
            {
                OzAuthenticationResult res = new OzAuthenticationResult(this, r, OzAuthenticationStatus.UserLogonFailed, "User '" + username + "' not found");
                CallOnAuthenticationResult(res);

                return res;
            }

            string h1 = c.Password;
            string md5 = generateResponseHash(h1, r.Method, r.Uri, r.Nonce);
            string pwdResponseFromSip = r.Password;

            // An empty stored hash always fails, even if the response would match a hash built
            // from an empty string.
            if (!string.IsNullOrEmpty(h1) && md5 == pwdResponseFromSip)
            {
                OzAuthenticationResult result = new OzAuthenticationResult(this, r, OzAuthenticationStatus.UserSuccessfullyLoggedIn, "");
                CallOnAuthenticationResult(result);

                return result;
            }
            else
            {
                OzAuthenticationResult result = new OzAuthenticationResult(this, r, OzAuthenticationStatus.UserLogonFailed, "Invalid username or password");
                CallOnAuthenticationResult(result);

                return result;
            }
        }

        /// <summary>
        /// Digest without qop: the second part is H(method:uri), and the response is
        /// H(storedHash:nonce:secondPart). For example, REGISTER to sip:pbx gives
        /// H("REGISTER:sip:pbx") as the second part. The hash algorithm follows the PBX's
        /// configured scheme.
        /// </summary>
        private string generateResponseHash(string hashInDb, string method, string uri, string nonce)
        {
            string h2 = OzC_PbxExtension_SipPhone.ComputeHash(string.Format("{0}:{1}", method, uri));
            return OzC_PbxExtension_SipPhone.ComputeHash(string.Format("{0}:{1}:{2}", hashInDb, nonce, h2));
        }

        public override string ToString()
        {
            return "SIP authentication";
        }
    }
}
