/*
 * Runs an SMS connection for a host server: outgoing messages go to a configured provider URL as
 * HTTP requests, and a local HTTP listener takes callbacks carrying delivery reports or incoming
 * messages. The host is expected to call OnInit first, which creates the error manager.
 * OnConfigure then copies the validated settings into fields, and OnConnect uses them to start the
 * listener. After that, OnSubmit runs once per outgoing message and ListenerCallback once per
 * incoming request. The listener field is shared by OnConnect, ListenerCallback and
 * UnregisterWebserver, and its being null is the signal that callbacks must stop.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Collections;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using ozConnectionAPI;
using ozSupportedHttp;
using CyneTra;
using quareZo;

namespace renreTia
{
  /// <summary>
  /// The host calls the overridden members below; none of them is called from inside this class
  /// except through the listener callbacks that OnConnect registers.
  /// </summary>
  public class Main : OzConnectionEventsImpl
  {
    // web server for receiving callbacks
    private ozSupportedHttpListener listener;
    /// <summary>
    /// Created on first request by OnGetConfigformControl and reused after that, so the same form
    /// instance is handed back every time.
    /// </summary>
    private RenreTiaConfigForm configForm;
    // error manager
    private OzError myError;
    // the url of the Egg service provider
    private string providerUrl;
    // listen address
    private string callbackUrl;
    // the username used for logging in to Egg service
    private string account;
    // the password used to send SMS
    private string key;
    // use Post method to send request?
    private Boolean usePost;
    // use authentication when connecting to Egg server?
    private Boolean useAuth;
    // the name of authentication method
    private string authMethod;
    // the username for authentication
    private string authUsername;
    // the password of the account used to login to Egg server
    private string authPassword;
    // use proxy server to connect to Egg server
    private Boolean useProxy;
    // url of the proxy server
    private string proxyHost;
    // username for the proxy server
    private string proxyUsername;
    // password for the proxy server
    private string proxyPassword;
    // use client SSL certificate (only usable in https mode)
    private Boolean useCert;
    // client certificate file (only usable in https mode)
    private string certFile;
    // password for client certificate
    private string certPass;
    // the object used for synchronization when handling http requests
    private readonly object requestLock = new object();

    // called when the service opens connection with SMS server
    public override int OnConnect()
    {
      // Any failure while starting the listener, such as a bad prefix or a port already in use, is
      // caught here, so OnConnect returns 0 instead of throwing.
      try
      {
        // killing previous server
        UnregisterWebserver();
        // creating new web server instance
        listener = new ozSupportedHttpListener();
        // the address the server is listening to
        listener.Prefixes.Add(callbackUrl);
        // Because UnregisterWebserver ran first, a repeated OnConnect never leaves an earlier
        // listener running next to the new one.
        listener.Start();
        // defining the maximum number of concurrent threads
        const int maxThreadCount = 20;
        // Twenty accepts are queued at once, and each ListenerCallback queues a replacement in its
        // finally block, so the number waiting stays at 20 while the listener runs. The handling
        // itself is still serialized by requestLock.
        for (int i = 0; i < maxThreadCount; i++)
        {
          listener.BeginGetContext(ListenerCallback, listener);
        }
        // 1 is returned only when the listener started and all accepts were queued; the catch
        // below returns 0.
        return 1;
      }
      catch (Exception ex)
      {
        // Only the exception message is logged; no error code is reported through myError for
        // connection failures.
        SmsServer.Logwriter.Log(ex.Message);
        return 0;
      }
    }

    // This method is called when the settings form for the service is shown.
    // This form can be used to configure the driver.
    public override Form OnGetConfigformControl()
    {
      // create if it is not yet created
      return configForm ?? (configForm = new RenreTiaConfigForm());
    }

    // the class name of the configuration form
    public override string OnGetConfigFormControlName()
    {
      return "renreTia.renreTia_ConfigForm";
    }

    // set details about the service provider
    // so provider can be identified and editor for injecting configuration can be selected
    public override void OnInit()
    {
      // These are fixed description values for the host and do not depend on anything set in
      // OnConfigure.
      Description.ServiceProviderConnectionName = "Philippines, Egg Connection";
      Description.ServiceProviderConnectionDescription = "This connections allows you to EGG in Philippines for sending and receiving SMS messages over the Internet.";
      Description.ServiceProviderProtocol = "Egg";
      Description.ServiceProviderConnectionIcon80X56 = "httpclient.gif";
      Description.Page = "IP SMS connections, service provider specific (SMS)";
      Description.LicenceName = "EGG";
      Description.Order = 29;
      // create the error manager from Smsserver object
      if (SmsServer != null)
      {
        // myError is only created here, so the Report calls in OnSubmit, ProcessRequest,
        // ParseResponse and LoadFileAsString rely on OnInit having run with SmsServer set.
        myError = new OzError(SmsServer.Logwriter);
      }
    }

    // the title, that shows in the 'Connect' menu's tooltip
    public override string OnGetNiceName()
    {
      // Before OnConfigure has run, providerUrl is null, and string concatenation turns it into an
      // empty string, so the title ends with " at ".
      return SmsServer.NiceName + " at " + providerUrl;
    }

    // getting all connection parameters
    // settings: all parameters collected from the user interface
    public override void OnConfigure(ozHashtable settings, StringBuilder error)
    {
      // for all parameters: value type checks and default values are used
      // (e.g. in case of a missing parameter it will be substituted with the default values)
      // validate value for URL, add default value if user didn't specify
      OzValueProperties valueHandler = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbProviderUrl", settings, 
        // default URL value
        "http://www.egg.ph/api/client.php", 
        // product to add the error message
        error);
      // The same valueHandler variable is reused for every setting, so each result is copied into
      // its field straight away, before the next check replaces it.
      this.providerUrl = valueHandler.GetStringParamValue;
      // namespace prefix to listen to
      // validate  add default value if not specified
      valueHandler = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbCallbackUrl", settings, 
        // default value
        "http://+:8080/EggCallback/",
        // product to add the error message
        error);
      // callbackUrl is read by OnConnect to add the listener prefix and by UnregisterWebserver to
      // remove it, so it has to be set before the connection starts.
      this.callbackUrl = valueHandler.GetStringParamValue;
      // username used to log in Egg server
      // validate  add default value if not specified
      valueHandler = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbAccount", settings, 
        // default value
        "", 
        // product to add the error message
        error);
      // account and key are sent as the account and key parameters of every outgoing request.
      this.account = valueHandler.GetStringParamValue;
      // the password used to send SMS
      // validate  add default value if not specified
      valueHandler = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbKey", settings, 
        // default value
        "",
        // product to add the error message
        error);
      // An empty key or account is still accepted here; the provider's reply to such a request is
      // sorted by ParseResponse.
      this.key = valueHandler.GetStringParamValue;
      // define the list of possible values
      ArrayList typeList = new ArrayList
      {
        "Get",
        "Post"
      };
      // validate http request type, add "Get" if not specified
      valueHandler = OzValueValidator.CheckValue(SmsServer.Logwriter, "gbRequestMethod", settings, typeList,
        // default value
        "Get",
        // there is no default parameter value
        false,
        // null allowed
        false,
        // not range check on integers
        false,
        // string value type
        OzValueValidator.ValueCheckGeneral,
        // do not display form or error message when value isn't set in the settings hashtable
        false,
        // product to add the error message
        error);
      // The comparison ignores case, so "post" or "POST" also select POST; any other value,
      // including "Get", leaves GET. OnSubmit can still force POST for message types handled in
      // its default case.
      this.usePost = valueHandler.GetStringParamValue.ToUpper() == "POST";
      // check if authentication shall be used when connecting to service provider
      // validate  add default value if not specified
      valueHandler = OzValueValidator.CheckValueOnOffOff(SmsServer.Logwriter, "cbAuth", settings,
        // product to add the error message
        error);
      // When this is false, OnSubmit sets no credentials, even if a username and password were
      // given.
      this.useAuth = valueHandler.GetBoolParamValue;
      // the name of authentication method
      string[] authMethods = { "", "Basic", "Digest" };
      // validate method type, set empty value as default type
      valueHandler = OzValueValidator.CheckValue(SmsServer.Logwriter, "cbAuthMethod", settings, new ArrayList(authMethods),
        // default value
        "",
        // there is default parameter value
        true,
        // null allowed
        false,
        // not range check on integers
        false,
        // string value type
        OzValueValidator.ValueCheckGeneral,
        // do not display form or error message when value isn't set in the settings hashtable
        false,
        // product to add the error message
        error);
      // The value is lower-cased before "none" is removed, so "None" becomes an empty string and
      // "Basic" becomes "basic".
      this.authMethod = valueHandler.GetStringParamValue.ToLower().Replace("none", "");
      // the username of the account which is used for authentication
      // validate  add default value if not specified
      valueHandler = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbAuthUsername", settings, 
        // default value
        "",
        // product to add the error message
        error);
      // authUsername and authPassword are only sent when useAuth is true; OnSubmit turns them into
      // a NetworkCredential.
      this.authUsername = valueHandler.GetStringParamValue;
      // the password of the account which is used for authentication
      // validate  add default value if not specified
      valueHandler = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbAuthPassword", settings, 
        // default value
        "",
        // product to add the error message
        error);
      this.authPassword = valueHandler.GetStringParamValue;
      // use proxy server to connect to Egg server
      // validate  add default value if not specified
      valueHandler = OzValueValidator.CheckValueOnOffOff(SmsServer.Logwriter, "cbProxy", settings,
        // product to add the error message
        error);
      // Only when this is true does OnSubmit parse proxyHost into a Uri, so an empty or malformed
      // host fails only at send time, inside OnSubmit's catch.
      this.useProxy = valueHandler.GetBoolParamValue;
      // validate proxy server address, add default value if user didn't specify
      valueHandler = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbProxyHost", settings, 
        // default URL value
        "", 
        // product to add the error message
        error);
      this.proxyHost = valueHandler.GetStringParamValue;
      // validate username for proxy server, add default value if user didn't specify
      valueHandler = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbProxyUsername", settings, 
        // default URL value
        "", 
        // product to add the error message
        error);
      this.proxyUsername = valueHandler.GetStringParamValue;
      // validate password for proxy server, add default value if user didn't specify
      valueHandler = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbProxyPassword", settings, 
        // default URL value
        "", 
        // product to add the error message
        error);
      this.proxyPassword = valueHandler.GetStringParamValue;
      // check if ssl certificate shall be used when connecting to service provider
      // validate  add default value if not specified
      valueHandler = OzValueValidator.CheckValueOnOffOff(SmsServer.Logwriter, "cbCert", settings,
        // product to add the error message
        error);
      // When useCert is true, OnSubmit loads certFile on every send. It uses certPass only when it
      // is not empty.
      this.useCert = valueHandler.GetBoolParamValue;
      // validate certificate file name, add default value if user didn't specify
      valueHandler = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbCertFile", settings, 
        // default URL value
        "", 
        // product to add the error message
        error);
      this.certFile = valueHandler.GetStringParamValue;
      // validate certificate password, add default value if user didn't specify
      valueHandler = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tbCertPass", settings, 
        // default URL value
        "", 
        // product to add the error message
        error);
      this.certPass = valueHandler.GetStringParamValue;
    }

    // Message is in the "env" object.
    // Try to send it to the recipient.
    public override int OnSubmit(OzConnectionSMS env, ref int errorCode, ref string errorMessage)
    {
      // Every failure in this method, including a bad proxy URI, an unreadable certificate or a
      // network error, ends in the catch below, which sets errorCode and errorMessage and returns
      // 3.
      try
      {
        // checks if POST method is used when connecting to Egg server
        bool isPost = usePost;
        // url of the service provider to send data to
        string url = providerUrl;

        // parameters to add to the request
        StringBuilder data = new StringBuilder();
        // add unique identifier to the query string which identifies the SMS being sent out
        data.Append("transid=" + CyneTraStrings.UrlEncode(env.MessageId));
        // add account name used to login to the Egg server
        data.Append("&account=" + CyneTraStrings.UrlEncode(account));
        // add account plain password used to send SMS to the Egg server
        data.Append("&key=" + CyneTraStrings.UrlEncode(key));
        // add recipient number
        data.Append("&c_mobid=" + CyneTraStrings.UrlEncode(env.Receiver));

        // send a text message
        switch (env.MessageType)
        {
          // Text content is URL-encoded like the other fields, so spaces and ampersands in the
          // message cannot break the parameter list.
          case "SMS:TEXT":
            data.Append("&c_subject=" + CyneTraStrings.UrlEncode(env.MessageData));
            break;
          // Ringtone content is appended exactly as stored in MessageData, without URL encoding,
          // unlike the text case.
          case "SMS:RINGTONE":
          case "SMS:BINARY:RINGTONE":
            data.Append("&channel=S&c_type=TONE");
            data.Append("&content=" + env.MessageData);
            break;
          // Logo content is also appended exactly as stored, with only the channel and type
          // parameters differing from the ringtone case.
          case "SMS:OPLOGO":
          case "SMS:BINARY:OPLOGO":
            data.Append("&channel=S&c_type=PICMSG");
            data.Append("&content=" + env.MessageData);
            break;
          // Every message type not listed above is handled as an MMS, and isPost is forced to true
          // whatever the configured method. This keeps the larger attachment data out of the query
          // string.
          default:
            isPost = true;
            // The MMS is loaded from the instance directory under an MMS folder, in a subfolder or
            // file named by the message id, joined with the platform's file separator.
            MMSMessage msg = new MMSMessage(SmsServer.InstanceDir + CyneTraStrings.FileSep + "MMS" + CyneTraStrings.FileSep + env.MessageId, env.Sender, env.Receiver, env.MessageData);
            data.Append("&c_subject=" + msg.subject);
            // Attachment parameters are only added when there are at least two attachments. With
            // zero or one, the request carries only the subject and the common fields.
            if (msg.attachments.Count > 1)
            {
              // The first attachment's file contents, with line breaks stripped by
              // LoadFileAsString, become c_url; if the file cannot be read, c_url is sent empty.
              MMSMessageAttachment attachment = (MMSMessageAttachment)msg.attachments[0];
              data.Append("&c_url=" + LoadFileAsString(attachment.getFullPath()));
              // check the content type of the attachment
              attachment = (MMSMessageAttachment)msg.attachments[1];
              // The second attachment supplies only its content type, which becomes c_type.
              data.Append("&channel=M&c_type=" + attachment.contentType);
            }
            break;
        }

        // add parameters to query string when data is sent with http GET method
        if (!isPost)
        {
          // For GET the whole parameter string becomes the query. For example, transid, account,
          // key, c_mobid and c_subject become
          // url?transid=...&account=...&key=...&c_mobid=...&c_subject=....
          url = url + "?" + data;
        }

        // create HTTP request
        HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(url);
        // set request method
        httpRequest.Method = (isPost ? "POST" : "GET");
        // request data is form url encoded
        httpRequest.ContentType = "application/x-www-form-urlencoded";
        // request data is not chunked
        httpRequest.SendChunked = false;
        // set user agent
        httpRequest.UserAgent = "Ozeki NG SMS Gateway (www.ozekisms.com)";
        // not to keep TCP connection open
        httpRequest.KeepAlive = false;
        // set if 100-continue shall be used when posting data to Egg server
        httpRequest.ServicePoint.Expect100Continue = false;
        // the maximum number of connections to allow to a server object
        httpRequest.ServicePoint.ConnectionLimit = 50;
        // use authentication if needed
        if (useAuth)
        {
          // add username and password to HTTP header
          httpRequest.Credentials = new NetworkCredential(authUsername, authPassword);
        }

        // use proxy server if needed
        if (useProxy)
        {
          NetworkCredential proxyCredentials = new NetworkCredential(proxyUsername, proxyPassword);
          WebProxy proxyObject = new WebProxy(new Uri(proxyHost))
          {
            BypassProxyOnLocal = true,
            Credentials = proxyCredentials
          };
          httpRequest.Proxy = proxyObject;
        }

        // use SSL certificate when sending request over https
        if (useCert)
        {
          X509Certificate2 clientCertificate = certPass == "" ? new X509Certificate2(certFile) : new X509Certificate2(certFile, certPass);
          // the http request will contain the client certificate
          httpRequest.ClientCertificates.Add(clientCertificate);
        }

        // encode query string for HTTP POST method
        byte[] byteArray = new byte[0];
        // For POST the same parameter string is sent as the body, so the provider sees identical
        // fields for either method; for GET, byteArray stays empty.
        if (isPost)
        {
          // encode request data to be equiv. with data transferred via GET method
          byteArray = Encoding.UTF8.GetBytes(data.ToString());
          // set the content length
          httpRequest.ContentLength = byteArray.Length;
          // get a stream to write request data to
          Stream dataStream = httpRequest.GetRequestStream();
          // ContentLength is set before the request stream is opened, as HttpWebRequest requires
          // when SendChunked is false.
          dataStream.Write(byteArray, 0, byteArray.Length);
          // close stream
          dataStream.Close();
        }
        // log request when comm logging is enabled
        if (SmsServer.CanLogComm)
        {
          // The logged text is the request line, the headers and the body; for GET the body part
          // is empty because byteArray was never filled.
          string request = httpRequest.Method + " " + httpRequest.RequestUri + " HTTP/" + httpRequest.ProtocolVersion + CyneTraStrings.Eol;
          request += httpRequest.Headers;
          request += Encoding.UTF8.GetString(byteArray);
          SmsServer.Logwriter.Log("<- ", request);
        }

        // get the response from the server
        HttpWebResponse responseObject = (HttpWebResponse)httpRequest.GetResponse();
        // The response stream is read in full before parsing. The response object itself is not
        // wrapped in a using block here.
        Stream dataStreamResponse = responseObject.GetResponseStream();
        if (dataStreamResponse == null)
        {
          // With no response stream there is nothing to parse, and the method returns 1 without
          // calling myError.
          return 1;
        }
        // The reply is read in full so that both parsing and logging can use the same text.
        string response;
        using (StreamReader reader = new StreamReader(dataStreamResponse))
        {
          // get response
          response = reader.ReadToEnd();
        }
        // get the status of http response
        RequestResponse result = ParseResponse(response.TrimStart());
        // log response when comm logging is enabled
        if (SmsServer.CanLogComm)
        {
          // The status code is cast to int so the log shows the number, such as 200, rather than
          // the enum name.
          string responseText = "HTTP " + (int)responseObject.StatusCode + " " + responseObject.StatusDescription + CyneTraStrings.Eol;
          responseText += responseObject.Headers;
          responseText += response;
          SmsServer.Logwriter.Log("-> ", responseText);
        }
        // check the status sent back by the service provider
        if (result == 0)
        {
          // 0 is returned only when ParseResponse yields the enum value equal to zero; every other
          // parsed status falls through to the report and return 1 below.
          return 0;
        }

        // to display the error code delegate it and error setting to the error manager object
        myError.Report(4606, "URL", providerUrl, "MSG", response);
        // Replies that are not a zero status, such as one starting with "97", are reported with
        // the provider URL and the raw reply text and return 1. The ref error values stay
        // unchanged on this path.
        return 1;
      }
      catch (Exception ex)
      {
        // error code and error message are assigned
        errorCode = 4607;
        // the failure reason is stored in the error message
        errorMessage = ex.Message;
        // delegate texts to the manager class
        myError.Report(4606, "URL", providerUrl, "MSG", ex.Message);
        // Only this exception path sets errorCode and errorMessage for the caller and returns 3.
        return 3;
      }
    }

    // process http requests
    protected void ListenerCallback(IAsyncResult result)
    {
      // skip if the driver is not running
      if (listener == null)
      {
        // listener is null after UnregisterWebserver, so callbacks that finish after a disconnect
        // end here without queuing another accept.
        return;
      }

      // get http listener
      ozSupportedHttpListener tmpListener = (ozSupportedHttpListener)result.AsyncState;

      // skip if the callback server is not running
      if (!tmpListener.IsListening)
      {
        // A stopped listener may still complete outstanding accepts; they are dropped here instead
        // of calling EndGetContext.
        return;
      }

      // The outer catch swallows everything, including a failed EndGetContext, so an exception
      // never leaves the callback thread.
      try
      {
        // lock required resources
        lock (requestLock)
        {
          // HttpListenerContext
          ozSupportedHttpListenerContext context;
          // The finally block queues the replacement accept even when EndGetContext throws, which
          // keeps the number of pending accepts constant.
          try
          {
            context = tmpListener.EndGetContext(result);
          }
          finally
          {
            // wait for next request
            listener.BeginGetContext(ListenerCallback, listener);
          }
          // Processing errors are swallowed so that the response below is always closed and the
          // caller's connection is released.
          try
          {
            // processing logics
            ProcessRequest(context);
          }
          catch (Exception)
          {
            // ignored
          }
          // closing response object
          context.Response.Close();
        }
      }
      catch (Exception)
      {
        // ignored
      }
    }

    // process http request
    protected void ProcessRequest(ozSupportedHttpListenerContext context)
    {
      // log http request if enabled
      if (SmsServer.CanLogComm)
      {
        // Only the request URL is logged, not the headers or body.
        SmsServer.Logwriter.Log("-> ", context.Request.Url.ToString());
      }
      // parse http query string to get request parameters
      ozHashtable hashtable = new ozHashtable();
      // Query or form parameters are copied into the hashtable; the code below assumes their
      // values are strings.
      hashtable.FromHttpRequest(context);
      // a status code means a delivery report
      if (hashtable.ContainsKey("status_code"))
      {
        // process delivery report
        try
        {
          // The presence of status_code marks a delivery report; any request without it is handled
          // as an incoming message in the else branch.
          OzConnectionDeliveryReport report = new OzConnectionDeliveryReport
          {
            ReferenceMessageId = (string)hashtable["transid"],
            ReceivedTime = DateTime.Now,
            SentTime = DateTime.Now,
            Sender = string.Empty,
            Receiver = string.Empty
          };
          // A status_code that is not an integer makes int.Parse throw, and the outer catch then
          // logs and reports it. A missing transid leaves ReferenceMessageId null.
          switch (int.Parse((string)hashtable["status_code"]))
          {
            // All messages have been sent
            case 0:
              // Only 0, -1 and 1 are mapped. Any other number leaves StatusCode and StatusMessage
              // at their defaults, and the report is still passed on.
              report.StatusCode = DeliveryStatus.OZ_DELIVERY_STATUS_OK;
              report.StatusMessage = "Successful";
              break;
            // Timeout/Telco Error
            case -1:
              report.StatusCode = DeliveryStatus.OZ_DELIVERY_STATUS_FAILED;
              report.StatusMessage = "Timeout/Telco Error";
              break;
            // Insufficient Credits (For Prepaid)
            case 1:
              report.StatusCode = DeliveryStatus.OZ_DELIVERY_STATUS_FAILED;
              report.StatusMessage = "Failed (insufficient balance)";
              break;
          }
          // pass the object to .net connection's function to handle with delivery report
          try
          {
            // received delivery report object is passed to the driver API function
            SmsServer.DeliveryReportReceived(report);
          }
          catch (Exception)
          {
            // A failure inside the host's handler is reported with the same code as a malformed
            // request, so the two cannot be told apart from the code alone.
            myError.Report(4601);
          }
        }
        catch (Exception ex)
        {
          if (SmsServer.CanLogComm)
          {
            // The exception text is only logged when comm logging is on; the error report below is
            // made either way.
            SmsServer.Logwriter.Log("->", ex.Message);
          }
          // the corrupted SMS will get a fixed error code, useful for the support
          myError.Report(4601);
        }
      }
      else
      {
        // process received message
        try
        {
          // Each field is only set when its parameter is present; missing ones keep whatever the
          // OzConnectionSMS constructor gives them.
          OzConnectionSMS report = new OzConnectionSMS();
          // transaction id
          if (hashtable.Contains("transid"))
          {
            // The provider's transid is stored as CallbackId on incoming messages, while delivery
            // reports use it as ReferenceMessageId.
            report.CallbackId = (string)hashtable["transid"];
          }

          // time received
          if (hashtable.Contains("time_rcvd"))
          {
            // The value is read as fixed-width digits: four for the year, then two each for month,
            // day, hour, minute and second, 14 characters in all. A shorter string makes Substring
            // throw, and a non-numeric or out-of-range part makes int.Parse or the DateTime
            // constructor throw; either way the outer catch handles it.
            string timeRcvd = (string)hashtable["time_rcvd"];
            int year = int.Parse(timeRcvd.Substring(0, 4));
            int month = int.Parse(timeRcvd.Substring(4, 2));
            int day = int.Parse(timeRcvd.Substring(6, 2));
            int hour = int.Parse(timeRcvd.Substring(8, 2));
            int minute = int.Parse(timeRcvd.Substring(10, 2));
            int second = int.Parse(timeRcvd.Substring(12, 2));
            report.ReceivedTime = new DateTime(year, month, day, hour, minute, second);
            // Incoming messages carry only one time, so the sent time is copied from the received
            // time.
            report.SentTime = report.ReceivedTime;
          }

          // telephone number where the message was sent from
          if (hashtable.Contains("c_mobid"))
          {
            // c_mobid is the sender here, the reverse of OnSubmit, which sends the recipient under
            // the same name.
            report.Sender = (string)hashtable["c_mobid"];
          }

          // telephone number where the message was sent to
          if (hashtable.Contains("shortcode"))
          {
            report.Receiver = (string)hashtable["shortcode"];
          }
          // received message content
          if (hashtable.Contains("message"))
          {
            // The message text is passed through UrlDecode after the hashtable has been built.
            report.MessageData = CyneTraStrings.UrlDecode((string)hashtable["message"]);
          }

          // pass the object to .net connection's function to handle with received message
          try
          {
            // received message object is passed to the driver API function
            SmsServer.MessageReceived(report);
          }
          catch (Exception)
          {
            // A failure inside the host's message handler is reported with the same code as a
            // malformed request.
            myError.Report(4601);
          }
        }
        catch (Exception ex)
        {
          if (SmsServer.CanLogComm)
          {
            SmsServer.Logwriter.Log("->", ex.Message);
          }
          // the corrupted SMS will get a fixed error code, useful for the support
          myError.Report(4601);
        }
      }
    }

    // parses text (returned by Egg server) to get the status of the http response
    private RequestResponse ParseResponse(string response)
    {
      // The reply is matched by prefix, with leading whitespace removed by the caller, so "97
      // invalid" gives InvalidUserOrKey.
      try
      {
        RequestResponse result;
        // The checks run in this order, so any reply beginning with the character 0 counts as
        // ProcessedSuccessfully, whatever follows it.
        if (response.StartsWith("0"))
        {
          result = RequestResponse.ProcessedSuccessfully;
        }
        else if (response.StartsWith("94"))
        {
          result = RequestResponse.NoMsisdn;
        }
        else if (response.StartsWith("97"))
        {
          result = RequestResponse.InvalidUserOrKey;
        }
        else if (response.StartsWith("98"))
        {
          result = RequestResponse.EmptyKey;
        }
        else if (response.StartsWith("99"))
        {
          result = RequestResponse.EmptyAccountName;
        }
        else
        {
          // Empty replies and any prefix not listed, such as "95", become UnknownError.
          result = RequestResponse.UnknownError;
        }
        return result;
      }
      catch (Exception ex)
      {
        // log exception when comm logging is enabled
        if (SmsServer.CanLogComm)
        {
          SmsServer.Logwriter.Log("->", ex.Message);
        }
        // the corrupted SMS will get a fixed error code, useful for the support
        myError.Report(4601);
      }
      // Reached only after an exception, so a failed parse is treated like an unrecognised reply.
      return RequestResponse.UnknownError;
    }

    // kill web server
    private void UnregisterWebserver()
    {
      // skip if server is not running
      if (listener == null)
      {
        // A second call, or a call before OnConnect, does nothing.
        return;
      }

      // stop listening
      listener.Stop();
      // remove domain
      listener.Prefixes.Remove(callbackUrl);
      // close http listener
      listener.Close();
      // destroy object
      listener = null;
    }

    /// <summary>
    /// Reads an attachment file for OnSubmit as a single-line string.
    /// </summary>
    private string LoadFileAsString(string filePath)  
    {  
      // content stays empty when reading fails, so the caller always gets a string back.
      string content = string.Empty;  
    
      try  
      {  
        // The StreamReader is closed by the using block even when reading throws.
        using (StreamReader sr = new StreamReader(filePath))  
        {  
          content = sr.ReadToEnd();  
        }  
      }  
      catch (Exception)  
      {  
        // Read failures are reported with the file path and are not rethrown, so the send goes on
        // without the file data.
        myError.Report(4608, "FILE", filePath);  
      }  
    
      // All CR and LF characters are removed, so "ab\r\ncd" becomes "abcd" before being appended
      // to the request parameters.
      return content.Replace("\n","").Replace("\r","");  
    }  
  }
}
