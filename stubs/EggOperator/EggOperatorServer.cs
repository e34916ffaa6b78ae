// Stand-in of the Egg operator's SMS web server (the server the renreTia driver, folder 153,
// talks to). It does the operator's part on 127.0.0.1:
//  - takes a submit at its URL (GET query or POSTed form: transid, account, key, c_mobid,
//    c_subject) and answers with a status code: 0 accepted, 94 no number, 97 wrong account or
//    key, 98 empty key, 99 empty account;
//  - then calls the customer's callback URL with the delivery report (transid, status_code=0);
//  - with Echo set, the handset answers: an incoming message (transid, time_rcvd, c_mobid,
//    shortcode, message) is sent to the callback URL too.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace EggOperator
{
    public class EggOperatorServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string callbackUrl;
        private readonly string account;
        private readonly string key;

        public bool Echo { get; set; }
        public string Shortcode { get; set; } = "2910";
        public int Submitted { get; private set; }

        /// <param name="prefix">where the server listens, e.g. http://127.0.0.1:9500/api/</param>
        /// <param name="callbackUrl">the customer's callback URL for reports and incoming messages</param>
        public EggOperatorServer(string prefix, string callbackUrl, string account, string key)
        {
            this.callbackUrl = callbackUrl;
            this.account = account;
            this.key = key;
            listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "EggOperator" }.Start();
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
                try
                {
                    Handle(context);
                }
                catch (Exception e)
                {
                    Log("error: " + e.Message);
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            NameValueCollection p = HttpUtility.ParseQueryString(context.Request.Url.Query);
            if (context.Request.HasEntityBody)
            {
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    p.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
            }
            string transid = p["transid"] ?? "";
            string number = p["c_mobid"] ?? "";
            string text = p["c_subject"] ?? "";
            string status;
            if (string.IsNullOrEmpty(p["account"]))
                status = "99";
            else if (string.IsNullOrEmpty(p["key"]))
                status = "98";
            else if (p["account"] != account || p["key"] != key)
                status = "97";
            else if (number.Length == 0)
                status = "94";
            else
                status = "0";
            Log(context.Request.HttpMethod + " submit " + transid + " to " + number + " \"" + text + "\" -> " + status);

            if (status == "0")
                Submitted++;
            byte[] answer = Encoding.ASCII.GetBytes(status);
            context.Response.ContentType = "text/plain";
            context.Response.ContentLength64 = answer.Length;
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();

            if (status != "0")
                return;
            ThreadPool.QueueUserWorkItem(s =>
            {
                Thread.Sleep(300);
                Callback("transid=" + HttpUtility.UrlEncode(transid) + "&status_code=0");
                if (Echo)
                {
                    Thread.Sleep(300);
                    Callback("transid=" + HttpUtility.UrlEncode("mo" + transid)
                        + "&time_rcvd=" + DateTime.Now.ToString("yyyyMMddHHmmss")
                        + "&c_mobid=" + HttpUtility.UrlEncode(number)
                        + "&shortcode=" + HttpUtility.UrlEncode(Shortcode)
                        + "&message=" + HttpUtility.UrlEncode("Re: " + text));
                }
            });
        }

        /// <summary>
        /// Calls the customer's callback URL with the parameters (GET).
        /// </summary>
        private void Callback(string query)
        {
            string url = callbackUrl + (callbackUrl.Contains("?") ? "&" : "?") + query;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.KeepAlive = false;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    Log("callback " + query + " -> HTTP " + (int)response.StatusCode);
            }
            catch (Exception e)
            {
                Log("callback " + query + " failed: " + e.Message);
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
}
