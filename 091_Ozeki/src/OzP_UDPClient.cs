/*
 * Wraps a UDP peer as a transport that sends OzPDU packets to the configured remote host and port
 * and passes received datagrams upward. Connecting takes one of two paths. If the configuration
 * names a running UDP server, the client shares that server's listener socket and registers with
 * the server, which delivers datagrams from this client's remote endpoint through
 * callDataReceived. Otherwise the client opens its own socket on a free port, registers that port
 * with the port manager and keeps its own asynchronous receive loop running. Sends are
 * asynchronous and report success from SendCallback. The send and receive tick stamps feed
 * TickWasActiveInLast.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;

namespace Ozeki
{
	[DataContract(Namespace="Ozeki")]
	public class OzP_UDPClient : OzP
	{

		public UdpClient Client;
		OzP_UDPServer server;

		OzPortHandler _porthandler;
		IOzPortResourceManager _portManager;

		public override string ProtocolName { get { return "UDP"; } }

		public override bool IsSupportedDataTypeFromAbove (object data )
		{
			return data is OzPDU;
		}

		OzConf_P_Client config
		{
			get { return Config; }
		}

        public OzConf_P_UDPClient ConfigUDP
        {
            get { return (OzConf_P_UDPClient)Config; }
        }

		string _localEndPoint;

		[OzA_List("Local endpoint", Order = 10)]
		public override string LocalEndPoint
		{
			get
			{
				return GetLocalEP();
			}
			set
			{
				_localEndPoint = value;
			}
		}

		/// <summary>
		/// An endpoint set explicitly takes priority. Otherwise the socket's bound address is used,
		/// or the base value if there is no socket yet.
		/// </summary>
		protected override string GetLocalEP ( )
		{
			if(_localEndPoint!=null) return _localEndPoint;
			if(Client==null) return base.GetLocalEP();
			return Client.Client.LocalEndPoint.ToString();
		}

		string _remoteEndPoint;

		public void SetRemoteEndpoint(IPEndPoint hostandport)
		{
			this._remoteEndPoint = hostandport.ToString();
		}

		[OzA_List("Remote endpoint", Order = 11)]
		public override string RemoteEndPoint
		{
			get
			{
				return GetRemoteEP();
			}
			set
			{
				_remoteEndPoint = value;
			}
		}

		protected override string GetRemoteEP ( )
		{
			if ( _remoteEndPoint != null )
				return _remoteEndPoint.ToString();

			if ( Client == null )
				return base.GetRemoteEP();

			try
			{
				return Client.Client.RemoteEndPoint.ToString();
			} catch
			{
				return "Undefined";
			} 
		}

		public override bool IsSupportedConfig ( OzConf_P conf )
		{
			return conf is OzConf_P_UDPClient;
		}

		/// <summary>
		/// Casts the base configuration to the UDP client type, so any other configuration type
		/// throws InvalidCastException. IsSupportedConfig accepts only that type.
		/// </summary>
		public virtual OzConf_P_Client Config
		{
			get { return (OzConf_P_UDPClient)base.Config; }
		}

		public static OzConf_P_Client CreateConfig ( string remotehost, int remoteport)
		{
			return new OzConf_P_UDPClient("UDP Client", remotehost, remoteport, false);
		}

		public static OzConf_P_Client CreateConfig ( string remotehost, int remoteport, bool noDelay )
		{
			return new OzConf_P_UDPClient("UDP", remotehost, remoteport, noDelay);
		}

		public static OzConf_P_Client CreateConfig ( string niceName, string remotehost, int remoteport, bool noDelay=false )
		{
			return new OzConf_P_UDPClient(niceName, "UDP", remotehost, remoteport, noDelay);
		}

		protected override OzConnectionState PerformConnect ()
		{
			try
			{

				var state = new OzP_UDPClient_StateObject();

				// A socket is set up only when none exists. A client built by the server already
				// holds the server's listener and takes the else branch.
				if(Client == null || Client.Client == null)
				{
                    // The remote endpoint string is fixed before registering with a server,
                    // because the server files its clients under this exact string.
                    _remoteEndPoint = Config.RemoteHost + ":" + Config.RemotePort;
                    if (ConfigUDP.Server != null && ConfigUDP.Server.Listener != null)
                    {
                        Client = ConfigUDP.Server.Listener;
                        _localEndPoint = Client.Client.LocalEndPoint.ToString();
                        OzLogger.Log(M.LogSource, LogLevel.NORM, "[UDP client] Connecting client (using the server's socket udp://" + _localEndPoint + "). udp://" + _remoteEndPoint);
                        server = ConfigUDP.Server;
                        server.AddClient(this);
                    }
                    else
                    {
                        OzLogger.Log(M.LogSource, LogLevel.NORM, "[UDP client] Connecting new client. udp://" + _remoteEndPoint);
                        // Port 0 asks the operating system for any free local port. The real port
                        // is read back from the socket and registered with the port manager, and
                        // the first receive starts with the socket in its state object.
                        Client = new UdpClient(0);
                        _localEndPoint = Client.Client.LocalEndPoint.ToString();
                        state.u = Client;
                        var result = Client.BeginReceive(ReceiveDataCallback, state);
                        _porthandler = _portManager.RegisterClientPort(this, System.Net.Sockets.ProtocolType.Udp, (Client.Client.LocalEndPoint as IPEndPoint).Port);
                    }
                    // _connected makes disconnectSocket close the socket at most once per connect.
                    _connected = true;
					return OzConnectionState.Connected;
				}
				else
				{
					if(ConfigUDP.Server != null && ConfigUDP.Server.Listener != null)
					{
						// Handling bidirectional UDP required using a shared UdpClient and limiting the endpoints
						Client = ConfigUDP.Server.Listener;
                        _localEndPoint = Client.Client.LocalEndPoint.ToString();
                        OzLogger.Log(M.LogSource, LogLevel.NORM, "[UDP client] Connecting known client (using the server's socket udp://" + _localEndPoint + "). udp://" + _remoteEndPoint);
						server = ConfigUDP.Server;
						server.AddClient(this);
					}
                    _connected = true;
                    return OzConnectionState.Connected;
				}
			}
			catch ( Exception ex )
			{
                OzLogger.Log(M.LogSource, LogLevel.EXTRA, "[UDP client] Could not setup UDP connection to " + config + ". " + ex.Message);
                return OzConnectionState.Disconnected;
			}
		}

		protected override void PerformDisconnect ()
		{
			// A client that shares the server's socket only unregisters, which leaves the listener
			// open for other peers. ContainsClient matches on the remote endpoint string only.
			if(server != null && server.ContainsClient(this))
			{
                OzLogger.Log(M.LogSource, LogLevel.NORM, "[UDP client] Disconnecing client from server. " + _remoteEndPoint);
                server.RemoveClient(this);
				return;
			}

            disconnectSocket();
            // Only the own-socket path obtains a port handler, so only that path releases one.
            if (_porthandler != null)
                _portManager.ReleasePort(_porthandler);
		}

		bool _connected;

		void disconnectSocket ( )
        {
            if (!_connected) return;
            _connected = false;
            var c = Client;
            if (c == null) return;
            OzLogger.Log(M.LogSource, LogLevel.NORM, "[UDP client] Disconnecing client. " + _remoteEndPoint);
            c.Close();
        }

		public int TickLastSent = 0;
		public int TickLastReceived = 0;

		public void callDataReceived ( OzPDUString data )
		{
			TickLastReceived = Environment.TickCount;
			PerformDataReceivedOnThread(data);
		}

		void ReceiveDataCallback ( IAsyncResult ar )
		{
			try
			{
				var state = (OzP_UDPClient_StateObject)ar.AsyncState;

				// EndReceive overwrites anyEP with the sender's endpoint. The sender is not
				// checked, so every datagram arriving on this socket is delivered.
				IPEndPoint anyEP = new IPEndPoint(IPAddress.Any, 8000);

				// End receive operation
				// In anyEP there will be the remote socket of the sender
				//
				// NOTE: Incorrect Remote IP Error
				//       If your UdpClient object receives datagrams from 
				//       muliple remote hosts then you must not use UdpClient.Connect
				//       but only the methods that accept host parameters
				//       (otherwise the datagrams from other devices will be
				//       refused by the UdpClient object with Socket Exception)

				byte[] byData = state.u.EndReceive(ar, ref anyEP);

				callDataReceived(new OzPDUString(byData, byData.Length));
				// Restart receive operation
				OzP_UDPClient_StateObject newstate=new OzP_UDPClient_StateObject();
				newstate.u=Client;
				var result = Client.BeginReceive(ReceiveDataCallback, newstate);
			}
			catch ( Exception ex )
			{
				// After Disconnect closes the socket, the pending receive completes with an
				// exception. IsConnected is false at that point, so the loop ends without logging
				// or disconnecting again.
				if ( !IsConnected ) return;
                OzLogger.Log(M.LogSource, LogLevel.EXTRA, "[UDP client] Error during data receive, at receivecallback function. " + ex.Message);
                Disconnect(ex.Message, false);
			}
		}

		protected override OzProcResult PerformSendData ( object data , out string transferReferenceIDorErrorMessage)
		{
			TickLastSent = Environment.TickCount;
			Send((OzPDU)data);
			transferReferenceIDorErrorMessage = "";
			// Returns Pending because the send completes later. SendCallback then reports success
			// with the PDU carried in the state object, or disconnects on failure.
			return OzProcResult.Pending;
		}

		void Send ( OzPDU data )
		{
            try
            {
            	var byteData=data.Bytes;
            	var state=new OzP_UDPClient_StateObject();
            	state.d=data;
            	state.u=Client;
            	// Every send names the configured host and port explicitly. This works both on an
            	// own socket and on the shared server socket, because neither is connected to a
            	// single peer.
            	Client.BeginSend(byteData, byteData.Length, config.RemoteHost, config.RemotePort, SendCallback, state);
            }
            catch(Exception ex)
            {
            	OzLogger.Log(M.LogSource, LogLevel.EXTRA, "[UDP client] Cannot send data (Send). " + ex.Message);
            	Disconnect(ex.Message, false);
            }
		}

		void SendCallback ( IAsyncResult ar)
		{
			try
			{
				var state=(OzP_UDPClient_StateObject)ar.AsyncState;
				state.u.EndSend(ar);
				CallOnSubmitSuccessful(state.d, "");
			}
			catch(Exception ex)
			{
				OzLogger.Log(M.LogSource, LogLevel.EXTRA, "[UDP client] Cannot send data (SendCallBack). " + ex.Message);
				Disconnect(ex.Message, false);
			}
		}

		public bool TickWasActiveInLast ( TimeSpan timeSpan )
		{
			int tickNow = Environment.TickCount;
			// Both stamps are reset to now, and activity is reported, when the tick counter is
			// below the last send or when the last receive is newer than the last send.
			if ( tickNow < TickLastSent || TickLastSent < TickLastReceived )
			{
				TickLastSent = TickLastReceived = Environment.TickCount;
				return true;
			}
			long timeSpanTicks = (long)timeSpan.TotalMilliseconds;
			if(  TickLastSent + timeSpanTicks < TickLastSent || TickLastReceived + timeSpanTicks < TickLastReceived )
            {
				//overflow check
				return true;
            }
			// Reports activity if either stamp lies within the span before now. With a 5000 ms
			// span and the last send at 10000, now 12000 gives 15000 > 12000, which is true; now
			// 16000 gives false.
			if ( TickLastSent + timeSpanTicks > tickNow || TickLastReceived + timeSpanTicks > tickNow )
				return true;
			return false;
		}

		public OzP_UDPClient ( OzConf_P acc ) : base(acc, "P:UdpClient ("+acc.Name+")")
		{
			init();
		}

		/// <summary>
		/// The server uses this for incoming peers. The client starts with the server's listener
		/// and a reference to the server, so PerformConnect opens no socket of its own.
		/// </summary>
		public OzP_UDPClient ( OzClientManager clientManager, OzConf_P conf, OzP_UDPServer serverInstance ) : base(conf, "P:UdpClient ("+conf.Name+")")
		{
			ClientManager = clientManager;
			server=serverInstance;
			Client=serverInstance.Listener;
			init();
		}

		void init ()
		{
			LogFormatter=new OzLogFormatter_HexBytes();
			// Both stamps start at construction time, so a new client counts as active.
			TickLastSent = TickLastReceived = Environment.TickCount;
            _portManager = OzPortResourceManagerFactory.CreatePortManager();
            _connected = false;
        }
	}

	class OzP_UDPClient_StateObject
	{
		public UdpClient u;
		public OzPDU d;
	}
}
