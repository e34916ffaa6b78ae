/*
 * Describes the chat DNS servers that clients query, and a persistent singleton manager that
 * stores them. Each server keeps its query URL as its name and a separate update URL. A server can
 * be marked offline for a short time after a failed result. The manager supplies one default
 * server when nothing is stored, and lists the query URLs of all stored servers in query order.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Serialization;

using Ozeki;

namespace Ozeki
{
	[OzA_NiceTypeName("Chat DNS Server", Plural = "Chat DNS Servers" , LCFrist = "DNS Server")]
	[OzA_Description("A DNS server makes it possible to find P2P servers by name.")]
	[OzA_Icon("NetPlusPC_TypeIcon.svg")]
	[OzA_TypeDescription(BaseType=true)]
    [DataContract(Name = "OzChatDNSServer", Namespace = "Ozeki")]
	[OzA_FormHeader(DescriptionTitle="Chat DNS server", DescriptionLabel="You may add or remove Chat DNS servers to your P2P clients. When a client searches for servers belonging to an organization, these servers will be queried.")]
	public class OzChatDNSServer : OzManagedItemWithName
	{
    /// <summary>
    /// This is not a DataMember, so the offline state is lost when the item is reloaded.
    /// </summary>
    public DateTime timeStampOfLastOfflineResult;

		[DataMember]
		[OzA_List("URL")]
		[OzA_Form("URL", TabPage="General", GroupBox="DNS", Label="URL", Type=typeof(OzGPC_TextArea_2Lines), LabelPosition=OzA.LabelPosition.Before, Description="Please provide the URL of the DNS server to use. This URL is used by this P2P client to find P2P domains on the P2P network.")]
		public override string Name
		{
            get { return base.Name; }
            set { base.Name = value; }
		}
		public string QueryURL
		{
			get
			{
				return Name;
			}
		}

		[DataMember]
		[OzA_Form("UpdateURL", TabPage="General", GroupBox="DNS update", Label="Update URL", Type=typeof(OzGPC_TextArea_2Lines), LabelPosition=OzA.LabelPosition.Before, Description="If your system provides P2P services it will need to update the DNS when configuration changes. Please provide the URL, to be used to update the DNS registration.")]
		public string UpdateURL
		{
			get;set;
		}

		public void registerOfflineState()
		{
			timeStampOfLastOfflineResult = OzDateTime.Now;
		}
		/// <summary>
		/// The server counts as offline for 6 seconds after registerOfflineState. A server that was
		/// never marked has the default timestamp, so it reads as online.
		/// </summary>
		public bool isOffline()
		{
			// Ha az utolsó ido 6 mp-nél régebbi, akkor most online.
			if (timeStampOfLastOfflineResult.AddSeconds(6) > OzDateTime.Now) return true;
			return false;
		}

		public OzChatDNSServer()
		{
		}
		public OzChatDNSServer(string queryURL, string updateURL)
		{
			Name = queryURL;
			// The ID is derived from the query URL, so the same URL always gives the same ID.
			ID = CyneTraStrings.md5(queryURL);
			UpdateURL = updateURL;
		}
		public override string ToString()
		{
			return QueryURL;
		}
	}

	[OzA_NiceTypeName("Chat DNS servers")]
	[OzA_Icon("User_top_menu.svg")]
	public class OzChatDNSServerManager : OzItemManager<OzChatDNSServer>
	{
		private static readonly object _sync = new object();
		private static OzChatDNSServerManager _instance;
		/// <summary>
		/// Lazy singleton with a double check. Only the first caller that gets the lock builds the
		/// manager.
		/// </summary>
		public static OzChatDNSServerManager Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_sync)
					{
						if (_instance == null)
						{
							_instance = new OzChatDNSServerManager();
						}
					}
				}
				return _instance;
			}
		}
		private OzChatDNSServerManager()
		{
				// Makes the items persistent under the given storage path segments and name
				// prefix.
				MakePersistent(new string[] { "P2P", "P2P_DNS_Servers", "DnsServer_" });
		}
		/// <summary>
		/// Gives a single server with example query and update URLs, used when no servers are
		/// stored.
		/// </summary>
		public override List<OzChatDNSServer> CreateDefaultEntries()
		{
			List<OzChatDNSServer> servers = new List<OzChatDNSServer>();
			string Example1 = "http://dns.chatlookup.example/index.php?owpn=1165";
			string Example2 = "http://dns.chatlookup.example/index.php?owpn=611";
			servers.Add(new OzChatDNSServer(Example1, Example2));
			return servers;
		}

		/// <summary>
		/// Returns only the query URLs, in the order that Select().Query() returns them.
		/// </summary>
		public string[] DnsServerList()
		{
			List<OzChatDNSServer> servers = Select().Query();
			string[] list = new string[servers.Count];
			int i = 0;
			foreach (OzChatDNSServer dnsServer in servers)
			{
				list[i++] = dnsServer.QueryURL;
			}
			return list;
		}
   }
}
