using System;
using System.Runtime.Serialization;

namespace Ozeki
{
 /// <summary>
 /// The fixed contract Name and Namespace keep the serialized settings readable even if the class
 /// is renamed.
 /// </summary>
 [DataContract (Name = "OzConf_P_UDPClient", Namespace = "Ozeki")]
 [Serializable]
 public class OzConf_P_UDPClient:
     OzConf_P_Client
 {
  /// <summary>
  /// Has no DataMember attribute, so the data contract does not save it with the settings.
  /// </summary>
  public OzP_UDPServer Server;

  public OzConf_P_UDPClient():
   base("UDP Client") // default name
  {
   // default connection protocols
   Protocol = "udp";
  }

  public OzConf_P_UDPClient(string niceName,
                           string protocolname,
                           string remotehost, 
                           int    remoteport,
                           bool   noDelay = false
 ): this(protocolname,
                           remotehost, 
						   remoteport,
						   noDelay)
  {
		// The chained constructor's body runs first and sets Protocol to "UDP", so this line
		// overwrites it and the final value is lowercase "udp", matching the parameterless
		// constructor.
		Protocol = "udp";
		NiceName = niceName;
  }

  public OzConf_P_UDPClient(string protocolname, 
                            string remotehost, 
                            int    remoteport,
                            bool   noDelay = false): 
   // call the base constructor of Ozconf_P_Client too
   base(protocolname,
        remotehost,
        remoteport)
  {
   // Protocol name
   Protocol = "UDP";
		// Saved with the settings as a DataMember, like the connection fields.
		NoDelay = noDelay;
		}

  // the IP or DNS of the remote host
  [DataMember]
  [OzA_Form("RemoteHost",
       Type = typeof(OzGPC_TextBox),
       InitParameters = new object[]{"", "", "hostname or ip address" },
    	  Label = "Host",
    	  GroupBox = "Connect to server",
    	  TabPage = "General",
       Description = "Please enter the hostname or IP address, and the port number of the remote server. You may use IPv4 or IP6 addresses.")]
  public override string RemoteHost { get; set; }

  // Port number to connect at remote host
  [DataMember]
  [OzA_Validator(typeof(OzValidator_Port))]
  [OzA_Form ("RemotePort",
  	   Type = typeof(OzGPC_PortEditor),
  	   Label = "Port",
  	   GroupBox = "Connect to server",
  	   TabPage = "General")]
  public override int RemotePort { get; set; }

  // Log level
  [DataMember]
  [OzA_Form ("CanLogUDPClientComm", 
  	     Label = "",
  	     Type = typeof(OzGPC_CheckBox),
  	     GroupBox = "Log level",
  	     TabPage = "Advanced",
  	     Order = 1000,
  	     After = "Log communication at UDP/IP protocol layer")]
  public override bool CanLogCommunication { get; set; }

  // Name of the UDP Client
  [DataMember]
  [OzA_List("Configuration name")]
		[OzA_Order(Direction = OzOrderDirection.Ascending)]
  public override string Name { get {  return base.Name; } }
		
		 // no delay = true disables the Nagle's algorithm in TCP clients that enables small packets joining to a single packet
  [DataMember]
		public bool NoDelay { get; set; }
		
		
		public override string RemoteEndPointName
		{
				get
				{
						return RemoteHost + ":" + RemotePort.ToString();
				}
		}
 }
}
