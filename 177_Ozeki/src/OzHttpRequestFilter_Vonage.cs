/*
 * HTTP request filter that passes Vonage callbacks under /vonage/ to every client registered for a
 * matching URL. Clients are grouped in lists keyed by their local URL. A request path with its
 * query removed matches any key ending in that path, so several clients can receive the same
 * callback. For GET the query string is handed to each client's ProcessRequest, and for POST the
 * body text. After the prefix check the caller always gets an empty 200 response, and registration
 * changes are serialized by the shared static lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ozeki
{
    public class OzHttpRequestFilter_Vonage : OzHttpRequestFilter
    {
        /// <summary>
        /// Each list inside the dictionary is modified only while _sync is held.
        /// </summary>
        private ConcurrentDictionary<string, List<OzC_VonageClient>> _connections;
        private static OzHttpRequestFilter_Vonage _instance;
        private static readonly object _sync = new object();
        
        public override string Name
        {
            get { return "Vonage"; }
        }

        public override bool ProcessHttpRequest(IOzHttpListenerContext context)
        {
            string rawUrl = context.Request.RawUrl;
            if (!rawUrl.StartsWith("/vonage/")) return false;
            try
            {
                string urlBase = rawUrl.Split('?')[0];
                var results = _connections.Where(x => x.Key.EndsWith(urlBase));
                var clients = new List<OzC_VonageClient>();
                // Matching clients are copied into a separate list before any of them is called.
                clients.AddRange(results.SelectMany(x => x.Value));
                foreach (var client in clients)
                {
                    try
                    {
                        // Methods other than GET and POST select no branch. They reach no client
                        // but are still answered with 200.
                        switch (context.Request.HttpMethod)
                        {
                            case "GET":
                                processGETRequest(client, rawUrl);
                                break;
                            case "POST":
                                processPOSTRequest(client, context.Request.InputStreamCopy);
                                break;
                        }
                    }
                    catch
                    {
                        // hide exceptions just continue
                    }
                }
            }
            catch
            {
                // there is not any valid data received just return ok status
            }
            // Reached even when matching or a client failed, so the sender sees success in every
            // case once the prefix matched.
            OzHttpRequestQueue.WriteEmptyResponse(200, context);
            return true;
        }

        private void processGETRequest(OzC_VonageClient client, string rawUrl)
        {
            if (client == null) return;
            
            // Only the part between the first and second '?' is passed, so "a?b?c" gives "b".
            // Without a '?' nothing is processed.
            var values = rawUrl.Split('?');
            if (values.Length > 1)
            {
                client.ProcessRequest(values[1]);
            }
        }

        private void processPOSTRequest(OzC_VonageClient client, Stream stream)
        {
            if (client == null) return;
            
            // The reader uses default UTF-8 decoding, and disposing it also closes the stream.
            using (var reader = new StreamReader(stream))
            {
                client.ProcessRequest(reader.ReadToEnd());
            }  
        }

        public void RegisterClient(string url, OzC_VonageClient client)
        {
            // Shares the _sync object used by Instance. Inside the lock, the ContainsKey check and
            // the TryAdd cannot be interleaved with another registration.
            lock (_sync)
            {
                if (!_connections.ContainsKey(url))
                {
                    _connections.TryAdd(url, new List<OzC_VonageClient> { client });
                    return;
                }

                // Duplicates are skipped, so a client registered twice under one URL is still
                // called once per request.
                if (!_connections[url].Contains(client))
                {
                    _connections[url].Add(client);
                }
            }
        }

        public void UnregisterClient(OzC_VonageClient client)
        {
            lock (_sync)
            {
                var cleanup = new List<string>();
                // Every URL is scanned because the client's URL is not passed in. A client listed
                // under several URLs is removed from all of them.
                foreach (var conn in _connections)
                {
                    if (conn.Value.Contains(client))
                    {
                        conn.Value.Remove(client);
                    }

                    // Empty lists are collected and removed after the loop, so keys with no
                    // clients stop matching requests.
                    if (conn.Value.Count == 0)
                    {
                        cleanup.Add(conn.Key);
                    }
                }

                foreach (var key in cleanup)
                {
                    List<OzC_VonageClient> removedElem;
                    _connections.TryRemove(key, out removedElem);
                }
            }

        }

        public static OzHttpRequestFilter_Vonage Instance
        {
            get {
                // Double-checked locking around lazy creation of the single instance.
                if (_instance != null) return _instance;
                lock (_sync)
                {
                    if (_instance != null) return _instance;
                    _instance = new OzHttpRequestFilter_Vonage();
                    return _instance;
                }
            }
        }
        
        private OzHttpRequestFilter_Vonage()
        {
            _connections = new ConcurrentDictionary<string, List<OzC_VonageClient>>();
        }
    }
}
