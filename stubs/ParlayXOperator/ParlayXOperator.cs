// Stand-in of a Parlay X SMS operator (the SOAP 1.1 web services the ozDrvMtnCameroon driver,
// folder 042, and the prireFen driver, folder 161, talk to). It does the operator's part on
// 127.0.0.1, taking the operation from the SOAP body's first element:
//  - Parlay X 2.x (042, and 117 in the tests; document/literal): startSmsNotification keeps the
//    endpoint the customer registers for incoming messages, stopSmsNotification drops it; sendSms
//    answers a new request identifier in sendSmsResponse/result, then calls the receiptRequest endpoint with
//    notifySmsDeliveryReceipt (the correlator, DeliveredToTerminal). The RequestSOAPHeader must
//    carry spId and spPassword = MD5(spId + password + timeStamp) in upper-case hex.
//  - Parlay X 1.0 (161, RPC/encoded, HTTP Basic): sendSms (text) and SendMessage (binary) answer
//    the identifier in result; the delivery report goes to the customer's notification URL as
//    notifySmsReception with the text "ID:<identifier> STAT:Delivered".
//  - a request without credentials where HTTP Basic is asked gets 401 with the challenge; a wrong
//    password or an unknown operation gets a SOAP fault (HTTP 500) with a ServiceException;
//  - with Echo set, the handset answers: "Re: <text>" is sent to the customer as
//    notifySmsReception (2.x: with the correlator the customer registered).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;

namespace ParlayXOperator
{
    public class ParlayXOperatorServer : IDisposable
    {
        public const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string NotificationNs = "http://www.csapi.org/schema/parlayx/sms/notification/v2_2/local";
        private readonly HttpListener listener = new HttpListener();
        private readonly string spId, spPassword, user, password, notifyUrl;
        private string registeredEndpoint, registeredCorrelator;
        private int nextId = 1000;

        public bool Echo { get; set; }
        public string Shortcode { get; set; } = "2910";
        public int Submitted { get; private set; }

        /// <param name="prefix">where the services listen, e.g. http://127.0.0.1:9530/</param>
        /// <param name="spId">042: the service provider id and password the SOAP header is checked against</param>
        /// <param name="user">161: the HTTP Basic user and password; null takes any</param>
        /// <param name="notifyUrl">161: the customer's notification URL (reports and incoming messages)</param>
        public ParlayXOperatorServer(string prefix, string spId, string spPassword, string user, string password, string notifyUrl)
        {
            this.spId = spId;
            this.spPassword = spPassword;
            this.user = user;
            this.password = password;
            this.notifyUrl = notifyUrl;
            listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "ParlayXOperator" }.Start();
            Log("listening on " + string.Join(", ", listener.Prefixes));
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string status = "200", reply;
                try
                {
                    string body;
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                    reply = Handle(context.Request, body);
                }
                catch (UnauthorizedAccessException)
                {
                    context.Response.StatusCode = 401;
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"ParlayX\"");
                    context.Response.Close();
                    continue;
                }
                catch (Exception e)
                {
                    Log("fault: " + e.Message);
                    status = "500";
                    reply = Envelope("<soapenv:Fault><faultcode>soapenv:Server</faultcode><faultstring>" + Escape(e.Message)
                        + "</faultstring><detail><ServiceException>" + Escape(e.Message) + "</ServiceException></detail></soapenv:Fault>");
                }
                byte[] answer = Encoding.UTF8.GetBytes(reply);
                context.Response.StatusCode = int.Parse(status);
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = answer.Length;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Answers one SOAP request; throws for a fault.
        /// </summary>
        private string Handle(HttpListenerRequest request, string body)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(body);
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("s", SoapNs);
            XmlElement operation = (XmlElement)doc.SelectSingleNode("/s:Envelope/s:Body/*", ns);
            if (operation == null)
                throw new Exception("No SOAP body");
            XmlElement header = (XmlElement)doc.SelectSingleNode("/s:Envelope/s:Header/*[local-name()='RequestSOAPHeader']", ns);
            if (header != null)
                CheckHeader(header);
            else
                CheckBasic(request);
            string ons = operation.NamespaceURI;
            switch (operation.LocalName)
            {
                case "startSmsNotification":
                    registeredEndpoint = Field(operation, "endpoint");
                    registeredCorrelator = Field(operation, "correlator");
                    Log("startSmsNotification " + registeredEndpoint + " correlator " + registeredCorrelator);
                    return Envelope("<ns1:startSmsNotificationResponse xmlns:ns1=\"" + ons + "\"/>");
                case "stopSmsNotification":
                    Log("stopSmsNotification correlator " + Field(operation, "correlator"));
                    registeredEndpoint = null;
                    return Envelope("<ns1:stopSmsNotificationResponse xmlns:ns1=\"" + ons + "\"/>");
                case "sendSms":
                case "SendMessage":
                    return Submit(operation, ons);
            }
            throw new Exception("Unknown operation " + operation.LocalName);
        }

        private string Submit(XmlElement operation, string ons)
        {
            bool rpc = ons.StartsWith("http://www.csapi.org/wsdl/");
            // RPC/encoded: the address set is a multi-ref array beside the operation in the body
            string to = rpc ? (Field((XmlElement)operation.ParentNode, "value") ?? Field(operation, "destinationAddress")) : Field(operation, "addresses");
            string text = Field(operation, "message");
            if (string.IsNullOrEmpty(to) || text == null)
                throw new Exception("SVC0002: Invalid input value");
            string id = (++nextId).ToString();
            Submitted++;
            Log(operation.LocalName + " " + id + " to " + to + " \"" + text + "\"");
            string endpoint = Field(operation, "endpoint"), correlator = Field(operation, "correlator");
            ThreadPool.QueueUserWorkItem(s =>
            {
                Thread.Sleep(300);
                if (!rpc && !string.IsNullOrEmpty(endpoint))
                    Call(endpoint, "<ns1:notifySmsDeliveryReceipt xmlns:ns1=\"" + NotificationNs + "\"><ns1:correlator>" + Escape(correlator)
                        + "</ns1:correlator><ns1:deliveryStatus><address>" + Escape(to) + "</address><deliveryStatus>DeliveredToTerminal</deliveryStatus></ns1:deliveryStatus></ns1:notifySmsDeliveryReceipt>");
                else if (rpc && notifyUrl != null)
                    Call(notifyUrl, Reception10(to, "ID:" + id + " STAT:Delivered"));
                if (!Echo)
                    return;
                Thread.Sleep(300);
                if (!rpc && registeredEndpoint != null)
                    Call(registeredEndpoint, "<ns1:notifySmsReception xmlns:ns1=\"" + NotificationNs + "\"><ns1:correlator>" + Escape(registeredCorrelator) + "</ns1:correlator><ns1:message><message>"
                        + Escape("Re: " + text) + "</message><senderAddress>" + Escape(to) + "</senderAddress><smsServiceActivationNumber>tel:" + Shortcode
                        + "</smsServiceActivationNumber><dateTime>" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "</dateTime></ns1:message></ns1:notifySmsReception>");
                else if (rpc && notifyUrl != null)
                    Call(notifyUrl, Reception10(to, "Re: " + text));
            });
            string result = rpc
                ? "<ns1:" + operation.LocalName + "Response xmlns:ns1=\"" + ons + "\" soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"><result xsi:type=\"xsd:string\">" + id + "</result></ns1:" + operation.LocalName + "Response>"
                : "<ns1:sendSmsResponse xmlns:ns1=\"" + ons + "\"><ns1:result>" + id + "</ns1:result></ns1:sendSmsResponse>";
            return Envelope(result);
        }

        private string Reception10(string from, string text)
        {
            return "<ns1:notifySmsReception xmlns:ns1=\"http://www.csapi.org/wsdl/parlayx/sms\"><registrationIdentifier>reg</registrationIdentifier><smsServiceActivationNumber>tel:"
                + Shortcode + "</smsServiceActivationNumber><senderAddress><value>" + Escape(from) + "</value></senderAddress><message>" + Escape(text) + "</message></ns1:notifySmsReception>";
        }

        /// <summary>
        /// The 2.x header: spId and spPassword = MD5(spId + password + timeStamp), upper-case hex.
        /// </summary>
        private void CheckHeader(XmlElement header)
        {
            string timeStamp = Field(header, "timeStamp") ?? "";
            string expected;
            using (MD5 md5 = MD5.Create())
                expected = BitConverter.ToString(md5.ComputeHash(Encoding.ASCII.GetBytes(spId + spPassword + timeStamp))).Replace("-", "");
            if (Field(header, "spId") != spId || Field(header, "spPassword") != expected)
                throw new Exception("POL0001: Authentication failed for spId " + Field(header, "spId"));
        }

        private void CheckBasic(HttpListenerRequest request)
        {
            if (user == null)
                return;
            string expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            if (request.Headers["Authorization"] == null)
                throw new UnauthorizedAccessException();
            if (request.Headers["Authorization"] != expected)
                throw new Exception("POL0001: Authentication failed");
        }

        private static string Field(XmlElement parent, string name)
        {
            XmlNodeList nodes = parent.GetElementsByTagName("*");
            foreach (XmlNode node in nodes)
                if (node.LocalName == name)
                    return node.InnerText;
            return null;
        }

        public static string Envelope(string body)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soapenv:Envelope xmlns:soapenv=\"" + SoapNs
                + "\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><soapenv:Body>"
                + body + "</soapenv:Body></soapenv:Envelope>";
        }

        private static string Escape(string text)
        {
            return System.Security.SecurityElement.Escape(text ?? "");
        }

        /// <summary>
        /// Calls the customer's notification port with a SOAP request.
        /// </summary>
        private void Call(string url, string body)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "text/xml; charset=utf-8";
                request.Headers["SOAPAction"] = "\"\"";
                request.KeepAlive = false;
                byte[] data = Encoding.UTF8.GetBytes(Envelope(body));
                using (Stream stream = request.GetRequestStream())
                    stream.Write(data, 0, data.Length);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    Log("notify " + url + " -> HTTP " + (int)response.StatusCode);
            }
            catch (WebException e)
            {
                string detail = "";
                if (e.Response != null)
                    using (StreamReader reader = new StreamReader(e.Response.GetResponseStream()))
                        detail = " " + reader.ReadToEnd();
                Log("notify " + url + " failed: " + e.Message + detail);
            }
        }

        private static void Log(string text)
        {
            Console.WriteLine("[operator] " + text);
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    /// <summary>
    /// ParlayXOperator.exe --listen http://127.0.0.1:9530/ [--sp-id id --sp-password pw]
    ///                     [--user u --password pw] [--notify url] [--echo]
    /// Runs until killed.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Dictionary<string, string> o = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
                o[args[i]] = args[i] == "--echo" || i + 1 >= args.Length ? "" : args[++i];
            string listen;
            if (!o.TryGetValue("--listen", out listen))
            {
                Console.WriteLine("usage: ParlayXOperator.exe --listen <prefix> [--sp-id <id> --sp-password <pw>] [--user <u> --password <pw>] [--notify <url>] [--echo]");
                return 2;
            }
            string v;
            using (ParlayXOperatorServer server = new ParlayXOperatorServer(listen,
                o.TryGetValue("--sp-id", out v) ? v : "", o.TryGetValue("--sp-password", out v) ? v : "",
                o.TryGetValue("--user", out v) ? v : null, o.TryGetValue("--password", out v) ? v : "",
                o.TryGetValue("--notify", out v) ? v : null) { Echo = o.ContainsKey("--echo") })
            {
                server.Start();
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
