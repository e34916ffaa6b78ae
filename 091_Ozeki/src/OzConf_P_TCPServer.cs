/*
 * Configuration for a TCP listening server. Beyond OzConf_P_Server, it adds a serialized logging
 * switch, shown as a checkbox on the Logs tab. The constructors forward a protocol name and, in
 * the third, a listen port together with true to the base.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name="OzConf_P_TCPServer", Namespace="Ozeki")]
    public class OzConf_P_TCPServer : OzConf_P_Server
    {
        public OzConf_P_TCPServer()
            : base("TCP Server")
        {
        }

        public OzConf_P_TCPServer(string protocolname)
            : base(protocolname)
        {
        }

        public OzConf_P_TCPServer(string protocolname, int listenOnPort)
            : base(protocolname, listenOnPort, true)
        {
        }

        [DataMember]
        [OzA_Form("CanLogTcpServerComm", Label = "", Type = typeof(OzGPC_CheckBox),
                  LabelPosition = OzA.LabelPosition.Above, GroupBox = "Logging",
                  After = "Log TCP level communication", TabPage="Logs")]
        public override bool CanLogCommunication { get; set; } 

    }
}
