/*
 * Holds the serializable settings for a secure websocket client: the remote endpoint, an optional
 * local endpoint, the Nagle setting and a logging flag. Form and validator attributes drive the
 * editing UI, and DataMember marks what gets serialized. The constructors chain: the six-argument
 * UI constructor calls the four-argument one, which calls the base. Each constructor body then
 * sets Protocol to "wss", after the base constructor has run.
 */
using System;
using Ozeki.Common;
using System.Runtime.Serialization;

namespace Ozeki
{
    // This class is used to supply configuration info of WSS client.

    [Serializable()]
    [DataContract(Namespace = "Ozeki",Name = "OzConf_P_WebsocketClientDotNet")]
    public class OzConf_P_WebsocketClientDotNet : OzConf_P_Client
    {
        // default constructor
        public OzConf_P_WebsocketClientDotNet() : base("WSS Client")
        {
            Protocol = "wss";
        }

        // alternative constructor
        public OzConf_P_WebsocketClientDotNet(string remotehost,int remoteport) : base("wss client", remotehost, remoteport)
        {
            Protocol = "wss";
            NiceName = "wss client";
        }

        // extended constructor for UI constructor
        public OzConf_P_WebsocketClientDotNet(string niceName,string protocolname, string remotehost, int remoteport,string localhost,int localport, bool noDelay = false)
            : this(protocolname,
              remotehost ,remoteport , noDelay)
        {
            // The chained constructor has already set Protocol and NoDelay. Here protocolname
            // reaches only the base, while niceName overwrites NiceName.
            Protocol = "wss";
            NiceName = niceName; 
            // Only this constructor assigns the local endpoint. The other constructors leave
            // LocalHost null and LocalPort 0.
            LocalHost = localhost;
            LocalPort = localport;   
        }

        /// <summary>
        /// The first argument goes to the base as its name. Without a noDelay argument, NoDelay
        /// stays false.
        /// </summary>
        public OzConf_P_WebsocketClientDotNet(string protocolname, string remotehost, int remoteport, bool noDelay = false)
            : base( protocolname, remotehost , remoteport)
        {
            Protocol = "wss"; 
            NoDelay = noDelay;
        }

        [DataMember]
        [OzA_Form("RemoteHost", Type = typeof(OzGPC_TextBox), InitParameters = new object[] { "", "", "hostname or ip address" },
          Label = "Host", GroupBox = "Connect to server", TabPage = "General",
         Description = "Please enter the hostname or IP address, and the port number of the remote server. You may use IPv4 or IP6 addresses.")]
        public override string RemoteHost { get; set; }

        [DataMember]
        [OzA_Validator(typeof(OzValidator_Port))]
        [OzA_Form("RemotePort", Type = typeof(OzGPC_PortEditor),
            Label = "Port", GroupBox = "Connect to server", TabPage = "General"
        )]
        public override int RemotePort { get; set; }

        [DataMember]
        [OzA_Form("LocalHost", Type = typeof(OzGPC_TextBox), InitParameters = new object[] { "", "", "hostname or ip address" },
         Label = "Host", GroupBox = "Connect to server", TabPage = "General",
         Description = "Please enter the hostname or IP address, and the port number of the remote server. You may use IPv4 or IP6 addresses.")]
        public string LocalHost { get; set; }

        [DataMember]
        [OzA_Validator(typeof(OzValidator_Port))]
        [OzA_Form("LocalPort", Type = typeof(OzGPC_PortEditor),
            Label = "Port", GroupBox = "Connect to server", TabPage = "General"
        )]
        public int LocalPort { get; set; }


        [DataMember]
        public override bool CanLogCommunication { get; set; }


        // This configuration could help to sort all the Websocket client configurations. 
        [DataMember]
        [OzA_List("Configuration name")]
        [OzA_Order(Direction = OzOrderDirection.Ascending)]
        public override string Name
        {
            get
            {
                // The getter only forwards to the base. The override exists to attach the list and
                // ascending-order attributes.
                return base.Name;
            }
        }

        // This value is needed for configurations enabling settings of Nagle's algorithm when connection is established.
        [DataMember]
        public bool NoDelay { get; set; }


        public override string RemoteEndPointName
        {
            get
            {
                // RemotePort is printed in its default string form. For example, host "srv" and
                // port 8443 give "srv:8443".
                return RemoteHost + ":" + RemotePort.ToString();
            }
        }
    }
}
