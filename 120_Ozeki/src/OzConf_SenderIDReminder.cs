/*
 * Puts a read-only Sender ID hint on the Advanced tab of the configuration form. The property only
 * carries the form attribute, which renders it as a label.
 */
namespace Ozeki
{
	using System;
	using System.Runtime.Serialization;
	[DataContract(Name = "OzConf_SenderIDReminder", Namespace = "Ozeki")]
	
	[Serializable]
	public class OzConf_SenderIDReminder : OzManagedItem
	{
		[OzA_Form("SenderIDReminder", Label = "", Type = typeof(OzGPC_Label), 
            TabPage = "Advanced", LabelPosition = OzA.LabelPosition.Above, GroupBox = "Sender ID", GroupBoxHidden = true,
            Description = "To specify the Sender ID for outgoing messages, please open the Powers tab and add the Sender ID power. This will enable the Sender ID customization functionality for this connection.",
            Order = 90)]
		public string SenderIDHint
		{
			// This is always empty because the visible text comes from the attribute's
			// Description. Having no DataMember attribute, it is left out of data-contract
			// serialization.
			get { return ""; }
		}
	}
}
