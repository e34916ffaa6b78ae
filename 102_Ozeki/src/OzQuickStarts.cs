#region

using System.Collections.Generic;
using System.Runtime.Serialization;

#endregion

namespace Ozeki
{
    /// <summary>
    ///     Quick start that we use to compose an E-mail message at once and send that message to one or many recipients.
    /// </summary>
    [DataContract(Name = nameof(OzEmailQuickStart),
        Namespace = "Ozeki")]
    [OzA_NiceTypeName("E-mail message", ShortName = "E-mail")]
    [OzA_Icon("OzEmailClient.svg", Mini16x16 = "email@_top_menu.svg")]
    [OzA_FormHeader(DisplayStyle = OzFormStyle.FullForm, DescriptionTitle = "Compose E-mail", DescriptionLabel =
        "Please compose your E-mail message. Please provide the subject and the message content. Optionally you may attach one or more files to the e-mail.")]
    public class OzEmailQuickStart : OzQuickMessage<OzQuickEmailMessage>
    {
        /// <summary>
        /// Overridden only to attach the address-list editor on the "General" tab and the "Email"
        /// group box; the value is stored as a plain list of strings.
        /// </summary>
        [DataMember]
        [OzA_Form("To",
            Label = "To",
            LabelPosition = OzA.LabelPosition.Above,
            Type = typeof(OzGPC_AddressListEditor),
            InitParameters = new object[] {""},
            TabPage = "General",
            GroupBox = "Email",
            Order = 0)]
        public override List<string> Recipients { get; set; }
    }

    /// <summary>
    ///     A <see cref="OzEmailMessage" /> that we use in a quickstart.
    ///     We are able to add more dynamic message composition to an already finished e-mails content.
    /// </summary>
    [DataContract(Name = nameof(OzQuickEmailMessage),
        Namespace = "Ozeki")]
    public class OzQuickEmailMessage : OzEmailMessage
    {
        #region Fields

        private OzEmailMessage _email;

        #endregion

        #region Properties

        /// <summary>
        /// Subject and MessageText are overridden only to mark them as DataMember so they are
        /// serialized. Attachments is not marked and is therefore not serialized.
        /// </summary>
        [DataMember]
        public override string Subject
        {
            get => base.Subject;
            set => base.Subject = value;
        }

        [DataMember]
        public override string MessageText
        {
            get => base.MessageText;
            set => base.MessageText = value;
        }

        public override OzAttachmentList Attachments
        {
            get => base.Attachments;
            set => base.Attachments = value;
        }

        /// <summary>
        ///     The selectable content.
        /// </summary>
        [DataMember]
        public OzEmailMessage Email
        {
            get => _email;
            // Picking a stored e-mail copies its subject, text and attachments into this message.
            // Setting null keeps whatever was copied before.
            set
            {
                _email = value;
                if (_email == null)
                    return;
                Subject = _email.Subject;
                MessageText = _email.MessageText;
                // The attachment list is assigned by reference, not copied.
                Attachments = _email.Attachments;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// While a stored e-mail is chosen, its view is shown instead of this message's own fields.
        /// </summary>
        public override OzGPC GetContentGPC()
        {
            if (_email != null)
                return _email.GetContentGPC();

            return base.GetContentGPC();
        }

        #endregion
    }
}
