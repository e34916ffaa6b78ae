/*
 * Routes a call that a CallSetup command made through the call manager, then watches its state and
 * raises Completed once that state counts as ended. Handle subscribes to state changes before
 * routing, so a change raised while RouteCall runs is not missed.
 */
using Ozeki.VoIP;
using System;

namespace Ozeki.OzML.Commands
{
    /// <summary>
    /// Carries the call a CallSetup command made: routes it and tells when it has ended.
    /// </summary>
    public class CallSetupCallHandler
    {
        private readonly IPBXCall _call;
        private readonly ICallManager _callManager;
        private readonly OzApi_Command_CallSetup _command;

        public event EventHandler<EventArgs> Completed;

        public CallSetupCallHandler(IPBXCall call, ICallManager callManager, OzApi_Command_CallSetup command)
        {
            _call = call;
            _callManager = callManager;
            _command = command;
        }

        public void Handle()
        {
            _call.CallStateChanged += call_CallStateChanged;
            _callManager.RouteCall(_call);
        }

        private void call_CallStateChanged(object sender, CallStateChangedArgs e)
        {
            if (!CallStateEx.IsCallEnded(e.State))
                return;

            // Unsubscribing before raising Completed means state events arriving after the end no
            // longer reach this handler, so Completed is not raised again.
            _call.CallStateChanged -= call_CallStateChanged;
            Completed?.Invoke(this, EventArgs.Empty);
        }
    }
}
