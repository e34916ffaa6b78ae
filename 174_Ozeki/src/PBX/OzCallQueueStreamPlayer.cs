/*
 * Plays the audio a caller hears while waiting in a call queue and moves the call through the
 * queue steps. The constructor builds the needed players and connects each to one MediaConnector
 * that feeds a single PhoneCallAudioSender. TryPlayIntroPrompt starts the flow. When the intro
 * ends, or the call is answered with no intro, the call is held and IntroPlayInFinished is raised.
 * A repeating timer then takes the call off hold to speak a busy announcement.
 * MaximumWaitTimeEarned starts the timeout step, whose outcome is picked when the call reports
 * Cancelled.
 */
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.VoIP;
using System;
using System.IO;
using System.Threading;
using System.Timers;

namespace Ozeki.PBX
{
    internal class OzCallQueueStreamPlayer
    {
        /// <summary>
        /// Holds 0 until Dispose first runs, then 1. It is swapped with Interlocked.Exchange, so
        /// teardown runs once even if several event threads end the call at the same time.
        /// </summary>
        private int isDisposed;
        /// <summary>
        /// Guards Dispose, the announcement timer callback and MaximumWaitTimeEarned, which can run
        /// on timer, call-event and caller threads.
        /// </summary>
        private readonly object sync;

        private readonly IPBXCall incomingCall;
        private readonly OzConf_C_PbxExtension_CallQueue callQueueConfig;
        private readonly MediaConnector mediaConnector;
        private readonly PhoneCallAudioSender phoneCallAudioSender;

        private TextToSpeech announcementTextToSpeech;
        private TextToSpeech introPromptTextToSpeech;
        private TextToSpeech goodByeTextToSpeach;
        private WaveStreamPlayback waveStreamPlayback;
        private MP3StreamPlayback mp3StreamPlayback;
        /// <summary>
        /// Stays null unless a music-on-hold file ending in wav or mp3 exists. When it is null,
        /// holding and unholding fall back to the call's own Hold and Unhold.
        /// </summary>
        private AudioStreamPlayback musicOnHoldStreamPlayback;

        /// <summary>
        /// Created only when position alerting is on with a positive interval. It is started in
        /// OnIntroPlayInFinished and stopped by MaximumWaitTimeEarned.
        /// </summary>
        private System.Timers.Timer announcementTimer;

        /// <summary>
        /// Set to AllBusy only by HandleNoIntro and to RingTimeout only by MaximumWaitTimeEarned.
        /// The call-state handler branches on it.
        /// </summary>
        private CallQueueStates state;

        public OzCallQueueStreamPlayer(IPBXCall incomingCall, OzConf_C_PbxExtension_CallQueue config)
        {
            this.incomingCall = incomingCall;
            this.callQueueConfig = config;
            this.sync = new object();

            mediaConnector = new MediaConnector();
            phoneCallAudioSender = new PhoneCallAudioSender();

            goodByeTextToSpeach = SpeechFactory.CreateTextToSpeech();
            goodByeTextToSpeach.Stopped += goodByeTextToSpeach_Stopped;

            // The goodbye speech is always connected because any timeout may need it. The Set*
            // calls below connect only what the config enables, and they rely on the connector and
            // sender created above.
            mediaConnector.Connect(goodByeTextToSpeach, phoneCallAudioSender);

            SetIntroPrompt();
            SetAnnouncement();
            SetMusicOnHold();

            // Subscribed last, so no state change arrives before all players exist.
            incomingCall.CallStateChanged += incomingCall_CallStateChanged;
        }

        #region IncomingCall events

        private void incomingCall_CallStateChanged(object sender, CallStateChangedArgs e)
        {
            // Reached after HandleNoIntro has answered the call. With no intro to wait for, the
            // answer itself starts the hold and lets the queue go on.
            if (this.state == CallQueueStates.AllBusy && e.State == CallState.InCoverageAreaAnswer)
            {
                TryHoldIncomingCall();
                OnIntroPlayInFinished();
            }

            // Runs once MaximumWaitTimeEarned has set RingTimeout and a Cancelled state then
            // arrives.
            if (this.state == CallQueueStates.RingTimeout && e.State == CallState.Cancelled)
            {
                // Plays the timeout text first; the hang-up, GoodBySpeechCompleted and Dispose
                // follow in goodByeTextToSpeach_Stopped. If the text is empty, this case falls
                // through to the final else.
                if (this.callQueueConfig.TimeoutBehaviour == OzCallQueueTimeoutBehaviour.SendToVoicemail && !string.IsNullOrEmpty(this.callQueueConfig.TimeoutTextToSpeech))
                {
                    goodByeTextToSpeach.AddText(callQueueConfig.TimeoutTextToSpeech);
                    AttachAudioHandlerToCall(goodByeTextToSpeach);
                    return;
                }
                else if (callQueueConfig.TimeoutBehaviour == OzCallQueueTimeoutBehaviour.BlindTransfer && !string.IsNullOrEmpty(callQueueConfig.TimeoutBlindTransferNumber))
                {
                    // A call that is still ringing is forwarded, and an answered one is
                    // blind-transferred. Either way the player finishes at once, with no speech.
                    if (incomingCall.CallState.IsRinging())
                    {
                        incomingCall.Forward(callQueueConfig.TimeoutBlindTransferNumber);
                    }
                    else
                    {
                        incomingCall.BlindTransfer(callQueueConfig.TimeoutBlindTransferNumber);
                    }

                    OnGoodBySpeachCompleted();
                    this.Dispose();
                    return;
                }
                else
                {
                    // Any other behaviour, or a missing number or text, ends the call: Reject
                    // while ringing, HangUp once answered.
                    if (incomingCall.CallState.IsRinging())
                    {
                        incomingCall.Reject();
                    }
                    else
                    {
                        incomingCall.HangUp();
                    }

                    OnGoodBySpeachCompleted();
                    this.Dispose();
                }

            }

            // The caller hung up before the timeout step began; release everything.
            if (this.state != CallQueueStates.RingTimeout && e.State.IsCallEnded())
            {
                this.Dispose();
            }
        }

        #endregion IncomingCall events

        /// <summary>
        /// Removes every event hook and disposes the timer and media objects. Each handler is
        /// removed before its object is disposed, so a disposed player no longer calls back into
        /// this class.
        /// </summary>
        private void Dispose()
        {
            if (Interlocked.Exchange(ref isDisposed, 1) != 0)
            {
                return;
            }

            // Taking the lock waits for a timer callback or MaximumWaitTimeEarned that is already
            // running, so objects are not disposed while in use.
            lock (sync)
            {
                // disconnect from phone call events
                incomingCall.CallStateChanged -= incomingCall_CallStateChanged;

                // disconnect from timer events
                if (announcementTimer != null)
                {
                    announcementTimer.Elapsed -= announcementTimer_Elapsed;
                    announcementTimer.Dispose();
                }

                // disconnect audio streams
                mediaConnector.Disconnect(introPromptTextToSpeech, phoneCallAudioSender);
                mediaConnector.Disconnect(announcementTextToSpeech, phoneCallAudioSender);
                mediaConnector.Disconnect(goodByeTextToSpeach, phoneCallAudioSender);
                mediaConnector.Disconnect(mp3StreamPlayback, phoneCallAudioSender);
                mediaConnector.Disconnect(waveStreamPlayback, phoneCallAudioSender);
                mediaConnector.Disconnect(musicOnHoldStreamPlayback, phoneCallAudioSender);
                mediaConnector.Dispose();

                phoneCallAudioSender.Detach();
                phoneCallAudioSender.Dispose();

                // disconnect from intro events and dispose
                introPromptTextToSpeech.Stopped -= IntroStreamPlaying_Stopped;
                introPromptTextToSpeech.Dispose();

                if (waveStreamPlayback != null)
                {
                    waveStreamPlayback.Stopped -= IntroStreamPlaying_Stopped;
                    waveStreamPlayback.Dispose();
                    waveStreamPlayback = null;
                }

                if (mp3StreamPlayback != null)
                {
                    mp3StreamPlayback.Stopped -= IntroStreamPlaying_Stopped;
                    mp3StreamPlayback.Dispose();
                    mp3StreamPlayback = null;
                }

                // disconnect from announcement events and dispose
                if (announcementTextToSpeech != null)
                {
                    announcementTextToSpeech.Stopped -= announcementTextToSpeech_Stopped;
                    announcementTextToSpeech.Dispose();
                }

                // disconnect from goodBye events and dispose
                goodByeTextToSpeach.Stopped -= goodByeTextToSpeach_Stopped;
                goodByeTextToSpeach.Dispose();

                if (musicOnHoldStreamPlayback != null)
                {
                    musicOnHoldStreamPlayback.Dispose();
                    musicOnHoldStreamPlayback = null;
                }
            }
        }

        #region IntroPlayInFinished

        public event EventHandler IntroPlayInFinished;

        protected virtual void OnIntroPlayInFinished()
        {
            // The timer exists only when alerting was enabled with a positive interval. As a
            // System.Timers.Timer with default AutoReset, it fires every interval until it is
            // stopped or disposed. Example: an interval of 30 gives the first announcement 30000
            // ms after the intro ends.
            if(this.callQueueConfig.AnnouncePositionAlerting && announcementTimer != null)
            {
                this.announcementTimer.Start();
            }

            // Copying the delegate first stops a concurrent unsubscribe from turning it null
            // between the check and the call.
            EventHandler handler = this.IntroPlayInFinished;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion IntroPlayInFinished


        #region GoodBySpeach events

        public event EventHandler GoodBySpeechCompleted;


        protected virtual void OnGoodBySpeachCompleted()
        {
            EventHandler handler = this.GoodBySpeechCompleted;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion GoodBySpeach events


        #region AnnouncementTimer events

        private void announcementTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (sync)
            {
                // Skips the announcement while the call is not in call, for example still ringing
                // or already ended. The timer keeps running and tries again at the next interval.
                if (!this.incomingCall.CallState.IsInCall())
                {
                    return;
                }

                // Pauses the music, or unholds the call, so the announcement can be heard.
                // announcementTextToSpeech_Stopped holds the call again afterwards.
                TryUnHoldIncomingCall();

                announcementTextToSpeech.AddText(String.Format("All lines are still busy, Please hold"));
                AttachAudioHandlerToCall(announcementTextToSpeech);
            }
        }

        #endregion AnnouncementTimer events

        #region AnnouncementTextToSpeech events

        private void announcementTextToSpeech_Stopped(object sender, EventArgs e)
        {
            TryHoldIncomingCall();
        }

        #endregion AnnouncementTextToSpeech events

        /// <summary>
        /// Called when the queue's maximum wait is reached. It silences the periodic announcement
        /// and answers a call that is still ringing so audio can flow. It then marks RingTimeout,
        /// so the next Cancelled state picks the timeout outcome, and takes the caller off hold.
        /// </summary>
        public void MaximumWaitTimeEarned()
        {
            lock (sync)
            {
                if (announcementTimer != null)
                {
                    announcementTimer.Stop();
                }

                if (announcementTextToSpeech != null && announcementTextToSpeech.IsStreaming)
                {
                    announcementTextToSpeech.Stop();
                }

                if (incomingCall.CallState.IsRinging())
                {
                    incomingCall.Answer();
                }

                state = CallQueueStates.RingTimeout;
                TryUnHoldIncomingCall();
            }
        }

        /// <summary>
        /// With music on hold the call was never held by signalling, so only the music is paused.
        /// Otherwise the call itself is unheld.
        /// </summary>
        private void TryUnHoldIncomingCall()
        {
            if (musicOnHoldStreamPlayback != null)
            {
                musicOnHoldStreamPlayback.Pause();
            }
            else
            {
                incomingCall.Unhold();
            }
        }

        /// <summary>
        /// Mirrors TryUnHoldIncomingCall: music on hold is started and attached as the audio sent
        /// to the call. Without music, the call is put on hold.
        /// </summary>
        private void TryHoldIncomingCall()
        {
            if (musicOnHoldStreamPlayback != null)
            {
                musicOnHoldStreamPlayback.Start();
                AttachAudioHandlerToCall(musicOnHoldStreamPlayback);
            }
            else
            {

                incomingCall.Hold();
            }
        }

        /// <summary>
        /// Ends the call after the timeout text has been spoken: Reject if it is still ringing,
        /// otherwise HangUp. It then notifies listeners and tears down.
        /// </summary>
        private void goodByeTextToSpeach_Stopped(object sender, EventArgs e)
        {
            if (incomingCall.CallState.IsRinging())
            {
                incomingCall.Reject();
            }
            else
            {
                incomingCall.HangUp();
            }
            OnGoodBySpeachCompleted();
            this.Dispose();
        }

        /// <summary>
        /// The intro plays only when enabled, the call is not yet in call and, for a file intro, the
        /// file exists; otherwise the call goes on as with no intro. The call is answered first so
        /// audio can flow.
        /// </summary>
        public void TryPlayIntroPrompt()
        {
            if (this.callQueueConfig.EnableIntroPrompt && !incomingCall.CallState.IsInCall()
                && (callQueueConfig.IntroPrompt != OzCallQueueIntroPromptType.FILE || System.IO.File.Exists(this.callQueueConfig.IntroPromptFile)))
            {
                this.incomingCall.Answer();

                if (callQueueConfig.IntroPrompt == OzCallQueueIntroPromptType.FILE)
                {
                    //MediaConnector connected in constructor
                    if (this.callQueueConfig.IntroPromptFile.EndsWith("wav"))
                    {
                        AttachAudioHandlerToCall(this.waveStreamPlayback);
                    }
                    else if (this.callQueueConfig.IntroPromptFile.EndsWith("mp3"))
                    {
                        AttachAudioHandlerToCall(this.mp3StreamPlayback);
                    }
                }
                else if (callQueueConfig.IntroPrompt == OzCallQueueIntroPromptType.TEXT)
                {
                    introPromptTextToSpeech.AddText(this.callQueueConfig.IntroPromptText);

                    AttachAudioHandlerToCall(this.introPromptTextToSpeech);
                }
            }
            else //if not Intro we jump to the next step in the call flow
            {
                this.HandleNoIntro();
            }

        }

        /// <summary>
        /// State is set to AllBusy before answering, so the InCoverageAreaAnswer state that follows
        /// triggers the hold and IntroPlayInFinished in the call-state handler.
        /// </summary>
        private void HandleNoIntro()
        {
            this.state = CallQueueStates.AllBusy;

            this.incomingCall.Answer();
        }

        /// <summary>
        /// Shared Stopped handler for all intro players. Once the intro ends, the caller is held
        /// and the queue is told it can go on.
        /// </summary>
        protected void IntroStreamPlaying_Stopped(object sender, EventArgs e)
        {
            TryHoldIncomingCall();
            OnIntroPlayInFinished();
        }

        private void SetIntroPrompt()
        {
            // Created even when the intro is off, so Dispose can unhook and dispose it without a
            // null check.
            introPromptTextToSpeech = SpeechFactory.CreateTextToSpeech();

            //if intro is not enabled, we don't care
            if (!this.callQueueConfig.EnableIntroPrompt)
            {
                return;
            }

            if (this.callQueueConfig.IntroPrompt == OzCallQueueIntroPromptType.TEXT)
            {
                this.introPromptTextToSpeech.Stopped += IntroStreamPlaying_Stopped;
                this.mediaConnector.Connect(this.introPromptTextToSpeech, this.phoneCallAudioSender);
            }
            else if (this.callQueueConfig.IntroPrompt == OzCallQueueIntroPromptType.FILE)
            {
                //if the file doesn't exit, we don't want to play it, ignore the setting
                if (File.Exists(callQueueConfig.IntroPromptFile))
                {
                    if (this.callQueueConfig.IntroPromptFile.EndsWith("wav"))
                    {
                        waveStreamPlayback = new WaveStreamPlayback(this.callQueueConfig.IntroPromptFile);
                        this.waveStreamPlayback.Stopped += IntroStreamPlaying_Stopped;
                        this.mediaConnector.Connect(this.waveStreamPlayback, this.phoneCallAudioSender);

                    }
                    else if (this.callQueueConfig.IntroPromptFile.EndsWith("mp3"))
                    {
                        this.mp3StreamPlayback = new MP3StreamPlayback(this.callQueueConfig.IntroPromptFile);
                        this.mp3StreamPlayback.Stopped += IntroStreamPlaying_Stopped;
                        this.mediaConnector.Connect(this.mp3StreamPlayback, this.phoneCallAudioSender);

                    }
                }
            }
        }

        private void SetAnnouncement()
        {
            //if position announcement is not enabled, ignore setting
            if (!this.callQueueConfig.AnnouncePositionAlerting)
            {
                return;
            }

            // A zero or negative interval turns announcements off. Otherwise the interval is in
            // seconds and is multiplied by 1000 to give the timer's milliseconds.
            if (this.callQueueConfig.AnnouncementInterval <= 0)
            {
                return;
            }

            announcementTextToSpeech = SpeechFactory.CreateTextToSpeech();
            announcementTextToSpeech.Stopped += announcementTextToSpeech_Stopped;

            this.announcementTimer = new System.Timers.Timer(this.callQueueConfig.AnnouncementInterval * 1000);
            this.announcementTimer.Elapsed += announcementTimer_Elapsed;

            this.mediaConnector.Connect(this.announcementTextToSpeech, this.phoneCallAudioSender);
        }

        private void SetMusicOnHold()
        {
            //if musicOnHold file is not set ignore setting
            if (string.IsNullOrEmpty(this.callQueueConfig.MusicOnHoldFile))
            {
                return;
            }

            //if the file doesn't exit, we don't want to play it, ignore the setting
            if (!System.IO.File.Exists(this.callQueueConfig.MusicOnHoldFile))
            {
                return;
            }


            // A file ending in neither wav nor mp3 leaves music on hold null, so holding falls
            // back to the call's Hold.
            if (this.callQueueConfig.MusicOnHoldFile.EndsWith("wav"))
            {
                this.musicOnHoldStreamPlayback = new WaveStreamPlayback(this.callQueueConfig.MusicOnHoldFile, true, false);
                this.mediaConnector.Connect(this.musicOnHoldStreamPlayback, this.phoneCallAudioSender);
            }
            else if (this.callQueueConfig.MusicOnHoldFile.EndsWith("mp3"))
            {
                this.musicOnHoldStreamPlayback = new MP3StreamPlayback(this.callQueueConfig.MusicOnHoldFile, true, false);
                this.mediaConnector.Connect(this.musicOnHoldStreamPlayback, this.phoneCallAudioSender);
            }

        }

        private void AttachAudioHandlerToCall(AudioStreamPlayback audioStreamPlayback)
        {
            if (audioStreamPlayback == null)
                return;

            // The single sender is detached and attached to the call again each time a different
            // player becomes the one being heard.
            phoneCallAudioSender.Detach();
            phoneCallAudioSender.AttachToCall(incomingCall);
            audioStreamPlayback.Start();
        }
    }
}
