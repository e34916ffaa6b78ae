using System;
using System.Threading;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Convenient audio processing class for Voice Activity Detection (VAD).
    /// </summary>
    /// <remarks>VAD SDK supports the following audio format: 8 KHz, 16 bit per sample, Mono, PCM. </remarks>
    public class VADFilter : AudioHandler
    {
        /// <summary>
        /// 0 until the first Dispose; Interlocked.Exchange lets only one caller run the cleanup.
        /// </summary>
        private int disposed;
        private readonly VADDetector vadDetector;
        private readonly VolumeControl volumeControl;

        /// <summary>
        /// Gets or sets the minimum voice level (in decibels) that will be accepted as a sound data. 
        /// </summary>
        /// <remarks>If the voice level is below the given activation level then the data will not count as a sound data.</remarks>
        public int ActivationLevel
        {
            get { return (int)volumeControl.Decibel; }
            set { volumeControl.Decibel = value; }
        }

        /// <summary>
        /// Gets or sets whether the VAD filter is enabled or not.
        /// </summary>
        /// <remarks>If the filter is disabled then every audio data will approved as a sound data.</remarks>
        public bool Enabled { get; set; }

        /// <summary>
        /// Creates a new VADFilter instance.
        /// </summary>
        public VADFilter()
            : base(null)
        {
            vadDetector = new VADDetector();
            volumeControl = new VolumeControl();
            Enabled = true;
            // The detector accepts only 8 kHz, mono, 16-bit, 20 ms packets.
            SetReceiveFormats(new[] { new AudioFormat(8000, 1, 16, 20) });
        }

        /// <summary>
        /// Gets the AudioFormat of the VADFilter instance. 
        /// </summary>
        /// <returns>The first receive format, or 8 KHz, mono, 16 bit, 20 ms if none is set.</returns>
        public override AudioFormat GetAudioFormat()
        {
            return ReceiveFormats != null && ReceiveFormats.Count > 0 ? ReceiveFormats[0] : new AudioFormat(8000, 1, 16, 20);
        }

        /// <summary>
        /// Occurs when voice is detected in the stream.
        /// </summary>
        public event EventHandler<EventArgs> VoiceDetected;


        ///<summary>
        /// Releases the unmanaged or managed resources of the VADFilter such as the VAD instance or the receivers.
        /// </summary>
        /// <param name="disposing">If true then the managed resources will also be disposed.</param>
        protected override void Dispose(bool disposing)
        {
            if (Interlocked.Exchange(ref disposed, 1) != 0)
            {
                return;
            }

            if (disposing)
            {
                vadDetector.Dispose();
            }
            base.Dispose(disposing);
        }

        private void OnVoiceDetected()
        {
            var handler = VoiceDetected;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Detects if there is any voice in the given audio data.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="audioData">The audio data in which voice detection is made.</param>
        /// <remarks>In order to work properly this method expects that the samples in audioData are:
        /// 16 bit, 8 KHz, mono, packetization time of 20 ms. </remarks>
        public override void OnDataReceived(object sender, AudioData audioData)
        {
            // 320 bytes is 20 ms of 8 kHz 16-bit mono audio (160 samples × 2); any other size is
            // dropped without being passed on.
            if (audioData.Data == null || audioData.Data.Length != 320)
            {
                return;
            }

            if (!Enabled)
            {
                // When disabled, every packet is passed on and VoiceDetected is never raised.
                SendData(audioData);
                return;
            }

            var bytes = audioData.Data;
            // Gain is applied only to the copy given to the detector; the original unchanged audio
            // is what is sent on.
            if (volumeControl.Decibel != 0)
            {
                var shorts = bytes.ToShortArray();
                shorts = volumeControl.ModifyDb(shorts);
                bytes = shorts.ToByteArray();
            }
            var result = vadDetector.DetectVoice(bytes);
            // Results other than Speech and Noise send nothing, so such packets are dropped.
            if (result == VADStatus.Speech)
            {
                OnVoiceDetected();
                SendData(audioData);
            }
            else if (result == VADStatus.Noise)
            {
                SendData(audioData);
            }
        }
    }
}
