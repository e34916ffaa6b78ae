/*
 * Connects the SMS server to a provider's HTTP and XML interface for sending and receiving SMS.
 * OnInit makes a random session suffix, and OnConfigure appends it to the three configured URLs.
 * OnConnect loads the client certificate and starts two threads: an OzAggregated sender thread and
 * a polling receiver thread. OnSubmit turns each outgoing message into signed XML and either posts
 * it at once through SendRequest or queues it on the aggregation thread. The receiver thread
 * fetches the sender URL and passes each non-empty body to ProcessReceivedXml. That method checks
 * each request's hash and from-id and hands messages and reports to SmsServer, and then the
 * confirm URL is called. OnDisconnect stops both threads and waits for the receiver to end.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Xml;
using ozConnectionAPI;
using System.Collections;
using CyneTra;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.IO;

namespace ozDrvO2M2M
{
    /// <summary>
    /// Provides the O2M2M non-smpp integration to the service provider O2 in the Checz Republic of Central Europe.
    /// </summary>
    public class Main : OzConnectionEventsImpl
    {
        /// <summary>
        /// OnConfigure overwrites all three URLs with the configured value followed by _sessionId.
        /// The configured values already carry a "?client=" query, so the suffix adds a second
        /// "&amp;session=" parameter.
        /// </summary>
        private string _urlSender = @"http://127.0.0.1/sender";
        public string UrlReceiver = @"http://127.0.0.1/receiver";
        private string _urlConfirm = @"http://127.0.0.1/confirm";
        /// <summary>
        /// Volatile because OnConfigure writes these fields while other threads read them: the
        /// receiver thread (through ProcessReceivedXml) and the OzAggregated thread, which signs
        /// each batch with them in SendNow.
        /// </summary>
        public volatile string PartnerName = "CLIENT_ID";
        public volatile string PartnerPass = "PARTNER_PASSWORD";
        private string _authMethod = "Hash";
        /// <summary>
        /// Set once in OnInit. OnConfigure must run after OnInit; otherwise the URLs are built
        /// without the session parameter.
        /// </summary>
        private string _sessionId;
        private string _clientCertPass = "";
        private string _clientCert = "";

        /// <summary>
        /// Accept certificates with an invalid common name.
        /// </summary>
        public static bool HttpAcceptInvalidCertCn = true;
        /// <summary>
        /// Accept certificates from an untrusted authority.
        /// </summary>
        public static bool HttpAcceptInvalidCertCa = true;
        /// <summary>
        /// Accept certificates with an invalid date.
        /// </summary>
        public static bool HttpAcceptInvalidCertDate = true;

        /// <summary>
        /// Counts HTTP requests since OnConnect. SendRequest resets it to 0 once it passes 90, and
        /// uses that moment to close the kept-alive connection. The receiver loop adds one per poll
        /// and one more per non-empty poll.
        /// </summary>
        private int requestCounter;
        /// <summary>
        /// Maps each accepted incoming from-id to the time it was first processed. It is used to
        /// reject repeated requests and is pruned in ProcessReceivedXml.
        /// </summary>
        private readonly Dictionary<string, DateTime> incomingfromids = new Dictionary<string, DateTime>();
        /// <summary>
        /// Counts new from-ids seen since construction. It is never reset. Once it passes 5000,
        /// every further new id triggers a sweep of old entries.
        /// </summary>
        private int fromidcount = 0;
        /// <summary>
        /// This is the inverse of the CheckUniqueFromID setting: true means duplicate from-ids are
        /// not rejected.
        /// </summary>
        private bool dontdoUniquefromidchecking = false;
        /// <summary>
        /// Copied verbatim into the sms:reports element of each outgoing message. OnConfigure
        /// limits it to "final", "failures" or "none".
        /// </summary>
        private string reportlevel = "final";
        /// <summary>
        /// The client certificate that OnConnect loads from _clientCert. SendRequest attaches it to
        /// every request.
        /// </summary>
        System.Security.Cryptography.X509Certificates.X509Certificate cert = null;

        /// <summary>
        /// When true, OnSubmit builds only an XML fragment and queues it on sender instead of
        /// posting it directly.
        /// </summary>
        bool useAggregation = false;
        OzAggregated sender = null;
        /// <summary>
        /// Holds the receiver thread's current poll request, so Disconnected can abort it while it
        /// is blocked waiting for a response.
        /// </summary>
        HttpWebRequest downloadRequest = null;
        /// <summary>
        /// The receiver thread sets this when its loop ends. Disconnected waits on it, so shutdown
        /// does not return while a poll is still running.
        /// </summary>
        ManualResetEvent processingStopped;
        /// <summary>
        /// Read by the receiver loop on each pass. It is set by Disconnected, or by the loop itself
        /// after a failed poll.
        /// </summary>
        bool stopthread = false;
        Thread receiver = null;

        ///<summary>Form for GUI</summary>
        OzDrvO2M2MConfigForm configForm;

        /// <summary>
        /// Error reporting object.
        /// </summary>
        private OzError myError;

        /// <summary>
        /// Returns a reference for config form.
        /// </summary>
        /// <returns>Reference for config form</returns>
        public override Form OnGetConfigformControl()
        {
            // The form is created on first request and reused afterwards.
            if (configForm == null)
                configForm = new OzDrvO2M2MConfigForm();
            return configForm;
        }

        /// <summary>
        /// This method deliver the name of the form class that will use for show the setting controls of the connection.
        /// </summary>
        /// <returns>The type of the config form.</returns>
        public override string OnGetConfigFormControlName()
        {
            return @"ozDrvO2M2M.ozDrvO2M2M_ConfigForm";
        }

        /// <summary>
        /// Initializes the description of the protocol.
        /// </summary>
        public override void OnInit()
        {
            Description.ServiceProviderConnectionName = @"Czech Republic, O2 M2M Connection";
            Description.ServiceProviderConnectionDescription =
                "The O2 M2M connection allows you to send SMS messages through the proprietary " +
                "SMS interface of the service provider O2 in the Checz Republic. The connection " +
                "uses HTTP as the transport protocol and gives you the ability to send and receive " +
                "text and binary SMS messages.";
            Description.ServiceProviderProtocol = "O2M2M";
            Description.ServiceProviderConnectionIcon80X56 = @"o2.gif";
            Description.Page = @"IP SMS connections, service provider specific (SMS)";
            Description.Order = 40;
            Description.LicenceName = @"O2M";
            // Duplicate from-id checking starts enabled. OnConfigure may turn it off later.
            dontdoUniquefromidchecking = false;
            // myError is created only when an SmsServer is attached. Every error path below
            // reports through it.
            if (SmsServer != null)
            {
                myError = new OzError(SmsServer.Logwriter);
            }
            // A fresh random suffix is made per OnInit, so each initialised instance identifies
            // itself with its own session value in every URL.
            _sessionId = "&session=" + CyneTraStrings.RandomString();
        }

        /// <summary>
        /// The event handler for connecting.
        /// </summary>
        /// <returns>The status code</returns>
        public override int OnConnect()
        {
            try
            {
                // Starts the keep-alive counter over for the new connection.
                requestCounter = 0;

                // The certificate must be loaded before either thread starts, because every
                // SendRequest call adds cert to its request.
                cert = new X509Certificate2(_clientCert, _clientCertPass);

            }
            catch (Exception exp)
            {
                // The password is logged as "***"; only the file path and the exception text are
                // reported.
                myError.Report(4822, "FILENAME", _clientCert, "PASSWORD", "***", "MSG", exp.Message);
                // Returns 0 without starting any thread or calling base.OnConnect.
                return 0;
            }

            // The aggregation thread is started even when useAggregation is off. StartAndWait
            // returns once it is running.
            sender = new OzAggregated("Aggregated sender thread");
            sender.Owner = this;
            sender.StartAndWait();

            // Cleared before the receiver starts; otherwise a stop flag left from the previous
            // session would end the new loop at once.
            stopthread = false;
            // A fresh unsignalled event per connection. ExecuteReceiver sets it when its loop
            // exits.
            processingStopped = new ManualResetEvent(false);
            receiver = new Thread(ExecuteReceiver);
            receiver.Start();

            // These limits are set on the server only after both threads are running.
            SmsServer.SubmitTimeout = 30;
            SmsServer.WindowSize = 150;


            return base.OnConnect();
        }

        private void Disconnected()
        {
            // This comes first so the receiver loop does not start another poll after the abort
            // below.
            stopthread = true;

            if (downloadRequest != null)
            {
                try
                {
                    // Aborting makes a blocking GetResponse in SendRequest throw. SendRequest then
                    // returns false and the receiver loop ends. Exceptions from Abort itself are
                    // ignored.
                    downloadRequest.Abort();
                }
                catch (Exception)
                {
                }
            }

            if (sender != null)
            {
                // Stops the aggregation thread and waits for it to finish.
                sender.StopAndWait();
            }

            if (processingStopped != null)
            {
                // Blocks until ExecuteReceiver has left its loop. The null check covers a connect
                // that failed before the event was created.
                processingStopped.WaitOne();
            }

        }

        public override void OnDisconnect()
        {
            // Threads are stopped before the base disconnect runs.
            Disconnected();
            base.OnDisconnect();
        }

        public void ExecuteReceiver()
        {
            // This is a poll loop. Each pass either fetches and processes one batch of incoming
            // XML or sleeps for one second.
            while (!stopthread)
            {
                string errorMessage = "";
                int errorCode = 0;
                // While the server reports no connection, the thread only sleeps and checks
                // stopthread again.
                if (SmsServer.ConnectionStateConnnected())
                {

                    requestCounter++;
                    if (SmsServer.CanLogComm)
                    {
                        SmsServer.Logwriter.Log("Sender request #" + requestCounter.ToString());
                    }

                    // A new request object is made for each poll and kept in downloadRequest, so
                    // Disconnected can abort this exact request.
                    downloadRequest = (HttpWebRequest)HttpWebRequest.Create(_urlSender);
                    string response;
                    // A GET with no body. It returns false on an exception or on a non-200 status.
                    if (SendRequest(RequestMethod.Get, _urlSender, "", out response, ref errorCode, ref errorMessage, downloadRequest))
                    {

                        // An empty 200 body means nothing is waiting, so the thread sleeps for a
                        // second before polling again.
                        if (response != "")
                        {
                            // Counts the confirm request that follows, so the keep-alive reset in
                            // SendRequest sees both requests.
                            requestCounter++;
                            ProcessReceivedXml(response, out errorMessage);
                            // The confirm URL is called after every non-empty body, whatever
                            // ProcessReceivedXml reported. It uses a fresh request object that
                            // Disconnected cannot abort.
                            SendRequest(RequestMethod.Get, _urlConfirm, "", out response, ref errorCode, ref errorMessage);
                        }
                        else
                        {
                            if (!stopthread)
                                Thread.Sleep(1000);
                        }

                    }
                    else
                    {
                        // A failed poll ends the loop. SendRequest has already asked the server to
                        // reconnect, and the next OnConnect starts a new receiver thread.
                        stopthread = true;
                    }

                }
                else
                {
                    if (!stopthread)
                        Thread.Sleep(1000);
                }
            }

            // Signals Disconnected that the thread has finished.
            processingStopped.Set();
        }

        public override string OnGetNiceName()
        {
            return SmsServer.NiceName + @" of " + PartnerName;
        }

        /// <summary>
        /// Updates the configuration of the module.
        /// </summary>
        /// <param name="settings">Hashtable contains properties of the module.</param>
        /// <param name="error">String builder for error messages.</param>
        public override void OnConfigure(ozHashtable settings, StringBuilder error)
        {
            OzValueProperties op;
            op = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "URLSender", settings,
                "https://127.0.0.1:8444/premiumsms/32/sender?client=CLIENT_ID", error);
            // The session suffix is appended to each configured URL, for example
            // "...sender?client=X" becomes "...sender?client=X&session=<random>".
            _urlSender = op.GetStringParamValue + _sessionId;

            op = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "URLReceiver", settings,
                "https://127.0.0.1:8444/premiumsms/32/receiver?client=CLIENT_ID", error);
            UrlReceiver = op.GetStringParamValue + _sessionId;

            op = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "URLConfirm", settings,
                "https://127.0.0.1:8444/premiumsms/32/confirm?client=CLIENT_ID", error);
            _urlConfirm = op.GetStringParamValue + _sessionId;

            op = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "CertPath", settings,
                "C:\\cert\\PRSMS_01.p12", error);
            _clientCert = op.GetStringParamValue;

            op = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "PasswordCert", settings,
                "CERT_PASSWORD", error);
            _clientCertPass = op.GetStringParamValue;

            // The username also becomes the from-client attribute and the prefix of the string
            // signed for every outgoing request.
            op = OzValueValidator.CheckValue(SmsServer.Logwriter, "Username", settings, null, "",
                true, true, false, OzValueValidator.ValueCheckGeneral, false, error);
            PartnerName = op.GetStringParamValue;

            op = OzValueValidator.CheckValue(SmsServer.Logwriter, "PasswordUser", settings, null, "",
                true, true, false, OzValueValidator.ValueCheckGeneral, false, error);
            PartnerPass = op.GetStringParamValue;

            // "Hash" is the only method offered. The value is stored, but building and checking
            // requests always use the HMAC hash.
            ArrayList authMethods = new ArrayList { "Hash" };

            op = OzValueValidator.CheckValue(SmsServer.Logwriter, "Authmethod", settings, authMethods, "Hash",
                true, false, false, OzValueValidator.ValueCheckGeneral, false, error);
            _authMethod = op.GetStringParamValue;

            // These three settings replace static fields, so configuring any instance changes
            // certificate checking for every instance in the process.
            op = OzValueValidator.CheckValueOnOffOff(SmsServer.Logwriter, "AcceptInvalidCertCN", settings, error);
            HttpAcceptInvalidCertCn = op.GetBoolParamValue;

            op = OzValueValidator.CheckValueOnOffOff(SmsServer.Logwriter, "AcceptInvalidCertCA", settings, error);
            HttpAcceptInvalidCertCa = op.GetBoolParamValue;

            op = OzValueValidator.CheckValueOnOffOff(SmsServer.Logwriter, "AcceptInvalidCertDate", settings, error);
            HttpAcceptInvalidCertDate = op.GetBoolParamValue;

            op = OzValueValidator.CheckValueOnOffOff(SmsServer.Logwriter, "CheckUniqueFromID", settings, error);
            // The setting is stored inverted: CheckUniqueFromID on means
            // dontdoUniquefromidchecking is false.
            dontdoUniquefromidchecking = !op.GetBoolParamValue;

            op = OzValueValidator.CheckValueOnOffOff(SmsServer.Logwriter, "UseAggregation", settings, error);
            useAggregation = op.GetBoolParamValue;

            ArrayList reportLevels = new ArrayList { "final", "failures", "none" };

            op = OzValueValidator.CheckValue(SmsServer.Logwriter, "ReportLevel", settings, reportLevels, "final",
                true, false, false, OzValueValidator.ValueCheckGeneral, false, error);
            reportlevel = op.GetStringParamValue;

        }

        public enum RequestMethod
        {
            Get,
            Post
        };

        /// <summary>
        /// Convenience overload that creates a new request object for urlBase and sends through the
        /// main overload.
        /// </summary>
        public bool SendRequest(RequestMethod method, string urlBase, string postData, out string response, ref int errorCode, ref string errorMessage)
        {
            HttpWebRequest requestObject = (HttpWebRequest)HttpWebRequest.Create(urlBase);
            return SendRequest(method, urlBase, postData, out response, ref errorCode, ref errorMessage, requestObject);
        }

        /// <summary>
        /// Sends one HTTP request with the client certificate and returns the body. It returns true
        /// only for status 200. On any exception it fills errorCode and errorMessage, reports the
        /// error and asks the server to reconnect. response is always assigned, and is "" on
        /// failure.
        /// </summary>
        public bool SendRequest(RequestMethod method, string urlBase, string postData, out string response, ref int errorCode, ref string errorMessage, HttpWebRequest requestObject)
        {
            try
            {
                HttpWebRequest myHttpWebRequest = requestObject;

                myHttpWebRequest.Method = (method == RequestMethod.Post) ? "POST" : "GET";
                myHttpWebRequest.ContentType = "text/xml";
                myHttpWebRequest.UserAgent = "Ozeki NG SMS Gateway (www.daltevia.com)";

                // About every 91st request goes out with KeepAlive off, which closes the pooled
                // connection after that exchange. The counter then starts again from 0.
                if (requestCounter > 90)
                {
                    requestCounter = 0;
                    myHttpWebRequest.KeepAlive = false;
                }
                else
                {
                    myHttpWebRequest.KeepAlive = true;
                }
                // With Expect100Continue off, a POST sends its body at once instead of first
                // waiting for a 100 Continue reply.
                myHttpWebRequest.ServicePoint.Expect100Continue = false;
                myHttpWebRequest.ServicePoint.ConnectionLimit = 50;

                myHttpWebRequest.ClientCertificates.Add(cert);
                // The callback is set per request, so the static acceptance flags are read at each
                // handshake.
                myHttpWebRequest.ServerCertificateValidationCallback = ValidateServerCertificate;
                byte[] data = new byte[0];

                if (method == RequestMethod.Post)
                {
                    // Only POST carries a body. For GET, data stays empty, so the log below shows
                    // headers only.
                    data = Encoding.UTF8.GetBytes(postData);
                    myHttpWebRequest.ContentLength = data.Length;

                    using (Stream stream = myHttpWebRequest.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                }

                if (SmsServer.CanLogComm)
                {
                    string headerAndContent = myHttpWebRequest.Method + @" " + myHttpWebRequest.RequestUri +
                        @" HTTP/" + myHttpWebRequest.ProtocolVersion + CyneTraStrings.Eol;
                    headerAndContent += myHttpWebRequest.Headers.ToString();
                    // The body was encoded as UTF-8 but is decoded here as ASCII, so any non-ASCII
                    // character appears as '?' in the log only.
                    headerAndContent += Encoding.ASCII.GetString(data);
                    SmsServer.Logwriter.Log("<-", headerAndContent);
                }

                // GetResponse throws a WebException for 4xx and 5xx status codes, so those reach
                // the catch block rather than the status check below.
                HttpWebResponse myHttpWebResponse = (HttpWebResponse)myHttpWebRequest.GetResponse();
                StreamReader sr = new StreamReader(myHttpWebResponse.GetResponseStream());
                response = sr.ReadToEnd();
                sr.Close();

                if (SmsServer.CanLogComm)
                {
                    string headerAndContent = "HTTP " + ((int)myHttpWebResponse.StatusCode) +
                        @" " + myHttpWebResponse.StatusDescription + CyneTraStrings.Eol;
                    headerAndContent += myHttpWebResponse.Headers.ToString();
                    headerAndContent += response;
                    SmsServer.Logwriter.Log("->", headerAndContent);
                }

                // Codes other than 200 that do not throw, such as 204, are treated as failure, and
                // their body is discarded.
                if (myHttpWebResponse.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
                else
                {
                    response = "";
                    return false;
                }

            }
            catch (Exception exp)
            {
                errorCode = 4821;
                errorMessage = exp.Message;
                myError.Report(4823, "URL", urlBase, "MSG", exp.Message);
                response = "";
                // Every transport failure, including an abort from Disconnected, asks the server
                // to break and re-establish the connection.
                SmsServer.ConnectionBrokenRequestReconnect();
                return false;
            }
        }

        /// <summary>
        /// Decides whether to accept a server certificate. It refuses when none is sent, and
        /// otherwise lets each class of error pass only if its static flag is on. Example: an
        /// expired self-signed certificate reports chain errors with an untrusted-root status and a
        /// NotTimeValid status. It is accepted only if both HttpAcceptInvalidCertDate and
        /// HttpAcceptInvalidCertCa are true.
        /// </summary>
        private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;
            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) != 0)
                return false;
            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0 && !HttpAcceptInvalidCertCn)
                return false;
            // Each chain status is split into a time part and everything else. The time part is
            // governed by the date flag and the rest by the CA flag.
            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != 0)
            {
                // With no chain to inspect, only the CA flag decides.
                if (chain == null)
                    return HttpAcceptInvalidCertCa;
                const X509ChainStatusFlags timeFlags = X509ChainStatusFlags.NotTimeValid | X509ChainStatusFlags.NotTimeNested;
                foreach (X509ChainStatus status in chain.ChainStatus)
                {
                    if ((status.Status & timeFlags) != 0 && !HttpAcceptInvalidCertDate)
                        return false;
                    // Masking out the time flags means a status that is purely NotTimeValid is
                    // judged by the date flag alone.
                    if ((status.Status & ~timeFlags) != X509ChainStatusFlags.NoError && !HttpAcceptInvalidCertCa)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the authentication value for both directions: HMAC-SHA1 keyed with the ASCII
        /// bytes of the password, over the ASCII bytes of stringtosign, encoded as Base64. The
        /// 20-byte digest always becomes a 28-character Base64 string ending in '='. Non-ASCII
        /// characters in either input become '?' before hashing.
        /// </summary>
        public string MakePasswordHash(string signpassword, string stringtosign)
        {
            HMACSHA1 myHMAC = new HMACSHA1(Encoding.ASCII.GetBytes(signpassword));
            string hash = Convert.ToBase64String(myHMAC.ComputeHash(Encoding.ASCII.GetBytes(stringtosign)));
            return hash;
        }

        public override int OnSubmit(OzConnectionSMS env, ref int errorCode, ref string errorMessage)
        {

            StringBuilder messageSource = new StringBuilder();
            // The from-id is the message id plus the hex of its UDH. Concatenated segments that
            // share a MessageId therefore still get distinct from-ids, because their UDH bytes
            // differ.
            env.CallbackId = env.MessageId + "_" + CyneTraStrings.ToHexString(env.Udh);

            // The signed string is "<username>:<from-id>", the same form ProcessReceivedXml
            // rebuilds from incoming requests.
            string signedstring = PartnerName + ":" + env.CallbackId;
            string authentication = MakePasswordHash(PartnerPass, signedstring);

            // In aggregation mode the XML declaration and the m2m namespace declaration are left
            // out. OzAggregated.SendNow wraps the fragment in an envelope that declares them once.
            if (!useAggregation)
            {
                messageSource.Append(
                        "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n"
                );
            }

            messageSource.Append(
                    "<m2m:request "
            );

            if (!useAggregation)
            {
                messageSource.Append(
                        "xmlns:m2m=\"http://www2.eurotel.cz/public/m2m-framework-3.2/\" "
                 );
            }

            messageSource.Append(
                    "from-client=\"");
            messageSource.Append(CyneTraXml.XmlEncode(PartnerName));
            messageSource.Append("\" from-id=\"");
            messageSource.Append(env.CallbackId);
            messageSource.Append("\" timestamp=\"");
            // The timestamp is local time with no zone offset.
            messageSource.Append(DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss"));
            messageSource.Append("\">\r\n<m2m:auth type=\"hash\">");
            messageSource.Append(authentication);
            messageSource.Append("</m2m:auth>\r\n");

            messageSource.Append(
                    "<sms:action xmlns:sms=\"http://www2.eurotel.cz/public/sms-3.0/\">"
            );

            messageSource.Append(
                    "\r\n" +
                    "   <sms:message>\r\n" +
                    "      <sms:originator>"
            );
            // The originator element is picked by the first character. "12345" becomes
            // application-number, "+420123" becomes phone-number, and "INFO" becomes alphanumeric.
            // The patterns are not anchored at the end, so "1ABC" still counts as an application
            // number and "+X" as a phone number.
            if (Regex.Match(env.Sender, "^[0-9][0-9]*").Success)
            {
                messageSource.Append(
                        "\r\n" +
                        "        <sms:application-number>"
                );
                messageSource.Append(CyneTraXml.XmlEncode(env.Sender));
                messageSource.Append(
                        "</sms:application-number>"
                );
            }
            else if (Regex.Match(env.Sender, "^[+][0-9]*").Success)
            {
                messageSource.Append(
                        "\r\n" +
                        "        <sms:phone-number>"
                );
                messageSource.Append(CyneTraXml.XmlEncode(env.Sender));
                messageSource.Append(
                        "</sms:phone-number>"
                );
            }
            else
            {
                messageSource.Append(
                        "\r\n" +
                        "        <sms:alphanumeric>"
                );
                messageSource.Append(CyneTraXml.XmlEncode(env.Sender));
                messageSource.Append(
                        "</sms:alphanumeric>"
                );
            }
            messageSource.Append(
                    "\r\n" +
                    "      </sms:originator>\r\n" +
                    "      <sms:recipient>\r\n" +
                    "        <sms:phone-number>"
            );
            // The recipient is always sent as a phone-number.
            messageSource.Append(CyneTraXml.XmlEncode(env.Receiver));
            messageSource.Append(
                    "</sms:phone-number>\r\n" +
                    "      </sms:recipient>\r\n" +
                    "      <sms:sms-content>"
            );
            // Plain text is sent as escaped text. Encoded messages instead carry dcs as a decimal
            // number and UDH and user data as hex strings.
            if (!env.Encoded)
            {
                messageSource.Append(
                        "<sms:text>"
                );
                messageSource.Append(CyneTraXml.XmlEncode(env.MessageData));
                messageSource.Append(
                        "</sms:text>"
                );
            }
            else
            {
                messageSource.Append(
                        "<sms:dcs>" + (int)env.Dcs + "</sms:dcs>"
                );
                messageSource.Append(
                        "<sms:udh>" + CyneTraStrings.ToHexString(env.Udh) + "</sms:udh>"
                );
                messageSource.Append(
                        "<sms:binary>"
                );
                messageSource.Append(CyneTraStrings.ToHexString(env.Ud));
                messageSource.Append(
                        "</sms:binary>"
                );
            }
            // Every message asks for reports at the configured reportlevel.
            messageSource.Append(
                    "</sms:sms-content>\r\n" +
                    "      <sms:reports>" + reportlevel + "</sms:reports>"
            );
            // An expiration element is added only for the absolute validity-period format, again
            // as local time without an offset.
            if (env.Validityperiodformat == OzConnectionSMS.ValidityPeriodFormat.AbsoluteNoAdnDefvp)
            {
                messageSource.Append(
                        "\r\n" +
                        "      <sms:expiration>" + env.Validityperiodabs.ToString("yyyy-MM-dd'T'HH:mm:ss") + "</sms:expiration>"
                );
            }
            messageSource.Append(
                    "        \r\n" +
                    "    </sms:message>\r\n" +
                    "  </sms:action>\r\n" +
                    "</m2m:request>\r\n"
            );

            string dataToSend = messageSource.ToString();

            // Direct mode returns 0 after a 200 response and 1 otherwise. Aggregation mode returns
            // 2 at once: OzAggregated later reports the outcome through OnSubmitAccepted or
            // OnSubmitRejected.
            if (!useAggregation)
            {
                string resposne;
                if (!SendRequest(RequestMethod.Post, UrlReceiver, dataToSend, out resposne, ref errorCode, ref errorMessage))
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                sender.PostMessage(this, OzAggregated.WM_SEND_AGGREGATED, dataToSend, env, false);
                return 2;
            }
        }

        /// <summary>
        /// Single-part plain text goes out through the text branch of OnSubmit. The other three
        /// answers are true.
        /// </summary>
        public override bool SendTextAsBinary()
        {
            return false;
        }

        public override bool SendMultipartTextAsBinary()
        {
            return true;
        }

        public override bool SendUnicodeTextAsBinary()
        {
            return true;
        }

        public override bool SendSegmented()
        {
            return true;
        }

        /// <summary>
        /// The kind of request being parsed. The last element seen that sets it wins, and it goes
        /// back to Unknown after each request is dispatched.
        /// </summary>
        private enum MessageType
        {
            Unknown,
            DeliveryReport,
            TextMessage,
            BinaryMessage
        }

        /// <summary>
        /// Tells ProcessReceivedXml whether a following phone-number or application-number belongs
        /// to the originator or the recipient.
        /// </summary>
        private enum NumberMode
        {
            Recipient,
            Originator
        }

        /// <summary>
        /// Parses one polled body, which may hold several request elements. Per-request values are
        /// gathered element by element. At each closing request tag, the hash and from-id are
        /// checked, a message or delivery report is built for SmsServer, and the values are cleared
        /// for the next request. Any failure sets errorMessage and stops processing of the rest of
        /// the body. Requests already dispatched stay dispatched.
        /// </summary>
        private void ProcessReceivedXml(string xmlText, out string errorMessage)
        {
            errorMessage = "";

            string fromRefAppId = "";
            string fromClientAppId = "";
            string fromIdAppId = "";
            // "*_" is a starting value that can never equal a received hash, because '*' and '_'
            // are not Base64 characters. An auth element that comes before its request element
            // therefore fails the comparison.
            string authAppId = "*_";
            string authReceived = "";
            MessageType messageTypeReceived = MessageType.Unknown;
            NumberMode numberMode = NumberMode.Recipient;
            string sender = "";
            string receiver = "";
            string state = "";
            string text = "";
            int dcs = 0;
            int pid = 0;
            string udh = "";
            string ud = "";
            // If no timestamp or creation-time element parses, the message keeps the time at which
            // parsing started.
            DateTime sentTime = DateTime.Now;

            try
            {
                XmlTextReader source = new XmlTextReader(new StringReader(xmlText));
                // With no resolver, external DTDs and entities referenced by the body are not
                // fetched.
                source.XmlResolver = null;

                while (source.Read())
                {
                    string tag;
                    string elementName;
                    ozHashtable attributes;

                    switch (source.NodeType)
                    {
                        case XmlNodeType.Element:
                            // elementName is the local name used by the switch. tag keeps the
                            // prefixed form, which the "action" case inspects.
                            CyneTraXml.ParseNodeElement(source, out tag, out elementName, out attributes);

                            switch (elementName)
                            {
                                case "request":
                                    if (attributes.ContainsKey("to-ref"))
                                    {
                                        fromRefAppId = attributes.GetStringVal("to-ref");
                                    }
                                    fromIdAppId = attributes.GetStringVal("from-id");
                                    fromClientAppId = attributes.GetStringVal("from-client");
                                    // The expected hash is recomputed from the request's own
                                    // from-client and from-id with the configured password,
                                    // mirroring what OnSubmit signs.
                                    string signedstring = fromClientAppId + ":" + fromIdAppId;
                                    authAppId = MakePasswordHash(PartnerPass, signedstring);
                                    break;
                                case "auth":
                                    // Only hash authentication is accepted. Any other type aborts
                                    // the whole body.
                                    if (attributes.GetStringVal("type") != "hash")
                                    {
                                        errorMessage = myError.Report(4832, "[TYPE]", attributes.GetStringVal("type"));
                                        return;
                                    }
                                    // The first check, made as soon as the auth value is read. A
                                    // mismatch aborts before any later content is parsed.
                                    authReceived = CyneTraXml.ReadTextValue(source);
                                    if (authAppId != authReceived)
                                    {
                                        errorMessage = myError.Report(4836, "CLIENT",
                                            fromClientAppId, "ID", fromIdAppId, "BUILT", authAppId, "RECEIVED", authReceived);
                                        return;
                                    }
                                    break;
                                // The presence of a result element marks the request as a delivery
                                // report.
                                case "result":
                                    messageTypeReceived = MessageType.DeliveryReport;
                                    break;
                                case "status":
                                    state = CyneTraXml.ReadTextValue(source);
                                    break;
                                // Only a non-aggregation action marks a text message. An
                                // "agg:action" wrapper leaves the type for its inner elements to
                                // set.
                                case "action":
                                    if (!tag.Contains("agg"))
                                    {
                                        messageTypeReceived = MessageType.TextMessage;
                                    }
                                    break;
                                // The recipient and originator elements switch numberMode, so the
                                // number elements nested under them land in the right variable.
                                case "recipient":
                                    numberMode = NumberMode.Recipient;
                                    break;
                                case "originator":
                                    numberMode = NumberMode.Originator;
                                    break;
                                case "phone-number":
                                    if (numberMode == NumberMode.Recipient)
                                    {
                                        receiver = CyneTraXml.ReadTextValue(source);
                                    }
                                    else
                                    {
                                        sender = CyneTraXml.ReadTextValue(source);
                                    }
                                    break;
                                case "application-number":
                                    if (numberMode == NumberMode.Recipient)
                                    {
                                        receiver = CyneTraXml.ReadTextValue(source);
                                    }
                                    else
                                    {
                                        sender = CyneTraXml.ReadTextValue(source);
                                    }
                                    break;
                                case "text":
                                    messageTypeReceived = MessageType.TextMessage;
                                    text = CyneTraXml.ReadTextValue(source);
                                    break;
                                // A dcs or pid value that cannot be parsed aborts the remaining
                                // body, not just this request.
                                case "dcs":
                                    string dcsString = CyneTraXml.ReadTextValue(source);
                                    try
                                    {
                                        dcs = Int32.Parse(dcsString);
                                    }
                                    catch
                                    {
                                        errorMessage = myError.Report(4834, "DCS", dcsString);
                                        return;
                                    }
                                    break;
                                case "pid":
                                    string pidString = CyneTraXml.ReadTextValue(source);
                                    try
                                    {
                                        pid = Int32.Parse(pidString);
                                    }
                                    catch
                                    {
                                        errorMessage = myError.Report(4837, "PID", pidString);
                                        return;
                                    }
                                    break;
                                case "udh":
                                    // Any of udh, ud or binary makes the request a binary message,
                                    // overriding an earlier text element.
                                    messageTypeReceived = MessageType.BinaryMessage;
                                    udh = CyneTraXml.ReadTextValue(source);
                                    break;
                                case "ud":
                                    messageTypeReceived = MessageType.BinaryMessage;
                                    ud = CyneTraXml.ReadTextValue(source);
                                    break;
                                case "binary":
                                    messageTypeReceived = MessageType.BinaryMessage;
                                    ud = CyneTraXml.ReadTextValue(source);
                                    break;
                                // A bad timestamp is reported but does not stop parsing, and
                                // sentTime keeps its earlier value.
                                case "timestamp":
                                    string timestampString = CyneTraXml.ReadTextValue(source);
                                    try
                                    {
                                        sentTime = DateTime.ParseExact(timestampString, "yyyy-MM-dd'T'HH:mm:ss", null, DateTimeStyles.None);
                                    }
                                    catch
                                    {
                                        myError.Report(4835, "TIMESTR", timestampString, "FORMAT", "yyyy-MM-dd'T'HH:mm:ss");
                                    }
                                    break;
                                case "creation-time":
                                    string creationTimeString = CyneTraXml.ReadTextValue(source);
                                    try
                                    {
                                        sentTime = DateTime.ParseExact(creationTimeString, "yyyy-MM-dd'T'HH:mm:ss", null, DateTimeStyles.None);
                                    }
                                    catch
                                    {
                                        myError.Report(4835, "TIMESTR", creationTimeString, "FORMAT", "yyyy-MM-dd'T'HH:mm:ss");
                                    }
                                    break;
                            }
                            break;
                        case XmlNodeType.EndElement:

                            // Only the closing request tag triggers dispatch. Other end tags are
                            // ignored.
                            CyneTraXml.ParseNodeElement(source, out tag, out elementName, out attributes);
                            if (elementName == "request")
                            {
                                // A request with no recognised type is skipped silently, and its
                                // fields are not cleared.
                                if (messageTypeReceived != MessageType.Unknown)
                                {
                                    // This second hash check covers requests without any auth
                                    // element: authReceived is then "" and never equals the
                                    // computed hash.
                                    if (authAppId != authReceived)
                                    {
                                        errorMessage = myError.Report(4836, "CLIENT",
                                            fromClientAppId, "ID", fromIdAppId, "BUILT", authAppId, "RECEIVED", authReceived);
                                        return;
                                    }

                                    if (!dontdoUniquefromidchecking)
                                    {
                                        // A from-id already accepted aborts the body. The report
                                        // includes the time it was first seen.
                                        if (incomingfromids.ContainsKey(fromIdAppId))
                                        {
                                            errorMessage = myError.Report(4838, "FIRSTUSE",
                                                incomingfromids[fromIdAppId].ToString(),
                                                "FROMID", fromIdAppId);
                                            return;
                                        }
                                        else
                                        {
                                            // The post-increment makes the first sweep happen on
                                            // the 5002nd new id, when the old value is 5001. Since
                                            // the counter is never reset, every new id after that
                                            // sweeps again.
                                            if (fromidcount++ > 5000)
                                            {
                                                DateTime nowtime = DateTime.Now;
                                                // The keys are copied first, because removing
                                                // entries while enumerating the dictionary itself
                                                // would throw.
                                                foreach (string id in new List<string>(incomingfromids.Keys))
                                                {
                                                    // Entries older than 8 days are dropped, so a
                                                    // from-id can be accepted again after that time.
                                                    if (incomingfromids[id].AddDays(8.0) < nowtime)
                                                    {
                                                        incomingfromids.Remove(id);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    switch (messageTypeReceived)
                                    {
                                        case MessageType.Unknown:
                                            errorMessage = myError.Report(4824);
                                            return;
                                        case MessageType.TextMessage:
                                            // Only text and binary messages record their from-id.
                                            // Delivery reports are never added, so a repeated
                                            // report id is not caught unless the same id was
                                            // earlier used by a message.
                                            incomingfromids[fromIdAppId] = DateTime.Now;
                                            OzConnectionSMS message = new OzConnectionSMS();
                                            message.Sender = sender;
                                            message.Receiver = receiver;
                                            message.MessageData = text;
                                            message.Dcs = (char)dcs;
                                            message.Pid = (char)pid;
                                            // A text that arrived with a UDH is marked as encoded,
                                            // and the hex UDH is turned back into bytes.
                                            if (udh.Length > 0)
                                            {
                                                message.Udh = CyneTraStrings.FromHexString(udh);
                                                message.Encoded = true;
                                            }
                                            else
                                            {
                                                message.Encoded = false;
                                            }
                                            message.SentTime = sentTime;
                                            // Only text messages keep the from-id, in TagOptional.
                                            message.TagOptional = fromIdAppId;
                                            SmsServer.MessageReceived(message);
                                            break;
                                        case MessageType.BinaryMessage:
                                            incomingfromids[fromIdAppId] = DateTime.Now;
                                            OzConnectionSMS messageBinary = new OzConnectionSMS();
                                            messageBinary.Sender = sender;
                                            messageBinary.Receiver = receiver;
                                            // The binary payload comes from the last ud or binary
                                            // element read, converted from hex.
                                            messageBinary.Ud = CyneTraStrings.FromHexString(ud);
                                            messageBinary.Udh = CyneTraStrings.FromHexString(udh);
                                            messageBinary.Dcs = (char)dcs;
                                            messageBinary.Pid = (char)pid;
                                            messageBinary.Encoded = true;
                                            messageBinary.SentTime = sentTime;
                                            SmsServer.MessageReceived(messageBinary);
                                            break;
                                        case MessageType.DeliveryReport:
                                            OzConnectionDeliveryReport deliveryReport = new OzConnectionDeliveryReport();
                                            deliveryReport.Receiver = receiver;
                                            deliveryReport.Sender = sender;
                                            // The report's reference is the request's to-ref
                                            // attribute. OnSubmit sent CallbackId as from-id.
                                            deliveryReport.ReferenceMessageId = fromRefAppId;
                                            // Only the exact status "delivered" counts as
                                            // delivered; any other value, including an empty one,
                                            // becomes Failed.
                                            deliveryReport.StatusCode = state == "delivered" ? DeliveryStatus.Delivered : DeliveryStatus.Failed;
                                            deliveryReport.StatusMessage = "Message delivered to destination. Timestamp: " + sentTime.ToString();
                                            deliveryReport.ReceivedTime = DateTime.Now;
                                            deliveryReport.SentTime = sentTime;
                                            SmsServer.DeliveryReportReceived(deliveryReport);
                                            break;
                                        default:
                                            break;
                                    }
                                    // Every per-request value returns to its starting state,
                                    // including the "*_" hash value. A following request in the
                                    // same body starts clean.
                                    messageTypeReceived = MessageType.Unknown;
                                    fromRefAppId = "";
                                    fromClientAppId = "";
                                    fromIdAppId = "";
                                    authAppId = "*_";
                                    authReceived = "";
                                    numberMode = NumberMode.Recipient;
                                    sender = "";
                                    receiver = "";
                                    state = "";
                                    text = "";
                                    dcs = 0;
                                    pid = 0;
                                    udh = "";
                                    ud = "";
                                }
                            }
                            break;
                    }
                }

            }
            catch (Exception exp)
            {
                // Malformed XML or any other exception ends processing of the remaining body with
                // a single report.
                errorMessage = myError.Report(4833, "MSG", exp.Message);
                return;
            }
            return;
        }
    }
}
