/*
 * Adds login credentials to the CIMD2 server settings, so a client config also inherits the window
 * size and logging fields. Password is edited in a password box.
 */
using System.Runtime.Serialization;

namespace Ozeki {
    
    [DataContract( Name = "OzConf_CIMD2Client", Namespace = "Ozeki" )]
    public class OzConf_CIMD2Client : OzConf_CIMD2Server
    {

        [OzA_Form( "Username", TabPage = "General", GroupBox = "Connect to server" )]
        [DataMember]
        public string Username { get; set;}
        
        [OzA_Form( "Password", TabPage = "General", GroupBox = "Connect to server", Type = typeof(OzGPC_PasswordBoxSimple) )]
        [DataMember]
        public string Password { get; set;}
    }
}
