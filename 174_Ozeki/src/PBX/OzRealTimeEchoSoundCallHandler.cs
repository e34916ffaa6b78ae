/*
 * Answers an incoming PBX call and sends the caller's own audio, video and DTMF tones straight
 * back on the same call. The constructor attaches receivers and senders to the call and joins each
 * receiver to its matching sender through one MediaConnector. It then waits for call state events.
 * When the call ends, every media object is disposed and Completed is raised so the owner can drop
 * the handler.
 */
using System;
using Ozeki.VoIP;
using Ozeki.Media;
using Ozeki.Common;

namespace Ozeki.PBX
{
    class OzRealTimeEchoSoundCallHandler : IEchoCallHandler
    {
        private IPBXCall _pbxCall;
        private PhoneCallAudioSender _audioSender;
        private PhoneCallAudioReceiver _audioReceiver;
        private MediaConnector _mediaConnector;
        private PhoneCallVideoSender _videoSender;
        private PhoneCallVideoReceiver _videoReceiver;

        public event EventHandler Completed;

        public OzRealTimeEchoSoundCallHandler(IPBXCall pbxCall)
        {
            _pbxCall = pbxCall;

            _pbxCall.CallStateChanged += call_CallStateChanged;
            _pbxCall.DtmfStarted += call_DtmfStarted;
            _pbxCall.DtmfReceived += call_DtmfReceived;

            _audioReceiver = new PhoneCallAudioReceiver();
            _audioSender = new PhoneCallAudioSender();
            _videoReceiver = new PhoneCallVideoReceiver();
            _videoSender = new PhoneCallVideoSender();

            _mediaConnector = new MediaConnector();

            _audioSender.AttachToCall(_pbxCall);
            _audioReceiver.AttachToCall(_pbxCall);

            _videoSender.AttachToCall(_pbxCall);
            _videoReceiver.AttachToCall(_pbxCall);

            // Joining each receiver to the sender of the same kind is what makes the echo, because
            // media arriving from the caller is passed directly to the sender on the same call.
            _mediaConnector.Connect(_audioReceiver, _audioSender);
            _mediaConnector.Connect(_videoReceiver, _videoSender);
        }

        void call_DtmfStarted(object sender, VoIPEventArgs<DtmfInfo> e)
        {
            // A DTMF tone that the caller starts is started back on the call with the same signal
            // and signalling mode. It is stopped again once reception of that tone completes.
            _pbxCall.StartDTMFSignal(e.Item.Signal.Signal, e.Item.SignallingMode);
        }

        void call_DtmfReceived(object sender, VoIPEventArgs<DtmfInfo> e)
        {
            _pbxCall.StopDTMFSignal(e.Item.Signal.Signal);
        }

        private void call_CallStateChanged(object sender, CallStateChangedArgs e)
        {
            if (e.State.IsRinging())
            {
                // The call is answered as a video call, so the attached video sender and receiver
                // take part alongside audio.
                _pbxCall.Answer(CallType.Video);
            }
            else if (e.State.IsCallEnded())
            {
                CleanUp();
            }
        }

        private void CleanUp()
        {
            // Any exception thrown while unsubscribing or disposing is caught and dropped. In that
            // case the remaining steps, including OnCompleted, are skipped.
            try
            {
                _pbxCall.CallStateChanged -= call_CallStateChanged;
                _pbxCall.DtmfStarted -= call_DtmfStarted;
                _pbxCall.DtmfReceived -= call_DtmfReceived;

                _audioReceiver.Dispose();
                _audioSender.Dispose();
                _videoReceiver.Dispose();
                _videoSender.Dispose();
                _mediaConnector.Dispose();

                OnCompleted();
            }
            catch (Exception) { }
        }

        private void OnCompleted()
        {
            if (Completed != null)
            {
                Completed(this, EventArgs.Empty);
            }
        }
    }
}
