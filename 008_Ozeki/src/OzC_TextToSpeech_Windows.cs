/*
 * Reads texts aloud by rendering each one into a wav file and then playing that file. ReadOut adds
 * texts to a queue, and only one text is rendered at a time, guarded by _isSavingToFile. When the
 * engine reports completion, the handler plays the file and pulls the next text, so the queue
 * drains as a chain of render, complete and play steps. The engine exists only between
 * PerformConnect and PerformDisconnect, while the queue and the file map are created at load or
 * creation.
 */
using Ozeki.Common;
using Ozeki.Media;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Text to Speech", ShortName = "TTS Server")]
    [OzA_Icon("OzText2SpeechWindows.svg")]
    [OzA_FormHeader(
        DescriptionLabel = "Please specify a name for and configure your Text to Speech connection."
    )]
    [OzA_Description(
        "This is a Text to Speech connection. It allows you to read out text on the speaker connected to the computer where Ozeki is installed.",
        DescriptionTitle = "Incoming message processing and autoresponding services",
        Order = 210
        )]
    [DataContract(Name = "OzC_TextToSpeech_Windows", Namespace = "Ozeki")]
    public class OzC_TextToSpeech_Windows : OzC_TextToSpeechSpeaker, IOzSMSApplication, IOzMonitored
    {
        private Ozeki.Media.TextToSpeech _textToSpeech;
        /// <summary>
        /// Maps each generated wav path to the text rendered into it; this class adds entries and
        /// never removes them.
        /// </summary>
        private ConcurrentDictionary<string, string> _textSavedAsFile;
        private List<string> _textQueue;
        /// <summary>
        /// True while the engine is rendering a text; new texts are then only queued and picked up
        /// later by the completion handler.
        /// </summary>
        private bool _isSavingToFile;

        public override OzDefaultRouteOption GetDefaultRouteOption()
        {
            return OzDefaultRouteOption.SendMessageToAllRoutes;
        }

        /// <summary>
        /// Connection configuration
        /// </summary>
        public OzConfigOfTextToSpeech_Windows Config
        {
            get => base.Config as OzConfigOfTextToSpeech_Windows;
            set => base.Config = value;
        }

        protected override void CreateDefaultConfig()
        {
            Config = new OzConfigOfTextToSpeech_Windows();
        }

        protected override void PerformConnect()
        {
            // The engine is created and its voice chosen from Config before the base connect runs,
            // so it is ready when the connection comes up.
            _textToSpeech = new Ozeki.Media.TextToSpeech();
            _textToSpeech.ChangeLanguage(Config.Voice.Language, Config.Voice.Name);
            base.PerformConnect();
        }

        protected override void PerformDisconnect()
        {
            disposeTextToSpeech();
            // Pending texts are dropped on disconnect so they are not read after a reconnect. The
            // disposed engine may report no completion for a text it was rendering, so the busy flag
            // is cleared here.
            _textQueue?.Clear();
            _isSavingToFile = false;
            base.PerformDisconnect();
        }

        private void disposeTextToSpeech()
        {
            if (_textToSpeech == null)
                return;

            _textToSpeech.Dispose();
            _textToSpeech = null;
        }

        protected override bool ReadOut(string text)
        {
            // Before connect or after disconnect there is no engine, so the text is refused with
            // false instead of being queued.
            if (_textToSpeech == null)
            {
                return false;
            }
            queueTextToRead(text);
            return true;
        }

        private void queueTextToRead(string text)
        {
            // The queue exists only after PerformInitLoadedOrCreated3 has run; before that the
            // text is dropped without notice.
            if (_textQueue == null)
            {
                return;
            }
            lock (_textQueue)
            {
                _textQueue.Add(text);
            }

            // While a render is running, the completion handler will reach this text, so no second
            // render is started here.
            if (_isSavingToFile)
            {
                return;
            }

            SaveNext();
        }

        private void SaveNext()
        {
            // The count is checked again under the lock, since another thread may empty the queue
            // between the two checks.
            if (_textQueue == null || _textQueue.Count == 0)
            {
                _isSavingToFile = false;
                return;
            }

            var currentText = string.Empty;
            lock (_textQueue)
            {
                if (_textQueue.Count == 0)
                {
                    return;
                }

                if (string.IsNullOrEmpty(currentText))
                {
                    // Texts are taken oldest first.
                    currentText = _textQueue[0];
                    _textQueue.RemoveAt(0);
                }
            }
            saveIntoFile(currentText);
        }

        private void saveIntoFile(string text)
        {
            // An empty text clears the busy flag without rendering, so texts still queued behind
            // it wait until the next queueTextToRead call starts SaveNext.
            if (string.IsNullOrEmpty(text))
            {
                _isSavingToFile = false;
                return;
            }
            _isSavingToFile = true;

            // The name is "txt-", then month, day, 12-hour hour and minute, a dash, four random
            // characters and ".wav"; because "hh" is the 12-hour clock, the same minute in the
            // morning and afternoon gives the same time part, and only the random part tells such
            // names apart.
            var filenameRelative = "txt-" + OzDateTime.Now.ToString("MMddhhmm") + "-" + CyneTraStrings.RandomString(4) + ".wav";
            var fileNameFull = Path.Combine(DataDir, "Recordings", filenameRelative);
            ZenbeNex.CreateDirIfNe(Path.Combine(DataDir, "Recordings"));
            _textSavedAsFile.TryAdd(fileNameFull, text);

            ITextToSpeech engine = _textToSpeech.GetCurrentEngine();
            // The handler is attached for each render and detached again in
            // Engine_OnSpeakCompleted, so each completion is handled once.
            engine.OnSpeakCompleted += Engine_OnSpeakCompleted;
            engine.SpeakAsyncIntoWavFile(text, fileNameFull);

            OzLogger.Log(LogSource, LogLevel.Information, "Saving text as audio file: " + fileNameFull);
        }

        private void Engine_OnSpeakCompleted(object sender, FileSystemEventArgs e)
        {
            (sender as ITextToSpeech).OnSpeakCompleted -= Engine_OnSpeakCompleted;
            (sender as ITextToSpeech).SetOutputToNull();
            _isSavingToFile = false;

            var filePath = e.FullPath;
            // A missing or empty path skips playback but still moves on to the next queued text.
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                PlaySound(filePath, "");
            }

            SaveNext();
        }

        protected sealed override void PerformInitLoadedOrCreated3(OzCreateAction createAction)
        {
            // The collections are created here rather than on connect, so they survive connect and
            // disconnect cycles; since this override is sealed, subclasses add setup through
            // PerformInitLoadedOrCreated4.
            _textSavedAsFile = new ConcurrentDictionary<string, string>();
            _textQueue = new List<string>();
            _isSavingToFile = false;
            PerformInitLoadedOrCreated4(createAction);
        }

        protected virtual void PerformInitLoadedOrCreated4(OzCreateAction createAction)
        {
        }
    }
}
