/*
 * Combined indication SMS whose form holds a separate indication type and waiting count for
 * voicemail, fax, e-mail and video, plus one shared message text. Encoding goes through the
 * inherited EncodeMessageData: its IndicationType switch runs first, then this class's SetUdh,
 * then MessageData is filled from MessageText. SetUdh builds its OzUDHE_MessageIndication elements
 * from parallel per-slot lists that it reads by index 0 to 3.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki
{
    [OzA_NiceTypeName("Combined Indication Details", ShortName = "Comibined Indication")]
    [OzA_Icon("OzSMSMessage_Indication_Combined.svg", Mini16x16 = "OzSMSMessage_IndicationMessagesMini.png")]
    [DataContract(Name = "OzSMSMessage_Indication_Combined", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "Set a combined indication SMS (voicemail, fax, e-mail and video indication) in the form below.")]
    public sealed class OzSMSMessage_Indication_Combined : OzSMSMessage_IndicationMessages
    {
        public const string MessageType = "SMS:INDICATION:COMBINED";
        /// <summary>
        /// Shared label text used by all four waiting-count fields.
        /// </summary>
        private const string WaitingMsg = "Waiting message(s) count";
        private const string Indication = "Indication type";

        private List<OzUDHE_MessageIndication.Action> _actions;
        private List<OzUDHE_MessageIndication.Activity> _activities;
        private List<OzUDHE_MessageIndication.Type> _types;
        private List<Int32> _messageCounts;

        /// <summary>
        /// The four type fields use SmsIndicationTypeWithEmpty, so each message kind can be left as
        /// Empty.
        /// </summary>
        [DataMember]
        [OzA_Form("VoicemailIndicationType", Type = typeof(OzGPC_ComboBox_Enum<SmsIndicationTypeWithEmpty>), TabPage = "General", Label = "Indication type", GroupBox = "Voicemail Indication")]
        public SmsIndicationTypeWithEmpty VoicemailIndicationType { get; set; }

        /// <summary>
        /// The counts are held as strings here, unlike the int MessageCount of the base class.
        /// </summary>
        [DataMember]
        [OzA_Form("VoiceMessageCount", TabPage = "General", Label = WaitingMsg, GroupBox = "Voicemail Indication", CSSStyle = "width: 80px")]   
        public String VoiceMessageCount { get; set; }
        
        [DataMember]
        [OzA_Form("FaxIndicationType", Type = typeof(OzGPC_ComboBox_Enum<SmsIndicationTypeWithEmpty>), TabPage = "General", Label = "Indication type", GroupBox = "Fax Indication")]
        public SmsIndicationTypeWithEmpty FaxIndicationType { get; set; }
        
        [DataMember]
        [OzA_Form("FaxMessageCount", TabPage = "General", Label = WaitingMsg, CSSStyle = "width: 80px", GroupBox = "Fax Indication")]
        public String FaxMessageCount { get; set; }
        
        [DataMember]
        [OzA_Form("EmailIndicationType", Type = typeof(OzGPC_ComboBox_Enum<SmsIndicationTypeWithEmpty>), TabPage = "General", Label = "Indication type", GroupBox = "E-mail Indication")]
        public SmsIndicationTypeWithEmpty EmailIndicationType { get; set; }
        
        [DataMember]
        [OzA_Form("EmailMessageCount", TabPage = "General", Label = WaitingMsg, CSSStyle = "width: 80px", GroupBox = "E-mail Indication")]
        public String EmailMessageCount { get; set; }
        
        [DataMember]
        [OzA_Form("VideoIndicationType", Type = typeof(OzGPC_ComboBox_Enum<SmsIndicationTypeWithEmpty>), TabPage = "General", GroupBox = "Video Indication Indication", Label = "Indication type")]
        public SmsIndicationTypeWithEmpty VideoIndicationType { get; set; }
        
        [DataMember]
        [OzA_Form("VideoMessageCount", TabPage = "General", Label = WaitingMsg, CSSStyle = "width: 80px", GroupBox = "Video Indication Indication")]
        public String VideoMessageCount { get; set; }

        [DataMember]
        [OzA_Form("MessageText", Type = typeof(OzGPC_TextArea), TabPage = "General", Label = "Message Text",
            GroupBox = "Sms settings", CSSStyle = "width: 100%", LabelPosition = OzA.LabelPosition.Above)]
        public override String MessageText { get; set; }

        public override OzSMSMessageType.Name SMSMessageType
        {
            get { return OzSMSMessageType.Name.SMS_INDICATION_COMBINED; }
        }

        /// <summary>
        /// These overrides carry no form attribute of their own. The inherited EncodeMessageData
        /// still reads IndicationType, so its Set or Clear value decides Action and whether
        /// MessageData ends up empty.
        /// </summary>
        public override OzSMSMessage_IndicationMessages.SmsIndicationType IndicationType { get; set; }

        public override int MessageCount { get; set; }

        protected override OzGPC GetDescriptionGPC()
        {
            // The preview uses the message text with a Text: prefix instead of
            // ConvertToMessageText, so no action or count appears in it.
            string shortMesageText = "Text: " + MessageText;
            OzGPC_List item = new OzGPC_List { Orientation = OzListItemType.Horizontal, ItemDistance = "5px" };
            item.Add<OzGPC_Label>(new OzGPC_Label(CyneTraStrings.Substring(shortMesageText, 30)));
            item.Add(GetPreviewIconGPC());

            return item;
        }

        /// <summary>
        /// Holds one string per slot, indexed 0 to 3 in step with the lists above.
        /// </summary>
        private string[] actions = new string[4];

        protected override void SetUdh()
        {
            // Slots are visited in order from 0 to 3. Each slot whose actions entry differs from
            // the empty string adds one element built from the same index of _actions, _types and
            // _messageCounts, so those lists need at least four items.
            for (int i = 0; i < 4; ++i)
            {
                if (actions[i] != String.Empty)
                {
                    OzUDHE_MessageIndication omi = new OzUDHE_MessageIndication(_actions[i], _types[i], _messageCounts[i]);
                    UdhElements.Add(omi);
                }
            }
        }
    }
}
