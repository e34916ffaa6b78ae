/*
 * Models a record-and-play echo call as a series of state objects, driven by a handler behind
 * IOzRecordAndPlayCallHandler. Each state receives call state changes. It turns a hold into
 * OnPaused, a return to InCall into OnResumed, and a call end into Close. A state finishes through
 * OnCompleted, which closes it and asks the handler to switch to the next state. The init state
 * answers a ringing call and moves to the welcome message after one second. The bye state speaks
 * the configured bye text and then moves to hang-up.
 */
using Ozeki.VoIP;
using Ozeki.Media;
using Ozeki.Common;
using System;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Ozeki.PBX
{

    abstract class OzAbstractRecordAndPlayState
    {
        internal abstract OzRecordAndPlayStates State { get; }

        protected IPBXCall Call { get; private set; }

        protected IOzRecordAndPlayCallHandler BaseHandler { get; private set; }

        public event EventHandler<OzEventArgs<OzRecordAndPlayStates>> Completed;

        protected OzAbstractRecordAndPlayState(IPBXCall call, IOzRecordAndPlayCallHandler handler)
        {
            this.Call = call;
            this.BaseHandler = handler;
        }

        internal abstract void Start();

        /// <summary>
        /// Tracks hold so that OnPaused and OnResumed fire once per transition, even when several
        /// held states arrive in a row.
        /// </summary>
        private bool _isPaused;
        internal virtual void CallStateChanged(CallState callState)
        {
            if (callState.IsHeld())
            {
                if (_isPaused == false)
                {
                    _isPaused = true;
                    OnPaused();
                }
            }
            else if (callState == CallState.InCall)
            {
                if (_isPaused == true)
                {
                    _isPaused = false;
                    OnResumed();
                }
            }
            else if (callState.IsCallEnded())
            {
                Close();
            }
        }

        internal virtual void OnPaused() { }

        internal virtual void OnResumed() { }

        internal virtual void Close() { }

        /// <summary>
        /// The four media helpers ignore null and otherwise pass the sender or receiver to the
        /// handler, which does the actual media wiring.
        /// </summary>
        protected void ConnectMediaSender(IAudioSender sender)
        {
            if (sender == null) { return; }
            BaseHandler.ConnectSender(sender);
        }

        protected void DisconnectMediaSender(IAudioSender sender)
        {
            if (sender == null) { return; }
            BaseHandler.DisconnectSender(sender);
        }

        protected void ConnectMediaReceiver(IAudioReceiver receiver)
        {
            if (receiver == null) { return; }
            BaseHandler.ConnectReceiver(receiver);
        }

        protected void DisconnectMediaReceiver(IAudioReceiver receiver)
        {
            if (receiver == null) { return; }
            BaseHandler.DisconnectReceiver(receiver);
        }

        protected void SendBeep()
        {
            BaseHandler.SendBeep();
        }

        protected void OnCompleted(OzRecordAndPlayStates nextState)
        {
            // Close runs before the switch, so this state's timer or speech is released before the
            // next state starts.
            Close();
            BaseHandler.NextState(nextState);
        }
    }

    class OzByeStateHandler : OzAbstractRecordAndPlayState
    {
        private TextToSpeech textToSpeech;

        public OzByeStateHandler(IPBXCall call, IOzRecordAndPlayCallHandler handler)
            : base(call, handler)
        {
        }

        private void textToSpeech_Stopped(object sender, EventArgs e)
        {
            OnCompleted(OzRecordAndPlayStates.Hangup);
        }

        internal override OzRecordAndPlayStates State
        {
            get { return OzRecordAndPlayStates.ByeMessage; }
        }


        internal override void Start()
        {
            try
            {
                // The null check makes a second Start do nothing while speech is already set up.
                if (textToSpeech == null)
                {
                    textToSpeech = SpeechFactory.CreateTextToSpeech();
                    // If the handler's config is not an OzConf_C_PbxExtension_EchoTest, the cast
                    // gives null and the property read throws. The catch below then moves straight
                    // to hang-up.
                    textToSpeech.AddText((BaseHandler.C.Config as OzConf_C_PbxExtension_EchoTest).ByeMessage);
                    textToSpeech.Stopped += this.textToSpeech_Stopped;
                    ConnectMediaSender(textToSpeech);
                    textToSpeech.Start();
                }
            }
            catch (Exception)
            {
                OnCompleted(OzRecordAndPlayStates.Hangup);
            }
        }

        internal override void OnPaused()
        {
            if (textToSpeech != null)
            {
                textToSpeech.Pause();
            }
        }

        internal override void OnResumed()
        {
            if (textToSpeech != null)
            {
                // Resuming calls Start on the existing speech object rather than building a new
                // one.
                textToSpeech.Start();
            }
        }

        internal override void Close()
        {
            if (textToSpeech != null)
            {
                DisconnectMediaSender(textToSpeech);
                textToSpeech.Stopped -= this.textToSpeech_Stopped;
                textToSpeech.Dispose();
                // Clearing the field makes any later Close, OnPaused or OnResumed call do nothing.
                textToSpeech = null;
            }
            base.Close();
        }
    }

    class OzInitStateHandler : OzAbstractRecordAndPlayState
    {
        private Timer timer;

        public OzInitStateHandler(IPBXCall call, IOzRecordAndPlayCallHandler handler)
            : base(call, handler)
        {
            // The interval is seconds times 1000 milliseconds, so 1 second gives 1000.
            int intervalInSecs = 1;
            timer = new Timer();
            timer.Interval = intervalInSecs * 1000;
            timer.Elapsed += timer_Elapsed;
        }

        internal override OzRecordAndPlayStates State
        {
            get { return OzRecordAndPlayStates.Init; }
        }

        internal override void Start()
        {
            // Do nothing
        }

        internal override void CallStateChanged(Ozeki.VoIP.CallState callState)
        {
            if (callState.IsRinging())
            {
                Call.Answer();
                // The timer starts only once the call is answered, so the welcome state begins
                // about one second after answering.
                timer.Start();
            }
            // The base call still runs so that hold and call end are handled in this state too. A
            // call end reaches Close, which stops the timer.
            base.CallStateChanged(callState);
        }

        internal override void Close()
        {
            if (timer != null)
            {
                timer.Elapsed -= timer_Elapsed;
                timer.Stop();
                timer.Dispose();
                timer = null;
            }

            base.Close();
        }

        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // OnCompleted calls Close from inside this callback, so the repeating timer is stopped
            // after its first tick.
            OnCompleted(OzRecordAndPlayStates.WelcomeMessage);
        }
    }
}
