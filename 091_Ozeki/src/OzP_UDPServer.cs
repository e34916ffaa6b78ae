/*
 * Listens on one UDP port and sorts incoming datagrams by sender. Each remote ip:port string maps
 * to a list of OzP_UDPClient objects that share the listener socket. PerformConnect reserves the
 * port, opens the socket and starts an asynchronous receive. AcceptCallback hands each datagram to
 * the clients registered for its sender; for an unknown sender it first creates, connects and
 * registers a new client, then restarts the receive. PerformDisconnect closes the socket,
 * disconnects every client and releases the port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;

namespace Ozeki
{
	[DataContract(Namespace="Ozeki")]
	public class OzP_UDPServer : OzP
	{

		public UdpClient Listener;

		OzPortHandler _porthandler;
		IOzPortResourceManager _portManager;

		public override string ProtocolName { get { return "UDP"; } }

		/// <summary>
		/// The key is the client's RemoteEndPoint string, which must equal the sender's IPEndPoint
		/// text for datagrams to find the client.
		/// </summary>
		Dictionary<string, List<OzP_UDPClient>> connectedClients;

		public void AddClient ( OzP_UDPClient cl )
		{
			string remote = cl.RemoteEndPoint;
			lock(connectedClients)
			{
				if(!connectedClients.ContainsKey(remote))
					connectedClients.Add(remote, new List<OzP_UDPClient>());
				// Several clients can share one endpoint, and each of them receives every datagram
				// from it.
				connectedClients[remote].Add(cl);
				OzLogger.Log(M.LogSource, LogLevel.NORM, "[UDP server] Adding client: " + remote + ". Total number of clients: " + connectedClients.Count);
			}
		}

		public bool ContainsClient ( OzP_UDPClient cl )
		{
			string remote = cl.RemoteEndPoint;
			lock ( connectedClients )
			{
				if ( connectedClients.ContainsKey ( remote ) )
					return true;
				return false;
			}
		}

		public void RemoveClient ( OzP_UDPClient cl )
		{
			string remote = cl.RemoteEndPoint;
			lock(connectedClients)
			{
				if(!connectedClients.ContainsKey(remote)) return;
				if(connectedClients[remote].Contains(cl)) connectedClients[remote].Remove(cl);

				// The key is removed when its list empties, so ContainsClient sees only endpoints
				// that still have a client.
				if ( connectedClients[remote].Count == 0 ) connectedClients.Remove(remote);
				OzLogger.Log(M.LogSource, LogLevel.NORM, "[UDP server] Removing client: " + remote + ". Total number of clients: " + connectedClients.Count);
			}
		}

		public List<OzP_UDPClient> GetConnectedClientList ()
		{
			lock(connectedClients)
			{
				var l = new List<OzP_UDPClient>();
				// Returns a flat copy built under the lock, so callers can iterate over it, and
				// even disconnect clients, without holding the lock.
				foreach ( var v in connectedClients.Values.ToList() )
				foreach ( var cl in v )
					l.Add(cl);
				return l;
			}
		}

		OzP_UDPClient CreateNewUDPClient(string host, int port)
		{
			var conf = new OzConf_P_UDPClient("UDP client", host, port, false);
            var cl = new OzP_UDPClient(ClientManager, conf, this);
            // host:port matches the text AcceptCallback builds from the sender, so AddClient files
            // the client under the key that later lookups use.
            cl.RemoteEndPoint = host + ":" + port;
			cl.LocalEndPoint = Listener.Client.LocalEndPoint.ToString();
			cl.Incoming = true;
			cl.Stack=new OzProtocolStack();
			cl.Stack.ClientManager=ClientManager;
			cl.Stack.TransportLayers.Add(cl);

			if(LayerAbove != null)
				LayerAbove.Fork(cl);
			
			cl.OnDisconnected += cl_onDisconnected;

			var args = new OzClientConnectingArgs(cl);
			CallOnUDPClientConnecting(args);
			// This runs inside AcceptCallback's lock on connectedClients. AddClient takes the same
			// lock again, which a Monitor allows on the same thread.
			if(args.ContinueConnecting) cl.ConnectAndWait();
			AddClient(cl);
			return cl;
		}

		public override bool IsSupportedConfig ( OzConf_P conf )
		{
			return conf is OzConf_P_Server;
		}

		OzConf_P_Server config {  get { return (OzConf_P_Server)Config; } }

        public static OzConf_P_Server CreateConfig ( string niceName, int port, string protocol = "UDP Server", bool dynamicPort = true )
        {
            return new OzConf_P_Server(niceName, protocol, port, dynamicPort);
        }

        public override bool IsListenerHost { get { return true; } }

        protected override OzConnectionState PerformConnect ()
		{
			try
			{
				_porthandler = _portManager.RequestServerPort(this, System.Net.Sockets.ProtocolType.Udp, config.ListenPort, true, true);
                // The port the manager grants is written back to ListenPort and used for both
                // LocalEndPoint and the socket.
                config.ListenPort = _porthandler.Port;
                LocalEndPoint="udp://0.0.0.0:" + _porthandler.Port;
                Listener = new UdpClient(config.ListenPort);
                OzLogger.Log(M.LogSource, LogLevel.NORM, "[UDP server] Listener started on port " + config.ListenPort);
                
                beginReceive();
                return OzConnectionState.Connected; // this means it got connected. No more waiting
            }
            catch ( Exception ex )
			{
                OzLogger.Log(M.LogSource, LogLevel.EXTRA, "[UDP server] Cannot start UDP listener at " + config.Name + ". " + ex.Message);
                _portManager.ReleasePort(_porthandler);
				return OzConnectionState.Disconnected;
			}
		}

		public event EventHandler<OzClientConnectingArgs> OnUDPClientConnecting;
		void CallOnUDPClientConnecting ( OzClientConnectingArgs args )
		{
			OnUDPClientConnecting.Raise(this, args);
		}

		protected override void PerformDisconnect ()
		{
			try
			{
				if (Listener!=null) {
					// Closing the listener completes the pending receive. AcceptCallback then
					// either finds Listener null or fails and swallows the error, and in both
					// cases it does not rearm.
					Listener.Close();
					Listener=null;
				}

                // Clients are disconnected from a copy because their disconnect handlers call
                // RemoveClient, which takes the same lock.
                foreach ( var cl in GetConnectedClientList() )
                    cl.Disconnect();

                lock(connectedClients)
                    connectedClients.Clear();
            }
            catch{}
            finally
            {
                _portManager.ReleasePort(_porthandler);
            }
		}

		void cl_onDisconnected ( object sender, OzConnEventArgs e )
		{
			RemoveClient ( (OzP_UDPClient)sender );
		}

		void beginReceive ()
		{
			Listener.BeginReceive(AcceptCallback, Listener);
		}
		void AcceptCallback ( IAsyncResult ar)
		{
			try
			{
				if ( Listener != null )
				{
					IPEndPoint anyEP = new IPEndPoint(IPAddress.Any, 0);
					// Listen for incoming datagrams
					// anyEP will be updated to the address of the sender
					byte[] byData = Listener.EndReceive(ar, ref anyEP);
					OzPDUString data = new OzPDUString(byData, byData.Length);

					string remote = anyEP.ToString();
					lock(connectedClients)
					{
						if(connectedClients.ContainsKey(remote) && connectedClients[remote].Count > 0)
						{
							foreach(OzP_UDPClient cl in connectedClients[remote])
								cl.callDataReceived ( data );
						}
						else
						{

                            var newClient = CreateNewUDPClient(anyEP.Address.ToString(), anyEP.Port);
                            newClient.callDataReceived(data);
                        }
					}
					
					// Restart listening for incoming datagrams
					Listener.BeginReceive(AcceptCallback, Listener);
				}
			}
			catch
			{
				// Any failure, including in EndReceive or client creation, still rearms the
				// receive while the listener exists, so one bad datagram does not stop the server.
				try
				{
					if(Listener!=null)
						Listener.BeginReceive(AcceptCallback, Listener);
				}
				catch{}
			}
		}

		public OzP_UDPServer ( ) : base ( "P:UdpServer" )
		{
			init ();
		}

		public OzP_UDPServer ( OzConf_P conf ) : base ( conf, "P:UdpServer ("+conf.Name+")" )
		{
            init();
		}

		void init ()
		{
			connectedClients=new Dictionary<string, List<OzP_UDPClient>>();
            _portManager = OzPortResourceManagerFactory.CreatePortManager();
        }
	}
}
