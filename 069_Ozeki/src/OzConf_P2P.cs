/*
 * Holds the P2P chat settings: whether IP tunnels are allowed, which chat logins are accepted, the
 * nested server settings and whether HTTP traffic is logged. Its name is fixed to the config ID
 * "P2P", and its text form is that of the server settings.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("P2P")]
	[OzA_Description("Configure how your system should operate inside the global chat network.")]
	[DataContract(Name="OzConf_P2P", Namespace="Ozeki")]
	[OzA_FormHeader(DescriptionTitle = "Chat", DescriptionLabel = "Setup how your system is connected to the chat network. (Service restart needed to apply changes)")]
	public class OzConf_P2P : OzConf_P
	{
		public const string ConfigID = "P2P";

		/// <summary>
		/// Tunnel choice shown in a combo box; NotAllowed is value 0, so it is what the property
		/// holds when nothing sets it.
		/// </summary>
		public enum OzChatTunnelMode
		{
			[OzA_NiceTypeName("Not allowed")]
			NotAllowed,

			[OzA_NiceTypeName("Allowed")]
			Allowed
		}

		/// <summary>
		/// Login choice shown in a combo box; Local is value 0 and thus the value when nothing sets
		/// it.
		/// </summary>
		public enum OzChatLoginMode
		{
			[OzA_NiceTypeName("Local logins")]
			Local,

			[OzA_NiceTypeName("Local and remote logins")]
			LocalAndRemote,

			[OzA_NiceTypeName("Disabled")]
			Disabled,
		}

		/// <summary>
		/// Always reports the config ID; the empty setter discards any assigned name so the ID
		/// cannot change.
		/// </summary>
		public override string Name
		{
			get
			{
				return ConfigID;
			}
			set { }            
		}

		public override string Description
		{
			get
			{
				return "Configure how your system should operate inside the global chat network.";
			}
		}


		//-------------
		//Settings for tunnels

		[DataMember]
		[OzA_Form("ChatTunnelMode", Type = typeof(OzGPC_ComboBox_Enum<OzChatTunnelMode>), TabPage = "Advanced", GroupBox = "Tunnels", GroupBoxHidden = true,
			Description = "The chat system can setup IP tunnels to provide streaming for remote connections. This option makes phone calls, video calls or real time control flow streaming possible.",
			Popup = "Do not allow tunnels if you are unsure.",
			Label ="Tunnels")]
		public OzChatTunnelMode ChatTunnelMode { get; set; }

		//settings regarding logins
		[DataMember]
		[OzA_Form("ChatLoginMode", Type = typeof(OzGPC_ComboBox_Enum<OzChatLoginMode>), TabPage = "Advanced", GroupBox = "Chat login", GroupBoxHidden = true,
			Description = "Select how you wish to allow chat users to login.",
			Popup = "<B>Local:</B> Chat domains users can login to your system from a local webbrowser or a local chat client.<BR><BR>" +
			"<B>Local and remote:</B> Chat domains users can login to your system from a local and remote webbrowser and local and remote clients.<BR><BR>" +
			"<B>Disabled:</B> No chat users are allowed to login.<BR><BR>",
			Label ="Login")]
		public OzChatLoginMode ChatLoginMode { get; set; }

		//-------------------------
		//Server

		[DataMember]
		[OzA_Form("Server", TabPage = "General")]
		public OzConf_P_Server ServerConfig { get; set; }


		[DataMember]
		[OzA_Form("LogCommunication", Label = "", After = "Log HTTP communication", TabPage = "Advanced", GroupBox = "Logging", GroupBoxHidden = true,
		 LabelPosition = OzA.LabelPosition.Above, Type = typeof(OzGPC_CheckBox))]
		public bool LogCommunication { get; set; }


		/// <summary>
		/// Creates an empty server config so ToString has an object to delegate to after
		/// construction.
		/// </summary>
		public OzConf_P2P() : base("P2P")
		{
			ServerConfig = new OzConf_P_Server();
		}

		/// <summary>
		/// The text form is taken entirely from the server settings.
		/// </summary>
		public override string ToString()
		{
			return ServerConfig.ToString();
		}

	}
}
