/*
 * Exposes the operating system's text to speech engine as an AI model that turns message text into
 * a wav file and replies with that file as an attachment. PerformStart creates the speech engine
 * and selects the configured voice. speak then starts asynchronous synthesis into a new file under
 * the data directory and blocks on a ManualResetEvent until the engine's completion event fires or
 * ten minutes pass. The completion handler unhooks itself and releases the wait, so each call
 * subscribes once and is unsubscribed once. InSafe wraps the resulting path in a FILE_MESSAGE
 * system command and also tags the reply with it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Ozeki;
using Ozeki.AI;
using Ozeki.Media;
using Ozeki.VoIP;
using System.Threading;

namespace Ozeki
{
    /// <summary>
    /// This model is a Text to Speech Model. This type of model is able to convert text into speech.
    /// </summary>
    [OzA_NiceTypeName("Text to Speech Model", ShortName = "Txt2Speech")]
    [OzA_Icon(Icon)]
    [OzA_Description("The text to speech model makes it possible to convert text files into audio files.")]
    [DataContract(Name = "OzAIModel_TTS", Namespace = "Ozeki")]
    public class OzAIModel_TTS : OzAIModel, IOzTabpageProvider
    {
        /// <summary>
        /// Icon path of the type
        /// </summary>
        public const string Icon = "OzText2Speech.svg";

        /// <summary>
        /// Shared between threads.
        /// </summary>
        private ManualResetEvent waitForSpeech;

        /// <summary>
        /// Text to speech object.
        /// </summary>
        private TextToSpeech _textToSpeech;

        /// <summary>
        /// Voice to speech used for the text to speach model.
        /// </summary>
        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("Voice", Label = "Voice", Type = typeof(OzGPC_ComboVoiceSelector), GroupBox = "Speech", TabPage = "General", LabelPosition = OzA.LabelPosition.Above, Description = "Please select the voice you wish to use for text to speech conversions.", CSSStyle = "width: 285px;", Popup = "Voice packages can be installed in your base Operating System.")]
        public VoiceInfo Voice { get; set; }

        /// <summary>
        /// The properties that an object should have to be created when it will be loaded can be stated here.
        /// </summary>
        protected override void InitLoadedOrCreated2(OzCreateAction createAction)
        {
        }

        /// <summary>
        /// The model returns false
        /// </summary>
        /// <returns></returns>
        public override bool UseChatHistory()
        {
            // Text is converted exactly as given, so chat history, the patience message and the
            // system prompt are all turned off.
            return false;
        }

        /// <summary>
        /// The model always returns false.
        /// </summary>
        public override bool UsePatienceMessage()
        {
            return false;
        }

        /// <summary>
        /// The model always returns false.
        /// </summary>
        public override bool UseSystemPrompt()
        {
            return false;
        }

        /// <summary>
        /// This function makes it possible to convert incoming messages into speech a returns a reply message.
        /// </summary>
        /// <param name="receivedMessage"></param>
        /// <param name="chatHistory"></param>
        /// <param name="replyMessage"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        protected override bool InSafe(OzMessage receivedMessage, OzChatHistory chatHistory, out OzMessage replyMessage, out string error)
        {
            var r = receivedMessage.Text;
            // If synthesis cannot start or times out, no reply is produced and the error from
            // speak is passed through.
            if (!speak(r, out var absolutePath, out error))
            {
                replyMessage = null;
                return false;
            }

            replyMessage = CreateReplyMessage(receivedMessage, null);

            // Send back the file as an attachment
            var convId = OzConversation.CreateID(replyMessage);
            // The reply text carries a serialized FILE_MESSAGE command. Its CONTENT and StoredName
            // both point to the wav file, and its CONVID links it to the reply's conversation. The
            // same path is also tagged as the first attachment.
            var t = new OzMessageSystem()
            {
                Command = "FILE_MESSAGE",
            };
            t.Params.TryAdd("CONTENT", absolutePath);
            t.Params.TryAdd("CONVID", convId);
            t.Params.TryAdd("StoredName", absolutePath);
            replyMessage.Text = (t.ToString());
            replyMessage.Tags.AddTag("Attachment_Path__1", absolutePath);

            error = null;
            return true;
        }

        /// <summary>
        /// Say text and return the path of the wave file.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="absolutePath"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        private bool speak(string text, out string absolutePath, out string error)
        {
            // absolutePath is set up front so the out parameter has a value on the early failure
            // return.
            absolutePath = string.Empty;

            if (_textToSpeech == null)
            {
                error = "The text to speech engine is not initialzed.";
                return false;
            }

            // File names combine a month-day-hour-minute stamp with four random characters, so
            // files created within the same minute are told apart by the random part.
            var filename = "txt-" + OzDateTime.Now.ToString("MMddhhmm") + "-" + CyneTraStrings.RandomString(4) + ".wav";
            var dir = Path.Combine(ZenbeNex.DataDir, "AI", "TextToSpeech");
            absolutePath = Path.Combine(dir, filename);
            ZenbeNex.CreateDirIfNe(dir);

            // The event is created on the first call and then reused. Reset clears the signal left
            // by the previous synthesis, so WaitOne really waits for this one.
            if (waitForSpeech == null)
            {
                waitForSpeech = new ManualResetEvent(false);
            }

            waitForSpeech.Reset();

            var e = _textToSpeech.GetCurrentEngine();
            // The handler is attached before SpeakAsyncIntoWavFile, so a completion raised
            // straight away is not missed.
            e.OnSpeakCompleted += Engine_OnSpeakCompleted;
            e.SpeakAsyncIntoWavFile(text, absolutePath);

            // WaitOne returns false only when ten minutes pass without the completion handler
            // calling Set.
            var mins = 10;
            if (!waitForSpeech.WaitOne(TimeSpan.FromMinutes(mins)))
            {
                error = "No response received for " + mins + " minutes from the text to speech engine.";
                return false;
            }

            error = null;
            return true;
        }

        /// <summary>
        /// Action to perform when the speech has been written into the wave file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Engine_OnSpeakCompleted(object sender, FileSystemEventArgs e)
        {
            // The engine is taken from sender, and removing the handler here keeps a later speak
            // call from stacking a second subscription. The output is set to null before Set wakes
            // the thread waiting in speak.
            var eng = sender as ITextToSpeech;
            eng.OnSpeakCompleted -= Engine_OnSpeakCompleted;
            eng.SetOutputToNull();

            waitForSpeech.Set();
        }


        /// <summary>
        /// The start procedure to initialize the solver.
        /// </summary>
        /// <param name="error"></param>
        /// <returns></returns>
        protected override bool PerformStart(out string error)
        {
            try
            {
                // A new engine is created on each start and switched to the saved voice's language
                // and name. A null Voice throws here, and the exception is reported as the error.
                _textToSpeech = new TextToSpeech();
                _textToSpeech.ChangeLanguage(Voice.Language, Voice.Name);
                error = (string.Empty);
                return true;
            }
            catch (Exception ex)
            {
                error = ("Could not start speech recognition model. " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// This procedure will be called when we shut down the AI model.
        /// </summary>
        protected override void PerformStop()
        {
            // Stop is called only when an engine exists. Clearing the field makes speak report the
            // engine as not initialised until the next start.
            _textToSpeech?.Stop();
            _textToSpeech = null;
        }

        /// <summary>
        /// Create tabs to edit some of the model parameters
        /// http://localhost:9515/index.cgi?Mod=Core.OzConfig&Page=iOzAIModel_Edit&FilePath=Models/Summarizer.config&edit_Type_InfoText_svc=En
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            return base.GetTabs(r);
        }
    }
}
