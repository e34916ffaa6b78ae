/*
 * Holds the settings for a simple automatic reply and describes how its two text fields appear in
 * a form. The class is serialized as a data contract. The sender address is shown on the Advanced
 * tab and the reply text on the General tab.
 */
using System;

namespace Ozeki
{
    #region OzConf_C_AutoReplyEasy

    [OzA_NiceTypeName("Autoreply easy")]
    [System.Runtime.Serialization.DataContractAttribute(Name = "OzConf_C_AutoReplyEasy", Namespace = "Ozeki")]
    public class OzConf_C_AutoReplyEasy : OzConf_C_AutoReplyBase
    {
        /// <summary>
        /// These names serve both as labels and as group box titles, so the sender address field
        /// shares one name for its label and its group.
        /// </summary>
        protected const string GROUPBOX_SENDER_ADDRESS = "Sender address";
        protected const string TABPAGE_ADVANCED = "Advanced";
        protected const string GROUPBOX_AUTOREPLY = "Autoreply";
       
        [System.Runtime.Serialization.DataMemberAttribute]
        [OzA_Form(
            "SenderAddress",
            Label = GROUPBOX_SENDER_ADDRESS,
            TabPage = TABPAGE_ADVANCED,
            GroupBox = GROUPBOX_SENDER_ADDRESS,
            GroupBoxHidden = true,
            Description = "Specify the sender address. This can be a phone number for SMS, an e-mail address or any other address you wish to use as the default message sender.")]
          
        public string SenderAddress { get; set; }

        [System.Runtime.Serialization.DataMember]
        [OzA_Form("AutoReplyScript", Label = "Reply message",
            TabPage = "General", GroupBox = GROUPBOX_AUTOREPLY,
            Type = typeof(OzGPC_TextArea), LabelPosition = OzA.LabelPosition.Before,
            CSSStyle = "min-width: 330px; max-width: 400px; min-height: 100px; height: 220px; width: 330px;")]
        public virtual string AutoReplyScript { get; set; }

        public OzConf_C_AutoReplyEasy() 
        {
            // Set only in the constructor; a data contract deserializer does not run constructors,
            // so a stored object lacking this member keeps null instead.
            AutoReplyScript = "Thank you for your message!";
        }
    }

    #endregion
}
