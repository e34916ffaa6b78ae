/*
 * Runs an HTTP listener and an HTTPS listener from Conf_WebServer and routes each incoming request
 * through an ordered, lock-guarded filter list. PerformConnect opens the listeners, reserving each
 * port with the port resource manager and binding a certificate before HTTPS, and reports
 * Connected when at least one listener started. PerformDisconnect and DisableListener release the
 * ports and stop the listeners. Requests arrive through listener_OnContextAvailable, and
 * HandleRequest walks a snapshot of the filters, so filter changes never block a request in
 * progress. Subclasses add their filters from PerformLoadedOrCreated2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// An HTTP(S) server: listens on the ports of its configuration and offers each request to
    /// its filters in order; the first filter that takes it answers it, and a request no filter
    /// takes gets 404.
    /// </summary>
    [DataContract(Name = "OzWebserver", Namespace = "Ozeki")]
    public class OzWebserver : OzSrv
    {
        [DataMember]
        public OzConf_WebServer Conf_WebServer { get; set; }

        /// <summary>
        /// The list order is the order in which filters are offered each request; the first filter
        /// whose ProcessHttpRequest returns true answers it. Access is guarded by locking the list
        /// itself.
        /// </summary>
        private List<OzHttpRequestFilter> _filters = new List<OzHttpRequestFilter>();
        /// <summary>
        /// Holds only listeners that started successfully, so its count tells PerformConnect
        /// whether any port is open.
        /// </summary>
        private List<IOzHttpListener> _listeners = new List<IOzHttpListener>();
        /// <summary>
        /// Port reservations held for running listeners, released by stopListeners or when a start
        /// fails.
        /// </summary>
        private List<OzPortHandler> _ports = new List<OzPortHandler>();
        /// <summary>
        /// Not a data member, so it is always true after loading; DisableListener's choice lasts
        /// only until the service is read back again.
        /// </summary>
        private bool _listenerEnabled = true;

        /// <summary>
        /// A service read back from its store runs no field initializer: its runtime lists are made here.
        /// </summary>
        protected override void OnDeserialized()
        {
            base.OnDeserialized();
            _filters = new List<OzHttpRequestFilter>();
            _listeners = new List<IOzHttpListener>();
            _ports = new List<OzPortHandler>();
            _listenerEnabled = true;
        }

        protected override void PerformLoadedOrCreated(OzCreateAction createAction)
        {
            base.PerformLoadedOrCreated(createAction);
            // Runs after the base setup, so subclasses build on a service the base class has
            // already prepared.
            PerformLoadedOrCreated2(createAction);
        }

        /// <summary>
        /// Subclasses set up their configuration and filters here.
        /// </summary>
        protected virtual void PerformLoadedOrCreated2(OzCreateAction createAction)
        {
        }

        #region Filters

        /// <summary>
        /// Adds the filter after the others.
        /// </summary>
        public virtual void AddFilter(OzHttpRequestFilter filter)
        {
            if (filter == null)
                return;
            lock (_filters)
            {
                // Adding a filter that is already in the list does nothing, so it keeps its first
                // position.
                if (_filters.Contains(filter))
                    return;
                _filters.Add(filter);
            }
        }

        /// <summary>
        /// Adds the filter just before another one (at the end when that one is not in the list).
        /// </summary>
        protected void InsertFilterBefore(OzHttpRequestFilter before, OzHttpRequestFilter filter)
        {
            if (filter == null)
                return;
            lock (_filters)
            {
                if (_filters.Contains(filter))
                    return;
                // With filters A, B, C, inserting X before B gives A, X, B, C. A null or absent
                // before appends X.
                int i = _filters.IndexOf(before);
                if (i < 0)
                    _filters.Add(filter);
                else
                    _filters.Insert(i, filter);
            }
        }

        /// <summary>
        /// Adds the filter before the others.
        /// </summary>
        public void InsertFilter(OzHttpRequestFilter filter)
        {
            if (filter == null)
                return;
            lock (_filters)
            {
                if (_filters.Contains(filter))
                    return;
                _filters.Insert(0, filter);
            }
        }

        public void RemoveFilter(OzHttpRequestFilter filter)
        {
            if (filter == null)
                return;
            lock (_filters)
                _filters.Remove(filter);
        }

        public List<OzHttpRequestFilter> GetFiltersCopy()
        {
            // Returns a copy, so callers iterate without the lock while filters are added or
            // removed. A change reaches only requests that take their copy afterwards.
            lock (_filters)
                return _filters.ToList();
        }

        public void LogCurrentFilterList()
        {
            var sb = new StringBuilder("Request filters of " + Name + ":");
            foreach (var filter in GetFiltersCopy())
                sb.Append(" ").Append(filter.Name).Append(";");
            OzLogger.Log(OzFeatureWebserver.LogSourceRequestFilters, LogLevel.Debug, sb.ToString());
        }

        #endregion

        #region Listening

        protected override void PerformConnect()
        {
            // With the listener disabled nothing starts, the count stays zero, and the service
            // reports the same "No port could be opened." loss.
            if (_listenerEnabled)
                startListeners();
            // One open port is enough: if HTTP starts but HTTPS fails, the service still counts as
            // connected.
            if (_listeners.Count > 0)
                CallOnConnected();
            else
                ConnectionLost("No port could be opened.");
        }

        protected override void PerformDisconnect()
        {
            stopListeners();
        }

        public void EnableListener()
        {
            _listenerEnabled = true;
            // Starts listeners only while the service should be connected and none is running, so
            // enabling twice opens nothing new.
            if (DesiredConnectionState == OzDesiredConnectionState.Connected && _listeners.Count == 0)
                startListeners();
        }

        public void DisableListener()
        {
            _listenerEnabled = false;
            stopListeners();
        }

        private void startListeners()
        {
            var conf = Conf_WebServer;
            if (conf == null)
                return;
            if (conf.HttpPortEnabled)
                startListener(conf.GetHttpServerPrefix());
            if (conf.HttpsPortEnabled)
            {
                // The certificate is bound before the HTTPS listener starts. A failed binding is
                // only logged, and the listener is still tried.
                bindHttpsCertificate(conf);
                startListener(conf.GetHttpsServerPrefix());
            }
        }

        /// <summary>
        /// Binds the configuration's certificate to the HTTPS port. A server without one gets the
        /// self-signed certificate Web_Localhost, kept among the certificates and in its
        /// configuration.
        /// </summary>
        private void bindHttpsCertificate(OzConf_WebServer conf)
        {
            try
            {
                // An existing certificate is used as it is; only a missing one triggers the lookup
                // or creation of Web_Localhost.
                if (conf.Certificate == null)
                {
                    const string name = "Web_Localhost";
                    OzCertificate certificate = OzCertificateManager.Instance.Select().Where(c => c.Name == name).Query().FirstOrDefault();
                    if (certificate == null)
                    {
                        certificate = new OzCertificate { Name = name, CN = "localhost", SAN = "localhost" };
                        // Made and saved first, so the stored items name its file.
                        certificate.GenerateX509();
                        OzCertificateManager.Instance.Add(certificate);
                    }
                    conf.Certificate = certificate;
                    (conf.M.GetItemManager() as OzItemManager)?.MasterUpdate(conf);
                }
                // Bound on all local addresses at conf.Port, the port the HTTPS URLs use. Without
                // a binding manager, this step is skipped.
                OzHttpSSLBindingManager.Instance?.BindSslCertToIPPort(conf.Certificate.X509Cert, new System.Net.IPEndPoint(System.Net.IPAddress.Any, conf.Port));
            }
            catch (Exception e)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Cannot bind the HTTPS certificate. " + e.Message);
            }
        }

        private void startListener(OzHttpPrefix prefix)
        {
            IOzHttpListener listener = null;
            // The port is reserved among the program's used ports while the listener holds it.
            IOzPortResourceManager portManager = OzPortResourceManagerFactory.CreatePortManager();
            // Reserved before the listener exists, so the release in the catch covers every
            // failure after this point.
            OzPortHandler port = portManager.RequestServerPort(this, System.Net.Sockets.ProtocolType.Tcp, prefix.Port, true, false);
            try
            {
                listener = OzHttpListenerFactory.CreateHttpListener();
                listener.Prefixes.Add(prefix.ToString());
                listener.OnContextAvailable += listener_OnContextAvailable;
                listener.Start();
                listener.BeginGettingContext();
                // Registered only after Start and BeginGettingContext succeed, so a prefix that
                // fails leaves no listener behind.
                lock (_listeners)
                    _listeners.Add(listener);
                if (port != null)
                    lock (_ports)
                        _ports.Add(port);
                OzLogger.Log(M.LogSource, LogLevel.Info, "Listening on " + prefix);
            }
            catch (Exception e)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Cannot listen on " + prefix + ". " + e.Message);
                // The partly started listener is closed, and its port reservation is given back.
                try { listener?.Close(); } catch { }
                portManager.ReleasePort(port);
            }
        }

        private void stopListeners()
        {
            List<IOzHttpListener> listeners;
            lock (_listeners)
            {
                // Both lists are swapped out and emptied under their locks; the slower release and
                // Stop calls run outside the locks.
                listeners = _listeners.ToList();
                _listeners.Clear();
            }
            List<OzPortHandler> ports;
            lock (_ports)
            {
                ports = _ports.ToList();
                _ports.Clear();
            }
            IOzPortResourceManager portManager = OzPortResourceManagerFactory.CreatePortManager();
            foreach (var port in ports)
                portManager.ReleasePort(port);
            foreach (var listener in listeners)
            {
                // Detached before Stop, so this listener no longer calls HandleRequest afterwards.
                listener.OnContextAvailable -= listener_OnContextAvailable;
                try
                {
                    listener.Stop();
                }
                catch (Exception e)
                {
                    // A failing Stop is logged, and the loop goes on with the remaining listeners.
                    OzLogger.Log(M.LogSource, LogLevel.Warning, "Error while stopping listener. " + e.Message);
                }
            }
        }

        private void listener_OnContextAvailable(object sender, OzHttpListenerArgs e)
        {
            HandleRequest(e.Context);
        }

        /// <summary>
        /// Offers the request to the filters in order.
        /// </summary>
        public void HandleRequest(IOzHttpListenerContext context)
        {
            bool log = Conf_WebServer != null && Conf_WebServer.LogHttpRequests;
            if (log)
                OzLogger.Log(OzFeatureWebserver.LogSourceGpc, LogLevel.Info, context.Request.HttpMethod + " " + context.Request.RawUrl + " from " + context.Request.RemoteEndPoint);
            try
            {
                // The first filter returning true has answered the request and ends the walk. When
                // none does, the client gets 404 Not found.
                foreach (var filter in GetFiltersCopy())
                {
                    if (filter.ProcessHttpRequest(context))
                        return;
                }
                OzHttpResponseGenerator.sendText(context, 404, "text/plain", "Not found");
            }
            catch (Exception ex)
            {
                // Any exception from a filter becomes a 500 unless the response is already closed.
                // A failure while sending that 500 is dropped, since the request can no longer be
                // answered.
                OzLogger.Log(OzFeatureWebserver.LogSourceGpc, LogLevel.Error, "Error while serving " + context.Request.RawUrl + ". " + ex);
                try
                {
                    if (!context.Response.IsClosed)
                        OzHttpResponseGenerator.sendText(context, 500, "text/plain", "Internal server error");
                }
                catch
                {
                    // The client is gone.
                }
            }
        }

        #endregion

        #region URLs

        /// <summary>
        /// The address of the GUI on this computer, for the given scheme when that port is open.
        /// </summary>
        public string GetPreferredServiceURL(string scheme)
        {
            var conf = Conf_WebServer;
            if (conf == null)
                return "";
            bool https = scheme != null && scheme.StartsWith("https", StringComparison.OrdinalIgnoreCase);
            // && binds before ||, so HTTPS is chosen when it was asked for and its port is on, or
            // whenever the HTTP port is off, even with both ports off. Otherwise the HTTP URL on
            // HttpPort is returned. For example, scheme "https" with HTTPS off and HTTP on gives
            // the HTTP URL.
            if (https && conf.HttpsPortEnabled || !conf.HttpPortEnabled)
                return "https://127.0.0.1:" + conf.Port + "/";
            return "http://127.0.0.1:" + conf.HttpPort + "/";
        }

        public string GetServiceURL()
        {
            return GetPreferredServiceURL("http://");
        }

        /// <summary>
        /// The address of the server as other computers reach it.
        /// </summary>
        public string GetBrowserRemoteURL()
        {
            var conf = Conf_WebServer;
            if (conf == null)
                return "";
            // Uses the machine's default IP, and falls back to the loopback address when none is
            // known.
            string host = OzNetworkInfo.Instance.DefaultIP?.ToString() ?? "127.0.0.1";
            // Unlike the local URL, HTTPS always wins here when it is enabled, and no trailing
            // slash is added.
            if (conf.HttpsPortEnabled)
                return "https://" + host + ":" + conf.Port;
            return "http://" + host + ":" + conf.HttpPort;
        }

        #endregion
    }
}
