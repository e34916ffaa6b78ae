/*
 * Plays a spoken greeting to one PBX call and reports when it starts and finishes. The constructor
 * builds the media chain, a text-to-speech source connected through a media connector to an audio
 * sender attached to the call, then subscribes to the call's state changes. Those changes drive
 * playback: ringing answers the call, answered logs and raises OnStarted, in-call starts speech
 * and local hold pauses it. When speech stops with no text left, the object unsubscribes, disposes
 * the media and raises OnCompleted; Dispose does the same cleanup without raising the event.
 */
using Ozeki;
using System;
using System.Linq;
using Ozeki.Media;
using Ozeki.Common;
using Ozeki.VoIP;

namespace Ozeki.PBX
{
    public class OzConferenceWelcomeState : IDisposable
    {
        #region Instance data

        private string _greetingMessage = null!;

        private OzLogSource _logSource = null!;

        /// <summary>
        /// Serializes the call state handler and the speech stopped handler against each other.
        /// </summary>
        private object _sync = null!;

        private PhoneCallAudioSender? _phoneCallSender = null;

        private TextToSpeech? _announcer = null;

        private MediaConnector? _connector = null;

        #endregion Instance data

        /// <summary>
        /// Triggers when the greeting message playing begins.
        /// </summary>
        public event EventHandler? OnStarted;

        /// <summary>
        /// Triggers when the greeting message playing has completed.
        /// </summary>
        public event EventHandler? OnCompleted;

        #region Properties
            
        public IPBXCall Call { get; private set; }


        #endregion Properties

        public OzConferenceWelcomeState(string extensionID, IPBXCall call, string greetingMessage, OzLogSource logSource)
        {
            _sync = new object();
            _greetingMessage = greetingMessage;
            Call = call;
            _logSource = logSource;
            initMedia();

            // Subscribed after initMedia, so a state change cannot reach start or pause before the
            // announcer exists.
            Call.CallStateChanged += Call_CallStateChanged;
        }

        #region Media

        private void initMedia()
        {
            _phoneCallSender = new PhoneCallAudioSender();
            _phoneCallSender.AttachToCall(Call);

            _announcer = SpeechFactory.CreateTextToSpeech();
            // An empty greeting adds no text, so nothing is queued for the announcer.
            if(!string.IsNullOrEmpty(_greetingMessage))
            {
                _announcer.AddText(_greetingMessage);
            }
            _announcer.Stopped += Announcer_Stopped; ;

            _connector = new MediaConnector();
            _connector.Connect(_announcer, _phoneCallSender);
        }

        private void Announcer_Stopped(object? sender, EventArgs e)
        {
            lock (_sync)
            {
                // If text is still queued, this stop is not treated as the end of the greeting;
                // completion happens only on a stop with nothing left.
                if (_announcer.Texts.Any())
                    return;

                if (this.Call is not null)
                    this.Call.CallStateChanged -= Call_CallStateChanged;
                _announcer.Stopped -= Announcer_Stopped;

                disposeMedia();
                CallOnCompleted();
            }
        }

        private void Call_CallStateChanged(object? sender, CallStateChangedArgs e)
        {
            lock (_sync)
            {
                // Ringing is checked first and returns, so an incoming call is answered
                // automatically and the switch only sees later states.
                if (e.State.IsRinging())
                {
                    Call.Answer();
                    return;
                }

                switch (e.State)
                {
                    case CallState.Answered:
                        OzLogger.Log(_logSource, LogLevel.Info, $"Playing welcome message: '{_greetingMessage}'");
                        CallOnStarted();
                        break;
                    case CallState.InCall:
                        start();
                        break;
                    case CallState.LocalHeld:
                        pause();
                        break;
                }
            }
        }

        private void start()
        {
            if (_announcer is null)
                return;

            _announcer.Start();
        }

        private void pause()
        {
            if (_announcer is null)
                return;

            _announcer.Pause();
        }

        /// <summary>
        /// Each part is disposed once and set to null, so repeated calls from completion and
        /// Dispose do nothing more, and start and pause become no-ops afterwards. The sender is
        /// detached from the call before disposal.
        /// </summary>
        private void disposeMedia()
        {
            if (_phoneCallSender is not null)
            {
                _phoneCallSender.Detach();
                _phoneCallSender.Dispose();
                _phoneCallSender = null;
            }

            if (_announcer is not null)
            {
                _announcer.Dispose();
                _announcer = null;
            }

            if (_connector is not null)
            {
                _connector.Dispose();
                _connector = null;
            }
        }
        #endregion Media

        #region Dispose Pattern

        /// <summary>
        /// Unsubscribes and releases media but does not raise OnCompleted, unlike the normal end of
        /// playback.
        /// </summary>
        public void Dispose()
        {
            if (this.Call is not null)
                Call.CallStateChanged -= Call_CallStateChanged;

            disposeMedia();
        }

        #endregion Dispose Pattern

        #region Event handling

        private void CallOnStarted()
        {
            this.OnStarted.Raise(this, EventArgs.Empty);
        }
        private void CallOnCompleted()
        {
            this.OnCompleted.Raise(this, EventArgs.Empty);
        }
        #endregion Event handling
        }
}
