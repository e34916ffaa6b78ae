using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ozeki.Media
{
    /// <summary>
    /// This class contains information about a speech recognizer. 
    /// </summary>
    public class SpeechRecognizerInfo : EventArgs
    {
        /// <summary>
        /// Gets or sets the ID of the recognizer.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the name of the recognizer.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the culture of the recognizer.
        /// </summary>
        public CultureInfo Culture { get; set; }

        /// <summary>
        /// Gets the supported audio format of the recognizer. 
        /// </summary>
        public List<AudioFormat> SupportedAudioFormats { get; private set; }

        /// <summary>
        /// Creates a new SpeechRecognizeInfo instance.
        /// </summary>
        public SpeechRecognizerInfo()
        {
            // Starts empty, never null, so callers can add formats straight away.
            SupportedAudioFormats = new List<AudioFormat>();
            ID = "";
            Name = "";
        }

        /// <summary>
        /// Creates a new SpeechRecognizeInfo instance.
        /// </summary>
        /// <param name="id">The id of the recognizer.</param>
        /// <param name="name">The name of the recognizer.</param>
        /// <param name="culture">The culture of the recognizer.</param>
        public SpeechRecognizerInfo(string id, string name, CultureInfo culture)
            : this()
        {
            ID = id;
            Name = name;
            Culture = culture;
        }

        public override string ToString()
        {
            // Only the Name is shown, so two recognizers with the same name look alike in lists.
            return $"{Name}";
        }
    }
}
