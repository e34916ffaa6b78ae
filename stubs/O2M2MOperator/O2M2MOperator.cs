// Stand-in of O2's M2M SMS server (the HTTPS server the ozDrvO2M2M driver, folder 157, talks to).
// It does the operator's part on 127.0.0.1 over TLS, and takes only clients that present a
// certificate (the one given, when one is given):
//  - POST .../receiver: an m2m:request (from-client, from-id, m2m:auth type="hash" =
//    Base64(HMAC-SHA1(client password, "from-client:from-id"))) with an sms:action/sms:message
//    (recipient phone-number, sms:text or sms:binary); 200 for a taken message, 403 for a wrong
//    client or hash, 400 for a malformed one. Each taken message queues a delivery report
//    (m2m:request with to-ref = the message's from-id and sms:result/sms:status delivered) and,
//    with Echo set, the handset's answer "Re: <text>" as an incoming sms:action;
//  - GET .../sender: the first queued request, signed the same way with the operator's own
//    from-client, or an empty body after a second when none waits;
//  - GET .../confirm: the client took the request last sent; it leaves the queue.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml;

namespace O2M2MOperator
{
    /// <summary>
    /// Start listens on the loopback port and gives each accepted connection its own thread.
    /// Session runs TLS 1.2 with a required client certificate, then answers HTTP/1.1 requests on
    /// that connection until it ends. Receive checks the hash and appends the operator's own
    /// requests to outgoing, a queue shared by all connections under its lock. The sender route
    /// returns the head of that queue without removing it, so the same request is served again on
    /// every poll until a confirm drops it. Hash signs in both directions with the one client
    /// password.
    /// </summary>
    public class O2M2MOperatorServer : IDisposable
    {
        public const string M2mNs = "http://www2.eurotel.cz/public/m2m-framework-3.2/", SmsNs = "http://www2.eurotel.cz/public/sms-3.0/";
        private readonly TcpListener listener;
        private readonly X509Certificate2 certificate;
        private readonly string clientThumbprint, client, password;
        private readonly Queue<string> outgoing = new Queue<string>();
        private int nextId;

        public bool Echo { get; set; }
        public string OperatorName { get; set; } = "O2";
        public string ApplicationNumber { get; set; } = "9000";
        public int Submitted { get; private set; }

        /// <param name="certificate">the server's certificate with its private key</param>
        /// <param name="clientCertificate">the client certificate to take; null takes any</param>
        public O2M2MOperatorServer(int port, X509Certificate2 certificate, X509Certificate2 clientCertificate, string client, string password)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            this.certificate = certificate;
            clientThumbprint = clientCertificate == null ? null : clientCertificate.Thumbprint;
            this.client = client;
            this.password = password;
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "O2M2MOperator" }.Start();
            Log("listening on https://" + listener.LocalEndpoint);
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient connection;
                try
                {
                    connection = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => Session(connection)) { IsBackground = true }.Start();
            }
        }

        private void Session(TcpClient connection)
        {
            using (connection)
            using (SslStream ssl = new SslStream(connection.GetStream(), false, CheckClient))
            {
                try
                {
                    ssl.AuthenticateAsServer(certificate, true, SslProtocols.Tls12, false);
                    if (ssl.RemoteCertificate == null)
                        throw new AuthenticationException("no client certificate");
                    string method, path, body;
                    while (ReadRequest(ssl, out method, out path, out body))
                    {
                        int status;
                        string answer = Handle(method, path, body, out status);
                        byte[] data = Encoding.UTF8.GetBytes(answer);
                        byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + " " + (status == 200 ? "OK" : "Error")
                            + "\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: " + data.Length + "\r\n\r\n");
                        ssl.Write(head);
                        ssl.Write(data);
                        ssl.Flush();
                    }
                }
                catch (Exception e)
                {
                    if (!(e is IOException))
                        Log("connection: " + e.Message);
                }
            }
        }

        private bool CheckClient(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            if (certificate == null)
                return false;
            return clientThumbprint == null || new X509Certificate2(certificate).Thumbprint == clientThumbprint;
        }

        private string Handle(string method, string path, string body, out int status)
        {
            status = 200;
            string route = path.Split('?')[0];
            if (method == "POST" && route.EndsWith("/receiver"))
                return Receive(body, out status);
            if (route.EndsWith("/sender"))
            {
                for (int i = 0; i < 10; i++)
                {
                    lock (outgoing)
                        if (outgoing.Count > 0)
                            return outgoing.Peek();
                    Thread.Sleep(100);
                }
                return "";
            }
            if (route.EndsWith("/confirm"))
            {
                lock (outgoing)
                    if (outgoing.Count > 0)
                        outgoing.Dequeue();
                return "";
            }
            status = 404;
            return "";
        }

        private string Receive(string body, out int status)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(body);
            }
            catch (XmlException e)
            {
                status = 400;
                Log("malformed request: " + e.Message);
                return "";
            }
            XmlNamespaceManager ns = Namespaces(doc);
            XmlElement request = doc.DocumentElement;
            string fromClient = request.GetAttribute("from-client"), fromId = request.GetAttribute("from-id");
            XmlNode auth = doc.SelectSingleNode("/m2m:request/m2m:auth[@type='hash']", ns);
            if (fromClient != client || auth == null || auth.InnerText != Hash(fromClient + ":" + fromId))
            {
                status = 403;
                Log("refused " + fromId + " from " + fromClient);
                return "";
            }
            XmlNode to = doc.SelectSingleNode("//sms:message/sms:recipient/sms:phone-number", ns);
            XmlNode text = doc.SelectSingleNode("//sms:message/sms:sms-content/sms:text", ns)
                ?? doc.SelectSingleNode("//sms:message/sms:sms-content/sms:binary", ns);
            if (to == null || text == null)
            {
                status = 400;
                Log("no recipient or content in " + fromId);
                return "";
            }
            status = 200;
            Submitted++;
            Log("submit " + fromId + " to " + to.InnerText + " \"" + text.InnerText + "\"");
            lock (outgoing)
            {
                outgoing.Enqueue(Request("to-ref=\"" + Escape(fromId) + "\"", "<sms:result xmlns:sms=\"" + SmsNs + "\"><sms:status>delivered</sms:status><sms:recipient><sms:phone-number>"
                    + Escape(to.InnerText) + "</sms:phone-number></sms:recipient></sms:result>"));
                if (Echo && text.LocalName == "text")
                    outgoing.Enqueue(Request("", "<sms:action xmlns:sms=\"" + SmsNs + "\"><sms:message><sms:originator><sms:phone-number>" + Escape(to.InnerText)
                        + "</sms:phone-number></sms:originator><sms:recipient><sms:application-number>" + ApplicationNumber
                        + "</sms:application-number></sms:recipient><sms:sms-content><sms:text>" + Escape("Re: " + text.InnerText)
                        + "</sms:text></sms:sms-content></sms:message></sms:action>"));
            }
            return "";
        }

        /// <summary>
        /// A request of the operator to the client, signed with the client's password.
        /// </summary>
        private string Request(string reference, string content)
        {
            string id = OperatorName + "-" + Interlocked.Increment(ref nextId);
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<m2m:request xmlns:m2m=\"" + M2mNs + "\" from-client=\"" + OperatorName + "\" from-id=\"" + id + "\" "
                + reference + " timestamp=\"" + DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss") + "\">\r\n<m2m:auth type=\"hash\">" + Hash(OperatorName + ":" + id)
                + "</m2m:auth>\r\n" + content + "\r\n</m2m:request>\r\n";
        }

        public string Hash(string signed)
        {
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(password)))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(signed)));
        }

        private static XmlNamespaceManager Namespaces(XmlDocument doc)
        {
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("m2m", M2mNs);
            ns.AddNamespace("sms", SmsNs);
            return ns;
        }

        /// <summary>
        /// Reads one HTTP/1.1 request (headers, then a Content-Length body); false at the end of the connection.
        /// </summary>
        private static bool ReadRequest(Stream stream, out string method, out string path, out string body)
        {
            method = path = body = null;
            List<byte> head = new List<byte>();
            while (head.Count < 4 || head[head.Count - 1] != '\n' || head[head.Count - 3] != '\n')
            {
                int b = stream.ReadByte();
                if (b < 0)
                    return false;
                head.Add((byte)b);
            }
            string[] lines = Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            string[] first = lines[0].Split(' ');
            method = first[0];
            path = first[1];
            int length = 0;
            foreach (string line in lines)
                if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                    length = int.Parse(line.Substring(15).Trim());
            byte[] data = new byte[length];
            for (int read = 0, n; read < length; read += n)
                if ((n = stream.Read(data, read, length - read)) <= 0)
                    return false;
            body = Encoding.UTF8.GetString(data);
            return true;
        }

        private static string Escape(string text)
        {
            return System.Security.SecurityElement.Escape(text ?? "");
        }

        private static void Log(string text)
        {
            Console.WriteLine("[operator] " + text);
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }

    /// <summary>
    /// O2M2MOperator.exe --port 8444 --cert server.p12 --cert-password pw --client CLIENT_ID
    ///                   --password PARTNER_PASSWORD [--client-cert client.p12 --client-cert-password pw] [--echo]
    /// Runs until killed.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Dictionary<string, string> o = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
                o[args[i]] = args[i] == "--echo" || i + 1 >= args.Length ? "" : args[++i];
            foreach (string required in new[] { "--port", "--cert", "--client", "--password" })
            {
                if (!o.ContainsKey(required))
                {
                    Console.WriteLine("usage: O2M2MOperator.exe --port <port> --cert <server.p12> [--cert-password <pw>] --client <id> --password <pw> [--client-cert <client.p12> --client-cert-password <pw>] [--echo]");
                    return 2;
                }
            }
            string v;
            X509Certificate2 cert = new X509Certificate2(o["--cert"], o.TryGetValue("--cert-password", out v) ? v : "");
            X509Certificate2 clientCert = o.ContainsKey("--client-cert") ? new X509Certificate2(o["--client-cert"], o.TryGetValue("--client-cert-password", out v) ? v : "") : null;
            using (O2M2MOperatorServer server = new O2M2MOperatorServer(int.Parse(o["--port"]), cert, clientCert, o["--client"], o["--password"]) { Echo = o.ContainsKey("--echo") })
            {
                server.Start();
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
