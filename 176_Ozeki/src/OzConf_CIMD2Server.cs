/*
 * CIMD2 protocol-layer settings: a window size and a communication-logging flag. The client
 * settings derive from this class and add credentials.
 */
using System.Runtime.Serialization;

namespace Ozeki {
    
    [DataContract( Name = "OzConf_CIMD2Server", Namespace = "Ozeki" )]
    public class OzConf_CIMD2Server : OzConf_P_SMSNetworkClient
    {
        [DataMember]
        public override bool CanLogCommunication { get; set; }

        [OzA_Form( "ProtocolWindowSize", Label = "Window size", TabPage = "Advanced", GroupBoxHidden = true, Description = "If you wish to support windowing, you may increase the window size.", GroupBox = "Connection", CSSStyle = "width: 70px;" )]
        [DataMember]
        public int WindowSize { get; set; }

        public OzConf_CIMD2Server() : base("CIMD2 Server")
        {
            // The default is 1, and logging is off. Per the form description, windowing is
            // supported by raising the window size.
            WindowSize = 1;
            CanLogCommunication = false;
        }
    }
}
