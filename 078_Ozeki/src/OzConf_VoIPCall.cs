/*
 * Holds the serialized settings of a VoIP call channel: the SIP account the softphone registers
 * with and the number dialed on each delivery. Both are data members, and their form attributes
 * place them on the General tab in separate group boxes.
 */
using System.Runtime.Serialization;
using Ozeki.VoIP;

namespace Ozeki;

[OzA_NiceTypeName("SIP account")]
[OzA_Icon("RunJobs_top_menu.svg")]
[OzA_Description("Provides the details for a SIP account to be used by a VoIP softphone")]
[OzA_FormHeader(DescriptionTitle = "VoIP call", DescriptionLabel = "Setup the SIP account to use and the default phone number to dial")]
[DataContract(Name = nameof(OzConf_VoIPCall), Namespace = "Ozeki")] // serialized
public class OzConf_VoIPCall : OzConf_C, IOzUpdateNotification
{		
	[DataMember] [OzA_Form(nameof(SipAccount), GroupBox = "SIP account", TabPage = "General")] public SIPAccount SipAccount { get; set; }
	
	[DataMember] [OzA_Form(nameof(NumberToDial), Label = "Number to dial", TabPage = "General", GroupBox = "Number to call", Description = "This is the phone number that will be dialed.")]
	public string NumberToDial { get; set; }
}
