/*
 * HTTP request filter for Galrotro callbacks under /galrotro/<client name>. It reads POST bodies
 * as form-encoded text and finds the registered client whose name is the last path segment. It
 * passes the parsed parameters to that client and returns the client's text reply with status 200.
 * Other methods get 405, unparsable bodies 400, unknown names 404, and any exception 500. Clients
 * live in a concurrent dictionary keyed by name, and each exchange is logged through the client in
 * a raw HTTP-like form.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;

namespace Ozeki
{
    class OzHttpRequestFilter_Galrotro : OzHttpRequestFilter
    {
        public const string PREFIX = "/galrotro/";

        private static OzHttpRequestFilter_Galrotro _instance;
        private static readonly object _sync = new object();

        /// <summary>
        /// Keyed by client name. A second client with a name already in use is refused by
        /// RegisterClient.
        /// </summary>
        private ConcurrentDictionary<string, OzC_GalrotroClient> clientsByName = new ConcurrentDictionary<string, OzC_GalrotroClient>();

        public override string Name
        {
            get { return "Galrotro"; }
        }

        public override bool ProcessHttpRequest(IOzHttpListenerContext context)
        {
            string url = context.Request.RawUrl;
            // Returning false lets other filters try the request. Any URL with the prefix is
            // claimed here, even if its processing later fails.
            if (!url.StartsWith(PREFIX))
                return false;

            processHttpRequest(context);
            return true;
        }

        private void processHttpRequest(IOzHttpListenerContext context)
        {
            try
            {
                if (context.Request.HttpMethod != "POST")
                {
                    OzHttpRequestQueue.WriteEmptyResponse(405, context);
                    return;
                }

                // The body is read once as UTF-8. The same string is reused below for traffic
                // logging.
                string post_data = readInputStream(context);

                Dictionary<string, string> data;
                if (!tryParseQueryString(post_data, out data))
                {
                    OzHttpRequestQueue.WriteEmptyResponse(400, context);
                    return;
                }

                string rawUrl = context.Request.RawUrl;
                // Takes the text after the last slash, so /galrotro/sms1 gives sms1. A query
                // string stays part of the name (/galrotro/sms1?x=1 gives sms1?x=1), and a
                // trailing slash gives an empty name, which then fails the lookup.
                string clientName = rawUrl.Substring(rawUrl.LastIndexOf('/') + 1);

                OzC_GalrotroClient client;
                if (!clientsByName.TryGetValue(clientName, out client))
                {
                    OzHttpRequestQueue.WriteEmptyResponse(404, context);
                    return;
                }

                string reqStr = getRequestStr(context, post_data);
                client.LogHttpTraffic("<--", reqStr);

                string response = client.ProcessRequest(data);
                // The reply is written and the response closed before the outgoing log text is
                // built, so the logged status and headers are the ones that were sent.
                writeResponse200(context, response);

                string respStr = getResponseStr(context, response);
                client.LogHttpTraffic("-->", respStr);
            }
            catch (Exception)
            {
                // Any exception, whether from reading, the lookup, the client or writing, ends in
                // an empty 500 response.
                OzHttpRequestQueue.WriteEmptyResponse(500, context);
            }
        }

        private string readInputStream(IOzHttpListenerContext context)
        {
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private bool tryParseQueryString(string query, out Dictionary<string, string> dict)
        {
            try
            {
                NameValueCollection coll = OzHttpUtility.ParseQueryString(query, System.Text.Encoding.UTF8);
                // AllKeys lists each name once, and coll[k] joins repeated values with commas, so
                // a=1&a=2 gives a → "1,2". Any exception, including from a key that ToDictionary
                // rejects, reports failure.
                dict = coll.AllKeys.ToDictionary(k => k, k => coll[k]);
                return true;
            }
            catch (Exception)
            {
                dict = null;
                return false;
            }
        }

        private void writeResponse200(IOzHttpListenerContext context, string response)
        {
            // Status, UTF-8 encoding and plain-text content type are set before the body is
            // written. Close then finishes the response.
            var respData = Encoding.UTF8.GetBytes(response);

            context.Response.StatusCode = 200;
            context.Response.ContentEncoding = Encoding.UTF8;
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.OutputStream.Write(respData, 0, respData.Length);
            context.Response.Close();
        }

        private string getRequestStr(IOzHttpListenerContext context, string postData)
        {
            IOzHttpListenerRequest req = context.Request;

            var sb = new StringBuilder();
            
            sb.AppendLine(req.HttpMethod + " " + req.Url?.ToString() + " HTTP/" + req.ProtocolVersion?.ToString());
            
            var headers = req.Headers;
            foreach (string key in headers.AllKeys)
            {
                sb.AppendLine(key + ": " + headers.Get(key));
            }

            sb.Append(postData);
            return sb.ToString();
        }

        private string getResponseStr(IOzHttpListenerContext context, string response)
        {
            IOzHttpListenerResponse resp = context.Response;

            var sb = new StringBuilder();

            // Status line such as "HTTP/1.1 200 OK", followed by the response headers and the body
            // text.
            sb.AppendLine("HTTP/" + resp.ProtocolVersion?.ToString() + " " + resp.StatusCode.ToString() + " " + resp.StatusDescription);

            var headers = resp.Headers;
            foreach (string key in headers.AllKeys)
            {
                sb.AppendLine(key + ": " + headers.Get(key));
            }

            sb.Append(response);
            return sb.ToString();
        }

        public bool RegisterClient(OzC_GalrotroClient client)
        {
            // TryAdd returns false when the name is taken and leaves the earlier client in place.
            return clientsByName.TryAdd(client.Name, client);
        }

        public bool UnregisterClient(OzC_GalrotroClient client)
        {
            OzC_GalrotroClient regClient;
            if (!clientsByName.TryGetValue(client.Name, out regClient))
                return false;

            // Removes the entry only if it holds this exact object, so a different client
            // registered under the same name is not dropped.
            if (client != regClient)
                return false;

            OzC_GalrotroClient removedVal;
            // Can still return false if another thread removed the entry after the lookup.
            return clientsByName.TryRemove(client.Name, out removedVal);
        }

        public static OzHttpRequestFilter_Galrotro Instance
        {
            // Double-checked locking: the lock is taken only while the instance is still null, and
            // the second test inside it prevents a second instance.
            get { if (_instance != null) return _instance;
                lock (_sync)
                {
                    if (_instance != null) return _instance;
                    _instance = new OzHttpRequestFilter_Galrotro();
                }
                return _instance;
            }
        }

        private OzHttpRequestFilter_Galrotro()
        {
        }
    }
}
