/*
 * Carries one recognised word and the recognition confidence given for it.
 */
using System;

namespace Ozeki
{
    public class OzSpeechDetectedArgs : EventArgs
    {
        public string Word { get; private set; }
        public double Confidence { get; private set; }

        public OzSpeechDetectedArgs(string word, double confidence)
        {
            Word = word;
            Confidence = confidence;
        }
    }
}
