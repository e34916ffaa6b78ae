/*
 * Wraps the System.Speech SpeechRecognitionEngine as an ISpeechToText that recognizes a fixed list
 * of phrases in raw audio streams. Init stores the audio format and choices and builds the engine
 * through InitSTT. StartRecognition then feeds a stream to the engine, and engine events are
 * relayed as WordRecognized, WordHypothesized, SpeechDetected and RecognitionCompleted. CloseSTT
 * tears the engine down for Dispose and ChangeRecognizer, and ChangeRecognizer then rebuilds it
 * with the format and choices from the last Init. StartRecognition and StopRecognition serialize
 * on _sync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Speech.AudioFormat;
using System.Speech.Recognition;

namespace Ozeki.Media
{
    /// <summary>
    /// Default Speech-To-Text engine for .Net Framework
    /// </summary>
    public class DefaultSpeechToText : ISpeechToText
    {
        public const string InnerName = "Default";

        /// <summary>
        /// Kept from Init so InitSTT can rebuild the engine with the same format and grammar when
        /// the recognizer changes.
        /// </summary>
        private AudioFormat _audioFormat;
        /// <summary>
        /// System.Speech form of _audioFormat, passed along with each input stream.
        /// </summary>
        private SpeechAudioFormatInfo _speechFormat;

        private SpeechRecognitionEngine _recognition;
        private IEnumerable<string> _choices;

        private object _sync;

        /// <summary>
        /// Gets the name of the engine
        /// </summary>
        public string Name { get { return InnerName; } }

        /// <summary>
        /// Gets the current SpeechRecognizerInfo
        /// </summary>
        public SpeechRecognizerInfo RecognizerInfo
        {
            // Returns an empty info object when no engine exists, for example before Init or after
            // Dispose.
            get
            {
                SpeechRecognizerInfo info = new SpeechRecognizerInfo();
                if (_recognition == null) return info;
                return GetRecognizerInfo(_recognition.RecognizerInfo);
            }
        }

        /// <summary>
        /// The engine is initialized
        /// </summary>
        public bool Initialized { get; private set; }

        /// <summary>
        /// Occurs when a speech is recognized
        /// </summary>
        public event EventHandler<SpeechDetectionEventArgs> WordRecognized;

        /// <summary>
        /// Occurs when a word is hypothesized
        /// </summary>
        public event EventHandler<SpeechDetectionEventArgs> WordHypothesized;

        /// <summary>
        /// Occurs when a speech is detected, timing callback
        /// </summary>
        public event EventHandler SpeechDetected;

        /// <summary>
        /// Occurs when a file is played completely
        /// </summary>
        public event EventHandler RecognitionCompleted;

        /// <summary>
        /// Initializes a new instance of <see cref="Ozeki.Media.DefaultSpeechToText"/>.
        /// </summary>
        public DefaultSpeechToText()
        {
            _sync = new object();
        }

        /// <summary>
        /// Initialized the Speech-To-Text engine
        /// </summary>
        /// <returns>Returns true means the speech to text engine is initalized correctly, otherwise false.</returns>
        public bool Init(AudioFormat audioFormat, IEnumerable<string> choices)
        {
            // Both values must be set before InitSTT runs. A null format or null choices makes
            // InitSTT throw internally and return false.
            _audioFormat = audioFormat;
            _choices = choices;
            return InitSTT();
        }

        /// <summary>
        /// Starts the recognition
        /// </summary>
        public void StartRecognition(Stream stream)
        {
            lock (_sync)
            {
                if (_recognition == null) return;
                _recognition.SetInputToAudioStream(stream, _speechFormat);
                
                // A stream already at its end raises RecognitionCompleted at once without starting
                // the engine, so callers still get a completion.
                if (stream.Position == stream.Length)
                {
                    OnRecognitionCompleted();
                    return;
                }

                // Multiple mode keeps recognizing phrase after phrase until stopped or until the
                // input ends, and each match raises SpeechRecognized.
                _recognition.RecognizeAsync(RecognizeMode.Multiple);
            }
        }

        /// <summary>
        /// Stops the recogntion
        /// </summary>
        public void StopRecognition()
        {
            lock (_sync)
            {
                if (_recognition == null) return;
                _recognition.RecognizeAsyncStop();
            }
        }

        /// <summary>
        /// Get available speech recognitions
        /// </summary>
        /// <returns> Information about available recognizers</returns>
        public IEnumerable<SpeechRecognizerInfo> GetRecognizers()
        {
            List<SpeechRecognizerInfo> infos = new List<SpeechRecognizerInfo>();
            // Adds one entry per recognizer installed on the machine, whether or not it is in use.
            foreach (var recognizerInfo in SpeechRecognitionEngine.InstalledRecognizers())
            {
                SpeechRecognizerInfo info = GetRecognizerInfo(recognizerInfo);
                infos.Add(info);
            }
            return infos;
        }

        /// <summary>
        /// Changes the recognizer according to the provided ID
        /// </summary>
        /// <param name="recognizerID">Recognizer ID</param>
        /// <returns> If yes, the change was successful, otherwise the change failed.</returns>
        public bool ChangeRecognizer(string recognizerID)
        {
            // Works only on an initialized engine. The old engine is closed before the new one is
            // built, so if the new ID fails the method returns false with Initialized left false.
            if (!Initialized) return false;
            StopRecognition();
            CloseSTT();
            return InitSTT(recognizerID);
        }

        /// <summary>
        /// Disposes the STT engine
        /// </summary>
        public void Dispose()
        {
            CloseSTT();
        }

        private void OnWordRecognized(string word, float confidence)
        {
            EventHandler<SpeechDetectionEventArgs> handler = WordRecognized;
            if (handler != null) handler(this, new SpeechDetectionEventArgs(word, confidence));
        }

        private void OnWordHypothesized(string word, float confidence)
        {
            EventHandler<SpeechDetectionEventArgs> handler = WordHypothesized;
            if (handler != null) handler(this, new SpeechDetectionEventArgs(word, confidence));
        }

        private void OnSpeechDetected()
        {
            EventHandler handler = SpeechDetected;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        private void OnRecognitionCompleted()
        {
            EventHandler handler = RecognitionCompleted;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Initializes the SpeechRecognitionEngine
        /// </summary>
        public bool InitSTT(string recognizerID = null)
        {
            try
            {
                // Cleared first so that a failure anywhere below leaves the engine marked
                // uninitialized.
                Initialized = false;

                // A null or empty ID picks the default recognizer. Otherwise the engine is created
                // for that recognizer ID.
                if (string.IsNullOrEmpty(recognizerID))
                {
                    _recognition = new SpeechRecognitionEngine();
                }
                else
                {
                    _recognition = new SpeechRecognitionEngine(recognizerID);
                }

                _recognition.RecognizeCompleted += recognition_RecognizeCompleted;
                _recognition.SpeechDetected += recognition_SpeechDetected;
                _recognition.SpeechRecognized += recognition_SpeechRecognized;
                _recognition.SpeechHypothesized += recognition_SpeechHypothesized;

                // The casts rely on the System.Speech enums using the bit depth (8 or 16) and
                // channel count (1 or 2) as their values.
                _speechFormat = new SpeechAudioFormatInfo(_audioFormat.SampleRate, (AudioBitsPerSample)_audioFormat.BitRate, (AudioChannel)_audioFormat.Channels);

                // The grammar accepts exactly one of the choices per phrase, using the engine's
                // culture.
                Grammar grammar = new Grammar(new GrammarBuilder(new Choices(_choices.ToArray())) { Culture = _recognition.RecognizerInfo.Culture });
                // Earlier grammars are removed so that only the current choices are recognized.
                _recognition.UnloadAllGrammars();
                _recognition.LoadGrammar(grammar);

                Initialized = true;
                return true;
            }
            catch (Exception)
            { }

            // Any exception during setup ends here, so callers see only false.
            return false;
        }

        private void CloseSTT()
        {
            // Skips engines that never completed InitSTT.
            if (!Initialized) return;

            _recognition.RecognizeCompleted -= recognition_RecognizeCompleted;
            _recognition.SpeechDetected -= recognition_SpeechDetected;
            _recognition.SpeechRecognized -= recognition_SpeechRecognized;
            // SpeechHypothesized is subscribed in InitSTT along with the other handlers.
            _recognition.SpeechHypothesized -= recognition_SpeechHypothesized;

            // All four handlers are detached before Dispose so the released engine raises nothing
            // into this wrapper.
            _recognition.Dispose();
            _recognition = null;

            Initialized = false;
        }

        /// <summary>
        /// A hypothesis or result with several words raises one event per word, in order.
        /// </summary>
        private void recognition_SpeechHypothesized(object sender, SpeechHypothesizedEventArgs e)
        {
            foreach (var word in e.Result.Words)
            {
                OnWordHypothesized(word.Text, word.Confidence);
            }
        }

        private void recognition_SpeechRecognized(object sender, SpeechRecognizedEventArgs e)
        {
            foreach (var word in e.Result.Words)
            {
                OnWordRecognized(word.Text, word.Confidence);
            }
        }

        private void recognition_SpeechDetected(object sender, SpeechDetectedEventArgs e)
        {
            OnSpeechDetected();
        }

        /// <summary>
        /// Fires when asynchronous recognition ends, whether from StopRecognition or from the end
        /// of the input.
        /// </summary>
        private void recognition_RecognizeCompleted(object sender, RecognizeCompletedEventArgs e)
        {
            OnRecognitionCompleted();
        }

        /// <summary>
        /// Copies the ID, name, culture and each supported format (sample rate, channel count, bits
        /// per sample) into the library's own type.
        /// </summary>
        private SpeechRecognizerInfo GetRecognizerInfo(System.Speech.Recognition.RecognizerInfo recognizerInfo)
        {
            SpeechRecognizerInfo info = new SpeechRecognizerInfo();

            info.ID = recognizerInfo.Id;
            info.Name = recognizerInfo.Name;
            info.Culture = recognizerInfo.Culture;

            foreach (SpeechAudioFormatInfo audioInfo in recognizerInfo.SupportedAudioFormats)
            {
                info.SupportedAudioFormats.Add(new AudioFormat(audioInfo.SamplesPerSecond, audioInfo.ChannelCount, audioInfo.BitsPerSample));
            }

            return info;
        }
    }
}
