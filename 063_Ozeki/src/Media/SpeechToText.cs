using System;
using System.Collections.Generic;
using System.IO;
using Ozeki.Common;
// ReSharper disable StyleCop.SA1401
// ReSharper disable InconsistentNaming

namespace Ozeki.Media{
    /// <summary>
    /// This is the class which executes the speech to text recognition.
    /// <para>
    /// In order to actually create a working speech-to-text, one have to create an 
    /// instance of this class and feed the accepting audio data prepared by the 
    /// selected STT engine. The development team ensure the user with - as much as 
    /// possible - examples on how to combine the working environment with a specified 
    /// STT in order to achieve the best result.
    /// </para>
    /// <para>
    /// Once done, one can instantiate this class, and pass a list of strings as 
    /// the recognition to detect prompt. All channels will be ensured complete 
    /// feed from this stream, in case of audio data is ready to be pushed towards 
    /// this instance as well. No special required format during this configuration 
    /// process, a list of string which renders good results and the user also finds useful is enough.
    /// </para>
    /// </summary>
    public abstract class SpeechToText : AudioReceiver
    {
        /// <summary>
        /// The format for the engine's Init and the receive format; subclasses use its
        /// packetization time to size periods.
        /// </summary>
        protected AudioFormat format;

        /// <summary>
        /// A stream containing required data for the recognition.
        /// </summary>
        protected Stream RecognitionStream { get; private set; }

        /// <summary>
        /// A stream with recent audio data, which
        /// is ready for the next feed of the STT engine.
        /// </summary>
        protected Stream BufferStream { get; private set; }

        /// <summary>
        /// Indicates whether the STT engine has recognition activity ongoing or not.
        /// </summary>
        protected bool IsRecognizing { get; private set; }

        /// <summary>
        /// Contains the STT logger instance.
        /// </summary>
        protected ILog Logger { get; private set; }

        /// <summary>
        /// The latest position in the RecognitionStream where a word was recognized or heard.
        /// It will be used to determine the starting point for the next recognition.
        /// </summary>
        protected long LastRecognizedPosition { get; private set; }

        protected object Sync { get; private set; }

        /// <summary>
        /// Number of trailing bytes of the current RecognitionStream to carry over into the next
        /// one; 0 means start fresh.
        /// </summary>
        protected abstract int CheckPrevSegmentCopyLength();


        /// <summary>
        /// The actual STT engine.
        /// </summary>
        public ISpeechToText SpeechEngine { get; private set; }

        /// <summary>
        /// Detects all the recognizable words which
        /// has been passed to the recognition resulting in a recognized
        /// argument in you recognition event handler.
        /// </summary>
        public IEnumerable<string> Choices { get; private set; }

        /// <summary>
        /// Get notified when a word is recognized.
        /// </summary>
        public event EventHandler<SpeechDetectionEventArgs> WordRecognized;

        /// <summary>
        /// Get notified when a word is hypothesized.
        /// </summary>
        public event EventHandler<SpeechDetectionEventArgs> WordHypothesized;

        /// <summary>
        /// Get notified when audio is detected.
        /// </summary>
        public event EventHandler<EventArgs> SpeechDetected;

        protected SpeechToText(AudioFormat audioFormat, IEnumerable<string> choices)
        {
            format = audioFormat;
            Choices = choices;
            IsRecognizing = false;
            LastRecognizedPosition = 0;
            Sync = new object();
            BufferStream = new MemoryStream();

            // ID comes from the base receiver, so each instance logs under its own name.
            Logger = LogManager.GetLogger("Media.SpeechToText." + ID);
            LogManager.LogWithCode(Logger, 56000);

            // With no provider or engine found, SpeechEngine and RecognitionStream stay null and
            // no receive format is set; Reset and StartRecognition then depend on ChangeSTTEngine
            // being called first.
            if (DefaultSpeechProvider.Instance == null)
            {
                return;
            }

            var defaultSTT = DefaultSpeechProvider.Instance.GetDefaultSTT();

            if (defaultSTT == null)
            {
                return;
            }

            ChangeSTTEngine(defaultSTT);
            // Reached only when an engine was set, so an instance with no engine declares no
            // receive format.
            SetReceiveFormats(new[] { format });
        }

        protected SpeechToText(IEnumerable<string> choices): this(new AudioFormat(), choices)
        {
        }

        /// <summary>
        /// Creates a new SpeechToText instance.
        /// </summary>
        /// <returns>A SpeechToText instance.</returns>
        public static SpeechToText CreateInstance()
        {
            return CreateInstance(new AudioFormat());
        }

        /// <summary>
        /// Creates a new SpeechToText instance.
        /// </summary>
        /// <param name="audioFormat">The format of the audio to be recognized.</param>
        /// <returns>A SpeechToText instance.</returns>
        public static SpeechToText CreateInstance(AudioFormat audioFormat)
        {
            // Placeholder vowel choices for callers that give no vocabulary.
            return
                CreateInstance(audioFormat,
                                new[] { "a", "e", "i", "o", "u" });
        }


        /// <summary>
        /// Creates a new SpeechToText instance.
        /// </summary>
        /// <param name="choices">The words to be detected.</param>
        /// <returns>A SpeechToText instance.</returns>
        public static SpeechToText CreateInstance(IEnumerable<string> choices)
        {
            return CreateInstance(new AudioFormat(), choices);
        }

        /// <summary>
        /// Creates a new SpeechToText instance.
        /// </summary>
        /// <param name="choices">The words to be detected.</param>
        /// <param name="mode">Continous or voice activity detection mode.</param>
        /// <returns>A SpeechToText instance.</returns>
        public static SpeechToText CreateInstance(IEnumerable<string> choices, WordDetectionMode mode)
        {
            return CreateInstance(new AudioFormat(), choices, mode);
        }

        /// <summary>
        /// Creates a new SpeechToText instance.
        /// </summary>
        /// <param name="audioFormat">The format of the audio to be recognized.</param>
        /// <param name="choices">The words to be detected.</param>
        /// <returns>A SpeechToText instance.</returns>
        public static SpeechToText CreateInstance(AudioFormat audioFormat, IEnumerable<string> choices)
        {
            // VAD is the default mode whenever none is given.
            return CreateInstance(audioFormat, choices, WordDetectionMode.VAD);
        }


        /// <summary>
        /// Creates a new SpeechToText instance.
        /// </summary>
        /// <param name="audioFormat">The format of the audio to be recognized.</param>
        /// <param name="choices">The words to be detected.</param>
        /// <param name="mode">Continous or voice activity detection mode.</param>
        /// <returns>A SpeechToText instance.</returns>
        public static SpeechToText CreateInstance(AudioFormat audioFormat, IEnumerable<string> choices, WordDetectionMode mode)
        {
            if (mode == WordDetectionMode.Continuous)
            {
                return new SpeechToTextContinuous(audioFormat, choices);
            }
            return new SpeechToTextVAD(audioFormat, choices);
        }

        ///<summary>
        /// Disposes the internal streams.
        /// </summary>
        /// <param name="disposing"> If true then the managed internal resources are also disposed.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // CloseSTT disposes RecognitionStream and sets it to null, so the check after it
                // runs only when no engine was set.
                CloseSTT();
                if (RecognitionStream != null)
                {
                    RecognitionStream.Dispose();
                    RecognitionStream = null;
                }
                if (BufferStream != null)
                {
                    BufferStream.Dispose();
                    BufferStream = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Call this method to change STT engine any time.
        /// </summary>
        public bool ChangeSTTEngine(ISpeechToText engine)
        {
            lock (Sync)
            {
                if (engine == null)
                {
                    return false;
                }
                // The old engine is unhooked and disposed before the new one is wired up, so its
                // events can no longer reach this instance.
                CloseSTT();

                try
                {
                    SpeechEngine = engine;
                    SpeechEngine.WordHypothesized += SpeechEngine_WordHypothesized;
                    SpeechEngine.WordRecognized += SpeechEngine_WordRecognized;
                    SpeechEngine.SpeechDetected += SpeechEngine_SpeechDetected;
                    SpeechEngine.RecognitionCompleted += SpeechEngine_RecognitionCompleted;
                    // Init runs after the handlers are attached, so events raised during Init are
                    // still forwarded. If Init throws, the engine stays assigned and hooked, and
                    // an empty RecognitionStream is created only when none exists.
                    SpeechEngine.Init(format, Choices);

                    RecognitionStream = new MemoryStream();

                    // The new stream begins with one byte, so its length is nonzero before any
                    // audio arrives.
                    RecognitionStream.WriteByte(3);

                    LogManager.LogWithCode(Logger, 56027, engine.Name);

                    return true;

                }
                catch (Exception e)
                {
                    LogManager.LogWithCode(Logger, 56028, engine.Name, e.Message);
                    if (RecognitionStream == null)
                    {
                        RecognitionStream = new MemoryStream();
                    }
                }
                return false;
            }
        }

        public IEnumerable<SpeechRecognizerInfo> GetRecognizers()
        {
            lock (Sync)
            {
                var recognizers = new List<SpeechRecognizerInfo>();
                if (SpeechEngine == null)
                {
                    return recognizers;
                }

                // Runs under Sync, so the engine call blocks other work on this instance until it
                // returns.
                return SpeechEngine.GetRecognizers();
            }
        }


        public bool ChangeRecognizer(string recognizerID)
        {
            lock (Sync)
            {
                if (SpeechEngine == null)
                {
                    return false;
                }

                return SpeechEngine.ChangeRecognizer(recognizerID);
            }
        }

        public void Reset()
        {
            lock (Sync)
            {
                if (SpeechEngine != null)
                {
                    // The engine is stopped before its input stream is replaced, so it never reads
                    // a disposed stream.
                    SpeechEngine.StopRecognition();
                }
                RecognitionStream.Dispose();
                RecognitionStream = new MemoryStream();

                BufferStream.Dispose();
                // LastRecognizedPosition is not reset here; CreateRecognitionStream sets it to 0
                // on the next run.
                BufferStream = new MemoryStream();
            }
        }

        private void CloseSTT()
        {
            try
            {
                if (SpeechEngine == null)
                {
                    return;
                }
                SpeechEngine.WordHypothesized -= SpeechEngine_WordHypothesized;
                SpeechEngine.WordRecognized -= SpeechEngine_WordRecognized;
                SpeechEngine.SpeechDetected -= SpeechEngine_SpeechDetected;
                SpeechEngine.RecognitionCompleted -= SpeechEngine_RecognitionCompleted;

                SpeechEngine.Dispose();
                SpeechEngine = null;

                // This runs after SpeechEngine is set to null; if it throws, the catch logs a
                // failure although the engine is already closed.
                RecognitionStream.Dispose();
                RecognitionStream = null;
                LogManager.LogWithCode(Logger, 55507, "Speech engine closed");
            }
            catch (Exception)
            {
                LogManager.LogWithCode(Logger, 56029, "Could not close speech engine");
            }

        }


        private void SpeechEngine_WordHypothesized(object sender, SpeechDetectionEventArgs e)
        {
            OnWordHypothesized(e);
        }


        private void SpeechEngine_WordRecognized(object sender, SpeechDetectionEventArgs e)
        {
            lock (Sync)
            {
                // Records how far the engine had read when the word came, which
                // CheckPrevSegmentCopyLength uses to keep only the audio after it.
                LastRecognizedPosition = RecognitionStream.Position;
            }

            // Raised outside the lock so handlers can call back into this instance without
            // blocking.
            OnWordRecognized(e);
        }

        private void SpeechEngine_SpeechDetected(object sender, EventArgs e)
        {
            OnSpeechDetected();
        }

        protected virtual void SpeechEngine_RecognitionCompleted(object sender, EventArgs e)
        {
            lock (Sync)
            {
                IsRecognizing = false;
                // Chains straight into the next recognition on whatever audio has gathered in
                // BufferStream meanwhile.
                StartRecognition();
            }
        }

        private void OnWordRecognized(SpeechDetectionEventArgs args)
        {
            if (WordRecognized != null)
            {
                WordRecognized(this, args);
            }
        }

        private void OnWordHypothesized(SpeechDetectionEventArgs args)
        {
            if (WordHypothesized != null)
            {
                WordHypothesized(this, args);
            }
        }

        private void OnSpeechDetected()
        {
            if (SpeechDetected != null)
            {
                SpeechDetected(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Builds the next input: kept tail of the old stream, then all buffered audio. Example:
        /// old length 1000 and prevSegment 300 keep bytes 700 to 999.
        /// </summary>
        private void CreateRecognitionStream()
        {
            lock (Sync)
            {
                BufferStream.Seek(0, SeekOrigin.Begin);
                var prevSegment = CheckPrevSegmentCopyLength();
                byte[] keptStream = null;
                if (prevSegment != 0)
                {
                    // The int cast limits this to streams under 2 GB.
                    var prevSegmentPos = (int)RecognitionStream.Length - prevSegment;
                    if (prevSegmentPos < 0)
                    {
                        prevSegmentPos = 0;
                    }
                    RecognitionStream.Seek(prevSegmentPos, SeekOrigin.Begin);
                    // When prevSegment is longer than the stream, the position is clamped to 0 and
                    // Read fills only part of the array, leaving trailing zero bytes.
                    keptStream = new byte[prevSegment];
                    RecognitionStream.Read(keptStream, 0, keptStream.Length);

                }

                RecognitionStream.Dispose();
                RecognitionStream = new MemoryStream();

                if (keptStream != null)
                {
                    RecognitionStream.Write(keptStream, 0, keptStream.Length);
                }

                BufferStream.CopyTo(RecognitionStream);
                BufferStream.Dispose();
                BufferStream = new MemoryStream();

                // Positions now refer to the new stream, so the old recognized position no longer
                // applies.
                LastRecognizedPosition = 0;
            }
        }

        protected virtual void StartRecognition()
        {
            // Only one recognition runs at a time; new audio waits in BufferStream until
            // RecognitionCompleted.
            if (IsRecognizing)
            {
                return;
            }

            CreateRecognitionStream();

            // With nothing carried over and nothing buffered there is nothing to send, and
            // IsRecognizing stays false.
            if (RecognitionStream.Length <= 0)
            {
                return;
            }
            IsRecognizing = true;

            try
            {
                // Writing left the position at the end; the engine must read from the start.
                RecognitionStream.Seek(0, SeekOrigin.Begin);
                SpeechEngine.StartRecognition(RecognitionStream);
            }
            catch (Exception)
            {
                // A failed start clears the flag so the next data packet or completion can try
                // again.
                IsRecognizing = false;
            }
        }
    }
}
