// Stand-in for the absent VoIP SDK: the audio connections of a call. The PBX proxies the phones'
// calls without carrying their RTP, so these are plain stand-ins that attach to a call and pass
// nothing on, except on calls whose audio the stand-in carries (ILocalAudioCall: the softphone's
// calls inside this process, and the PBX's app calls over RTP). Attached to an app call of the PBX
// that still rings (an IVR's script speaking or playing into its call), they answer it first.
using System;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Sends the audio connected to it into a call: on the media graph's side it is a receiver
    /// (a player, the text-to-speech or a call's PhoneCallAudioReceiver connects to it).
    /// </summary>
    public class PhoneCallAudioSender : AudioReceiver
    {
        public ICall Call { get; private set; }

        /// <summary>Takes telephone audio: 8 kHz, mono, 16 bit, 20 ms packets.</summary>
        public PhoneCallAudioSender() { SetReceiveFormats(new AudioFormat(8000, 1, 16, 20)); }

        public void AttachToCall(ICall call) { Call = call; if (call is PBXIncomingCall app && app.CallState.IsRinging()) app.Answer(); }

        public void Detach() { Call = null; }

        protected override void OnDataReceived(object sender, AudioData data) { (Call as ILocalAudioCall)?.SendAudio(data); }
    }

    /// <summary>
    /// Passes on the audio received from a call: on the media graph's side it is a sender
    /// (it connects to a recorder or to a call's PhoneCallAudioSender).
    /// </summary>
    public class PhoneCallAudioReceiver : AudioSender
    {
        public ICall Call { get; private set; }

        public void AttachToCall(ICall call) { Call = call; if (call is ILocalAudioCall local) local.AudioReceived += OnCallAudio; if (call is PBXIncomingCall app && app.CallState.IsRinging()) app.Answer(); }

        public void Detach() { if (Call is ILocalAudioCall local) local.AudioReceived -= OnCallAudio; Call = null; }

        void OnCallAudio(object sender, AudioData data) { SendMediaData(data); }

        /// <summary>Telephone audio: 8 kHz, mono, 16 bit, 20 ms packets.</summary>
        public override AudioFormat GetAudioFormat() { return new AudioFormat(8000, 1, 16, 20); }
    }

    /// <summary>
    /// Sends the video connected to it into a call (the video side of PhoneCallAudioSender).
    /// </summary>
    public class PhoneCallVideoSender : VideoReceiver
    {
        public ICall Call { get; private set; }

        public void AttachToCall(ICall call) { Call = call; }

        public void Detach() { Call = null; }

        protected override void OnDataReceived(object sender, VideoData data) { }
    }

    /// <summary>
    /// Passes on the video received from a call (the video side of PhoneCallAudioReceiver).
    /// </summary>
    public class PhoneCallVideoReceiver : VideoSender
    {
        public ICall Call { get; private set; }

        public void AttachToCall(ICall call) { Call = call; }

        public void Detach() { Call = null; }
    }
}
