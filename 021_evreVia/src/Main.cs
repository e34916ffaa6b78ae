/*
 * Implements an MM7 connection for the host server: outgoing MMS are sent as multipart SOAP HTTP
 * POSTs and, when a listener URL is set, incoming MM7 requests are received over HTTP. OnConfigure
 * loads every setting into fields; OnConnect and OnSubmit then read those fields, so configuration
 * must come first. Submission builds an XML envelope with TemplateManager and a nested multipart
 * body of the message's files. It posts them through SendRequest and scans the XML reply for a
 * status and a message id. Incoming traffic goes from ListenerCallback to ProcessRequest, which
 * parses it, passes the result to the server and writes an XML reply.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Timers;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ozSupportedHttp;
using CyneTra;
using ozConnectionAPI;
using quareZo;

namespace evreVia
{
	/// <summary>
	/// Plugs into the host through the OzConnectionEventsImpl overrides; SmsServer, Description and
	/// the logging helpers come from that base.
	/// </summary>
	public class Main : OzConnectionEventsImpl
	{
		#region Private Variables

		/// <summary>
		/// Created on first request in OnGetConfigformControl and reused afterwards, so every
		/// caller gets the same form instance.
		/// </summary>
		EvreViaConfigForm configForm;
			
		/// <summary>
		/// Stays null until OnInit runs with a non-null SmsServer; the receive and submit paths
		/// call it without checking.
		/// </summary>
		OzError myError=null;

		/// <summary>
		/// Chosen MM7 schema name; besides selecting templates, a few literal values of it change
		/// the multipart layout in OnSubmit.
		/// </summary>
		string mms7Schema;

		string mm7SubmitUrl;

		string httpUserName;
		string httpPassword;

		string mm7Vasid;
		string mm7Vaspid;

		string mmsVersion;
        string serviceCode;
        string linkedId;

        /// <summary>
        /// Passed to every outgoing envelope through Mm7Message.SimpleNumberFormat.
        /// </summary>
        bool useSimpleNumberFormat;

        /// <summary>
        /// Non-null only while inbound listening is active; ListenerCallback treats null as
        /// stopped.
        /// </summary>
        ozSupportedHttpListener listener;
		string listenerUrl;
        string httpAuthorizationMethod;
		
		string proxy;
		int    proxyPort;
		string proxyUser;
		string proxyPassword;

		string certFile;
		string clientCertPass;
		bool useCert;

		/// <summary>
		/// Extra template input passed to TemplateManager when the submit envelope is built.
		/// </summary>
		string customXml;

		/// <summary>
		/// Applies only when overrideTimeoutInterval is also above zero; the interval is in
		/// seconds.
		/// </summary>
		bool overrideTimeout;
		int overrideTimeoutInterval;
		/// <summary>
		/// Serialises all listener callbacks, so inbound requests are handled one at a time even
		/// with many accepts pending.
		/// </summary>
		readonly object requestLock = new Object();
		/// <summary>
		/// Also held by ProcessRequest while a message is parsed and handed to the server.
		/// </summary>
		readonly object mm7Receive = new Object();
		
		#endregion

		#region Method overrides

		/// <summary>
		/// Lazily creates the configuration form so repeated calls return the same instance.
		/// </summary>
		public override Form OnGetConfigformControl()
		{
			if(configForm==null)
				configForm=new EvreViaConfigForm();
			return configForm;
		}
			
		public override string OnGetConfigFormControlName()
		{
			return "evreVia.evreVia_ConfigForm";
		}

		/// <summary>
		/// Fills the connection description the host shows to users and creates the error reporter.
		/// </summary>
		public override void OnInit()
		{
			Description.ServiceProviderConnectionName = "MM7 Connection";
			Description.ServiceProviderConnectionDescription = "The MM7 connection allows you to send MMS messages to cellphones. The messages are submitted  over the Internet. The messages are submitted using the MM7 protocol which allows you to connect to a HTTP or HTTPS webservice provided by an IP MMS provider.";

			Description.ServiceProviderProtocol = "MM7MMS";
			Description.ServiceProviderConnectionIcon80X56 = "mm7.gif";
            Description.Page = "IP MMS connections (MMS)";
            Description.LicenceName = "MM7";

            Description.Order = 31;

			// Without a server there is no log writer, so myError is left null.
			if(SmsServer!=null)
				myError=new OzError(SmsServer.Logwriter);		
		}

		/// <summary>
		/// Uses mm7SubmitUrl, which is empty until OnConfigure has run.
		/// </summary>
		public override String OnGetNiceName()
		{
			return SmsServer.NiceName+" at "+mm7SubmitUrl;
		}

		/// <summary>
		/// Each validator call reads one key from settings, falls back to the given default and
		/// appends any problem to error; the value is then copied into the matching field.
		/// </summary>
		public override void OnConfigure(ozHashtable settings,StringBuilder error)
		{            
			// An empty default here means no inbound listener is started in OnConnect.
			var prp = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter,"MM7ListenerUrl",settings,String.Empty,error);
			listenerUrl=prp.GetStringParamValue;

            prp = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "MM7SubmitURL", settings, "http://192.168.90.194:8080/vasp/MMCEmulator", error);
			mm7SubmitUrl=prp.GetStringParamValue;
            
			prp = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "VASID", settings, "OZK", error);
			mm7Vasid=prp.GetStringParamValue;
            
			prp = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "VASPID", settings, "News", error);
			mm7Vaspid=prp.GetStringParamValue;

			prp = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "ServiceCode", settings, "", error);
			serviceCode=prp.GetStringParamValue;

			prp = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "LinkedID", settings, "", error);
			linkedId=prp.GetStringParamValue;

			// On/off settings default to off when absent.
			prp = OzValueValidator.CheckValueOnOffOff(SmsServer.Logwriter,"useSimpleNumberFormat",settings,error);
			useSimpleNumberFormat=prp.GetBoolParamValue;

			prp = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "CUSTOMXML", settings, "", error);
			customXml=prp.GetStringParamValue;

			// Allowed MMS versions; a value outside this list is rejected by the validator and the
			// default 5.3.0 applies.
			ArrayList versions = new ArrayList{"5.1.0","5.2.0","5.3.0","5.4.0","5.5.0","5.6.0","5.7.0","5.8.0","5.9.0","5.10.0","5.11.0",  "6.1.0","6.2.0","6.3.0","6.4.0","6.5.0","6.6.0","6.7.0","6.8.0"};
            
            // The flags passed follow the validator's own signature; the list limits values to the
            // versions above.
            prp = OzValueValidator.CheckValue(SmsServer.Logwriter, "MMSVersion", settings, versions,"5.3.0", true, false, false, OzValueValidator.ValueCheckGeneral, false, error);
			mmsVersion=prp.GetStringParamValue;

            ArrayList schemas = new ArrayList{"REL-5-MM7-1-0", "REL-5-MM7-1-1", "REL-5-MM7-1-2", "REL-5-MM7-1-3", "REL-5-MM7-1-4", "REL-5-MM7-1-5", "REL-6-MM7-1-0","REL-6-MM7-1-0_MTN_Yemen", "REL-6-MM7-1-1", "REL-6-MM7-1-2", "REL-6-MM7-1-3", "REL-6-MM7-1-4", "Kuwait_Wataniya", "REL-5-MM7-1-2_SABAFON", "REL-5-MM7-1-2_MAXIS", "Ericcson", "MCEL_Mozambique", "Starhub", "REL-5-MM7-1-2_DeliverReq","Provident"};
            
            prp = OzValueValidator.CheckValue(SmsServer.Logwriter, "MM7schema", settings, schemas, "REL-5-MM7-1-0", true, false, false, OzValueValidator.ValueCheckGeneral, false, error);
            mms7Schema = prp.GetStringParamValue;


            prp = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "HTTPUserName", settings, "", error);
            httpUserName = prp.GetStringParamValue;

            prp = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "PasswordHTTP", settings, "", error);
            httpPassword = prp.GetStringParamValue;

            
            // Only these two values pass validation; the empty string means no HTTP
            // authentication.
            var authorizationMethods = new ArrayList { "", "Basic" };
            // With no explicit method, one is derived: a user name gives "Basic", otherwise
            // "None".
            if (!settings.ContainsKey("HTTPAuthorizationMethod"))
            {
                settings.Add("HTTPAuthorizationMethod", !string.IsNullOrEmpty(httpUserName) ? "Basic" : "None");
            }
            prp = OzValueValidator.CheckValue(SmsServer.Logwriter, "HTTPAuthorizationMethod", settings, authorizationMethods, "", true, false, false, OzValueValidator.ValueCheckGeneral, false, error);
            // Normalises the result to lower case and turns "none" into empty; for example "Basic"
            // becomes "basic", which is what SendRequest compares against.
            httpAuthorizationMethod = prp.GetStringParamValue.ToLower().Replace("none", "");
                        

            prp = OzValueValidator.CheckValue(SmsServer.Logwriter, "Proxy", settings, null, "", true, true, false, OzValueValidator.ValueCheckGeneral, false, error);
			proxy=prp.GetStringParamValue;
            
            // For the port the list acts as a minimum and maximum, so 0 to 65535 is accepted and
            // 8080 is the default.
            ArrayList ports =new ArrayList{0,65535};				
			prp = OzValueValidator.CheckValue(SmsServer.Logwriter, "ProxyPort", settings, ports, 8080, true, true, false, OzValueValidator.ValueCheckBypassInt32MinMax, true, error);
			proxyPort=prp.GetInt32ParamValue;
            
			prp = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "ProxyUser", settings, "", error);
			proxyUser=prp.GetStringParamValue;
            
			prp = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "ProxyPassword", settings, "", error);
			proxyPassword=prp.GetStringParamValue;

			prp = OzValueValidator.CheckValueOnOffOff(SmsServer.Logwriter,"UseCert",settings,error);
			useCert = prp.GetBoolParamValue;

			prp = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "CertFile", settings, "C:\\mycert.cer", error);
			certFile=prp.GetStringParamValue;

			prp = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "PasswordCert", settings, "", error);
			clientCertPass=prp.GetStringParamValue;

			prp = OzValueValidator.CheckValueOnOffOff(SmsServer.Logwriter,"tOverrideTimeout",settings,error);
			overrideTimeout = prp.GetBoolParamValue;

			// Read as an integer; it only matters when tOverrideTimeout is on.
			prp = OzValueValidator.CheckValue(SmsServer.Logwriter, "tOverrideTimeoutInterval", settings, null, "", true, true, false, OzValueValidator.ValueCheckGeneral, true, error);
			overrideTimeoutInterval=prp.GetInt32ParamValue;            
        }

		/// <summary>
		/// Returns 1 when the connection is ready and 0 after logging the exception message.
		/// </summary>
		public override int OnConnect()
		{
			try
			{
				// Drops any listener from an earlier connect, so reconnecting never leaves two
				// listeners on the same prefix.
				UnregisterWebserver();
				// An empty listener URL means submit-only: nothing listens for incoming MM7
				// requests.
				if(listenerUrl.Length>0)
                {
                    listener = new ozSupportedHttpListener();
					listener.Prefixes.Add(listenerUrl);
					// After starting, twenty accept calls are queued so up to twenty incoming
					// connections can be accepted at once; each callback queues a new one to keep
					// that count.
					listener.Start();

					// Start listener
					for(int i=0;i<20;i++)
						listener.BeginGetContext(ListenerCallback,listener);
				}
				// Reached with or without a listener; both count as a successful connect.
				return 1;
				
			}
			catch(Exception ex)
			{
				UnregisterWebserver();
				SmsServer.Logwriter.Log(ex.Message);
				return 0;
			}
		}
        
		/// <summary>
		/// Stops and releases the listener; any error during shutdown is swallowed and the field is
		/// still cleared.
		/// </summary>
		private void UnregisterWebserver()
		{
			try
			{
				if(listener!=null)
				{
					listener.Stop();
					listener.Prefixes.Remove(listenerUrl); 
					listener.Close();
					listener=null;									
				}
			}
			catch(Exception )
			{
				listener=null;
			}
		}                

		/// <summary>
		/// Runs on a thread-pool thread for each accepted connection; it exits quietly once the
		/// listener has been stopped or replaced.
		/// </summary>
		protected void ListenerCallback(IAsyncResult result)		
		{            
            // The field is cleared by UnregisterWebserver, so a late callback after a disconnect
            // ends here.
            if(listener==null)
				return;

            ozSupportedHttpListener activeListener = (ozSupportedHttpListener) result.AsyncState;

			// Completing a call on a stopped listener would throw, so a stopped listener is
			// checked before EndGetContext.
			if(!activeListener.IsListening)
				return;

			try
			{
				// Everything below, including the accept and the reply, runs under the lock, so
				// callbacks are handled strictly one after another.
				lock(requestLock)
				{            
                    ozSupportedHttpListenerContext context;
					// The finally block queues the next accept even when EndGetContext throws,
					// which keeps the number of pending accepts constant.
					try
					{
						context = activeListener.EndGetContext(result);
					}
					finally
					{
						// Make listener asynchrinously listen for next context
						this.listener.BeginGetContext(ListenerCallback,this.listener);
					}
				
					// Process the context
					try{ProcessRequest(context);}catch(Exception ){}
				
					// The response is closed whether or not ProcessRequest failed, so the client
					// always gets an answer and the connection is released.
					context.Response.Close();
				}
			}
			catch(Exception )
			{
			}
		}
		
		/// <summary>
		/// Parses one inbound MM7 request, hands it to the server and writes the matching XML
		/// reply; request types that need no reply are accepted without output.
		/// </summary>
		protected void ProcessRequest(ozSupportedHttpListenerContext context)	
		{			
			ozHashtable settings= new ozHashtable();
			// Loads the request's data into a settings table; the raw body is logged below under
			// the POSTQUERYSTRING key.
			settings.FromHttpRequest(context);
			
			// A fresh Mm7Message starts with status OK, so a reply carries OK unless parsing or
			// hand-off fails.
			lock(mm7Receive)
			{
				Mm7Message mm7Message = new Mm7Message();
				OzMm7Parser parser = new OzMm7Parser(settings,myError,SmsServer.InstanceDir);
				
				// OzMm7Parser works out the message type from the request before anything is
				// parsed.
				if(SmsServer.CanLogMsgs)
					myError.Report(4871,"URL",context.Request.Url.ToString(),"TYPE",Enum.GetName(typeof(Mm7MessageType), parser.MessageType));

                if(SmsServer.CanLogComm)
                {
                    SmsServer.Logwriter.Log("-> ",(string)settings["POSTQUERYSTRING"]);
                }

                    
				string response=String.Empty;
				switch(parser.MessageType)
				{
                    // The parsed message takes the server-side CallbackId as its MessageId, so the
                    // reply echoes the id the server assigned.
                    case(Mm7MessageType.MessageRequest):
                        OzConnectionSMS env = new OzConnectionSMS();
						try
						{
							mm7Message = parser.Parse(env);
                            mm7Message.MessageType = parser.MessageType;
                            mm7Message.MessageId = env.CallbackId;
							SmsServer.MessageReceived(env);
						}
						catch (Exception)
						{
							// Any failure in parsing or in the server hand-off turns into status
							// code 3000 in the reply rather than an HTTP error.
							mm7Message.StatusCode=3000;
							myError.Report(4856);
						}

						// The reply is built even after a failure, using the same schema as
						// outgoing messages.
						response = TemplateManager.MakeMessage(mm7Message, mms7Schema, false, Mm7MessageType.MessageResponse);
						WriteResponse(context, response);
						break;
					
					// Delivery reports follow the same pattern: parse, pass to the server, answer
					// with status OK or 3000.
					case(Mm7MessageType.DeliveryReportRequest):
                        OzConnectionDeliveryReport dlr = new OzConnectionDeliveryReport();
						try
						{
							mm7Message = parser.Parse(dlr);							
							SmsServer.DeliveryReportReceived(dlr);
                            
						}
						catch(Exception )
						{
							mm7Message.StatusCode=3000;
							myError.Report(4856);
						}

						response = TemplateManager.MakeMessage(mm7Message, mms7Schema, false, Mm7MessageType.DeliveryReportResponse);
						WriteResponse(context, response);

						break;
					
					// These two types are accepted without a reply body, so the client gets an
					// empty response once the context is closed.
					case(Mm7MessageType.DeliveryReportResponse):
						break;
					
					case(Mm7MessageType.ReadReplyRequest):
						break;
				}

                // Logs the reply; for the types without a reply this is the empty string.
                if (response != null)
                {
                    SmsServer.Logwriter.Log("<- ", response);
                }
			}

		}

		/// <summary>
		/// Writes the reply as UTF-8 XML; ContentLength64 is set from the encoded byte count, so
		/// multi-byte characters are counted correctly, and it is set before the body is written.
		/// </summary>
		private void WriteResponse(ozSupportedHttpListenerContext context, string response)
		{
			byte[] buffer = Encoding.UTF8.GetBytes(response);
			context.Response.Headers.Add("Server", SmsServer.ProductName + " HTTP Server");
			// The length must be known before the output stream is written, because headers are
			// sent with the first write.
			context.Response.ContentLength64 = buffer.Length;
			context.Response.Headers.Add("Content-Type", "text/xml");
			context.Response.Headers.Add("Server", SmsServer.ProductName + "/" + SmsServer.ProductVersion);
			System.IO.Stream output = context.Response.OutputStream;
			output.Write(buffer,0,buffer.Length);			
		}
		
	    /// <summary>
	    /// Returns 0 when the MMSC accepted the request or gave an unreadable or empty answer after
	    /// reporting it, and 1 with errorCode set when sending failed or the MMSC reported an
	    /// error. Attachments are read from the message's MMS working folder under the executable
	    /// directory.
	    /// </summary>
	    public override int OnSubmit(OzConnectionSMS env, ref int errorCode, ref string errorMessage)
		{
			try
			{
				// 1. Send the MM7 request on the IP connection layer
			
				//create the message object and MMS version of the message
                string basedir = SmsServer.ExeDir + CyneTraStrings.FileSep + "MMS" + CyneTraStrings.FileSep + env.MessageId;
                // The folder is named after env.MessageId; Directory.GetFiles throws if it does
                // not exist, which ends in the outer catch with code 4851.
                MMSMessage mmsMessage = new MMSMessage(basedir, env.Sender, env.Receiver, env.MessageData);
                // Every file in the folder is attached except the message data and text files,
                // which are matched by name ignoring case.
                string[] filesAndFolders = Directory.GetFiles(basedir);
                foreach (string fl in filesAndFolders)
                {
                    if (!fl.ToLowerInvariant().Contains("msgdata.txt") && !fl.ToLowerInvariant().Contains("msgtext.txt"))
                    {
                        mmsMessage.addAttachment(fl);
                    }
                }

                //check for barcode
                if (env.MessageType.ToUpperInvariant() == "MMS:BARCODE:EAN13")
                {
                    // For EAN13 barcode messages the picture is a bitmap named after the subject
                    // with semicolons removed, for example subject "1234;" gives "1234.bmp".
                    string basedir_barcode = SmsServer.ExeDir + CyneTraStrings.FileSep + "MMS" + CyneTraStrings.FileSep + env.MessageId + CyneTraStrings.FileSep + mmsMessage.subject.Replace(";", "").Trim() + ".bmp";
                    mmsMessage.addAttachment(basedir_barcode);
                }

				// Two GUID boundaries separate the outer SOAP multipart from the inner multipart
				// of attachments; ContentId names the inner part and ContentId2 the XML envelope
				// part.
				string ContentId = Guid.NewGuid().ToString();
				string transactionId = CyneTraStrings.RandomIntString();
				string boundaryId = Guid.NewGuid().ToString();
				string boundaryId2 = Guid.NewGuid().ToString();
				// Build MM7 request Envelope
				Mm7Message msg = new Mm7Message();
				msg.MessageType = Mm7MessageType.MessageRequest;
				msg.TransactionId = transactionId;
				msg.Version = mmsVersion;
				msg.VASPID = mm7Vaspid;
				msg.VASID = mm7Vasid;
                msg.ServiceCode = serviceCode;
                msg.LinkedId = linkedId;
				msg.Sender = env.Sender;
				msg.Recipient = env.Receiver;
				msg.MessageClass = mmsMessage.getMessageClassString();
				msg.Priority = mmsMessage.getMessagePriorityString();
				msg.DeliveryReport = mmsMessage.deliveryReport;
				msg.ReadReply = mmsMessage.readReply;
				msg.Subject = mmsMessage.subject;
				msg.ContentId = ContentId;
				msg.SimpleNumberFormat = useSimpleNumberFormat;
				// The envelope XML is the first part of the outer multipart; its Content-ID is
				// ContentId2, which the outer start parameter points to.
				string envelopeMessage = TemplateManager.MakeMessage(msg, mms7Schema, false, customXml);
				
				//now the text version
				string ContentId2 = CyneTraStrings.RandomIntString();
				StringBuilder buffer = new StringBuilder();

				// One schema value needs an extra blank line before the first boundary and after
				// the envelope.
				if (mms7Schema == "Starhub")
					buffer.Append("\r\n");

				buffer.Append(string.Format("--{0}\r\n", boundaryId));
				buffer.Append(string.Format("Content-Type: text/xml; charset=\"utf-8\"\r\n"));
				buffer.Append(string.Format("Content-ID: <{0}>\r\n\r\n", ContentId2));
				buffer.Append(envelopeMessage + "\r\n");

				if (mms7Schema == "Starhub")
					buffer.Append("\r\n");

				// Build MMS message and then add SMIL if not present
                if (!mmsMessage.attachments.hasSMIL() && mms7Schema != "Provident")
				{
					// generate SMIL message from content
					SMIL mySmil = new SMIL();
					// When the attachments lack a SMIL part, one is generated from the content and
					// added, except for one schema value.
					string smil = mySmil.buildFromMMS(mmsMessage);
					// add SMIL to MMS 
					mmsMessage.attachments.addSMIL(smil);
				}
                                
                // The second outer part is itself multipart/related using boundaryId2, wrapping
                // all attachments.
                buffer.Append(string.Format("--{0}\r\n", boundaryId));
				buffer.Append("Content-Type: multipart/related; ");

                // For most schemas the start parameter names the first attachment's file and
                // declares SMIL as the root type.
                if (mms7Schema != "Starhub" && mms7Schema != "Provident")
                {
                    // Relies on attachments[0] existing; with no attachments this throws and the
                    // outer catch returns 1.
                    buffer.Append(string.Format(" start=\"<{0}>\"; type=\"application/smil\"; ", ((MMSMessageAttachment)mmsMessage.attachments[0]).getFileName()));
                }

				// Its Content-ID is ContentId, the same value the envelope carries as
				// msg.ContentId, which ties the SOAP part to the content.
				buffer.Append(string.Format("boundary=\"{0}\"\r\n", boundaryId2));
				buffer.Append(string.Format("Content-ID: <{0}>\r\n\r\n", ContentId));
				
				// Add message and attachments to the buffer
				foreach(MMSMessageAttachment attachment in mmsMessage.attachments)
				{
					try
					{
						// Attachment bodies are written base64-encoded, matching the
						// Content-Transfer-Encoding header added below.
						string ecb = attachment.makeBody(MMSMessageAttachment.BodyFormat.BASE64);
						string filename = attachment.getFileName();

                        if (mms7Schema == "Provident" && attachment.getFileName().Contains("msgdata") || attachment.getFileName().Contains("msgtext"))
                        {
                            continue;
                        }

                        // For one schema value the SMIL part is left out of the body; all other
                        // attachments are written in full.
                        if (mms7Schema != "Starhub" || !attachment.contentType.ToLower().StartsWith("application/smil"))
                        {
                            buffer.Append(string.Format("--{0}\r\n", boundaryId2));
                            buffer.Append(string.Format("Content-Type: {0}", attachment.contentType));
                            // A charset is added only when the decoded text holds multi-byte
                            // characters: "é" is two UTF-8 bytes, so ASCII decoding gives 2
                            // characters and UTF-8 gives 1, the lengths differ and charset utf-8
                            // is appended; plain ASCII gives equal lengths and no charset.
                            if ((attachment.contentType.ToLower().StartsWith("text/") || attachment.contentType.ToLower().StartsWith("application/smil")) && Encoding.ASCII.GetString(Convert.FromBase64String(attachment.content)).Length != Encoding.UTF8.GetString(Convert.FromBase64String(attachment.content)).Length)
                            {
                                buffer.Append("; charset=\"utf-8\"");
                            }
                            buffer.Append(string.Format("; name=\"{0}\"\r\n", filename));
                            buffer.Append(string.Format("Content-ID: <{0}>\r\n", filename));
                            buffer.Append(string.Format("Content-location: {0}\r\n", filename));
                            buffer.Append("Content-Transfer-Encoding: base64\r\n\r\n");
                            buffer.Append(ecb);
                        }
					}
					catch(Exception ex)
					{
						errorMessage=myError.Report(4861,"FILENAME",attachment.getFileName(),"MSG",ex.Message);
					}

					// A line break follows every attachment, even a skipped or failed one.
					buffer.Append("\r\n");
				}

				//BODY PAYLOAD
				buffer.Append(string.Format("--{0}--\r\n", boundaryId2));
				// The inner boundary is closed before the outer one, so the nesting stays valid.
				buffer.Append(string.Format("--{0}--\r\n", boundaryId));
				
				// The outer start parameter points at ContentId2, the XML envelope part.
				string contentType="multipart/related; boundary=\"" + boundaryId + "\"; type=\"text/xml\"; start=\"<" + ContentId2 +">\"";
				
				// SOAPAction is sent empty; the cache headers are added to every request.
				string[] headers=new string[] {"Cache-Control: no-cache","Pragma: no-cache","SOAPAction: \"\"" };
								
				string response;
                    				
				// Send message - return true if delivered to the MMSC.							
				int errCode=0;
				// SendRequest returns true only for an HTTP 200 answer; response then holds the
				// body.
				if(SendRequest(mm7SubmitUrl, contentType,headers, buffer.ToString(),out response, ref errCode, ref errorMessage))
				{
                    // Message was successfully sent to MMSC

                    // Check result code and return result
                    // The response from the MMSC is an XML document, I'll check on the verbosity of the document...

                    // Reports of a silent (most likely said that the MMS request was successful and type 0x40?) response?
                    if (response == "")
                    {
                        // An empty body after HTTP 200 is reported and the send still returns 0.
                        myError.Report(4862);
                        return 0;
                    }

                    // variations on the message id tag:

                    #region Message Id

                    var messageIdterns = new List<string>();
                    // Three tag forms of the message id are tried in order and the first non-empty
                    // match wins; lookbehind and lookahead keep the tags out of the match.
                    messageIdterns.Add("(?<=<MessageID>).*(?=</MessageID>)");
                    messageIdterns.Add("(?<=<mm7:MessageID>).*(?=</mm7:MessageID>)");
                    messageIdterns.Add("(?<=<Message-ID xsi:type=\"xsd:string\">).*(?=</Message-ID>)");

                    var assignedMessageId = string.Empty;
                    foreach (var messageIdTern in messageIdterns)
                    {
                        assignedMessageId = Regex.Match(response, messageIdTern, RegexOptions.IgnoreCase).Value;
                        if (assignedMessageId.Length > 0)
                        {
                            break;
                        }
                    }

                    // When a message id is found it becomes the callback id that later delivery
                    // reports are matched against.
                    if (assignedMessageId.Length > 0)
                    {
                        env.CallbackId = assignedMessageId;
                        myError.Report(4872, "MESSAGEID", env.MessageId, "CALLBACKID", env.CallbackId);
                    }

                    #endregion

                    // Look for successful responses:
                    // variations on the success response tag:
                    if (response.ToLowerInvariant().IndexOf("statuscode>1000") > -1 || response.ToLowerInvariant().IndexOf("statustext>success") > -1 || response.ToLowerInvariant().IndexOf("1000</request-status") > -1)
                    {
                        // We need to send the callback id.
                        // If it's available

                        if (response.ToLowerInvariant().IndexOf("messageid>") > -1)
                        {
                            // Takes the text after the first "messageid>" up to the next "<",
                            // overwriting the id found above; "<mm7:MessageID>abc</mm7:MessageID>"
                            // gives pos at "MessageID>", skips its 10 characters and keeps "abc".
                            int pos = response.ToLowerInvariant().IndexOf("messageid>");
                            string x = response.Substring(pos + 10);
                            pos = x.IndexOf("<");
                            x = x.Substring(0, pos);

                            env.CallbackId = x;
                        }


                        // Clean up
                        try
                        {
                            // After success the working folders for the message id, the callback
                            // id and basedir are deleted; any error in that cleanup is ignored.
                            if (env.MessageId != string.Empty)
                            {
                                string tempD = Path.Combine(Path.Combine(SmsServer.ExeDir, "MMS"), env.MessageId);
                                if (Directory.Exists(tempD))
                                {
                                    Directory.Delete(tempD, true);
                                }
                            }

                            if (env.CallbackId != string.Empty)
                            {
                                string tempD = Path.Combine(Path.Combine(SmsServer.ExeDir, "MMS"), env.CallbackId);
                                if (Directory.Exists(tempD))
                                {
                                    Directory.Delete(tempD, true);
                                }
                            }

                            // basedir is only deleted when it differs from the instance directory.
                            if (basedir != SmsServer.InstanceDir && (!String.IsNullOrEmpty(basedir)) && Directory.Exists(basedir))
                            {
                                Directory.Delete(basedir, true);
                            }
                        }
                        catch (Exception ) { }

                        // Success: errorCode is left unchanged.
                        return 0;
                    }

                    // Something went wrong
                    // Assume it has gone wrong...
                    if (response.ToLowerInvariant().IndexOf("statustext>") > -1)
                    {
                        // Without a success marker, the text of the first StatusText tag becomes
                        // the error message; pos skips the 11 characters of "statustext>".
                        int pos = response.ToLowerInvariant().IndexOf("statustext>");
                        string x = response.Substring(pos + 11);
                        pos = x.IndexOf("<");
                        x = x.Substring(0, pos);

                        // Code 4855 marks an error reported by the MMSC, while 4852 and 4851 below
                        // mark a failed HTTP request and an exception inside OnSubmit.
                        errorCode = 4855;
                        errorMessage = x;

                        return 1;
                    }

                    // we shouldn't really get to here - the plot is that the message response returned something weird that we cant understand.

                    myError.Report(4863);
                    // An answer with neither a success marker nor a status text is reported and
                    // still counts as handled.
                    return 0;

                }
				else
				{
					// SendRequest has already set errorMessage and usually errorCode 4853; this
					// overwrites the code with 4852.
					errorCode=4852;
					return 1;
				}				
			}
			catch(Exception ex)
			{
				// Any exception while building the message, including a missing folder or
				// attachment, ends here.
				errorCode=4851;
				errorMessage = ex.Message;
				return 1;
			}
		}

		
		#endregion
		
		#region Callback to send to MM7 gateway        

		/// <summary>
		/// Posts postData to urlBase and returns true only for HTTP 200, with the body in response;
		/// on an exception it sets errorCode 4853 and the message, reports it and returns false
		/// with an empty response.
		/// </summary>
		private bool SendRequest(string urlBase, string contentType, System.Collections.Generic.IEnumerable<string> headers, string postData, out string response, ref int errorCode, ref string errorMessage)
		{
			try
			{
				// The @POSTURL@ placeholder, if the templates left one in the body, is replaced
				// with the target URL.
				postData = postData.Replace("@POSTURL@", urlBase);
				HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(urlBase);
				
				webRequest.Method = "POST";
				webRequest.ContentType=contentType;

				webRequest.UserAgent = SmsServer.ProductName + "/" + SmsServer.ProductVersion;
				webRequest.KeepAlive = false;

				// With Expect100Continue off the body goes out at once rather than after a
				// 100-continue reply.
				webRequest.ServicePoint.Expect100Continue = false;
				webRequest.ServicePoint.ConnectionLimit = 50;

				//if overrideTimeOut =true and the overrideTimeoutinterval > 0 then set timeout
				if ((overrideTimeout == true) && (overrideTimeoutInterval > 0))
				{
					// The interval is in seconds, so 30 becomes a timeout of 30000 milliseconds.
					webRequest.Timeout = (overrideTimeoutInterval * 1000);
				}

                //add Httpcredentials
                if (httpUserName != ""&&httpAuthorizationMethod.ToLowerInvariant()=="basic")
                {
                    // The Basic header is also added directly, so the first request carries the
                    // credentials instead of waiting for a 401 challenge.
                    webRequest.Credentials = new NetworkCredential(httpUserName, httpPassword);

                    // Hack
                    webRequest.Headers.Add("Authorization: Basic " + System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(httpUserName + ":" + httpPassword)));
                }
                 
				//add proxy credentials
				if(!String.IsNullOrEmpty(proxy))
				{
					
					// Proxy credentials are sent even when empty; local addresses bypass the
					// proxy.
					NetworkCredential _oNetworkCredential = new NetworkCredential(proxyUser, proxyPassword);
					WebProxy _oWebProxy = new WebProxy(proxy, proxyPort);
					
					_oWebProxy.BypassProxyOnLocal=true;
					_oWebProxy.Credentials=_oNetworkCredential;
					webRequest.Proxy=_oWebProxy;                    
				}

				//add certificate for httpsconnecions
				if((urlBase.ToLowerInvariant().StartsWith("https:"))&&(useCert==true))
				{
					// A client certificate is attached only for https URLs with UseCert on; a
					// password is passed only when one is configured.
					X509Certificate2 certificate;

					//check if cert has password
					if(clientCertPass=="")
						certificate= new X509Certificate2(certFile);
					else
						certificate= new X509Certificate2(certFile,clientCertPass);

					webRequest.ClientCertificates.Add(certificate);				
				}
				
				
				// Caller headers are added last, after any Authorization header.
				foreach (string header in headers)
				{
					webRequest.Headers.Add(header);										
				}
				
				//add postdata to the web request
				byte[] data = Encoding.UTF8.GetBytes(postData);

				// ContentLength is the UTF-8 byte count, not the string length, so it matches the
				// bytes written.
				webRequest.ContentLength = data.Length;
								
				using (Stream reqStream = webRequest.GetRequestStream())
				{
					reqStream.Write(data, 0, data.Length);
				}


                if (SmsServer.CanLogComm)
                {
                    string s = webRequest.Method + " " + webRequest.RequestUri + " HTTP/" + webRequest.ProtocolVersion + CyneTraStrings.Eol;
                    string headerText = webRequest.Headers.ToString();
                    // The Authorization value is masked before the headers are logged, so the
                    // credentials never reach the log.
                    string authorization = webRequest.Headers["Authorization"];
                    if (!String.IsNullOrEmpty(authorization))
                        headerText = headerText.Replace(authorization, "Basic ****");
                    s += headerText;
                    s += Encoding.UTF8.GetString(data);

                    SmsServer.Logwriter.Log("<-", s);
                }

				//send the request to the server and wait for the response
				using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
				{
                    // Read the content of the Webresponse. Result should be as above XML document
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(webResponse.GetResponseStream()))
                    {
                        // The whole body is read before the status is checked, so it is logged
                        // even for a non-200 answer.
                        response = sr.ReadToEnd();
                    }
   					
					if(SmsServer.CanLogComm)
					{
						string s="HTTP " + (int)webResponse.StatusCode +" "+webResponse.StatusDescription + CyneTraStrings.Eol;
						s +=webResponse.Headers.ToString();
						s +=response;
						SmsServer.Logwriter.Log("->",s);
					}
					
					//if all is okay then
					if(webResponse.StatusCode==HttpStatusCode.OK)
					{
						// HttpWebRequest throws a WebException from GetResponse for error
						// statuses; these end in the catch block below.
						return true;
					}
					else
					{
						// A non-200 answer that did not throw still counts as failure and its body
						// is discarded.
						response="";
						return false;
					}
				}
			}

			catch (Exception e)
			{
				// Every network, certificate or protocol failure ends here.
				errorCode = 4853;
				errorMessage = e.Message;
				myError.Report(4854,"URL",urlBase,"MSG",e.Message);				
				response = "";
				return false;
			}
		}
		#endregion
	}
}
