/*
 * Shows one live PBX call as a list row. OzPbxActiveCall reads the caller, callee, state and start
 * time from its CallSession, and exposes the session twice more so the list can show a hang-up
 * button and a details button for it. Each session state change makes the row report an update and
 * a changed CallState. It then writes a line to the session's log with the ring, talk or total
 * durations that fit the new state. The details button opens a call history dialog, bound to the
 * live session when there is one and to a stored session id otherwise.
 */
using System;
using Ozeki.Api.Http;
using Ozeki.VoIP;


namespace Ozeki.PBX
{
    internal class OzGPC_ActiveCallButton : OzGPC_List
    {
        public OzGPC_ActiveCallButton(CallSession call)
        {
            ItemDistance = "0";

            _callSession = call;
            init();
        }

        public OzGPC_ActiveCallButton(string callSessionId)
        {
            ItemDistance = "0";

            _callSessionId = callSessionId;
            init();
        }

        private void init()
        {
            _callHistoryDialog = new OzGPC_CallHistoryDialog();
            Add(_callHistoryDialog);

            _detailsBtn = new OzGPC_Button("Details");
            _detailsBtn.JS.OnClick += JS_OnClick;
            Add(_detailsBtn);
        }

        private void JS_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // A live session gives a history view that keeps updating; an id alone gives a
            // one-time view.
            if (_callSession != null)
            {
                _callHistoryDialog.SetSession(_callSession);
            }
            else
            {
                _callHistoryDialog.SetSession(_callSessionId);
            }
            _callHistoryDialog.Show();
        }

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }

                if (_detailsBtn != null)
                {
                    _detailsBtn.Dispose();
                    _detailsBtn = null;
                }

                if (_callHistoryDialog != null)
                {
                    _callHistoryDialog.Dispose();
                    _callHistoryDialog = null;
                }

                if (_callSession != null)
                {
                    _callSession = null;
                }

                base.Dispose();
            }
        }

        private OzGPC_Button _detailsBtn;
        private OzGPC_CallHistoryDialog _callHistoryDialog;
        private CallSession _callSession;
        private string _callSessionId;
    }

    internal class OzGPC_CloseCallButton : OzGPC_Button
    {
        public override OzEventPropagation CallOnClick(OzAjaxUpdateArgs e)
        {
            // Hangs up the session given to the constructor.
            _call.CloseWithHangUp();
            return OzEventPropagation.Continue;
        }

        public OzGPC_CloseCallButton(CallSession call) : base("Close call")
        {
            _call = call;
            // The client-side click is set to stop propagating, so pressing the button does not
            // also reach the controls that contain it.
            JS.Script.OnClick.Function.IsStopPropagation = true;
        }

        private CallSession _call;
    }

    [Ozeki.OzA_NiceTypeName("Active call")]
    public class OzPbxActiveCall : Ozeki.OzManagedItem
    {
        public CallSession CallSession { get; private set; }

        [OzA_List("Caller")]
        public string Caller
        {
            get
            {
                // Any missing link in the session, caller info or owner chain gives Unknown
                // instead of an exception.
                if (CallSession == null || CallSession.CallerInfo == null || CallSession.CallerInfo.Owner == null)
                {
                    return "Unknown";
                }
                return CallSession.CallerInfo.Owner.ExtensionID;
            }
        }

        [OzA_List("Callee")]
        public string Callee
        {
            get
            {
                if (CallSession == null || CallSession.CalleeInfo == null || CallSession.CalleeInfo.Owner == null)
                {
                    return "Unknown";
                }
                return CallSession.CalleeInfo.Owner.ExtensionID;
            }
        }

        [OzA_List("CallState", Label = "Call state")]
        public string CallState
        {
            get
            {
                if (CallSession == null)
                {
                    return "Unknown";
                }
                return CallSession.SessionState.ToString();
            }
        }

        [OzA_List("StartTime", Label="Start time")]
        public DateTime StartTime
        {
            get
            {
                if (CallSession == null)
                {
                    // Without a session the current time is shown, so the value changes on every
                    // read.
                    return OzDateTime.Now;
                }

                return CallSession.StartTime;
            }
        }

        public OzPbxActiveCall()
        {
            
        }

        /// <summary>
        /// The session must be a CallSession; otherwise the cast gives null and subscribing throws.
        /// The session id becomes this item's ID.
        /// </summary>
        public OzPbxActiveCall(ISession session)
        {
            CallSession = session as CallSession;

            CallSession.SessionStateChanged += CallSession_SessionStateChanged;
            ID = session.SessionID;
        }

        private void CallSession_SessionStateChanged(object sender, SessionStateChangeEventArgs e)
        {
            // Refreshes the row and the CallState column before the log line is written.
            CallOnUpdated(OzUpdateEventType.Updated);
            CallOnPropertyChanged("CallState");

            logCallHistory(sender, e);
        }

        [OzA_List("Manage", Type = typeof(OzGPC_CloseCallButton))]
        public CallSession CloseButton
        {
            // Both buttons take the session itself as their value, which matches the CallSession
            // constructors of the button types named in the attributes.
            get { return CallSession; }
        }

        [OzA_List("Details", Type = typeof(OzGPC_ActiveCallButton))]
        public CallSession DetailsButton
        {
            get { return CallSession; }
        }

        

        protected override void SafeDispose()
        {
            // Removing the handler stops later state changes from updating or logging through a
            // disposed item.
            if (CallSession != null)
            {
                CallSession.SessionStateChanged -= CallSession_SessionStateChanged;
            }

            base.SafeDispose();
        }

        private void logCallHistory(object sender, SessionStateChangeEventArgs e)
        {
            var session = sender as ISession;
            if (session == null)
            {
                return;
            }

            // Example: a ring of 5 s and a talk of 65 s give 00:00:05, 00:01:05 and a call of
            // 00:01:10. The format has no days, so whole days are dropped and the hours wrap at
            // 24.
            var ringDuration = session.RingDuration.ToString(_timeSpanFormat);
            var talkDuration = session.TalkDuration.ToString(_timeSpanFormat);
            var callDuration = (session.RingDuration + session.TalkDuration).ToString(_timeSpanFormat);
            var callee = session.CalleeInfo?.Owner?.ExtensionID ?? "Unknown";

            // Answered events log only the ring time, since talking has just begun. Completed
            // states log ring, talk and total time, and any other state logs just its name.
            if (e.IsCallAnsweredEvent)
            {
                session.Log(
                    $"call state changed at \"{callee}\": {e.SessionState}. Ring duration {ringDuration}.");
            }
            else if (e.SessionState.IsCompleted())
            {
                session.Log(
                    $"call state changed at \"{callee}\": {e.SessionState}. Ring duration: {ringDuration}. Talk duration: {talkDuration}. Call duration {callDuration}.");
            }
            else
            {
                session.Log($"call state changed at \"{callee}\": {e.SessionState}.");
            }
        }

        private const string _timeSpanFormat = @"hh\:mm\:ss";
    }
}
