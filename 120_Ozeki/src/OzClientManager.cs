using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Keeps the client connections (protocol layers) a server forks for the peers that connect
    /// to it, and passes their connect, disconnect and data events on to the server.
    /// </summary>
    public class OzClientManager : IDisposable
    {
        /// <summary>
        /// Builds the container that holds the connections; set at start-up (OzFeatureNet). A plain
        /// list is used while it is not set.
        /// </summary>
        public static Func<ICollection<OzP>> CreateConnectionListContainer;

        private readonly ICollection<OzP> _connections;
        private bool _disposed;

        public event EventHandler<OzConnEventArgs> OnClientConnected;
        public event EventHandler<OzConnEventArgs> OnClientDisconnected;
        public event EventHandler<OzPDUTransferEventArgs> OnClientDataReceived;

        /// <summary>
        /// Raised when a client connection is taken in, connected yet or not.
        /// </summary>
        public event EventHandler<OzConnEventArgs> OnConnectionRegistered;

        public OzClientManager()
        {
            _connections = CreateConnectionListContainer != null ? CreateConnectionListContainer() : null;
            if (_connections == null)
            {
                _connections = new List<OzP>();
            }
        }

        /// <summary>
        /// The container holding the connections.
        /// </summary>
        public ICollection<OzP> Connections
        {
            get { return _connections; }
        }

        public int Count
        {
            get
            {
                lock (_connections)
                {
                    return _connections.Count;
                }
            }
        }

        public List<OzP> GetConnections()
        {
            lock (_connections)
            {
                return _connections.ToList();
            }
        }

        /// <summary>
        /// Takes a new client connection in; one already connected is reported at once, others
        /// when they connect.
        /// </summary>
        public void RegisterConnection(OzP p)
        {
            if (p == null || _disposed)
            {
                return;
            }

            lock (_connections)
            {
                if (_connections.Contains(p))
                {
                    return;
                }
                _connections.Add(p);
            }

            p.ClientManagerRegisrationID = p.ID;
            p.RegisteredInClientManager = true;
            p.OnConnected += p_OnConnected;
            p.OnDisconnected += p_OnDisconnected;
            p.OnDataReceived += p_OnDataReceived;

            OnConnectionRegistered.Raise(this, new OzConnEventArgs(p));

            if (p.ConnectionState == OzConnectionState.Connected)
            {
                OnClientConnected.Raise(this, new OzConnEventArgs(p));
            }
        }

        public void UnregisterConnection(OzP p)
        {
            if (p == null)
            {
                return;
            }

            bool removed;
            lock (_connections)
            {
                removed = _connections.Remove(p);
            }

            p.OnConnected -= p_OnConnected;
            p.OnDisconnected -= p_OnDisconnected;
            p.OnDataReceived -= p_OnDataReceived;
            p.RegisteredInClientManager = false;

            if (removed && p.ConnectionState == OzConnectionState.Connected)
            {
                OnClientDisconnected.Raise(this, new OzConnEventArgs(p));
            }
        }

        private void p_OnConnected(object sender, OzConnEventArgs e)
        {
            OnClientConnected.Raise(this, e);
        }

        private void p_OnDisconnected(object sender, OzConnEventArgs e)
        {
            OnClientDisconnected.Raise(this, e);
        }

        private void p_OnDataReceived(object sender, OzPDUTransferEventArgs e)
        {
            if (e.Protocol == null)
            {
                e.Protocol = sender as OzP;
            }
            OnClientDataReceived.Raise(this, e);
        }

        /// <summary>
        /// Lets go of every connection without disposing them; each connection disposes itself.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;

            foreach (OzP p in GetConnections())
            {
                UnregisterConnection(p);
            }

            (_connections as IDisposable)?.Dispose();
        }
    }
}
