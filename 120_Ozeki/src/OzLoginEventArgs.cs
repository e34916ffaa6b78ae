using System;
using OzEventArgsExtension = Ozeki.OzEventArgsExtension;

namespace Ozeki
{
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
