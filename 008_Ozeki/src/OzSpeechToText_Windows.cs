/*
 * Turns microphone audio into words for the engine. DoConnect builds a recognizer for the
 * configured word list and recognizer ID, wires the microphone to it, and forwards each word whose
 * confidence beats the configured accuracy. Incoming messages reading enable or disable, in any
 * letter case, connect or disconnect the microphone at runtime; all other messages go to the base
 * class. DoDisconnect unwires, unhooks and disposes the recognizer.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ozeki.Common;
using Ozeki.Media;

// ReSharper disable once CheckNamespace
namespace Ozeki
{
    [OzA_NiceTypeName("Speech to Text", ShortName = "Server")]
    [OzA_Icon("Speech_to_Text_Win.svg")]
    [OzA_FormHeader(DescriptionLabel = "Please specify a name for and configure your Speech to Text connection.")]
    [OzA_Description(
        "This is a Speech to Text connection. You can use this for voice recognition using the Microsoft Speech Engines.")]
    [DataContract(Namespace = "Ozeki", Name = "OzSpeechToText_Windows")]
    public class OzSpeechToText_Windows : OzSpeechToTextMicrophone
    {
        /// <summary>
        /// Tracks whether the microphone is wired to the recognizer, so repeated enable or disable
        /// messages do not connect or disconnect twice.
        /// </summary>
        private bool speechDetectionEnabled = false;

        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            // Lower-cased so that 'Enable' and 'DISABLE' also match the commands below.
            string msg = task.Message.Text.ToLowerInvariant();

            if (msg == "disable")
            {
                if (speechDetectionEnabled)
                {
                    OzLogger.Log(LogSource, LogLevel.Info, "Disable message received. Speech detection is disabled." );
                    speechDetectionEnabled = false;
                    Connector.Disconnect(Microphone, SpeechToText);
                }

                // Treated as a handled command even when detection is already off, so the text
                // never reaches the base handler.
                return OzProcResult.Done;
            }

            if (msg == "enable")
            {
                if (!speechDetectionEnabled)
                {
                    OzLogger.Log(LogSource, LogLevel.Info, "Enable message received. Speech detection is enabeld.");
                    speechDetectionEnabled = true;
                    Connector.Connect(Microphone, SpeechToText);
                }

                return OzProcResult.Done;
            }

            return base.In(task);
        }

        #region Attributes

        /// <summary>
        /// Gets the speech engines default speech to text engine.
        /// </summary>
        /// <value>A SpeechToText instance.</value>
        public Ozeki.Media.SpeechToText SpeechToText { get; private set; }

        public OzConfigOfSpeechToText_Windows Config
        {
            get { return base.Config as OzConfigOfSpeechToText_Windows; }
            set { base.Config = value; }
        }

        #endregion

        protected override void CreateDefaultConfig()
        {
            Config = new OzConfigOfSpeechToText_Windows();
        }

        protected override bool DoConnect()
        {
            // Success is decided below from the connector, the microphone and the word list, not
            // from the base call's return value.
            base.DoConnect();

            if(Connector == null || Microphone == null)
                return false;

            List<string> words = GetWordsToDetect();

            // An empty word list fails the connect, because the recognizer is created from these
            // words.
            if(words.Count==0){
                OzLogger.Log(M.LogSource, LogLevel.Error, "No words to detect! Please add some detectable words you wish to recognize.");
                return false;
            }

            OzLogger.Log(M.LogSource, LogLevel.Info, "Initialized with " + words.Count + " words.");

            // Initialize Ozeki SpeechToText
            this.SpeechToText = Ozeki.Media.SpeechToText.CreateInstance(words);
            string recognizer_id = this.Config.RecognizerID;

            // Instantiate the speech engine
            var ozekiStt = this.SpeechToText.SpeechEngine as DefaultSpeechToText;
            if (ozekiStt == null)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "No speech engine initialized!");
                return false;
            }

            if (ozekiStt.Initialized)
            {
                ozekiStt.ChangeRecognizer(recognizer_id);
            }
            else
            {
                // Initialize the speech engine
                ozekiStt.InitSTT(recognizer_id);
            }

            // Add event handler for speech recognition
            this.SpeechToText.WordRecognized += SpeechToText_WordRecognized;

            // Detection is marked on before wiring, matching the state that the enable and disable
            // messages check.
            speechDetectionEnabled = true;

            // Connect the microphone to the speech to text
            Connector.Connect(Microphone, SpeechToText);

            return true;
        }

        /// <summary>
        /// Event handler of the Speech To Text engine.
        /// </summary>
        /// <param name="sender">the sender of the object.</param>
        /// <param name="e">the args of the event.</param>
        private void SpeechToText_WordRecognized(object sender, SpeechDetectionEventArgs e)
        {
            // Confidence arrives as a fraction and is scaled to percent. For example, 0.85 becomes
            // 85, which passes a level of 40 but not 90; a value equal to the level does not pass.
            double confidence = e.Confidence * 100;
            OzLogger.Log(M.LogSource, LogLevel.Info, "Word recognized: '" + e.Word + "' with accuracy: " + confidence + "%");

            if (confidence > Config.AccuracyLevel)
            {
                this.Out_ToEngine(e.Word);
            }
        }

        protected override bool DoDisconnect()
        {
            bool success = base.DoDisconnect();

            // Unwiring before disposal stops audio from reaching the recognizer while it is being
            // torn down.
            Connector.Disconnect(Microphone, SpeechToText);

            if (SpeechToText != null)
            {
                this.SpeechToText.WordRecognized -= SpeechToText_WordRecognized;
                SpeechToText.Dispose();
                SpeechToText = null;
            }

            return success;
        }
    }
}
