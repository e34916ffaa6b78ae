/*
 * Event argument types for browser speech. OzSpeechEndedArgs is read-only once built and carries
 * the spoken text, the elapsed time and the reporting user. OzSpeechStartedArgs has public fields
 * that the sender fills before raising the event; its Speed defaults to 1.
 */
using System;

namespace Ozeki
{
    public class OzSpeechEndedArgs : EventArgs
    {
        public string Text { get; private set; }
        public double ElapsedTime { get; private set; }
        public string FromAddress { get; private set; }

        /// <summary>
        /// Without a sender the address is an empty string, not null.
        /// </summary>
        public OzSpeechEndedArgs(string text, double elapsed)
            : this(text, elapsed, "")
        {
        }

        public OzSpeechEndedArgs(string text, double elapsed, string from)
        {
            Text = text;
            ElapsedTime = elapsed;
            FromAddress = from;
        }
    }

    public class OzSpeechStartedArgs : EventArgs
    {
        public string Text;
        public OzTextToSpeech_Web_Voice Voice;
        /// <summary>
        /// Semicolon-separated user IDs; empty means every user.
        /// </summary>
        public string ToConnection;
        /// <summary>
        /// A session ID, optionally followed by ";" and a tab ID; empty means each page's own
        /// session.
        /// </summary>
        public string ToAddress;
        public double Speed;

        public OzSpeechStartedArgs()
        {
            Speed = 1;
        }
    }

}
