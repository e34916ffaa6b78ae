using System.Collections.Generic;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// Represents a specific word detection speech-to-text service which
    /// is looking for words continuously. 
    /// <para>
    /// After couldn't find any matches, it finalizes the recognition, and restarts
    /// it from the same position but on a smaller audio recording, to achieve
    /// better recognition results.
    /// </para>
    /// </summary>
    public class SpeechToTextContinuous : SpeechToText
    {

        /// <summary>
        /// Bytes per millisecond of audio: byte size of one packet divided by its packetization
        /// time.
        /// </summary>
        private int _periodSize;

        private int _minAudioSegmentLength;
        private int _maxAudioSegmentLength;

        /// <summary>
        /// Minimum length of segment to recognize (minimum time = MinAudioSegmentLength * PacketizationTime)
        /// </summary>
        public int MinAudioSegmentLength
        {
            get { return _minAudioSegmentLength; }
            set
            {
                _minAudioSegmentLength = value;
                LogManager.LogWithCode(Logger, 56032, value);
            }
        }

        /// <summary>
        /// Maximum length of segment to recognize (Audio = MaxAudioSegmentLength * PacketizationTime)
        /// </summary>
        public int MaxAudioSegmentLength
        {
            get { return _maxAudioSegmentLength; }
            set
            {
                _maxAudioSegmentLength = value;
                LogManager.LogWithCode(Logger, 56031, value);
            }
        }

        public SpeechToTextContinuous(IEnumerable<string> choices)
            : base(choices)
        {
            InitVars();
        }

        public SpeechToTextContinuous(AudioFormat audioFormat, IEnumerable<string> choices)
            : base(audioFormat, choices)
        {
            InitVars();
        }

        private void InitVars()
        {
            _minAudioSegmentLength = 40;
            _maxAudioSegmentLength = 1400;
            // Example: 8 kHz 16-bit mono at 20 ms is 320 bytes, 320 / 20 = 16 bytes per ms.
            // Integer division, so the result is 0 and later divisions throw when a packet has
            // fewer bytes than its time in ms.
            _periodSize = format.GetByteSize() / format.PacketizationTime;
        }

        protected override void StartRecognition()
        {
            if (IsRecognizing)
            {
                return;
            }

            // BufferStream.Length / _periodSize is buffered milliseconds; with the default 40,
            // recognition waits until more than 40 ms of audio is buffered.
            if (BufferStream.Length / _periodSize <= MinAudioSegmentLength)
            {
                return;
            }

            base.StartRecognition();
        }

        protected override int CheckPrevSegmentCopyLength()
        {
            // Bytes not yet covered by a recognized word, clamped at 0.
            var remains = (int)(RecognitionStream.Length - LastRecognizedPosition);
            if (remains < 0)
            {
                remains = 0;
            }
            // When nothing has been recognized, all of the old stream is kept while it is at most
            // 1400 periods long; past that only the last 40 periods are kept, so a stream with no
            // match cannot grow without bound.
            if (LastRecognizedPosition <= 0)
            {
                if (LastRecognizedPosition >= RecognitionStream.Length)
                {
                    return 0;
                }
                return remains / _periodSize <= _maxAudioSegmentLength
                    ? remains
                    : _periodSize * MinAudioSegmentLength;
            }

            // After a recognized word, only the audio after that word is carried over.
            return remains;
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
                // All audio is buffered with no voice check; the length check decides when to
                // start.
                BufferStream.Write(data.Data,0, data.Data.Length);

                StartRecognition();
            }
        }

    }
}
