/*
 * Connects an SMS server to HTTP-based providers: each outgoing message becomes an HTTP POST built
 * from the selected template, and the provider's reply decides success or failure. A local HTTP
 * listener turns incoming requests into delivery reports or received messages for the server. The
 * host calls OnInit first to create the listener and sender, then OnConfigure to load settings
 * into fields, then OnConnect and OnDisconnect to start and stop the listener, and OnSubmit once
 * per outgoing message. CurrentTemplate picks the branch in every build and parse method. The
 * parameter mapping supplies per-template extras, and the cached session id is reused across
 * submits.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.Collections.Generic;
using System.Web;
using CyneTra;
using ozConnectionAPI;
using System.Collections.Specialized;
using garviNia.TemplateDir;
using System.Security.Cryptography;
using quareZo;
using System.Collections;

namespace garviNia
{
    public class Main : OzConnectionEventsImpl
    {        
        /// <summary>
        /// Set in OnConfigure from the selected template name. Compared by reference against the
        /// Template members in every build and parse method; Template.None blocks sending.
        /// </summary>
        public Template         CurrentTemplate;
        public OzError          Error;
        /// <summary>
        /// Content-type string sent with request bodies, chosen from ContentType values with
        /// text/xml as the default.
        /// </summary>
        public string           OutgoingRequest;
        public string           OutgoingResponse;

        private garviNia_ConfigForm    _form = null;
        private HttpHost                _httpHost;
        private HttpSyncSender          _httpSender;
                
        private string                  _authenticationType;
        private List<string>            _customHeaders;        
        /// <summary>
        /// Key/value pairs parsed from the multi-line parameter-mapping setting. Some templates
        /// require certain keys (accountletter, secretkey, sendername) before a body can be built.
        /// </summary>
        private Dictionary<string, string> _mapping;
        private string                  _listenUrl;
        private string                  _sendUrl;        
        private string                  _userName;        
        private string                  _password;
        private string                  _proxy;
        private string                  _proxyUsername;
        private string                  _proxyPassword;        
        private string                  _certFile;        
        private string                  _certPass;
        private string                  _loginUrl;
        /// <summary>
        /// Session id from the last successful login request. It stays null until a login succeeds
        /// and is passed with every send.
        /// </summary>
        private string                  _sessionId = null;
        /// <summary>
        /// Milliseconds, converted from the seconds value in the settings.
        /// </summary>
        private int                     _timeout;
        private int                     _proxyPort;
        private bool                    _sha1Password;
        private bool                    _useCert;
        private bool                    _encodeOutgoing;
        private bool                    _encodeIncoming;
        private bool                    _issueLogin;
        private bool                    _issuePeriodic;
        
        /// <summary>
        /// Creates the form lazily on first request and returns the same instance on every later
        /// call.
        /// </summary>
        public override Form OnGetConfigformControl()
        {
            if (this._form == null)
            {
                this._form = new garviNia_ConfigForm();
            }
            return this._form;
        }

        public override string OnGetConfigFormControlName()
        {
            return "garviNia_ConfigForm";
        }

        public override void OnInit()
        {
            this.Description.ServiceProviderConnectionName        = "HTTP Service Provider";
            this.Description.ServiceProviderConnectionDescription = "The HTTP Service Provider is a template-based provider which lets you send and receive HTTP Requests and delivery reports based on the schema you provide. For more information please contact Ozeki Support.";
            this.Description.ServiceProviderProtocol              = "HTTPSP";
            this.Description.Page                                 = "IP SMS connections (SMS)";
            this.Description.LicenceName                          = "HTSP";
            this.Description.Order                                = 20;

            // The listener, the sender, the mapping and the error reporter exist only when a
            // server is attached. OnConfigure and the send path use them without checking, so they
            // depend on this having run with a server.
            if(this.SmsServer != null)
            {
                this.Error              = new OzError(this.SmsServer.Logwriter);
                this._httpHost          = new HttpHost();
                this._httpSender        = new HttpSyncSender();
                this._mapping           = new Dictionary<string, string>();
                // Subscribes before any configure or start, so every request the listener accepts
                // reaches ContextReceived.
                this._httpHost.ContextReceived += new EventHandler<HttpContext>(this.ContextReceived);
            }
        }

        public override void OnConfigure(CyneTra.ozHashtable settings, StringBuilder error)
        {
            OzValueProperties val;

            // Each setting is read with its default. The validator writes problems into error and
            // returns a value object the typed getters read from.
            val = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tSendUrl", settings, "http://0.0.0.0:4000/Send", error);
            this._sendUrl = val.GetStringParamValue;

            val = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tListenUrl", settings, "http://192.168.115.72:4001/Receive/", error);
            this._listenUrl = val.GetStringParamValue;
            
            ArrayList templatelist = new ArrayList(Template.GetValues());
            // The template must be one of Template.GetValues(), defaulting to "None".
            // Template.Parse then maps the stored name to the shared Template instance that the
            // reference comparisons use.
            val = OzValueValidator.CheckValue(SmsServer.Logwriter, "tSelectedTemplate", settings, templatelist, "None", true, false, false, new OzValueCheckType(OzValueValidator.ValueCheckGeneral), false, error);
            this.CurrentTemplate = Template.Parse(val.GetStringParamValue);
            
            ArrayList authtypelist = new ArrayList(AuthenticationType.GetValues());
            val = OzValueValidator.CheckValue(SmsServer.Logwriter, "tAuthMethod", settings, authtypelist, "None", true, false, false, new OzValueCheckType(OzValueValidator.ValueCheckGeneral), false, error);
            this._authenticationType = val.GetStringParamValue;

            val = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tHttpUsername", settings, "", error);
            this._userName = val.GetStringParamValue;

            val = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tHttpPassword", settings, "", error);
            this._password = val.GetStringParamValue;

            // The stored password may be held as "_ENC_" followed by ciphertext. The
            // five-character prefix is stripped and the rest decrypted, so later code always sees
            // plain text.
            val = OzValueValidator.CheckValue(SmsServer.Logwriter, "PasswordHTTP", settings, null, "", false, false, false, new OzValueCheckType(OzValueValidator.ValueCheckGeneral), false, error);
            this._password = val.GetStringParamValue;
            if (this._password.StartsWith("_ENC_"))
                this._password = OzCypher.Decrypt(this._password.Substring(5), true);

            // A non-empty password is written back to the settings in encrypted, prefixed form, so
            // the stored copy is the encrypted one. The plain value stays only in the field.
            if (settings.ContainsKey("PASSWORDHTTP") && this._password.Length > 0)
            {
                settings["PASSWORDHTTP"] = "_ENC_" + OzCypher.Encrypt(this._password, true);
                val.ParamValue = settings["PASSWORDHTTP"];
            }

            val = OzValueValidator.CheckValueOnOffOff(SmsServer.Logwriter, "tSha1Password", settings, error);
            this._sha1Password = val.GetBoolParamValue;

            val = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tProxy", settings, "", error);
            this._proxy = val.GetStringParamValue;

            val = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tProxyPort", settings, "", error);
            this._proxyPort = val.GetInt32ParamValue;

            val = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tLoginUrl", settings, "", error);
            this._loginUrl = val.GetStringParamValue;
            
            val = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tProxyUsername", settings, "", error);
            this._proxyUsername = val.GetStringParamValue;

            // Same decrypt-then-store-encrypted pattern as the HTTP password, applied to the proxy
            // password.
            val = OzValueValidator.CheckValue(SmsServer.Logwriter, "PasswordProxy", settings, null, "", false, false, false, new OzValueCheckType(OzValueValidator.ValueCheckGeneral), false, error);
            this._proxyPassword = val.GetStringParamValue;
            if (this._proxyPassword.StartsWith("_ENC_"))
                this._proxyPassword = OzCypher.Decrypt(this._proxyPassword.Substring(5), true);

            if (settings.ContainsKey("PASSWORDPROXY") && this._proxyPassword.Length > 0)
            {
                settings["PASSWORDPROXY"] = "_ENC_" + OzCypher.Encrypt(this._proxyPassword, true);
                val.ParamValue = settings["PASSWORDPROXY"];
            }

            val = OzValueValidator.CheckValueOnOffOff(SmsServer.Logwriter, "tUseCert", settings, error);
            this._useCert = val.GetBoolParamValue;

            val = OzValueValidator.CheckValueOnOffOff(SmsServer.Logwriter, "tIssueLoginRequest", settings, error);
            this._issueLogin = val.GetBoolParamValue;

            val = OzValueValidator.CheckValueOnOffOff(SmsServer.Logwriter, "tIssuePeriodicLoginRequest", settings, error);
            this._issuePeriodic = val.GetBoolParamValue;

            val = OzValueValidator.CheckValueOnOffOn(SmsServer.Logwriter, "tEncodeOutgoing", settings, error);
            this._encodeOutgoing = val.GetBoolParamValue;

            val = OzValueValidator.CheckValueOnOffOn(SmsServer.Logwriter, "tEncodeIncoming", settings, error);
            this._encodeIncoming = val.GetBoolParamValue;

            val = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tCertFile", settings, "", error);
            this._certFile = val.GetStringParamValue;

            // Same decrypt-then-store-encrypted pattern, applied to the certificate password.
            val = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "PasswordCert", settings, "", error);
            this._certPass = val.GetStringParamValue;
            if (this._certPass.StartsWith("_ENC_"))
                this._certPass = OzCypher.Decrypt(this._certPass.Substring(5), true);

            if (settings.ContainsKey("PASSWORDCERT") && this._certPass.Length > 0)
            {
                settings["PASSWORDCERT"] = "_ENC_" + OzCypher.Encrypt(this._certPass, true);
                val.ParamValue = settings["PASSWORDCERT"];
            }

            ArrayList contentTypeValues = new ArrayList(ContentType.GetValues());
            val = OzValueValidator.CheckValue(SmsServer.Logwriter, "tRequestContentType", settings, contentTypeValues, "text/xml", true, false, false, new OzValueCheckType(OzValueValidator.ValueCheckGeneral), false, error);
            this.OutgoingRequest = val.GetStringParamValue;

            // The mapping text is parsed right away so _mapping matches the current settings
            // before any send.
            string mapping = String.Empty;
            val = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tParameterMapping", settings, "", error);
            mapping = val.GetStringParamValue;

            this.FillParameterMapping(mapping);

            val = OzValueValidator.CheckValue(SmsServer.Logwriter, "tResponseContentType", settings, contentTypeValues, "text/xml", true, false, false, new OzValueCheckType(OzValueValidator.ValueCheckGeneral), false, error);
            this.OutgoingResponse = val.GetStringParamValue;

            val = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tTimeout", settings, "10", error);
            // Example: the default "10" gives 10 * 1000 = 10000 ms for the sender.
            this._timeout = val.GetInt32ParamValue * 1000; //sec-> msec

            val = OzValueValidator.CheckValueOptDef(SmsServer.Logwriter, "tAdditionalHeaders", settings, "", error);
            // Headers are separated by ';'. For example "A: 1;B: 2" yields two entries, and an
            // empty setting yields an empty list rather than null.
            this._customHeaders = String.IsNullOrEmpty(val.GetStringParamValue) ? new List<string>() : new List<string>(val.GetStringParamValue.Split(';'));

            // These checks only report configuration problems; configuration continues and the
            // values are kept as they are.
            if (this.CurrentTemplate == Template.None)
                this.Error.Report(5581);

            if (this._authenticationType == AuthenticationType.Basic.Value)
            {
                if (String.IsNullOrEmpty(this._userName) || String.IsNullOrEmpty(this._password))
                    this.Error.Report(5582);
            }

            if (!String.IsNullOrEmpty(this._proxy))
            {
                // A proxy host requires a proxy user name, a proxy password and a non-zero port.
                if (String.IsNullOrEmpty(this._proxyUsername) || String.IsNullOrEmpty(this._proxyPassword) || this._proxyPort == 0)
                    this.Error.Report(5583);
            }

            // A bad listen URL is reported, not thrown, so the sender and the base class still get
            // configured.
            try
            {
                this._httpHost.Configure(this, this._listenUrl);
            }
            catch (Exception ex)
            {
                this.Error.Report(5549, "MSG", ex.Message);
            }

            // The sender gets the timeout in milliseconds, and the base class is configured last,
            // after every field is set.
            this._httpSender.Configure(this, this._timeout);
            base.OnConfigure(settings, error);
        }

        /// <summary>
        /// Rebuilds _mapping from text with one "key=value" per line.
        /// </summary>
        private void FillParameterMapping(string parameterMapping)
        {
            // Cleared first so keys from an earlier configuration do not survive a reconfigure.
            if (this._mapping != null)
                this._mapping.Clear();

            if (String.IsNullOrEmpty(parameterMapping))
                return;

            try
            {
                string[] mappings = parameterMapping.Split('\n');
                foreach (string mapping in mappings)
                {
                    // Lines without '=' are skipped. The line is split at the first '=' only, so
                    // "a=b=c" gives key "a" and value "b=c".
                    if (mapping.Split('=').Length >= 2)
                    {
                        int index = mapping.IndexOf('=');
                        string key = mapping.Substring(0, index);
                        // Only the value is trimmed of spaces, CR and LF. A "\r" left by a CRLF
                        // line ending is removed, but a key like "a " keeps its trailing space.
                        string value = mapping.Substring(index + 1, mapping.Length - index - 1).Trim('\x20', '\x000D', '\x000A');
                        // Dictionary.Add throws on a duplicate key. The catch below reports it,
                        // and the lines after the duplicate are not added, because the whole loop
                        // sits inside the try.
                        this._mapping.Add(key, value);
                    }
                }
            }
            catch (Exception ex)
            {
                this.Error.Report(5553, "MSG", ex.Message);
            }
        }

        public override string OnGetNiceName()
        {
            return this.SmsServer.NiceName;
        }
        
        /// <summary>
        /// Listener start failures are logged but not returned. The result always comes from
        /// base.OnConnect.
        /// </summary>
        public override int OnConnect()
        {
            try
            {
                this._httpHost.Start();
                this.Error.Report(5621, "MSG", this._listenUrl);
            }
            catch (Exception ex)
            {
                this.Error.Report(5541, "MSG", ex.Message);
            }

            return base.OnConnect();
        }
        
        /// <summary>
        /// Stop failures are logged, and the base disconnect runs either way.
        /// </summary>
        public override void OnDisconnect()
        {
            try
            {
                this._httpHost.Stop();
                this.Error.Report(5622);
            }
            catch (Exception ex)
            {
                this.Error.Report(5542, "MSG", ex.Message);
            }

            base.OnDisconnect();
        }

        public override bool SendSegmented()
        {
            // Whether messages go out segmented depends on the selected template.
            return this.CurrentTemplate.SendSegmented;
        }

        public override bool SendTextAsBinary()
        {
            return true;
        }

        /// <summary>
        /// Returns 0 when the provider accepts the message and 1 on any failure. On failure,
        /// errorCode and errorMessage are set to the reported code and text.
        /// </summary>
        public override int OnSubmit(OzConnectionSMS sms, ref int errorCode, ref string errorMessage)
        {
            if (this.CurrentTemplate == Template.None)
            {
                errorMessage = this.Error.Report(5543);
                errorCode = 5543;
                return 1;
            }

            // Login handling runs only when enabled. With no login URL it only reports the problem
            // and still sends. With no session yet it logs in once, and with periodic login on it
            // logs in again before every send. A failed login leaves the id null, so the next
            // submit tries again.
            if (this._issueLogin)
            {
                if (String.IsNullOrEmpty(this._loginUrl))
                    this.Error.Report(5551);
                else if (String.IsNullOrEmpty(this._sessionId))
                    this._sessionId = this.GetSessionId();
                else if (this._issuePeriodic)
                    this._sessionId = this.GetSessionId();
            }

            string contentType;
            // contentType comes out of the builder because some branches override the configured
            // type, such as the multipart voice request.
            string body = this.CreateRequestBody(sms, out contentType);

            // A null or empty body covers every builder failure: unsupported template or message
            // type, missing mapping keys, or serialization errors.
            if (String.IsNullOrEmpty(body))
            {
                errorMessage = this.Error.Report(5546);
                errorCode = 5546;
                return 1;
            }            
            
            string errormessage;
            // The Web2Sms template is flagged so the sender can treat it differently.
            bool isWeb2Sms = CurrentTemplate == Template.GalrotroWeb2Sms;
            string response = this._httpSender.SendRequest(this._sendUrl, 
                                                            this.GetHttpMethod(), 
                                                            contentType,
                                                            this._authenticationType,
                                                            this._userName,
                                                            this._password, this._proxy, this._proxyUsername, this._proxyPassword, this._proxyPort, this._certFile, this._certPass, this._customHeaders, body, this._sessionId, out errormessage, isWeb2Sms);

            // A non-empty error text from the sender means the HTTP exchange itself failed, so the
            // response is not parsed.
            if(!String.IsNullOrEmpty(errormessage))
            {
                errorMessage = this.Error.Report(5544, "MSG", errormessage);
                errorCode = 5544;
                return 1;
            }            

            string message;
            if (this.ParseResponseSuccess(response, out message))
            {
                this.Error.Report(5623, "MSG", message);
                // Template.Rest already set CallbackId to its generated sender id while the body
                // was built, so it is only logged here.
                if (CurrentTemplate == Template.Rest)
                {
                    this.Error.Report(5623, "MSG", sms.CallbackId);
                    return 0;
                }
                else if(CurrentTemplate == Template.GalrotroWeb2Sms)
                {
                    return 0;
                }
                else
                {

                    // For the remaining templates the callback id is cut from the success message
                    // text, starting five characters after the first ", ".
                    int index = message.IndexOf(", ") + 5;
                    sms.CallbackId = message.Substring(index);
                    this.Error.Report(5623, "MSG", sms.CallbackId);
                    return 0;
                }
            }
            
            errorMessage = this.Error.Report(5545, "MSG", message);
            errorCode = 5545;
            return 1;                                    
        }

        /// <summary>
        /// Handler for every request the listener receives. The body is HTML-decoded first when
        /// incoming encoding is on, and the parse outcome is logged.
        /// </summary>
        private void ContextReceived(object sender, HttpContext httpContext)
        {
            string message;
            string body = this._encodeIncoming ? HttpUtility.HtmlDecode(httpContext.HttpBody) : httpContext.HttpBody;
            
            if (!this.ParseIncomingRequest(body, out message))
            {
                this.Error.Report(5547, "MSG", message);
                return;
            }

            this.Error.Report(5625, "MSG", message);
        }
        
        /// <summary>
        /// Returns the SHA-1 digest of the text's bytes as 40 lowercase hex characters.
        /// BitConverter gives "AB-CD-…", and removing the dashes and lowercasing gives "abcd…".
        /// </summary>
        private string CalculateSHA1(string text, Encoding enc)
        {
            byte[] buffer = enc.GetBytes(text);
            using (SHA1CryptoServiceProvider cryptoTransformSHA1 = new SHA1CryptoServiceProvider()) {
                return BitConverter.ToString(cryptoTransformSHA1.ComputeHash(buffer)).Replace("-", "").ToLower();
            }
        }

        /// <summary>
        /// Builds the POST body for the current template. Every path assigns contentType, even
        /// those that return null, and a null return makes OnSubmit fail the message.
        /// </summary>
        private string CreateRequestBody(OzConnectionSMS sms, out string contentType)
        {
            if (this.CurrentTemplate == Template.InfoBlast)
            {
                // Plain text messages become an ampersand-joined form. The password is sent as its
                // SHA-1 hex, and the hash key is SHA-1 of user name, plain password and receiver
                // joined together.
                if (sms.MessageType.Equals("SMS:TEXT"))
                {
                    global::garviNia.TemplateDir.Infoblast_SendRequest request = new global::garviNia.TemplateDir.Infoblast_SendRequest()
                    {                    
                        username = this._userName,
                        password = CalculateSHA1(this._password, Encoding.ASCII),
                        msgtype = "text",
                        message = sms.MessageData,
                        to = sms.Receiver.Replace("+", ""),
                        hashkey = CalculateSHA1(this._userName + this._password + sms.Receiver, Encoding.ASCII),
                        filename = "",
                        transcid = sms.MessageId
                    };
                    HttpTemplateSerializer<global::garviNia.TemplateDir.Infoblast_SendRequest> bodySerializer = new HttpTemplateSerializer<global::garviNia.TemplateDir.Infoblast_SendRequest>(SerializeType.AMPERSAND, this._encodeOutgoing);
                    contentType = this.OutgoingRequest;
                    return bodySerializer.Serialize(request);
                }
                else if (sms.MessageType.Equals("MMS:XML"))
                {
                    MMSMessage mms = new MMSMessage(SmsServer.ExeDir + CyneTraStrings.FileSep + "MMS" + CyneTraStrings.FileSep + sms.MessageId, sms.Sender, sms.Receiver, sms.MessageData);
                    StringBuilder sb = new StringBuilder();

                    string boundsep = "boundsep";
                    sb.Append(string.Format("--{0}\r\n", boundsep));

                    MMSMessageAttachment voiceAttachment = null;
                    // The voice file is the first attachment whose file name contains neither
                    // "msgdata" nor "msgtext". If none matches, the message is rejected.
                    foreach (MMSMessageAttachment attachment in (ArrayList)mms.attachments)
                    {
                        if (!attachment.getFileName().Contains("msgdata") && !attachment.getFileName().Contains("msgtext"))
                        {
                            voiceAttachment = attachment;
                            break;
                        }
                    }

                    if (voiceAttachment == null)
                    {
                        this.Error.Report(5548);
                        contentType = null;
                        return null;
                    }

                    TemplateDir.Infoblast_SendRequest req = new TemplateDir.Infoblast_SendRequest()
                    {
                        username = this._userName,
                        password = CalculateSHA1(this._password, Encoding.ASCII),
                        msgtype = "voice",
                        message = mms.getMessageText().Trim('\r', '\n'),
                        to = sms.Receiver.Replace("+", ""),
                        hashkey = CalculateSHA1(this._userName + this._password + sms.Receiver, Encoding.ASCII),
                        filename = voiceAttachment.getFileName().Trim('\r', '\n'),
                        transcid = sms.MessageId
                    };
                    HttpTemplateSerializer<global::garviNia.TemplateDir.Infoblast_SendRequest> serializer = new HttpTemplateSerializer<global::garviNia.TemplateDir.Infoblast_SendRequest>(SerializeType.AMPERSAND, this._encodeOutgoing);
                    string body = serializer.Serialize(req);
                    
                    sb.Append(string.Format("Content-Type: {0}; charset=\"utf-8\"\r\n\r\n", OutgoingRequest));
                    sb.Append(body).Append("\r\n").Append(string.Format("--{0}\r\n", boundsep));
                    sb.Append(string.Format("Content-Type: {0}\r\n", voiceAttachment.contentType));
                    sb.Append("Content-Transfer-Encoding: base64\r\n\r\n");
                    sb.Append(voiceAttachment.makeBody(MMSMessageAttachment.BodyFormat.SINGLE_LINE)).Append("\r\n");
                    sb.Append(string.Format("--{0}--\r\n", boundsep));
                    // The boundary must match the "--boundsep" separators written above, or the
                    // receiver cannot split the parts.
                    contentType = ContentType.MultipartFormData.Value + ";boundary=" + boundsep;
                    return sb.ToString();
                }
            }
            else if (this.CurrentTemplate == Template.Bezeq)
            {
                // This template builds an XML document and adds its delivery notification URL, the
                // local listen URL, so reports come back to the listener.
                contentType = this.OutgoingRequest;
                try
                {
                    BezeqSendRequest template = new BezeqSendRequest();
                    
                    template.Content.Type = "sms";
                    template.Content.Message = sms.MessageData;

                    template.Recipients.PhoneNumber = sms.Receiver;
                    
                    template.Settings.SenderName = sms.Username;
                    template.Settings.DeliveryNotificationUrl = this._listenUrl;
                    template.Settings.CustomerMessageID = sms.MessageId;

                    // Configured mapping entries are applied first and the message's optional
                    // parameters after them. A parameter that names the same property as a mapping
                    // entry is therefore set last.
                    foreach(KeyValuePair<string, string> mapping in this._mapping)
                    {
                        template.SetProperty(mapping.Key, mapping.Value);
                    }

                    foreach (KeyValuePair<string, string> mapping in sms.OptionalParameters)
                    {
                        template.SetProperty(mapping.Key, mapping.Value);
                    }

                    // This method fills the user credentials only through SetProperty, so they
                    // must arrive via the mapping or the message parameters.
                    if (String.IsNullOrEmpty(template.User.Username) || String.IsNullOrEmpty(template.User.Password))
                    {
                        this.Error.Report(5552, "MSG", "Username or Password");
                        return null;
                    }

                    HttpTemplateSerializer<BezeqSendRequest> bezeqSerializer = new HttpTemplateSerializer<BezeqSendRequest>(SerializeType.XML, this._encodeOutgoing);
                    string body = bezeqSerializer.Serialize(template);
                    // When outgoing encoding is on, the serialized XML is URL-encoded as UTF-8 and
                    // then sent as the value of a single form field.
                    if (this._encodeOutgoing)
                        body = HttpUtility.UrlEncode(body, Encoding.UTF8);
                    return "InforuXML=" + body;
                }
                catch (Exception ex)
                {
                    this.Error.Report(5554, "MSG", ex.Message);
                    return null;
                }
            }
            else if (this.CurrentTemplate == Template.GalrotroHu)
            {
                if (sms.MessageType.Equals("SMS:TEXT"))
                {
                    global::garviNia.TemplateDir.GalrotroHu_SendRequest request = new global::garviNia.TemplateDir.GalrotroHu_SendRequest()
                    {
                        username = this._userName,
                        password = this._password,
                        dst = sms.Receiver,
                        text = sms.MessageData,
                        srr = sms.Deliveryreportrequest ? "3" : "0"
                    };
                    HttpTemplateSerializer<global::garviNia.TemplateDir.GalrotroHu_SendRequest> bodySerializer = new HttpTemplateSerializer<global::garviNia.TemplateDir.GalrotroHu_SendRequest>(SerializeType.AMPERSAND, this._encodeOutgoing);
                    contentType = this.OutgoingRequest;
                    return bodySerializer.Serialize(request);
                }
            }
            else if (this.CurrentTemplate == Template.Rest)
            {
                // Template.Rest cannot send without an "accountletter" mapping, because that
                // letter starts the sender id.
                if(!this._mapping.ContainsKey("accountletter"))
                {                    
                    this.Error.Report(5555);
                    contentType = OutgoingRequest;
                    return null;
                }

                // The generated id serves as the request's From value and as the message's
                // CallbackId. OnSubmit logs it for this template instead of cutting it from the
                // reply.
                string accountId = this._mapping["accountletter"] + RestUtilities.CreateId();
                sms.CallbackId = accountId;

                IRestSendRequest request;
                // The mere presence of both "coding" and "charset" keys selects the Unicode
                // request. Their values are ignored, and the text is always converted to UCS-2
                // with coding "2".
                if (this._mapping.ContainsKey("coding") && this._mapping.ContainsKey("charset"))
                {
                    string message = TemplateDir.RestUtilities.ConvertToUcs2(sms.MessageData);
                    string coding = "2";
                    string charset = "UCS-2";

                    int priority = 1;
                    // Priority must parse to 0, 1 or 2. Anything else becomes 1, so "5" gives 1
                    // and "2" stays 2.
                    if (this._mapping.ContainsKey("priority"))
                    {
                        if (int.TryParse(this._mapping["priority"], out priority))
                        {
                            if (priority < 0 || priority > 2)
                                priority = 1;
                        }
                        else
                            priority = 1;
                    }

                    string account = this._mapping.ContainsKey("account") ? this._mapping["account"] : "";

                    request = new RestSendUnicodeRequest
                    {
                        Username = this._userName,
                        Password = this._password,
                        From = accountId,
                        To = sms.Receiver,
                        Coding = coding,
                        CharSet = charset,
                        Text = message,
                        Priority = priority.ToString(),
                        Account = account
                    };
                }
                else
                {
                    // On this path the priority text from the mapping is passed on unchecked.
                    string priority = this._mapping.ContainsKey("priority") ? this._mapping["priority"] : "1";
                    string account = this._mapping.ContainsKey("account") ? this._mapping["account"] : "";

                    request = new RestSendGsmRequest
                    {
                        Username = this._userName,
                        Password = this._password,
                        From = accountId,
                        To = sms.Receiver,
                        Text = sms.MessageData,
                        Priority = priority,
                        Account = account
                    };
                }

                contentType = this.OutgoingRequest;
                return TemplateDir.RestUtilities.Serialize(request);
            }
            else if(this.CurrentTemplate == Template.GalrotroWeb2Sms)
            {
                // Both the secret key and the sender name must come from the mapping.
                if(!_mapping.ContainsKey("secretkey") || !_mapping.ContainsKey("sendername"))
                {
                    this.Error.Report(5556);
                    contentType = OutgoingRequest;
                    return null;
                }
                string secretkey = _mapping["secretkey"];
                string sendername = _mapping["sendername"];
                GalrotroWeb2Sms_Request request;
                request = new GalrotroWeb2Sms_Request
                {
                    AccountId = this._userName,
                    Password = this._password,

                    SMSList = new global::garviNia.TemplateDir.SMSList
                    {
                        SenderName = sendername,
                        ReceiverMSISDN = sms.Receiver,
                        SMSText = sms.MessageData
                    }
                };
                // The secure hash is generated only after all request fields are set.
                request.GenerateSecureHash(secretkey);
                contentType = this.OutgoingRequest;
                
                return GalrotroWeb2SmsUtilities.Serialize( request );
            }

            // Reached for Template.None, for other unknown templates, and for message types a
            // template branch does not handle.
            contentType = this.OutgoingRequest;
            return null;
        }
        
        /// <summary>
        /// Decides from the reply text whether the provider accepted the message. The message
        /// out-parameter always receives readable text for logging or for the callback id.
        /// </summary>
        private bool ParseResponseSuccess(string response, out string message)
        {
            if(CurrentTemplate == Template.InfoBlast)
            {
                try
                {
                    bool success;
                    int code;

                    // A reply containing "ok" is read as the success XML, and any other reply as
                    // the error XML.
                    if (response.Contains("ok"))
                    {
                        HttpTemplateSerializer<global::garviNia.TemplateDir.Rsp> serializer = new HttpTemplateSerializer<global::garviNia.TemplateDir.Rsp>(SerializeType.XML, true);
                        global::garviNia.TemplateDir.Rsp rsp = serializer.Deserialize(response);
                        message = rsp.response.Trim('\n');
                        success = true;
                    }
                    else
                    {
                        HttpTemplateSerializer<global::garviNia.TemplateDir.Rsp_Error> serializer = new HttpTemplateSerializer<global::garviNia.TemplateDir.Rsp_Error>(SerializeType.XML, true);
                        global::garviNia.TemplateDir.Rsp_Error rsp = serializer.Deserialize(response);
                        message = rsp.err.desc;
                        success = false;
                    }

                    // A numeric result gets the code's description appended, so a message of "12"
                    // becomes "12: " plus the text GetResponseCode returns for 12.
                    if (Int32.TryParse(message, out code))
                        message = message + ": " + global::garviNia.TemplateDir.Infoblast_SendResponse.GetResponseCode(code);

                    return success;
                }
                catch
                {
                    // When the reply is not XML, or is null, a bare integer reply is accepted
                    // instead: its description becomes the message, and only a positive code
                    // counts as success.
                    int code;
                    if (Int32.TryParse(response, out code))
                    {
                        message = global::garviNia.TemplateDir.Infoblast_SendResponse.GetResponseCode(code);
                        return code > 0;
                    }
                }
                
                message = "Could not parse HTTP Response due to unknown response text: " + response;
                return false;
            }
            else if (this.CurrentTemplate == Template.Bezeq)
            {
                try
                {
                    // Deserialization uses the incoming-encoding setting, and only Status 1 counts
                    // as accepted.
                    HttpTemplateSerializer<global::garviNia.TemplateDir.BezeqSendResponse> serializer = new HttpTemplateSerializer<BezeqSendResponse>(SerializeType.XML, this._encodeIncoming);   
                    BezeqSendResponse bezeqResponse = serializer.Deserialize(response);
                    message = bezeqResponse.ParseResponseCode();
                    return bezeqResponse.Status == 1;
                }
                catch (Exception ex)
                {
                    message = "Could not parse HTTP Response due to unknown response text: " + response + ". Exception: " + ex.Message;
                    return false;
                }
            }
            else if (this.CurrentTemplate == Template.GalrotroHu)
            {
                try
                {
                    GalrotroHu_SendResponse galrotroresponse = new GalrotroHu_SendResponse(response);
                    message = galrotroresponse.ParseResponseCode();
                    // Success means an error code of exactly "0".
                    return galrotroresponse.errorcode == "0";
                }
                catch (Exception ex)
                {
                    message = "Could not parse HTTP Response due to unknown response text: " + response + ". Exception: " + ex.Message;
                    return false;
                }
            }
            else if (this.CurrentTemplate == Template.Rest)
            {
                try
                {
                    int code;
                    message = RestUtilities.ParseStatusCode(response, out code);
                    // A reply saying the message was already sent also counts as success.
                    return code == (int)RestResponseCode.Success || code == (int)RestResponseCode.AlreadySent;
                }
                catch (Exception ex)
                {
                    message = "Could not parse HTTP Response due to unknown response text: " + response + ". Exception: " + ex.Message;
                    return false;
                }
            }
            else if (this.CurrentTemplate == Template.GalrotroWeb2Sms)
            {
                try
                {
                        var web2smsResponse = new GalrotroWeb2Sms_Response(response);

                        // A missing description becomes an empty string, so the log and the
                        // callback id never see null.
                        message = web2smsResponse.Description ?? "";

                        // Either "SUBMITTED" or "SUCCESS" is accepted.
                        return web2smsResponse.ResultStatus == "SUBMITTED" || web2smsResponse.ResultStatus == "SUCCESS";
                }
                catch (Exception ex)
                {
                    message = "Could not parse HTTP Response due to unknown response text: " + response + ". Exception: " + ex.Message;
                    return false;
                }
            }

            message = "Unknown template";
            return false;
        }

        /// <summary>
        /// Every request this class sends uses POST.
        /// </summary>
        private string GetHttpMethod()
        {
            return "POST";
        }

        /// <summary>
        /// Turns an incoming request body into a delivery report or a received message for the
        /// server. It returns false, with a reason, when the template does not support incoming
        /// requests or the body cannot be parsed.
        /// </summary>
        private bool ParseIncomingRequest(string body, out string message)
        {
            if(CurrentTemplate == Template.InfoBlast)
            {
                message = "Incoming requests are not supported by this template.";
                return false;
            }
            else if(CurrentTemplate == Template.Bezeq)
            {
                try
                {
                    // The body is read as a query string. A missing key yields null rather than an
                    // error, so a missing Status leads to a failed report.
                    NameValueCollection qscoll = HttpUtility.ParseQueryString(body);
                    string customerMessageId = qscoll["CustomerMessageID"];
                    string status = qscoll["Status"];
                    string stateDescription = qscoll["StatusDescription"];

                    OzConnectionDeliveryReport dr = new OzConnectionDeliveryReport();
                    dr.ReferenceMessageId = customerMessageId;
                    // Only status "2" means delivered; every other value is reported as failed.
                    dr.StatusCode = status == "2" ? DeliveryStatus.Delivered : DeliveryStatus.Failed;
                    dr.StatusMessage = stateDescription;
                    dr.Receiver = ""; 
                    dr.Sender = "";

                    this.SmsServer.DeliveryReportReceived(dr);

                    message = string.Format("Delivery report received. MessageID: {0}; Status: {1}; Status description: {2}", customerMessageId, status, stateDescription);
                    return true;
                }
                catch (Exception ex)
                {
                    message = "Incoming delivery report parsing failed. Reason: " + ex.Message;
                    return false;
                }
            }
            else if (CurrentTemplate == Template.GalrotroHu)
            {
                try
                {
                    // The body is tested as a delivery report first and as an incoming SMS second.
                    // A body that is neither leaves the try and falls through to the "not
                    // supported" result at the end.
                    if (GalrotroHu_DeliveryReport.IsDeliveryreport(body))
                    {
                        GalrotroHu_DeliveryReport dlvr = new GalrotroHu_DeliveryReport(body);
                        
                        message = dlvr.ParseReportCode();

                        OzConnectionDeliveryReport dr = new OzConnectionDeliveryReport();
                        dr.ReferenceMessageId = dlvr.id;

                        // Provider states 1–4 map to accepted, not accepted, failed and delivered,
                        // and any other state maps to an error status.
                        switch (dlvr.state)
                        {
                            case "1":
                                dr.StatusCode = DeliveryStatus.Accepted;
                            break;
                            case "2":
                                dr.StatusCode = DeliveryStatus.NotAccepted;
                            break;
                            case "3":
                                dr.StatusCode = DeliveryStatus.Failed;
                            break;
                            case "4":
                                dr.StatusCode = DeliveryStatus.Delivered;
                            break;
                            default:
                                dr.StatusCode = DeliveryStatus.Error;
                            break;
                        }


                        dr.StatusMessage = "Delivery Report StatusMessage: " + message;
                        dr.Receiver = "";
                        dr.Sender = "";
                        // ParseExact requires exactly the fourteen-digit yyyyMMddHHmmss form. Any
                        // other text throws and is reported through the catch below.
                        dr.ReceivedTime = DateTime.ParseExact(dlvr.finaldate, "yyyyMMddHHmmss", null);
                        this.SmsServer.DeliveryReportReceived(dr);

                        message = string.Format("Delivery report received. MessageID: {0}; Status: {1}; Status description: {2}; Final date: {3}", dr.ReferenceMessageId, dr.StatusCode, dr.StatusMessage, dr.ReceivedTime);
                        return true;
                    }
                    else if(GalrotroHu_IncomingSMS.IsGalrotroHuSMS(body))
                    {
                        GalrotroHu_IncomingSMS vhs = new GalrotroHu_IncomingSMS(body);

                        OzConnectionSMS mess = new OzConnectionSMS();
                        mess.Sender = vhs.src;
                        mess.Receiver = vhs.dst;
                        mess.SentTime = DateTime.ParseExact(vhs.timestamp,"yyyyMMddHHmmss",null);
                        mess.MessageData = vhs.text;
                        mess.ReceivedTime = DateTime.Now;
                        mess.Username = vhs.username;
                        mess.Userpassword = vhs.password;
                        this.SmsServer.MessageReceived(mess);

                        message = string.Format("SMS received. Sender: {0}; Receiver: {1}; ", mess.Sender, mess.Receiver);
                        return true;
                    }
                }
                catch(Exception ex)
                {
                    message = "Incoming message parsing failed" + ex.Message;
                    return false;
                }
            }
            else if (CurrentTemplate == Template.Rest)
            {
                // A body that is not an SMS reply is always treated as a delivery status. Status
                // "1" means delivered, and anything else means failed.
                if (RestUtilities.IsRestSmsReply(body))
                {
                    RestSmsReply smsReply = new RestSmsReply(body);

                    OzConnectionSMS mess = new OzConnectionSMS();
                    mess.SentTime = smsReply.GetSentTime();
                    mess.ReceivedTime = OzDateTimeLazy.Now;
                    mess.MessageId = smsReply.SmsId;
                    mess.Sender = smsReply.Number;
                    mess.MessageData = smsReply.Message;
                    this.SmsServer.MessageReceived(mess);

                    message = string.Format("SMS received. Sender: {0}", mess.Sender);
                    return true;
                }
                else
                {
                    RestSmsStatus smsStatus = RestUtilities.ParseSmsStatus(body);

                    OzConnectionDeliveryReport dr = new OzConnectionDeliveryReport
                    {
                        StatusCode = smsStatus.Status == "1" ? DeliveryStatus.Delivered : DeliveryStatus.Failed,
                        ReferenceMessageId = smsStatus.SmsId,
                        SentTime = smsStatus.GetSentTime(),
                        ReceivedTime = OzDateTimeLazy.Now,
                        Sender = smsStatus.Number,
                        Receiver = String.Empty
                    };
                    this.SmsServer.DeliveryReportReceived(dr);

                    message = string.Format("Delivery report received. MessageID: {0}; Status: {1}; Final date: {2}", dr.ReferenceMessageId, dr.StatusCode, dr.ReceivedTime);
                    return true;
                }
            }

            message = "Incoming requests are not supported by this template.";
            return false;
        }

        /// <summary>
        /// Logs in and returns the session id, or null on any failure. Only the SHA1-hashed form
        /// template sends a login; every other template gets null.
        /// </summary>
        private string GetSessionId()
        {
            try
            {
                this.Error.Report(5624, "MSG", this._loginUrl);

                if (this.CurrentTemplate == Template.InfoBlast)
                {
                    global::garviNia.TemplateDir.Login loginRequestBody = new global::garviNia.TemplateDir.Login
                    {
                        username = this._userName,
                        password = CalculateSHA1(this._password, Encoding.ASCII)                        
                    };
                    // The login body is always encoded, whatever the outgoing setting, and is sent
                    // without a session id.
                    HttpTemplateSerializer<global::garviNia.TemplateDir.Login> serializer = new HttpTemplateSerializer<global::garviNia.TemplateDir.Login>(SerializeType.AMPERSAND, true);                    
                    string body = serializer.Serialize(loginRequestBody);
                    string errormessage;
                    string response = this._httpSender.SendRequest(this._loginUrl, 
                                                                    this.GetHttpMethod(), 
                                                                    "text/html", 
                                                                    this._authenticationType, 
                                                                    this._userName, 
                                                                    this._password, 
                                                                    this._proxy, 
                                                                    this._proxyUsername, 
                                                                    this._proxyPassword, 
                                                                    this._proxyPort, 
                                                                    this._certFile, 
                                                                    this._certPass, 
                                                                    this._customHeaders, 
                                                                    body, 
                                                                    null, 
                                                                    out errormessage, false);

                    // Only a reply containing "ok" is parsed for a session id. Other replies, and
                    // any error text from the sender, end in null.
                    if (!String.IsNullOrEmpty(response) && response.Contains("ok"))
                    {
                        HttpTemplateSerializer<global::garviNia.TemplateDir.SessionId> rspserializer = new HttpTemplateSerializer<global::garviNia.TemplateDir.SessionId>(SerializeType.XML, true);
                        global::garviNia.TemplateDir.SessionId sessionResponse = rspserializer.Deserialize(response);
                        return sessionResponse.sessionid;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are reported together with the login URL, and the method returns null
                // instead of throwing into OnSubmit.
                this.Error.Report(5550, "MSGID", this._loginUrl, "MSG", ex.Message);
            }
            return null;
        }
    }
}
