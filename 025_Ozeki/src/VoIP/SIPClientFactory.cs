/*
 * Builds SIPUAC clients from a phone line configuration. Create works on a clone of the
 * configuration and fills in its local address. It then registers a transport factory for that
 * address and transport and derives the client's own SIP identity from the account. The new client
 * receives all of this together with the dependency container.
 */
using Ozeki.Network;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    public class SIPClientFactory : ISIPClientFactory
    {
        DependencyContainer _dependencyContainer;
        TransportFactoryManager _tfManager;
        string _fixLocalAddress;

        public SIPClientFactory(DependencyContainer container)
        {
            _dependencyContainer = container;
            _tfManager = container.Resolve<TransportFactoryManager>();
        }

        public SIPUAC Create(PhoneLineConfiguration config)
        {
            // Cloning keeps the caller's configuration untouched when LocalAddress is overwritten
            // below.
            config = config.Clone();

            SIPAccount sipAccount = config.SIPAccount;
            TransportType transportType = config.TransportType;
            string localAddress = DetectLocalAddress(config, sipAccount, transportType);
            config.LocalAddress = localAddress;
            _tfManager.AddTransportFactory(localAddress, config.TransportType);
            SIPAddress myIdentity = config.SIPAccount.AsSIPAddress(transportType);

            var networkInfo = new SIPClientNetworkInfo(localAddress, transportType);
            return new SIPUAC(new SIPUACInstanceInfo(myIdentity),
                networkInfo, config, _dependencyContainer);
        }

        public void SetFixLocalIP(string localIP)
        {
            _fixLocalAddress = localIP;
        }

        /// <summary>
        /// Precedence: an address already set in the configuration, then one fixed via
        /// SetFixLocalIP, then what NetworkAddressHelper returns for the address and port of the
        /// outbound proxy or server endpoint; null if that endpoint cannot be resolved.
        /// </summary>
        private string DetectLocalAddress(PhoneLineConfiguration config, SIPAccount sipAccount, TransportType transportType)
        {
            if (!string.IsNullOrEmpty(config.LocalAddress))
            {
                return config.LocalAddress;
            }

            if (!string.IsNullOrEmpty(_fixLocalAddress))
            {
                return _fixLocalAddress;
            }

            System.Net.IPEndPoint remoteEp = sipAccount.GetRemoteEndPoint(transportType);
            if (remoteEp == null)
            {
                return null;
            }
            return NetworkAddressHelper.GetLocalAddress(remoteEp.Address.ToString(), remoteEp.Port);
        }

    }
}
