/*
 * Disposable login form contract that raises login requests, takes a status control, and is told
 * of success or failure.
 */
using System;

namespace Ozeki
{
    public interface IOzLoginForm : IDisposable
    {
        event EventHandler<OzLoginEventArgs> OnLoginRequested;
        OzGPC StatusIndication { set; }
        void LoginFailed(OzAuthenticationResult Result, OzHttpSession session);
        void LoginSuccess(OzAuthenticationResult Result, OzHttpSession session);
    }
}
