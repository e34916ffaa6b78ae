/*
 * Recognizes spoken words from a microphone and forwards sufficiently confident matches to the
 * engine as messages. DoConnect builds a recognizer over the configured word list, selects the
 * configured recognizer, subscribes to its recognitions and links the microphone to it through
 * Connector. DoDisconnect removes that link and disposes the recognizer. In between, incoming
 * "disable" and "enable" messages only cut or restore the microphone link, tracked by
 * speechDetectionEnabled, so the recognizer stays alive while paused.
 */
using Ozeki.Common;
using Ozeki.Media;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Speech to Text", ShortName = "STT Server")]
    [OzA_Icon("Speech_to_Text_Win.svg")]
    [OzA_FormHeader(
        DescriptionLabel = "Please specify a name for and configure your Speech to Text connection."
    )]
    [OzA_Description(
        "This is a Speech to Text connection. You can use this for voice recognition using the Microsoft Speech Engines."
    )]
    [DataContract(Name = "OzC_SpeechToText_Windows", Namespace = "Ozeki")]
    public class OzC_SpeechToText_Windows : OzSpeechToTextMicrophone
    {
        /// <summary>
        /// Ozeki Speech to text object
        /// </summary>
        public Ozeki.Media.SpeechToText SpeechToText { get; private set; }
        /// <summary>
        /// Connection configuration
        /// </summary>
        public OzConfigOfSpeechToText_Windows Config
        {
            get => base.Config as OzConfigOfSpeechToText_Windows;
            set => base.Config = value;
        }

        /// <summary>
        /// Tracks whether the microphone is currently linked to the recognizer, so repeated enable
        /// or disable messages do not connect or disconnect twice.
        /// </summary>
        bool speechDetectionEnabled = false;

        protected override void CreateDefaultConfig()
        {
            Config = new OzConfigOfSpeechToText_Windows();
        }

        public override string CreateName(System.Type t)
        {
            return OzManagedItem_NameMaker.CreateNameByType(t, this);
        }

        /// <summary>
        /// Connect
        /// </summary>
        protected override bool DoConnect()
        {
            base.DoConnect();

            // The base connect has already run at this point; a missing connector or microphone
            // still fails the connect before any recognizer is built.
            if (Connector == null || Microphone == null)
            {
                return false;
            }

            var words = GetWordsToDetect();

            // An empty word list fails the connect, since the recognizer would have nothing to
            // match.
            if (words.Count == 0)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "No words to detect! Please add some detectable words you wish to recognize.");
                return false;
            }

            OzLogger.Log(M.LogSource, LogLevel.Information, "Initialized with " + words.Count + " words.");
            SpeechToText = Ozeki.Media.SpeechToText.CreateInstance(words);
            string speechRecognizer = Config.RecognizerID;

            // The recognizer choice below needs the concrete DefaultSpeechToText engine, so any
            // other engine type fails the connect.
            if (!(SpeechToText.SpeechEngine is DefaultSpeechToText defaultSpeechToText))
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "No speech engine initialized!");
                return false;
            }

            // An engine that is already initialized only switches to the configured recognizer;
            // otherwise it is initialized with it.
            if (defaultSpeechToText.Initialized)
            {
                defaultSpeechToText.ChangeRecognizer(speechRecognizer);
            }
            else
            {
                defaultSpeechToText.InitSTT(speechRecognizer);
            }
            // The handler is attached and the flag set before the microphone is linked, so words
            // recognized as soon as audio flows are handled.
            SpeechToText.WordRecognized += SpeechToText_WordRecognized;
            speechDetectionEnabled = true;
            Connector.Connect(Microphone, SpeechToText);

            return true;
        }

        private void SpeechToText_WordRecognized(object sender, SpeechDetectionEventArgs e)
        {
            // Confidence is scaled to a percentage and must be strictly above AccuracyLevel: a
            // confidence of 0.82 gives 82, which passes a level of 80 but not a level of 82.
            var accuracyPercent = e.Confidence * 100.0;
            OzLogger.Log(M.LogSource, LogLevel.Information, "Word recognized: '" + e.Word + "' with accuracy: " + accuracyPercent + "%");

            if (accuracyPercent > Config.AccuracyLevel)
            {
                Out_ToEngine(e.Word);
            }
        }

        protected override bool DoDisconnect()
        {
            var ok = base.DoDisconnect();

            // The microphone is unlinked before the recognizer is unsubscribed and disposed;
            // clearing the reference makes a later connect build a fresh recognizer.
            Connector.Disconnect(Microphone, SpeechToText);
            if (SpeechToText != null)
            {
                SpeechToText.WordRecognized -= SpeechToText_WordRecognized;
                SpeechToText.Dispose();
                SpeechToText = null;
            }
            return ok;
        }

        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            // Commands are matched case-insensitively on the whole text, so "Disable" counts but
            // "disable now" does not.
            string m = task.Message.Text.ToLowerInvariant();
            if (m == "disable")
            {
                if (speechDetectionEnabled)
                {
                    OzLogger.Log(LogSource, LogLevel.Information, "Disable message received. Speech detection is disabled.");
                    speechDetectionEnabled = false;
                    // Only the microphone link is cut; the recognizer and its subscription remain,
                    // so "enable" can relink without rebuilding anything.
                    Connector.Disconnect(Microphone, SpeechToText);
                }
                // Command messages are consumed here even when they change nothing; every other
                // text goes to the base handling.
                return OzProcResult.Processed;
            }

            if (m == "enable")
            {
                if (!speechDetectionEnabled)
                {
                    OzLogger.Log(LogSource, LogLevel.Information, "Enable message received. Speech detection is enabeld.");
                    speechDetectionEnabled = true;
                    Connector.Connect(Microphone, SpeechToText);
                }
                return OzProcResult.Processed;
            }

            return base.In(task);
        }

    }
}
