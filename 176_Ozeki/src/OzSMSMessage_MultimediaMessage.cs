/*
 * Multimedia MMS message holding a subject, text, report flags, priority, message class and a list
 * of attachments. The class only describes the form fields and the previews. GetDescriptionGPC
 * builds a short line from the subject and text. GetPreviewContent takes the base preview table
 * and puts the attachment list into it.
 */
using System;
using Ozeki;
using Ozeki.WbXml;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Multimedia MMS", ShortName = "MMS")]   
    [OzA_Icon("OzSMSMessage_MultimediaMessage.svg", Mini16x16 = "Message_MMS.gif")]
    [DataContract(Name = "OzSMSMessage_MultimediaMessage", Namespace = "Ozeki")]
    [OzA_FormHeader(DisplayStyle = OzFormStyle.FullForm,
        DescriptionLabel = "The multimedia message can be used to send picture, sound, video and text to mobile phones.")]
    public sealed class OzSMSMessage_MultimediaMessage : QuareZoMessage
    {
        /// <summary>
        /// The priority and class choices are shown in combo boxes by their nice names.
        /// </summary>
        public enum MmsPriority { [OzA_NiceTypeName("High")] High, [OzA_NiceTypeName("Normal")] Normal, [OzA_NiceTypeName("Low")] Low };
        public enum MmsMessageClass { [OzA_NiceTypeName("Personal")] Personal, [OzA_NiceTypeName("Informational")] Informational, [OzA_NiceTypeName("Advertisment")] Advertisment };

        public const string MessageType = "MMS:XML";

        [DataMember]
        [OzA_Form("Subject", TabPage = "General", GroupBox = "Sms settings", Label = "Subject")]
        public String Subject { get; set; }

        [DataMember]
        [OzA_Form("MessageText", Type = typeof(OzGPC_TextArea), InitParameters = new object[] { "MessageText", "", "", 5, 35, 435, true }, TabPage = "General", GroupBox = "Sms settings", Label = "Message text", CSSStyle = "width: 100%")]
        public override String MessageText { get; set; }

        [DataMember]
        [OzA_Form("", InitParameters = new object[] { "", true }, GroupBox = "Sms settings", TabPage = "General", After = "Request delivery report")]
        public bool RequestDeliveryReport { get; set; }

        [DataMember]
        [OzA_Form("", InitParameters = new object[] { "", true }, GroupBox = "Sms settings", TabPage = "General", After = "Request read report")]
        public bool RequestReadReport { get; set; }

        [DataMember]
        [OzA_Form("Priority", Type = typeof(OzGPC_ComboBox_Enum<MmsPriority>), GroupBox = "Sms settings", TabPage = "General", Label = "Priority", CSSStyle = "width:75px;")]
        public MmsPriority Priority { get; set; }

        [DataMember]
        [OzA_Form("MessageClass", Type = typeof(OzGPC_ComboBox_Enum<MmsMessageClass>), GroupBox = "Sms settings", TabPage = "General", Label = "Message class", CSSStyle = "width:110px;")]
        public MmsMessageClass Message_Class { get; set; }

        /// <summary>
        /// This backing field is serialized directly, because the Attachments property itself is
        /// not a data member.
        /// </summary>
        [DataMember]
        private OzAttachmentList _attachments;
        [OzA_Form("Attachments", Type = typeof(OzGPC_AttachmentUpload), GroupBox = "Sms settings", TabPage = "General", Label="Attachments", LabelPosition = OzA.LabelPosition.Above)]
        public OzAttachmentList Attachments
        {
            // The list is created on first read, so the getter never returns null.
            get
            {
                if (_attachments == null)
                {
                    _attachments = new OzAttachmentList();
                }
                return _attachments;
            }
            // Assignments are ignored, so callers change the attachments through the list the
            // getter returns.
            set
            {
            }
        }

        public override OzSMSMessageType.Name SMSMessageType
        {
            get { return OzSMSMessageType.Name.MMS_XML; }

        }

        protected override OzGPC GetDescriptionGPC()
        {
            // Joins subject and text before the label is made, for example "Subject: Hi, Message:
            // See you".
            string subjectMesageText = "Subject: " + this.Subject + ", Message: " + this.MessageText;
            OzGPC_List item = new OzGPC_List { Orientation = OzListItemType.Horizontal, ItemDistance = "5px" };
            item.Add<OzGPC_Label>(new OzGPC_Label(CyneTraStrings.Substring(subjectMesageText, 30)));
            item.Add(GetPreviewIconGPC());

            return item;
        }

        public override OzGPC GetPreviewContent()
        {
            // The base preview is cast to a table, and each row is checked for a first cell whose
            // label text contains Attachment.
            OzGPC_Table table = base.GetPreviewContent() as OzGPC_Table;

            foreach (OzGPC_TableRow ozGPCTableRow in table.Records)
            {
                if (ozGPCTableRow.Data.Count > 0 && (ozGPCTableRow.Data[0].Element as OzGPC_Label).Text.Contains("Attachment"))
                {
                    // The second cell of a matching row is replaced with a list that holds one
                    // OzGPC_Attachment per entry, each entry read as a file name string. Rows that
                    // do not match are left as they are.
                    OzGPC_TableData tableData = ozGPCTableRow.Data[1];
                    OzGPC_List attachmentsList = new OzGPC_List { ItemDistance = "0" };

                    foreach (String attachmentFileName in this.Attachments)
                    {
                        attachmentsList.Add(new OzGPC_Attachment(attachmentFileName, false));
                    }

                    tableData.Element = attachmentsList;
                }
            }

            return table;
        }
        public OzSMSMessage_MultimediaMessage()
        {
        }
    }
}
