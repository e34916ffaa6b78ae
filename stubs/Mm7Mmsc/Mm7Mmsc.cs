// Stand-in of an MMSC's MM7 interface (the SOAP-over-HTTP server the evreVia driver, folder 021,
// submits MMS to). It does the MMSC's part on 127.0.0.1:
//  - takes a SubmitReq: a multipart/related POST whose first part is the SOAP envelope
//    (TransactionID in the header; Recipients/To/Number, Subject, DeliveryReport in the body) and
//    whose next part holds the content; answers a SubmitRsp in the request's MM7 namespace with the
//    same TransactionID, Status/StatusCode 1000 and a new MessageID, or StatusCode 2002 (address
//    error) without a recipient, 2007 (format corrupt) for a request it cannot read;
//  - when the SubmitReq asks for a delivery report, posts a DeliveryReportReq (MessageID,
//    Recipient, Date, MMStatus Retrieved) to the VASP's URL and checks its DeliveryReportRsp.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace Mm7Mmsc
{
    /// <summary>
    /// Start opens the HttpListener and one background thread that answers requests one at a time.
    /// Each body is read whole as UTF-8, and Envelope cuts the first SOAP envelope out of it with a
    /// regex, so any multipart boundaries and content parts around it are skipped. Submit builds
    /// the answer, which goes back as text/xml. A taken submit raises Submitted and, when a report
    /// is wanted, queues Report on the thread pool to run about 300 ms later. Child and Text match
    /// elements by local name anywhere below a node, so prefixes and namespaces play no part in
    /// finding them.
    /// </summary>
    public class Mm7MmscServer : IDisposable
    {
        public const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        private readonly HttpListener listener = new HttpListener();
        private readonly string vaspUrl;
        private int nextId = 1000;

        public int Submitted { get; private set; }

        /// <param name="prefix">where the MMSC listens, e.g. http://127.0.0.1:9548/mm7/</param>
        /// <param name="vaspUrl">the VASP's URL for delivery reports; null sends none</param>
        public Mm7MmscServer(string prefix, string vaspUrl)
        {
            this.vaspUrl = vaspUrl;
            listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "Mm7Mmsc" }.Start();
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
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                byte[] answer = Encoding.UTF8.GetBytes(Submit(body));
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = answer.Length;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        private string Submit(string body)
        {
            string ns = "http://www.3gpp.org/ftp/Specs/archive/23_series/23.140/schema/REL-5-MM7-1-0", transaction = "";
            XmlDocument doc = Envelope(body);
            // Only SubmitReq is handled here: an MM7 CancelReq, ReplaceReq or any other request
            // gets a SubmitRsp with 2007, whereas MM7 defines its own response types for those
            // requests.
            XmlElement request = doc == null ? null : (XmlElement)doc.SelectSingleNode("/*[local-name()='Envelope']/*[local-name()='Body']/*[local-name()='SubmitReq']");
            if (request == null)
            {
                Log("not a SubmitReq -> 2007");
                return Response("SubmitRsp", ns, transaction, "<Status><StatusCode>2007</StatusCode><StatusText>Message format corrupt</StatusText></Status>");
            }
            ns = request.NamespaceURI;
            transaction = Text(doc.DocumentElement, "TransactionID");
            XmlElement recipients = Child(request, "Recipients");
            string to = recipients == null ? "" : Text(recipients, "Number") ?? Text(recipients, "RFC2822Address") ?? Text(recipients, "ShortCode") ?? "";
            to = to.Replace("/TYPE=PLMN", "");
            string subject = Text(request, "Subject") ?? "";
            if (to.Length == 0)
            {
                Log("submit " + transaction + " without a recipient -> 2002");
                return Response("SubmitRsp", ns, transaction, "<Status><StatusCode>2002</StatusCode><StatusText>Address error</StatusText></Status>");
            }
            string id = "MMSC-" + Interlocked.Increment(ref nextId);
            Submitted++;
            int parts = Regex.Matches(body, "^Content-ID:", RegexOptions.Multiline | RegexOptions.IgnoreCase).Count - 1;
            Log("submit " + transaction + " " + id + " to " + to + " subject \"" + subject + "\" with " + parts + " content parts -> 1000");
            if (vaspUrl != null && Text(request, "DeliveryReport") == "true")
            {
                ThreadPool.QueueUserWorkItem(s =>
                {
                    Thread.Sleep(300);
                    Report(ns, id, to);
                });
            }
            return Response("SubmitRsp", ns, transaction, "<Status><StatusCode>1000</StatusCode><StatusText>Success</StatusText></Status><MessageID>" + id + "</MessageID>");
        }

        private void Report(string ns, string id, string to)
        {
            // The report's MMStatus is always Retrieved, and its MMSRelayServerID and Sender are
            // fixed text, whatever happened to the message; MM7 also defines other statuses, such
            // as Expired and Rejected.
            string request = Response("DeliveryReportReq", ns, "dr-" + id, "<MMSRelayServerID>stand-in</MMSRelayServerID><MessageID>" + id + "</MessageID><Recipient><Number>"
                + Escape(to) + "</Number></Recipient><Sender><Number>stand-in</Number></Sender><Date>" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "</Date><MMStatus>Retrieved</MMStatus>");
            try
            {
                HttpWebRequest web = (HttpWebRequest)WebRequest.Create(vaspUrl);
                web.Method = "POST";
                web.ContentType = "text/xml; charset=utf-8";
                web.Headers["SOAPAction"] = "\"\"";
                web.KeepAlive = false;
                byte[] data = Encoding.UTF8.GetBytes(request);
                using (Stream stream = web.GetRequestStream())
                    stream.Write(data, 0, data.Length);
                using (HttpWebResponse response = (HttpWebResponse)web.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    XmlDocument answer = Envelope(reader.ReadToEnd());
                    string code = answer == null ? null : Text(answer.DocumentElement, "StatusCode");
                    Log("delivery report " + id + " -> HTTP " + (int)response.StatusCode + ", DeliveryReportRsp status " + (code ?? "missing"));
                }
            }
            catch (Exception e)
            {
                Log("delivery report " + id + " failed: " + e.Message);
            }
        }

        /// <summary>
        /// The SOAP envelope in a request or answer (alone, or the first part of a multipart body).
        /// </summary>
        private static XmlDocument Envelope(string body)
        {
            Match m = Regex.Match(body, @"<(\w+:)?Envelope[\s>].*?</(\w+:)?Envelope>", RegexOptions.Singleline);
            if (!m.Success)
                return null;
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(m.Value);
                return doc;
            }
            catch (XmlException)
            {
                return null;
            }
        }

        public static string Response(string type, string ns, string transaction, string content)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><env:Envelope xmlns:env=\"" + SoapNs + "\"><env:Header><mm7:TransactionID xmlns:mm7=\"" + ns
                + "\" env:mustUnderstand=\"1\">" + Escape(transaction) + "</mm7:TransactionID></env:Header><env:Body><" + type + " xmlns=\"" + ns + "\"><MM7Version>5.3.0</MM7Version>"
                + content + "</" + type + "></env:Body></env:Envelope>";
        }

        private static XmlElement Child(XmlElement parent, string name)
        {
            foreach (XmlNode node in parent.GetElementsByTagName("*"))
                if (node.LocalName == name)
                    return (XmlElement)node;
            return null;
        }

        private static string Text(XmlElement parent, string name)
        {
            XmlElement e = Child(parent, name);
            return e == null ? null : e.InnerText.Trim();
        }

        private static string Escape(string text)
        {
            return System.Security.SecurityElement.Escape(text ?? "");
        }

        private static void Log(string text)
        {
            Console.WriteLine("[mmsc] " + text);
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    /// <summary>
    /// Mm7Mmsc.exe --listen http://127.0.0.1:9548/mm7/ [--vasp http://127.0.0.1:9549/mm7/]
    /// Runs until killed.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string listen = null, vasp = null;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--listen")
                    listen = args[++i];
                else if (args[i] == "--vasp")
                    vasp = args[++i];
            }
            if (listen == null)
            {
                Console.WriteLine("usage: Mm7Mmsc.exe --listen <prefix> [--vasp <url>]");
                return 2;
            }
            using (Mm7MmscServer server = new Mm7MmscServer(listen, vasp))
            {
                server.Start();
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
