using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// The answer of an authentication provider to one request. Tags carry extra values such as a
    /// remember-device token; TwoFactorChallange is set once a second-factor code was issued.
    /// </summary>
    public class OzAuthenticationResult
    {
        public OzAuthenticationProvider Provider;
        public OzAuthenticationRequest Request;
        public OzAuthenticationStatus Status;
        public string ErrorMessage;
        public Dictionary<string, string> Tags = new Dictionary<string, string>();
        public OzTwoFactorChallenge TwoFactorChallange;

        public OzAuthenticationResult(OzAuthenticationProvider provider, OzAuthenticationRequest request, OzAuthenticationStatus status, string errorMessage = "")
        {
            Provider = provider;
            Request = request;
            Status = status;
            ErrorMessage = errorMessage;
        }

        public override string ToString()
        {
            return "Authentication result: " + Status + (string.IsNullOrEmpty(ErrorMessage) ? "" : ". " + ErrorMessage);
        }
    }
}
