/*
 * Forwards every ISIPUAC member to a wrapped client. Subclasses reach that client through the
 * protected Client property, and no member adds behaviour of its own.
 */
using Ozeki.Network;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Suppress.")]
    public class SIPUACWrapper : ISIPUAC
    {
        protected ISIPUAC Client { get; private set; }

        public SIPUACWrapper(ISIPUAC client)
        {
            Client = client;
        }

        public ITransportManager Transport { get { return Client.Transport; } }
        public IRegisterManager Register { get { return Client.Register; } }
        public IOptionsManager Options { get { return Client.Options; } }
        public IInstantMessageManager InstantMessaging { get { return Client.InstantMessaging; } }
        public IKeepAliveManager KeepAliveManager { get { return Client.KeepAliveManager; } }
        public ISIPClientConfiguration Config { get { return Client.Config; } }
        public SIPUAInstanceInfo InstanceInfo { get { return Client.InstanceInfo; } }

        public ISubscribeManager Subscribe { get { return Client.Subscribe; } }

        /// <summary>
        /// Casts to IUserAgentInstance to reach GetManager, so the wrapped client must implement
        /// that interface or the cast throws InvalidCastException.
        /// </summary>
        public T GetManager<T>() where T : class
        {
            return (((IUserAgentInstance)Client).GetManager<T>());
        }

        public int GetNextCSeq()
        {
            return Client.GetNextCSeq();
        }

        public bool Recognize(Request req)
        {
            return Client.Recognize(req);
        }

        public SIPAddress GetRequestURI(InternalDialInfo dialInfo)
        {
            return Client.GetRequestURI(dialInfo);
        }

        public ISIPConfiguration BaseConfig { get { return Client.BaseConfig; } }
        public OutboundCallHeaderMapper OutboundCallHeaderMapper { get { return Client.OutboundCallHeaderMapper; } }
        public InboundCallHeaderMapper InboundCallHeaderMapper { get { return Client.InboundCallHeaderMapper; } }

        /// <summary>
        /// Closing the wrapper closes the wrapped client, so the two share one lifetime.
        /// </summary>
        public void Close()
        {
            Client.Close();
        }

        /// <summary>
        /// Reads and writes go straight to the wrapped client; for a SIPUAC, setting it changes
        /// which requests Recognize accepts, and null makes it accept none.
        /// </summary>
        public ISourceIdentifier SourceIdentifier
        {
            get
            {
                return Client.SourceIdentifier;
            }
            set
            {
                Client.SourceIdentifier = value;
            }
        }
    }
}
