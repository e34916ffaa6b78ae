/*
 * Base class for login forms. It holds a submit mode, an owner and a status-indication component,
 * and it raises OnLoginRequested through CallOnLoginRequested. It also has empty virtual hooks
 * that a host calls with the outcome of an authentication: failure, success, or a two-factor
 * challenge that comes with its provider list.
 */
using System;
using System.Collections.Generic;
using OzEventArgsExtension = Ozeki.OzEventArgsExtension;

namespace Ozeki
{
    public class OzGPC_LoginForm_Base : OzGPC
    {
        public OzSubmitMode SubmitMode;

        public virtual OzGPC? Owner { get; set; }

        public virtual OzGPC? StatusIndication { get; set; }

        public event EventHandler<OzLoginEventArgs> OnLoginRequested;

        /// <summary>
        /// Subclasses call this to pass a credentials request upward, with this form as the sender
        /// of the event.
        /// </summary>
        protected void CallOnLoginRequested(OzLoginEventArgs args)
        {
            OzEventArgsExtension.Raise<OzLoginEventArgs>(this.OnLoginRequested, this, args, null);
        }

        public virtual void LoginFailed(OzAuthenticationResult Result, OzHttpSession session) { }

        public virtual void LoginSuccess(OzAuthenticationResult Result, OzHttpSession session) { }

        public virtual void TwoFactorRequired(
          OzAuthenticationResult result,
          OzHttpSession session,
          IReadOnlyList<OzTwoFactorProviderInfo> providers)
        {
        }
    }
}
