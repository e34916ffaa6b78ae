/*
 * Connects a microphone and speaker to the messaging system. Recognized speech can be filtered by
 * a start phrase and wrapped in a prompt template, then goes out as a message from this
 * connection. Incoming messages are read aloud. PerformConnect starts the speech-to-text server,
 * then the text-to-speech server, and only then attaches the recognition handler;
 * PerformDisconnect detaches it again. Models are persisted by name and looked up on every read.
 */
using System.Linq.Expressions;
using System.Runtime.Serialization;
using Ozeki.Ext.AI;

namespace Ozeki
{
    [OzA_NiceTypeName("AI Speaker", ShortName = "Speaker")]
    [OzA_Icon(Icon)]
    [OzA_Description("Communicate with your microphone and speaker using speech recognition and speech synthesis",
        DescriptionTitle = "Voice connection", Order = -890)]
    [DataContract(Name = "OzC_AISpeaker", Namespace = "Ozeki")]
    public class OzC_AISpeaker : OzC, IOzSMSNetConnection, IOzMonitored
    {
        public const string Icon = "Speech_to_Text.svg";

        public override string CreateName(Type t) => OzManagedItem_NameMaker.CreateNameByType(t, this);

        protected override bool IsLogToFile() => true;

        /// <summary>
        /// Compared case-insensitively with the start of the trimmed recognized text, and only when
        /// UseCallSign is set.
        /// </summary>
        [DataMember]
        [OzA_Form("CallSign", Label = "Start phrase", TabPage = "AI",
            Order = 82,
            Description = "Only listen to questions starting with the following text:",
            GroupBox = "Start phrase",
            Type = typeof(OzGPC_TextBox))]
        public string CallSign { get; set; }

        [DataMember]
        [OzA_Form("useCallSign", GroupBox = "Start phrase", TabPage = "AI", Order = 82, Label = "",
            LabelPosition = OzA.LabelPosition.After, Type = typeof(OzGPC_CheckBox), After = "Use start phrase")]
        public bool UseCallSign { get; set; }


        /// <summary>
        /// Template for the outgoing text, where each {prompt} is replaced with the recognized
        /// text. A template without the placeholder sends its own text and leaves the recognized
        /// words out.
        /// </summary>
        [DataMember]
        [OzA_Form(nameof(Prompt), Label = "Start phrase", TabPage = "AI",
            GroupBox = "Instruction",
            Order = 83,
            Description = "Forward the recognized text as the following prompt",
            Type = typeof(OzGPC_TextBox))]
        public string Prompt { get; set; }

        [DataMember]
        [OzA_Form("usePrompt", GroupBox = "Instruction", TabPage = "AI", Order = 84, Label = "",
            LabelPosition = OzA.LabelPosition.After, Type = typeof(OzGPC_CheckBox), After = "Use prompt")]
        public bool UsePrompt { get; set; }


        /// <summary>
        /// Only the model's name is persisted, and STTModel resolves it against the model manager
        /// on every read.
        /// </summary>
        [DataMember] private string _speechToTextModelID;

        [OzA_Form("STTModelPath", Label = "Speech to text model", GroupBox = "AI speech", TabPage = "General",
            Order = 60, Type = typeof(OzGPC_ComboBox4GlobalItemManager<OzAIModel>),
            Description = "Use the following AI model to convert speech into text")]
        public OzAIModel STTModel
        {
            get
            {
                // Returns the first model with a matching name, or null when none matches, for
                // example after the model was renamed or removed. That null is then what
                // PerformConnect hands to the speech-to-text server.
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
        /// Persisted name of the text-to-speech model, resolved by TTSModel in the same way as the
        /// speech-to-text one.
        /// </summary>
        [DataMember] private string _text2SpeechModelID;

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


        [OzA_Form("TextToSpeech_Server", TabPage = "TTS", Order = 22)]
        [DataMember]
        public OzConf_TextToSpeech_Server Conf_TextToSpeech_Server { get; set; }


        [OzA_Form("SpeechToText_Server", TabPage = "Voice", Order = 22)]
        [DataMember]
        public OzConf_SpeechToText_Server Conf_SpeechToText_Server { get; set; }

        /// <summary>
        /// Fills in defaults after creation or load; a missing TTS config gets the current default
        /// output device.
        /// </summary>
        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            base.PerformInitLoadedOrCreated(createAction);

            if (Conf_TextToSpeech_Server == null)
            {
                Conf_TextToSpeech_Server = OzTextToSpeech_Server.GetDefaultConf();
            }

            // A loaded item with an empty start phrase is reset as well, which also switches
            // UseCallSign off.
            if (createAction == OzCreateAction.Created || string.IsNullOrEmpty(CallSign))
            {
                CallSign = "Hey George";
                UseCallSign = false;
            }

            // The prompt gets a default only on creation, so a prompt the user cleared stays
            // empty, and the bare text is sent instead.
            if (createAction == OzCreateAction.Created)
            {
                Prompt = "Give a short answer, {prompt}";
                UsePrompt = false;
            }
        }

        /// <summary>
        /// Incoming messages are spoken, not forwarded, and Accepted is returned whatever Say
        /// reports.
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            OzMessage msg = task.Message;
            if (msg == null)
            {
                return OzProcResult.Ignored;
            }

            TextToSpeech.Say(msg.Text);
            return OzProcResult.Accepted;
        }

        /// <summary>
        /// Raised by the speech-to-text server with recognized text, which it turns into an
        /// outgoing message from this connection.
        /// </summary>
        private void SpeechRecognitionServer_OnTextAvailable(object sender, OzEventArgs<string> e)
        {
            var text = e.Item.Trim();

            // With the start phrase on, speech that does not begin with it is logged at Notice
            // level and ignored.
            if (UseCallSign && !startsWithCallSign(text))
            {
                OzLogger.Log(LogSource, LogLevel.Notice,
                    "This text does not start with our call sign '" + CallSign + "'. " + text);
                return;
            }

            if (UseCallSign)
            {
                // Cuts CallSign.Length characters and then one leading comma. For example, 'Hey
                // George, what time is it' gives 'what time is it', while 'Hey George.' leaves
                // '.', which is shorter than two characters, so nothing is sent.
                text = text.Trim().Substring(CallSign.Length).Trim();
                if (text.StartsWith(","))
                {
                    text = text.Substring(1).Trim();
                }

                if (text.Length < 2)
                {
                    OzLogger.Log(LogSource, LogLevel.Notice,
                        "The text is empty after we have removed '" + CallSign + "'.");
                    return;
                }
            }

            var msg = new OzMessage();
            // Sender connection and sender address are both this connection's ID; no recipient is
            // set here.
            msg.FromConnection = ID;
            msg.FromAddress = ID;

            if (UsePrompt && !string.IsNullOrEmpty(Prompt))
            {
                msg.Text = Prompt.Replace("{prompt}", text.Trim());
            }
            else
            {
                msg.Text = text.Trim();
            }


            var task = new OzMessageDeliveryTask(msg);
            Msg.Out(task);
        }

        /// <summary>
        /// Matches case-insensitively, first with the invariant culture and then by lowercasing
        /// both strings.
        /// </summary>
        private bool startsWithCallSign(string text)
        {
            text = text.Trim();

            if (text.StartsWith(CallSign, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            if (text.ToLower().StartsWith(CallSign.ToLower()))
            {
                return true;
            }

            return false;
        }

        protected override void CreatePowers()
        {
            base.CreatePowers();

            PowerHost.CreatePower<OzPowerEventLog>();
            PowerHost.CreatePower<OzPowerUninstall>();
        }

        private OzTextToSpeech_Server TextToSpeech;
        private OzSpeechToText_Server SpeechToText;

        /// <summary>
        /// Guards against a second connect; it is reset on either start failure, so a later connect
        /// tries again.
        /// </summary>
        private bool _started = false;

        /// <summary>
        /// Order matters: recognition starts first, then synthesis, and the handler is attached
        /// only when both have succeeded. A failed start therefore leaves no handler that could
        /// send messages.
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

            // On failure the error is logged and the connection reports itself disconnected, and
            // base.PerformConnect is not called.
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

            SpeechToText.OnTextAvailable += SpeechRecognitionServer_OnTextAvailable;

            base.PerformConnect();
        }

        /// <summary>
        /// Does nothing if the connection never started. The handler is detached before the base
        /// disconnect, so no recognized text is sent while the connection goes down.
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
