/*
 * Voice front end for the AI chat bot: recognized speech becomes a question for the bot, and the
 * bot's replies are spoken. It follows OzC_AISpeaker's start phrase, model lookup and server start
 * order. Unlike OzC_AISpeaker, it feeds recognized text into its own In instead of sending it out,
 * always adds the prefix 'Give a short answer, ', and overrides Out so that replies go to
 * text-to-speech.
 */
using NAudio.Wave;
using Ozeki.Base;
using Ozeki.Ext.AI;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Linq.Expressions;

namespace Ozeki
{
    [OzA_NiceTypeName("AI Voice Bot", ShortName = "AI Voice")]
    [OzA_Icon(Icon)]
    [OzA_Description("An AI bot is able to communicate with you in voice using your Microphone and Speaker",
        DescriptionTitle = "Chat bots", Order = 9)]
    [DataContract(Name = "OzC_ChatBotAI_Voice", Namespace = "Ozeki")]
    public class OzC_ChatBotAI_Voice : OzC_ChatBotAI
    {
        public const string Icon = "Speech_to_Text.svg";

        /// <summary>
        /// Searched for anywhere in the recognized text, case-insensitively, and only when
        /// UseCallSign is set.
        /// </summary>
        [DataMember]
        [OzA_Form(nameof(CallSign), Label = "Start phrase", TabPage = "AI",
            Order = 82,
            Description = "Only answer questions starting with the following text:",
            GroupBox = "Start phrase",
            Type = typeof(OzGPC_TextBox))]
        public string CallSign { get; set; }

        [DataMember]
        [OzA_Form("useCallSign", GroupBox = "Start phrase", TabPage = "AI", Order = 82, Label = "",
            LabelPosition = OzA.LabelPosition.After, Type = typeof(OzGPC_CheckBox), After = "Use start phrase")]
        public bool UseCallSign { get; set; }

        /// <summary>
        /// Persisted name of the speech-to-text model. STTModel looks it up on each read and yields
        /// null when no model has that name.
        /// </summary>
        [DataMember]
        private string _speechToTextModelID;

        [OzA_Form("STTModelPath", Label = "Speech to text model", GroupBox = "AI speech", TabPage = "General",
            Order = 60, Type = typeof(OzGPC_ComboBox4GlobalItemManager<OzAIModel>),
            Description = "Use the following AI model to convert speech into text")]
        public OzAIModel STTModel
        {
            get
            {
                var items = OzAIModelManager.Instance.Select()
                    .Where(x => x.Name == _speechToTextModelID).Query();

                if (items.Count() == 0)
                {
                    return null;
                }

                return items[0];
            }
            set { _speechToTextModelID = value.Name; }
        }

        /// <summary>
        /// Persisted name of the text-to-speech model, resolved by TTSModel in the same way.
        /// </summary>
        [DataMember]
        private string _text2SpeechModelID;

        [OzA_Form("TTSModelPath", Label = "Text to speech model", GroupBox = "AI speech", TabPage = "General",
            Order = 60, Type = typeof(OzGPC_ComboBox4GlobalItemManager<OzAIModel>),
            Description = "Use the following AI model to convert text back to speech")]
        public OzAIModel TTSModel
        {
            get
            {
                var items = OzAIModelManager.Instance.Select()
                    .Where(x => x.Name == _text2SpeechModelID).Query();

                if (items.Count() == 0)
                {
                    return null;
                }

                return items[0];
            }
            set { _text2SpeechModelID = value.Name; }
        }


        [OzA_Form("TextToSpeech_Server", TabPage = "Voice", Order = 22)]
        [DataMember]
        public OzConf_TextToSpeech_Server Conf_TextToSpeech_Server { get; set; }

        [OzA_Form("SpeechToText_Server", TabPage = "Voice", Order = 22)]
        [DataMember]
        public OzConf_SpeechToText_Server Conf_SpeechToText_Server { get; set; }


        /// <summary>
        /// Overridden only to attach a form field with this label and help text; the value is still
        /// stored by the base class.
        /// </summary>
        [OzA_Form("Model", Label = "Text reply model", GroupBox = "AI response", TabPage = "General",
            Order = 64, Type = typeof(OzGPC_ComboBox4GlobalItemManager<OzAIModel>),
            Description = "Use the following AI model to generate the reply. This should be a text to text LLM.")]
        public override OzAIModel AIModel
        {
            get => base.AIModel;
            set => base.AIModel = value;
        }

        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            base.PerformInitLoadedOrCreated(createAction);

            if (Conf_TextToSpeech_Server == null)
            {
                Conf_TextToSpeech_Server = OzTextToSpeech_Server.GetDefaultConf();
            }

            // Sets the default start phrase on creation and also for a loaded item whose phrase is
            // empty, which switches UseCallSign off as well.
            if (createAction == OzCreateAction.Created || string.IsNullOrEmpty(CallSign))
            {
                CallSign = "Hey George";
                UseCallSign = false;
            }
        }


        private void SpeechRecognitionServer_OnTextAvailable(object sender, OzEventArgs<string> e)
        {
            var text = e.Item.Trim();

            if (UseCallSign)
            {
                // The phrase may occur anywhere in the text, and everything before it is dropped
                // too.
                var indexOfStart = text.ToLowerInvariant().IndexOf(CallSign.ToLowerInvariant());

                if (indexOfStart < 0)
                {
                    OzLogger.Log(LogSource, LogLevel.Notice,
                        "This text does not start with our call sign '" + CallSign + "'. " + text);
                    return;
                }

                // Keeps what follows the phrase, and the regex then strips leading non-word
                // characters. For example, 'um hey george, tell me a joke' finds the phrase at
                // index 3, keeps ', tell me a joke', and ends with 'tell me a joke'.
                text = text.Substring(indexOfStart + CallSign.Length, text.Length - indexOfStart - CallSign.Length);
                text = Regex.Replace(text, @"^\W*", "").Trim();

                // Fewer than two characters left, such as a single letter after the phrase, means
                // there is nothing to ask, so the text is ignored.
                if (text.Length < 2)
                {
                    OzLogger.Log(LogSource, LogLevel.Notice,
                        "The text is empty after is have removed '" + CallSign + "'.");
                    return;
                }
            }

            // The message is addressed from and to this connection and passed straight to In, so
            // the bot handles it itself. The prefix is always added, because this class has no
            // prompt setting.
            var task = new OzMessageDeliveryTask(new OzMessage()
                {
                    FromConnection = ID,
                    FromAddress = ID,
                    ToAddress = ID,
                    ToConnection = ID,
                    Text = "Give a short answer, " + text.Trim()
                }
            );

            In(task);
        }

        /// <summary>
        /// Messages passed to Out are spoken instead of delivered, and a null message is ignored.
        /// </summary>
        protected override void Out(OzMessage msg)
        {
            if (msg == null)
            {
                return;
            }

            TextToSpeech.Say(msg.Text);
        }

        private OzTextToSpeech_Server TextToSpeech;
        private OzSpeechToText_Server SpeechToText;

        /// <summary>
        /// Prevents a second start; it is cleared on a start failure, so a later connect can retry.
        /// </summary>
        private bool _started = false;

        /// <summary>
        /// Starts recognition first and then synthesis, logging either failure and reporting it as
        /// a disconnect. The recognition handler is attached last, after base.PerformConnect has
        /// run.
        /// </summary>
        protected override void PerformConnect()
        {
            if (_started) return;
            _started = true;

            SpeechToText = new OzSpeechToText_Server();
            SpeechToText.LogSource = LogSource;
            SpeechToText.Model = STTModel;
            SpeechToText.Config = Conf_SpeechToText_Server;

            string error;

            if (!SpeechToText.Start(out error))
            {
                OzLogger.Log(LogSource, LogLevel.Error, error);
                _started = false;
                CallOnDisconnected();
                return;
            }

            TextToSpeech = new OzTextToSpeech_Server();
            TextToSpeech.Model = TTSModel;
            TextToSpeech.LogSource = LogSource;
            TextToSpeech.Config = Conf_TextToSpeech_Server;

            if (!TextToSpeech.Start(out error))
            {
                OzLogger.Log(LogSource, LogLevel.Error, error);
                _started = false;
                CallOnDisconnected();
                return;
            }


            base.PerformConnect();

            SpeechToText.OnTextAvailable += SpeechRecognitionServer_OnTextAvailable;
        }

        /// <summary>
        /// Does nothing unless the connection started. Detaching the handler first stops new
        /// recognized text from reaching the bot during the base disconnect.
        /// </summary>
        protected override void PerformDisconnect()
        {
            if (!_started) return;
            SpeechToText.OnTextAvailable -= SpeechRecognitionServer_OnTextAvailable;

            base.PerformDisconnect();
            _started = false;
        }
    }
}
