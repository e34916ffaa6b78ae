/*
 * Holds the app starter's saved settings, each a DataMember shown on the General or Advanced form
 * tab. OzC_AppStarter reads them at every start, process exit and output line. AppPathWithArg
 * gives the program and its arguments, and OperationMode and KeepProcessAlive decide when it runs.
 * Recipient, ReadStandardOutput and DelimiterString decide how its output becomes messages.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{

    [OzA_Form("CAppStarterConfig", TabPage = "General")]
    [DataContract(Name = "OzConfigOfCAppStarter", Namespace = "Ozeki")]
    public class OzConfigOfCAppStarter : OzConf_C
    {
        /// <summary>
        /// The first token is the program path, and the remaining tokens are rejoined with single
        /// spaces as arguments. Placeholders are replaced case-insensitively, and only when a
        /// message starts the program in Message mode. $MESSAGETEXT and ${MESSAGETEXT} insert the
        /// text as well.
        /// </summary>
        [DataMember]
        [OzA_Validator(typeof(OzValidator_FilePathWithArg))]
        [OzA_Form("AppPath",
            Label = "Program to execute",
            LabelPosition = OzA.LabelPosition.Above,
            TabPage = "General",
            GroupBox = "Configuration",
            Description = "Specify the absolute path of the application to be launched with optional arguments." +
            "<br>The following variables can be used as command line arguments: $RECIPIENT, $ORIGINATOR, $MESSAGEID, $RECEIVEDTIME, $SENTTIME, $MESSAGEDATA",
            Below = "Examples:" +
            "<br>C:\\myDir\\myApp.exe" +
            "<br>\"C:\\my Dir\\myApp.exe\" myArguments" +
            "<br>\"C:\\my Dir\\myApp.exe\" $ORIGINATOR $MESSAGEDATA",
            CSSBelow = "color: #5a5a5a; margin-top: 0px; margin-left: 10px; font-size: 12px;",
            Type = typeof(OzGPC_TextArea),
            InitParameters = new object[] { "", "", "", 4, 35, 325, true })]
        public string AppPathWithArg { get; set; }

        /// <summary>
        /// Message starts a new program for each incoming message. Connect starts one program on
        /// connect and feeds later messages to its standard input.
        /// </summary>
        [DataMember]
        [OzA_Form("OperationMode",
            Label = "Operation mode",
            TabPage = "General",
            GroupBox = "Configuration",
            Popup = "<b>Start on message</b> - Launch the application when a message arrives" +
            "<br><b>Start on connect</b> - Launch the application when the connection is connected")]
        public OperationModeEnum OperationMode { get; set; }

        /// <summary>
        /// Checked when the current process exits. When true, the program is started again at once
        /// with no message.
        /// </summary>
        [DataMember]
        [OzA_Form("KeepProcessAlive",
            Label = "Keep process alive",
            TabPage = "General",
            GroupBox = "Configuration",
            Popup = "Restart the application if it is stopped with exit code 0.")]
        public bool KeepProcessAlive { get; set; }

        /// <summary>
        /// Used when an output chunk has no line that begins with an optional + and at least five
        /// digits followed by a space.
        /// </summary>
        [DataMember]
        [OzA_Validator(typeof(OzValidator_PhoneNumberEditor), Parameters = new object[] { true })]
        [OzA_Form("MessageRecipient",
            Label = "Recipient",
            TabPage = "Advanced",
            GroupBox = "Default recipient",
            GroupBoxHidden = true,
            Description = "Specify a default recipient address for messages read from standard output.",
            Popup = "Messages read from standard output will be sent to this address if the message is not preceded by a phone number.",
            Type = typeof(OzGPC_TextBox))]
        public string Recipient { get; set; }

        /// <summary>
        /// When false, output and error lines are still logged at Debug but are then dropped with a
        /// warning instead of becoming messages.
        /// </summary>
        [DataMember]
        [OzA_Form("ReadStandardOutput",
            Label = "",
            LabelPosition = OzA.LabelPosition.Above,
            TabPage = "Advanced",
            GroupBox = "Read standard output",
            GroupBoxHidden = true,
            After = "Process response messages returned by the application on it's standard output",
            Description = "The application can return one or more response messages on it's standard output. Enable this option if you would like to return response SMS messages.")]
        public bool ReadStandardOutput { get; set; }

        /// <summary>
        /// Null or empty means one message per output line. Otherwise lines are joined without
        /// their line breaks until the delimiter appears, and the delimiter stays at the end of the
        /// text that is sent.
        /// </summary>
        [DataMember]
        [OzA_Form("DelimiterString",
            Label = "Delimiter string",
            TabPage = "Advanced",
            GroupBox = "Read standard output",
            Description = "Once the specified string has been written to the standard output, the data received up to that point is sent out in a message.",
            Popup = "The string that marks the end of a unit of data.",
            CSSStyle = "width: 135px;")]
        public string DelimiterString { get; set; }

        /// <summary>
        /// Overridden only to attach the form attribute; the value itself is stored by the base
        /// class.
        /// </summary>
        [DataMember]
        [OzA_Form("ConnectOnStartup", Label = "", Order = 10000,
            TabPage = "Advanced", GroupBox = "System startup",
            Description = "Most devices should be connected when your computer is restarted and the system should try to reconnect to them if the connection is lost. The following checkbox is provided in case you wish to disable this behaviour.",
            After = "Enable on startup")]
        public override bool ConnectOnStartup
        {
            get { return base.ConnectOnStartup; }
            set { base.ConnectOnStartup = value; }
        }
    }
}
