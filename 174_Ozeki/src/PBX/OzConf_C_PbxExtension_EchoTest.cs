using System;
using Ozeki.Common;
using System.Runtime.Serialization;

namespace Ozeki.PBX
{
    /// <summary>
    /// Settings for the echo test extension; the message and duration fields apply to
    /// record-and-play mode.
    /// </summary>
    [OzA_FormHeader(DescriptionLabel = "Echo / sound test is an extension which can be called when other extensions want to check their phone line.")]

    public class OzConf_C_PbxExtension_EchoTest : OzConf_C_PbxExtension
    {
        #region Tab Pages and GroupBoxes

        private const string TabPageGeneral = "General";
        private const string GroupboxEchoTestSettings = "Echo test settings";
        private const string GroupboxMessages = "Messages";
        #endregion

        /// <summary>
        /// Gets or sets the echo test type.
        /// </summary>
        /// <value>A value specifying how the echo test is working.</value>
        [DataMember]
        [OzA_Form("EchoTestType", TabPage = TabPageGeneral, GroupBox = "Connection", LabelPosition = OzA.LabelPosition.After, Label = "Operation type", Popup = "The Echo sound test extension can operate in direct echo mode or record and play mode, please select your prefered option.", Order = 10)]
        public OzEchoTestType EchoTestType 
        { 
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the greeting message.
        /// </summary>
        /// <value>The greeting message.</value>
        [DataMember]
        [OzA_Form("GreetingMessage", Type = typeof(OzGPC_TextArea), Description = "These settings are relevant if you choose the 'record and play' operation type.", TabPage = TabPageGeneral, GroupBox = GroupboxMessages, GroupBoxHidden = true, LabelPosition = OzA.LabelPosition.Above, Label = "Greeting message", Order = 20)]
        public string GreetingMessage
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the bye message.
        /// </summary>
        /// <value>The bye message.</value>
        [DataMember]
        [OzA_Form("ByeMessage", Type = typeof(OzGPC_TextArea), TabPage = TabPageGeneral, GroupBox = GroupboxMessages, LabelPosition = OzA.LabelPosition.Above, Label = "Bye message", Order = 30)]
        public string ByeMessage
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the duration in seconds.
        /// </summary>
        /// <value>The duration in seconds.</value>
        [DataMember]
        [OzA_Form("DurationInSecs", InitParameters = new object[] { 3, 20 }, TabPage = TabPageGeneral, GroupBox = GroupboxMessages, LabelPosition = OzA.LabelPosition.After, Label = "Duration", After = "seconds", Popup = "Duration must be in between 3 and 20 seconds", CSSLabel = "width: 36px; text-align: left;", Order = 40)]
        public int DurationInSecs
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OzConf_C_PbxExtension_EchoTest"/> class.
        /// </summary>
        public OzConf_C_PbxExtension_EchoTest()
        {
            Init();
        }

        /// <summary>
        /// Inits this instance.
        /// </summary>
        private void Init()
        {
            // Record-and-play is the default mode; the greeting and bye texts are spoken through
            // text to speech.
            EchoTestType = OzEchoTestType.RecordAndPlay;
            GreetingMessage = "You have called the echo sound testing service, please leave a message, that will be played back to you.";
            ByeMessage = "If you could hear your own voice everything went alright.";
            DurationInSecs = 5;
        }
    }
}
