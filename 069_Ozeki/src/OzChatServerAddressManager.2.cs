/*
 * Resolves the HTTP and UDP chat server addresses for an account's domain. FindChatServerAddress
 * first looks for a stored record with the same domain. It then asks the domain's server through
 * an info request, and finally reads a chat.txt file from the domain. The first success wins and
 * sets serverAddress; a failure leaves the error text of the last attempt. Downloaded results are
 * returned to the caller but are not stored by this code. The manager is a lazily created
 * singleton that registers itself as the default manager for server address items.
 */
using System;
using System.Linq;

namespace Ozeki
{
	public class OzChatServerAddressManager: OzItemManager<OzChatServerAddress>
	{
		public bool FindChatServerAddress(OzChatAccount account, out OzChatServerAddress serverAddress, out string errorMessage)
		{
			{
				// String equality is ordinal and case-sensitive, so a domain that differs only in
				// case misses here and falls through to the download attempts.
				var items = Select().Where(x => x.Domain == account.Domain).Query();
				if (items.Count != 0)
				{
					serverAddress = items[0];
					errorMessage = null;
					return true;
				}
			}

			// Each fallback overwrites errorMessage, so when both fail the caller sees only the
			// chat.txt error.
			if (downloadChatServerAddressUsingURL(account.Domain, out serverAddress, out errorMessage))
				return true;

			if (downloadChatServerAddressUsingDomain(account.Domain, out serverAddress, out errorMessage))
				return true;

			return false;
		}

		public static string convertDomainIntoHttpServer(string domain)
		{
			if (string.IsNullOrEmpty(domain))
				return null;

			string address = domain.ToLowerInvariant();

			if (!address.StartsWith("http"))
				address = "https://" + address;

			if (!address.EndsWith("index.php") && !address.EndsWith("/"))
				address += "/";

			return address;
		}

		/// <summary>
		/// Sends a GET to the normalized server URL and expects a body starting with [OK] followed
		/// by one to three lines, the first being the UDP address.
		/// </summary>
		private bool downloadChatServerAddressUsingURL(string domain, out OzChatServerAddress serverAddress, out string errorMessage)
		{
			string httpAddress = convertDomainIntoHttpServer(domain);
			if (string.IsNullOrEmpty(httpAddress))
			{
				errorMessage = "No server URL was specified.";
				serverAddress = null;
				return false;
			}

			string address = "";

			if (httpAddress.EndsWith("index.php"))
				address = httpAddress + "?api=chatinfo&a=udp";
			else
			{
				if (!httpAddress.EndsWith("/"))
					httpAddress += "/";

				address = httpAddress + "info.php?a=udp";
			}

			// The random suffix makes each request URL distinct so a cached reply is not reused.
			address += CyneTraStrings.NoCacheRandomString();

			//GET request to the server
			if (!OzHttpClient.HttpGET(address, out string response, out errorMessage))
			{
				serverAddress = null;
				return false;
			}

			if (!response.StartsWith("[OK]"))
			{
				errorMessage = "Invalid response. It did not start with [OK]. Received: " + CyneTraStrings.GetFrontWithDots(response, 200);
				serverAddress = null;
				return false;
			}

			response = response.Replace("[OK]", "").Trim();

			string[] _lines = CyneTraStrings.SplitToLines(response);

			if (_lines.Length < 1 || _lines.Length > 3)
			{
				errorMessage = "Invalid response. At least one line is needed. Received: " + CyneTraStrings.GetFrontWithDots(response, 200);
				serverAddress = null;
				return false;
			}

			string udpAddress = _lines[0];

			if (udpAddress.StartsWith("0.0.0.0"))
			{
				CyneTraStrings.GetProtocolHostPath(httpAddress, out string _protocol, out string _host, out string _path);
				udpAddress = udpAddress.Replace("0.0.0.0", _host);
			}

			//now create the chat server address object
			serverAddress = new OzChatServerAddress();
			serverAddress.Domain = domain;
			serverAddress.HttpAddress = httpAddress;
			serverAddress.UdpAddress = udpAddress;

			errorMessage = null;
			return true;
		}

		private bool downloadChatServerAddressUsingDomain(string domain, out OzChatServerAddress serverAddress, out string errorMessage)
		{
			//GET request to the server
			if (!OzHttpClient.HttpGET("https://" + domain + "/chat.txt", out string response, out errorMessage))
			{
				serverAddress = null;
				return false;
			}

			if (!response.StartsWith("[OZEKICHAT]"))
			{
				errorMessage = "Invalid response. It did not start with [OZEKICHAT]. Received: " + CyneTraStrings.GetFrontWithDots(response, 200);
				serverAddress = null;
				return false;
			}

			response = response.Replace("[OZEKICHAT]", "").Trim();

			string[] _lines = response.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);

			if (_lines.Length < 2)
			{
				errorMessage = "Invalid response. At least two lines are needed. Received: " + CyneTraStrings.GetFrontWithDots(response, 200);
				serverAddress = null;
				return false;
			}

			string httpAddress = _lines[0];
			string udpAddress = _lines[1];

			//now create the chat server address object
			serverAddress = new OzChatServerAddress();
			serverAddress.Domain = domain;
			serverAddress.HttpAddress = httpAddress;
			serverAddress.UdpAddress = udpAddress;

			errorMessage = null;
			return true;
		}

		#region ***SINGLETON***

		private static readonly object _sync = new object();

		private static OzChatServerAddressManager _instance = null;
		/// <summary>
		/// Double-checked locking: the unlocked test skips the lock once the instance exists, and
		/// the locked test keeps two threads from both constructing it.
		/// </summary>
		public static OzChatServerAddressManager Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_sync)
					{
						if (_instance == null)
							_instance = new OzChatServerAddressManager();
					}
				}
				return _instance;
			}
		}

		/// <summary>
		/// Runs once, on first Instance access, and registers this manager as the default for
		/// OzChatServerAddress items.
		/// </summary>
		private OzChatServerAddressManager()
		{
			this.Name = "ChatServerAddresss";
			OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzChatServerAddress), this);
		}

		#endregion
	}
}
