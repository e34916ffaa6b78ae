// Stand-in for the absent VoIP SDK: SIP digest authentication (RFC 2617 as used by RFC 3261 22).
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Computes and checks digest credentials. FromRequest reads Authorization, or
    /// Proxy-Authorization when Authorization is absent. It drops the six-character scheme word and
    /// splits the rest with SIPMessage.SplitList. It unquotes the values into a case-insensitive
    /// map and adds the request's method. Check rebuilds HA1 from the password and the response
    /// from ComputeResponse, then compares that in fixed time with the client's lowercased
    /// response. Missing info, response or username gives false. CreateNonce and CreateChallenge
    /// give the random nonce and the WWW-Authenticate value of a 401.
    /// </summary>
    public enum AuthenticationScheme { MD5, SHA256 }

    public class AuthenticationResult
    {
        public bool Success { get; private set; }
        public string Message { get; private set; }

        /// <summary>Not authenticated.</summary>
        public AuthenticationResult() : this(false) { }

        public AuthenticationResult(bool success, string message = null)
        {
            Success = success;
            Message = message;
        }
    }

    /// <summary>The digest fields of an Authorization (or Proxy-Authorization) header, with the request's method.</summary>
    public class RequestAuthenticationInfo
    {
        public string AuthName { get; set; }
        public string Realm { get; set; }
        public string Nonce { get; set; }
        public string Uri { get; set; }
        public string Response { get; set; }
        public string Method { get; set; }
        public string Qop { get; set; }
        public string NonceCount { get; set; }
        public string CNonce { get; set; }
        public string Algorithm { get; set; }
        public string Opaque { get; set; }

        /// <summary>Null when the request carries no digest credentials.</summary>
        public static RequestAuthenticationInfo FromRequest(Request request)
        {
            string value = request.GetHeaderValue("Authorization") ?? request.GetHeaderValue("Proxy-Authorization");
            if (value == null) return null;
            value = value.Trim();
            if (!value.StartsWith("Digest", StringComparison.OrdinalIgnoreCase)) return null;
            var f = ParseParams(value.Substring(6));
            string v;
            return new RequestAuthenticationInfo
            {
                AuthName = f.TryGetValue("username", out v) ? v : null,
                Realm = f.TryGetValue("realm", out v) ? v : null,
                Nonce = f.TryGetValue("nonce", out v) ? v : null,
                Uri = f.TryGetValue("uri", out v) ? v : null,
                Response = f.TryGetValue("response", out v) ? v : null,
                Qop = f.TryGetValue("qop", out v) ? v : null,
                NonceCount = f.TryGetValue("nc", out v) ? v : null,
                CNonce = f.TryGetValue("cnonce", out v) ? v : null,
                Algorithm = f.TryGetValue("algorithm", out v) ? v : null,
                Opaque = f.TryGetValue("opaque", out v) ? v : null,
                Method = request.RequestLine.Method.Name
            };
        }

        /// <summary>name=value, name="quoted, value" pairs separated by commas.</summary>
        public static Dictionary<string, string> ParseParams(string text)
        {
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in SIPMessage.SplitList(text))
            {
                int eq = item.IndexOf('=');
                if (eq < 0) continue;
                string val = item.Substring(eq + 1).Trim();
                if (val.Length >= 2 && val[0] == '"' && val[val.Length - 1] == '"') val = val.Substring(1, val.Length - 2);
                d[item.Substring(0, eq).Trim()] = val;
            }
            return d;
        }
    }

    public static class DigestAuthentication
    {
        public static string Hash(string text, AuthenticationScheme scheme = AuthenticationScheme.MD5)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            byte[] h = scheme == AuthenticationScheme.SHA256 ? SHA256.HashData(data) : MD5.HashData(data);
            return Convert.ToHexString(h).ToLowerInvariant();
        }

        /// <summary>HA1 = H(username:realm:password).</summary>
        public static string HA1(string userName, string realm, string password, AuthenticationScheme scheme = AuthenticationScheme.MD5)
        {
            return Hash(userName + ":" + realm + ":" + password, scheme);
        }

        /// <summary>The response the client must send: H(HA1:nonce:HA2), or with qop=auth H(HA1:nonce:nc:cnonce:qop:HA2); HA2 = H(method:uri).</summary>
        public static string ComputeResponse(string ha1, RequestAuthenticationInfo info, AuthenticationScheme scheme = AuthenticationScheme.MD5)
        {
            string ha2 = Hash(info.Method + ":" + info.Uri, scheme);
            if (!string.IsNullOrEmpty(info.Qop))
                return Hash(ha1 + ":" + info.Nonce + ":" + info.NonceCount + ":" + info.CNonce + ":" + info.Qop + ":" + ha2, scheme);
            return Hash(ha1 + ":" + info.Nonce + ":" + ha2, scheme);
        }

        /// <summary>True when the client's response matches the one computed from the password.</summary>
        public static bool Check(RequestAuthenticationInfo info, string password, AuthenticationScheme scheme = AuthenticationScheme.MD5)
        {
            if (info == null || info.Response == null || info.AuthName == null) return false;
            string expected = ComputeResponse(HA1(info.AuthName, info.Realm, password, scheme), info, scheme);
            return CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(expected), Encoding.ASCII.GetBytes(info.Response.ToLowerInvariant()));
        }

        public static string CreateNonce()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        }

        /// <summary>The WWW-Authenticate value of a 401.</summary>
        public static string CreateChallenge(string realm, string nonce, AuthenticationScheme scheme = AuthenticationScheme.MD5)
        {
            return "Digest realm=\"" + realm + "\", nonce=\"" + nonce + "\", algorithm=" + (scheme == AuthenticationScheme.SHA256 ? "SHA-256" : "MD5");
        }
    }
}
