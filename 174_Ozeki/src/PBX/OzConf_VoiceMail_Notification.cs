/*
 * Holds voicemail notification settings, an on/off switch and an e-mail address, shown in the
 * Voicemail group of the Advanced tab and stored with the extension through the data contract.
 */
using System.Runtime.Serialization;

namespace Ozeki.PBX
{
    [OzA_FormHeader(DescriptionLabel = "Voicemail notificatoin configuration.")]
    [DataContract(Name = "OzConf_VoiceMail_Notification", Namespace = "Ozeki.PBX")]
    public class OzConf_VoiceMail_Notification : OzConf
    {
        [DataMember]
        [OzA_Form("EnableEmailNotification", Label = "", LabelPosition = OzA.LabelPosition.None, After = "Enable e-mail notifications", TabPage = "Advanced", GroupBox = "Voicemail",
            Order = 20)]
        public bool EnableEmailNotification { get; set; }

        [DataMember]
        [OzA_Form("EmailAddress", Label = "E-mail", Description = "Please provide the e-mail address to use for voicemail notifications.", TabPage = "Advanced",
            GroupBox = "Voicemail", Order = 21)]
        public string EmailAddress { get; set; }

        public OzConf_VoiceMail_Notification() : base()
        {
            // Notifications start switched off, and EmailAddress starts as null until it is set.
            EnableEmailNotification = false;
        }
    }
}
