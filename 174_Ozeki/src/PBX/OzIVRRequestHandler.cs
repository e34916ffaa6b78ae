/*
 * Runs an OzML request script that drives an outgoing call the server places on behalf of an
 * extension. The constructor creates the call and the engine at once, and Start runs the script.
 * When the engine finishes, the call is hung up if it is still active and Completed is raised.
 */
using System;
using Ozeki.Common;
using Ozeki.OzML;
using Ozeki.VoIP;

namespace Ozeki.PBX
{
    public class OzIVRRequestHandler
    {
        public EventHandler<EventArgs> Completed;

        public EventHandler<CallStateChangedArgs> CallStateChanged;

        public string Tag;

        public DateTime DateCreated;

        public DateTime DateRingStarted;

        public DateTime DateAnswered;

        public DateTime DateCompleted;

        private readonly string _requestOzML;
        private readonly OzLogSource _logger;

        private OzApi_ContextPbx _context;
        private OzMLEngine _engine;
        private IPBXCall _call;

        public IPBXCall Call
        {
            get 
            {
                return _call;
            }
        }

        /// <summary>
        /// The call is created here, before Start, so the script's context already refers to it.
        /// The user must be an OzC, or the cast throws.
        /// </summary>
        public OzIVRRequestHandler(IExtension user , string dialAddress, string requestOzML, OzLogSource logger)
        { 
            DateCreated = OzDateTime.Now;

            _requestOzML = requestOzML;
            _logger = logger;

            _call = OzFeaturePbxCallFactory.Instance.CreateServerCall(user, dialAddress);
            _call.CallStateChanged += callStateChanged;

            _context = new OzApi_ContextPbx(_call, null);
            _context.User = (OzC)user;

            _engine = new OzMLEngine(_context);
            _engine.OnCompleted += engine_OnCompleted;
            _engine.OnErrorOccured += engine_OnErrorOccured;
            _engine.OnNotificationSent += engine_OnNotificationSent;
        }

        public void Start()
        {
            _engine.RunBatch(_requestOzML);
        }

        private void callStateChanged(object sender, CallStateChangedArgs e)
        {
            if (e.State == CallState.Answered)
                DateAnswered = OzDateTime.Now;

            if (e.State == CallState.Ringing)
                DateRingStarted = OzDateTime.Now;

            if (e.State == CallState.Completed)
                DateCompleted = OzDateTime.Now;

            // Busy, NotFound, Failed and Rejected are treated as final states, so they also set
            // DateCompleted.
            if (e.State == CallState.Busy || e.State == CallState.NotFound || e.State == CallState.Failed || e.State == CallState.Rejected)
                DateCompleted = OzDateTime.Now;

            if (CallStateChanged == null)
                return;

            // Exceptions thrown by subscribers are swallowed so they cannot break the call's own
            // dispatch of state changes.
            try
            {
                CallStateChanged(this, e);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Unlike the incoming handler, this does not reject a ringing call; any call not yet ended
        /// is hung up. It unsubscribes first, so the state change caused by hanging up is not
        /// reported.
        /// </summary>
        private void engine_OnCompleted(object sender, EventArgs e)
        {
            DateCompleted = OzDateTime.Now;

            _call.CallStateChanged -= callStateChanged;

            if (!_call.CallState.IsCallEnded())
                _call.HangUp();

            _engine.Cancel();

            if(Completed != null)
                Completed(this, EventArgs.Empty);
        }

        private void engine_OnErrorOccured(object sender, CommandResultEventArgs e)
        {
            OzLogger.Log(_logger, LogLevel.Warning, string.Format("OzML execution error: {0}, {1}", e.CommandResult.Code, e.CommandResult.Message));
        }

        /// <summary>
        /// Request scripts are not allowed to send notifications, so every attempt is only logged.
        /// </summary>
        private void engine_OnNotificationSent(object sender, NotificationEventArgs e)
        {
            OzLogger.Log(_logger, LogLevel.Warning, string.Format("OzML notification sending is not allowed"));
        }
    }
}
