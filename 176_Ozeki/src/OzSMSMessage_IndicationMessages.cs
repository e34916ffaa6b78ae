/*
 * Base class for indication SMS messages, whose form holds an indication type, a count and a text.
 * EncodeMessageData maps the indication type to an activity and an action, calls the SetUdh hook
 * and then fills MessageData. Subclasses override SetUdh to add their UDH element built from
 * Action and MessageCount; the hook here adds nothing.
 */
using System;
using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki
{
    [OzA_NiceTypeName("Indication Messages", ShortName = "Indication")]
    [OzA_Icon("Notif_TypeIcon.svg", Mini16x16 = "Message_Indication.gif")]
    [DataContract(Name = "OzSMSMessage_IndicationMessages", Namespace = "Ozeki")]
    public class OzSMSMessage_IndicationMessages : OzSMSMessage_Text
    {
        public enum SmsIndicationType
        {
            [OzA_NiceTypeName("Set")]       Set,
            [OzA_NiceTypeName("Clear")]     Clear
        };

        /// <summary>
        /// Adds an Empty choice ahead of Set and Clear, for places where an indication may be left
        /// unselected.
        /// </summary>
        public enum SmsIndicationTypeWithEmpty
        { 
            [OzA_NiceTypeName("")]          Empty, 
            [OzA_NiceTypeName("Set")]       Set, 
            [OzA_NiceTypeName("Clear")]     Clear 
        };

        /// <summary>
        /// These defaults match what the Set case of EncodeMessageData assigns.
        /// </summary>
        public OzSMSMessage_IndicationMessages()
        {
            Activity = OzUDHE_MessageIndication.Activity.Active;
            Action = OzUDHE_MessageIndication.Action.Store;
        }

        [DataMember]
        protected OzUDHE_MessageIndication.Activity Activity { get; set; }

        [DataMember]
        protected OzUDHE_MessageIndication.Action Action { get; set; }

        [DataMember]
        [OzA_Form("IndicationType", Type = typeof(OzGPC_ComboBox_Enum<SmsIndicationType>), GroupBox = "Sms settings", TabPage = "General", Label = "Indication type")]
        public virtual SmsIndicationType IndicationType { get; set; }

        [DataMember]
        [OzA_Form("MessageCount", InitParameters = new object[] { 0, Int32.MaxValue }, GroupBox = "Sms settings", TabPage = "General", Label = "Message count", CSSStyle = "width: 80px")]
        public virtual int MessageCount { get; set; }

        [DataMember]
        [OzA_Form("MessageText", Type = typeof(OzGPC_TextArea), GroupBox = "Sms settings", TabPage = "General", Label = "Message text", 
            CSSStyle = "width: 100%", LabelPosition = OzA.LabelPosition.Above)]
        public override String MessageText { get; set; }

        protected override OzGPC GetDescriptionGPC()
        {
            OzGPC_List item = new OzGPC_List { Orientation = OzListItemType.Horizontal, ItemDistance = "5px" };
            item.Add<OzGPC_Label>(new OzGPC_Label(CyneTraStrings.Substring(ConvertToMessageText(), 30)));
            item.Add(GetPreviewIconGPC());

            return item;
        }

        /// <summary>
        /// The preview text is built from the nice name of Action, the count and the text. Action
        /// keeps its constructor default until EncodeMessageData has run.
        /// </summary>
        protected override string ConvertToMessageText()
        {
            return "Action: " + OzA_NiceTypeName.Get(this.Action) + ", Message count: "
                + this.MessageCount + ", Message text: " + this.MessageText;
        }

        public override string EncodeMessageData()
        {
            SmsIndicationType indicationType = this.IndicationType;
            // Set gives Active and Store; Clear gives Inactive and Discard and forces the count to
            // 0. This has to run before SetUdh, because the subclasses read Action and
            // MessageCount there.
            switch (indicationType)
            {
                case SmsIndicationType.Set:
                    this.Activity = OzUDHE_MessageIndication.Activity.Active;
                    this.Action = OzUDHE_MessageIndication.Action.Store;
                    break;
                case SmsIndicationType.Clear:
                    this.Activity = OzUDHE_MessageIndication.Activity.Inactive;
                    this.Action = OzUDHE_MessageIndication.Action.Discard;
                    this.MessageCount = 0;
                    break;
            }

            this.SetUdh();
            // A Clear indication carries no text: MessageData is the empty string whatever
            // MessageText holds.
            this.MessageData = this.IndicationType == SmsIndicationType.Clear ? String.Empty : this.MessageText;
            return this.MessageData;
        }

        protected virtual void SetUdh()
        {
        }
    }
}
