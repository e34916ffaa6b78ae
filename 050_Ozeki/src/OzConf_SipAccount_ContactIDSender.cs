/*
 * Configuration for a Contact ID sender, holding the SIP account to call from and the number to
 * dial, both serialized and edited on the General tab. The class only holds the data and does not
 * dial anything.
 */
using Ozeki;
using Ozeki.VoIP;
using System.Runtime.Serialization;


namespace Ozeki
{

    [OzA_NiceTypeName("SIP account")]
    [OzA_Icon("RunJobs_top_menu.svg")]
    [OzA_Description("Provides the details for a SIP account to be used by a VoIP softphone")]
    [DataContract(Name = "OzConf_SipAccount_ContactIDSender", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionTitle = "Contact ID sender", DescriptionLabel = "Setup the SIP account to use and the default phone number to dial for sending contact ID alarm messages")]
    public class OzConf_SipAccount_ContactIDSender : OzConf_C, IOzUpdateNotification
    {

        [DataMember]
        [OzA_Form("SipAccount", GroupBox="SIP account", TabPage = "General")]
        public SIPAccount SipAccount { get; set; }
        
        /// <summary>
        /// Kept as free text; nothing here checks its format.
        /// </summary>
        [DataMember]
        [OzA_Form("NumberToDial", Label = "Number to dial", GroupBox = "Number to call", TabPage = "General", 
            Description = "This is the phone number that will be dialed to send the Contact ID alarm notification")]
        public string NumberToDial { get; set; }
    }

}
