// Stand-in of the REST SMS provider that the garviNia driver's "Rest" template (folder 154) talks
// to. It does the provider's part on 127.0.0.1:
//  - takes a submit as a POSTed form (username, password, from = the message id the client
//    chose, to, text, optionally coding=2/charset=UCS-2 with the text in UCS-2 hex, priority,
//    account) and answers "<code>:<text>": 0 accepted, 1 wrong user or password, 2 no number;
//  - then posts the status of the message to the customer's URL as a form
//    (smsid, number, date, time, status=1 delivered, part_count);
//  - with Echo set, the handset answers: a form with smsid, number, date, time and
//    message = "Re: <text>" is posted to the customer's URL too.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace RestSmsOperator
{
    public class RestSmsOperatorServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string callbackUrl, user, password;
        private int nextId;

        public bool Echo { get; set; }
        public int Submitted { get; private set; }

        /// <param name="prefix">where the provider listens, e.g. http://127.0.0.1:9545/</param>
        /// <param name="callbackUrl">the customer's URL for statuses and incoming messages</param>
        public RestSmsOperatorServer(string prefix, string callbackUrl, string user, string password)
        {
            this.callbackUrl = callbackUrl;
            this.user = user;
            this.password = password;
            listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "RestSmsOperator" }.Start();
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
                byte[] answer = Encoding.ASCII.GetBytes(Handle(HttpUtility.ParseQueryString(body)));
                context.Response.ContentType = "text/plain";
                context.Response.ContentLength64 = answer.Length;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        private string Handle(NameValueCollection form)
        {
            string id = form["from"] ?? "", number = form["to"] ?? "", text = form["text"] ?? "";
            if (form["coding"] == "2")
                text = Ucs2(text);
            string answer;
            if (form["username"] != user || form["password"] != password)
                answer = "1:Wrong username or password";
            else if (number.Length == 0)
                answer = "2:No number";
            else
                answer = "0:Accepted";
            Log("submit " + id + " to " + number + " \"" + text + "\" -> " + answer);
            if (!answer.StartsWith("0:"))
                return answer;
            Submitted++;
            ThreadPool.QueueUserWorkItem(s =>
            {
                Thread.Sleep(300);
                string when = "&date=" + DateTime.Now.ToString("yyyy-MM-dd") + "&time=" + DateTime.Now.ToString("HH:mm:ss");
                Post("smsid=" + HttpUtility.UrlEncode(id) + "&number=" + HttpUtility.UrlEncode(number) + when + "&status=1&part_count=1");
                if (Echo)
                {
                    Thread.Sleep(300);
                    Post("smsid=mo" + Interlocked.Increment(ref nextId) + "&number=" + HttpUtility.UrlEncode(number) + when + "&message=" + HttpUtility.UrlEncode("Re: " + text));
                }
            });
            return answer;
        }

        /// <summary>
        /// Text from its UCS-2 hex form (four hex digits a character).
        /// </summary>
        private static string Ucs2(string hex)
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i + 4 <= hex.Length; i += 4)
                text.Append((char)Convert.ToInt32(hex.Substring(i, 4), 16));
            return text.ToString();
        }

        private void Post(string form)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(callbackUrl);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.KeepAlive = false;
                byte[] data = Encoding.UTF8.GetBytes(form);
                using (Stream stream = request.GetRequestStream())
                    stream.Write(data, 0, data.Length);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    Log("callback " + form + " -> HTTP " + (int)response.StatusCode);
            }
            catch (Exception e)
            {
                Log("callback " + form + " failed: " + e.Message);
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
    /// RestSmsOperator.exe --listen http://127.0.0.1:9545/ --callback http://127.0.0.1:9546/Receive/
    ///                     --user u --password pw [--echo]
    /// Runs until killed.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Dictionary<string, string> o = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
                o[args[i]] = args[i] == "--echo" || i + 1 >= args.Length ? "" : args[++i];
            foreach (string required in new[] { "--listen", "--callback", "--user", "--password" })
            {
                if (!o.ContainsKey(required))
                {
                    Console.WriteLine("usage: RestSmsOperator.exe --listen <prefix> --callback <url> --user <u> --password <pw> [--echo]");
                    return 2;
                }
            }
            using (RestSmsOperatorServer server = new RestSmsOperatorServer(o["--listen"], o["--callback"], o["--user"], o["--password"]) { Echo = o.ContainsKey("--echo") })
            {
                server.Start();
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
