/*
 * Checks a login by making one HTTP request to a configured URL template and turning the response
 * into a result. DoAuthenticate puts the URL-escaped username and password into Url and downloads
 * it through OzHttpClient with a 15-second timeout. It chooses success, user not found or logon
 * failed from the download outcome and status code. The result goes to CallOnAuthenticationResult
 * before it is returned. Url and Method are the serialized settings shown on the form.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Checks the username and password with a web service: the URL, with ${username} and
    /// ${password} replaced by the URL-encoded values, is requested; a success status logs the
    /// user in.
    /// </summary>
    [OzA_NiceTypeName("HTTP Authentication", ShortName = "HTTP")]
    [OzA_FormHeader(DescriptionLabel = "You can use a web service to authenticate users.")]
    [DataContract(Namespace = "Ozeki", Name = "OzAuthenticationProviderHTTP")]
    public class OzAuthenticationProviderHTTP : OzAuthenticationProvider
    {
        [DataMember]
        [OzA_Form("Url", Label = "URL", Order = 1, GroupBox = "HTTP", TabPage = "General", Description = "${username} and ${password} are replaced by the values the user typed.")]
        public string Url { get; set; } = "http://127.0.0.1/login?username=${username}&password=${password}";

        [DataMember]
        [OzA_Form("Method", Label = "Method", Order = 2, GroupBox = "HTTP", TabPage = "General")]
        public HTTPRequestMethod Method { get; set; } = HTTPRequestMethod.GET;

        public OzAuthenticationProviderHTTP() : base()
        {
            Name = ToString();
        }

        protected override OzAuthenticationResult DoAuthenticate(OzAuthenticationRequest request)
        {
            // A null Url, username or password becomes an empty string, so these never throw.
            // Escaping stops reserved characters from splitting the query: the password "a&b" is
            // inserted as "a%26b".
            string url = (Url ?? "")
                .Replace("${username}", Uri.EscapeDataString(request.Username ?? ""))
                .Replace("${password}", Uri.EscapeDataString(request.Password ?? ""));
            var p = new OzHttpDownloadParams { Url = url, RequestMethod = Method, TimeoutInSec = 15 };
            // POST is given an empty body, so for every method the credentials travel only in the
            // URL.
            if (Method == HTTPRequestMethod.POST)
                p.PostData = "";

            OzAuthenticationResult res;
            // Only a completed download with a success status logs the user in. A 404 means the
            // user is unknown. Any other outcome, including a failed download, is a failed logon
            // that carries the download error or a default text.
            if (OzHttpClient.HttpDownload(p) && p.IsSuccessResponseStatusCode)
                res = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserSuccessfullyLoggedIn, "");
            else if (p.ResponseStatusCode == System.Net.HttpStatusCode.NotFound)
                res = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserNotFound, p.Error);
            else
                res = new OzAuthenticationResult(this, request, OzAuthenticationStatus.UserLogonFailed, p.Error ?? "Invalid username or password");
            // Listeners get the same result object before the caller does.
            CallOnAuthenticationResult(res);
            return res;
        }

        protected override string GetDescription()
        {
            return Url;
        }

        public override string ToString()
        {
            return "HTTP authentication";
        }
    }
}
