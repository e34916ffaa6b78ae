/*
 * Connects an SMS server to a remote MMS centre over EAIF, an HTTP-based protocol, in both
 * directions. Outgoing messages go through OnSubmit, which builds an MMSMessage, encodes it and
 * POSTs it with SendRequest to the configured terminating address. Incoming traffic arrives on an
 * HTTP listener that OnConnect starts and OnDisconnect stops. Each request goes through
 * ListenerCallback into ProcessRequest, which treats it either as a delivery report or as a new
 * message. OnConfigure must run before OnConnect and OnSubmit, because it fills in the URLs and
 * credentials they use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Net;
using CyneTra;
using ozConnectionAPI;
using quareZo;
using ozSupportedHttp;

namespace briviLix
{
    public class Main:OzConnectionEventsImpl
    {
        /// <summary>
        /// Serialises ProcessRequest across the concurrent listener callbacks, so requests are
        /// handled one at a time and the shared path field is only written by one thread at once.
        /// </summary>
        readonly object requestLock = new object();
        private BriviLixConfigForm configForm;
        /// <summary>
        /// Created in OnInit only when SmsServer is set; SendRequest reports errors through it.
        /// </summary>
        OzError myError;
        protected ozSupportedHttpListener Listener;
        protected string WsUrl;
        protected string TerminatingAa;
        protected string HttpUserName;
        protected string HttpPassword;

        // Path of the current MMS
        string path = "";

        /// <summary>
        /// Builds the form on the first call and hands back the same instance on every later call.
        /// </summary>
        public override Form OnGetConfigformControl()
        {
            if (configForm == null)
                configForm = new BriviLixConfigForm();
            return configForm;
        }

        public override string OnGetConfigFormControlName()
        {
            return "briviLix.briviLix_ConfigForm";
        }

        public override void OnInit()
        {
            Description.ServiceProviderConnectionName = "EAIF Connection";
            Description.ServiceProviderConnectionDescription = "The EAIF connection allows you to send MMS messages to cellphones. The messages are submitted over the Internet. The messages are submitted using the EAIF protocol.";
            Description.ServiceProviderProtocol = "EAIFMMS";
            Description.ServiceProviderConnectionIcon80X56 = "eaif.gif";
            Description.Page = "IP MMS connections (MMS)";
            Description.LicenceName = "EAI";
            Description.Order = 29;

            // When SmsServer is null, myError stays null.
            if (SmsServer != null)
            {
                myError = new OzError(SmsServer.Logwriter);
            }
        }

        public override string OnGetNiceName()
        {
            return SmsServer.NiceName;
        }

        /// <summary>
        /// Each setting is validated and read into a field. The listening prefix defaults to all
        /// host names on port 8189, and the terminating address defaults to the loopback host on
        /// the same port. The user name and password default to empty strings, and an empty user
        /// name makes SendRequest keep the default credentials.
        /// </summary>
        public override void OnConfigure(ozHashtable settings, StringBuilder error)
        {
            OzValueProperties prop;

            prop = OzValueValidator.CheckValue(SmsServer.Logwriter, "tbListeningAddress", settings, null, "http://+:8189/", true, true, false, new OzValueCheckType(OzValueValidator.ValueCheckGeneral), false, error);
            WsUrl = prop.GetStringParamValue;

            prop = OzValueValidator.CheckValue(SmsServer.Logwriter, "TbTerminatingAA", settings, null, "http://127.0.0.1:8189/", true, true, false, new OzValueCheckType(OzValueValidator.ValueCheckGeneral), false, error);
            TerminatingAa = prop.GetStringParamValue;

            prop = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "HTTPUserName", settings, "", error);
            HttpUserName = prop.GetStringParamValue;

            prop = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "PasswordHTTP", settings, "", error);
            HttpPassword = prop.GetStringParamValue;
        }

        /// <summary>
        /// Returns 0 when the centre answered 204 No Content with an empty body, and 2 when sending
        /// succeeded but reading the response threw, which SendRequest reports as "-". Every other
        /// case returns 1: a connection or write failure, a non-204 status, or a 204 with a
        /// non-empty body.
        /// </summary>
        public override int OnSubmit(OzConnectionSMS env, ref int errorCode, ref string errorMessage)
        {
            string response;
            // The message content is kept under InstanceDir/MMS/<MessageId>, and the transaction
            // id is random for each submit.
            MMSMessage mms = new MMSMessage(SmsServer.InstanceDir + CyneTraStrings.FileSep + "MMS" + CyneTraStrings.FileSep + env.MessageId, env.Sender, env.Receiver, env.MessageData);
            mms.hMessageId = env.MessageId;
            mms.hTransactionId = CyneTraStrings.RandomString();
            byte[] postData = EaifEncoder.EncodeMessage(mms);

            var headers = new []
                              {
                                  "x-nokia-mmsc-message-id: " + mms.hMessageId + "\r\n",
                                  "x-nokia-mmsc-version: 1.1\r\n",
                                  "x-nokia-mmsc-message-type: MultiMediaMessage\r\n"
                              };

            if (SendRequest(TerminatingAa, "application/vnd.wap.mms-message", headers, postData, out response, ref errorMessage))
            {
                if (response == "")
                    return 0;

                if (response == "-")
                    return 2;
            }

            return 1;
        }

        /// <summary>
        /// Returns true only when a response was received with status 204, or when GetResponse or
        /// the body read threw. In the second case response is "-". On every other path response is
        /// empty and the result is false. errorMessage is set only when the outer catch fires.
        /// </summary>
        private bool SendRequest(string urlBase, string contentType, IEnumerable<string> headers, byte[] postData, out string response, ref string errorMessage)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(urlBase);
                request.Credentials = CredentialCache.DefaultCredentials;
                request.UserAgent = "Ozeki NG SMS Gateway (www.ozekisms.example)";
                request.Method = "POST";
                // Keep-alive is off and the 100-continue handshake is disabled, so each submit
                // opens its own connection and sends the body at once without waiting for an
                // interim reply.
                request.KeepAlive = false;
                request.Accept = "text/html, image/gif, image/jpeg, *; q=.2, */*; q=.2";
                request.ServicePoint.Expect100Continue = false;
                request.ContentType = contentType;
                request.MediaType = contentType;

                // Explicit credentials replace the default ones only when a user name is
                // configured.
                if (HttpUserName != "")
                    request.Credentials = new NetworkCredential(HttpUserName, HttpPassword);

                foreach (var header in headers)
                {
                    request.Headers.Add(header);
                }

                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(postData, 0, postData.Length);
                    requestStream.Flush();
                }

                HttpWebResponse webResponse;
                // This inner catch is separate from the outer one, so a failure after the body was
                // sent is reported as "-" and not as a plain failure.
                try
                {
                    webResponse = (HttpWebResponse)request.GetResponse();

                    Stream responsestream = webResponse.GetResponseStream();
                    if (responsestream != null)
                    {
                        using (StreamReader sr = new StreamReader(responsestream))
                        {
                            response = sr.ReadToEnd();
                        }
                    }
                    else
                        response = "";
                }
                catch (Exception e)
                {
                    // When OnInit ran without an SmsServer, myError is null here, and the
                    // resulting exception is caught by the outer handler.
                    myError.Report(OzError.ERROR_HTTP_CANNOTCONNECT, "URL", urlBase, "MSG", e.Message);
                    response = "-";
                    return true;
                }

                // The request is logged only after a response was received, with the body decoded
                // as ASCII.
                if (SmsServer.CanLogComm)
                {
                    string s = request.Method + " " + request.RequestUri + CyneTraStrings.Eol;
                    s += (request.Headers.ToString());
                    s += (Encoding.ASCII.GetString(postData));
                    SmsServer.Logwriter.Log("<-", s);
                }

                if (webResponse.StatusCode == HttpStatusCode.NoContent)
                    return true;

                response = "";
                return false;
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                myError.Report(OzError.ERROR_HTTP_CANNOTCONNECT, "URL", urlBase, "MSG", e.Message);
                response = "";
                return false;
            }
        }

        /// <summary>
        /// Any existing listener is torn down first so that reconnecting does not leave an old one
        /// bound. Twenty asynchronous accepts are then queued so several requests can wait at once.
        /// Returns 1 on success and 0 after logging the failure.
        /// </summary>
        public override int OnConnect()
        {
            try
            {
                UnregisterWebserver();
                Listener = new ozSupportedHttpListener();
                Listener.Prefixes.Add(WsUrl);
                Listener.Start();
                for (int i = 0; i < 20; i++)
                    Listener.BeginGetContext(ListenerCallback, Listener);
                return 1;
            }
            catch (Exception e)
            {
                SmsServer.Logwriter.Log(e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Each callback queues a replacement accept in the finally block, even when EndGetContext
        /// throws, which keeps twenty accepts pending. Exceptions from ProcessRequest are swallowed
        /// and the response is still closed. If Listener was cleared after the null check,
        /// re-queuing throws and the outer catch ends the callback quietly.
        /// </summary>
        void ListenerCallback(IAsyncResult result)
        {
            if (Listener == null)
                return;
            ozSupportedHttpListener listener = (ozSupportedHttpListener)result.AsyncState;
            if (!listener.IsListening)
                return;
            try
            {
                lock (requestLock)
                {
                    ozSupportedHttpListenerContext context;
                    try
                    {
                        context = listener.EndGetContext(result);
                    }
                    finally
                    {
                        Listener.BeginGetContext(ListenerCallback, Listener);
                    }
                    try
                    {
                            ProcessRequest(context);
                    }
                    catch (Exception)
                    {}
                    context.Response.Close();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// A request whose message-type header is missing throws at the ToLowerInvariant call, and
        /// ListenerCallback then just closes the response.
        /// </summary>
        protected virtual void ProcessRequest(ozSupportedHttpListenerContext context)
        {
            // The header value is compared after lowercasing and removing spaces, so "Delivery
            // Report" also counts as a delivery report.
            if (context.Request.Headers["x-nokia-mmsc-message-type"].ToLowerInvariant().Replace(" ", "") ==
                "deliveryreport")
            {
                // The whole body is buffered before the reply is sent. The 204 acknowledgement
                // with the echoed message id therefore goes out before decoding, and the sender is
                // acknowledged even if decoding later throws.
                var ms = new MemoryStream();
                var reader = new BinaryReader(context.Request.InputStream);
                var buffer = new byte[1024];
                int read;
                while ((read = reader.Read(buffer, 0, 1024)) != 0)
                    ms.Write(buffer, 0, read);
                reader.Close();
                ms.Seek(0, SeekOrigin.Begin);
                context.Response.MSBase.KeepAlive = false;
                context.Response.StatusCode = (int)HttpStatusCode.NoContent;
                context.Response.AddHeader("x-nokia-mmsc-message-id", context.Request.Headers["x-nokia-mmsc-message-id"]);
                context.Response.AddHeader("x-nokia-mmsc-version", "1.1");
                context.Response.OutputStream.Close();

                var dr = EaifDecoder.DecodeReport(ms.ToArray());

                // Fields missing from the decoded report are filled from the request headers. For
                // example, a from header of "+123456/TYPE=PLMN" is lowercased and becomes
                // "+123456".
                if (dr.ReferenceMessageId==null) 
                    dr.ReferenceMessageId = context.Request.Headers["x-nokia-mmsc-message-id"];

                if (dr.Receiver==null)
                    dr.Receiver = context.Request.Headers["x-nokia-mmsc-to"].ToLowerInvariant().Replace("/type=plmn", "");

                if (dr.Sender==null)
                    dr.Sender = context.Request.Headers["x-nokia-mmsc-from"].ToLowerInvariant().Replace("/type=plmn", "");

                SmsServer.DeliveryReportReceived(dr);
                return;
            }

            var e = new OzConnectionSMS();
            var s = new StringBuilder();
            // Every incoming message gets a fresh GUID, which names its directory under ExeDir/MMS
            // and becomes its MessageId.
            var messageId = Guid.NewGuid().ToString();
            path = SmsServer.ExeDir + CyneTraStrings.FileSep + "MMS" + CyneTraStrings.FileSep + messageId;
            CyneTraWindows.OzCreateDirIfNe(path);
            MMSMessage item = null;

            try
            {
                var ms = new MemoryStream();
                var reader = new BinaryReader(context.Request.InputStream);
                // The raw request body is first written unchanged to mms.txt in the message
                // directory, and then decoded with that directory passed in.
                var writer = new BinaryWriter(new FileStream(path + CyneTraStrings.FileSep + "mms.txt", FileMode.Create));
                byte[] buffer = new byte[1024];
                int read;
                while ((read = reader.Read(buffer, 0, 1024)) != 0)
                    ms.Write(buffer, 0, read);
                reader.Close();
                ms.Seek(0, SeekOrigin.Begin);
                byte[] recieved = ms.ToArray();
                writer.Write(recieved, 0, recieved.Length);
                writer.Close();

                item = EaifDecoder.DecodeMessage(recieved, path);
                item.hMessageId = messageId;

                e.Receiver = item.getRecipient();
                // Unlike the delivery-report path, no lowercasing is done here, so only the exact
                // uppercase "/TYPE=PLMN" suffix is stripped.
                e.Sender = item.hFrom != null ? item.hFrom.Replace("/TYPE=PLMN", "") : "";
                e.MessageId = item.hMessageId;
                // The centre's own message id is kept as CallbackId and echoed in the reply
                // header.
                e.CallbackId = context.Request.Headers["x-nokia-mmsc-message-id"];
                e.MessageType = "MMS:XML";
                e.MessageData = EaifDecoder.Mms2MessageData(item);

                SmsServer.MessageReceived(e);
            }
            catch (Exception ex)
            {
                SmsServer.Logwriter.Log(ex.Message);
                context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                if (item != null)
                {
                    var rep = EaifEncoder.EncodeReport(item);
                    context.Response.OutputStream.Write(rep, 0, rep.Length);
                    context.Response.OutputStream.Close();
                }
                return;
            }

            if (SmsServer.CanLogComm)
            {
               SmsServer.Logwriter.LogHttpRequest(context, s, "");
            }
            // On success the reply is a 204 that echoes the centre's message id, as in the
            // delivery-report path.
            context.Response.StatusCode = (int)HttpStatusCode.NoContent;
            context.Response.AddHeader("x-nokia-mmsc-message-id", e.CallbackId);
            context.Response.AddHeader("x-nokia-mmsc-version", "1.1");
            var builder = new StringBuilder("");
            context.Response.OutputStream.Close();
            if (SmsServer.CanLogComm)
            {
                string logstring = builder.ToString();
                SmsServer.Logwriter.LogHttpResponse(context, s, logstring);
            }
        }
        
        /// <summary>
        /// Stops and closes the listener, then clears the field. Callbacks that are still pending
        /// see the null field and return without re-queuing.
        /// </summary>
        void UnregisterWebserver()
        {
            if (Listener != null)
            {
                Listener.Stop();
                Listener.Prefixes.Remove(WsUrl);
                Listener.Close();
                Listener = null;
            }
        }

        /// <summary>
        /// Exceptions from shutting down the listener are swallowed, so disconnecting never throws.
        /// </summary>
        public override void OnDisconnect()
        {
            try
            {
                UnregisterWebserver();
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Error reporter for this connection. Its codes are offsets from 4850, so
    /// ERROR_HTTP_CANNOTCONNECT is 4853 and ERROR_CLIENT_REQUEST is 4854.
    /// </summary>
    internal class OzError: OzErrorLog
    {
        const int ERROR_BASE = 4850;
        public const int ERROR_HTTP_CANNOTCONNECT = ERROR_BASE + 3;
        public const int ERROR_CLIENT_REQUEST = ERROR_BASE + 4;
        public OzError(OzLogger defaultLogger)
            : base(defaultLogger)
        { }

        /// <summary>
        /// Returns false for every code, including the two defined here, and the warning and info
        /// checks below do the same.
        /// </summary>
        public override bool IsError(int errorCode)
        {
            return false;
        }

        public override bool IsWarning(int errorCode)
        {
            return false;
        }

        public override bool IsInfo(int errorCode)
        {
            return false;
        }
    }
}
