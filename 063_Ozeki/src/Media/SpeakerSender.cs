/*
 * Relays the audio a Speaker receives into this sender's output.
 * AudioQualityEnhancer.SetEchoSource connects it to the receiver that feeds the echo filter's
 * remote samples. SetSpeaker keeps at most one speaker subscribed, and passing null detaches the
 * current one.
 */
namespace Ozeki.Media
{
    internal class SpeakerSender : AudioSender
    {
        private Speaker _speaker;
        public void SetSpeaker(Speaker speaker)
        {
            if (_speaker != null)
            {
                _speaker.DataReceived -= speaker_DataReceived;
            }

            if (speaker != null)
            {
                speaker.DataReceived += speaker_DataReceived;
            }

            _speaker = speaker;
        }

        private void speaker_DataReceived(object sender, AudioData e)
        {
            SendMediaData(e);
        }

        /// <summary>
        /// Unsubscribing stops the speaker from calling into a disposed sender.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_speaker != null)
            {
                _speaker.DataReceived -= speaker_DataReceived;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets the audio format of the referenced speaker.
        /// </summary>
        /// <returns>Returns audio format of the device.</returns>
        public override AudioFormat GetAudioFormat()
        {
            if (_speaker != null)
            {
                // With no speaker set, a default AudioFormat is returned instead.
                return _speaker.MediaFormat;
            }
            return new AudioFormat();
        }
    }
}
