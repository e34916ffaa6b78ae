using System;
using SocketHttpListener;
using SocketHttpListener.Net;
using System.Security.Cryptography.X509Certificates;

namespace Ozeki
{
    /// <summary>
    /// Listener for Unix-like systems built on SocketHttpListener; the library pushes each request
    /// to a callback instead of having it pulled by worker threads.
    /// </summary>
    public class OzHttpListenerMono : IOzHttpListener
    {
        private HttpListener _listener;
        private OzHttpListenerPrefixCollectionMono _prefixes;
        public event EventHandler<OzHttpListenerArgs> OnContextAvailable;

        public OzHttpListenerMono(X509Certificate2 monocert = null)
        {
            // With a certificate the listener is built for HTTPS; without one it uses the default
            // constructor.
            if (monocert!=null)
            {
                _listener = new HttpListener(monocert);
            }
            else
            {
                _listener = new HttpListener();
            }
            

            // The prefix wrapper shares the listener's live collection.
            _prefixes = new OzHttpListenerPrefixCollectionMono(_listener.Prefixes);
        }

        /// <summary> Gets or sets the scheme used to authenticate clients. </summary>
        public System.Net.AuthenticationSchemes AuthenticationSchemes 
        { 
            get => _listener.AuthenticationSchemes; 
            set => _listener.AuthenticationSchemes = value;
        }

        /// <summary> Shuts down the HttpListener object immediately, discarding all currently queued requests. </summary>
        public void Close() => _listener.Close();

        /// <summary> Allows this instance to receive incoming requests. </summary>
        public void Start() => _listener.Start();

        /// <summary> Causes this instance to stop receiving incoming requests. </summary>
        public void Stop() => _listener.Stop();

        /// <summary> Registers a callback which is to be called on incoming requests. </summary>
        public void BeginGettingContext()
        {
            // The callback is set, not added, so calling this again replaces it instead of
            // stacking handlers.
            _listener.OnContext = OnGetContext;
        }

        /// <summary> This method is called upon an incoming client request. </summary>
        /// <param name="ctx"> The contexit of the client's request. </param>
        private void OnGetContext(HttpListenerContext ctx)
        {
            // Raise is an extension on the event; each request gets a new context wrapper.
            OnContextAvailable.Raise(this, new OzHttpListenerArgs(new OzHttpListenerContextMono(ctx), this));
        }

        /// <summary> Gets the URI prefixes handled by this OzHttpListener. </summary>
        public IOzHttpListenerPrefixCollection Prefixes => _prefixes;

        /// <summary> Gets a value that indicates whether the HttpListener is started or not. </summary>
        public bool IsListening => _listener.IsListening;
    }
}
