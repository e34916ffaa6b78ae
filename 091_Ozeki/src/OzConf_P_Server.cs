/*
 * Holds the settings of a protocol layer that listens on a local port: its display name, protocol
 * name, port and whether another port may be used. The constructors chain, each calling the
 * simpler one and then overwriting fields, so later assignments win.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Configuration of a protocol layer that listens on a local port. With DynamicPort the server
    /// may take another free port when ListenPort is taken, and ListenPort is updated to it.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzConf_P_Server", Namespace = "Ozeki")]
    public class OzConf_P_Server : OzConf_P
    {
        public OzConf_P_Server()
            : this("Server")
        {
        }

        public OzConf_P_Server(string name)
            : base(name)
        {
            NiceName = name;
            // Protocol also defaults to the name, unlike the client configuration, which leaves it
            // unset.
            Protocol = name;
        }

        public OzConf_P_Server(string protocolname, int listenOnPort, bool dynamicPort)
            : this(protocolname)
        {
            ListenPort = listenOnPort;
            DynamicPort = dynamicPort;
        }

        public OzConf_P_Server(string niceName, string protocol, int listenOnPort, bool dynamicPort)
            : this(protocol, listenOnPort, dynamicPort)
        {
            // The chained constructor set NiceName to the protocol, so it is replaced here and the
            // two can differ.
            NiceName = niceName;
        }

        [DataMember]
        public string Protocol { get; set; }

        [DataMember]
        public string NiceName { get; set; }

        [DataMember]
        [OzA_Validator(typeof(OzValidator_Port))]
        [OzA_Form("ListenPort", Type = typeof(OzGPC_PortEditor), Label = "Port", GroupBox = "Listen on", TabPage = "General")]
        public int ListenPort { get; set; }

        [DataMember]
        public bool DynamicPort { get; set; }

        public override string RemoteEndPointName
        {
            get { return "0.0.0.0:" + ListenPort; }
        }

        public override string ToString()
        {
            // E.g. "Web (port 80)".
            return NiceName + " (port " + ListenPort + ")";
        }
    }
}
