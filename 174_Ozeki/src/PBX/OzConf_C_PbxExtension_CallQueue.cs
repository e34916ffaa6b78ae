/*
 * Holds the serializable settings of one call queue, each annotated for the settings form: ringing
 * strategy, busy-member handling, members, welcome prompt, timeout action and music on hold.
 * Members are stored only as extension IDs. The Members property is a view resolved from those IDs
 * on demand, and its setter keeps the IDs in step. The constructor sets the defaults: ring all, a
 * spoken welcome text, and a 60-second timeout that speaks a message.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using static Ozeki.OzA;

namespace Ozeki.PBX
{
    [OzA_FormHeader(DescriptionLabel = "Call queue is a group of extensions (agents) which can be called, and if all the agents are busy, the call is added to a queue until an agent will be free.")]
    [DataContract(Name = "OzConf_C_PbxExtension_CallQueue", Namespace = "Ozeki.PBX")]
    public class  OzConf_C_PbxExtension_CallQueue:OzConf_C_PbxExtension
    {
        /// <summary>
        /// The resolved list behind Members. It is null until first read or set, and it is not
        /// serialized because it has no DataMember.
        /// </summary>
        private OzRingGroupMemberList _members;

        /// <summary>
        /// Shared tab and group box names used by the form attributes below.
        /// </summary>
        const string TabPageGeneral = "General";
        const string GroupboxCallQueueSettings = "Call queue settings";
        const string GroupboxMembers = "Members";

        /// <summary>
        /// The factory reads this value for every ringing cycle and throws for any type it has no
        /// case for.
        /// </summary>
        [OzA_Form("RingingStrategy", TabPage = TabPageGeneral, GroupBox = GroupboxCallQueueSettings, LabelPosition = OzA.LabelPosition.Before, Label = "Ringing strategy", Order = 10)]
        [DataMember]
        public OzRingingStrategyType RingingStrategy { get; set; }

        /// <summary>
        /// The constructor does not set this, so it starts false and busy members are skipped
        /// unless it is enabled; each strategy's Start reads it.
        /// </summary>
        [OzA_Form("CallBusyMembers", TabPage = TabPageGeneral, GroupBox = GroupboxCallQueueSettings, LabelPosition = OzA.LabelPosition.Before,
            Label = "", After = "<b>Call member if busy</b>", Popup = "If this checkbox is unchecked, the call queue will not call the busy members.", Order = 20)]
        [DataMember]
        public bool CallBusyMembers { get; set; }

        public OzConf_C_PbxExtension_CallQueue()
        {
            RingingStrategy = OzRingingStrategyType.RingAll;
            createDefaultIntroValues();
            createDefaultTimeoutValues();
        }

        #region Alerting configurations
        [OzA_Form("AnnouncePositionAlerting", TabPage = "Advanced", GroupBox = "Position anouncement", GroupBoxHidden = true, LabelPosition = OzA.LabelPosition.Before,
            Label = "", After = "<b>Enable position anouncement</b>",
          Popup = "If this checkbox is checked the possition of the caller in the queue will be anounced.", Order = 150)]
        [DataMember]
        public bool AnnouncePositionAlerting { get; set; }

        /// <summary>
        /// Measured in seconds, per the form suffix.
        /// </summary>
        [OzA_Form("AnnouncementInterval", TabPage = "Advanced", GroupBox = "Position anouncement", GroupBoxHidden = true, Label = "Interval",
            After = "sec", Order = 151)]
        [DataMember]
        public int AnnouncementInterval { get; set; }

        private void createDefaultAnouncment()
        {
            AnnouncementInterval = 5;
            AnnouncePositionAlerting = true;
        }

        #endregion Alerting configurations

        /// <summary>
        /// The persisted member list, which the strategies dial in this order. The Members setter
        /// and updateMembers both overwrite it.
        /// </summary>
        [DataMember]
        public OzList<string> MemberIDs { get; set; }

        /// <summary>
        /// This property has no DataMember, so only MemberIDs survives serialization.
        /// </summary>
        [OzA_Form("Members", TabPage = TabPageGeneral, GroupBox = GroupboxMembers, Type = typeof(OzGPC_ItemSelectorCombo_PbxExtension), LabelPosition = OzA.LabelPosition.Before, Label = "Current ringing group members",
            Description = "You can configure the call queue members below. Choose an extension from the 'available extensions list' and click 'Add' to add the extension to the members list.", Order = 30)]
        public OzRingGroupMemberList Members
        {
            get
            {
                // Resolved lazily on first read.
                if (_members == null)
                {
                    updateMembers();
                }
                return _members;
            }
            set
            {
                // Any assignment rewrites MemberIDs from the items' IDs; assigning null leaves an
                // empty ID list rather than null.
                _members = value;
                if (_members != null)
                {
                    MemberIDs = new OzList<string>(_members.Select(x => x.ID).ToList());
                    return;
                }
                MemberIDs = new OzList<string>();
            }
        }

        /// <summary>
        /// Resolves each stored ID through the connection manager and keeps only items that are
        /// extensions with a number. The result goes through the Members setter, so unresolved IDs
        /// are dropped from MemberIDs as well. For example, with IDs a and b where only a resolves,
        /// both lists end up holding just a.
        /// </summary>
        private void updateMembers()
        {
            // With no stored IDs, both views become empty lists.
            if (MemberIDs == null)
            {
                Members = new OzRingGroupMemberList();
                return;
            }

            var newList = new OzRingGroupMemberList();
            foreach (var memberId in MemberIDs)
            {
                var item = OzConnectionManager.Instance[memberId] as IOzPbxExtensionWithNumber;
                if (item != null)
                {
                    newList.Add(item);
                }
            }
            Members = newList;
        }

        #region GetSettings
        public List<string> GetNumbersToDial()
        {
            // Re-resolved on every call so the result reflects current extensions. It returns each
            // member's ExtensionID rather than its stored ID.
            updateMembers();
            return Members.Select(x => x.ExtensionID).ToList();
        }

        #endregion GetSettings

        #region Upload Tone file, get Tone file

        [OzA_Form("MusicOnHoldFile", TabPage = "Advanced", GroupBox = "Music on hold", GroupBoxHidden = true, Label = "Upload music on hold audio (mp3, wav)", LabelPosition = OzA.LabelPosition.Before, Type = typeof(OzGPC_UploaderWithExtension),
           InitParameters = new object[] { ".mp3, .wav" }, Order = 110)]
        [DataMember]
        public string MusicOnHoldFile { get; set; }
        #endregion Upload Tone file, get Tone file

        #region Timeout settings
        /// <summary>
        /// Measured in seconds; the group call handler multiplies it by 1000 for its timer and ends
        /// the wait when the timer fires.
        /// </summary>
        [OzA_Form("MaximumQueueWaitTime",  Label = "Call timeout",
           After = "sec",TabPage = "Advanced", GroupBox="Call timeout", GroupBoxHidden = true,  InitParameters = new object[] { 0, int.MaxValue }, Description = "Please specify the maximum time a caller can spend in the queue.",
           Order = 111)]
        [DataMember]
        public int MaximumQueueWaitTime { get; set; }

        [OzA_Form("TimeoutBehaviour", Label = "Action", TabPage = "Advanced", GroupBox = "Call timeout", GroupBoxHidden = true, Type = typeof(OzGPC_ComboBox_Enum<OzCallQueueTimeoutBehaviour>),
         Description = "Please setup what should happen if the call times out.", Order = 112)]
        [DataMember]
        public OzCallQueueTimeoutBehaviour TimeoutBehaviour { get; set; }

        [OzA_Form("TimeoutTextToSpeech", TabPage = "Advanced", GroupBox = "Call timeout", GroupBoxHidden = true, Type = typeof(OzGPC_TextArea),
            CSSStyle = "width:400px; height:60px; resize:none;", Label = "", LabelPosition = OzA.LabelPosition.Before,
            Description = "The text to read in case nobody answers the call", Order = 113)]
        [DataMember]
        public string TimeoutTextToSpeech { get; set; }

        [OzA_Form("TimeoutBlindTransferNumber", TabPage = "Advanced", GroupBox = "Call timeout", GroupBoxHidden = true, Label = "Transfer to", Description = "Transfer call to the following number.", Order = 114)]
        [DataMember]
        public string TimeoutBlindTransferNumber { get; set; }

        /// <summary>
        /// Applied by the constructor: a 60-second limit, after which TimeoutTextToSpeech is
        /// spoken.
        /// </summary>
        private void createDefaultTimeoutValues()
        {
            MaximumQueueWaitTime = 60; // default 1 min
            TimeoutBehaviour = OzCallQueueTimeoutBehaviour.TextToSpeech;
            TimeoutTextToSpeech = "Unfortunately nobody is ready to answer your call. Please try again later.";
            TimeoutBlindTransferNumber = "100";
        }

        #endregion Timeout settings

        #region Intro settings
        [OzA_Form("EnableIntroPrompt", TabPage = "Advanced", GroupBox = "Welcome", LabelPosition = OzA.LabelPosition.Before,
            Label = "", After = "<b>Enable welcome message</b>",
            Popup = "If this checkbox is checked a welcome message will be played to the caller.", Order = 100)]
        [DataMember]
        public bool EnableIntroPrompt { get; set; }

        [OzA_Form("IntroPrompt", TabPage = "Advanced", GroupBox = "Welcome",  Description = "The welcom message can be a text you read out, or it can be an audio file you upload.",
            Label = "Method", Type = typeof(OzGPC_ComboBox_Enum<OzCallQueueIntroPromptType>), Order = 101)]
        [DataMember]
        public OzCallQueueIntroPromptType IntroPrompt { get; set; }

        [OzA_Form("IntroPromptText", TabPage = "Advanced", GroupBox = "Welcome", GroupBoxHidden = true, Type = typeof(OzGPC_TextArea),
            CSSStyle = "width:400px; height:60px; resize:none;", Label = "", LabelPosition = OzA.LabelPosition.Before,
            Description = "The text to read as the welcome message", Order = 103)]
        [DataMember]
        public string IntroPromptText { get; set; }

        [OzA_Form("IntroPromptFile", TabPage = "Advanced", GroupBox = "Welcome", Label = "Upload welcome audio (mp3, wav)", LabelPosition = OzA.LabelPosition.Before, Type = typeof(OzGPC_UploaderWithExtension),
         InitParameters = new object[] { ".mp3, .wav" }, Order = 104)]
        [DataMember]
        public string IntroPromptFile { get; set; }

        /// <summary>
        /// Applied by the constructor: the welcome prompt is enabled and spoken from
        /// IntroPromptText.
        /// </summary>
        private void createDefaultIntroValues()
        {
            IntroPrompt = OzCallQueueIntroPromptType.TEXT;
            EnableIntroPrompt = true;
            IntroPromptText = "Thank you for calling us. Currently all our operators are busy, please hold the line.";
        }
        #endregion Intro settings
    }
}
