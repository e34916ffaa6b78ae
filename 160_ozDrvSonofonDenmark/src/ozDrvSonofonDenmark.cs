/*
 * Connects an SMS server to an operator's XML-over-TCP interface. Each outgoing message becomes an
 * XML document that is written over a new TCP socket, and an embedded HTTP listener accepts
 * incoming messages. OnConfigure fills the fields that the XML builders and SendData read. OnInit
 * creates the error helper that SendData and GetResponse depend on. OnConnect starts the listener,
 * whose callbacks pass each request one at a time through ProcessRequest into GetResponse.
 * OzSonofonError maps the driver's numeric codes to message templates and sorts them into errors,
 * warnings and info.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using ozConnectionAPI;
using CyneTra;
using ozSupportedHttp;
using garviNiaClient;




namespace ozDrvSonofonDenmark
{
    /// <summary>
    /// Adds codes counted from 4910 upward to the base error catalogue; every override hands codes
    /// it does not recognise to the base class.
    /// </summary>
    public class OzSonofonError : OzError
    {
        /// <summary>
        /// All driver codes are offsets from this base, so the ranges tested by IsError, IsWarning
        /// and IsInfo move together if it changes.
        /// </summary>
        private const int ERROR_BASE_SONOFON = 4910;
        public const int ERROR_SONOFON_UNEXPECTED_REQUEST = ERROR_BASE_SONOFON + 0; //4910

        public const int ERROR_DRIVER_CONNECTIONERROR = ERROR_BASE_SONOFON + 1; //4911

        public const int ERROR_SONOFON_TCPERROR = ERROR_BASE_SONOFON + 2; //4912

        public const int ERROR_SONOFON_OPERATORERROR = ERROR_BASE_SONOFON + 3; //4913

        public const int ERROR_SONOFON_HTTPREQUEST = ERROR_BASE_SONOFON + 4; //4914

        /// <summary>
        /// Starts right after the five error codes, so the error constants occupy 4910 to 4914.
        /// </summary>
        private const int WARN_BASE_SONOFON = ERROR_BASE_SONOFON + 5; //4915
        public const int WARN_DRIVER_TCPCONNECTIONLOST = WARN_BASE_SONOFON + 0; //4915

        public const int WARN_TCP_CONNECTIONERROR = WARN_BASE_SONOFON + 1; //4916

        /// <summary>
        /// The info base is one above the warning base, and the first info constant adds one more,
        /// which gives 4917 for INFO_DRIVER_TCPCONNECTING.
        /// </summary>
        private const int INFO_BASE_SONOFON = WARN_BASE_SONOFON + 1; //4916
        public const int INFO_DRIVER_TCPCONNECTING = INFO_BASE_SONOFON + 1; //4917

        public const int INFO_DRIVER_TCPCONNECTED = INFO_BASE_SONOFON + 2; //4918

        public const int INFO_DRIVER_TCDISCONNECTED = INFO_BASE_SONOFON + 3; //4919

        public OzSonofonError(OzLogger defaultLogger) : base(defaultLogger)
        {
        }

        /// <summary>
        /// Get a description text for an error code.
        /// </summary>
        /// <param name="errorcode">The error code</param>
        /// <param name="paramsUrl">Extra error message to return.</param>
        public override String GetMessageDescr(int errorcode, string paramsUrl)
        {
            // Bracketed tokens such as [MSG] or [URL] are placeholders; callers pass the token
            // name and its value, as SendData does with "MSG" and the operator's error text.
            switch (errorcode)
            {
                case ERROR_SONOFON_HTTPREQUEST:
                    return "Unexpected HTTP request received. Returning empty response.";
                case ERROR_SONOFON_TCPERROR:
                    return "TCP link error [MSG]";


                //Messages and descriptions    	
                case ERROR_SONOFON_UNEXPECTED_REQUEST:
                    return "Unexpected HTTP request received. [URL]";
                case WARN_DRIVER_TCPCONNECTIONLOST:
                    return "The connection has been lost";
                case ERROR_SONOFON_OPERATORERROR:
                    return "Operator returned an error. [MSG]";
                case WARN_TCP_CONNECTIONERROR:
                    return "There was an error in the TCP link. [MSG]";
                case INFO_DRIVER_TCPCONNECTING:
                    return "Connecting to [IP]";
                case INFO_DRIVER_TCPCONNECTED:
                    return "Connection established to [TOIP]";
                case INFO_DRIVER_TCDISCONNECTED:
                    return "The TCP link is now disconnected.";



                default: return base.GetMessageDescr(errorcode, paramsUrl);
            }
        }

        /// <summary>
        /// Returns true if the provided error code is an error message
        /// </summary>
        /// <param name="errorCode">error code</param>
        /// <returns></returns>
        public override bool IsError(int errorCode)
        {
            // Half-open range: with the base at 4910 and the warning base at 4915, codes 4910 to
            // 4914 count as errors here.
            return (errorCode >= ERROR_BASE_SONOFON && errorCode < WARN_BASE_SONOFON) ||
                base.IsError(errorCode);
        }

        /// <summary>
        /// Returns true if the provided error code is a warning message
        /// </summary>
        /// <param name="errorCode">error code</param>
        public override bool IsWarning(int errorCode)
        {
            // Half-open range from WARN_BASE_SONOFON up to, but excluding, INFO_BASE_SONOFON; with
            // the constants above that covers 4915 alone.
            return (errorCode >= WARN_BASE_SONOFON && errorCode < INFO_BASE_SONOFON) ||
                base.IsWarning(errorCode);
        }

        /// <summary>
        /// Returns true if the provided error code is an info message
        /// </summary>
        /// <param name="errorCode">error code</param>
        public override bool IsInfo(int errorCode)
        {
            // No upper bound: this class treats any code at or above INFO_BASE_SONOFON (4916) as
            // info, before the base class is consulted.
            return errorCode >= INFO_BASE_SONOFON ||
                base.IsInfo(errorCode);
        }
    }




    /// <summary>
    /// Driver entry point that the host drives through the On... overrides; it keeps connection
    /// settings in fields, builds outgoing XML, sends it over TCP and serves incoming HTTP
    /// requests.
    /// </summary>
    public class Main : OzConnectionEventsImpl
    {
        private OzDrvSonofonDenmarkConfigForm configForm;
        /// <summary>
        /// Created in OnInit and dereferenced by SendData and GetResponse, so OnInit must run with
        /// a server attached before any sending or receiving.
        /// </summary>
        private OzSonofonError myErrorSonofon;

        /// <summary>
        /// Initial value that OnConfigure replaces with the PushUsername setting; it is written
        /// into every outgoing authentication element.
        /// </summary>
        private String sonfonusername = "TestUser";
        /// <summary>
        /// Filled from SmsServer.PhoneNum in OnConfigure and sent as the serviceId element.
        /// </summary>
        private String sonfonserviceId = "";
        private String sonfonserviceName = "";
        private String sonofonbillingcode = "";
        /// <summary>
        /// Together with puship, this is the target of the TCP connection that SendData opens;
        /// OnConfigure sets both.
        /// </summary>
        private int pushport = 0;
        /// <summary>
        /// When non-empty, it is sent as postURL inside the authentication element, and only in
        /// text messages.
        /// </summary>
        private String deliverypostUrl = "";
        private String puship = "";
        /// <summary>
        /// Makes request handling in ListenerCallback run one request at a time across the
        /// listener's concurrent callbacks.
        /// </summary>
        private readonly object requestLock = new object();

        /// <summary>
        /// Constructor
        /// </summary>
        public Main()
        {
        }

        /// <summary>
        /// Returns the Form object of the configuration form (User Control), used during connection configuration
        /// </summary>
        /// 
        public override Form OnGetConfigformControl()
        {
            // Creates the form on the first call and returns the same instance on every later
            // call.
            return configForm ?? (configForm = new OzDrvSonofonDenmarkConfigForm());
        }

        /// <summary>
        /// Returns the config form type name
        /// </summary>
        /// <returns></returns>
        public override string OnGetConfigFormControlName()
        {
            return "ozDrvSonofonDenmark.ozDrvSonofonDenmark_ConfigForm";
        }

        /// <summary>
        /// Initialization
        /// </summary>
        public override void OnInit()
        {
            this.Description.ServiceProviderConnectionName = "Denmark, Sonofon, CPA HyDra SMS service";
            this.Description.ServiceProviderConnectionDescription = "This connections allows you to connect your PC directly to the Short Message Service Center (SMSC) of Sonofon in Denmark for sending and receiving SMS messages over the Internet. For each outgoing message an HTTP POST request is used, and a built in webserver accepts incoming messages and delivery reports.";
            this.Description.ServiceProviderProtocol = "Sonofon";
            this.Description.ServiceProviderConnectionIcon80X56 = "pannon.gif";
            this.Description.Page = "IP SMS connections, service provider specific (SMS)";
            this.Description.LicenceName = "SOD";
            this.Description.Order = 80;

            // The server may be absent when this runs, and in that case the error helper stays
            // null.
            if (SmsServer != null)
            {
                myErrorSonofon = new OzSonofonError(SmsServer.Logwriter);
            }
        }





        /// <summary>
        /// Nice name string
        /// </summary>
        public override String OnGetNiceName()
        {
            // Delegates to the server, so SmsServer must be set.
            return SmsServer.NiceName;
        }


        /// <summary>
        /// Called before the connection is being connected
        /// </summary>
        public override void OnConfigure(ozHashtable settings, StringBuilder error)
        {
            // The service ID comes from the connection's phone number, not from the settings
            // table.
            sonfonserviceId = SmsServer.PhoneNum;

            // The receive URL becomes the HTTP listener prefix in OnConnect; the default listens
            // on port 40001 for all host names.
            OzValueProperties props = OzValueValidator.CheckValue(SmsServer.Logwriter, "ReceiveURL", settings, null, "http://+:40001/", true, true, false, OzValueValidator.ValueCheckGeneral, false, error);
            WsUrl = props.GetStringParamValue;

            // Actually, the public one is not used, but we keep it anyway, for backward compatibility reasons.
            // Dropping support for this URL might have an impact on existing installations. So we keep it.
            // Dropping support for this URL will require a test installation, which is not there right now.
            props = OzValueValidator.CheckValue(SmsServer.Logwriter, "SubmitURL", settings, null, "http://203.0.113.10:34629", false, true, false, OzValueValidator.ValueCheckGeneral, false, error);
            _ = props.GetStringParamValue;

            props = OzValueValidator.CheckValue(SmsServer.Logwriter, "deliveryPostURL", settings, null, "", false, true, false, OzValueValidator.ValueCheckGeneral, false, error);
            this.deliverypostUrl = props.GetStringParamValue;

            props = OzValueValidator.CheckValue(SmsServer.Logwriter, "PushUsername", settings, null, "demouser0001", true, true, false, OzValueValidator.ValueCheckGeneral, false, error);
            sonfonusername = props.GetStringParamValue;

            props = OzValueValidator.CheckValue(SmsServer.Logwriter, "PushIP", settings, null, "203.0.113.10", true, true, false, OzValueValidator.ValueCheckGeneral, false, error);
            puship = props.GetStringParamValue;

            // Lower and upper bounds passed with the PushPort check, so an accepted port lies
            // between 0 and 65535.
            ArrayList al = new ArrayList();
            al.Add(0);
            al.Add(65535);
            props = OzValueValidator.CheckValue(SmsServer.Logwriter, "PushPort", settings, al, 34629, true, true, false, OzValueValidator.ValueCheckBypassInt32MinMax, true, error);
            pushport = props.GetInt32ParamValue;
        }


        /// <summary>
        /// OzekiSMS can send segmented concat messages on this connection (false: the drv dono't support it, true: the driver support it)
        /// </summary>
        ///
        /// <include file='..\Api\Documentation\IntercomDocs.xml' path='Documentaion/OnFunctions/OnSend/OnSendSegmented/ReturnValue' />
        public override bool SendSegmented()
        {
            // Fixed capability answer; the three methods below return false for the binary
            // variants.
            return true;
        }

        /// <summary>
        /// sets if the OnSubmit function can send text messages as binary on this connection
        /// </summary>
        ///
        /// <include file='..\Api\Documentation\IntercomDocs.xml' path='Documentaion/Classes/OzConnectionSMS/OzConnectionSMS/SendTextSmsAsBinary/ReturnValue' />
        /// <include file='..\Api\Documentation\IntercomDocs.xml' path='Documentaion/OnFunctions/OnSend/OnSend/Returns/Value[@id="0"]/*' />
        public override bool SendTextAsBinary()
        {
            return false;
        }

        /// <summary>
        /// sets if the OnSubmit function can multipart text messages as binary on this connection
        /// </summary>
        ///
        /// <include file='..\Api\Documentation\IntercomDocs.xml' path='Documentaion/Classes/OzConnectionSMS/OzConnectionSMS/SendMultipartTextSmsAsBinary/ReturnValue' />
        /// <include file='..\Api\Documentation\IntercomDocs.xml' path='Documentaion/OnFunctions/OnSend/OnSend/Returns/Value[@id="0"]/*' />
        public override bool SendMultipartTextAsBinary()
        {
            return false;
        }

        /// <summary>
        /// sets if the OnSubmit function can unicode text messages as binary on this connection
        /// </summary>
        ///
        /// <include file='..\Api\Documentation\IntercomDocs.xml' path='Documentaion/Classes/OzConnectionSMS/OzConnectionSMS/SendUnicodeTextSmsAsBinary/ReturnValue' />
        /// <include file='..\Api\Documentation\IntercomDocs.xml' path='Documentaion/OnFunctions/OnSend/OnSend/Returns/Value[@id="0"]/*' />
        public override bool SendUnicodeTextAsBinary()
        {
            return false;
        }






        /// <summary>
        /// gets the text content into XML format
        /// </summary>
        public string GetPostContentDataText(string seqno, string recipient, string messagedata)
        {
            // Builds the document by string concatenation, and every variable value is passed
            // through XmlEncode before it is inserted.
            StringBuilder sb = new StringBuilder();

            sb.Append("<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>");
            sb.Append("<root>");

            // postURL appears inside authentication only when a delivery post URL was configured;
            // otherwise the element is left out entirely.
            string pushUrl = (String.IsNullOrEmpty(this.deliverypostUrl) ? "" : string.Format("<postURL>{0}</postURL>", CyneTraXml.XmlEncode(this.deliverypostUrl)));

            sb.Append("<authentication><userName>" + CyneTraXml.XmlEncode(this.sonfonusername) + "</userName>" + (pushUrl) + "</authentication>");

            sb.Append("<cpaMessage>");
            sb.Append("<seqNo>" + CyneTraXml.XmlEncode(seqno) + "</seqNo>");
            sb.Append("<serviceId>" + CyneTraXml.XmlEncode(this.sonfonserviceId) + "</serviceId>");
            sb.Append("<serviceName>" + CyneTraXml.XmlEncode(this.sonfonserviceName) + "</serviceName>");
            sb.Append("<listMsisdn><msisdn no=\"" + CyneTraXml.XmlEncode(recipient) + "\"/></listMsisdn>");
            sb.Append("<msg>" + CyneTraXml.XmlEncode(messagedata) + "</msg>");
            // A billing code is written only when no delivery report is requested and the code is
            // non-empty, so billingcode and dc never appear in the same message.
            if (SmsServer.DeliveryReportRequest == false)
            {
                if (sonofonbillingcode != "")
                {
                    sb.Append("<billingcode>" + CyneTraXml.XmlEncode(sonofonbillingcode) + "</billingcode>");
                }
            }
            // Length is counted in characters: a 160-character message is sent as TEXT, a
            // 161-character one as SMSCONCTEXT.
            if (messagedata.Length > 160)
            {
                sb.Append("<type>SMSCONCTEXT</type>");
            }
            else
            {
                sb.Append("<type>TEXT</type>");
            }
            if (SmsServer.DeliveryReportRequest == true) //this parameters force them to send delivery report
            {
                sb.Append("<dc/>");
            }

            sb.Append("</cpaMessage>");
            sb.Append("</root>");

            return sb.ToString();
        }

        /// <summary>
        /// gets the binary content into XML format
        /// </summary>
        public string GetPostContentDataBinary(string seqno, string recipient, string dcshex, string esmHex, string udhudhex)
        {
            // Same layout as the text builder but without postURL. The body is the hex string of
            // UDH plus user data, the data coding scheme goes in a hex attribute, and the type is
            // always RAW.
            StringBuilder sb = new StringBuilder();

            sb.Append("<?xml version=\"1.0\"  encoding=\"iso-8859-1\"?>");
            sb.Append("<root>");
            sb.Append("<authentication><userName>" + CyneTraXml.XmlEncode(this.sonfonusername) + "</userName></authentication>");

            sb.Append("<cpaMessage>");
            sb.Append("<seqNo>" + CyneTraXml.XmlEncode(seqno) + "</seqNo>");
            sb.Append("<serviceId>" + CyneTraXml.XmlEncode(this.sonfonserviceId) + "</serviceId>");
            sb.Append("<serviceName>" + CyneTraXml.XmlEncode(this.sonfonserviceName) + "</serviceName>");
            sb.Append("<listMsisdn><msisdn no=\"" + CyneTraXml.XmlEncode(recipient) + "\"/></listMsisdn>");
            sb.Append("<msg><raw dcs=\"" + CyneTraXml.XmlEncode(dcshex) + "\">" + CyneTraXml.XmlEncode(udhudhex) + "</raw></msg>");
            if (SmsServer.DeliveryReportRequest == false)
            {
                if (sonofonbillingcode != "")
                {
                    sb.Append("<billingcode>" + CyneTraXml.XmlEncode(sonofonbillingcode) + "</billingcode>");
                }
            }
            sb.Append("<type>RAW</type>");
            if (SmsServer.DeliveryReportRequest == true) //this parameters force them to send delivery report
            {
                sb.Append("<dc/>");
            }

            sb.Append("</cpaMessage>");
            sb.Append("</root>");

            return sb.ToString();

        }


        public string GetAuthContent(String username)
        {
            string res = "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>" +
                "<root>" +
                "<authentication><username>" + username + "</username></authentication></root>";

            return res;
        }



        /// <summary>
        /// Opens a new TCP connection for every message, writes the XML, issues one Read and treats
        /// that chunk as the reply. Returns true when no operator error is found. Any exception,
        /// whether from connecting, writing or reading, becomes ERROR_SONOFON_TCPERROR with the
        /// exception text placed in [MSG].
        /// </summary>
        public bool SendData(string dataToPost, ref int errorCode, ref string errorMessage)
        {
            try 
            { 
                TcpClient client = new TcpClient(puship, pushport);
                NetworkStream stream = client.GetStream();
                // ASCII encoding replaces characters outside the 7-bit range before they are sent.
                Byte[] myWriteBuffer = Encoding.ASCII.GetBytes(dataToPost);
                stream.Write(myWriteBuffer, 0, myWriteBuffer.Length);
                if (SmsServer.CanLogComm)
                    myErrorSonofon.Logger.Log("<-", dataToPost);

                // if we want to read
                //create variables to read
                Byte[] readBuffer = new Byte[client.ReceiveBufferSize];
                // One Read returns whatever has arrived so far, up to the receive buffer size.
                int nbread = stream.Read(readBuffer, 0, client.ReceiveBufferSize);
                String resultString = Encoding.ASCII.GetString(readBuffer);
                // The whole buffer is decoded, so its unused tail appears as NUL characters;
                // trimming the character at index nbread removes them when the reply is shorter
                // than the buffer.
                resultString = resultString.TrimEnd(resultString[nbread]);
                stream.Close();
                client.Close();

                if (SmsServer.CanLogComm)
                    myErrorSonofon.Logger.Log("->", resultString);
                // A false status element marks a rejection by the operator. The text after the
                // first error tag becomes [MSG]; for example, <error code="5">Bad number</error>
                // yields "Bad number".
                if (resultString.IndexOf("<status>false</status>") > 1)
                {
                    string errormessage="";
                    Match m = Regex.Match(resultString, "<error[^>]*>([^<]*)");
                    if (m.Success)
                    {
                       errormessage = m.Groups[1].ToString();
                    }
                    errorCode = OzSonofonError.ERROR_SONOFON_OPERATORERROR;
                    errorMessage = myErrorSonofon.GetMessage(OzSonofonError.ERROR_SONOFON_OPERATORERROR, "MSG", errormessage);
                    return false;
                }

            }
            catch (Exception e) 
            {
                errorCode = OzSonofonError.ERROR_SONOFON_TCPERROR;
                errorMessage = myErrorSonofon.GetMessage(OzSonofonError.ERROR_SONOFON_TCPERROR, "MSG", e.Message);
                return false;
            }
            return true;
        }




        /// <summary>
        /// Submit a message from PC to GSM.
        /// </summary>
        ///
        ///  <include file='..\Api\Documentation\IntercomDocs.xml' path='Documentaion/OnFunctions/OnSubmit/ReturnValue' />
        public override int  OnSubmit(OzConnectionSMS env, ref int errorCode, ref string errorMessage)
        {
            // The trimmed receiver is written back to the message, so both the XML and the
            // callback id use the trimmed form.
            env.Receiver = env.Receiver.Trim();
            
            bool result = true;
            string postdata;
            string seqno = env.SequenceNumber.ToString();

            // Encoded messages go out as a RAW hex payload, and all others as plain text.
            if (env.Encoded)
            {
                string dcshex = CyneTraStrings.ToHexString(env.Dcs.ToString());
                string esmHex = env.Udh.Length>0 ? "40" : "00";
                string udhudhex = CyneTraStrings.ToHexString(env.UdhPlusUd);
                postdata = GetPostContentDataBinary(seqno, env.Receiver, dcshex, esmHex, udhudhex);
            }
            else
            {
                postdata = GetPostContentDataText(seqno, env.Receiver, env.MessageData);
            }

            try
            {
                // The callback id joins receiver and sequence number; receiver 12345678 with
                // sequence 17 gives "12345678:17".
                env.CallbackId = env.Receiver + ":" + seqno;
                result = SendData(postdata, ref errorCode, ref errorMessage);

                // Returns 0 for success and 1 for failure; SendData sets errorCode and
                // errorMessage only on failure.
                return result ? 0 : 1;
            }
            catch (Exception)
            {
                return 1;
            }

        }



        /// <summary>
        /// Opens connection, starts up thread and module.
        /// </summary>
        ///
        ///  <include file='..\Api\Documentation\IntercomDocs.xml' path='Documentaion/OnFunctions/OnConnect/ReturnValue' />
        public override int OnConnect()
        {

				
			#region Starting up HTTP pushserver
			try
			{
				// Stops any listener left from an earlier connect so the same prefix is not
				// registered twice.
				UnregisterWebserver();
				
				Listener = new ozSupportedHttpListener();

				Listener.Prefixes.Add(WsUrl);
				Listener.Start();

				// Posts twenty receive operations up front; each completed callback posts a
				// replacement, so twenty stay pending.
				for (int i = 0; i < 20; i++)
				{
					Listener.BeginGetContext(ListenerCallback, Listener); 
				}	
				
			}
			catch (Exception ex) 
			{
				SmsServer.Logwriter.Log(ex.Message);
				// The return convention is the reverse of OnSubmit: 0 reports a failed connect and
				// 1 a successful one.
				return 0;
			}
			#endregion
            return 1;
        }


        /// <summary>
        /// Stops and releases the listener, then clears the field; ListenerCallback checks that
        /// field, so callbacks that complete after this point return early.
        /// </summary>
        private void UnregisterWebserver()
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
		/// Exceptions during shutdown are swallowed, so disconnecting always completes.
		/// </summary>
		public override void OnDisconnect()
		{
			try 
			{
                UnregisterWebserver();
				
			}
			catch (Exception) {
				
			}
		}

		protected string WsHost;
		/// <summary>
		/// Listener prefix taken from the ReceiveURL setting in OnConfigure.
		/// </summary>
		protected string WsUrl;
		protected ozSupportedHttpListener Listener;

        /// <summary>
        /// Runs for every completed BeginGetContext. Completions can arrive at the same time, but
        /// the lock lets only one request be processed at a time.
        /// </summary>
        protected void ListenerCallback(IAsyncResult result)
		{
			// We are disconnected and in the progress of deregistering the webserver.
			if (Listener == null)
				return;

            var listener = (ozSupportedHttpListener)result.AsyncState;
			if (!listener.IsListening) { return; }
			// Call EndGetContext to complete the asynchronous operation.
			try 
			{
				lock (requestLock)//only one request may pass!
				{
					ozSupportedHttpListenerContext context;
					try
					{
						context = listener.EndGetContext(result);
					}
					finally
					{
						// The replacement receive is posted in finally, so the number of pending
						// receives does not drop even when EndGetContext throws.
						Listener.BeginGetContext(ListenerCallback, Listener); // To keep spare "thread"
					}

					// Obtain a response object.
					try
					{
						// Processing errors are ignored so that the response is still closed
						// below.
						ProcessRequest(context);
					}
					catch (Exception) { }
					context.Response.Close();
				}
			}
			catch (Exception) {}
		}

		/// <summary>
		/// Decodes the request into a table and logs it when communication logging is on. It then
		/// sets no-cache headers, lets GetResponse build the body and serves that body.
		/// </summary>
		protected virtual void ProcessRequest(ozSupportedHttpListenerContext context)
		{
			//
			//	Log part 1:
			//

			StringBuilder trafficLog = new StringBuilder();
			ozHashtable ht = new ozHashtable();

			//Decode
			Encoding enc = Encoding.GetEncoding("iso-8859-1");
			// Request parameters are decoded as ISO-8859-1, the same encoding declared in outgoing
			// XML.
			ht.FromHttpRequest(context, enc, true, false);

			//Request string.
			string req = (string) ht["POSTQUERYSTRING"];
			
			//Request logging.
			if (this.SmsServer.CanLogComm) this.SmsServer.Logwriter.LogHttpRequest(context, trafficLog, req);

			//
			//	Response part 1 (http header):
			//
			context.Response.MSBase.KeepAlive = false;
			// The "r" format specifier produces an RFC 1123 date, which is what this header
			// expects.
			context.Response.AddHeader("Last-Modified", DateTime.Now.ToString("r"));
			context.Response.AddHeader("Cache-Control", "no-cache, must-revalidate");
			context.Response.AddHeader("Pragma", "no-cache");		

			context.Response.AddHeader("Server", SmsServer.ProductName + " (http://www.smsgateway.example)");
		
			context.Response.ContentType = "text/html; charset=utf-8";
	
			//
			//	Response part 2 (content):
			//
			StringBuilder resp = new StringBuilder("");

			// GetResponse is virtual, so an override can change the reply while keeping the
			// headers and logging set up here.
			this.GetResponse(ht, resp, context);

			// Send response
			CyneTraHttp.ServeHtmlText(context, resp);

			//Response logging.

			if (this.SmsServer.CanLogComm)
			{
				string content = resp.ToString();
				this.SmsServer.Logwriter.LogHttpResponse(context, trafficLog, content);
			}
		}

        protected virtual void GetResponse(ozHashtable ht, StringBuilder resp, ozSupportedHttpListenerContext context)
		{   

			// An incoming message needs non-empty sms and userid parameters; sno, which becomes
			// the receiver, is not checked.
			string messagebody = ht.GetString("sms");
			string recid = ht.GetString("sno");
			string senderid = ht.GetString("userid");
			if (messagebody != "" && senderid != "")
			{
                OzConnectionSMS env = new OzConnectionSMS();
                env.Sender = senderid;
                env.Receiver = recid;
                env.MessageData = messagebody;
                // The message is handed to the server before the reply is written, and every
                // accepted request is answered with the DELETE document.
                SmsServer.MessageReceived(env);

                resp.Append("<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>");
                resp.Append("<root>");
                resp.Append("<type>DELETE</type>");
                resp.Append("</root>");
                resp.Append(Environment.NewLine);
			}
			else
			{
				// Any other request gets an empty body plus an ERROR_SONOFON_UNEXPECTED_REQUEST
				// report that carries the request URL.
				myErrorSonofon.Report(OzSonofonError.ERROR_SONOFON_UNEXPECTED_REQUEST, "URL", context.Request.Url.ToString());
			}
        }







    }
}
