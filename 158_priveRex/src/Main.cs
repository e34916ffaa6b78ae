/*
 * Connects the SMS server to an HTTP-based SMS service center in two directions. Outgoing messages
 * go through a base-class HTTP client: OnConfigure builds request URL templates and credentials
 * from the gateway settings, and ProcessHttpClientResponse parses each reply. Incoming messages
 * and delivery reports arrive through a built-in HTTP(S) listener, which OnConnect starts and
 * OnDisconnect stops. Requests flow from ListenerCallback to ProcessRequest and then to
 * getResponse, which hands them to the server as received messages or delivery reports. The
 * callback id stored on each sent message has the same "recipient:timestamp" form as the reference
 * id on each incoming report, so the two can be matched. OnInit must run first because
 * configuration and reply handling report errors through MyError.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using ozConnectionAPI;
using garviNiaClient;
using CyneTra;
using ozSupportedHttp;
using Ozeki;

namespace priveRex
{
    /// <summary>
    /// Class which is used for dealing with the behavior of the Pannon HTTP SMS driver
    /// </summary>
    public class Main : garviNiaClient.Main
    {
        /// <summary>
        /// Config form, created on first request and reused after that.
        /// </summary>
        private PriveRexConfigForm form1;
        /// <summary>
        /// Backing field for the Certificate property; it stays null until the first successful
        /// load.
        /// </summary>
        private Ozeki.OzCertificate _certificate;

        /// <summary>
        /// Certificate file and its password, read from settings; generateSelfSignedCert may
        /// overwrite both.
        /// </summary>
        private string WsCertPass;
        private string WsCert;

        /// <summary>
        /// Listener state: WsUrl is the listen prefix, and Listener is null while disconnected.
        /// ListenerCallback checks Listener to drop callbacks that arrive after disconnect.
        /// </summary>
        protected string WsHost;
        protected string WsClientId;
        protected string WsPassword;

        protected string WsUrl;
        protected ozSupportedHttpListener Listener;

        /// <summary>
        /// Serializes ListenerCallback so only one incoming request is processed at a time, even
        /// with many accepts pending.
        /// </summary>
        private readonly object requestLock = new object();

        #region Class instance methods

        /// <summary>
        /// Function is called when user wants to configure the driver.
        /// </summary>
        /// <returns>Windows Form of the config form.</returns>
        public override Form OnGetConfigformControl()
        {
            // Creates the form lazily on the first call and returns the same instance on later
            // calls.
            return form1 ?? (form1 = new PriveRexConfigForm());
        }

        /// <summary>
        /// Function returns the name of the configuration windows form.
        /// </summary>
        /// <returns>Name of configuration windows form.</returns>
        public override string OnGetConfigFormControlName()
        {
            return "priveRex.priveRex_ConfigForm";
        }

        /// <summary>
        /// Function is called, when the user wants to know the name of driver.
        /// </summary>
        /// <returns>Nicename of driver instance.</returns>
        public override string OnGetNiceName()
        {
            return SmsServer.NiceName;
        }

        /// <summary>
        /// Function sets the settings variables from the gateway configuration.
        /// </summary>
        /// <param name="settings">Hashtable which contains settings.</param>
        /// <param name="error">Parameter to return error.</param>
        public override void OnConfigure(ozHashtable settings, StringBuilder error)
        {
            // Each CheckValue call reads one named setting, applies a default and validation, and
            // logs problems into error. The next line copies the checked value into a field.
            var pd = OzValueValidator.CheckValue(
                SmsServer.Logwriter,
                "WSUserName",
                settings,
                null,
                "",
                true,
                true,
                false,
                OzValueValidator.ValueCheckGeneral,
                false,
                error
                );
            
            WsClientId = pd.GetStringParamValue;

            pd = OzValueValidator.CheckValue(
                SmsServer.Logwriter,
                "Password",
                settings,
                null,
                "",
                true,
                true,
                false,
                OzValueValidator.ValueCheckGeneral,
                false,
                error
                );
            
            // The stored password may be either plain or marked with the "_ENC_" prefix.
            WsPassword = pd.GetStringParamValue;

            //If password exists and it is encoded then decode it
            if (WsPassword.StartsWith("_ENC_"))
            {
                // Substring(5) removes the five-character "_ENC_" prefix before decrypting, so the
                // field holds the plain password used in the URL templates below.
                WsPassword = SmsServer.Decrypt(WsPassword.Substring(5));
            }

            //If password exists then encode it
            if (settings.ContainsKey("PASSWORD"))
            {
                // Writes the password back into settings in encrypted, prefixed form, so the
                // stored setting is never left in plain text after configuration. The next call
                // decodes it again through the branch above.
                settings["PASSWORD"] = "_ENC_" + SmsServer.Encrypt(WsPassword);

                pd.ParamValue = settings["PASSWORD"];
            }

            
            // The listen prefix defaults to HTTPS on port 9000 with the "+" wildcard host.
            // OnConnect checks its scheme to decide whether a certificate must be bound.
            pd = OzValueValidator.CheckValue(
                SmsServer.Logwriter,
                "WSURL",
                settings,
                null,
                "https://+:9000/",
                true,
                true,
                false,
                OzValueValidator.ValueCheckGeneral,
                false,
                error
                );
            
            WsUrl = pd.GetStringParamValue;

            pd = OzValueValidator.CheckValue(
                SmsServer.Logwriter,
                "WSCERT",
                settings,
                null,
                "",
                true,
                true,
                false,
                OzValueValidator.ValueCheckGeneral,
                false,
                error
                );

            WsCert = pd.GetStringParamValue;

            pd = OzValueValidator.CheckValue(
                SmsServer.Logwriter,
                "PASSWORD_CERT",
                settings,
                null,
                "",
                true,
                true,
                false,
                OzValueValidator.ValueCheckGeneral,
                false,
                error
                );

            WsCertPass = pd.GetStringParamValue;

            pd = OzValueValidator.CheckValue(
                SmsServer.Logwriter,
                "WSHost",
                settings,
                null,
                "http://wspf.pannon.hu:80",
                false,
                true,
                false,
                OzValueValidator.ValueCheckGeneral,
                false,
                error
                );

            // Base address of the service center for outgoing requests; unlike the earlier
            // settings, this one is not optional.
            string urlbase = pd.GetStringParamValue;

            ArrayList ar = new ArrayList();
            ar.Add("Get");
            ar.Add("Post");
            // RequestMethod only accepts Get or Post and defaults to Get; the value is lowercased
            // for the comparison below.
            pd = OzValueValidator.CheckValue(
                SmsServer.Logwriter,
                "RequestMethod",
                settings,
                ar,
                "Get",
                false,
                false,
                false,
                OzValueValidator.ValueCheckGeneral,
                false,
                error
                );

            RequestMethod = pd.GetStringParamValue.ToLower();

            string urlext = "";
            // For GET, a slash is added to the base if it is missing, followed by "get?". A base B
            // without a trailing slash gives a full URL of "B/get?ClientID=...", and TargetUrlBase
            // is "B/get". For POST, urlext stays empty and the base is used unchanged.
            if (RequestMethod == "get")
            {
                urlext = "get?";
                if (!urlbase.EndsWith("/"))
                    urlbase += "/";
            }

            TargetUrlBase = urlbase + urlext.Replace("?", "");
            // Text-message template. The $-prefixed tokens are left in the string for later
            // replacement, while the client id and the decrypted password are embedded directly.
            // The same string is also parsed into OzHashTargetUrlParams as separate key/value
            // pairs.
            TargetUrlParams =
                "ClientID=" + WsClientId +
                "&Password=" + WsPassword +
                "&action=Submit" +
                "&DestAddr=$recipient" +
                "&UserData=$messagedataprep" +
                "&UserDataHeader=$udhHEX" +
                "&ValidityPeriodRel=255" +
                "&StatusReportReq=14";

            string fullurl = urlbase + urlext + TargetUrlParams;

            OzHashTargetUrlParams = new ozHashtable();
            OzHashTargetUrlParams.FromUnparsedParams(TargetUrlParams);

            TargetUrl = fullurl;

            TargetUrlBinBase = urlbase + urlext.Replace("?", "");
            // Binary-message template. It carries user data as hex plus protocol id and data
            // coding scheme tokens, and it is built the same way as the text template.
            TargetUrlBinParams =
                "ClientID=" + WsClientId +
                "&Password=" + WsPassword +
                "&action=Submit" +
                "&DestAddr=$recipient" +
                "&UserDataHeader=$udhHEX" +
                "&UserDataBin=$udHEX" +
                "&MoreMessToSend=0" +
                "&ValidityPeriodRel=255" +
                "&ProtocolID=$pidDEC" +
                "&DataCodingScheme=$dcs" +
                "&StatusReportReq=14";

            string fullurlbin = urlbase + urlext + TargetUrlBinParams;

            OzHashTargetUrlbinParams = new ozHashtable();
            OzHashTargetUrlbinParams.FromUnparsedParams(TargetUrlBinParams);

            TargetUrlbin = fullurlbin;

            PostDataContentType = "application/x-www-form-urlencoded";

            pd = OzValueValidator.CheckValue(
                SmsServer.Logwriter,
                "Proxy",
                settings,
                null,
                "",
                true,
                true,
                false,
                OzValueValidator.ValueCheckGeneral,
                false,
                error
                );
            
            // Proxy settings. Port is limited to the range 0 to 65535 and defaults to 8080, while
            // user and password default to empty.
            Proxy = pd.GetStringParamValue;

            ArrayList a2 = new ArrayList();
            a2.Add(0);
            a2.Add(65535);
            pd = OzValueValidator.CheckValue(
                SmsServer.Logwriter,
                "ProxyPort",
                settings,
                a2,
                8080,
                true,
                true,
                false,
                OzValueValidator.ValueCheckBypassInt32MinMax,
                true,
                error
                );
            
            ProxyPort = pd.GetInt32ParamValue;

            pd = OzValueValidator.CheckValueOptDef(
                SmsServer.Logwriter,
                "ProxyUser",
                settings,
                "",
                error
                );
            
            ProxyUser = pd.GetStringParamValue;

            pd = OzValueValidator.CheckValueOptDef(
                SmsServer.Logwriter,
                "ProxyPassword",
                settings,
                "",
                error
                );
            
            ProxyPassword = pd.GetStringParamValue;

            ArrayList a3 = new ArrayList();
            a3.Add("");
            a3.Add("Basic");
            a3.Add("Digest");
            // The allowed methods are empty, Basic and Digest. After lowercasing, any "none" text
            // is removed, so "None" becomes an empty string.
            pd = OzValueValidator.CheckValue(
                SmsServer.Logwriter,
                "HTTPAuthorizationMethod",
                settings,
                a3,
                "",
                true,
                false,
                false,
                OzValueValidator.ValueCheckGeneral,
                false,
                error
                );
            
            HttpAuthorizationMethod = pd.GetStringParamValue.ToLower().Replace("none", "");

            pd = OzValueValidator.CheckValueOptDef(
                SmsServer.Logwriter,
                "HTTPAuthorizationUser",
                settings,
                "",
                error
                );
            
            HttpAuthorizationUser = pd.GetStringParamValue;

            pd = OzValueValidator.CheckValueOptDef(
                SmsServer.Logwriter,
                "HTTPAuthorizationPassword",
                settings,
                "",
                error
                );
            
            HttpAuthorizationPassword = pd.GetStringParamValue;
            
            pd = OzValueValidator.CheckValueOptDef(
                SmsServer.Logwriter,
                "UserAgent",
                settings,
                SmsServer.ProductName + "/" + SmsServer.ProductVersion + " (+" + SmsServer.ProductUrl + ")",
                error
                );
            
            // Unless overridden, the user agent is built as product name/version (+product URL).
            UserAgent = pd.GetStringParamValue;

            //this driver needs the delivery report enabled
            SmsServer.DeliveryReportRequest = true;

            // The character set is fixed rather than read from settings. If the runtime cannot
            // resolve it, error 4602 is reported and UTF-8 is used instead.
            EncodingCharset = "iso-8859-2";
            try
            {
                EncodingSelected = Encoding.GetEncoding(EncodingCharset);
            }
            catch
            {
                if (EncodingCharset != "utf8")
                {
                    MyError.Report(4602, "ENCNAME", EncodingCharset);
                }
                EncodingSelected = Encoding.UTF8;
            }

            // Content-handling flags are set to fixed values here and are not read from settings,
            // so configuration cannot change them.
            CbTextAsBin = false;
            CbMultipartAsBin = true;
            CbUnicodeAsBin = true;
            CbSegment = true;
            CbMultipartGsm7BitAsText = true;

            // UseCert defaults to off when absent, and CertFile defaults to a fixed path on C:.
            pd = OzValueValidator.CheckValueOnOffOff(
                SmsServer.Logwriter,
                "UseCert",
                settings,
                error
                );
            
            UseCert = pd.GetBoolParamValue;

            pd = OzValueValidator.CheckValueOptDef(
                SmsServer.Logwriter,
                "CertFile",
                settings,
                "C:\\mycert.cer",
                error
                );
            
            CertFile = pd.GetStringParamValue;
        }

        /// <summary>
        /// Function is used for handling the HTTP response.
        /// </summary>
        /// <param name="sms">The message object which is sent via the smsserver object.</param>
        /// <param name="response">The Windows.Net.HttpWebResponse Object.</param>
        /// <param name="responsedata">The data which received from the server.</param>
        /// <param name="errorCode">The error code is written to this parameter.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns></returns>
        protected override int ProcessHttpClientResponse(OzConnectionSMS sms, HttpWebResponse response, string responsedata, ref int errorCode, ref string errorMessage)
        {
            //the response parameters are separated by '&'
                if (responsedata.IndexOf("&") < 0)
                {
                    // A reply with no '&' cannot hold key/value parameters, so the send is failed
                    // with code 4603. Returning 1 signals failure and 0 signals success.
                    errorCode = 4603;
                    errorMessage = MyError.Report(4603);
                    return 1;
                }

                ozHashtable ht = new ozHashtable();

                // Parses the trimmed reply as '&'-separated key=value pairs.
                ht.FromUnparsedParams(responsedata.Trim());

                if (ht.ContainsKey("ServiceCenterTS") && ht.ContainsKey("DestAddr"))
                {
                    // Builds the callback id from the destination with '+' removed, a colon, and
                    // the service-center timestamp. For example, DestAddr "+123" with
                    // ServiceCenterTS "X" gives "123:X". getResponseStatusRep builds the same form
                    // as ReferenceMessageId, which is how later reports are linked to this
                    // message.
                    string id = ((string) ht["DestAddr"]).Replace("+", "") + ":" + ht["ServiceCenterTS"];

                    sms.CallbackId = id;
                }
                else
                {
                    // Without both keys no callback id can be formed, so the send is treated as
                    // failed with code 4604.
                    errorCode = 4604;
                    errorMessage = MyError.Report(4604);
                    return 1;
                }

                //if status == 0, it was enqueued
                if (ht.ContainsKey("status"))
                {
                    // Status "0" means success. Any other status becomes error 4605, with a
                    // message built from the status, its mapped text, and the optional ErrorCode
                    // and ErrorText. For example, status "-23" gives "Status code:-23, " followed
                    // by the mapped text.
                    if ((string) ht["status"] == "0")
                        return 0;
                    errorCode = 4605;
                    errorMessage = "Status code:" + ht["status"] + ", ";
                    errorMessage += GetStatusMsg((string) ht["status"]);
                    if (ht.ContainsKey("ErrorCode"))
                        errorMessage += " CIMD code:" + ht["ErrorCode"] + ",";
                    if (ht.ContainsKey("ErrorText"))
                        errorMessage += " CIMD msg:" + ht["ErrorText"];

                    errorMessage = MyError.Report(4605, "MSG", errorMessage);
                    return 1;
                }

                // A reply that has ids but no status key counts as success.
                return 0;
        }

        /// <summary>
        /// This function gives the error message assigned to the status code. (e.g. 0 == "No error")
        /// </summary>
        /// <param name="statusCode">The status code that was sent by the SMSC.</param>
        /// <returns></returns>
        static string GetStatusMsg(string statusCode)
        {
            // Maps the service center's status codes to fixed message texts. Any code not listed
            // returns an empty string, so the caller's message then holds only the numeric code.
            switch (statusCode)
            {
                case "-11":
                    return "Paraméterezési hiba.";
                case "-21":
                    return "A mûvelet túllépte az idõkorlátot.";
                case "-22":
                    return ("A rendszer leáll. (System shutdown in progress).");
                case "-23":
                    return "A rendszer túlterhelt.";
                case "-24":
                    return "Az SMSC nem elérhetõ.";
                case "-41":
                    return "Az elõfizetõ nem létezik.";
                case "-51":
                    return "CIMD hiba.";
                case "-99":
                    return "General error for internal use only.";
                case "0":
                    return "Nincs hiba.";
                case "1":
                    return "Ismeretlen elõfizetõ.";
                case "9":
                    return "Illegális elõfizetõ.";
                case "11":
                    return "A teleservice nem áll rendelkezésre.";
                case "13":
                    return "Korlátozott hívás.";
                case "15":
                    return "OCUG visszautasítás.";
                case "19":
                    return "Az MS-ben az SMS nem támogatott.";
                case "20":
                    return "Hiba az MS-ben.";
                case "21":
                    return ("Nem támogatott tulajdonság.");
                case "22":
                    return ("Kicsi a memória-kapacitás.");
                case "29":
                    return ("Hiányzó elõfizetõ.");
                case "30":
                    return ("Az MS el van foglalva az MT-SMS-sel.");
                case "36":
                    return ("Hálózati/protokoll hiba.");
                case "44":
                    return ("Szabálytalan eszköz.");
                case "60":
                    return ("Nincs lapozási válasz.");
                case "61":
                    return ("GMSC torlódás.");
                case "63":
                    return ("HLR idõkotlát túllépés.");
                case "64":
                    return ("MSC/SGSN idõkorlát túllépés.");
                case "70":
                    return ("SMRSE/TCP hiba.");
                case "72":
                    return ("MT torlódás.");
                case "75":
                    return ("GPRS felfüggesztve.");
                case "80":
                    return ("Nincs lapozási válasz az MSC-n.");
                case "81":
                    return ("IMSI leválasztva.");
                case "82":
                    return ("Barangoló megszorítás.");
                case "83":
                    return ("Deregistered in HLR for GSM.");
                case "84":
                    return ("Megtisztítva a GSM számára.");
                case "85":
                    return ("Nincs lapozási válasz az SGSN-en.");
                case "86":
                    return ("GPRS leválasztva.");
                case "87":
                    return ("Deregistered in HLR for GPRS.");
                case "88":
                    return ("Az MS megtisztítva a GPRS számára.");
                case "89":
                    return ("Ismeretlen elõfizetõ az MSC-n.");
                case "90":
                    return ("Ismeretlen elõfizetõ az SGSN-en.");
                case "112":
                    return ("Az elõfizetõnek nincs hitele az elõfizetett számlán.");
                case "113":
                    return ("A célnak nincs hitele az elõfizetett számlán.");
                case "114":
                    return ("Hiba az elõfizetési rendszerben.");
                default:
                    return "";
            }
        }

        /// <summary>
        /// Function binds a certificate to a listener prefix.
        /// </summary>
        /// <param name="listenprefix">The prefix of the web server.</param>
        private void bindCertToPort(string listenprefix)
        {
            try
            {
                Uri url = new Uri(listenprefix.Replace("+", "www.domain.com"));
                int port = url.Port;
                bindCertToPort(port);
            }
            catch (Exception ex)
            {
                SmsServer.Logwriter.Log(ex.Message);
            }
        }

        /// <summary>
        /// Function binds a certificate to a port.
        /// </summary>
        /// <param name="port">Value of port to be used.</param>
        /// <returns></returns>
        private bool bindCertToPort(int port)
        {
            // The endpoint covers all local addresses on the given port.
            IPEndPoint ipTest = new IPEndPoint(IPAddress.Any, port);
            if (Certificate == null)
            {
                // With no certificate, HTTPS cannot be served; false is returned after logging.
                string msg = "Could not start the https service with an empty certificate. Please setup a valid HTTPS certificate, to switch to HTTPS.";
                SmsServer.Logwriter.Log(msg);
                return false;
            }
            else
            {
                // The certificate is added to both stores, and only then bound to the endpoint;
                // the calls skip work already done. A failed bind returns false after logging.
                Certificate.SaveToRootStoreIfNotStored();
                Certificate.SaveToMyStoreIfNotStored();

                if (!Certificate.BindToEndPointIfNotBound(ipTest, typeof(Main)))
                {
                    string msg = "Could not bind certificate to http port.";
                    SmsServer.Logwriter.Log(msg);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// This property returns the appropriate certificate from the path.
        /// </summary>
        public Ozeki.OzCertificate Certificate
        {
            get
            {
                // Loads the certificate lazily on first access. If loading returns null, the field
                // stays null and the next access tries again.
                if (_certificate == null)
                    _certificate = loadSavedCert();
                return _certificate;
            }
        }

        /// <summary>
        /// This function loads the saved certificate if it exists.
        /// </summary>
        /// <returns></returns>
        private Ozeki.OzCertificate loadSavedCert()
        {
            // With no configured certificate, a fixed file under DataDir/Certificates is used. If
            // that file does not exist, a self-signed certificate is generated, saved there with
            // the hardware-derived password, and returned at once. If it does exist, the code
            // falls through with that path.
            string file = WsCert;
            if (string.IsNullOrEmpty(file))
            {
                file = Path.Combine(Ozeki.ZenbeNex.DataDir, "Certificates", "vendor10.web.server.pfx");
                if (!File.Exists(file))
                {
                    var cert = generateSelfSignedCert();
                    cert.PfxPassword = Ozeki.ZaltaVel.PasswordFromHardwareID;
                    cert.AbsoluteFilePath = file;
                    cert.SavePfx();
                    return cert;
                }
            }

            //If the string is not a path
            string path;
            // A name that does not exist as given and is not already under DataDir is resolved
            // relative to DataDir. An absolute path passed to Path.Combine is returned unchanged.
            if (!File.Exists(file) && !file.StartsWith(Ozeki.ZenbeNex.DataDir))
            {
                path = Path.Combine(Ozeki.ZenbeNex.DataDir, file);
            }
            else
            {
                path = file;
            }

            // An empty certificate password falls back to the hardware-derived password.
            string pass = WsCertPass;
            if (string.IsNullOrEmpty(pass))
            {
                pass = Ozeki.ZaltaVel.PasswordFromHardwareID;
            }

            try
            {
                // Makes sure the target directory exists, so LoadOrCreate can write a new file
                // there.
                if (!File.Exists(path))
                {
                    Ozeki.ZenbeNex.CreateDirIfNe(Path.GetDirectoryName(path));
                }

                // LoadOrCreate receives a template certificate to use when the file is not found.
                // Any exception is logged with the path and produces null, which bindCertToPort
                // treats as "no certificate".
                var certTemplate = createSimpleCert();
                return OzCertIO.LoadOrCreate(path, pass, certTemplate);
            }
            catch (Exception)
            {
                SmsServer.Logwriter.Log("Could not load certificate: " + path);
                return null;
            }
        }

        /// <summary>
        /// Function generates a self signed certificate.
        /// </summary>
        /// <returns></returns>
        private Ozeki.OzCertificate generateSelfSignedCert()
        {
            // Creates the certificate from the template, then copies the resulting file path and
            // password into WsCert and WsCertPass, replacing the configured values for this
            // instance.
            var cert = createSimpleCert();

            var loaded = OzCertIO.LoadOrCreate(cert.AbsoluteFilePath, cert.PfxPassword, cert);
            WsCert = loaded.AbsoluteFilePath;
            WsCertPass = loaded.PfxPassword;

            return loaded;
        }

        /// <summary>
        /// Function creates a simple certificate.
        /// </summary>
        /// <returns></returns>
        private Ozeki.OzCertificateCA createSimpleCert()
        {
            // Template certificate: its usage flags include key-cert signing, its subject fields
            // are fixed, and it uses the hardware-derived password and a fixed file name. Both
            // loadSavedCert and generateSelfSignedCert build from it.
            var certificate = new Ozeki.OzCertificateCA();
            certificate.UsageFlags.DigitalSignature = true;
            certificate.UsageFlags.KeyEncipherment = true;
            certificate.UsageFlags.DataEncipherment = true;
            certificate.UsageFlags.KeyCertSign = true;
            certificate.Name = "Vendor - " + Ozeki.Labeling.ProductName;
            certificate.CN = "vendor10.web.server";
            certificate.C = "HU";
            certificate.O = "Vendor Ltd";
            certificate.OU = "www.vendor.example";
            certificate.E = "info@vendor.example";
            certificate.L = "Budapest";
            certificate.S = "Pest";
            certificate.PfxPassword = Ozeki.ZaltaVel.PasswordFromHardwareID;
            certificate.FileName = "Web_Localhost.pfx";
            return certificate;
        }

        

        /// <summary>
        /// This function prepares the response.
        /// </summary>
        /// <param name="ht">The hashtable containing the response.</param>
        /// <param name="resp">The response object.</param>
        private void getResponse(ozHashtable ht, StringBuilder resp) /* returns the http response */
        {
            //get values
            if (!ht.ContainsKey("action"))
            {
                //action missing
                resp.Append("Error, no action parameter was received");

                // A missing action gets an error text body. An unrecognized action leaves the body
                // empty.
                return;
            }
            string action = (string)ht["action"];

            switch (action)
            {
                // DeliverMsg carries an incoming message and StatusRep carries a delivery report;
                // each handler appends its own acknowledgement.
                case "DeliverMsg":
                    getResponseDeliverMsg(ht, resp);		//incoming sms
                    break;
                case "StatusRep":
                    getResponseStatusRep(ht, resp);		//incoming dlr
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Function prepares the DeliverMsg response.
        /// </summary>
        /// <param name="ht"></param>
        /// <param name="resp"></param>
        private void getResponseDeliverMsg(ozHashtable ht, StringBuilder resp)
        {
            // The message is built in one of three ways, chosen by which parameters are present.
            OzConnectionSMS sms = new OzConnectionSMS();
            sms.Sender = ht.GetString("OrigAddr");
            sms.Receiver = ht.GetString("DestAddr");

            // Binary form: user data and header arrive as hex, and the coding scheme and protocol
            // id arrive as decimal strings; the message is marked as encoded.
            if (ht.ContainsKey("UserDataBin")) //received a binary
            {
                sms.Ud = CyneTraStrings.FromHexString(ht.GetString("UserDataBin"));
                sms.Udh = CyneTraStrings.FromHexString(ht.GetString("UserDataHeader"));
                sms.Dcs = (char)CyneTraStrings.String2Int(ht.GetString("DataCodingScheme"));
                sms.Pid = (char)CyneTraStrings.String2Int(ht.GetString("ProtocolID"));
                sms.Encoded = true;
            }
            else if (ht.ContainsKey("UserDataHeader") && ht.GetString("UserDataHeader").Length > 0 && ht.ContainsKey("UserData"))
            {
                // Text that has a non-empty header is converted with String2Ucs2, and Dcs is set
                // to the fixed value 8 regardless of any DataCodingScheme parameter.
                string ucs2 = ht.GetString("UserData");
                sms.Ud = CyneTraStrings.String2Ucs2(ucs2);
                sms.Udh = CyneTraStrings.FromHexString(ht.GetString("UserDataHeader"));
                sms.Dcs = (char)8;
                sms.Pid = (char)CyneTraStrings.String2Int(ht.GetString("ProtocolID"));
                sms.Encoded = true;
            }
            else
            {
                // Plain text form: the text is stored as message data and marked not encoded.
                sms.MessageData = ht.GetString("UserData");
                sms.Pid = (char)CyneTraStrings.String2Int(ht.GetString("ProtocolID"));
                sms.Dcs = (char)CyneTraStrings.String2Int(ht.GetString("DataCodingScheme"));
                sms.Encoded = false;
            }

            // Passes the message to the server before acknowledging. The reply echoes the
            // request's ClientID with status=0.
            SmsServer.MessageReceived(sms);

            resp.Append("status=0&ClientID=" + ht.GetString("ClientID"));
        }

        /// <summary>
        /// Function prepares the StatusRep response.
        /// </summary>
        /// <param name="ht"></param>
        /// <param name="resp"></param>
        private void getResponseStatusRep(ozHashtable ht, StringBuilder resp)
        {
            // Maps the report's StatusCode. Codes 2, 3, 7, 8 and 9 mean error and code 4 means
            // delivered. Codes 0, 1, 5, 6 and unknown codes keep NONE, so they are acknowledged
            // without forwarding a report.
            string st = ht.GetString("StatusCode");
            DeliveryStatus status = DeliveryStatus.NONE;
            string msg = "";
            switch (st)
            {
                case "0":
                    msg = "No status information is available";
                    break;
                case "1":
                    msg = "In progress";
                    break;
                case "2":
                    status = DeliveryStatus.ERROR;
                    msg = "Validity period expired";
                    break;
                case "3":
                    status = DeliveryStatus.ERROR;
                    msg = "Unsuccessful delivery";
                    break;
                case "4":
                    status = DeliveryStatus.DELIVERED;
                    msg = "Successful delivery";
                    break;
                case "5":
                    msg = "No response";
                    break;
                case "6":
                    msg = "No response";
                    break;
                case "7":
                    status = DeliveryStatus.ERROR;
                    msg = "Message delivery stopped";
                    break;
                case "8":
                    status = DeliveryStatus.ERROR;
                    msg = "Message deleted";
                    break;
                case "9":
                    status = DeliveryStatus.ERROR;
                    msg = "Message deleted because of shutdown";
                    break;
                default:
                    break;
            }

            if (status == DeliveryStatus.DELIVERED || status == DeliveryStatus.ERROR)
            {
                OzConnectionDeliveryReport delivery_report = new OzConnectionDeliveryReport();
                delivery_report.Receiver = ht.GetString("DestAddr");
                delivery_report.Sender = SmsServer.PhoneNum;
                // Rebuilds the "recipient-without-plus:timestamp" id used as CallbackId in
                // ProcessHttpClientResponse, so the report refers to the matching sent message.
                // The discharge time is kept only as text in StatusMessage; both time fields are
                // set to the current time.
                delivery_report.ReferenceMessageId = delivery_report.Receiver.Replace("+", "") + ":" + ht.GetString("ServiceCenterTS");
                delivery_report.StatusCode = status;
                delivery_report.StatusMessage = msg + " Timestamp: " + ht.GetString("DischargeTime");
                delivery_report.ReceivedTime = DateTime.Now;
                delivery_report.SentTime = DateTime.Now;
                SmsServer.DeliveryReportReceived(delivery_report);
            }

            // The acknowledgement is sent for every status code, whether or not a report was
            // forwarded.
            resp.Append("status=0&ClientID=" + ht.GetString("ClientID"));
        }

        /// <summary>
        /// This function is called when it is time to satisfy the http client request.
        /// </summary>
        /// <param name="result">This parameter contains the response object.</param>
        protected void ListenerCallback(IAsyncResult result)
        {
            // Callbacks that are still pending after OnDisconnect find Listener null, or the
            // listener no longer listening, and exit without work.
            if (Listener == null)
                return;

            ozSupportedHttpListener listener = (ozSupportedHttpListener)result.AsyncState;

            // The listener was stopped
            if (!listener.IsListening)
            {
                return;
            }

            try
            {
                lock (requestLock)
                {
                    // Call EndGetContext to complete the asynchronous operation.
                    ozSupportedHttpListenerContext context;
                    try
                    {
                        // The finally block issues a new BeginGetContext even when EndGetContext
                        // throws, so the number of pending accepts started in OnConnect stays the
                        // same. If EndGetContext throws, the outer catch ends this callback.
                        context = listener.EndGetContext(result);
                    }
                    finally
                    {
                        //continue listenner. This might generate a LOT of threads!
                        Listener.BeginGetContext(ListenerCallback, Listener);
                    }

                    try
                    {
                        // Processing exceptions are swallowed so that the response below is always
                        // closed and the client is not left waiting.
                        ProcessRequest(context);
                    }
                    catch (Exception) //error while processing request
                    {
                    }

                    context.Response.Close();
                }
            }
            catch (Exception)
            {
                //this happens when the listener stops and there is still some callbacks waiting
            }
        }

        /// <summary>
        /// Process a http request.
        /// </summary>
        /// <param name="context"></param>
        protected virtual void ProcessRequest(ozSupportedHttpListenerContext context)
        {
            // Collects the request and response text for the communication log when CanLogComm is
            // set.
            StringBuilder ozchatLogBuffer = new StringBuilder();

            ozHashtable ht = new ozHashtable();
            
            // Request parameters are decoded as ISO-8859-1, whatever the variable name says. POST
            // bodies and query strings end up in the same table, with the raw string under
            // POSTQUERYSTRING for logging.
            Encoding Utf8Encoding = System.Text.Encoding.GetEncoding("iso-8859-1");
            ht.FromHttpRequest(context, Utf8Encoding, true, false);
            string QueryString = (string)ht["POSTQUERYSTRING"];

            if (SmsServer.CanLogComm)
            {
                SmsServer.Logwriter.LogHttpRequest(context, ozchatLogBuffer, QueryString);
            }

            // The response turns off keep-alive, marks itself as not cacheable and names the
            // product in the Server header before the body is built.
            context.Response.MSBase.KeepAlive = false;
            context.Response.AddHeader("Last-Modified", DateTime.Now.ToString("r"));
            context.Response.AddHeader("Cache-Control", "no-cache, must-revalidate");
            context.Response.AddHeader("Pragma", "no-cache");
            context.Response.AddHeader("Server", SmsServer.ProductName + " (http://www.vendor.example)");
            context.Response.ContentType = "text/html; charset=utf-8";

            StringBuilder response = new StringBuilder("");

            // The handlers append the plain-text acknowledgement into response, which is then
            // served as the body.
            getResponse(ht, response);

            CyneTraHttp.ServeHtmlText(context, response);

            if (SmsServer.CanLogComm)
            {
                string responsestr = response.ToString();
                SmsServer.Logwriter.LogHttpResponse(context, ozchatLogBuffer, responsestr);
            }
        }

        /// <summary>
        /// This function is called when the driver tries to connect.
        /// </summary>
        /// <returns></returns>
        public override int OnConnect()
        {
            try
            {
                // For an https prefix, the certificate is bound to the port before the listener
                // starts. A failed bind is only logged, so the listener is still started.
                if (WsUrl.StartsWith("https", StringComparison.InvariantCultureIgnoreCase))
                {
                    bindCertToPort(WsUrl);
                }

                Listener = new ozSupportedHttpListener();
                Listener.Prefixes.Add(WsUrl); //HTTP and HTTPS

                Listener.Start();

                // Twenty accepts are kept pending at once. Each completed one is replaced in
                // ListenerCallback, so up to twenty connections can be waiting while requests are
                // processed one at a time under requestLock.
                for (int i = 0; i < 20; i++)
                {
                    //start a new "thread" to await a connection without blocking the current thread, this is an async api
                    Listener.BeginGetContext(ListenerCallback, Listener);
                }

                // Returns 1 when the listener started and 0 after logging any exception.
                return 1;
            }
            catch (Exception ex)
            {
                SmsServer.Logwriter.Log(ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// This function is called when the driver tries to disconnect.
        /// </summary>
        public override void OnDisconnect()
        {
            try
            {
                if (Listener == null)
                    return;
                // Stops and closes the listener, then sets the field to null so late callbacks
                // exit early. Errors during shutdown are ignored.
                Listener.Stop();
                Listener.Prefixes.Remove(WsUrl);
                Listener.Close();
                Listener = null;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This function is called when the driver is being inited.
        /// </summary>
        public override void OnInit()
        {
            // The description is filled before the server check. MyError is created only when
            // SmsServer is set; OnConfigure and ProcessHttpClientResponse report through it, so
            // they depend on this call having run with a server present.
            createDescription();//it is better to load fast...
            if (SmsServer != null)
            {
                MyError = new OzError(SmsServer.Logwriter);
            }
        }

        /// <summary>
        /// Function creates elements in the Description structure.
        /// </summary>
        private void createDescription()
        {
            //basic info
            Description.ServiceProviderConnectionName = "Hungary, Telenor, Pannon SMS Futár service";
            // Fixed metadata shown to the user: provider name, description, protocol, icon, page,
            // licence name and sort order.
            Description.ServiceProviderConnectionDescription = "This connections allows you to connect your PC directly to the Short Message Service Center (SMSC) of Pannon GSM in Hungary for sending and receiving SMS messages over the Internet. For each outgoing message an HTTP POST request is used, and a built in webserver accepts incoming messages and delivery reports.";
            Description.ServiceProviderProtocol = "Pannon";
            Description.ServiceProviderConnectionIcon80X56 = "pannon.gif";
            
            Description.Page = "IP SMS connections, service provider specific (SMS)";
            Description.LicenceName = "PAN";
            Description.Order = 30;
        }

        #endregion
    }
}
