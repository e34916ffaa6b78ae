/*
 * Holds the chat service settings as a serializable configuration object whose properties also
 * drive a generated settings form. Each data member pairs a DataContract field with an OzA_Form
 * attribute giving its control type, tab page, group box and help text, so one property defines
 * both the stored value and its editor. The four enum settings use enum combo boxes, and the
 * nested server configuration sits on the General tab. The configuration reports a fixed name, and
 * its text form comes from the server configuration.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The serialized contract name and namespace are fixed here, so stored data keeps matching
    /// even if the class is renamed, while changing them stops existing saved settings from being
    /// read.
    /// </summary>
    [DataContract(Namespace="Ozeki", Name="OzConf_P2PStation_ServerTransport")]
    [OzA_FormHeader(DescriptionTitle="Chat", DescriptionLabel="Setup how your system is connected to the chat network. (Service restart needed to apply changes)")]
    [OzA_Description("Configure how your system should operate inside the global chat network.")]
    [OzA_NiceTypeName("Chat")]
    public class OzConf_Chat : OzConf_P
    {
        public const string ConfigID = "Chat";
        
        public enum OzChatProtocol { [OzA_NiceTypeName("UDP")]UDP, [OzA_NiceTypeName("TCP")]TCP };
        /// <summary>
        /// DataContract stores enum members by name, so renaming a member breaks settings already
        /// saved under the old name.
        /// </summary>
        public enum OzChatLoginMode { [OzA_NiceTypeName("Local logins")]Local, [OzA_NiceTypeName("Local and remote logins")]LocalAndRemote, [OzA_NiceTypeName("Disabled")]Disabled };
        public enum OzChatOperationMode { [OzA_NiceTypeName("Global network")]Global, [OzA_NiceTypeName("Local network")]Local, [OzA_NiceTypeName("Disabled")]Disabled };
        public enum OzChatTunnelMode { [OzA_NiceTypeName("Not allowed")]NotAllowed, [OzA_NiceTypeName("Allowed")]Allowed};

        /// <summary>
        /// The constructor leaves the enum settings unset, so a new instance starts at each enum's
        /// first member: Global mode, UDP, Local logins and tunnels NotAllowed.
        /// </summary>
        [DataMember]
        [OzA_Form("ChatOperationMode", Type = typeof(OzGPC_ComboBox_Enum<OzChatOperationMode>),TabPage="General",Popup="After changing this setting, you need to restart the Ozeki service, or your computer.",Label="Chat mode",GroupBox="Service mode",Description="Please select the operation mode for this computer. The default operation mode is Global, which means yout system will participate in the global chat network.")]
        public OzChatOperationMode ChatOperationMode { get; set; }

        [DataMember]
        [OzA_Form("ChatPreferredProtocol", Type = typeof(OzGPC_ComboBox_Enum<OzChatProtocol>), TabPage = "General", Popup="After changing this setting, you need to restart the Ozeki service, or your computer.",GroupBox="Server transport",Label="Protocol",Description="Please select the preferred protocol to use to communictae with the relay station responsible for connection setup.")]
        public OzChatProtocol ChatProtocol { get; set; }

        [DataMember]
        [OzA_Form("ChatLoginMode", Type = typeof(OzGPC_ComboBox_Enum<OzChatLoginMode>), TabPage = "Advanced",GroupBoxHidden=true,GroupBox="Chat login",Popup="<B>Local:</B> Chat domains users can login to your system from a local webbrowser or a local chat client." + 
                                                                                            "<BR><BR><B>Local and remote:</B> Chat domains users can login to your system from a local and remote webbrowser and local and remote clients." +
                                                                                            "<BR><BR><B>Disabled:</B> No chat users are allowed to login.<BR><BR>",Label="Login",Description="Select how you wish to allow chat users to login.")]
        public OzChatLoginMode ChatLoginMode { get; set; }

        [DataMember]
        [OzA_Form("ChatTunnelMode", Type = typeof(OzGPC_ComboBox_Enum<OzChatTunnelMode>), TabPage = "Advanced", GroupBoxHidden = true, GroupBox = "Tunnels", Description = "The chat system can setup IP tunnels to provide streaming for remote connections. This option makes phone calls, video calls or real time control flow streaming possible.", Popup = "Do not allow tunnels if you are unsure.", Label = "Tunnels")]
        public OzChatTunnelMode ChatTunnelMode { get; set; }

        /// <summary>
        /// Stored as given, and the help text treats an empty value as no redirection.
        /// </summary>
        [DataMember]
        [OzA_Form("EdirectTargetDomain",Label="Target domaint",Type=typeof(OzGPC_TextBox),TabPage="Advanced",LabelPosition= OzA.LabelPosition.Before, GroupBoxHidden = true, GroupBox = "Redirection", Description = "You may redirect incoming connection requests to the relay controller of a specified domain.", Popup = "Please provide the name of the target domain, where the incoming requests should be redirected to! Leave blank if unsure!")]
        public string RedirectTargetDomain { get; set; }

        [DataMember]
        [OzA_Form("Server",TabPage="General")]
        public OzConf_P_Server ServerConfig { get; set; }
        
        #region Constructor(s)
        public OzConf_Chat()
            : base("Chat")
        {
            // Created here so a fresh instance has a server configuration for ToString to delegate
            // to.
            ServerConfig = new OzConf_P_Server();
        }
	    #endregion

	    /// <summary>
	    /// Shows only the nested server settings, not the chat modes.
	    /// </summary>
	    public override string ToString()
	    {
		    return ServerConfig.ToString();
	    }

        public override string Name
        {
            get
            {
                return OzConf_Chat.ConfigID;
            }
            // Assignments are ignored, so Name always reports ConfigID, the same text passed to
            // the base constructor.
            set
            {
            }
        }

        public override string Description
        {
            get
            {
                // Same text as the class's OzA_Description attribute.
                return "Configure how your system should operate inside the global chat network.";
            }
        }
    }
}
