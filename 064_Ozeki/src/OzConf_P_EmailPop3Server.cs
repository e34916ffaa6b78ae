/*
 * Configuration for the POP3 protocol layer. It stores a domain name that the layer passes along
 * when rendering downloaded messages, and a switch for logging traffic at the POP3 layer. Both
 * appear on the Advanced form tab.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
	[Serializable]
	[DataContract(Name = "OzConf_P_EmailPop3Server", Namespace = "Ozeki")]
	public class OzConf_P_EmailPop3Server : OzConf_P
	{
		public OzConf_P_EmailPop3Server()
			: base("POP3 server")
		{
		}

		[DataMember]
		[OzA_Form("Pop3Domain", Label = "Domain", Type = typeof(OzGPC_TextBox), Order = 1001,
			Description = "Optionally you can setup a domain name to append to message to and from addresses", GroupBox = "Domain", TabPage = "Advanced", GroupBoxHidden = false,
			Popup = "This domain name will be used in the address of downloaded messages.")]
		public string? Pop3Domain
		{
			get;
			set;
		}

		[DataMember]
		[OzA_Form("CanLog", Label = "", Type = typeof(OzGPC_CheckBox), Order = 1001,
			GroupBox = "Log level", TabPage = "Advanced", GroupBoxHidden = true, After="Log communication at POP3 protocol layer.")]
		public override bool CanLogCommunication
		{
			get;
			set;
		}

		protected override void InitLoadedOrCreated(OzCreateAction createAction)
		{
			base.InitLoadedOrCreated(createAction);
			// Only a newly created config gets these defaults. A config loaded from storage keeps
			// its saved domain and logging choice, and removing this check would overwrite them on
			// every load.
			if (createAction == OzCreateAction.Created)
			{
				CanLogCommunication = false;
				Pop3Domain = "localhost";
			}
		}
	}
}
