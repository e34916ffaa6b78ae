/*
 * Serializable configuration for an outgoing TCP connection. It adds a NoDelay flag, and form,
 * list and validation attributes on the host, port and name. Every constructor fixes Protocol to
 * "tcp". The constructor that takes a nice name first runs the four-argument constructor, which
 * sets NoDelay, and then replaces NiceName with its own argument.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [Serializable]
    [DataContract(Name = "OzConf_P_TCPClient", Namespace = "Ozeki")]
    public class OzConf_P_TCPClient : OzConf_P_Client
    {
        public OzConf_P_TCPClient()
            : base("TCP Client")
        {
            Protocol = "tcp";
        }

        /// <summary>
        /// Passes "tcp client" as the first base argument and also sets it as NiceName; NoDelay
        /// keeps its default of false.
        /// </summary>
        public OzConf_P_TCPClient(string remotehost, int remoteport)
            : base("tcp client", remotehost, remoteport)
        {
            Protocol = "tcp";
            NiceName = "tcp client";
        }

        /// <summary>
        /// The chained constructor has already set Protocol and NoDelay, so this body only sets
        /// NiceName to the caller's value.
        /// </summary>
        public OzConf_P_TCPClient(string niceName, string protocolname, string remotehost, int remoteport, bool noDelay = false)
            : this(protocolname, remotehost, remoteport, noDelay)
        {
            Protocol = "tcp";
            NiceName = niceName;
        }

        public OzConf_P_TCPClient(string protocolname, string remotehost, int remoteport, bool noDelay = false)
            : base(protocolname, remotehost, remoteport)
        {
            Protocol = "tcp";
            NoDelay = noDelay;
        }

        /// <summary>
        /// RemoteHost takes either a hostname or an IPv4 or IPv6 literal; OzP_TCPClient resolves it
        /// through DNS before connecting.
        /// </summary>
        [DataMember]
        [OzA_Form("RemoteHost", Type = typeof(OzGPC_TextBox), InitParameters = new object[] { "", "", "hostname or ip address" },
                  Label = "Host", GroupBox = "Connect to server", TabPage = "General",
                  Description = "Please enter the hostname or IP address, and the port number of the remote server. You may use IPv4 or IP6 addresses.")]
        public override string RemoteHost { get; set; }


        [DataMember]
        [OzA_Validator(typeof(OzValidator_Port))]
        [OzA_Form("RemotePort", Type = typeof(OzGPC_PortEditor),
                  Label = "Port", GroupBox = "Connect to server", TabPage = "General")]
        public override int RemotePort { get; set; }
        
        [DataMember]
        public override bool CanLogCommunication { get; set; }

        /// <summary>
        /// Only the getter is overridden, returning base.Name unchanged; the override exists to
        /// carry the list and ordering attributes.
        /// </summary>
        [DataMember]
        [OzA_List("Configuration name")]
        [OzA_Order(Direction = OzOrderDirection.Ascending)]
        public override string Name
        {
            get
            {
                return base.Name;
            }
        }

        [DataMember]
        public bool NoDelay { get; set; }


        /// <summary>
        /// Joins host and port with a colon, so host "server" and port 8080 give "server:8080";
        /// OzP_TCPClient uses this text in log lines and as its fallback endpoint.
        /// </summary>
        public override string RemoteEndPointName
        {
            get
            {
                return RemoteHost + ":" + RemotePort;
            }
        }

    }
}
