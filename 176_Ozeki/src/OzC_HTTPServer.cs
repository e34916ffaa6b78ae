/*
 * Runs an HttpListener that turns HTTP form posts into outgoing messages. It also serves an HTML
 * page for composing messages, switching simulated rejection on and off, and sending back
 * delivered or undelivered reports for messages this connection accepted. Messages routed in
 * through In are submitted: each gets a submit report, one delivery-report reference per PDU and a
 * forked copy in Out_Submit_Accepted, which the page lists. When the configuration asks to wait
 * for a back-end reply, the request thread registers a ManualResetEvent under the new message ID.
 * Submit later stores any message tagged ResponseToID with that ID and signals the event, so the
 * reply text becomes the HTTP response. PerformInitLoadedOrCreated must run first, because it
 * creates the lock and dictionaries; PerformConnect validates the prefix and starts listening, and
 * PerformDisconnect stops it.
 */
using Ozeki.Libs.Rest;
using Ozeki.Smpp;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// C_HTTP server component.
    /// </summary>
    [DataContract(
        Namespace = "Ozeki",
        Name = "OzDriverHTTPServer")]
    [OzA_NiceTypeName("HTTP Server", ShortName = "HTTP server")]
    [OzA_Icon("HTTPserver_TypeIcon.svg", Mini16x16 = "www_icon.svg")]
    [OzA_Description(
        DescriptionTitle = "IP SMS connections (SMS)",
        Description =
            "The HTTP Server protocol makes it possible for " +
            "service providers to use HTTP requests to pass incoming " +
            "messages to your service. This technology is often used by " +
            "premium-rated SMS services. This connection option can "+
            "also be used as a 'Virtual phone' for software development purposes.",
        Order = -940
    )]
    [OzA_FormHeader(
        DescriptionLabel = "Please configure the HTTP Server connection for SMS messaging.",
        GroupBoxWidth = "500px")]
	public partial class OzC_HTTPServer : 
            OzC,
            IOzSMSNetConnection,
            IOzMonitored,
            IOzConfigProvider,
            IOzHumanMessaging_SendAndReceive,
            IOzHumanMessaging_Send,
            IOzChat
	{
        /// <summary>
        /// Seconds a request thread waits for a back-end reply; waitForResponse multiplies it by
        /// 1000, so 10 gives a 10000 ms wait.
        /// </summary>
        private int responsetimeout = 10;

        #region Private fields
        /// <summary>
        /// Null until startListener creates it and again after stopListener, which is how
        /// ListenerCallback knows to stop re-arming.
        /// </summary>
        private HttpListener listener;
        /// <summary>
        /// Set by /failOn, cleared by /failOff and on init; while true, Submit rejects every
        /// message.
        /// </summary>
        private bool simulateFailure;
        
        private bool outboxFileExists;
        /// <summary>
        /// Held while the accepted queue is cleared from the /clearOutbox page link.
        /// </summary>
        private object outboxFileLock;
        /// <summary>
        /// Maps the ID of a message posted over HTTP to the event its request thread blocks on;
        /// entries are added by registerWaitFlag and removed on timeout or when the reply is taken.
        /// </summary>
        private Dictionary<string, ManualResetEvent> responseFlags;
        /// <summary>
        /// Back-end replies keyed by the message ID they answer, filled by responseReady and
        /// consumed by getResponseMessage.
        /// </summary>
        private Dictionary<string, OzMessage> responseMessages;
        #endregion

        #region Public constants
        /// <summary>
        /// The name of the 'BaseURLLink' property.
        /// </summary>
        public const string propName_BaseURLLink = "BaseURLLink";
        /// <summary>
        /// Form field whose value, when posted, replaces the ID of the message built from the
        /// request.
        /// </summary>
        private const string messageIDStr = "messageID";



        #endregion

        /// <summary>
        /// Lists every task in the accepted queue, oldest message first. Each entry gets two links
        /// whose query string carries the message ID, PDU count and both addresses, which
        /// handleDelivered and handleUnDelivered read back to build one report per PDU.
        /// </summary>
        private void appendOutgoingMessageList(StringBuilder sb)
        {
            sb.Append("<hr>OUTGOING MESSAGES: ");
            sb.Append("<a href=/>[REFRESH]</a>");
            sb.Append("<a href=/clearOutbox>[CLEAR LIST]</a>");
            sb.Append("<hr><pre>");

            var outMsgs = Msg.Qm.Out_Submit_Accepted.Select().Query().OrderBy(x=>x.Message.CreateDate).ToList();
            foreach (OzMessageDeliveryTask task in outMsgs)
            {
                string smsID = task.ID;
                string pduCount = getPduCount(task);
                string from = task.Message.FromAddress;
                string to = task.Message.ToAddress;

                // The text is cut to 100 characters with dots and HTML-encoded before it is
                // written, so message content cannot add markup to the page.
                string smsString = CyneTraStrings.GetFrontWithDots(task.Message.ToStringLong(), 100);
                sb.Append(WebUtility.HtmlEncode(smsString));
                // Each value is URL-encoded for the query string, and the whole href is then
                // HTML-encoded for the single-quoted attribute; the ampersands become &amp;, which
                // the browser turns back before following the link.
                string reportQuery = "?messageId=" + CyneTraStrings.UrlEncode(smsID) + "&pduCount=" + CyneTraStrings.UrlEncode(pduCount) + "&from=" + CyneTraStrings.UrlEncode(from) + "&to=" + CyneTraStrings.UrlEncode(to);
                sb.Append(" <a href='" + WebUtility.HtmlEncode("/delivered" + reportQuery) + "'>"+
                              "[RETURN DELIVERY REPORT]"+
                          "</a>");
                sb.Append(" | ");
                sb.Append(" <a href='" + WebUtility.HtmlEncode("/undelivered" + reportQuery) + "'>" +
                              "[RETURN UNDELIVERED REPORT]" +
                          "</a>");

                sb.Append("\r\n");
            }
            sb.Append("</pre>");
        }

        /// <summary>
        /// Falls back to "1" when the PduCount tag is missing or empty. This matches
        /// createSubmitReferences, which registers the single reference "&lt;ID&gt;_1" in that
        /// case, so the report link always rebuilds a registered reference.
        /// </summary>
        private string getPduCount(OzMessageDeliveryTask task)
        {
            string result = task.Message.Tags.GetTag("PduCount");
            if (String.IsNullOrEmpty(result))
            {
                return "1";
            }
            return result;
        }

        #region API
        
        /// <summary>
        /// Rejection is checked first, so a rejected message gets only the rejected report and no
        /// delivery references. Next, responseReady lets a waiting HTTP request take this message
        /// as its reply. Then the Submitted report, the per-PDU references and the forked queue
        /// copy are added.
        /// </summary>
        private OzProcResult Submit(OzMessageDeliveryTask task)
        {
            OzMessage env = task.Message;
            // rejectIfNeeded never changes this value, so a rejected submission returns Failed.
            OzProcResult rejected = OzProcResult.Failed;

            if (rejectIfNeeded(env, ref rejected))
            {
                return rejected;
            }

            responseReady(env);
            
            //Create submit report
            OzSubmitReport submitReport1 = new OzSubmitReport(
                ID,
                OzSubmitReport.SubmitStatusType.Submitted,
                env.ID);

            env.AddSubmitReport(submitReport1);

            createSubmitReferences(task);
            
            addToSubmittedQueue(task);
            
            return OzProcResult.Success;
        }

        /// <summary>
        /// Acts only when waiting for back-end replies is on and the message's ResponseToID tag
        /// names a registered flag. The message is stored before Set, so the woken thread finds it
        /// in responseMessages. A reply with no registered flag, for example one arriving after a
        /// timeout, is ignored.
        /// </summary>
        private void responseReady(OzMessage env)
        {
            if (useBackEndResponse)
            {
                lock (responseMessages)
                {
                    if (!env.Tags.ContainsTag("ResponseToID"))
                    {
                        return;
                    }
                    string responseToID = env.Tags.GetTag("ResponseToID");
                    lock (responseFlags)
                    {
                        if (!responseFlags.ContainsKey(responseToID))
                        {
                            return;
                        }
                        responseMessages[responseToID] = env;
                        responseFlags[responseToID].Set();
                    }
                }
            }
        }

        private void addToSubmittedQueue(OzMessageDeliveryTask task)
        {
            // A fork with Progress 100 is queued rather than the task itself, so the listed copy
            // stands for a finished submission and can be cleared without touching the routed
            // task.
            OzMessageDeliveryTask fork = task.Fork();
            fork.Progress = 100;
            Msg.Qm.Out_Submit_Accepted.Add(fork);
        }

        /// <summary>
        /// Reports the message as delivered.
        /// </summary>
        public override void ProcessDelivered(OzMessageDeliveryTask task)
        {
            OzDeliveryReport status = new OzDeliveryReport();
            status.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.Delivered;
            status.DeliveryDate = OzDateTime.Now;
            // The report goes to the messaging of the connection the task was routed from, with
            // this connection passed as the reporter.
            task.RoutingResult.From.Msg.Delivered(task.ID, status, this, true);
        }

        /// <summary>
        /// Reports the message as undelivered.
        /// </summary>
        public override void ProcessUndelivered(OzMessageDeliveryTask task)
        {
            OzDeliveryReport status = new OzDeliveryReport();
            status.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.NotDelivered;
            status.DeliveryDate = OzDateTime.Now;
            task.RoutingResult.From.Msg.DeliveryFailed(task.ID, status, this, true);
        }

        /// <summary>
        /// Registers one delivery-report entry per PDU, with the local reference "&lt;task
        /// ID&gt;_&lt;n&gt;" for n from 1 to PduCount. For example, ID "abc" with PduCount "2"
        /// gives "abc_1" and "abc_2". The second reference comes from tag
        /// PduSubmitReference_&lt;n&gt; when present and otherwise equals the local one.
        /// handleDelivered rebuilds these same local references from messageId and pduCount.
        /// </summary>
        private void createSubmitReferences(OzMessageDeliveryTask task)
        {
            string pduCountStr = task.Message.Tags.GetTag("PduCount");

            if (String.IsNullOrEmpty(pduCountStr))
            {
                // Without a PduCount tag there is exactly one entry, and null is passed as the
                // second reference.
                OzRouterDeliveryReport.Instance.CreateEntry(this, task, task.ID + "_1", null);
                return;
            }
            
            int pduCount = Int32.Parse(pduCountStr);
            for (int i = 1; i <= pduCount; i++)
            {
                string SubmitReferenceId = task.ID + "_" + i.ToString();

                //DO NOT CHANGE THIS TAG, REUSE WITH SIMULATOR
                string pduSubmitReferenceTagName = "PduSubmitReference_" + i.ToString();
                string SubmitReference = task.Message.Tags.GetTag(pduSubmitReferenceTagName);
                if (String.IsNullOrEmpty(SubmitReference))
                {
                    SubmitReference = SubmitReferenceId;
                }

                OzRouterDeliveryReport.Instance.CreateEntry(this, task, SubmitReferenceId, SubmitReference);
            }            
        }

        #endregion
        
        #region Power 

        /// <summary>
        /// Creates the supported powers.
        /// </summary>
        protected override void CreatePowers()
        {
            // Base powers are created first; the ones below add event log, folder list, rate,
            // odometer and source/destination support for this connection.
            base.CreatePowers();
            
            CreatePower(typeof(OzPowerEventLog));
            CreatePower(typeof(OzPowerFolderList));
            CreatePower(typeof(OzPowerMessaging_MPM));
            CreatePower(typeof(OzPowerMessaging_Odometer));
            CreatePower(typeof(OzPowerMessaging_SourcesDestinations));
        }

		#endregion
        
        /// <summary>
        /// Reacts only to /delivered with a non-empty messageId. It builds one Delivered report per
        /// PDU number 1..pduCount, with SubmitReference "&lt;messageId&gt;_&lt;i&gt;", the form
        /// createSubmitReferences registered, so the router can match each one. ProcessRequest
        /// ignores the return value and still renders the page.
        /// </summary>
        private bool handleDelivered(IOzHttpListenerContext context)
        {
            if (context.Request.Url.LocalPath != "/delivered")
            {
                return false;
            }

            string messageId = context.Request.QueryString["messageId"];
            if (String.IsNullOrEmpty(messageId))
            {
                return false;
            }

            string pduCountStr = context.Request.QueryString["pduCount"];
            int pduCount = int.Parse(pduCountStr);

            string from = context.Request.QueryString["from"];
            string to = context.Request.QueryString["to"];

            for (int i = 1; i <= pduCount; i++)
            {
                OzDeliveryReport deliveryStatus = new OzDeliveryReport();
                deliveryStatus.SubmitReference = messageId + "_" + i.ToString();
                deliveryStatus.FromAddress = from;
                deliveryStatus.DeliveredToAddress = to;
                deliveryStatus.DeliveryDate = OzDateTime.Now;
                deliveryStatus.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.Delivered;
                deliveryStatus.StatusMessage = "Successful delivery at " + deliveryStatus.DeliveryDate;
                OzRouterDeliveryReport.Instance.ProcessDeliveryReport(this, deliveryStatus);
            }
            return true;
        }

        /// <summary>
        /// Mirrors handleDelivered for /undelivered, sending NotDelivered reports under the same
        /// "&lt;messageId&gt;_&lt;i&gt;" references.
        /// </summary>
        private bool handleUnDelivered(IOzHttpListenerContext context)
        {
            if (context.Request.Url.LocalPath != "/undelivered")
            {
                return false;
            }

            string messageId = context.Request.QueryString["messageId"];
            if (String.IsNullOrEmpty(messageId))
            {
                return false;
            }

            string pduCountStr = context.Request.QueryString["pduCount"];
            int pduCount = int.Parse(pduCountStr);

            string from = context.Request.QueryString["from"];
            string to = context.Request.QueryString["to"];

            for (int i = 1; i <= pduCount; i++)
            {
                OzDeliveryReport deliveryStatus = new OzDeliveryReport();
                deliveryStatus.SubmitReference = messageId + "_" + i.ToString();
                deliveryStatus.DeliveryDate = OzDateTime.Now;
                deliveryStatus.FromAddress = from;
                deliveryStatus.DeliveredToAddress = to;
                deliveryStatus.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.NotDelivered;
                deliveryStatus.StatusMessage = "Error reported at " + deliveryStatus.DeliveryDate;
                OzRouterDeliveryReport.Instance.ProcessDeliveryReport(this, deliveryStatus);
            }
            return true;
        }

        
        #region Base class overrides

        /// <summary>
        /// Returns a type dependent default name.
        /// </summary>
        /// <param name="t"> type to create a default name for</param>
        /// <returns> item default name </returns>
		public override string CreateName(Type t)
		{
            return OzManagedItem_NameMaker.CreateNameByType(t, this);
        }
        
		#endregion

        #region Private methods
        
        /// <summary>
        /// Handles an incoming request and begins waiting for the next one. 
        /// <remarks> http request is handled on a specific thread <br></br>
        /// Make sure, that the listener exists.
        /// </remarks>
        /// </summary>
        protected void ListenerCallback(IAsyncResult result)
        {
            // The field is checked rather than the async state: once stopListener sets it to null,
            // callbacks that are still pending return without re-arming.
            if (this.listener == null)
            {
                return;
            }
            HttpListener listener = (HttpListener)result.AsyncState;
            if (!listener.IsListening)
            {
                return;
            }            
            try
            {
                HttpListenerContext context;
                // The finally block re-arms BeginGetContext even if EndGetContext throws, so the
                // number of pending accepts started by startListener stays the same after every
                // request.
                try
                {
                    context = listener.EndGetContext(result);
                }
                finally
                {
                    this.listener.BeginGetContext(ListenerCallback, this.listener);
                }

                //process requests in the same thread
                ProcessRequest(new OzHttpListenerContextDotNet(context));
                // Closing the response sends what ProcessRequest wrote; it happens on the callback
                // thread after the whole request has been handled.
                context.Response.Close();
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(LogSource, ex, "An error occured ");
            }

        }

        /// <summary>
        /// Process an incoming request.
        /// </summary>
        /// <param name="context">The context that encapsulates the HTTP transaction.</param>
        private void ProcessRequest(IOzHttpListenerContext context)
        {
            // Every request passes through all the control handlers, and each one checks its own
            // path; /failOn, for example, sets the flag and then still gets the form page. After
            // that, the form and query fields are parsed: a request carrying the originator field
            // is submitted, and anything else gets the HTML page.
            if (CanLogCommunication)
            {
                OzLoggerAdvanced.LogHttpRequest(LogSource, context);
            }

            handleOutboxClear(context);
            handleSimultateFailureOn(context);
            handleSimultateFailureOff(context);
            handleDelivered(context);
            handleUnDelivered(context);

            OzHashtable postQueryHT = new OzHashtable();
            postQueryHT.FromHttpRequest(context);

            string response = "";
            if (!handleMessageSubmissionFromHTTPPost(context, postQueryHT, out response))
            {
                displaySubmitForm(context, out response);
            }

            writeResponse(context, response);

            if (CanLogCommunication)
            {
                OzLoggerAdvanced.LogHttpResponse(LogSource, context, response);
            }
        }

        /// <summary>
        /// The body is encoded as UTF-8, and ContentLength64 is set to the byte count rather than
        /// the character count (a two-byte character such as "é" counts 2) before the bytes are
        /// written.
        /// </summary>
        static void writeResponse(IOzHttpListenerContext context, string response)
        {
            // Only the first three version components (major.minor.build) go into the header.
            string version = typeof(OzC_HTTPServer).GetVersion().ToString(3);
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(response);
            context.Response.Headers.Add("Server", "OZEKI HTTP Server");
            context.Response.ContentLength64 = buffer.Length;
            context.Response.Headers.Add("Content-Type", "text/html");
            context.Response.Headers.Add("Server", "OZEKI 10 /" + version);
            context.Response.OutputStream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Empties the whole accepted queue, which empties the page list; the lock keeps two clear
        /// requests from overlapping.
        /// </summary>
        private bool handleOutboxClear(IOzHttpListenerContext context)
        {
            if (context.Request.Url.LocalPath == "/clearOutbox")
            {
                lock (outboxFileLock)
                {
                    Msg.Qm.Out_Submit_Accepted.Clear();
                }
                return true;
            }
            return false;
        }

        private bool handleSimultateFailureOn(IOzHttpListenerContext context)
        {
            if (context.Request.Url.LocalPath == "/failOn")
            {
                simulateFailure = true;
                return true;
            }
            return false;
        }

        private bool handleSimultateFailureOff(IOzHttpListenerContext context)
        {
            if (context.Request.Url.LocalPath == "/failOff")
            {
                simulateFailure = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// While rejection is switched on (/failOn), every submitted message is rejected: it gets
        /// a rejected submit report and the submission ends with the given result.
        /// </summary>
        private bool rejectIfNeeded(OzMessage env, ref OzProcResult rejected)
        {
            // Returns true only while simulated failure is on; the ref result is left as the
            // caller set it.
            if (!simulateFailure)
            {
                return false;
            }
            env.AddSubmitReport(new OzSubmitReport(ID, OzSubmitReport.SubmitStatusType.Rejected, env.ID));
            return true;
        }

        /// <summary>
        /// A request counts as a submission only when it has parsed fields and one of them is the
        /// configured originator field; otherwise the caller renders the form.
        /// </summary>
        private bool handleMessageSubmissionFromHTTPPost(IOzHttpListenerContext context, OzHashtable postQueryHT, out string response)
        {
            response = "";
            if (postQueryHT.Count > 0 && postQueryHT.ContainsKey(originatorStr))
            {
                handleSubmittedSMS(context, postQueryHT, out response);
                return true;
            }
            return false;
        }
         
        /// <summary>
		/// Performs the actual connect routines.
		/// </summary>
        protected override void PerformConnect()
        {
            // With an invalid prefix, the connection reports itself disconnected and no listener
            // is created.
            if (!IsValidHTTPPrefix())
            {
                CallOnDisconnected();
                return;                
            }

            OzFeatureSMS.LogMPMLimit(LogSource);
            startListener();
        }

        /// <summary>
        ///HttpListener uses URI Prefixes in the form;
        ///"http://+:80/Temp/" - that will cover both "http://+/Temp/ and "http://203.0.113.10/Temp/" as [Url Prefix Strings] 
        /// Check if user entered a valid "http://+:80/Temp/" like string into Open HTTP IIS prefix field.
        /// If the url does not end with a forward slash, one is appended.
        /// The wildcard is only supported at the same position with the same port. 
        /// For example, you cannot create the following prefixes: http://+/HomeDirListener/, http://+:8080/HomeDir/. Prefixes must end with a forward slash(“/”). Wildcard prefixes must be an exact match.
        /// </summary>
        private bool IsValidHTTPPrefix()
        {
            string prefix = ConfigOfImpl.BaseURL;
            Regex plusForm = new Regex(@"^http(s)?:\/\/([+]){1}:(\d)+(\/\S*)?$");
            Regex explicitIPForm = new Regex(@"^http(s)?:\/\/([\w-]+.)+[\w-]+(\/[\w- ./?%&=])?(\/)?$");

            if (!explicitIPForm.IsMatch(prefix) && !plusForm.IsMatch(prefix))
            {
                return false;
            }
            if (!prefix.EndsWith("/"))
            {
                prefix = prefix + "/";
                ConfigOfImpl.BaseURL = prefix; //around prefix string set property
            }
            return true;
        }

        /// <summary>
        /// Start listening on the specified port.
        /// </summary>
        private void startListener()
        {
            try
            {
                // The case-insensitive https check means the certificate is bound to the port
                // before the listener starts on an https prefix.
                if (baseURL.StartsWith("https", true, CultureInfo.InvariantCulture))
                {
                    if (!initHTTPS())
                    {
                        OzLogger.Log(LogSource, LogLevel.Error, "Failed to init HTTPS server!");
                        CallOnDisconnected();
                        return;
                    }
                }
                //create the listener
                listener = new HttpListener();
                listener.Prefixes.Add(baseURL);
                listener.Start();                
                // Twenty BeginGetContext calls keep twenty accepts pending, so up to twenty
                // requests can be handled at once on callback threads; each callback re-arms one
                // as it finishes.
                for (int i = 0; i < 20; i++)
                {
                    //go back and listen for requests
                    listener.BeginGetContext(ListenerCallback, listener);
                }
                CallOnConnected();
            }
            catch (Exception ex)
            {
                // Any failure while creating or starting the listener is logged and reported as a
                // disconnect instead of propagating.
                OzLogger.Log(LogSource, LogLevel.Error, ex.Message);
                CallOnDisconnected();
            }
        }

        /// <summary>
        /// Reads the port from the URL, loads the configured certificate and binds it to that port
        /// on all IPv4 addresses, using the assembly's GuidAttribute as the application ID. Every
        /// failure is logged and returns false, which startListener turns into a disconnect.
        /// </summary>
        private bool initHTTPS()
        {
            try
            {
                int port = ExtractPortFromURL();
                if (port < 0)
                {
                    return false;
                }

                OzCertificate cert = tryLoadCertificate();
                if (cert == null)
                {
                    OzLogger.Log(LogSource, LogLevel.Error, "Failed to load SSL certificate!");
                    return false;
                }

                IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, port);

                // Indexing [0] assumes the assembly carries a GuidAttribute; if it does not, the
                // exception is caught below and false is returned.
                string strGuid = ((GuidAttribute)GetType().Assembly.GetCustomAttributes(typeof(GuidAttribute), true)[0]).Value;
                Guid appId = new Guid(strGuid);
                if (!cert.BindToEndPointIfNotBound(endPoint, appId))
                {
                    OzLogger.Log(LogSource, LogLevel.Error, "SSL binding failed!");
                    return false;
                }
                
                return true;
            }  
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(LogSource, ex, "An error occured ");
                return false;
            }
        }
        
        /// <summary>
        /// Returns null when no certificate is configured, when its file does not exist, or when
        /// the PKCS#12 load fails. A loaded certificate is saved to the personal store if it is not
        /// there yet.
        /// </summary>
        private OzCertificate tryLoadCertificate()
        {
            OzCertificate cert = null;

            OzCertificate store_cert = ConfigOfImpl.Certificate;
            if (store_cert == null)
            {
                return null;
            }

            string absCertPath = store_cert.AbsoluteFilePath;
            if (File.Exists(absCertPath) && OzCertIO.TryLoadOzCertFromPkcs12File(absCertPath, store_cert.PfxPassword, out cert))
            {
                cert.SaveToMyStoreIfNotStored();
            }
            return cert;
        }

        private int ExtractPortFromURL()
        {
            try
            {
                System.UriBuilder builder = new UriBuilder(baseURL.Replace("+", "localhost"));
                return builder.Port;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
		/// Performs the actual disconnect routines.
		/// </summary>
        protected override void PerformDisconnect() { stopListener(); }

        /// <summary>
        /// Errors from Stop and from removing the prefix are swallowed, but the finally block
        /// always closes the listener and sets the field to null. Pending callbacks then return
        /// early, and a second call returns at once.
        /// </summary>
        public void stopListener()
        {
            if(listener == null)
            {
                return;
            }

            try
            {
                this.listener.Stop();
                this.listener.Prefixes.Remove(baseURL);
            }
            catch
            {
            }
            finally
            {
                this.listener.Close();
                this.listener = null;
            }
        }

        #endregion
        
		#region Property visualization methods
        [OzA_Details_ControlTable(propName_BaseURLLink, Label = "URL", Section = "Connection")]
        public string BaseURLLink
        {
            get
            {
                // The link text and target are the same URL, opened in a new window.
                string linkUrl = createURLLink();
                return "<a href='" + linkUrl + "' target=_blank>" + linkUrl + "</a>";
            }
        }

        private string createURLLink ()
        {
            string linkUrl = baseURL;
            string ipAddress = OzFeatureMyComputer.Instance.IPAddress;
            if (linkUrl.Contains("+"))
            {
                return linkUrl.Replace("+", ipAddress);
            }
            return linkUrl;
        }
        
		#endregion

        /// <summary>
        /// Fills the message in order: addresses, every field copied as a tag, text, optional ID
        /// override, then DCS/PID tags. The wait flag is registered before Msg.Out, so a reply
        /// produced while the message is routed cannot arrive before its flag exists. Without
        /// back-end waiting, or when no reply comes, the response is ResponseTemplate with $msgid
        /// replaced by the message ID.
        /// </summary>
        private void handleSubmittedSMS(IOzHttpListenerContext context, OzHashtable postQueryHT, out string response)
        {
            OzMessage env = new OzMessage();
            setSenderAndRecipientAddress(env, postQueryHT);
            addTagsFromHTTPRequest(env, postQueryHT);
            setSMSText(env, postQueryHT);
            // The ID is set before registerWaitFlag, so the flag is keyed by the ID the back end
            // will see.
            setSMSID(env, postQueryHT);
            attachSMSTags(env, postQueryHT);

            ManualResetEvent flag = registerWaitFlag(env);
            
            Msg.Out(env);

            if (!useBackEndResponse)
            {
                response = ResponseTemplate.Replace("$msgid", env.ID);
                return;
            }
            if (!waitForResponse(context, env, flag, out response))
            {
                response = ResponseTemplate.Replace("$msgid", env.ID);
            }
        }

        private ManualResetEvent registerWaitFlag(OzMessage env)
        {
            if (!useBackEndResponse)
            {
                return null;
            }
            ManualResetEvent flag = new ManualResetEvent(false);
            lock (responseFlags)
            {
                responseFlags.Add(env.ID, flag);
            }
            return flag;
        }

        /// <summary>
        /// Blocks the request thread for up to responsetimeout seconds. On timeout the flag is
        /// removed, so responseReady ignores a later reply. A signal with no stored message also
        /// returns false, and the caller falls back to the template.
        /// </summary>
        private bool waitForResponse(IOzHttpListenerContext context, OzMessage env, ManualResetEvent flag, out string response)
        {
            bool completed = flag.WaitOne(responsetimeout * 1000);
            if (!completed)
            {
                lock (responseFlags)
                {
                    responseFlags.Remove(env.ID);
                }
                response = "";
                return false;
            }

            response = "";
            OzMessage msg = getResponseMessage(env);
            if (msg != null)
            {
                response = msg.Text;
                return true;
            }
            return false;
        }
       

        /// <summary>
        /// Removes both entries under the responseFlags lock, so each ID is answered at most once
        /// and its dictionaries entries do not linger.
        /// </summary>
        private OzMessage getResponseMessage(OzMessage env)
        {
            lock (responseFlags)
            {
                if (!responseMessages.ContainsKey(env.ID))
                {
                    return null;
                }
                OzMessage hit = responseMessages[env.ID];
                responseMessages.Remove(env.ID);
                responseFlags.Remove(env.ID);
                return hit;
            }
        }

        private void setSenderAndRecipientAddress(OzMessage env, OzHashtable postQueryHT)
        {
            if (postQueryHT.ContainsKey(recipientStr))
            {
                env.ToAddress = (string)postQueryHT[recipientStr];
            }
            if (postQueryHT.ContainsKey(originatorStr))
            {
                env.FromAddress = (string)postQueryHT[originatorStr];
            }
        }

        /// <summary>
        /// Every posted field, including the address and text fields, becomes a tag named after the
        /// field.
        /// </summary>
        private void addTagsFromHTTPRequest(OzMessage env, OzHashtable postQueryHT)
        {
            foreach (object key in postQueryHT.Keys)
            {
                env.Tags.AddTag((string)key, (string)postQueryHT[key]);
            }
        }

        /// <summary>
        /// When the configured text field name holds commas, the value of each listed field (names
        /// trimmed) is joined with commas; with names "a, b" and values "Hi" and "there" the text
        /// is "Hi,there". A comma is added only once text has been collected.
        /// </summary>
        private void setSMSText(OzMessage env, OzHashtable postQueryHT)
        {
            if (messageDataStr.Contains(","))
            {
                string[] smsTextTags = messageDataStr.Split(new char[] { ',' });
                string SMStext = "";
                foreach (string tagNameSource in smsTextTags)
                {
                    string textTagName = tagNameSource.Trim();
                    string tag = (string)postQueryHT[textTagName];
                    if (SMStext.Length > 0)
                    {
                        SMStext += ",";
                    }
                    SMStext += tag;
                }
                env.Text = SMStext;
            }
            else
            {
                // With a single field name, the text is set only when that field was posted;
                // otherwise the message keeps its default text.
                if (postQueryHT.ContainsKey(messageDataStr))
                {
                    env.Text = (string)postQueryHT[messageDataStr];
                }
            }
        }

        private void setSMSID(OzMessage env, OzHashtable postQueryHT)
        {
            if (postQueryHT.ContainsKey(messageIDStr))
            {
                env.ID = (string)postQueryHT[messageIDStr];
            }
        }

        private void attachSMSTags(OzMessage env, OzHashtable postQueryHT)
        {
            // Both tags default to "00" when the request has no dcs or pid field, so TP_DCS and
            // TP_PID are always present.
            string dcs = "00";
            string pid = "00";

            //DCS
            if (postQueryHT.ContainsKey("dcs"))
            {
                dcs = (string)postQueryHT["dcs"];
            }

            //PID
            if (postQueryHT.ContainsKey("pid"))
            {
                pid = (string)postQueryHT["pid"];
            }

            env.Tags.AddTag("TP_DCS", dcs);
            env.Tags.AddTag("TP_PID", pid);
        }

        /// <summary>
        /// Builds the whole page in display order: header, the reject/accept toggle link, the
        /// submit form, the accepted-message list and the footer.
        /// </summary>
        private void displaySubmitForm(IOzHttpListenerContext context, out string response)
        {
            StringBuilder sb = new StringBuilder();

            // Header
            appendHTMLHeader(sb);

            //Fail on/off links
            appendFailSimulator(sb);
            
            //Form
            appendForm(sb);

            //Outgoing messages
            appendOutgoingMessageList(sb);

            //Footer
            appendHTMLFooter(sb);

            response = sb.ToString();
        }

        private void appendHTMLHeader(StringBuilder sb)
        {
            sb.AppendLine(@"<HTML>
            <HEAD>
                <TITLE>" + Name + " HTML Front-end</TITLE>\r\n                <META HTTP-EQUIV=\"Content-Type\" CONTENT=\"text/html; charset=UTF-8\">\r\n            </HEAD>\r\n            <BODY>");
        }

        private void appendFailSimulator(StringBuilder sb)
        {
            if (simulateFailure)
            {
                sb.AppendLine("<a href=/failOff>Accept submitted messages</a><BR>");
            }
            else
            {
                sb.AppendLine("<a href=/failOn>Reject submitted messages</a><BR>");
            }
        }

        /// <summary>
        /// A row is emitted only for each configured field name that is not empty, and the inputs
        /// are named after those settings, so a posted form carries exactly the fields
        /// handleSubmittedSMS reads. The action path does not matter, because ProcessRequest
        /// decides by the fields, not by the URL.
        /// </summary>
        private void appendForm(StringBuilder sb)
        {
            sb.AppendLine("<CENTER>");
            sb.AppendLine("<TABLE cellspacing=\"0\" cellpadding=\"10\">");
            sb.AppendLine("<CAPTION><EM>" + Name + " - HTML Front-end</EM></CAPTION>");
            sb.AppendLine("<FORM method=\"post\" action=\"sendMessage\">");
            if (originatorStr != "")
            {
                sb.AppendLine("<TR><TD><B>Originator: </B></TD><TD><INPUT type=\"text\" SIZE=\"18\" name=\"" + originatorStr + "\" value='" + ConfigOfImpl.TelephoneNumber + "'></TD></TR>");
            }
            if (recipientStr != "")
            {
                sb.AppendLine("<TR><TD>Recipient: </TD><TD><INPUT type=\"text\" SIZE=\"18\" name=\"" + recipientStr + "\" value='" + ConfigOfImpl.Recipient + "'></TD></TR>");
            }
            if (sentTimeStr != "")
            {
                // Pre-filled with the server's current local time in its default string format.
                sb.AppendLine("<TR><TD>Sent time: </TD><TD><INPUT type=\"text\" SIZE=\"18\" VALUE=\"" + DateTime.Now + "\"name=\"" + sentTimeStr + "\"></TD></TR>");
            }

            // The fixed names dcs and pid match the keys attachSMSTags looks for.
            sb.AppendLine("<TR><TD>DCS: </TD><TD><INPUT type=\"text\" SIZE=\"2\" VALUE=\"00\" name=dcs></TD></TR>");
            sb.AppendLine("<TR><TD>PID: </TD><TD><INPUT type=\"text\" SIZE=\"2\" VALUE=\"00\" name=pid></TD></TR>");

            if (messageDataStr != "")
            {
                sb.AppendLine("<TR><TD>MessageData: </TD><TD><TEXTAREA type=\"TEXTAREA\" COLS=\"40\" ROWS= \"5\" name=\"" + messageDataStr + "\"></TEXTAREA></TD></TR>");
            }

            sb.AppendLine("<TR><TD colspan=\"2\"><BR><CENTER><INPUT type=\"submit\" Value=\"Submit\">&nbsp;&nbsp;&nbsp;&nbsp;<INPUT type=\"reset\" Value=\"Clear\"></CENTER></TD></TR>");

            sb.AppendLine("</FORM>");
            sb.AppendLine("</TABLE>");
        }

        private void appendHTMLFooter(StringBuilder sb)
        {
            sb.Append(@"
                    </CENTER>
                </BODY>
            </HTML>");
        }



        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            // The help tab is added only when this instance also implements IOzHelp.
            var  tabs = base.GetTabs(r);
            var helpAction = this as IOzHelp;
            if (helpAction != null)
            {
               tabs.Add(OzGPC_EntityDetails.createTab_Help(helpAction));
            }
            return tabs;
        }

        public override OzGPC GetTestGPC()
        {
            // The test view embeds the listener page in an iframe, with "+" replaced by localhost
            // so the page loads from this machine.
            OzGPC_IFrame c = new OzGPC_IFrame(ConfigOfImpl.BaseURL.Replace("+", "localhost"));
            c.CSS.Box.Width = "100%";
            c.CSS.Box.Flex = "1";
            c.CSSUpdate();
            c.Reload();
            return c;
        }

        #region Methods

        /// <summary>
        /// This OzC method is called by Router when an item is put into the In queue. 
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public override OzProcResult In (OzMessageDeliveryTask task)
        {
            // A message with empty text fails at once. Otherwise the system-message handler gets
            // the first chance, and only if it does not succeed is the message submitted.
            string messageText = task.Message.Text;
            if (string.IsNullOrEmpty(task.Message.Text))
            {
                return OzProcResult.Failed;
            }
            if (OzMH_SystemMessages.In(this, messageText, task.Message) == OzProcResult.Success)
            {
                return OzProcResult.Success;
            }

            if (Submit(task) == OzProcResult.Success)
            {
                return OzProcResult.Success;
            }
            return OzProcResult.Failed;
        }

		#endregion

        #region Overrride

        /// <summary>
        /// Initialize driver after it has been loaded or created.<br></br>
        /// Note, that at the time when Init is called, the driver is not connected!<br></br>
        /// Also, the driver may have been loaded from a storage, where the status
        /// <i>IsEnabled</i> is off, which is the default, if not explicitly set.<br></br>
        /// Init is called first which means that the driver can properly continue its initialization.
        /// </summary>
        /// <param name="createAction"> Was the object created or loaded?</param>
        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            // The lock object and both dictionaries are created here, before base initialization;
            // Submit, the response-waiting code and /clearOutbox all use them without null checks.
            simulateFailure = false;

            outboxFileExists = true;
            outboxFileLock = new object();
            responseFlags = new Dictionary<string, ManualResetEvent>();
            responseMessages = new Dictionary<string, OzMessage>();
            base.PerformInitLoadedOrCreated(createAction);
        }

        /// <summary>
        /// Implements <i>Dispose</i>. 
        /// To be meaningfull override this in derived classes.
        /// </summary>
        protected override void SafeDispose()
        {
            this.stopListener();
            base.SafeDispose();
        }

        #endregion

		#region Property access methods

        /// <summary>
        /// Each accessor reads the configuration on every call, so setting changes affect the next
        /// request or connect without rebuilding anything.
        /// </summary>
        protected string baseURL { get { return ConfigOfImpl.BaseURL; } }
        protected string recipientStr { get { return ConfigOfImpl.RecipientName; } }
        protected string originatorStr { get { return ConfigOfImpl.SenderName; } }
        protected string messageDataStr { get { return ConfigOfImpl.MessageDataName; } }
        protected string messageTypeStr { get { return ConfigOfImpl.MessageTypeName; } }
        protected string sentTimeStr { get { return ConfigOfImpl.SentTime; } }
        protected string outboxFileName { get { return Path.Combine(DataDir, "outbox.txt"); } }
        protected bool writeOutboxFile { get { return ConfigOfImpl.SaveOutgoingMessagesToTextFileForPersistency; } }
        private string ResponseTemplate { get { return ConfigOfImpl.ResponseText; } }
        protected bool useBackEndResponse { get { return ConfigOfImpl.WaitForResponseFromBackendApplication; } }

        public override OzDeliveryReportMethod IsDeliveryReportRequested()
        {
            // Delivery reports are requested in report-only mode for messages sent through this
            // connection.
            return OzDeliveryReportMethod.ReportOnly;
        }

        public OzConfigOfC_HTTPServer ConfigOfImpl
        {
            get
            {
                // The as cast yields null if Config is not an OzConfigOfC_HTTPServer, which every
                // accessor above relies on it not being.
                return this.Config as OzConfigOfC_HTTPServer;
            }
        }
        #endregion

        protected override void CreateDefaultConfig()
        {
            Config = new OzConfigOfC_HTTPServer();
        }

        protected override bool IsLogToFile()
        {
            return true;
        }
    }
}
