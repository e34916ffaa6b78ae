/*
 * Holds the voicemail extension's settings: recording limits, file format, greeting source, e-mail
 * notification template, and the OzML scripts for recording and for the mailbox menu. The
 * constructor fills every setting with defaults, so a freshly created extension works without
 * editing. OzVoiceMailRecordCommand reads these values for each call. The OzA_Form attributes
 * place each property on the General or Advanced tab, in the group named by the constants below.
 */
using System.Runtime.Serialization;
using Ozeki.OzAttribute;

namespace Ozeki.PBX
{
    [OzA_FormHeader(DescriptionLabel = "Voicemail is an extension which can be called when users want to listen the messages they received while they were busy.")]
    [DataContract(Name = "OzConf_C_PbxExtension_Voicemail", Namespace = "Ozeki.PBX")]
    public class OzConf_C_PbxExtension_Voicemail : OzConf_C_PbxExtension
    {
        #region [Recorded script]

        /// <summary>
        /// Default record script. OzVoiceMailRecordCommand.Execute replaces $greetingmessagemode
        /// textually with a Speak or Play element, or with nothing. It also sets $recordpath to a
        /// temp file and $format to "mp3" or "wav" as engine variables. After the greeting, a 2
        /// delay and a beep, recording runs until the inactivity limit of 5 or until any listed
        /// digit is pressed.
        /// </summary>
        const string recordScript = "<OzML>\r\n  $greetingmessagemode\r\n  <Delay>2</Delay>\r\n  <Beep></Beep>\r\n  <Record RecordPath='$recordpath' Format='$format' Inactivity='5' FinishDigits='1234567890*#'></Record>\r\n  <Speak>Your message has been saved.</Speak>\r\n</OzML>";

        #endregion

        #region [Play script]

        /// <summary>
        /// Default mailbox menu, marked repeat='true' and read one digit at a time. Key 1 plays
        /// each new voicemail and moves it into $oldvoicemailsdir, so it is heard as new only once.
        /// Key 2 plays old ones and offers deletion after each. Key 3 records a greeting to
        /// $greetingmessagefilepath. The $ names and the newvoicemails and oldvoicemails sources
        /// are resolved when the script runs.
        /// </summary>
        const string playScript = "<OzML>\r\n" +
            "  <UserInput repeat='true' digits='1'>\r\n" +
            "    <InitialCommands>\r\n" +
            "      <Speak>This is the voicemail of user $username .</Speak>\r\n" +
            "      <Speak>To listen to your new messages, press 1.</Speak>\r\n" +
            "      <Delay>1</Delay>\r\n" +
            "      <Speak>To listen to your old messages, press 2.</Speak>\r\n" +
            "      <Delay>1</Delay>\r\n" +
            "      <Speak>To record a new greeting message, press 3.</Speak>\r\n" +
            "      <Delay>2</Delay>\r\n" +
            "    </InitialCommands>\r\n" +
            "    <Inputs>\r\n" +
            "      <Input key='1'>\r\n" +
            "        <ForEach source='newvoicemails'>\r\n" +
            "          <Speak>This voicemail has been recorded at $item.date from $item.from .</Speak>\r\n" +
            "          <Play>$item.message</Play>\r\n" +
            "          <MoveFile SourceFile='$item.message' TargetDirectory='$oldvoicemailsdir'></MoveFile>\r\n" +
            "        </ForEach>\r\n" +
            "        <Speak>You have no new messages.</Speak>\r\n" +
            "      </Input>\r\n" +
            "      <Input key='2'>\r\n" +
            "        <ForEach source='oldvoicemails'>\r\n" +
            "          <Speak>This voicemail has been recorded at $item.date from $item.from .</Speak>\r\n" +
            "          <Play>$item.message</Play>\r\n" +
            "          <UserInput digits='1' timeout='3'>\r\n" +
            "            <InitialCommands>\r\n" +
            "              <Speak>To delete this message, press 1.</Speak>\r\n" +
            "            </InitialCommands>\r\n" +
            "            <Inputs>\r\n" +
            "              <Input key='1'>\r\n" +
            "                <DeleteFile>$item.message</DeleteFile>\r\n" +
            "              </Input>\r\n" +
            "            </Inputs>\r\n" +
            "          </UserInput>\r\n" +
            "        </ForEach>\r\n" +
            "        <Speak>End of old messages.</Speak>\r\n" +
            "      </Input>\r\n" +
            "      <Input key='3'>\r\n" +
            "        <Speak>Your new greeting message will be recorded. The recording will start after the beep.</Speak>\r\n" +
            "        <Delay>1</Delay>\r\n" +
            "        <Beep></Beep>\r\n" +
            "        <Record RecordPath='$greetingmessagefilepath' Format='$greetingmessagefileformat' Inactivity='5' FinishDigits='1234567890*#'></Record>\r\n" +
            "        <Speak>Your new greeting message has been saved.</Speak>\r\n" +
            "      </Input>\r\n" +
            "    </Inputs>\r\n" +
            "  </UserInput>\r\n" +
            "</OzML>";

        #endregion

        /// <summary>
        /// Defaults are a 2-second minimum length, MP3 files, and a spoken greeting. The greeting's
        /// $callee matches the callee variable that the record command sets on the OzML engine.
        /// </summary>
        public OzConf_C_PbxExtension_Voicemail()
        {
            this.MinRecordingLengthInSecs = 2;
            this.VoiceMailFileFormatType = OzVoiceMailFileFormatType.MP3;

            this.GreetingMessageBehaviour = OzGreetingMessageBehaviour.TextToSpeech;
            this.GreetingMessageText = "You have reached the voicemail of $callee. Please leave a message after the beep.";

            createDefaultOzMLScripts();
            createDefaultEmailTemplate();
        }

        const string GROUP_RECORDING_SAVE = "Recording save";

        /// <summary>
        /// The recording duration from the record notification is compared with this value using a
        /// strict less-than. With the default of 2, a 1-second message is neither saved nor
        /// e-mailed, while a 2-second one is kept. The InitParameters pass the range 0 to
        /// int.MaxValue to the form.
        /// </summary>
        [OzA_Form("MinRecordingLengthInSecs", TabPage = "General",
            GroupBox = GROUP_RECORDING_SAVE, Order = 10,
            Description = "These settings specify when and how a voicemail message will be saved.",
            Label = "Minimum recording length", After = "secs",
            Popup = "The recording will only be saved if its length has exceeded the specified value.",
            InitParameters = new object[] { 0, int.MaxValue })]
        [DataMember]
        public int MinRecordingLengthInSecs
        {
            get;
            set;
        }

        /// <summary>
        /// ToFileExtension turns this into "mp3" or "wav". That result is both the Record format
        /// and the extension of the saved file.
        /// </summary>
        [OzA_Form("VoiceMailFileFormatType", TabPage = "General",
            GroupBox = GROUP_RECORDING_SAVE, Order = 12,
            Label = "File saving format",
            Popup = "The recording will be saved in the selected file format.")]
        [DataMember]
        public OzVoiceMailFileFormatType VoiceMailFileFormatType
        {
            get;
            set;
        }

        const string GROUP_GREETING_MESSAGE = "Greeting message";

        /// <summary>
        /// Read by evaluateGreetingMessageMode. TextToSpeech speaks GreetingMessageText if it is
        /// non-empty. RecordedVoice plays the user's greetingmessage.mp3, and SoundFile plays
        /// GreetingMessageSoundFilePath, each only if the file exists. Any other case plays nothing
        /// before the beep.
        /// </summary>
        [OzA_Form("GreetingMessageBehaviour", TabPage = "General",
            GroupBox = GROUP_GREETING_MESSAGE, Order = 20, 
            Label = "Greeting message behaviour",
            Description = "These settings specify what greeting message will be played when someone wants to leave a message.",
            LabelPosition = OzA.LabelPosition.Before)]
        [DataMember]
        public OzGreetingMessageBehaviour GreetingMessageBehaviour
        {
            get;
            set;
        }

        /// <summary>
        /// The text is XML-encoded before it goes into a Speak element, so characters such as &lt;
        /// or &amp; cannot break the record script.
        /// </summary>
        [OzA_Form("GreetingMessageText", TabPage = "General",
            GroupBox = GROUP_GREETING_MESSAGE, Order = 22,
            Label = "Text to speech", 
            CSSStyle = "width: 100%;",
            Type = typeof(OzGPC_TextArea),
            LabelPosition = OzA.LabelPosition.Before)]
        [DataMember]
        public string GreetingMessageText
        {
            get;
            set;
        }

        /// <summary>
        /// Only used when the behaviour is SoundFile and File.Exists finds the path. The uploader
        /// receives ".mp3" as its init parameter.
        /// </summary>
        [OzA_Form("GreetingMessageSoundFilePath", TabPage = "General",
            GroupBox = GROUP_GREETING_MESSAGE, Order = 24,
            Label = "Sound file",   
            LabelPosition = OzA.LabelPosition.Before,
            Type = typeof(OzGPC_UploaderWithExtension),
            InitParameters = new object[] { ".mp3" } )]
        [DataMember]
        public string GreetingMessageSoundFilePath
        {
            get;
            set;
        }

        const string GROUP_EMAIL_NOTIF = "E-mail notification";

        /// <summary>
        /// Both the user e-mail and the admin warning use this subject. Only the user e-mail has
        /// $caller replaced with the caller.
        /// </summary>
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [DataMember]
        [OzA_Form("EmailTemplateSubject", TabPage = "Advanced",
            GroupBox = GROUP_EMAIL_NOTIF, Order = 20, Label = "Subject",
            LabelPosition = OzA.LabelPosition.Before, CSSStyle = "width: 100%; max-width: 346px;",
            Description = "This is the e-mail template used to send voicemail notifications as e-mail.")]
        public string EmailTemplateSubject
        {
            get;
            set;
        }

        /// <summary>
        /// $caller is the only placeholder replaced in this text.
        /// </summary>
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [DataMember]
        [OzA_Form("EmailTemplateText", TabPage = "Advanced",
            GroupBox = GROUP_EMAIL_NOTIF, Order = 22, Label = "Message text",
            Type = typeof(OzGPC_TextArea), CSSStyle = "width: 100%; max-width: 346px;",
            LabelPosition = OzA.LabelPosition.Before)]
        public string EmailTemplateText
        {
            get;
            set;
        }

        /// <summary>
        /// Only applies when the callee's notification settings enable e-mail. When true, the
        /// recording is copied to the user's attachments folder and attached. When false, the
        /// e-mail goes out without it.
        /// </summary>
        [OzA_Form("AttachRecordingsToEmail", TabPage = "Advanced",
            GroupBox = GROUP_EMAIL_NOTIF, Order = 24, Label = "",
            After = "<b>Attach recordings</b>",
            LabelPosition = OzA.LabelPosition.Before,
            Popup = "If this checkbox is checked, the called user (if this user has a set email address) also recevies the voicemail message in an email.")]
        [DataMember]
        public bool AttachRecordingsToEmail
        {
            get;
            set;
        }

        void createDefaultEmailTemplate()
        {
            this.EmailTemplateSubject = "Voicemail received from $caller";
            this.EmailTemplateText = "You have received a voicemail from $caller.";

            this.AttachRecordingsToEmail = true;
        }

        /// <summary>
        /// If this is empty, Execute returns at once and no recording is made.
        /// </summary>
        [OzA_Form("RecordOzML", TabPage = "Advanced",
            GroupBox = "Record OzML", Order = 10, Label = "",
            Type = typeof(OzGPC_CodeEditor_OzML), CSSStyle = "width: 100%; max-width: 346px; min-height: 93px;",
            LabelPosition = OzA.LabelPosition.Before,
            Description = "This OzML script will be played when the voicemail extension wants to record a call.")]
        [DataMember]
        public string RecordOzML
        {
            get;
            set;
        }

        /// <summary>
        /// This is the mailbox menu script that the playScript default fills in.
        /// </summary>
        [OzA_Form("PlayOzML", TabPage = "Advanced",
            GroupBox = "Play OzML", Order = 12, Label = "",
            Type = typeof(OzGPC_CodeEditor_OzML), CSSStyle = "width: 100%; max-width: 346px; min-height: 93px;",
            LabelPosition = OzA.LabelPosition.Before,
            Description = "This OzML script will be played when the voicemail extension receives an incoming call.")]
        [DataMember]
        public string PlayOzML
        {
            get;
            set;
        }

        void createDefaultOzMLScripts()
        {
            this.RecordOzML = recordScript;
            this.PlayOzML = playScript;
        }
    }
}
