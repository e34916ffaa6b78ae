using System;
using OzEventArgsExtension = Ozeki.OzEventArgsExtension;

namespace Ozeki
{
    /// <summary>
    /// A login form's request to log in with the typed credentials; IsSuccess is false when the
    /// form could not read them, and Error tells why.
    /// </summary>
    public class OzLoginEventArgs : EventArgs
    {
        public OzAjaxUpdateArgs Request;
        public string Username;
        public string Password;
        public bool IsSuccess;
        public string Error;

        public OzLoginEventArgs(OzAjaxUpdateArgs request, string username, string password)
        {
            Request = request;
            Username = username;
            Password = password;
            IsSuccess = true;
        }

        public OzLoginEventArgs(OzAjaxUpdateArgs request, string error)
        {
            Request = request;
            IsSuccess = false;
            Error = error;
        }
    }
    /// <summary>
    /// Data for a request to send a two-factor code; AuthenticationResult may be null.
    /// </summary>
    public class OzTwoFactorSendCodeEventArgs : EventArgs
    {
        public OzAuthenticationResult? AuthenticationResult;
        public OzTwoFactorSendCodeRequest SendCodeRequest;
        public OzAjaxUpdateArgs AjaxRequest;
    }
    /// <summary>
    /// Data for a request to check a two-factor code; AuthenticationResult may be null.
    /// </summary>
    public class OzTwoFactorVerifyCodeEventArgs : EventArgs
    {
        public OzAuthenticationResult? AuthenticationResult;
        public OzTwoFactorVerifyCodeRequest VerifyCodeRequest;
        public OzAjaxUpdateArgs AjaxRequest;
    }
}
