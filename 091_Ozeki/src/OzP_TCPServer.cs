/*
 * Runs a TCP listener and wraps each accepted socket as its own OzP_TCPClient transport with a
 * separate protocol stack. PerformConnect reserves a port through the port manager, writes the
 * granted port back into the configuration, and starts a dedicated thread that loops on
 * AcceptTcpClient. Each accepted socket goes to a worker thread, which builds the client, raises
 * OnTCPClientConnecting, connects and tracks it in connectedClients. When a client disconnects, a
 * background task removes it. PerformDisconnect sets stopped, stops the listener, tears down the
 * tracked clients, waits for the accept thread and releases the port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Ozeki
{

	[DataContract(Namespace="Ozeki")]
	[OzA_NiceTypeName("TCP Server")]
	public class OzP_TCPServer : OzP
	{

        public override string ProtocolName { get { return "TCP"; } }

        /// <summary>
        /// Serializes PerformConnect and PerformDisconnect. Both constructors create it in init,
        /// which must run before either method.
        /// </summary>
        object _connectSync;
		TcpListener _listener;
		Thread _listenThread;
        OzPortHandler _porthandler;

        public override bool IsSupportedConfig ( OzConf_P account )
		{
			return account is OzConf_P_Server;
		}

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("TCP Server");
            if (Config != null)
            {
                sb.Append(" (");
                sb.Append(ConfigOfTCPServer.ListenPort);
                sb.Append(")");
            }

            return sb.ToString();
        }
		
		/// <summary>
		/// Runs on _connectThread rather than the accept loop, so a slow handshake or event handler
		/// does not delay accepting other sockets. Exceptions are logged and swallowed, and
		/// AddClient runs whether or not the handler allowed the connection to proceed.
		/// </summary>
		void ConnectTCPClient ( TcpClient client )
		{
			try
			{
				OzP_TCPClient conn=createClient(client);
				conn.OnDisconnected+=tcpClient_onDisconnected;
				OzClientConnectingArgs args=new OzClientConnectingArgs(conn);
				CallOnTCPClientConnecting(args);
				if(args.ContinueConnecting) conn.ConnectAndWait();
				AddClient(conn);
			}
			catch(Exception ex)
			{
				OzLogger.Log(M.LogSource, LogLevel.NORM, ex.Message);
			}
		}
		
		OzP_TCPClient createClient(TcpClient client)
		{
			// The peer's address and port become the client configuration's host and port, and
			// logging settings are copied from the server.
			IPEndPoint ep = (IPEndPoint)client.Client.RemoteEndPoint;
			OzConf_P_TCPClient conf=new OzConf_P_TCPClient(ConfigOfTCPServer.NiceName, "TcpSrvClient", ep.Address.ToString(), ep.Port, true);
            conf.CanLogCommunication = this.Config.CanLogCommunication;
            OzP_TCPClient connection = new OzP_TCPClient(ClientManager, conf, client);
			connection.UseThread=true;
			connection.LogConnectionErrors=LogConnectionErrors;
			connection.LogDataTransmissionErrors=LogDataTransmissionErrors;
			connection.LogFormatter = LogFormatter;


			// Incoming marks the connection as accepted rather than dialled out. Its new stack
			// holds this connection as the only transport layer.
			connection.Incoming=true;
			connection.Stack=new OzProtocolStack();
			connection.Stack.ClientManager=ClientManager;
			connection.Stack.TransportLayers.Add(connection);
			
			if(LayerAbove!=null)LayerAbove.Fork(connection);
			return connection;
		}

		public event EventHandler<OzClientConnectingArgs> OnTCPClientConnecting;
		public void CallOnTCPClientConnecting ( OzClientConnectingArgs args )
		{
			OnTCPClientConnecting.Raise(this, args);
		}

		List<OzP_TCPClient> connectedClients;
		void AddClient ( OzP_TCPClient client )
		{
			// connectedClients is set to null during disposal, and clients that arrive after that
			// are not tracked. The null check has to come before the lock, because locking on null
			// throws.
			if ( client == null || connectedClients == null ) return;
			lock(connectedClients)
				connectedClients.Add(client);
		}

		void tcpClient_onDisconnected ( object sender, OzConnEventArgs e )
		{
			OzP_TCPClient tcpClient = (OzP_TCPClient)sender;
			// Removal runs on a separate task, so the code raising the disconnect event does not
			// wait on the list lock or on disposal.
			Task.Run(() => RemoveTcpClient(tcpClient));
		}

		void RemoveTcpClient ( OzP_TCPClient client )
		{
            if (client == null) return;
			// Unsubscribing first means a later disconnect event from the same client cannot queue
			// a second removal.
			client.OnDisconnected -= tcpClient_onDisconnected;
			if(connectedClients==null) {
				disposeConnectedClient(client);
				return;
			}

			lock(connectedClients)
			{
				if(connectedClients.Contains(client))
					connectedClients.Remove(client);
			}

			disposeConnectedClient(client);
		}

        void disposeConnectedClient(OzP_TCPClient client)
        {
            try
            {
                client.RemoveReferenceFromClientManager();
            }
            catch { }
        }

        OzConf_P_Server ConfigOfTCPServer { get { return (OzConf_P_Server)Config; } }

        public static OzConf_P_Server CreateConfig ( string niceName, int port, string protocol = "TCP Server", bool dynamicPort = true )
        {
            return new OzConf_P_Server(niceName, protocol, port, dynamicPort);
        }

        public override bool IsListenerHost { get { return true; } }

		protected override OzConnectionState PerformConnect ()
		{
			lock(_connectSync)
			{
				stopped=false;
				try
				{
                    // A null handler means no port was reserved, and the server stays
                    // disconnected. The granted port is written back to ListenPort and used for
                    // the listener, the logs and ToString.
                    _porthandler = _portManager.RequestServerPort(this, System.Net.Sockets.ProtocolType.Tcp, ConfigOfTCPServer.ListenPort, true, ConfigOfTCPServer.DynamicPort);
                    if (_porthandler == null)
                    {
                        OzLogger.Log(M.LogSource, LogLevel.EXTRA, "[TCP server] Cannot start listener at " + ConfigOfTCPServer.ListenPort + ". The port might be reserved.");
                        return OzConnectionState.Disconnected;
                    }
                    ConfigOfTCPServer.ListenPort = _porthandler.Port;
					
					_listener = new TcpListener(IPAddress.Any, ConfigOfTCPServer.ListenPort);
                    _listener.Server.NoDelay = true;

                    _portManager.TryToMakeSocketReusable(_listener.Server);

					_listenThread = new Thread(new ThreadStart(this.ListenForClients));
					_listenThread.Start();

                    OzLogger.Log(M.LogSource, LogLevel.NORM, "[TCP server] Listener started on port " + ConfigOfTCPServer.ListenPort);
					return OzConnectionState.Connected;
				}
				catch ( Exception ex )
				{
                    OzLogger.Log(M.LogSource, LogLevel.EXTRA, "[TCP server] Cannot start listener at " + Config + ". " + ex.Message);
                    if (_portManager != null)
                        _portManager.ReleasePort(_porthandler);
                    return OzConnectionState.Disconnected;
				}
			}
		}

		bool listenThreadRunning;

		void ListenForClients()
		{
			listenThreadRunning=true;
			try
			{
				_listener.Start();
				// AcceptTCPClient swallows its own exceptions, so this loop runs until stopped is
				// set. After StopListener closes the socket, the blocked accept throws, and the
				// next check of stopped ends the loop.
				while(!stopped)
				{
					try{
						AcceptTCPClient();
					}catch
					{
						Thread.Sleep(50);
					}
				}
			}
			catch
			{
			}
			listenThreadRunning=false;
		}

		void AcceptTCPClient()
		{
			try
			{
				if(_listener==null || stopped) return;
				var client = _listener.AcceptTcpClient();
				_connectThread.ExcuteOnThread("OzConnHandlerTCPServer/AcceptTCPClient", () => ConnectTCPClient(client));
			}
			catch{
			}
		}

		public void StopListener()
		{
			try
			{
				if(_listener!=null)_listener.Stop();
			}
			catch{}
		}

		bool stopped;

		protected override void PerformDisconnect ()
		{
			lock(_connectSync)
			{
				// stopped is set before the listener stops, so the accept loop exits when the
				// failing accept wakes it instead of accepting again.
				stopped=true;
				try
				{
					StopListener();
					disconnectAndDisposeAllClients();
				}
				catch(Exception ex)
				{
                    OzLogger.Log(M.LogSource, LogLevel.EXTRA, ex.Message);
                }
				finally
				{
					_listener=null;
					abortListenerThread();
                    if (_portManager != null)
                        _portManager.ReleasePort(_porthandler);
                }
			}
		}

		void abortListenerThread()
		{
			if(_listenThread==null) return;
			try
			{
				// Waits up to three seconds for the accept loop to finish. listenThreadRunning is
				// still true only if the loop has not exited by then.
				_listenThread.Join(3000);
				if(listenThreadRunning)
					_listenThread.Abort();
			}
			catch{}
			_listenThread=null;
		}

		public OzP_TCPServer () : base("P:TcpServer")
		{
			init();
		}

		public OzP_TCPServer ( OzConf_P acc ) : base(acc, "P:TcpServer ("+acc.Name+")")
		{
			init();
		}

		void init ()
		{
			_connectSync=new object();
			connectedClients=new List<OzP_TCPClient>();
			stopped=false;
			listenThreadRunning=false;
			initConnectThread();
            _portManager = OzPortResourceManagerFactory.CreatePortManager();
        }
		
		IOzThread _connectThread;
		void initConnectThread ()
		{
            _connectThread = OzThreadFactory.CreateThread("OzP_TCPServer");
            _connectThread.Launch();
		}

        IOzPortResourceManager _portManager;

		protected override void DisposeWithoutLock ()
		{
			disposeClients();
            disposePortHandler();
            base.DisposeWithoutLock ();
			stopped=true;
		}

		/// <summary>
		/// After this runs, AddClient ignores new clients, and RemoveTcpClient disposes a client
		/// without touching the list.
		/// </summary>
		void disposeClients()
		{
			disconnectAndDisposeAllClients();
			connectedClients = null;
		}

		void disconnectAndDisposeAllClients ()
		{
			if ( connectedClients == null ) return;
			try
			{
				List<OzP_TCPClient> clist;
				lock(connectedClients)
				{
					if ( connectedClients == null ) return;
					// The list is copied and cleared under the lock, and the clients are
					// disconnected outside it, so the lock is never held during a disconnect.
					clist = connectedClients.ToList();
					connectedClients.Clear();
				}

				foreach ( var c in clist )
					disposeClient(c);
			}
			catch {}
		}

		void disposeClient ( OzP_TCPClient cl )
		{
			try
			{
				// Unsubscribing before Disconnect stops the disconnect event from queuing a
				// removal for a client that is already off the list.
				cl.OnDisconnected-=tcpClient_onDisconnected;
				cl.Disconnect();
				cl.Dispose();
			}
			catch {}
		}
		
		void disposePortHandler()
		{
			if(_porthandler!=null)
			{
				_porthandler.Dispose();
				_porthandler = null;
			}
		}
	}
}
