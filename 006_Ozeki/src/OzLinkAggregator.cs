using System;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Aggregates the individual S2S transport providers, delegating calls to each provider based on their reliability assessments.
    /// </summary>
	public class OzLinkAggregator : OzManagedItem, IOzP2P_S2S_Transport, IOzP2P_S2S_LinkAvailability
    {
        private IOzP2P_S2S_TransportAndLinkPorvider[] _linkProviders;

        private IOzP2P_S2S_TransportAndLinkPorvider[] LinkProviders
        {
            // Created on first use. The order matters: when reliabilities tie, the earlier
            // provider wins, so the combined TCP/UDP manager is preferred over HTTP.
            get { return this._linkProviders ?? (this._linkProviders = new IOzP2P_S2S_TransportAndLinkPorvider[] { OzLinkManager_Combined.Instance, OzLinkManager_HTTP.Instance}); }
        }

        /// <summary>
        /// Returns the most reliable link based on the information supplied by each provider. This is used to determine
        /// which API should be queried for delivering the messages using the current link.
        /// </summary>
        /// <param name="stationID">The remote stationID</param>
        /// <returns>The link provider with which comminication is possible.</returns>
        public IOzP2P_S2S_TransportAndLinkPorvider GetBestProviderForDelivery(String stationID)
        {
            // The first provider's answer is the starting point, and later providers replace it
            // only with a strictly better reliability. For example, Combined reporting
            // Questionable and HTTP reporting Reliable selects HTTP, while two Reliable answers
            // keep Combined.
            OzConnectionDescription bestInfo = null;
            IOzP2P_S2S_TransportAndLinkPorvider retval = null;

            foreach (IOzP2P_S2S_TransportAndLinkPorvider provider in LinkProviders)
            {
                OzConnectionDescription info = provider.GetLinkInformation(stationID);

                if (bestInfo == null)
                {
                    bestInfo = info;
                    retval = provider;
                    continue;
                }

                // A VeryReliable answer from a later provider ends the search at once. A
                // VeryReliable first provider is only kept, so if both are VeryReliable, the later
                // one is returned.
                if (info == null)
                {
                    continue;
                }

                if (info.ConnectionReliability == OzConnectionReliability.VeryReliable)
                {
                    return provider;
                }

                if (info.ConnectionReliability == OzConnectionReliability.Reliable)
                {
                    // Reliable only displaces the two weaker levels, so an earlier Reliable or
                    // VeryReliable is kept.
                    if (bestInfo.ConnectionReliability == OzConnectionReliability.Questionable || bestInfo.ConnectionReliability == OzConnectionReliability.UnReliable)
                    {
                        bestInfo = info;
                        retval = provider;
                        continue;
                    }
                }

                // Questionable only displaces UnReliable.
                if (info.ConnectionReliability == OzConnectionReliability.Questionable && bestInfo.ConnectionReliability == OzConnectionReliability.UnReliable)
                {
                    bestInfo = info;
                    retval = provider;
                }
            }

            // This is never null while the provider list is non-empty, because the first iteration
            // always assigns a provider, even when its description is null.
            return retval;
        }

        /// <summary>
        /// Provides information about how reliable a given connection is; status and remote endpoint, as well as the link type.
        /// </summary>
        /// <param name="stationID">The remote stationID</param>
        /// <returns>Details of the given connection</returns>
        public OzConnectionDescription GetLinkInformation(String stationID)
        {
            // This applies the same ranking as GetBestProviderForDelivery and should stay in step
            // with it. It returns null if every provider returns null.
            OzConnectionDescription bestInfo = null;
            
            foreach (IOzP2P_S2S_TransportAndLinkPorvider provider in LinkProviders)
            {
                OzConnectionDescription info = provider.GetLinkInformation(stationID);

                if (bestInfo == null)
                {
                    bestInfo = info;
                    continue;
                }

                if (info == null)
                {
                    continue;
                }

                if (info.ConnectionReliability == OzConnectionReliability.VeryReliable)
                {
                    return info;
                }

                if (info.ConnectionReliability == OzConnectionReliability.Reliable)
                {
                    if (bestInfo.ConnectionReliability == OzConnectionReliability.Questionable || bestInfo.ConnectionReliability == OzConnectionReliability.UnReliable)
                    {
                        bestInfo = info;
                        continue;
                    }
                }

                if (info.ConnectionReliability == OzConnectionReliability.Questionable && bestInfo.ConnectionReliability == OzConnectionReliability.UnReliable)
                {
                    bestInfo = info;
                }
            }

            return bestInfo;
        }

        /// <summary>
        /// Returns true if the combined TCP/UDP link manager has reported that it is ready to receive requests.
        /// </summary>
        /// <returns>True if the combined TCP/UDP link manager has reported that it is ready to receive requests.</returns>
        public Boolean IsTransportReady()
        {
            // Only the combined manager is consulted. HTTP readiness does not affect the result.
            return OzLinkManager_Combined.Instance.IsTransportReady();
        }

        /// <summary>
        /// Removes the connection to the remote server.
        /// </summary>
        /// <param name="remoteEndpoint"></param>
        public void RemoveLinksWithEndpoint(String remoteEndpoint)
        {
            // Null or empty endpoints are ignored, so no provider is called.
            if (String.IsNullOrEmpty(remoteEndpoint))
            {
                return;
            }

            foreach (IOzP2P_S2S_TransportAndLinkPorvider provider in LinkProviders)
            {
                if (IsCompatibleEndpoint(remoteEndpoint))
                {
                    provider.RemoveLinksWithEndpoint(remoteEndpoint);
                }
            }

        }

        /// <summary>
        /// Returns whether the remote endpoint is compatible with this transport provider. E.g. with TCP link its scheme needs to be tcp://
        /// </summary>
        public Boolean IsCompatibleEndpoint(String remoteEndpoint)
        {
            if (String.IsNullOrEmpty(remoteEndpoint))
            {
                return false;
            }

            // The endpoint is compatible if any provider accepts it.
            foreach (IOzP2P_S2S_TransportAndLinkPorvider provider in LinkProviders)
            {
                if (provider.IsCompatibleEndpoint(remoteEndpoint))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the P2P link to a given remote station
        /// </summary>
        public OzP2PLink GetLink(String stationID)
        {
            // Providers are checked in list order, and the first non-null link is returned.
            foreach (IOzP2P_S2S_TransportAndLinkPorvider linkProvider in LinkProviders)
            {
                OzP2PLink link = linkProvider.GetLink(stationID);
                if (link != null)
                {
                    return link;
                }
            }

            return null;
        }

        /// <summary>
        /// Sends the supplied the data to the remote station
        /// </summary>
        /// <param name="toStationID">The name of the remote station</param>
        /// <param name="data">The data to send in the form of a P2P Data Unit</param>
        public void SendData(String toStationID, OzPDU_S2S data)
        {
            if (OzFeatureP2PTransport.Config.OperationMode != OzChatNetworkMode.TcpBased)
            {
                OzEventArgsExtension.Raise(this.OnDataSendFailed, this, new OzP2PDataTransmitArgs(toStationID, data,
                    "The chat host is disabled"));
                return;
            }

            // The link is chosen per call, so successive sends to the same station may use
            // different providers as reliabilities change.
            IOzP2P_S2S_TransportAndLinkPorvider bestProvider = GetBestProviderForDelivery(toStationID);
            bestProvider.SendData(toStationID, data);
        }

        /// <summary>
        /// These events re-raise the providers' own events. They are only wired up by Start and
        /// unwired by Stop.
        /// </summary>
        public event EventHandler<OzP2PDataTransmitArgs> OnDataSent;
        public event EventHandler<OzP2PDataTransmitArgs> OnDataSendFailed;
        public event EventHandler<OzP2PDataTransmitArgs> OnDataReceived;
        public event EventHandler<OzEventArgs<OzP2PLink>> OnLinkFree;
        public event EventHandler OnTransportReady;

        /// <summary>
        /// Start the P2P subsystem for accepting and/or sending data.
        /// </summary>
        public void Start()
        {
            foreach (IOzP2P_S2S_TransportAndLinkPorvider provider in LinkProviders)
            {
                // Subscribing before Start means events raised while a provider starts up are
                // already forwarded.
                subscribeForEvents(provider);
                provider.Start();
            }
        }

        /// <summary>
        /// Start the P2P subsystem for accepting data.
        /// </summary>
        public void StartListen()
        {
            foreach (IOzP2P_S2S_TransportAndLinkPorvider provider in LinkProviders)
            {
                // This only starts listening and does not subscribe to provider events; only Start
                // does that.
                provider.StartListen();
            }
        }

        /// <summary>
        /// Forwarding handlers pass the provider as sender, so subscribers see the originating
        /// provider rather than the aggregator.
        /// </summary>
        void Instance_OnP2PDataReceived(object sender, OzP2PDataTransmitArgs e)
        {
            OzEventArgsExtension.Raise(this.OnDataReceived, sender, e);
        }

        void Instance_OnP2PDataSendFailed(object sender, OzP2PDataTransmitArgs e)
        {
            OzEventArgsExtension.Raise(this.OnDataSendFailed, sender, e);
        }

        void Instance_OnP2PDataSent(object sender, OzP2PDataTransmitArgs e)
        {
            OzEventArgsExtension.Raise(this.OnDataSent, sender, e);
        }

        void Instance_OnP2PStationRenamed(object sender, OzP2PStationsRenamedArgs e)
        {
            OzEventArgsExtension.Raise(this.OnStationRenamed, sender, e);
        }

        void Instance_OnP2PLinkCreated_ShouldItBeUpgradedToPermanent(object sender, OzP2PConnectionCreateArgs e)
        {
            OzEventArgsExtension.Raise(this.OnLinkCreated_ShouldItBeUpgradedToPermanent, sender, e);
        }

        void Instance_OnP2PLinkEstablished(object sender, OzP2PConnectionEstablishedArgs e)
        {
            OzEventArgsExtension.Raise(this.OnLinkEstablished, sender, e);
        }

        void Instance_OnP2PLinkLost(object sender, OzP2PConnectionLostArgs e)
        {
            OzEventArgsExtension.Raise(this.OnLinkLost, sender, e);
        }

        void Instance_OnTransportReady(object sender, System.EventArgs e)
        {
            OzEventArgsExtension.Raise(this.OnTransportReady, sender, e);
        }

        void TransportProvider_OnConnectionFree(object sender, OzEventArgs<OzP2PLink> e)
        {
            OzEventArgsExtension.Raise(this.OnLinkFree, sender, e);
        }

        /// <summary>
        /// Stop the P2P subsystem
        /// </summary>
        public void Stop()
        {
            foreach (IOzP2P_S2S_TransportAndLinkPorvider provider in LinkProviders)
            {
                // Stopping before unsubscribing lets events raised during shutdown still be
                // forwarded.
                provider.Stop();
                unsubscribeFromEvents(provider);
            }
        }

        /// <summary>
        /// This must list exactly the same handlers as unsubscribeFromEvents, or a handler would
        /// stay attached after Stop.
        /// </summary>
        private void subscribeForEvents(IOzP2P_S2S_TransportAndLinkPorvider transportProvider)
        {
            transportProvider.OnTransportReady += Instance_OnTransportReady;
            transportProvider.OnLinkLost += Instance_OnP2PLinkLost;
            transportProvider.OnLinkEstablished += Instance_OnP2PLinkEstablished;
            transportProvider.OnLinkCreated_ShouldItBeUpgradedToPermanent += Instance_OnP2PLinkCreated_ShouldItBeUpgradedToPermanent;
            transportProvider.OnStationRenamed += Instance_OnP2PStationRenamed;
            transportProvider.OnDataSent += Instance_OnP2PDataSent;
            transportProvider.OnDataSendFailed += Instance_OnP2PDataSendFailed;
            transportProvider.OnDataReceived += Instance_OnP2PDataReceived;
            transportProvider.OnLinkFree += TransportProvider_OnConnectionFree;
        }

        
        private void unsubscribeFromEvents(IOzP2P_S2S_TransportAndLinkPorvider transportProvider)
        {
            transportProvider.OnTransportReady -= Instance_OnTransportReady;
            transportProvider.OnLinkLost -= Instance_OnP2PLinkLost;
            transportProvider.OnLinkEstablished -= Instance_OnP2PLinkEstablished;
            transportProvider.OnLinkCreated_ShouldItBeUpgradedToPermanent -= Instance_OnP2PLinkCreated_ShouldItBeUpgradedToPermanent;
            transportProvider.OnStationRenamed -= Instance_OnP2PStationRenamed;
            transportProvider.OnDataSent -= Instance_OnP2PDataSent;
            transportProvider.OnDataSendFailed -= Instance_OnP2PDataSendFailed;
            transportProvider.OnDataReceived -= Instance_OnP2PDataReceived;
            transportProvider.OnLinkFree -= TransportProvider_OnConnectionFree;
        }

        /// <summary>
        /// Close link with remote station
        /// </summary>
        /// <param name="stationID">Name of the remote station</param>
        /// <param name="errorMessage">Error message from Chat host for informing the log.</param>
        public void CloseLink(String stationID, String errorMessage)
        {
            // Every provider is asked to close, whichever one holds the link.
            foreach (IOzP2P_S2S_TransportAndLinkPorvider provider in LinkProviders)
            {
                provider.CloseLink(stationID, errorMessage);
            }
        }
        public event EventHandler<OzP2PConnectionLostArgs> OnLinkLost;
        public event EventHandler<OzP2PConnectionEstablishedArgs> OnLinkEstablished;
        public event EventHandler<OzP2PConnectionCreateArgs> OnLinkCreated_ShouldItBeUpgradedToPermanent;
        public event EventHandler<OzP2PStationsRenamedArgs> OnStationRenamed;

        /// <summary>
        /// Create the actual P2P link to a remote station.
        /// </summary>
        /// <param name="remoteEndpoint">P2P link identifier of the remote client. E.g. TCP link has the form of URI like tcp://ip-address:P2P port number</param>
        /// <param name="remoteStationID">The name of the remote station</param>
        public void CreateClientLink(String remoteStationID, String remoteEndpoint)
        {
            // if the remote station is already known, we can report its reliability
            if (remoteEndpoint == null)
            {
                // A null endpoint means no new link is made; the known state is reported through
                // OnLinkLost or OnLinkEstablished instead. An empty string is not null and is
                // passed on to the providers.
                reportLinkAvailability(remoteStationID);
                return;
            }

            // otherwise, pass along the request to the provider that corresponds to the remote endpoint format.
            foreach (IOzP2P_S2S_TransportAndLinkPorvider provider in LinkProviders)
            {
                // Every compatible provider receives the request, not just the first. An endpoint
                // without "://" is accepted by the combined manager.
                if (provider.IsCompatibleEndpoint(remoteEndpoint))
                {
                    provider.CreateClientLink(remoteStationID, remoteEndpoint);
                }
            }
        }


        private void reportLinkAvailability(String remoteStationID)
        {
            // The same provider supplies both the reliability and the public key, so the two
            // describe the same link.
            IOzP2P_S2S_TransportAndLinkPorvider bestProvider = GetBestProviderForDelivery(remoteStationID);
            OzConnectionDescription info = bestProvider.GetLinkInformation(remoteStationID);
            
            // Unknown or UnReliable links are reported as lost, with a null second argument.
            // Unlike the forwarded events, the sender here is the aggregator.
            if (info == null || info.ConnectionReliability == OzConnectionReliability.UnReliable)
            {
                OzEventArgsExtension.Raise(this.OnLinkLost, this, new OzP2PConnectionLostArgs(remoteStationID, null));
                return;
            }

            String signerKey = bestProvider.GetRSAPublicKey(remoteStationID);

            OzEventArgsExtension.Raise(this.OnLinkEstablished, this, new OzP2PConnectionEstablishedArgs(remoteStationID, info.RemoteEndpoint, signerKey, info.ConnectionSetupType));
        }

        /// <summary>
        /// Returns the RSA public key of the mentioned remote station.
        /// </summary>
        /// <param name="remoteStationID">Remote station identificator.</param>
        /// <returns>The public key of the given remote station.</returns>
        public String GetRSAPublicKey(String remoteStationID)
        {
            // The key comes from whichever provider is currently ranked best for this station.
            return GetBestProviderForDelivery(remoteStationID).GetRSAPublicKey(remoteStationID);
        }

        private static readonly object sync = new object();
        private static OzLinkAggregator _instance;
        public static OzLinkAggregator Instance
        {
            get
            {
                // Double-checked locking: the lock is only taken while the instance is still
                // unset.
                if (_instance == null)
                {
                    lock (sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzLinkAggregator();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// The constructor is private, so Instance is the only way to obtain the aggregator.
        /// </summary>
        private OzLinkAggregator()
        {
            setupLogging();
        }

        private void setupLogging()
        {
            // The aggregator logs into the combined manager's log source. Reading Instance here
            // also creates that manager if it does not exist yet.
            this.M.LogSource = OzLinkManager_Combined.Instance.LogSource;
        }
    }
}
