using System;
using System.Collections.Generic;
using System.IO;
using Ozeki.Media;
using Ozeki.VoIP;

namespace Ozeki
{
    /// <summary>
    /// A call of a VoIP telephone connection (OzC_TelephoneVoIP): the softphone's call, known by
    /// its call ID, with the caller's number; OnCallFinished is raised when the call ends.
    /// </summary>
    public class OzPhoneCall
    {
        public IPhoneCall Call { get; private set; }

        public string ID => Call.CallID;

        public string CallerID => Call.CallerIDAsCaller;

        public event EventHandler OnCallFinished;

        public OzPhoneCall(IPhoneCall call)
        {
            Call = call;
            Call.CallStateChanged += call_CallStateChanged;
        }

        private void call_CallStateChanged(object sender, CallStateChangedArgs e)
        {
            if (e.State.IsCallEnded())
            {
                Call.CallStateChanged -= call_CallStateChanged;
                CallFinished();
                OnCallFinished?.Invoke(this, EventArgs.Empty);
            }
        }

        protected virtual void CallFinished()
        {
        }
    }

    /// <summary>
    /// A telephone's call that content is delivered into: an audio file attached to a message
    /// (tag Attachment_Path__1) is played into the call; OnPlaybackCompleted is raised when it has
    /// been played. It also holds what a conversation over the call keeps.
    /// </summary>
    public class OzPhoneCall4ContentDelivery : OzPhoneCall
    {
        public string Script;
        public List<string> Transcript = new List<string>();
        public bool WaitingForResponse;
        public DateTime ResponseWaitStarted;
        public bool IsTerminated;

        public event EventHandler OnPlaybackCompleted;

        private readonly object _sync = new object();
        private MediaConnector _connector;
        private PhoneCallAudioSender _sender;
        private WaveStreamPlayback _playback;

        public OzPhoneCall4ContentDelivery(IPhoneCall call) : base(call)
        {
        }

        /// <summary>Plays the message's attached audio file into the call, after any playing one is stopped.</summary>
        public void PlayAttachment(OzMessage msg)
        {
            string path = msg.Tags.GetTag("Attachment_Path__1");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                OnPlaybackCompleted?.Invoke(this, EventArgs.Empty);
                return;
            }

            WaveStreamPlayback playback;
            lock (_sync)
            {
                stopPlayback();
                if (_connector == null)
                {
                    _connector = new MediaConnector();
                    _sender = new PhoneCallAudioSender();
                    _sender.AttachToCall(Call);
                }
                playback = new WaveStreamPlayback(path);
                _playback = playback;
                _connector.Connect(playback, _sender);
                playback.Stopped += playback_Stopped;
            }
            playback.Start();
        }

        private void playback_Stopped(object sender, EventArgs e)
        {
            var playback = (WaveStreamPlayback)sender;
            playback.Stopped -= playback_Stopped;
            lock (_sync)
            {
                _connector?.Disconnect(playback, _sender);
                if (_playback == playback)
                {
                    _playback = null;
                }
            }
            playback.Dispose();
            OnPlaybackCompleted?.Invoke(this, EventArgs.Empty);
        }

        private void stopPlayback()
        {
            _playback?.Stop();
        }

        protected override void CallFinished()
        {
            lock (_sync)
            {
                stopPlayback();
                _sender?.Detach();
            }
        }
    }

    /// <summary>The settings of a VoIP telephone: the SIP account its line registers and its NAT traversal.</summary>
    [System.Runtime.Serialization.DataContract(Name = "OzConf_C_TelephoneVoIP", Namespace = "Ozeki")]
    public class OzConf_C_TelephoneVoIP : OzConf_C
    {
        [System.Runtime.Serialization.DataMember]
        [OzA_Form("SipAccount", GroupBox = "SIP account", TabPage = "General")]
        public SIPAccount SipAccount { get; set; }

        [System.Runtime.Serialization.DataMember]
        public NatConfiguration NAT { get; set; }
    }
}
