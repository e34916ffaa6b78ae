namespace Ozeki
{
	/// <summary>
	/// The server part of the P2P Link transport stack.
	/// </summary>
	[OzA_NiceTypeName("P2P Server UDP")]
	public class OzP2PLink_ServerTransport_UDP : OzProtocolStack
	{

		/// <summary>
		/// Casts the base Config, so the stack must be configured with an OzConf_Chat that carries
		/// ServerConfig.ListenPort.
		/// </summary>
		public OzConf_Chat Conf { get { return (OzConf_Chat)Config; } }

		public OzP_UDPServer UDPServer { get; private set; }  //!!! Not null guaranteed!

		/// <summary>
		/// Constructs the server transport stack by plugging up the components one by one.
		/// </summary>
		public OzP2PLink_ServerTransport_UDP() : base()
		{
			this.InitServerTransport();
		}

		/// <summary>
		/// Constructs the server transport stack by plugging up the components one by one.
		/// </summary>
		public OzP2PLink_ServerTransport_UDP(OzConf_P conf) : base(conf)
		{
			this.InitServerTransport();
		}

		/// <summary>
		/// Constructs the server transport stack by plugging up the components one by one.
		/// </summary>
		public OzP2PLink_ServerTransport_UDP(OzClientManager clientManager, OzConf_P conf) : base(clientManager, conf)
		{
			this.InitServerTransport();
		}

		/// <summary>
		/// Same layer order as the client stack, so both ends frame, ping and encode messages
		/// alike.
		/// </summary>
		private void InitServerTransport()
		{
			this.UDPServer = (OzP_UDPServer)this.Push(typeof(OzP_UDPServer), OzP_UDPServer.CreateConfig("P2P Server UDP", Conf.ServerConfig.ListenPort, "UDP Server", false));
			this.Push(typeof(OzP_UDPSegmenter)); 
			this.Push(typeof(OzP_Etx03));
			OzConf_P_KeepAlive keepAliveConf = new OzConf_P_KeepAlive("Connection management");
			keepAliveConf.TimerConfig.KeepConnectionEnabled = false;
			keepAliveConf.TimerConfig.KeepalivePingsEnabled = true;
			// Pings every 15 seconds, four times as often as the client side.
			keepAliveConf.TimerConfig.KeepAlivePeriod_Sec = 15;
			keepAliveConf.TimerConfig.ReconnectPeriod_Sec = 20;
			keepAliveConf.TimerConfig.ReconnectPeriodIncrement = true;
			this.Push(typeof(OzP_KeepAlive), keepAliveConf);
			this.Push(typeof(OzP_P2PTransport_Encoder));
			this.Push(typeof(OzP_MultiSendS2S)); 
		}
	}
}
