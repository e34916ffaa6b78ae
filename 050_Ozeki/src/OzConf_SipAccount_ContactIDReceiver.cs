/*
 * Configuration for the Contact ID receiver, holding the single SIP account it registers with,
 * serialized as a data member and edited in the SIP account group of the General tab.
 */
using Ozeki;
using Ozeki.VoIP;
using System.Runtime.Serialization;


namespace Ozeki
{
    [OzA_NiceTypeName("SIP account")]
    [OzA_Icon("RunJobs_top_menu.svg")]
    [OzA_Description("Provides the details for a SIP account to be used by a VoIP softphone")]
    [OzA_FormHeader(DescriptionTitle = "Contact ID receiver", DescriptionLabel = "Setup the SIP account to use for receiving contact ID alarm messages")]
    [DataContract(Name = "OzConf_SipAccount_ContactIDReceiver", Namespace = "Ozeki")]
    public class OzConf_SipAccount_ContactIDReceiver : OzConf_C
    {

        [DataMember]
        [OzA_Form("SipAccount", GroupBox = "SIP account", TabPage = "General")]

        public SIPAccount SipAccount { get; set; }

    }
}
