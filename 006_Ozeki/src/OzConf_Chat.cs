/*
 * Holds the chat network settings as a serializable config object whose attributes also describe
 * its settings form: tabs, group boxes, control types, labels and help popups. Three nested enums
 * supply the choices for login, transport protocol and tunnel permission. OzFeatureP2PTransport
 * loads or creates this object under ConfigID. It reads OperationMode to decide whether links
 * start at all, and reads ServerConfig.ListenPort for the listener port.
 */
using Ozeki.Libs.Ozeki;
using System.Runtime.Serialization;

namespace Ozeki
{
  [OzA_NiceTypeName("Chat")]
  [OzA_Description("Configure how your system should operate inside the global chat network.")]
  [OzA_FormHeader(DescriptionTitle = "Chat", DescriptionLabel = "Setup how your system is connected to the chat network. (Service restart needed to apply changes)")]
  [DataContract(Name = "OzConf_P2PStation_ServerTransport", Namespace = "Ozeki")]
  public class OzConf_Chat : OzConf_P
  {
    /// <summary>
    /// Explicit numbers pin each member's value even if members are reordered; OzA_NiceTypeName
    /// attaches the display text for each choice.
    /// </summary>
    public enum OzChatLoginMode
    {
      [OzA_NiceTypeName("Local logins")]
      Local = 0,
      [OzA_NiceTypeName("Local and remote logins")]
      LocalAndRemote = 1,
      [OzA_NiceTypeName("Disabled")]
      Disabled = 2,
    }

    public enum OzChatProtocol
    {
      [OzA_NiceTypeName("UDP")]
      UDP = 0,
      [OzA_NiceTypeName("TCP")]
      TCP = 1,
    }

    public enum OzChatTunnelMode
    {
      [OzA_NiceTypeName("Not allowed")]
      NotAllowed = 0,
      [OzA_NiceTypeName("Allowed")]
      Allowed = 1,
    }

    /// <summary>
    /// Key under which OzFeatureP2PTransport looks up, creates and stores this config in
    /// OzConfigManager; the constructor passes the same text to the base class.
    /// </summary>
    public const string ConfigID = "Chat";

#region properties

    /// <summary>
    /// The setter discards assignments, so Name always reports ConfigID whatever a caller or loader
    /// tries to set.
    /// </summary>
    public override string Name
    {
      get { return ConfigID; }
      set { }
    }

    public override string Description
    {
      get { return "Configure how your system should operate inside the global chat network."; }
    }

    /// <summary>
    /// OzFeatureP2PTransport starts its link aggregator only when this is
    /// OzChatNetworkMode.TcpBased; any other mode leaves the transport idle.
    /// </summary>
    [DataMember]
    [OzA_Form("OperationMode", Type = typeof(OzGPC_ComboBox_Enum<OzChatNetworkMode>), Label = "Communication", GroupBox = "Operation", TabPage = "General", CSSStyle = "width: 80px", Description = "Please select the preferred operation mode for the chat network. If unsure, select HTTP.")]
    public OzChatNetworkMode OperationMode { get; set; }

    [DataMember]
    [OzA_Form("OnlineNotifs", Type = typeof(OzGPC_CheckBox), Label = "", LabelPosition = OzA.LabelPosition.After, After = "Show Online status notifications", TabPage = "Advanced", GroupBox = "Notifications", Description = "If online status notifications are enabled, a popup window will show if a user goes online.")]
    public bool OnlineNotifs { get; set; }

    [DataMember]
    [OzA_Form("ChatTunnelMode", Type = typeof(OzGPC_ComboBox_Enum<OzChatTunnelMode>), Label = "Tunnels", TabPage = "Advanced", GroupBox = "Tunnels", GroupBoxHidden = true, Description = "The chat system can setup IP tunnels to provide streaming for remote connections. This option makes phone calls, video calls or real time control flow streaming possible.", Popup = "Do not allow tunnels if you are unsure.")]
    public OzChatTunnelMode ChatTunnelMode { get; set; }

    [DataMember]
    [OzA_Form("ChatLoginMode", Type = typeof(OzGPC_ComboBox_Enum<OzChatLoginMode>), Label = "Login", TabPage = "Advanced", GroupBox = "Chat login", GroupBoxHidden = true, Description = "Select how you wish to allow chat users to login.", Popup = "<B>Local:</B> Chat domains users can login to your system from a local webbrowser or a local chat client.<BR><BR><B>Local and remote:</B> Chat domains users can login to your system from a local and remote webbrowser and local and remote clients.<BR><BR><B>Disabled:</B> No chat users are allowed to login.<BR><BR>")]
    public OzChatLoginMode ChatLoginMode { get; set; }

    /// <summary>
    /// The form popup states that a service or computer restart is needed after a change, so a
    /// running transport does not pick up a new value.
    /// </summary>
    [DataMember]
    [OzA_Form("ChatPreferredProtocol", Type = typeof(OzGPC_ComboBox_Enum<OzChatProtocol>), Label = "Protocol", TabPage = "General", GroupBox = "Server transport", Description = "Please select the preferred protocol to use to communictae with the relay station responsible for connection setup.", Popup = "After changing this setting, you need to restart the Ozeki service, or your computer.")]
    public OzChatProtocol ChatProtocol { get; set;  }

    /// <summary>
    /// Created in the constructor so GetConfig can set ListenPort on a fresh instance without a
    /// null check.
    /// </summary>
    [DataMember]
    [OzA_Form("Server", TabPage = "General")]
    public OzConf_P_Server ServerConfig { get; set; }

    [DataMember]
    [OzA_Form("EdirectTargetDomain", Label = "Target domaint", TabPage = "Advanced", GroupBox = "Redirection", GroupBoxHidden = true, Description = "You may redirect incoming connection requests to the relay controller of a specified domain.", Popup = "Please provide the name of the target domain, where the incoming requests should be redirected to! Leave blank if unsure!", LabelPosition = OzA.LabelPosition.Before, Type = typeof(OzGPC_TextBox))]
    public string RedirectTargetDomain { get; set; }

#endregion

    public OzConf_Chat ()
      : base("Chat")
    {
      ServerConfig = new OzConf_P_Server();
      OnlineNotifs = false;
    }

    /// <summary>
    /// Describes the whole config by its server settings alone; the chat modes are not part of the
    /// text.
    /// </summary>
    public override string ToString ()
    {
      return ServerConfig.ToString();
    }
  }
}
