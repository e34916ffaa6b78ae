/*
 * Holds the workspace and proxy settings as one persisted config entry, with form attributes that
 * lay out its editor. The runtime reads WorkspaceName to register a workspace and to decide
 * whether a hosted tunnel is used. It reads ProxyHost, ProxyPort, ProxyUser and ProxyPassword to
 * open that tunnel. An empty ProxyPassword stops tunnel creation, and for hosts ending in
 * .chatproxy.example the password is expected in AES-encrypted form.
 */
using System;

namespace Ozeki
{
    /// <summary>
    /// Config item for chat server
    /// </summary>
    [OzA_NiceTypeName("Workspace settings")]
    [System.Runtime.Serialization.DataContract(Name = "OzConfig_ChatServer", Namespace = "Ozeki")]
    [OzA_FormHeader(
        DescriptionLabel = "The configuration of the chatserver's workspace and the proxy server.")]
    public class OzConfig_ChatServer : OzConf
    {
        /// <summary>
        /// The same text is the OzA_NiceTypeName, which OzConfigManagerChatServer.SelectByType uses
        /// to look up this entry, and it is returned below as both Name and ID.
        /// </summary>
        public static string ConfigurationName = "Workspace settings";

        /// <summary>
        /// Configuration name               
        /// </summary>
        public override string Name
        {
            get { return ConfigurationName; }
        }
        /// <summary>
        /// Configuration ID/GUID
        /// </summary>
        public override string ID
        {
            // ID equals Name, so every instance carries the same fixed identifier.
            get { return ConfigurationName; }
        }

        /// <summary>
        /// Name of the workspace
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [OzA_Form("WorkspaceName", Type = typeof(OzGPC_TextBox), TabPage = "General", GroupBox = "Workspace", Description = "You worskpace name can be used to access your chatserver online.", Label = "Workspace")]
        public string WorkspaceName { get; set; }

        /// <summary>
        /// SSH tunerl enabled state
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [OzA_Form("ProxyEnabled", TabPage = "General", GroupBox = "Proxy", Type = typeof(OzGPC_CheckBox), Label = "", LabelPosition = OzA.LabelPosition.Before, After = "Enable proxy server", Description = "A proxy server allows you to go online. It forwards traffic to your chatserver. \r\n                If you setup a proxy, you don't have to worry about static IP address allocation and firewall rules.")]
        public bool ProxyEnabled { get; set; }

        /// <summary>
        /// Name of the connection, name of the tunel
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [OzA_Form("ProxyHost", Type = typeof(OzGPC_TextBox), TabPage = "General", GroupBox = "Proxy", Label = "Proxy host")]
        public string ProxyHost { get; set; }

        /// <summary>
        /// Remote ssh server port
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [OzA_Form("ProxyPort", Type = typeof(OzGPC_PortEditor), TabPage = "General", GroupBox = "Proxy", Label = "Proxy port")]
        public int ProxyPort { get; set; }

        /// <summary>
        /// Remote user
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [OzA_Form("ProxyUser", Type = typeof(OzGPC_TextBox), TabPage = "General", GroupBox = "Proxy", Label = "Proxy user")]
        public string ProxyUser { get; set; }

        /// <summary>
        /// Remote users password
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [OzA_Form("ProxyPassword", Type = typeof(OzGPC_PasswordBox), TabPage = "General", GroupBox = "Proxy", Label = "Proxy pass")]
        public string ProxyPassword { get; set; }

        /// <summary>
        /// Entity initialization
        /// </summary>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            // Only a freshly created entry gets defaults; one loaded from storage keeps its saved
            // ProxyEnabled value.
            if (createAction != OzCreateAction.Created) return;

            ProxyEnabled = false;
        }
    }
}
