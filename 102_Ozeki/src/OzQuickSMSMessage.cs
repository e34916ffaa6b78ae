#region

using System.Collections.Generic;
using System.Runtime.Serialization;

#endregion

namespace Ozeki
{
    /// <summary>
    ///     <para> The <see cref="OzSMSMessage_TextMessage" /> that we extend to use a selectable predefined message.</para>
    ///     <para>
    ///         When the selectable content is set, its message text becomes the message text of this message.
    ///     </para>
    /// </summary>
    [DataContract(Name = nameof(OzQuickSMSMessage),
        Namespace = "Ozeki")]
    public class OzQuickSMSMessage : OzSMSMessage_TextMessage
    {
        #region Fields

        private OzSMSMessage_TextMessage _selectedSMS;

        #endregion

        #region Properties

        /// <summary>
        /// Overridden only so the text is serialized as a DataMember of this contract.
        /// </summary>
        [DataMember]
        public override string MessageText
        {
            get => base.MessageText;
            set => base.MessageText = value;
        }

        /// <summary>
        ///     The selectable content.
        /// </summary>
        [DataMember]
        [OzA_Form("PreDefinedMsg",
            Label = "",
            LabelPosition = OzA.LabelPosition.Before,
            Type = typeof(OzGPC_MessageArea),
            CSSLabel = "width: 0px",
            TabPage = "General",
            GroupBox = "SMS",
            Order = 0)]
        public OzSMSMessage_TextMessage SelectableContent
        {
            get => _selectedSMS;
            // Setting a template overwrites MessageText. Clearing it to null keeps the last copied
            // text, so the message is not emptied.
            set
            {
                _selectedSMS = value;
                if (_selectedSMS == null)
                    return;
                MessageText = _selectedSMS.MessageText;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// While a template is chosen, its view is shown instead of this message's own.
        /// </summary>
        public override OzGPC GetContentGPC()
        {
            if (_selectedSMS != null)
                return _selectedSMS.GetContentGPC();

            return base.GetContentGPC();
        }

        #endregion
    }

    /// <summary>
    ///     <para> The simple quickstart SMS message, that is used for sending a <see cref="OzQuickSMSMessage" />.</para>
    ///     <remarks>
    ///         This is a <see cref="OzQuickMessage{TContent}" /> it is need to parse the properties from the request and
    ///         to have the
    ///         GPC and values correctly.
    ///     </remarks>
    /// </summary>
    [OzA_NiceTypeName("Text message", ShortName = "Text")]
    [OzA_Icon("OzSMSMessage.svg", Mini16x16 = "OzSMSMessage_TextMessageMini.png")]
    [DataContract(Name = "OzQuickSMS",
        Namespace = "Ozeki")]
    [OzA_FormHeader(DisplayStyle = OzFormStyle.FullForm, DescriptionLabel =
        "Text SMS messages are usually less then 160 characters long. If the character count exceeds this length, the message is sent through the network using " +
        "multiple SMS-es.")]
    public class OzSMSQuickStart : OzQuickMessage<OzQuickSMSMessage>
    {
        /// <summary>
        /// Same recipient editor as the e-mail quick start, but placed in the "SMS" group box.
        /// </summary>
        [DataMember]
        [OzA_Form("To",
            Label = "To",
            LabelPosition = OzA.LabelPosition.Above,
            Type = typeof(OzGPC_AddressListEditor),
            InitParameters = new object[] {""},
            TabPage = "General",
            GroupBox = "SMS",
            Order = 0)]
        public override List<string> Recipients { get; set; }
    }
}
