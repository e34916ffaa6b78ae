/*
 * Carries the credentials and context for one authentication attempt, with accessors that fall
 * back to defaults when UserID or Domain is unset. The HTTP variant adds the originating request,
 * and the synchronized class pairs a request with its result.
 */
using System;

namespace Ozeki
{
    public class OzAuthenticationRequestHttp : OzAuthenticationRequest
    {
        public OzHttpRequestParamsBasic Request;
    }

    public class OzAuthenticationRequest
    {
        public string Username { get; set; }

        public string ApiKey;

        private string _userID;

        public string UserNickname;

        private string _domain;

        public string Password;

        public string Details;

        public object StateObject;

        public OzAuthenticationResultHandler ResultHandler;

        public string RememberDeviceToken;

        public OzTwoFactorSendCodeRequest TwoFactorSendCodeRequest;

        public OzTwoFactorVerifyCodeRequest TwoFactorVerifyCodeRequest;

        /// <summary>
        /// Returns the provided user id. If userID was not provided it returns the username.
        /// </summary>
        public string UserID
        {
            get
            {
                // Null and empty both fall back, so setting UserID to "" makes it return Username
                // again.
                if (String.IsNullOrEmpty(_userID))
                    return Username;
                else
                    return _userID;
            }
            set { _userID = value; }
        }

        /// <summary>
        /// If no domain is specified, "localhost" is returned.
        /// </summary>
        public string Domain
        {
            get
            {
                // Same fallback rule as UserID: null or empty gives "localhost".
                if (String.IsNullOrEmpty(_domain))
                    return "localhost";
                else
                    return _domain;
            }
            set { _domain = value; }
        }



        public override string ToString()
        {
            // The password is masked with a fixed run of asterisks, so a password of "abc" and one
            // of twenty characters print alike.
            return "Authentication request. Username: " + Username + ". Password: " + (String.IsNullOrEmpty(Password) ? "No password provided" : "***************");
        }
    }

    public class OzAuthenticationRequestSynchronized
    {
        public OzAuthenticationRequest Request;
        public OzAuthenticationResult Result;
    }
}
