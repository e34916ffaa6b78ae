/*
 * Declares the contract for an input source: two components, events for added and removed input,
 * and a send-readiness check with a send-request trigger.
 */
using System;
using System.Web;

namespace Ozeki
{
    public interface IOzInputProvider
    {
        OzGPC Icon { get; }
        OzGPC Input { get; }

        event EventHandler<OzHttpRequestParams> OnInput;
        event EventHandler<OzHttpRequestParams> OnInputRemoved;
        bool ReadyToSendMessage(OzHttpRequestParams httpReqParams);
        void CallOnMessageSendRequested(OzHttpRequestParams httpReqParams);
    }
}
