/*
 * Provides a P2P station-to-station transport over HTTP, where each remote station is an
 * OzHttpLink holding an http or https endpoint, the remote public key and a key set by a control
 * message. CreateClientLink registers the link, downloads and checks the remote certificate, and
 * raises OnLinkEstablished or OnLinkLost. SendData posts the envelope-serialized PDU to the
 * endpoint's PostMessage action and turns the reply text into OnDataSent or OnDataSendFailed.
 * Receiving is pull-based: DownloadIncomingMessages or a Download Now control message first asks
 * how many messages are waiting, then fetches the list and raises OnDataReceived per data PDU.
 * There is no listener, so Start, StartListen and Stop do nothing.
 */
using Ozeki;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography.X509Certificates;

namespace Ozeki
{
    public class OzLinkManager_HTTP : OzItemManager<OzHttpLink>, IOzP2P_S2S_TransportAndLinkPorvider, IOzP2P_S2S_LinkAvailability, IOzP2P_S2S_Transport
    {
        /// <summary>
        /// Prefix marking a data PDU as a local command for this transport; SendData consumes any
        /// data PDU whose text starts with it instead of posting it.
        /// </summary>
        public const string HTTPControl = "HTTP Control: ";
        public const string HTTPControl_DownloadNow = "HTTP Control: Download Now";
        /// <summary>
        /// Followed by two separator characters and the key text, e.g. "HTTP Control:
        /// RegisterSignature: abc" stores "abc".
        /// </summary>
        public const string HTTPControl_RegisterSignature = "HTTP Control: RegisterSignature";

        #region singleton
        private static readonly object sync = new object();
        private static OzLinkManager_HTTP _instance = null;
        public static OzLinkManager_HTTP Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzLinkManager_HTTP();
                        }
                    }
                }

                return _instance;
            }
        }
        #endregion

        private OzLinkManager_HTTP()
        {
            setupLogging();
        }

        private void setupLogging()
        {
            // The manager gets its own log source with a file under P2P, kept out of syslog, while
            // the transfer methods below log to the shared P2P transport source.
            this.M.LogSource = OzLogSource.Create("P2P link manager HTTP");
            OzLogConsumerFile.CreateLogFile(this.M.LogSource, Path.Combine("P2P", "P2P links HTTP"));
            OzSystemLogger.ExcludeFromSyslog(this.M.LogSource);
            OzLogger.Log(this.M.LogSource, LogLevel.Info, "----------------- Boot -----------------");
        }

        #region public features
        public bool IsCompatibleEndpoint(string remoteEndPoint)
        {
            // Null or empty endpoints are rejected before the scheme test, so this transport never
            // claims them.
            if (string.IsNullOrEmpty(remoteEndPoint))
            {
                return false;
            }

            return 
                remoteEndPoint.StartsWith("http://")     ||
                remoteEndPoint.StartsWith("https://"); 
        }

        public OzConnectionDescription GetLinkInformation(string stationID)
        {
            OzConnectionDescription r =
                new OzConnectionDescription();
            // A registered link is reported as Permanent with its public key and endpoint; an
            // unknown station gets Unknown reliability and only the HTTP setup type.
            OzHttpLink link = this[stationID];
            if (link == null)
            {
                r.ConnectionReliability =
                    OzConnectionReliability.Unknown;            
            }
            else
            {
                r.ConnectionReliability =
                OzConnectionReliability.Permanent;
                r.PublicKey = link.RemoteStationPublicKey;
            }

            r.ConnectionSetupType = OzConnectionSetupType.HTTP;

            if(link != null)
            {
                r.RemoteEndpoint = link.RemoteEndpoint;
            }

            return r;
        }

        public OzP2PLink GetLink(string stationID)
        {
            return null;
        }

        public void Start()
        {
        }

        public void StartListen()
        {
        }

        public void Stop()
        {
        }
        #endregion

        #region IOzTransport

        public void RemoveLinksWithEndpoint(string remoteEndpoint)
        {
            List<OzHttpLink> linksToRemove =
                Select().Where(link => link.RemoteEndpoint == remoteEndpoint).Query();

            base.Remove(linksToRemove, true);
        }

        #region IOzTransport: public features
        public event EventHandler OnTransportReady;
        private void CallOnTransportReady()
        {
            OnTransportReady.Raise(this, new EventArgs());
        }

        public bool IsTransportReady()
        {
            // HTTP needs no connection or listener, so the transport reports ready on every call.
            return true;
        }
        #endregion

        #region IOzTransport: maintain link
        public event EventHandler<OzP2PConnectionLostArgs> OnLinkLost;
        private void CallOnLinkLost(OzHttpLink link)
        {
            // The events carry the link's station ID and endpoint, so a null link raises nothing.
            if (link == null)
            {
                return;
            }

            OnLinkLost.Raise(this, new OzP2PConnectionLostArgs(link.RemoteStationID, link.RemoteEndpoint));
        }

        public event EventHandler<OzP2PConnectionEstablishedArgs> OnLinkEstablished;
        private void CallOnLinkEstablished(OzHttpLink link,string pub)
        {
            if (link == null)
            {
                return;
            }

            OnLinkEstablished.Raise(this,
                new OzP2PConnectionEstablishedArgs(link.RemoteStationID, link.RemoteEndpoint, pub, OzConnectionSetupType.HTTP));
        }


        public event EventHandler<OzP2PConnectionCreateArgs> OnLinkCreated_ShouldItBeUpgradedToPermanent;
        private void CallOnP2PLinkCreatedAskShouldIUpgradeToPermanent(OzP2PConnectionCreateArgs args)
        {
            OnLinkCreated_ShouldItBeUpgradedToPermanent.Raise(this, args);
        }

        public event EventHandler<OzP2PStationsRenamedArgs> OnStationRenamed;
        private void CallOnStationRenamed(OzP2PStationsRenamedArgs args)
        {
            OnStationRenamed.Raise(this, args);
        }
        #endregion

        #region IOzTransport: send and receive
        public event EventHandler<OzP2PDataTransmitArgs> OnDataSent;
        private void CallOnDataSent(string toStationID, OzPDU_S2S data)
        {
            OzP2PDataTransmitArgs args =
                new OzP2PDataTransmitArgs(toStationID, data);

            OnDataSent.Raise(this, args);
        }

        public event EventHandler<OzP2PDataTransmitArgs> OnDataSendFailed;
        private void CallOnDataSendFailed(string toStationID, OzPDU_S2S data, string errorMessage)
        {
            OzP2PDataTransmitArgs args =
            new OzP2PDataTransmitArgs(toStationID, data, errorMessage);

            OnDataSendFailed.Raise(this, args);
        }

        public event EventHandler<OzP2PDataTransmitArgs> OnDataReceived;
        private void CallOnP2PDataReceived(string fromRemoteStationID, OzPDU_S2S data)
        {
            OzP2PDataTransmitArgs args =
            new OzP2PDataTransmitArgs(fromRemoteStationID, data);

            OnDataReceived.Raise(this, args);
        }
        #endregion
        #endregion

        #region IOzTransportAndLinkProvider: public features
        public event EventHandler<OzEventArgs<OzP2PLink>> OnLinkFree;

        public void CloseLink(string remoteStationID, string errorMessage)
        {
            // Closing just removes the link entry; an unknown station is a no-op and no event is
            // raised.
            OzHttpLink link = this[remoteStationID];
            if (link == null)
            {
                return;
            }

            base.Remove(link);
        }
        #endregion

        #region Download messages
        public void DownloadIncomingMessages(string fromStationID)
        {
            OzHttpLink link = this[fromStationID];
            if (link == null)
            {
                return;
            }

            downloadIncomingMessagesFromLink(link);
        }

        /// <summary>
        /// Two requests per download: the count request acts as a gate, so the full list is fetched
        /// only when at least one message is waiting.
        /// </summary>
        private void downloadIncomingMessagesFromLink(OzHttpLink link)
        {
            // count the messages
            if (!downloadMessageCount(link))
            {
                return;
            }

            // load the messages
            string resp;
            if (!downloadMessageList(link, out resp))
            {
                return;
            }

            // deserialize, start process message
            processDownloadedMessages(link, resp);
        }

        private bool downloadMessageCount(OzHttpLink link)
        {
            // The action is split across two literals that join to "a=DownloadMessageCount"; the
            // local station ID tells the remote side whose messages to count.
            string url = CyneTraStrings.AppendUrlParam(link.RemoteEndpoint)
                + "a=DownloadMessageC"
                + "ount&ForStation="
                + OzFeatureMyComputer.StationID
                + CyneTraStrings.NoCacheRandomString();

            string resp;
            Dictionary<string, string> headers;
            string httpCode;
            string httpMessage;
            if (!(OzHttpClient.HttpDownload(
                url, HTTPRequestMethod.GET, null, out resp,
                out headers, out httpCode, out httpMessage)))
            {
                OzLogger.Log(OzFeatureP2PTransport.Instance.LogSource, LogLevel.Warning,
                    "Could not download incoming message count from: " + link.RemoteStationID + " " + url + ". Reason: " + httpMessage);
                return false;
            }

            int messageCount;
            // The body must be a bare integer: "3" passes, while "" or "3 messages" is logged with
            // a shortened copy of the body and ends the download.
            if (string.IsNullOrEmpty(resp) || !int.TryParse(resp, out messageCount))
            {
                OzLogger.Log(OzFeatureP2PTransport.Instance.LogSource, LogLevel.Warning,
                    "Could not download incoming message count from: " + link.RemoteStationID + " " + url + ". Reason: Empty or invalid response received. " + CyneTraStrings.GetFrontWithDots(resp));
                return false;
            }

            // A count of zero or less ends the download quietly, with no warning, since nothing is
            // waiting.
            if (messageCount <= 0)
            {
                return false;
            }

            OzLogger.Log(OzFeatureP2PTransport.Instance.LogSource, LogLevel.Information,
                messageCount + " messages are waiting to be downloaded.");

            return true;
        }

        private bool downloadMessageList(OzHttpLink link, out string resp)
        {
            string url = CyneTraStrings.AppendUrlParam(link.RemoteEndpoint)
                + "a=DownloadMessages"
                + "&ForStation="
                + OzFeatureMyComputer.StationID
                + CyneTraStrings.NoCacheRandomString();

            string httpMessage;
            // The raw body is handed back through resp and parsed by processDownloadedMessages.
            if (!(OzHttpClient.HttpGET(url, out resp, out httpMessage)))
            {
                OzLogger.Log(OzFeatureP2PTransport.Instance.LogSource, LogLevel.Warning,
                    "Could not download incoming messages from: " + link.RemoteStationID + " " + url + ". Reason: " + httpMessage);
                return false;
            }

            return true;
        }

        private void processDownloadedMessages(OzHttpLink link, string messages)
        {
            string[] messageArray;
            string error;
            // The body must be a JSON array of strings, each one an envelope-serialized PDU;
            // anything else is logged with the whole body and the batch is dropped.
            if (!(OzSerialize.DeserializeJSON(messages, out messageArray, out error)))
            {
                OzLogger.Log(OzFeatureP2PTransport.Instance.LogSource, LogLevel.Warning,
                    "Invalid message list received: " + messages + ". " + error);
                return;
            }

            foreach (string messageSerialized in messageArray)
            {
                string reason;
                // Entries that fail to deserialize or are not OzPDU_S2S_Data are skipped without
                // logging, so one bad entry does not stop the rest.
                OzPDU_S2S_Data data = OzSerialize.Deserialize_Env(messageSerialized, out reason) as OzPDU_S2S_Data;
                if (data == null)
                {
                    continue;
                }

                // The ToStation should contain the station id, if the chatserver is changed
                // Fix it now
                string station = CyneTraStrings.GetStation(data.ToStation);
                // String.Replace swaps every occurrence of the old station text inside ToStation,
                // not only the part GetStation returned.
                if (station != OzFeatureMyComputer.StationID)
                {
                    data.ToStation = data.ToStation.Replace(station, OzFeatureMyComputer.StationID);
                }

                // Each PDU is reported as coming from the link's station, whatever sender the PDU
                // itself names.
                CallOnP2PDataReceived(link.RemoteStationID, data);
            }
        }
        #endregion

        #region Send a message
        public void SendData(string toStationID, OzPDU_S2S data)
        {
            OzHttpLink link = this[toStationID];
            if (link == null)
            {
                // Without a registered link nothing is sent; the failure is reported through the
                // event, not an exception.
                CallOnDataSendFailed(toStationID, data, "Could not find registered HTTP forward link for this station");
                return;
            }

            // Control PDUs are handled locally and reported as sent with no HTTP request for them.
            if (filterControlMessages(link, data))
            {
                CallOnDataSent(toStationID, data);
                return;
            }

            // common code, posting the data to the station to station messages endpoint
            // using PostMessage endpoint.
            sendDataToLink(link, toStationID, data);
        }

        private void sendDataToLink(OzHttpLink link, string toStationID, OzPDU_S2S data)
        {
            string messageSerialized = OzSerialize.Serialize_Env(data);
            string url = CyneTraStrings.AppendUrlParam(link.RemoteEndpoint)
                + "a=PostMessage" + CyneTraStrings.NoCacheRandomString();

            // Form-encoded body; both values are URL-encoded so characters such as & or = inside
            // the serialized envelope cannot split the fields.
            string request =
                "ToStation=" + CyneTraStrings.UrlEncode(toStationID) + "&" +
                "MessageData=" + CyneTraStrings.UrlEncode(messageSerialized);

            string httpCode;
            string post;
            // On transport failure the HTTP code text becomes the error message passed to
            // OnDataSendFailed.
            if (!OzHttpClient.HttpPOST(url, request, out post, out httpCode))
            {
                OzLogger.Log(OzFeatureP2PTransport.Instance.LogSource, LogLevel.Warning,
                    "Could not send data to: " + toStationID + ". Reason: " + httpCode);
                CallOnDataSendFailed(toStationID, data, httpCode);
                return;
            }

            processSubmitResponse(toStationID, data, post);
        }

        private void processSubmitResponse(string toStationID, OzPDU_S2S data, string resp)
        {
            // The reply is matched as plain text: an explicit rejection anywhere in the body is
            // checked first, then the body must start with the success prefix and carry a
            // non-blank reference.
            if (resp.Contains("Submit error: message not accepted."))
            {
                CallOnDataSendFailed(toStationID, data, resp);
                return;
            }

            string prefix = "Successfully submitted. Reference:";
            if (!resp.StartsWith(prefix))
            {
                CallOnDataSendFailed(toStationID, data, "Invalid response received: " + CyneTraStrings.GetFront(resp));
                return;
            }
            
            // Example: "Successfully submitted. Reference: 42" leaves "42" and counts as sent;
            // "Successfully submitted. Reference:   " trims to empty and fails.
            if (string.IsNullOrEmpty(resp.Substring(prefix.Length).Trim()))
            {
                CallOnDataSendFailed(toStationID, data, "Invalid submit reference received: " + CyneTraStrings.GetFront(resp));
                return;
            }       

            CallOnDataSent(toStationID, data);
        }

        private bool filterControlMessages(OzHttpLink link, OzPDU_S2S data)
        {
            OzPDU_S2S_Data dataPDU = data as OzPDU_S2S_Data;
            if (dataPDU == null)
            {
                return false;
            }

            // Only data PDUs reach this test; any other PDU type is posted normally.
            if (!dataPDU.Data.StartsWith(HTTPControl))
            {
                return false;
            }

            // download now
            if (filterControlMessage_DownloadNow(link, dataPDU.Data))
            {
                return true;
            }

            // The return value is ignored: every PDU with the control prefix counts as handled,
            // even an unknown command or a too-short signature message, so none of them is posted
            // to the remote station.
            filterControlMessage_RegisterSignature(link, dataPDU.Data);

            return true;
        }

        private bool filterControlMessage_DownloadNow(OzHttpLink link, string messageText)
        {
            if (messageText != HTTPControl_DownloadNow)
            {
                return false;
            }

            downloadIncomingMessagesFromLink(link);
            return true;
        }

        private bool filterControlMessage_RegisterSignature(OzHttpLink link, string messageText)
        {
            // At least two characters must follow the command name; the prefix is 31 characters
            // long, so any text under 33 is rejected.
            if (!messageText.StartsWith(HTTPControl_RegisterSignature)
                || messageText.Length < HTTPControl_RegisterSignature.Length + 2)
            {
                return false;
            }

            string privateKey = messageText.Substring(HTTPControl_RegisterSignature.Length + 2);
            // Overwrites any earlier value, then downloads at once so messages waiting for this
            // station are fetched right after registration.
            link.MyPrivateKey = privateKey;

            downloadIncomingMessagesFromLink(link);

            return true;
        }
        #endregion

        #region P2P connections
        public void CreateClientLink(string remoteStationID, string remoteEndpoint)
        {
            // try to find existing link entry for the station
            // register the station if needed
            OzHttpLink link = this[remoteStationID];
            // A null endpoint turns the call into a query: the current registration is reported
            // through OnLinkLost or OnLinkEstablished without any HTTP request.
            if (remoteEndpoint == null)
            {
                reportLinkAvailability(remoteStationID, link);
                return;
            }

            // The entry is added before the certificate check, and the failure paths below only
            // raise OnLinkLost, so they leave it registered.
            if (link == null)
            {
                link = new OzHttpLink();
                link.RemoteStationID = remoteStationID;
                link.RemoteEndpoint = remoteEndpoint;
                base.Add(link);
            }

            // A changed endpoint is saved with UpdateItem; a link created just above already
            // carries this endpoint and skips the branch.
            if (link.RemoteEndpoint != remoteEndpoint)
            {
                link.RemoteEndpoint = remoteEndpoint;
                UpdateItem(link);
            }

            // Runs on every call with an endpoint, so an existing link has its certificate fetched
            // and checked again, raising the link events again.
            downloadCertificate(link);
        }

        private void reportLinkAvailability(string remoteStationID, OzHttpLink link)
        {
            // no link
            if (link == null)
            {
                // Raised directly because there is no link to take the endpoint from; handlers get
                // a null endpoint.
                OnLinkLost.Raise(this,
                    new OzP2PConnectionLostArgs(remoteStationID, null));
                return;
            }

            OnLinkEstablished.Raise(this,
                new OzP2PConnectionEstablishedArgs(remoteStationID, link.RemoteEndpoint, link.RemoteStationPublicKey, OzConnectionSetupType.HTTP));
        }

        public string GetRSAPublicKey(string remoteStationID)
        {
            OzHttpLink link = this[remoteStationID];
            if (link == null)
            {
                return null;
            }

            // Null both for an unknown station and for a link whose certificate has not yet been
            // accepted.
            return link.RemoteStationPublicKey;
        }


        private void downloadCertificate(OzHttpLink link)
        {
            // build the url of the certificate
            string url = CyneTraStrings.AppendUrlParam(link.RemoteEndpoint)
                + "a=Download&Content=Certificate";

            // get the URL to determine the certificate
            string cert;
            string httpMessage;
            if (!(OzHttpClient.HttpGET(url, out cert, out httpMessage)))
            {
                OzLogger.Log(OzFeatureP2PTransport.Instance.LogSource, LogLevel.Warning,
                    "Could not establish http link: " + url + ". Reason: " + httpMessage);
                CallOnLinkLost(link);
                return;
            }

            processDownloadedCertificate(link, cert);
        }

        private void processDownloadedCertificate(OzHttpLink link, string data)
        {
            X509Certificate2 cert;
            X509Certificate2Collection chain;
            string reason;
            // The text is parsed into the leaf certificate and its chain; a parse failure is
            // logged and raises OnLinkLost.
            if (!(OzCertificateChainFromString.StringToX509Chain(data, out cert, out chain, out reason)))
            {
                OzLogger.Log(OzFeatureP2PTransport.Instance.LogSource, LogLevel.Warning,
                    "Could not parse downloaded certificate data: " + link.RemoteEndpoint + ". Reason: " + reason);
                CallOnLinkLost(link);
                return;
            }

            // Endpoints on localhost skip the signing check; every other endpoint must present a
            // certificate that OzFeatureEncryption.IsOzekiSignedCert accepts, or the link is
            // reported lost.
            if ( (!isLocalStoreLink(link.RemoteEndpoint))
                && (!OzFeatureEncryption.IsOzekiSignedCert(cert, chain) ) )
            {
                OzLogger.Log(OzFeatureP2PTransport.Instance.LogSource, LogLevel.Warning,
                    "Could not establish http link: " + link.RemoteEndpoint +
                    ". Reason: Received certificate is not signed with Ozeki Root Certificate. Certificate dropped.");

                CallOnLinkLost(link);
                return;
            }

            // The Base64 public key is stored before the event, so GetRSAPublicKey and
            // GetLinkInformation already return it to OnLinkEstablished handlers.
            string pub = OzCertificateRSAKeyExport.BuildPublicKeyBase64(cert);
            link.RemoteStationPublicKey = pub;
            CallOnLinkEstablished(link,pub);
        }

        private bool isLocalStoreLink(string url)
        {
            string lowered = url.ToLowerInvariant();

            if (lowered.StartsWith("http://localhost:"))
            {
                return true;
            }

            if (lowered.StartsWith("https://localhost:"))
            {
                return true;
            }

            return false;
        }

        #endregion
    }
}
