using System;

namespace Ozeki.Media
{
    /// <summary>
    /// Represents the arguments passed to the <see cref="SpeechToText.WordRecognized"/> and <see cref="SpeechToText.WordHypothesized"/> events.
    /// </summary>
    public class SpeechDetectionEventArgs : EventArgs
    {
        /// <summary>
        /// The recognized or hypothesized word(s).
        /// </summary>
        /// <remarks>Mind it that this can contain more than one words not just one in case of hypothesis.</remarks>
        public string Word { get; private set; }

        /// <summary>
        /// The word confidence value.
        /// </summary>
        /// <remarks>
        /// Between 0 and 1, 1 stands for the strongest confidence.
        /// </remarks>
        public float Confidence { get; private set; }

        /// <summary>
        /// Creates a new SpeechDetectionEventArgs instance.
        /// </summary>
        /// <param name="word">The hypothesized or recognized word(s).</param>
        public SpeechDetectionEventArgs(string word) : this(word, 1)
        {
        }

        /// <summary>
        /// Creates a new SpeechDetectionEventArgs instance.
        /// </summary>
        /// <param name="word">The hypothesized or recognized word(s).</param>
        /// <param name="confidence">The confidence value of the word. Between 0 and 1, 1 stands for the strongest confidence.</param>
        public SpeechDetectionEventArgs(string word, float confidence)
        {
            // A hypothesis may hold several words, so callers should not assume one token.
            Word = word;
            // No range check here; values outside 0 to 1 are passed on as given.
            Confidence = confidence;
        }
    }
}
