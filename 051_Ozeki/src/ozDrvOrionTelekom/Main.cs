/*
 * Links the host SMS server to an HTTP-based SMS provider. Outgoing messages become delivery tasks
 * sent through a protocol object, and an embedded HTTP listener accepts incoming SMS and
 * delivery-report callbacks. OnConnect reloads the IP allow-list, builds and connects the protocol
 * from the current configuration, and then starts the listener. OnDisconnect tears these down in
 * reverse order. Callback requests are routed by the last URL path segment to handlers that check
 * the IP filter and feature flags before passing the query string to the protocol. Messages the
 * protocol raises through OnDataReceived are forwarded to the host, and submitted SMS are tracked
 * in a locked task-ID map until their outcome is known.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Ozeki;
using ozConnectionAPI;
using ozSupportedHttp;

namespace ozDrvOrionTelekom
{
    /// <summary>
    /// Driver entry point that the host calls through the OzConnectionEventsImpl overrides. All
    /// state lives in the fields below, and the protocol and listener fields are null whenever the
    /// connection is down.
    /// </summary>
    class Main : OzConnectionEventsImpl
    {
        /// <summary>
        /// Created in OnInit from the host instance ID, passed to the protocol as its log source,
        /// and unregistered in OnShutdown.
        /// </summary>
        private OzLogSource _logSource;
        /// <summary>
        /// Forwards the log source's entries to the host log writer; registered in OnInit and
        /// unregistered in OnShutdown.
        /// </summary>
        private OzLogConsumerNg _logConsumerNg;
        /// <summary>
        /// Null means every remote address is accepted; a non-null set, even an empty one, limits
        /// callbacks to the addresses it contains.
        /// </summary>
        private HashSet<string> _allowedIpAddresses = null;
        /// <summary>
        /// Set by connectProtocol and cleared by disposeProtocol; request handlers and OnSubmit
        /// copy it into a local and treat null as not connected.
        /// </summary>
        private OzP_OrionTelekom _protocol;
        /// <summary>
        /// Non-null only while the callback web server is running; stays null when both incoming
        /// features are disabled.
        /// </summary>
        private ozSupportedHttpListener _listener;

        /// <summary>
        /// The "receivesms" endpoint is used to receive incoming SMSs.
        /// </summary>
        public const string ENDPOINT_RECEIVE_SMS = "receivesms";

        /// <summary>
        /// The "receivedeliveryreport" endpoint is used to receive delivery reports.
        /// </summary>
        public const string ENDPOINT_RECEIVE_DELIVERY_REPORT = "receivedeliveryreport";

        /// <summary>
        /// The configuration form is used to set up the client and change its parameters.
        /// </summary>
        private OzDrvOrionTelekom_ConfigForm _configForm;

        /// <summary>
        /// The configuration is used to store the settings of the connection.
        /// </summary>
        private OrionTelekomConfig _config;
        #region Lifecycle

        /// <summary>
        /// Calls TakeOver on the Windows HTTPS binding manager factory and the Windows certificate
        /// provider. This runs when the assembly is loaded, before any connect attempt can bind a
        /// certificate.
        /// </summary>
        public override void OnLoaded(string assemblyPath)
        {
            OzHttpSSLBindingManagerFactory_Windows.TakeOver();
            OzCertProvider_Windows.TakeOver();
        }

        /// <summary>
        /// The description is always filled in, so the connection type can be listed even without a
        /// host server. Configuration and log wiring are only created when SmsServer is present.
        /// </summary>
        public override void OnInit()
        {
            initDescription();

            if(SmsServer == null)
            {
                return;
            }

            // The configuration object is given this driver and the host log writer; OnConfigure
            // later loads its values.
            _config = new OrionTelekomConfig(this, SmsServer.Logwriter);

            _logSource = OzLogSource.Create(SmsServer.InstanceId);
            _logConsumerNg = new OzLogConsumerNg(SmsServer.Logwriter);

            // The driver's log source is kept out of syslog and routed only to the host log writer
            // through the consumer.
            OzSystemLogger.ExcludeFromSyslog(_logSource);
            OzSystemLogger.RegisterLogConsumer(_logSource, _logConsumerNg);
        }

        /// <summary>
        /// Undoes the two registrations made in OnInit.
        /// </summary>
        public override void OnShutdown()
        {
            OzSystemLogger.UnregisterLogSource(_logSource);
            OzSystemLogger.UnRegisterLogConsumer(_logConsumerNg);
        }

        /// <summary>
        /// Sets the fixed metadata the host uses to list this connection type; Order sets its
        /// position among the other connection types.
        /// </summary>
        private void initDescription()
        {
            Description.ServiceProviderConnectionName = "Orion Telekom";
            Description.ServiceProviderConnectionDescription = "The Orion Telekom client allows you to send text messages (SMS) using the Orion Telekom SMS express API. For each outgoing message an HTTP POST request is used, and a built-in webserver accepts incoming messages and delivery reports.";
            Description.ServiceProviderProtocol = "OrionTelekom";
            Description.Page = "IP SMS connections, service provider specific (SMS)";
            Description.LicenceName = "ORT";
            Description.Order = 92;
        }
        #endregion Lifecycle

        #region Allowed IP address reloading
        /// <summary>
        /// Rebuilds the allow-list from the configuration text on each connect, so edits take
        /// effect at the next connect. Resetting the field to null first means that any early
        /// return leaves filtering off.
        /// </summary>
        private void reloadAllowedIpAddresses()
        {
            _allowedIpAddresses = null;

            // Empty the list of allowed IP addresses and allow all IP addresses if IP filtering is not enabled.
            if (!_config.IsIpFilteringEnabled)
            {
                return;
            }

            // Do not add any IP addresses in case the backing configuration text is empty.
            string configText = _config.AllowedIpAddresses;
            // An empty or whitespace-only list keeps the field null, so filtering that is enabled
            // but has no addresses still lets every request through.
            if (String.IsNullOrWhiteSpace(configText))
            {
                return;
            }

            char[] delimiters = new char[] { ',', ';', '\n', '\r' };
            // Obtain the IP addresses from the configuration text by splitting it by the above delimiters.
            string[] ipAddressesFromConfig = configText.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

            List<string> validIpAddresses = new List<string>();
            foreach (string ipAddressString in ipAddressesFromConfig)
            {
                string trimmedIp = ipAddressString.Trim();
                // Only the parse check matters here; the trimmed text, not a normalised IPAddress,
                // is what gets stored and compared later.
                if (!IPAddress.TryParse(trimmedIp, out _))
                {
                    SmsServer.Logwriter.Log("WARNING: Ignored invalid IP address: " + trimmedIp);
                    continue;
                }
                validIpAddresses.Add(trimmedIp);
            }

            SmsServer.Logwriter.Log("INFO: The following IP addresses will be used for request filtering: " + String.Join(", ", validIpAddresses));
            // If the text was not empty but every entry was invalid, the result is an empty set,
            // and every callback request is then rejected with 403.
            _allowedIpAddresses = new HashSet<string>(validIpAddresses);
        }

        /// <summary>
        /// Returns true unless filtering is enabled and a set was built that lacks the address. The
        /// comparison is an exact string match against the remote address's ToString text, so the
        /// configured form must match it.
        /// </summary>
        private bool isRequestAllowedByIpFilter(string ipAddress)
        {
            // Allow all requests if IP filtering is not enabled.
            if (!_config.IsIpFilteringEnabled)
            {
                return true;
            }

            // Allow all requests if no IP address filtering is configured.
            if (_allowedIpAddresses == null)
            {
                return true;
            }

            // Allow the request if the sender's IP address is in the list of allowed IP addresses.
            if (_allowedIpAddresses.Contains(ipAddress))
            {
                return true;
            }

            return false;
        }
        #endregion Allowed IP address reloading

        #region Connection and protocol lifecycle
        /// <summary>
        /// Returns 1 on success and 0 on failure. If either the protocol or the listener step
        /// fails, OnDisconnect releases whatever was already built, so no half-open state remains.
        /// </summary>
        public override int OnConnect()
        {
            // The allow-list is loaded before the listener starts, so the first callback request
            // is already filtered.
            reloadAllowedIpAddresses();

            if (!connectProtocol())
            {
                OnDisconnect();
                return 0;
            }

            if (!startListener())
            {
                OnDisconnect();
                return 0;
            }

            return 1;
         }

        /// <summary>
        /// Clearing the allow-list first turns filtering off until the next OnConnect reloads it.
        /// Both teardown helpers return quietly when their field is already null, so calling this
        /// twice or after a failed connect is harmless.
        /// </summary>
        public override void OnDisconnect()
        {
            _allowedIpAddresses = null;

            stopListener();
            disposeProtocol();
        }

        /// <summary>
        /// Creates a protocol instance, wires up events and connects.
        /// </summary>
        /// <returns>True if connected successfully, false otherwise.</returns> 
        private bool connectProtocol()
        {
            // The protocol is stored in the field before ConnectAndWait runs, so it is still
            // released by OnDisconnect even when connecting fails.
            var protocol = createProtocol();

            // Events are wired before connecting so that connection and data events raised during
            // ConnectAndWait are not missed.
            wireUpEvents(protocol);

            this._protocol = protocol;

            return protocol.ConnectAndWait();
        }

        /// <summary>
        /// Creates a protocol instance, which will be used to send and schedule messages.
        /// </summary>
        private OzP_OrionTelekom createProtocol()
        {
            // The configuration is captured once here; settings changed later only reach the
            // protocol after a reconnect.
            var cfg = this.getConfigOrionTelekom();
            var protocol = new OzP_OrionTelekom(cfg);
            protocol.ID = SmsServer.InstanceId;
            protocol.LogSource = _logSource;

            return protocol;
        }

        /// <summary>
        /// Creates and returns a combined configuration object,
        /// which includes all settings needed to connect to the Orion Telekom service.
        /// </summary>
        /// <returns>A configuration object instance with includes drive configuration settings.</returns>
        private OzConf_P_OrionTelekomClient getConfigOrionTelekom()
        {
            // Bundles the account, sender number, delivery-report flag and proxy settings into the
            // client configuration. CanLogCommunication follows the host's communication-logging
            // switch.
            var cfg = new OzConf_P_OrionTelekomClient()
            {
                CanLogCommunication = SmsServer.CanLogComm,
                PhoneNumber = _config.PhoneNumber,
                Overridable = _config.PhoneNumberOverridable,
                Username = _config.Username,
                Password = _config.Password,
                RequestDeliveryReport = _config.EnableReceivingDeliveryReports,
                HttpsClient = new OzConf_HttpsClient(),
                Proxy = getConfigProxy()
            };
            return cfg;
        }

        /// <summary>
        /// Returns the proxy configuration for OzP_OrionTelekom.
        /// </summary>
        /// <returns>An OzConf_Proxy object with the proxy configuration.</returns>
        private OzConf_Proxy getConfigProxy()
        {
            // An empty OzConf_Proxy is returned when no proxy host is set, so the port and
            // credentials are ignored unless a host is given.
            var cfg = new OzConf_Proxy();

            if (string.IsNullOrEmpty(this._config.ProxyHost))
            {
                return cfg;
            }

            cfg.ProxyHost = this._config.ProxyHost;
            cfg.ProxyPort = this._config.ProxyPort;
            cfg.ProxyUsername = this._config.ProxyUsername;
            cfg.ProxyPassword = this._config.ProxyPassword;

            return cfg;
        }

        /// <summary>
        /// Takes the reference and clears the field before anything else, so new callback requests
        /// and OnSubmit see null and stop early instead of using a protocol that is being disposed.
        /// </summary>
        private void disposeProtocol()
        {
            var protocol = this._protocol;

            this._protocol = null;

            if (protocol == null)
            {
                return;
            }

            // Handlers are removed before Disconnect so that the Disconnected event raised during
            // teardown does not reach protocol_OnDisconnected and request another disconnection.
            wireDownEvents(protocol);

            protocol.Disconnect();
            protocol.Dispose();
        }
        #endregion Connection and protocol lifecycle

        #region Events
        /// <summary>
        /// wireDownEvents must remove exactly the same five handlers that are added here.
        /// </summary>
        private void wireUpEvents(OzP protocol)
        {
            protocol.OnConnected += protocol_OnConnected;
            protocol.OnDisconnected += protocol_OnDisconnected;
            protocol.OnDataReceived += protocol_OnDataReceived;
            protocol.OnSubmitSuccessful += protocol_OnSubmitSuccessful;
            protocol.OnSubmitFailed += protocol_OnSubmitFailed;
        }

        private void wireDownEvents(OzP protocol)
        {
            protocol.OnConnected -= protocol_OnConnected;
            protocol.OnDisconnected -= protocol_OnDisconnected;
            protocol.OnDataReceived -= protocol_OnDataReceived;
            protocol.OnSubmitSuccessful -= protocol_OnSubmitSuccessful;
            protocol.OnSubmitFailed -= protocol_OnSubmitFailed;
        }

        private void protocol_OnConnected(object sender, OzConnEventArgs e)
        {
        }

        /// <summary>
        /// A disconnect that the protocol raises on its own is reported to the host through
        /// RequestDisconnection.
        /// </summary>
        private void protocol_OnDisconnected(object sender, OzConnEventArgs e)
        {
            SmsServer.RequestDisconnection();
        }

        #region Webserver events
        /// <summary>
        /// Checks run in a fixed order: IP filter (403), SMS feature flag (403), then a connected
        /// protocol (500). Only when all pass does the protocol parse the query string and choose
        /// the status code and response body itself.
        /// </summary>
        private string processRequestReceiveSms(string remoteIpAddress, Dictionary<string, string> queryString, out int statusCode)
        {
            if (!isRequestAllowedByIpFilter(remoteIpAddress))
            {
                SmsServer.Logwriter.Log("WARNING: Cannot process Orion Telekom request. Incoming requests are not allowed from this IP address due to IP filtering: " + remoteIpAddress);
                // The body is empty for every rejection; only the status code and the log entry
                // tell why.
                statusCode = 403; // Forbidden
                return "";
            }

            if (!_config.EnableIncomingSms)
            {
                SmsServer.Logwriter.Log("WARNING: Cannot process Orion Telekom request. SMS receiving feature is not enabled.");
                statusCode = 403; // Forbidden
                return "";
            }

            var protocol = this._protocol;
            if (protocol == null)
            {
                SmsServer.Logwriter.Log("ERROR: Cannot process Orion Telekom request. Protocol is not initialized.");
                statusCode = 500; // Internal Server Error
                return "";
            }

            return protocol.ProcessRequestReceiveSms(queryString, out statusCode); ;
        }

        /// <summary>
        /// Same gatekeeping as processRequestReceiveSms, except that the flag checked is the
        /// delivery-report setting.
        /// </summary>
        private string processRequestReceiveDeliveryReport(string remoteIpAddress, Dictionary<string, string> queryString, out int statusCode)
        {
            if (!isRequestAllowedByIpFilter(remoteIpAddress))
            {
                SmsServer.Logwriter.Log("WARNING: Cannot process Orion Telekom request. Incoming requests are not allowed from this IP address due to IP filtering: " + remoteIpAddress);
                statusCode = 403; // Forbidden
                return "";
            }

            if (!_config.EnableReceivingDeliveryReports)
            {
                SmsServer.Logwriter.Log("WARNING: Cannot process Orion Telekom request. Delivery report receiving feature is not enabled.");
                statusCode = 403; // Forbidden
                return "";
            }

            var protocol = this._protocol;
            if (protocol == null)
            {
                SmsServer.Logwriter.Log("ERROR: Cannot process Orion Telekom request. Protocol is not initialized.");
                statusCode = 500; // Internal Server Error
                return "";
            }

            return protocol.ProcessRequestReceiveDeliveryReport(queryString, out statusCode); ;
        }
        #endregion Webserver events

        #region Incoming payloads
        /// <summary>
        /// Non-message PDUs are ignored. A message that carries a "DeliveryReport" tag is treated
        /// as a report; every other message is treated as an incoming SMS.
        /// </summary>
        private void protocol_OnDataReceived(object sender, OzPDUTransferEventArgs e)
        {
            var msg = e.PDU as OzMessage;
            if (msg == null)
            {
                return;
            }

            if (msg.Tags.ContainsTag("DeliveryReport"))
            {
                processIncomingDeliveryReport(msg);
            }
            else
            {
                processIncomingSms(msg);
            }
        }

        /// <summary>
        /// Rebuilds the report from a copy of the message tags and maps it to the host's report
        /// type. SubmitReference becomes ReferenceMessageId, which the host can match against the
        /// CallbackId set on the sent SMS.
        /// </summary>
        private void processIncomingDeliveryReport(OzMessage msg)
        {
            var dr = new OzDeliveryReport();
            dr.FromTags(msg.Tags.GetTagsCopy());

            var connDr = new OzConnectionDeliveryReport();

            connDr.Sender = dr.FromAddress;
            connDr.Receiver = dr.ToAddress;
            connDr.ReferenceMessageId = dr.SubmitReference;
            connDr.StatusCode = getReportDeliveryStatus(dr);
            connDr.StatusMessage = dr.StatusMessage;
            connDr.SentTime = dr.SubmitDate;
            connDr.ReceivedTime = dr.DeliveryDate;

            SmsServer.DeliveryReportReceived(connDr);
        }

        private void processIncomingSms(OzMessage msg)
        {
            // Encoded is false, so MessageData holds plain text. All tags are passed along as
            // optional parameters.
            var sms = new OzConnectionSMS();

            sms.Encoded = false;
            sms.Sender = msg.FromAddress;
            sms.Receiver = msg.ToAddress;
            sms.MessageData = msg.Text;
            sms.OptionalParameters = msg.Tags.GetTagsCopy();

            SmsServer.MessageReceived(sms);
        }

        /// <summary>
        /// Delivered maps to Success and NotDelivered maps to Failed. Unknown and any other value
        /// map to Unknown.
        /// </summary>
        private DeliveryStatus getReportDeliveryStatus(OzDeliveryReport dr)
        {
            switch (dr.DeliveryStatus)
            {
                case OzDeliveryReport.DeliveryStatusType.Delivered: return DeliveryStatus.Success;
                case OzDeliveryReport.DeliveryStatusType.NotDelivered: return DeliveryStatus.Failed;
                case OzDeliveryReport.DeliveryStatusType.Unknown:
                default: return DeliveryStatus.Unknown;
            }
        }
        #endregion Incoming payloads
        #endregion Events

        #region HTTP server
        /// <summary>
        /// Returns true without creating a listener when neither incoming feature is enabled, so
        /// connecting still succeeds for send-only use. Any exception from binding or starting is
        /// logged and reported as false.
        /// </summary>
        private bool startListener()
        {
            if (!_config.EnableIncomingSms && !_config.EnableReceivingDeliveryReports)
            {
                // No endpoint is enabled, so no need to start listener.
                return true;
            }

            try
            {
                if (_config.WebServerPrefix.ToLower().StartsWith("https://"))
                {
                    bindCertToPort(_config.WebServerPrefix);
                }

                var listener = new ozSupportedHttpListener();

                listener.Prefixes.Add(_config.WebServerPrefix);
                listener.Start();

                // Twenty receive calls are kept pending so that several requests can be accepted
                // at once. Each callback posts a new receive, which keeps the count at twenty
                // while listening.
                for (int i = 0; i < 20; i++)
                {
                    listener.BeginGetContext(listenerCallback, listener);
                }

                // The field is assigned only after Start succeeded, so a failed start leaves
                // _listener null.
                this._listener = listener;

                return true;
            }
            catch (Exception exc)
            {
                SmsServer.Logwriter.Log("ERROR: Unexpected error while starting HTTP listener. " + exc.Message);
                return false;
            }
        }

        /// <summary>
        /// The field is cleared before Stop. After Stop, IsListening is false, so pending callbacks
        /// that still fire return without posting new receives.
        /// </summary>
        private void stopListener()
        {
            try
            {
                var listener = this._listener;

                if (listener == null)
                {
                    return;
                }

                this._listener = null;

                listener.Stop();
                // The prefix is read from the current configuration, which is assumed to be the
                // one used in startListener.
                listener.Prefixes.Remove(_config.WebServerPrefix);
                listener.Close();
            }
            catch (Exception exc)
            {
                SmsServer.Logwriter.Log("ERROR: Unexpected error while stopping HTTP listener. " + exc.Message);
            }
        }

        /// <summary>
        /// Serialises request handling: only one callback request is processed at a time, even
        /// though twenty receives are pending.
        /// </summary>
        object requestSync = new object();
        private void listenerCallback(IAsyncResult result)
        {
            try
            {
                var listener = (ozSupportedHttpListener)result.AsyncState;
                // A stopped listener ends the chain here, because no new receive is posted on this
                // path.
                if (!listener.IsListening)
                {
                    return;
                }

                lock (requestSync)
                {
                    ozSupportedHttpListenerContext context;
                    try
                    {
                        context = listener.EndGetContext(result);
                    }
                    finally
                    {
                        // The new receive is posted in finally, so the pending count is restored
                        // even when EndGetContext throws. It happens before processing, so new
                        // requests can be accepted while this one is handled, although their
                        // processing waits for the lock.
                        listener.BeginGetContext(listenerCallback, listener);
                    }
                    // An exception escaping here is caught by the outer handler and logged; the
                    // receive slot has already been replaced.
                    processHttpRequest(context);
                }
            }
            catch (Exception exc)
            {
                SmsServer.Logwriter.Log("ERROR: Unexpected error while serving HTTP request. " + exc.Message);
            }
        }

        private void bindCertToPort(string listenerPrefix)
        {
            try
            {
                var httpUri = new Uri(listenerPrefix.Replace("+", "www.domain.com"));

                int port = httpUri.Port;
                bindCertToPort(port);
            }
            catch (Exception exc)
            {
                SmsServer.Logwriter.Log("ERROR: Unexpected error while binding certificate to port. " + exc.Message);
            }
        }

        /// <summary>
        /// Loads or creates the certificate and binds it to every local address on the given port.
        /// It returns false, with a log entry, when no certificate is available or the binding
        /// fails.
        /// </summary>
        private bool bindCertToPort(int port)
        {
            var cert = loadOrCreateCert();

            if (cert == null)
            {
                SmsServer.Logwriter.Log("ERROR: Could not start the HTTPS service with an empty certificate. Please set up a valid HTTPS certificate to enable HTTPS.");
                return false;
            }

            var endPoint = new IPEndPoint(IPAddress.Any, port);

            //manages to bind the same self signed cert with the same name to the same port
            cert.SaveToRootStoreIfNotStored();
            cert.SaveToMyStoreIfNotStored();
            // The "IfNotBound" form lets repeated connects reuse an existing binding on the port.
            // typeof(Main) is passed along as part of the binding.
            bool boundSuccessfully = cert.BindToEndPointIfNotBound(endPoint, typeof(Main));

            if (!boundSuccessfully)
            {
                SmsServer.Logwriter.Log("ERROR: Could not bind certificate to HTTP port.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads the certificate from the path specified in a global configuration parameter or
        /// if it is empty then loads the default certificate from the instance directory. If the certificate does not exist, then it will be created.
        /// </summary>
        /// <returns></returns>
        private OzCertificate loadOrCreateCert()
        {
            // Path resolution example: an empty setting gives
            // InstanceDir\Certificates\ozeking.web.server.pfx, and "certs\web.pfx" gives
            // InstanceDir\certs\web.pfx. A rooted path is used unchanged.
            string certPath = _config.WebServerCertificatePath;
            if (string.IsNullOrEmpty(certPath))
            {
                certPath = Path.Combine(SmsServer.InstanceDir, "Certificates", "ozeking.web.server.pfx");
            }

            // If the certificate path points to a relative path, we assume that it is in the instance folder.
            if (!Path.IsPathRooted(certPath))
            {
                certPath = Path.Combine(SmsServer.InstanceDir, certPath);
            }

            string certPassword = _config.WebServerCertificatePassword;
            // With no configured password, ZaltaVel.PasswordFromHardwareID is used. The same value
            // is set as PfxPassword in createSimpleCert.
            if (string.IsNullOrEmpty(certPassword))
            {
                certPassword = ZaltaVel.PasswordFromHardwareID;
            }

            try
            {
                // ZenbeNex.CreateDirIfNe is called with the certificate's folder before the file
                // is loaded. The CA description is built on every call and handed to
                // OzCertIO.LoadOrCreate together with the path and password. Any failure is logged
                // and yields null.
                ZenbeNex.CreateDirIfNe(Path.GetDirectoryName(certPath));
                var certCA = createSimpleCert();
                var cert = OzCertIO.LoadOrCreate(certPath, certPassword, certCA);
                SmsServer.Logwriter.Log("INFO: Certificate loaded: " + certPath);
                return cert;
            }
            catch (Exception exc)
            {
                SmsServer.Logwriter.Log("ERROR: Could not load certificate: " + certPath + ". " + exc.Message);
                return null;
            }
        }

        /// <summary>
        /// Describes the certificate given to OzCertIO.LoadOrCreate: usage flags, subject fields,
        /// PFX password and file name. None of these values are read from the configuration.
        /// </summary>
        private OzCertificateCA createSimpleCert()
        {
            var cert = new OzCertificateCA();

            // usage flags to passes Chrome and Firefox certificate validation.
            cert.UsageFlags.DigitalSignature = true;
            cert.UsageFlags.KeyEncipherment = true;
            cert.UsageFlags.DataEncipherment = true;
            cert.UsageFlags.KeyCertSign = true;

            cert.Name = "Sample Software - " + Labeling.ProductName;
            cert.CN = "ozeking.web.server"; // Changes to this common name may change the certificate name in the certificate manager, but it should bind the same.
            cert.C = "HU";
            cert.O = "Sample Software Ltd";
            cert.OU = "www.sample-software.example";
            cert.E = "info@sample-software.example";
            cert.L = "Sample City";
            cert.S = "Sample County";
            cert.PfxPassword = ZaltaVel.PasswordFromHardwareID;
            cert.FileName = "Web_Localhost.pfx";

            return cert;
        }

        private void processHttpRequest(ozSupportedHttpListenerContext context)
        {
            try
            {
                // Routing ignores case because the endpoint constants are lowercase. Any other
                // name, including the empty name returned for a missing last segment, gets a bare
                // 404.
                switch (getEndpointName(context).ToLower())
                {
                    case ENDPOINT_RECEIVE_SMS:
                        processHttpRequestReceiveSms(context);
                        break;
                    case ENDPOINT_RECEIVE_DELIVERY_REPORT:
                        processHttpRequestReceiveDeliveryReport(context);
                        break;
                    default:
                        context.Response.StatusCode = 404; // Not Found
                        context.Response.Close();
                        break;
                }
            }
            catch (Exception exc)
            {
                SmsServer.Logwriter.Log("ERROR: Unexpected error while serving HTTP request. " + exc.Message);
                // The catch answers 500 only for exceptions that escape the endpoint handlers
                // themselves.
                context.Response.StatusCode = 500; // Internal Server Error
                context.Response.Close();
            }
        }

        /// <summary>
        /// When communication logging is on, the body is read only to be logged; the handlers read
        /// their data from the query string. The response is written before it is logged.
        /// </summary>
        private void processHttpRequestReceiveSms(ozSupportedHttpListenerContext context)
        {
            if (SmsServer.CanLogComm)
            {
                string postData = readPostData(context);
                SmsServer.Logwriter.LogHttpRequest(context, new StringBuilder(), postData);
            }

            string remoteIpAddress = context.Request.RemoteEndPoint.Address.ToString();
            var queryStringNvc = context.Request.QueryString;
            // The query string becomes a dictionary. For repeated keys, the NameValueCollection
            // indexer returns their values joined with commas, so "a=1&a=2" arrives as "1,2".
            var queryString = queryStringNvc.AllKeys.ToDictionary(k => k, k => queryStringNvc[k]);

            string response = processRequestReceiveSms(remoteIpAddress, queryString, out int statusCode);

            writeResponse(context, statusCode, response);

            if (SmsServer.CanLogComm)
            {
                SmsServer.Logwriter.LogHttpResponse(context, new StringBuilder(), response);
            }
        }

        /// <summary>
        /// Mirrors processHttpRequestReceiveSms and differs only in the endpoint handler it calls.
        /// </summary>
        private void processHttpRequestReceiveDeliveryReport(ozSupportedHttpListenerContext context)
        {
            if (SmsServer.CanLogComm)
            {
                string postData = readPostData(context);
                SmsServer.Logwriter.LogHttpRequest(context, new StringBuilder(), postData);
            }

            string remoteIpAddress = context.Request.RemoteEndPoint.Address.ToString();
            var queryStringNvc = context.Request.QueryString;
            var queryString = queryStringNvc.AllKeys.ToDictionary(k => k, k => queryStringNvc[k]);

            string response = processRequestReceiveDeliveryReport(remoteIpAddress, queryString, out int statusCode);

            writeResponse(context, statusCode, response);

            if (SmsServer.CanLogComm)
            {
                SmsServer.Logwriter.LogHttpResponse(context, new StringBuilder(), response);
            }
        }

        /// <summary>
        /// Returns the text after the last "/" of the URL path. For example, "/orion/receivesms"
        /// gives "receivesms", while "/orion/" gives "" because the path ends with the separator.
        /// </summary>
        private string getEndpointName(ozSupportedHttpListenerContext context)
        {
            var url = context.Request.Url.AbsolutePath;
            var lastSeparatorIndex = url.LastIndexOf('/');
            if (lastSeparatorIndex < 0)
            {
                return "";
            }
            if (lastSeparatorIndex + 1 == url.Length)
            {
                return "";
            }
            var endpoint = url.Substring(lastSeparatorIndex + 1);

            return endpoint;
        }

        /// <summary>
        /// Always sends UTF-8 plain text. An empty response string yields an empty body with only
        /// the status code set, and closing the response completes the exchange.
        /// </summary>
        private void writeResponse(ozSupportedHttpListenerContext context, int statusCode, string response)
        {
            var responseBytes = Encoding.UTF8.GetBytes(response);
            context.Response.StatusCode = statusCode;
            context.Response.ContentEncoding = Encoding.UTF8;
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.OutputStream.Write(responseBytes, 0, responseBytes.Length);
            context.Response.Close();
        }

        private string readPostData(ozSupportedHttpListenerContext context)
        {
            // Returns "" when there is no readable body. Disposing the reader also disposes the
            // request input stream, so the body can be read only once.
            if (context.Request.InputStream == Stream.Null)
            {
                return "";
            }
            if (!context.Request.InputStream.CanRead)
            {
                return "";
            }

            using (var sw = new StreamReader(context.Request.InputStream))
            {
                return sw.ReadToEnd();
            }
        }
        #endregion HTTP server

        #region Connection system overridden methods
        public override Form OnGetConfigformControl()
        {
            // The form is created on the first call and the same instance is returned afterwards.
            return this._configForm ?? (this._configForm = new OzDrvOrionTelekom_ConfigForm());
        }

        public override string OnGetConfigFormControlName()
        {
            // The returned name is passed to the host unchanged and does not have to match the
            // form's type name.
            return "ozDriverOrionTelekom.ozDriverOrionTelekom_ConfigForm";
        }

        /// <summary>
        /// After the settings are applied, the delivery-report flag is mirrored to the host, so
        /// both sides agree on whether reports are expected.
        /// </summary>
        public override void OnConfigure(CyneTra.ozHashtable settings, StringBuilder error)
        {
            this._config.Configure(settings, error);
            SmsServer.DeliveryReportRequest = this._config.EnableReceivingDeliveryReports;
        }
        #endregion Connection system overridden methods

        #region Sending overridden methods
        /// <summary>
        /// Holds SMS whose outcome is still open, keyed by delivery-task ID. The dictionary is used
        /// as its own lock, since OnSubmit and the protocol events may run on different threads.
        /// </summary>
        private Dictionary<string, OzConnectionSMS> _smsByTaskId = new Dictionary<string, OzConnectionSMS>();

        /// <summary>
        /// Returns 0 when sent, 1 when rejected (error codes 1 to 3), and 2 for any other result.
        /// In the last case the SMS stays in the map until a protocol submit event settles it.
        /// </summary>
        public override int OnSubmit(OzConnectionSMS sms, ref int errorCode, ref string errorMessage)
        {
            var protocol = this._protocol;
            if (protocol == null)
            {
                errorCode = 1;
                errorMessage = "Protocol is not initialized.";
                return 1;
            }

            var task = this.createTaskFromConnectionSms(sms);

            // The SMS is registered before SendData, so a success or failure event raised during
            // the send can already find it.
            if (!this.addOutgoingSms(task.ID, sms))
            {
                errorCode = 2;
                errorMessage = "SMS is already in the outgoing queue.";
                return 1;
            }

            string taskId;
            var submitResult = protocol.SendData(task, out taskId);

            // On an immediate error, the out string from SendData is what gets reported as the
            // error message.
            if (submitResult == OzProcResult.Error)
            {
                this.removeOutgoingSms(task.ID, out _);

                errorCode = 3;
                errorMessage = taskId;
                return 1;
            }
            else if (submitResult == OzProcResult.OK)
            {
                // Removing the entry here means that a later submit event for the same task finds
                // nothing and is ignored, so the host sees only one outcome.
                this.removeOutgoingSms(task.ID, out _);

                sms.CallbackId = taskId;
                return 0;
            }
            else
            {
                return 2;
            }
        }

        /// <summary>
        /// Acts only on tasks still in the map, so events for unknown or already settled tasks are
        /// dropped. The transfer reference becomes the CallbackId, which incoming delivery reports
        /// can refer to.
        /// </summary>
        private void protocol_OnSubmitSuccessful(object sender, OzPDUTransferEventArgs e)
        {
            var task = e.PDU as OzMessageDeliveryTask;
            if (task == null)
            {
                return;
            }

            OzConnectionSMS sms;
            if (!removeOutgoingSms(task.ID, out sms))
            {
                return;
            }

            sms.CallbackId = e.TransferReferenceID;

            SmsServer.OnSubmitAccepted(sms);
        }

        /// <summary>
        /// Same lookup as the success handler. The rejection carries error code 4 with the
        /// protocol's transfer message as text.
        /// </summary>
        private void protocol_OnSubmitFailed(object sender, OzPDUTransferEventArgs e)
        {
            var task = e.PDU as OzMessageDeliveryTask;
            if (task == null)
            {
                return;
            }

            OzConnectionSMS sms;
            if (!removeOutgoingSms(task.ID, out sms))
            {
                return;
            }

            sms.ErrorCode = 4;
            sms.ErrorMessage = e.TransferMessage;

            SmsServer.OnSubmitRejected(sms);
        }

        /// <summary>
        /// Only sender, receiver and text are copied to the outgoing message; the SMS's other
        /// fields are not passed to the protocol. The task's ID is the key used in _smsByTaskId.
        /// </summary>
        private OzMessageDeliveryTask createTaskFromConnectionSms(OzConnectionSMS sms)
        {
            var msg = new OzMessage
            {
                FromAddress = sms.Sender,
                ToAddress = sms.Receiver,
                Text = sms.MessageData,
            };

            var task = new OzMessageDeliveryTask(msg);

            return task;
        }

        /// <summary>
        /// Returns false when the task ID is already present, leaving the existing entry untouched.
        /// </summary>
        private bool addOutgoingSms(string taskId, OzConnectionSMS sms)
        {
            lock (this._smsByTaskId)
            {
                if (this._smsByTaskId.ContainsKey(taskId))
                {
                    return false;
                }

                this._smsByTaskId.Add(taskId, sms);
                return true;
            }
        }

        /// <summary>
        /// Looks up and removes the entry under the same lock, so the SMS is handed out once; sms
        /// is null when the ID is not found.
        /// </summary>
        private bool removeOutgoingSms(string taskId, out OzConnectionSMS sms)
        {
            lock (this._smsByTaskId)
            {
                if (!this._smsByTaskId.TryGetValue(taskId, out sms))
                {
                    return false;
                }

                this._smsByTaskId.Remove(taskId);
                return true;
            }
        }
        #endregion Sending overridden methods
    }
}
