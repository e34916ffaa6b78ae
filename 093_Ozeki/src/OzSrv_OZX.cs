/*
 * OZX network service that accepts client connections. It builds a stack of a TCP server with
 * hex-byte logging, an optional SSL layer and the OZX server layer, and it creates an OZX network
 * user account for each incoming user name.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("OZX SMS service", ShortName = "OZX")]
    [OzA_Description("The OZX service allows you to accept connections from OZX clients over the Internet.")]
    [OzA_Icon("oz-smsservice-smpp-icon.svg")]
    [OzA_FormHeader(DescriptionLabel = "Please configure your OZX SMS service")]
    [DataContract(Name = "OzSrv_OZX", Namespace = "Ozeki")]
    public class OzSrv_OZX : OzSrv_Network
    {
        [DataMember]
        [OzA_NiceTypeName("OZX server config")]
        [OzA_Form("OZX server")]
        public OzConf_P_OZXServer Conf_P_OZXServer { get; set; }

        protected override void CreateProtocolStack()
        {
            this.ProtocolStack = new OzProtocolStack();
            // Listens on the service's configured port, 9580 by default from the constructor.
            // TCP-level logging is turned off.
            OzConf_P_Server tcpServerConfig = OzP_TCPServer.CreateConfig("OZX Server", this.Conf_Srv_NetworkService.Port, "TCP Server", true);
            tcpServerConfig.CanLogCommunication = false;
            this.ProtocolStack.Push(typeof(OzP_TCPServer), tcpServerConfig).LogFormatter = new OzLogFormatter_HexBytes();
            if (this.UseSSL)
                this.InitSSLProtocolLayer();
            // Remote endpoints are added to log entries on the OZX layer before it is pushed, so
            // connections can be told apart in the logs.
            this.Conf_P_OZXServer.IncludeRemoteEndpointInLogEntries = true;
            this.ProtocolStack.Push(typeof(OzP_OZX), this.Conf_P_OZXServer);
        }

        protected override OzC_NetworkUserBase createNetworkClientUser(string userName)
        {
            return new OzC_NetworkUserOZX(userName);
        }

        /// <summary>
        /// The default port matches the client's default of 9580. OZX-layer communication logging
        /// starts on.
        /// </summary>
        public OzSrv_OZX()
        {
            this.Conf_Srv_NetworkService.Port = 9580;
            this.Conf_P_OZXServer = new OzConf_P_OZXServer();
            this.Conf_P_OZXServer.CanLogCommunication = true;
        }
    }
}
