/*
 * Sends SMS text messages through Tropo by creating one Tropo session per message, and receives
 * messages through a built-in HTTP listener. The calls must come in order: OnInit builds the error
 * reporter and settings holder, OnConfigure fills the settings, and OnConnect checks them, starts
 * the listener and creates the Tropo client. Only then can OnSubmit work. Incoming requests pass
 * from RequestReceivedCallback to ProcessRequest, which turns the body into an OzConnectionSMS for
 * SmsServer. OnDisconnect stops the listener and nulls the field that the callback checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using ozConnectionAPI;
using ozDrvTropo.Tropo;
using ozSupportedHttp;
using CyneTra;

namespace ozDrvTropo
{
    class Main : OzConnectionEventsImpl
    {
        /// <summary>
        /// Created on the first request for the config form and reused for every later request.
        /// </summary>
        private ozDriverTropoConfigForm _configForm;
        private OzError _error;
        /// <summary>
        /// _error and _config stay null unless OnInit ran while SmsServer was set; OnConfigure
        /// dereferences _config, and OnSubmit uses both.
        /// </summary>
        private TropoConfig _config;
        private ozSupportedHttpListener _httpListener;
        /// <summary>
        /// Assigned only by a successful OnConnect, after the listener is running.
        /// </summary>
        private Tropo.Tropo _tropo;

        public override Form OnGetConfigformControl()
        {
            return _configForm ?? (_configForm = new ozDriverTropoConfigForm());
        }
        public override string OnGetConfigFormControlName()
        {
            return "OzDrvTropo.ozDriverTropoConfigForm";
        }
        public override void OnInit()
        {
            Description.ServiceProviderConnectionName = @"Tropo Connection";
            Description.ServiceProviderConnectionDescription = @"The Tropo connection allows you to send and receive SMS messages through Tropo services." +
                                                               @"The messages are submitted over the Internet. It can receive incoming messages through the built-in webserver.";
            Description.ServiceProviderProtocol = @"Tropo";
            Description.ServiceProviderConnectionIcon80X56 = @"httpclient.gif";
            Description.Page = @"IP SMS connections, service provider specific (SMS)";
            Description.LicenceName = @"TRO";
            Description.Order = 29;

            if (SmsServer != null)
            {
                _error = new OzError(SmsServer.Logwriter);
                _config = new TropoConfig(SmsServer.Logwriter);
            }
        }
        public override void OnConfigure(ozHashtable settings, StringBuilder error)
        {
            _config.Configure(settings, error);
            base.OnConfigure(settings, error);
        }
        /// <summary>
        /// Returns 1 only when the URL, token and sender number are all nonempty and the listener
        /// started; a missing setting or a listener failure returns 0 and leaves _tropo unset.
        /// </summary>
        public override int OnConnect()
        {
            if (_config == null || string.IsNullOrEmpty(_config.WebServerUrl) || string.IsNullOrEmpty(_config.MessagingToken) || string.IsNullOrEmpty(_config.SendFromNumber))
            {
                _error.Report(OzError.ERROR_MISSINGPARAMS);
                return 0;
            }

            if (!WebServerStart())
                return 0;

            _tropo = new Tropo.Tropo();
            return 1;
        }
        public override void OnDisconnect()
        {
            WebServerStop();
            base.OnDisconnect();
        }
        /// <summary>
        /// Returns 0 only when Tropo's XML answer has a success element reading true in any letter
        /// case. A non-text type, a missing success element or any other value returns 1, and an
        /// exception anywhere in the send returns 3 after its message is reported.
        /// </summary>
        public override int OnSubmit(OzConnectionSMS sms, ref int errorCode, ref string errorMessage)
        {
            try
            {
                // The comparison is exact and case-sensitive, so only SMS:TEXT reaches Tropo.
                if (sms.MessageType != "SMS:TEXT")
                {
                    _error.Report(OzError.ERROR_INVALIDMESSAGETYPE, "MSG", sms.MessageType);
                    return 1;
                }

                var message = new TrOutboundMessage(_config.SendFromNumber, sms.Receiver, sms.MessageData);
                var res = TropoCreateSessionExtensions.CreateSession(_tropo, _config.MessagingToken, message.Parameters);
                var doc = new XmlDocument();
                // The session result is parsed as XML, so an answer that is not XML throws here
                // and ends in the catch with code 3.
                doc.Load(res);
                    
                if (SmsServer.CanLogComm)
                    SmsServer.Logwriter.Log("->", doc.InnerXml);
                // The path is relative to the document, so it matches only a success element
                // directly under a root element named session.
                var nodeSuccess = doc.SelectSingleNode("session/success");
                if (nodeSuccess != null)
                {
                    var successValue = nodeSuccess.InnerText;
                    // For example True or TRUE count as success, while false or 1 fall through to
                    // the negative-response report.
                    if (successValue.ToLower() == "true")
                    {
                        _error.Report(OzError.INFO_MESSAGESENT, "MSG", successValue);
                        return 0;
                    }
                    _error.Report(OzError.ERROR_UNKNOWNORNEGATIVERESP, "MSG", successValue);
                    return 1;
                }
                else
                {
                    _error.Report(OzError.ERROR_UNKNOWNORNEGATIVERESP, "MSG", "N/A");
                    return 1;
                }
            }
            catch (Exception e)
            {
                _error.Report(OzError.ERROR_ERRORWHILESENDING, "MSG", e.Message);
                return 3;
            }
        }

        /// <summary>
        /// Builds a fresh listener on each call and registers the configured URL as its only
        /// prefix; any exception from adding the prefix or starting is reported as a start failure
        /// and returns false.
        /// </summary>
        private bool WebServerStart()
        {
            try
            {
                _httpListener = new ozSupportedHttpListener();
                _httpListener.Prefixes.Add(_config.WebServerUrl);
                _httpListener.Start();

                if (_httpListener.IsListening)
                {
                    // Twenty receives are posted up front so up to twenty requests can be accepted
                    // at once; each callback posts one replacement, which keeps the count steady.
                    for (var i = 0; i < 20; i++)
                        _httpListener.BeginGetContext(RequestReceivedCallback, null);

                    _error.Report(OzError.INFO_HTTPSERVERSTARTED, "MSG", _config.WebServerUrl);
                    return true;
                }
                else
                {
                    _error.Report(OzError.ERROR_HTTPSERVERSTARTFAILED, "MSG", "The webserver is not listening");
                    return false;
                }
            }
            catch (Exception e)
            {
                _error.Report(OzError.ERROR_HTTPSERVERSTARTFAILED, "MSG", e.Message);
                return false;
            }
        }
        private void RequestReceivedCallback(IAsyncResult ar)
        {
            // WebServerStop sets the field to null, so callbacks that complete after a disconnect
            // return without touching the listener.
            if (_httpListener == null)
                return;

            try
            {
                // Take a context from end
                ozSupportedHttpListenerContext context;
                // The finally re-posts a receive even when EndGetContext throws, so a failed
                // request does not reduce the pending receives; the exception still reaches the
                // outer catch.
                try
                {
                    context = _httpListener.EndGetContext(ar);
                }
                finally
                {
                    // Continue asynchronous listening
                    if (_httpListener.IsListening)
                        _httpListener.BeginGetContext(RequestReceivedCallback, null);
                }

                // Get request and response
                var request = context.Request;
                var response = context.Response;

                // Data received call Event
                ProcessRequest(request);
                // Send an empty HTTP response back to the HTTP client
                const string responseString = @"{}";
                // The reply body is always the two UTF-8 bytes of {}, so ContentLength64 is 2. It
                // is sent even when ProcessRequest failed, because ProcessRequest reports its own
                // errors and does not throw.
                var buffer = Encoding.UTF8.GetBytes(responseString);
                response.ContentLength64 = buffer.Length;
                var output = response.OutputStream;
                output.Write(buffer, 0, buffer.Length);
                output.Close();
            }
            catch (Exception e)
            {
                _error.Report(OzError.ERROR_ERRORWHILERECEIVING, "MSG", e.Message);
            }
        }
        /// <summary>
        /// Reads the body through TropoUtilities.parseJSON and logs it under the &lt;- marker when
        /// communication logging is on. It then maps the Session's from id, to id and initial text
        /// onto a new OzConnectionSMS.
        /// </summary>
        private void ProcessRequest(ozSupportedHttpListenerRequest request)
        {
            using (var sr = new StreamReader(request.InputStream))
            {
                try
                {
                    var inputString = TropoUtilities.parseJSON(sr);
                    if (SmsServer.CanLogComm)
                        SmsServer.Logwriter.Log("<-", inputString);
                    var session = new Session(inputString);

                    var sms = new OzConnectionSMS();
                    // Quotes are stripped from the sender id only; the receiver id is copied
                    // unchanged.
                    sms.Sender = TropoUtilities.removeQuotes(session.From.Id);
                    sms.Receiver = session.To.Id;
                    sms.MessageData = session.InitialText;

                    _error.Report(OzError.INFO_MESSAGERECEIVED, "MSG", $"From: {sms.Sender}; To: {sms.Receiver}; Data: {sms.MessageData}");

                    // An exception from parsing, mapping or this hand-off is reported as a receive
                    // error and is not rethrown.
                    SmsServer.MessageReceived(sms);
                }
                catch (Exception e)
                {
                    _error.Report(OzError.ERROR_ERRORWHILERECEIVING, "MSG", e.Message);
                }
            }
        }
        /// <summary>
        /// Stops the listener if it is listening, removes the prefix, closes it and clears the
        /// field. A null listener is skipped, and errors are reported, not thrown.
        /// </summary>
        private void WebServerStop()
        {
            try
            {
                if (_httpListener != null)
                {
                    if (_httpListener.IsListening)
                        _httpListener.Stop();

                    _httpListener.Prefixes.Remove(_config.WebServerUrl);
                    _httpListener.Close();
                    _httpListener = null;
                }
            }
            catch (Exception e)
            {
                _error.Report(OzError.ERROR_HTTPSERVERSTOPFAILED, "MSG", e.Message);
            }
        }
    }
}
