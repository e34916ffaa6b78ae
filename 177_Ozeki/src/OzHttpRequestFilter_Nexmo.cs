/*
 * Routes incoming HTTP callbacks whose path starts with /nexmo/ to the registered Nexmo clients.
 * Clients register under a URL and are kept in one list per URL. A request is delivered to every
 * client whose registered URL ends with the request path without its query. GET requests pass the
 * query string and POST requests pass the body text to the client's ProcessRequest, and the sender
 * always gets an empty 200 reply whatever the clients did.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ozeki.Network;

namespace Ozeki
{
	/// <summary>
	/// Nexmo http request filter
	/// </summary>
	public class OzHttpRequestFilter_Nexmo : OzHttpRequestFilter
	{
		private static readonly object _sync = new object();
		/// <summary>
		/// Maps a registered URL to the clients listening on it; the inner lists are changed only
		/// under _sync.
		/// </summary>
		private ConcurrentDictionary<string, List<OzC_NexmoClient>> _connections;
		private static OzHttpRequestFilter_Nexmo _instance;

		public override string Name
		{
			get { return "Nexmo"; }
		}

		public override bool ProcessHttpRequest(IOzHttpListenerContext context)
		{
			var rawUrl = context.Request.RawUrl;
			if (rawUrl.StartsWith("/nexmo/"))
			{
				try
				{
					// Matching is by suffix of the registered key: a key ending in /nexmo/abc
					// matches a request for /nexmo/abc?x=1, because the query is cut off first.
					var urlBase = rawUrl.Split('?')[0];
					var matchingClients = _connections
						.Where(x => x.Key.EndsWith(urlBase));
					var clients = new List<OzC_NexmoClient>();
					// The clients of all matching keys are copied into one new list before
					// delivery.
					clients.AddRange(matchingClients.SelectMany(x => x.Value));
					foreach (var client in clients)
					{
						// Each client has its own try block, so a client that throws does not stop
						// delivery to the others.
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
							}
						}
						catch
						{
						}
					}
				}
				catch
				{
				}

				// The 200 reply is written even when no client matched or processing threw; true
				// is returned for every /nexmo/ path and false for all others.
				OzHttpRequestQueue.WriteEmptyResponse(200, context);
				return true;
			}
			return false;
		}

		private void processGETRequest(OzC_NexmoClient client, string rawUrl)
		{
			if (client == null) return;

			var urlParts = rawUrl.Split('?');
			// A GET without a query string is passed to no client.
			if (urlParts.Length > 1)
			{
				client.ProcessRequest(urlParts[1]);
			}
		}

		private void processPOSTRequest(OzC_NexmoClient client, Stream stream)
		{
			if (client == null) return;

			using (var reader = new StreamReader(stream))
			{
				client.ProcessRequest(reader.ReadToEnd());
			}
		}

		/// <summary>
		/// Registers an OzC_NexMoClient with an inbound url
		/// </summary>
		/// <param name="url">Url to listen</param>
		/// <param name="client">Client to register</param>
		public void RegisterClient(string url, OzC_NexmoClient client)
		{
			lock (_sync)
			{
				// The first client for a URL creates its list; a client already in the list is not
				// added twice.
				if (!_connections.ContainsKey(url))
				{
					_connections.TryAdd(url, new List<OzC_NexmoClient> { client });
					return;
				}

				if (!_connections[url].Contains(client))
				{
					_connections[url].Add(client);
				}
			}
		}

		/// <summary>
		/// Unregisters an OzC_NexmoClient
		/// </summary>
		/// <param name="client">Client to unregister</param>
		public void UnregisterClient(OzC_NexmoClient client)
		{
			lock (_sync)
			{
				var toRemove = new List<string>();
				foreach (var entry in _connections)
				{
					if (entry.Value.Contains(client))
					{
						entry.Value.Remove(client);
					}

					// URLs left with no clients are collected and removed after the loop rather
					// than while iterating.
					if (entry.Value.Count == 0)
					{
						toRemove.Add(entry.Key);
					}
				}

				foreach (var url in toRemove)
				{
					List<OzC_NexmoClient> temp;
					_connections.TryRemove(url, out temp);
				}
			}
		}

		/// <summary>
		/// Returns the filter instance
		/// </summary>
		public static OzHttpRequestFilter_Nexmo Instance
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
					_instance = new OzHttpRequestFilter_Nexmo();
				}
				return _instance;
			}
		}

		private OzHttpRequestFilter_Nexmo()
		{
			_connections = new ConcurrentDictionary<string, List<OzC_NexmoClient>>();
		}
	}
}
