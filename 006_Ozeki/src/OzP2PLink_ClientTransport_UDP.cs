namespace Ozeki
{
	/// <summary>
	/// The client part of the P2P Link transport stack.
	/// </summary>
	[OzA_NiceTypeName("P2P Client UDP")]
	public class OzP2PLink_ClientTransport_UDP : OzProtocolStack
	{

		/// <summary>
		/// Casts the base Config, so the stack must be built with an OzConf_P2PLink_ClientTransport
		/// or this throws on first access.
		/// </summary>
		public OzConf_P2PLink_ClientTransport Conf { get { return (OzConf_P2PLink_ClientTransport)Config; } }

		public OzP_UDPClient UDPClient { get; private set; }  //!!! Not null guaranteed!


		/// <summary>
		/// Constructs the client transport stack by plugging up the components one by one.
		/// </summary>
		public OzP2PLink_ClientTransport_UDP() 
		{
			this.initClientTransport(); 
		}

		/// <summary>
		/// Constructs the client transport stack by plugging up the components one by one.
		/// </summary>
		/// <param name="conf"></param>
		public OzP2PLink_ClientTransport_UDP(OzConf_P conf) 
			: base(conf)
		{
			this.initClientTransport(); 
		}

		/// <summary>
		/// Layers are pushed bottom-up: UDP socket, segmentation, ETX framing, keep-alive,
		/// encoding, then multi-send on top. Reordering changes what each layer sees as payload.
		/// </summary>
		protected void initClientTransport()
		{
			OzConf_P_Client conf = OzP_UDPClient.CreateConfig("P2P Client (UDP)", Conf.ClientConfig.RemoteHost, Conf.ClientConfig.RemotePort, true);
			conf.Protocol = "UDP client";
			// Twenty seconds for the UDP client to count as connected.
			conf.ConnectTimeoutInMilliSeconds = 20000; //20 sec
			this.UDPClient = (OzP_UDPClient)this.Push(typeof(OzP_UDPClient), conf);
			this.UDPClient.LogFormatter = new OzLogFormatter_PlainText();
			this.UDPClient.M.LogSource = OzFeatureP2PTransport.Instance.LogSource;
			this.Push(typeof(OzP_UDPSegmenter));
			this.Push(typeof(OzP_Etx03));
			OzConf_P_KeepAlive keepAliveConf = new OzConf_P_KeepAlive("Connection management");
			// With a 60 second period and 4 unanswered pings allowed, a silent peer is dropped
			// after roughly four minutes.
			keepAliveConf.TimerConfig.KeepAlivePeriod_Sec = 60;
			keepAliveConf.TimerConfig.KeepalivePingsEnabled = true;
			keepAliveConf.TimerConfig.DisconnectAfter_N_Unanswered = 4;
			keepAliveConf.TimerConfig.ReconnectPeriod_Sec = 20;
			keepAliveConf.TimerConfig.ReconnectPeriodIncrement = true;
			// The stack does not hold the link open on its own; reconnect settings apply only when
			// the keep-alive layer acts on them.
			keepAliveConf.TimerConfig.KeepConnectionEnabled = false;
			this.Push(typeof(OzP_KeepAlive), keepAliveConf);
			this.Push(typeof(OzP_P2PTransport_Encoder));
			this.Push(typeof(OzP_MultiSendS2S));
		}

		/// <summary>
		/// Both endpoints come from the UDP client, which the constructors always create, so these
		/// never see a null client.
		/// </summary>
		protected override string GetLocalEP()
		{
			return this.UDPClient.LocalEndPoint;
		}

		protected override string GetRemoteEP()
		{
			return this.UDPClient.RemoteEndPoint;
		}
	}
}
