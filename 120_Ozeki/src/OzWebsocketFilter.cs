namespace Ozeki
{
    /// <summary>
    /// A websocket service of the web server: it says which upgrade requests it takes
    /// (AcceptRequest), has its protocol stack started on first use, and takes over the
    /// connection of an accepted request.
    /// </summary>
    public abstract class OzWebsocketFilter
    {
        public OzLogSource LogSource = OzFeatureWebserver.LogSourceWebsocket;

        public virtual string Name
        {
            get { return GetType().Name; }
        }

        public bool IsStarted { get; protected set; }

        /// <summary>
        /// The server that takes over accepted connections; the filter itself by default.
        /// </summary>
        public virtual OzWebsocketFilter SocketServer
        {
            get { return this; }
        }

        public abstract bool AcceptRequest(IOzHttpListenerContext context);

        /// <summary>
        /// Takes over the connection of an accepted request.
        /// </summary>
        public abstract void ConnectClient(IOzHttpListenerContext context);

        public virtual void StartStack()
        {
            IsStarted = true;
        }

        public virtual void StopStack()
        {
            IsStarted = false;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
