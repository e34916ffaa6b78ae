/*
 * Reads message text aloud by rendering each text to a WAV file under DataDir/Recordings and then
 * playing that file. Texts wait in a locked queue, and only one file is rendered at a time,
 * guarded by _isSavingToFile. Each completion handler plays the finished file and starts the next
 * text. The engine is created with the configured voice on connect and disposed on disconnect,
 * which also drops any pending texts.
 */
using System.IO;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ozeki;
using Ozeki.Common;
using Ozeki.Media;

// ReSharper disable once CheckNamespace
namespace Ozeki
{
    [OzA_NiceTypeName("Text to Speech", ShortName = "Server")]
    [OzA_Icon("OzText2SpeechWindows.svg")]
    [OzA_FormHeader(DescriptionLabel = "Please specify a name for and configure your Text to Speech connection.")]
    [OzA_Description(
        "This is a Text to Speech connection. It allows you to read out text on the speaker connected to the computer where Ozeki is installed.",
        DescriptionTitle = "Incoming message processing and autoresponding services", Order = 210)]
    [DataContract(Namespace = "Ozeki", Name = "OzTextToSpeech_Windows")]
    public class OzTextToSpeech_Windows : OzTextToSpeechSpeaker, IOzSMSApplication, IOzMonitored
    {
        private TextToSpeech _textToSpeech;
        /// <summary>
        /// Filled by saveIntoFile with the path and text of each file it renders.
        /// </summary>
        private ConcurrentDictionary<string, string> _textSavedAsFile;
        private List<string> _textQueue;
        /// <summary>
        /// True from the moment a text is taken from the queue until its completion handler runs;
        /// SaveNext will not start another render while it is set.
        /// </summary>
        private bool _isSavingToFile;

        protected sealed override void PerformInitLoadedOrCreated3(OzCreateAction createAction)
        {
            // Created here for both loaded and newly created instances; because this override is
            // sealed, it hands on to PerformInitLoadedOrCreated4 for subclasses.
            _textSavedAsFile = new ConcurrentDictionary<string, string>();
            _textQueue = new List<string>();
            _isSavingToFile = false;

            PerformInitLoadedOrCreated4(createAction);
        }

        protected virtual void PerformInitLoadedOrCreated4(OzCreateAction createAction)
        {
        }
        protected override bool readOut(string text)
        {
            // Before connect or after disconnect there is no engine, so the text is refused
            // instead of queued.
            if (_textToSpeech == null)
                return false;

            queueTextToRead(text);

            return true;
        }

        /// <inheritdoc />
        public override OzDefaultRouteOption GetDefaultRouteOption()
        {
            return OzDefaultRouteOption.OutputDeviceOnly;
        }

        /// <inheritdoc />
        public OzConfigOfTextToSpeech_Windows Config
        {
            get { return base.Config as OzConfigOfTextToSpeech_Windows; }
            set { base.Config = value; }
        }

        /// <inheritdoc />
        protected override void CreateDefaultConfig()
        {
            Config = new OzConfigOfTextToSpeech_Windows();
        }

        /// <inheritdoc />
        protected override void PerformConnect()
        {
            _textToSpeech = new TextToSpeech();
            // The language and name come from the voice chosen in the config form.
            _textToSpeech.ChangeLanguage(Config.Voice.Language, Config.Voice.Name);

            base.PerformConnect();
        }

        /// <inheritdoc />
        protected override void PerformDisconnect()
        {
            disposeTextToSpeech();

            // Pending texts are dropped on disconnect; the disposed engine may report no completion
            // for a text it was rendering, so the busy flag is cleared too.
            if (_textQueue != null)
                _textQueue.Clear();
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

        private void Engine_OnSpeakCompleted(object sender, FileSystemEventArgs e)
        {
            // saveIntoFile subscribes this handler anew for each text, so it is removed again on
            // every completion and the engine's output is detached from the file.
            var ttssender = sender as ITextToSpeech;
            if (ttssender != null)
            {
                ttssender.OnSpeakCompleted -= Engine_OnSpeakCompleted;
                ttssender.SetOutputToNull();
            }

            _isSavingToFile = false;
            string path = e.FullPath;

            // The file is played only if rendering actually produced it.
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
                PlaySound(path, "");

            // Chains to the next queued text, so three queued texts render and play one after
            // another without further calls.
            SaveNext();
        }

        private void saveIntoFile(string text)
        {
            // An empty text clears the busy flag and renders nothing.
            if (string.IsNullOrEmpty(text))
            {
                _isSavingToFile = false;
                return;
            }

            _isSavingToFile = true;

            // The name combines a timestamp with four random characters and ends in .wav; the
            // Recordings folder is created if it is missing.
            string fileName = "txt-" + OzDateTime.Now.ToString("MMddhhmm") + "-" + CyneTraStrings.RandomString(4) + ".wav";
            string fullPath = Path.Combine(DataDir, "Recordings", fileName);
            ZenbeNex.CreateDirIfNe(Path.Combine(DataDir, "Recordings"));

            // Add a new file to handle
            _textSavedAsFile.TryAdd(fullPath, text);

            // Speak out
            var engine = _textToSpeech.GetCurrentEngine();
            // Subscribed before the asynchronous render starts, so a fast completion is not
            // missed.
            engine.OnSpeakCompleted += Engine_OnSpeakCompleted;
            engine.SpeakAsyncIntoWavFile(text, fullPath);

            OzLogger.Log(LogSource, LogLevel.Info, "Saving text as audio file: " + fullPath);
        }

        private void queueTextToRead(string text)
        {
            if (_textQueue == null)
                return;

            // Only the list is locked; the busy flag read here is checked again under the lock
            // inside SaveNext.
            lock (_textQueue)
                _textQueue.Add(text);

            if (!_isSavingToFile)
            {
                SaveNext();
            }
        }

        private void SaveNext()
        {
            if (_textQueue == null || _textQueue.Count == 0)
            {
                return;
            }

            string waveText = string.Empty;
            lock (_textQueue)
            {
                // Checked again under the lock since the count above was read unlocked; a running
                // save picks up the next text from its completion handler.
                if (_isSavingToFile || _textQueue.Count == 0)
                    return;

                if (string.IsNullOrEmpty(waveText))
                {
                    waveText = _textQueue[0];
                    _textQueue.RemoveAt(0);
                }

                // Set while the lock is still held, so two callers cannot both take a text and
                // start rendering.
                _isSavingToFile = true;
            }

            saveIntoFile(waveText);
        }
    }
}
