using System;
using System.Collections.Generic;

namespace Ozeki.Media
{
    /// <summary>
    /// Represents a specific word detection speech-to-text service which
    /// is looking for words emploing voice activity detection.
    /// <para>
    /// After couldn't find any matches, it finalizes the recognition, and restarts
    /// it from the same position but on a smaller audio recording, to achieve
    /// better recognition results.
    /// </para>
    /// </summary>
    public class SpeechToTextVAD : SpeechToText
    {
        /// <summary>
        /// Milliseconds of trailing silence that end an utterance, turned into a packet count in
        /// OnDataReceived.
        /// </summary>
        private int _silenceLength;

        /// <summary>
        /// Length of silence from the last recognized word to the stop. In ms.
        /// Default value is 120 ms.
        /// </summary>
        public int SilenceLength
        {
            get { return _silenceLength; }
        }

        private VADFilter _vadFilter;

        private bool _voiceDetected;

        private int _notDetectedCounter;


        public SpeechToTextVAD(IEnumerable<string> choices)
            : base(choices)
        {
            Init();
        }

        public SpeechToTextVAD(AudioFormat audioFormat, IEnumerable<string> choices)
            : base(audioFormat, choices)
        {
            Init();
        }

        private void Init()
        {
            _silenceLength = 120;
            _vadFilter = new VADFilter();
            _vadFilter.VoiceDetected += VadFilter_VoiceDetected;
        }

        protected override void Dispose(bool disposing)
        {
            // Unhooked whatever disposing is, so a filter still alive elsewhere can no longer set
            // _voiceDetected.
            _vadFilter.VoiceDetected -= VadFilter_VoiceDetected;

            if (disposing)
            {
                _vadFilter.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Every VAD utterance is recognized on its own, with nothing carried over.
        /// </summary>
        protected override int CheckPrevSegmentCopyLength()
        {
            return 0;
        }

        private void VadFilter_VoiceDetected(object sender, EventArgs e)
        {
            _voiceDetected = true;
        }

        /// <summary>
        /// Receives the given audio data.
        /// </summary>
        /// <param name="sender">The sender object (who invoked the event).</param>
        /// <param name="data">The argument of the event.</param>
        protected override void OnDataReceived(object sender, AudioData data)
        {
            lock (Sync)
            {
                // The filter raises VoiceDetected synchronously for this packet, which sets the
                // flag checked just below.
                _vadFilter.OnDataReceived(this, data);
                if (_voiceDetected)
                {
                    _notDetectedCounter = 0;
                    // Only voiced packets are buffered; silent ones are counted but dropped.
                    BufferStream.Write(data.Data, 0, data.Data.Length);
                    _voiceDetected = false;

                }
                else
                {
                    _notDetectedCounter++;

                    // Equality, not >=, so recognition starts once per silence run. Example: 120 /
                    // 20 = 6 silent packets. If the time is over 120 ms the target is 0, which the
                    // counter never equals after its increment.
                    if (_notDetectedCounter == _silenceLength / data.Format.PacketizationTime)
                    {
                        _voiceDetected = false;
                        StartRecognition();
                    }
                }
            }
        }
    }
}
