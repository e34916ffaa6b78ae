/*
 * Routes MessageBird HTTP callbacks to registered clients. It keeps a singleton map from
 * registered URL to clients, which RegisterClient and UnregisterClient change under a static lock.
 * ProcessHttpRequest claims any path starting with "/messagebird/". It strips the query, and every
 * client whose registered URL ends with that path gets the query string (GET) or the body (POST)
 * through ProcessRequest. It always replies with an empty 200.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ozeki.Base;
using Ozeki.Common;

namespace Ozeki
{
    public class OzHttpRequestFilter_MessageBird : OzHttpRequestFilter
    {
        public override string Name
        {
            get
            {
                return "MessageBird";
            }
        }

        /// <summary>
        /// Returning false leaves the request to other filters; every claimed request returns true
        /// after the 200 is written.
        /// </summary>
        public override bool ProcessHttpRequest(IOzHttpListenerContext context)
        {
            string rawUrl = context.Request.RawUrl;
            // The prefix match is case-sensitive.
            if (!rawUrl.StartsWith("/messagebird/"))
            {
                return false;
            }

            try
            {                
                string urlBase = rawUrl.Split('?')[0];
                var matchingClients = _connections.Where(x => x.Key.EndsWith(urlBase));
                List<OzC_MessageBird> clients = new List<OzC_MessageBird>();

                // The clients are copied into a list before dispatch, so the map is not enumerated
                // while handlers run.
                clients.AddRange(matchingClients.SelectMany(x => x.Value));

                foreach (OzC_MessageBird client in clients)
                {
                    // Each client has its own catch, so one failing handler does not stop delivery
                    // to the rest.
                    try
                    {
                        switch (context.Request.HttpMethod)
                        {
                            case "GET":
                                processGETRequest(client, rawUrl);
                                break;
                            case "POST":
                                processPOSTRequest(client, context.Request.InputStreamCopy);
                                break;
                            // Other HTTP methods are ignored but still get the 200 reply.
                            default:
                                break;
                        }
                    }
                    catch
                    {
                        // continue with next operator
                    }
                }
            }
            catch
            {
                // ignore (no logging because this will be probably overloaded on the live system)
            }

            // This is sent even on no match or error; the protocol relies on an immediate 200 to
            // avoid retransmissions.
            OzHttpRequestQueue.WriteEmptyResponse(200, context);
            return true;
        }

        private void processGETRequest(OzC_MessageBird client, string rawUrl)
        {
            if (client == null)
            {
                return;
            }

            // Only the query string is handed on; a GET without '?' delivers nothing.
            string[] requestParts = rawUrl.Split('?');
            if (requestParts.Length > 1)
            {
                client.ProcessRequest(requestParts[1]);
            }
        }

        private void processPOSTRequest(OzC_MessageBird client, Stream stream)
        {
            if (client == null)
            {
                return;
            }

            // Reads the whole body as text; disposing the reader also disposes the stream.
            using (StreamReader reader = new StreamReader(stream))
            {
                string requestData = reader.ReadToEnd();
                client.ProcessRequest(requestData);
            }
        }

        /// <summary>
        /// Static and shared by singleton creation and by register/unregister.
        /// </summary>
        private static readonly object _sync = new object();

        /// <summary>
        /// Several clients may share a URL; the same client is added only once per URL.
        /// </summary>
        public void RegisterClient(string url, OzC_MessageBird client)
        {
            lock (_sync)
            {
                if (!_connections.ContainsKey(url))
                {
                    _connections.TryAdd(url, new List<OzC_MessageBird> { client });
                }
                else
                {
                    if (!_connections[url].Contains(client))
                    {
                        _connections[url].Add(client);                        
                    }
                }
            }
        }

        /// <summary>
        /// Removes the client from every URL list. Keys whose list becomes empty are collected
        /// first and removed after the loop.
        /// </summary>
        public void UnregisterClient(OzC_MessageBird client)
        {
            lock (_sync)
            {
                List<string> keysForRemoval = new List<string>();
                foreach (KeyValuePair<string, List<OzC_MessageBird>> connEntry in _connections)
                {
                    if (connEntry.Value.Contains(client))
                    {
                        connEntry.Value.Remove(client);
                    }

                    if (connEntry.Value.Count == 0)
                    {
                        keysForRemoval.Add(connEntry.Key);
                    }
                }

                foreach (string key in keysForRemoval)
                {
                    List<OzC_MessageBird> removeItems;
                    _connections.TryRemove(key, out removeItems);
                }
            }
        }

        /// <summary>
        /// Registered URL to client list; created in the private constructor.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentDictionary<string, List<OzC_MessageBird>> _connections = null;

        private static OzHttpRequestFilter_MessageBird _instance;

        public static OzHttpRequestFilter_MessageBird Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }

                lock (_sync)
                {
                    if (_instance != null)
                    {
                        return _instance;
                    }

                    _instance = new OzHttpRequestFilter_MessageBird();
                    return _instance;
                }
            }
        }

        private OzHttpRequestFilter_MessageBird()
        {
            _connections = new System.Collections.Concurrent.ConcurrentDictionary<string, List<OzC_MessageBird>>();
        }      
    }
}
