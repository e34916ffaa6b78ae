using Ozeki.Common;
using Ozeki.Media;
using System;

namespace Ozeki.Media
{
    /// <summary>
    /// Provides an audio receiver that encodes the received audio to the Opus format and raises events with it.
    /// </summary>
    public class OpusAudioEventRaiser : AudioReceiver
    {
        OpusCodec _encoder;

        /// <summary>
        /// Gets whether or not the raiser is currently running.
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// The format of the audio produced by this raiser.
        /// </summary>
        public AudioFormat Format { get; private set; }

        /// <summary>
        /// Raised once for each non-null encoder result.
        /// </summary>
        public event EventHandler<OzEventArgs<AudioData>> OnOpusAudioDataAvailable;
        public OpusAudioEventRaiser(OpusCodec encoder)
        {
            this._encoder = encoder;
            // Describes the encoded output: it takes the encoder's sample rate, channels and
            // packetization time, and every raised packet carries it.
            this.Format = new AudioFormat(
                encoder.SampleRate,
                encoder.Channels,
                16,
                encoder.PacketizationTime,
                AudioType.OPUS,
                128000,
                "");
            // Input is accepted only as 16-bit mono at the encoder's sample rate.
            SetReceiverFormat(new AudioFormat(encoder.SampleRate, 1, 16));
            this.IsRunning = false;
        }
        protected override void OnDataReceived(object sender, AudioData data)
        {
            // Audio received while stopped is dropped and never reaches the encoder.
            if (!IsRunning) return;
            var encodedData = _encoder.Encode(data.Data);
            // A null result from the encoder raises nothing.
            if (encodedData == null) return;
            // The input's timestamp is kept on the encoded packet.
            var ad = new AudioData(Format, encodedData, data.Timestamp);
            CallOnOpusAudioDataAvailable(ad);
        }
        private void CallOnOpusAudioDataAvailable(AudioData data)
        {
            var handler = this.OnOpusAudioDataAvailable;
            if (handler == null) return;
            // Raised synchronously on the thread that delivered the audio.
            handler(this, new OzEventArgs<AudioData>(data));
        }
        private void SetReceiverFormat(AudioFormat format)
        {
            SetReceiveFormats(new AudioFormat[] { format });
        }

        /// <summary>
        /// Starts the encoder/raiser.
        /// </summary>
        public void Start()
        {
            // Start and Stop only flip this flag; the encoder keeps its state across a stop.
            this.IsRunning = true;
        }


        /// <summary>
        /// Stops the encoder/raiser.
        /// </summary>
        public void Stop()
        {
            this.IsRunning = false;
        }
    }
}
