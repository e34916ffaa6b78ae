/*
 * Common shape for the client and server transports: a Connected flag that only subclasses set,
 * connect, disconnect and send operations, and three events.
 */
using System;

namespace vallaDex.Connection
{
    public abstract class UssdConnection
    {
        public bool Connected { get; protected set; }

        public abstract bool Connect();

        public abstract bool Disconnect();

        public abstract bool Send(byte[] data);

        public event EventHandler<GenericEventArgs<byte[]>> DataReceived;
        public event EventHandler<GenericEventArgs<string>> ConnectionEstablished;
        public event EventHandler<GenericEventArgs<string>> ConnectionTerminated;

        protected void OnDataReceived(GenericEventArgs<byte[]> e)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a null reference.
            var handler = DataReceived;
            if (handler != null) handler(this, e);
        }

        public void OnConnectionEstablished(GenericEventArgs<string> e)
        {
            var handler = ConnectionEstablished;
            if (handler != null) handler(this, e);
        }

        public void OnConnectionTerminated(GenericEventArgs<string> e)
        {
            var handler = ConnectionTerminated;
            if (handler != null) handler(this, e);
        }
    }
}
