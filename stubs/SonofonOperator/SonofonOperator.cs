// Stand-in of Sonofon's CPA push server (the XML-over-TCP server the ozDrvSonofonDenmark driver,
// folder 160, submits to). It does the operator's part on 127.0.0.1: a connection carries one
// <root> request (authentication/userName, cpaMessage with seqNo, listMsisdn/msisdn@no and msg,
// or msg/raw with dcs for binary); it answers <root><status>true</status></root>, or status false
// with an <error> for an unknown user, a missing number or malformed XML. With Echo set, the
// handset answers: "Re: <text>" is posted to the customer's receive URL as a form
// (userid = the number, sno = the short number, sms = the text).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;

namespace SonofonOperator
{
    public class SonofonOperatorServer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly string user, receiveUrl;

        public bool Echo { get; set; }
        /// <summary>
        /// The short number posted back as sno is this fixed default unless Shortcode is set, and
        /// Main never sets it.
        /// </summary>
        public string Shortcode { get; set; } = "1272";
        public int Submitted { get; private set; }

        public SonofonOperatorServer(int port, string user, string receiveUrl)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            this.user = user;
            this.receiveUrl = receiveUrl;
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "SonofonOperator" }.Start();
            Log("listening on " + listener.LocalEndpoint);
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    // the request ends with </root>; the client keeps the connection open for the answer
                    StringBuilder request = new StringBuilder();
                    byte[] buffer = new byte[4096];
                    int n;
                    // Connections are served one at a time on the accepting thread, so a second
                    // client waits until the first has its answer, and each connection carries
                    // only one request.
                    while (!request.ToString().Contains("</root>") && (n = stream.Read(buffer, 0, buffer.Length)) > 0)
                        request.Append(Encoding.GetEncoding("iso-8859-1").GetString(buffer, 0, n));
                    byte[] answer = Encoding.ASCII.GetBytes(Handle(request.ToString()));
                    stream.Write(answer, 0, answer.Length);
                }
            }
        }

        private string Handle(string request)
        {
            string error;
            string number = "", text = "";
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(request);
                // Only the first msisdn of listMsisdn is read, so a request that names several
                // numbers is checked, logged and echoed for the first number alone.
                XmlNode msisdn = doc.SelectSingleNode("/root/cpaMessage/listMsisdn/msisdn/@no");
                XmlNode msg = doc.SelectSingleNode("/root/cpaMessage/msg");
                number = msisdn == null ? "" : msisdn.Value;
                text = msg == null ? "" : msg.InnerText;
                // Only userName is compared with the --user value; no other authentication field
                // is checked.
                if (doc.SelectSingleNode("/root/authentication/userName") == null || doc.SelectSingleNode("/root/authentication/userName").InnerText != user)
                    error = "<error code=\"101\">Unknown user</error>";
                else if (number.Length == 0)
                    error = "<error code=\"201\">No recipient</error>";
                else
                    error = null;
            }
            catch (XmlException e)
            {
                error = "<error code=\"100\">Malformed request: " + System.Security.SecurityElement.Escape(e.Message) + "</error>";
            }
            XmlNode seqNo = error == null ? doc.SelectSingleNode("/root/cpaMessage/seqNo") : null;
            Log("submit " + (seqNo == null ? "" : seqNo.InnerText) + " to " + number + " \"" + text + "\" -> " + (error ?? "ok"));
            if (error != null)
                return "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?><root><status>false</status>" + error + "</root>";
            Submitted++;
            // Without --echo nothing reaches a handset; the submission is only counted and logged.
            if (Echo && receiveUrl != null)
                ThreadPool.QueueUserWorkItem(s =>
                {
                    Thread.Sleep(300);
                    Post("userid=" + HttpUtility.UrlEncode(number) + "&sno=" + Shortcode + "&sms=" + HttpUtility.UrlEncode("Re: " + text));
                });
            return "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?><root><status>true</status></root>";
        }

        private void Post(string form)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(receiveUrl);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.KeepAlive = false;
                byte[] data = Encoding.ASCII.GetBytes(form);
                using (Stream stream = request.GetRequestStream())
                    stream.Write(data, 0, data.Length);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    Log("deliver " + form + " -> HTTP " + (int)response.StatusCode);
            }
            catch (Exception e)
            {
                Log("deliver " + form + " failed: " + e.Message);
            }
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
    /// SonofonOperator.exe --port 9540 --user demouser0001 [--receive http://127.0.0.1:9541/] [--echo]
    /// Runs until killed.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Dictionary<string, string> o = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
                o[args[i]] = args[i] == "--echo" || i + 1 >= args.Length ? "" : args[++i];
            string port, user, receive;
            if (!o.TryGetValue("--port", out port) || !o.TryGetValue("--user", out user))
            {
                Console.WriteLine("usage: SonofonOperator.exe --port <port> --user <name> [--receive <url>] [--echo]");
                return 2;
            }
            o.TryGetValue("--receive", out receive);
            using (SonofonOperatorServer server = new SonofonOperatorServer(int.Parse(port), user, receive) { Echo = o.ContainsKey("--echo") })
            {
                server.Start();
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
