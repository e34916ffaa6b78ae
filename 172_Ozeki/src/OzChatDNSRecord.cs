/*
 * Holds one chat DNS record for a domain: its directory server, station, device and redirect
 * entries, the validity time, and a list of relays. Text records are made of lines of the form
 * "field: value". Parse splits the text into lines, and parseLine sends each line to a field
 * parser. parseRelayEntry feeds AddOrUpdateRelay. ToString writes the record back in the same
 * format. The _relays list is shared state that most relay methods lock on. It is created in
 * InitLoadedOrCreated, so relay calls need that step to have run. Where there is more than one
 * relay, the best one is the one with the lowest RelayPriority.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;
using System.Linq;

using System.Runtime.Serialization;

using Ozeki;

namespace Ozeki
{
	/// <summary>
	/// A domain record that is parsed from, and written back to, the line-based text format. The
	/// public relay properties show only the relay with the best priority.
	/// </summary>
	[OzA_NiceTypeName("Chat DNS record", LCFrist = "Chat DNS record", Plural = "Chat DNS records")]
	[DataContract(Name = "OzChatDNSRecord", Namespace = "Ozeki")]
	[OzA_Icon("OzC_Net_TypeIcon.svg")]
	[OzA_Description("The chat DNS service helps the devices in your chat network locate your chat server for user authentication. When a user logs in, he/she provides the username in username@yourdomain.com format. The chat software will go to the chat DNS and ask where is the chat server of yourdomain.com. You can setup your own chat DNS server, or you may use the global chat DNS system maintained by Ozeki. If you use the global system, you can make sure, others won't register your domain name. Contact Ozeki to register your own domain name in the global system.")]
	[OzA_FormHeader(DescriptionLabel="A chat DNS server provides information about where supernodes, directory servers and post office servers can be found on the network." )]
   public class OzChatDNSRecord : OzManagedItemWithName
	{
		/// <summary>
		/// These are the field names of the text format. parseLine lowercases the incoming name
		/// before it matches it against them.
		/// </summary>
		public const string DN_DomainController = "directory";
		public const string DN_Supernode = "supernode";
		public const string DN_Relay = "relay";
		public const string DN_Expires = "expires";
		public const string DN_Created = "created";
		public const string DN_Domain = "domain";
		public const string DN_Station = "station";
		public const string DN_Device = "device";
		public const string DN_Servedby = "servedby";
		public const string DN_Status = "status";
		public const string DN_SecondsToLive = "secondstolive";

		/// <summary>
		/// This value is used when SecondsToLive is set below 300. It is also the value that
		/// createDNSRecord writes.
		/// </summary>
		public const int Default_SecondsToLiv = 3600;

		private string _DNSRecordDownloadedFrom;
		[DataMember]
		public string DNSRecordDownloadedFrom
		{
			get
			{
				// When no source has been stored, the getter reports "localhost" instead of null.
				if (_DNSRecordDownloadedFrom == null) return "localhost";
				return _DNSRecordDownloadedFrom;
			}
			set
			{
				_DNSRecordDownloadedFrom = value;
			}
		}

		[DataMember]
		[OzA_Form("ResultBy", TabPage="Advanced", GroupBox="Result by", Label="Result by", LabelPosition=OzA.LabelPosition.Before, Type=typeof(OzGPC_TextBox), Popup="This result was acquired from the following dns redirection.", Order=1000)]
		public string ResultBy
		{
			get;set;
		}

		/// <summary>
		/// This is set only from a "status" line. ToString does not write it out.
		/// </summary>
		public string Status;

		private DateTime _expires;
		private int _secondsToLive;

        /// <summary>
        /// Every relay that is known for the domain. The list is locked during most reads and
        /// writes, and RelaysCopy hands out snapshots of it.
        /// </summary>
        [DataMember]
        private List<OzChatDNSRecordRelay> _relays;

        /// <summary>
        /// init gives every new record a name with this prefix. Parse rejects a record whose name
        /// still starts with it, because that means no "domain" line was read.
        /// </summary>
        private const string undefined_prefix = "undefined.chat.domain";

		/// <summary>
		/// This builds a "name: value" line and runs it through the normal line parser. Relay
		/// values must therefore be comma-separated, and an unknown field name is ignored silently.
		/// </summary>
		public void SetValue(string fieldName, string value)
		{
			parseLine(fieldName + ": " + value);
		}
		/// <summary>
		/// Unknown field names return an empty string. "supernode" and "relay" give the same
		/// answer, which is the best relay as id;endpoint;key.
		/// </summary>
		public string GetValue(string fieldName)
		{
			switch (fieldName)
			{
				case DN_Domain:
					return Name;
				case DN_DomainController:
					return DomainControllerStationID;
				case DN_Supernode:
					return RelayStationID + ";" + RelayEndpoint + ";" + RelayPublicKey;
				case DN_Relay:
					return RelayStationID + ";" + RelayEndpoint + ";" + RelayPublicKey;
				case DN_SecondsToLive:
					return SecondsToLive.ToString();
			}
			return "";
		}
		//--- Domain controller registration ---
		[DataMember]
		[OzA_Form("DomainControllerID", TabPage="General",GroupBox="Domain controller",Label="Domain controller Station ID",LabelPosition=OzA.LabelPosition.Before, Type=typeof(OzGPC_TextBox),Enable=false, GroupBoxHidden = true, Description="This directory server performs user authentication.")]
		public string DomainControllerStationID
		{
			get;set;
		}

		[DataMember]
		[OzA_Form("DomainControllerPublicKey",TabPage="General",GroupBox="Domain controller",Label="Domain controller public key",LabelPosition=OzA.LabelPosition.Before,  Type=typeof(OzGPC_TextArea), Enable=false,CSSStyle="width:350px; heigh:60px;")]
		public string DomainControllerPublicKey
		{
			get;set;
		}

		public string GetDomainControllerEndpoint()
		{
			return "DomainController@" + Domain + "@" + DomainControllerStationID;
		}

		//--- Domain ---
		[DataMember]
		[OzA_List("Domain name")]
		[OzA_ComboOption()]
    	[OzA_Form("Domain name",TabPage="General",GroupBox="Domain",Label="Domain",Type=typeof(OzGPC_LabelShortened), Order=-1, Description="This is the domain name of this chat DNS record.") ]
		[OzA_Order()]
		public override string Name
		{
			get
			{
				// The domain name is stored as the item ID. Renaming the record therefore changes
				// its ID.
				return ID;
			}
			set
			{
				ID = value;
			}
		}
		public string Domain
		{
			get
			{
				return Name;
			}
		}
		public bool IsValidDomainName(string value)                  
		{
			// Names must be 3 to 250 characters long. Invalid names are logged (long ones
			// shortened to 50 characters) and rejected.
			if (value.Length < 3 || value.Length > 250)
			{
				OzLogger.Log(M.LogSource, LogLevel.Error,"Invalid domain name '" + CyneTraStrings.GetFrontWithDots(value,50) + "'. The length should be between 3 and 250 characters");
				return false;
			}
			if (Regex.Replace(value, @"[^a-zA-Z0-9_.-@]", "_", RegexOptions.IgnoreCase) != value)
			{
				OzLogger.Log(M.LogSource, LogLevel.Error,"Invalid characters in domain name '" + value + "'.");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Try get a relay with the best relay priority
		/// </summary>
		private bool tryGetBestRelay(out OzChatDNSRecordRelay relay)
		{
			// This returns false only when there are no relays at all.
			relay = getBestRelay();
			if (relay == null) return false;
			return true;
		}

		/// <summary>
		/// Get a relay with the best relay priority
		/// </summary>
		private OzChatDNSRecordRelay getBestRelay()
		{
			// The relays are read from a snapshot, so the sort does not reorder the stored list.
			OzChatDNSRecordRelay[] relays = RelaysCopy;
			/// No relay => return >null<
			if (relays == null) return null;
			if (relays.Length == 0) return null;
			/// One relay => return the relay
			if (relays.Length == 1) return relays[0];
			/// Aztan rendezzuk
			relays = relays
				.OrderBy(x => x.RelayPriority)
				.ToArray();
			// OrderBy is stable, so when priorities are equal the relay that comes first in the
			// list wins. AddRelayStationID inserts at the front, so its relays win those ties.
			return relays[0];
		}
		/// <summary>
		/// Takes the text "id,endpoint,key[,priority]". Fewer than three parts is rejected. A
		/// missing or non-numeric priority becomes 0. Only the key is trimmed, so spaces after the
		/// commas stay in the ID and the endpoint.
		/// </summary>
		private bool parseRelayEntry(string val)
		{
			if (!val.Contains(",")) return false;
			string[] parts = val.Split(C2.ComaChar);
			if (parts.Length < 3) return false;
			string stationID = parts[0];
			string endpoint = parts[1];
			string key = parts[2];
			int priority = 0;
			if (parts.Length >= 4)
				if (!int.TryParse(parts[3], out priority))
					priority = 0;
			if (!endpoint.Contains("://"))
				endpoint = "tcp://" + endpoint;

			OzChatDNSRecordRelay relay = new OzChatDNSRecordRelay();
			relay.RelayStationID = stationID;
			relay.RelayEndpoint = endpoint;
			relay.RelayPublicKey = CyneTraStrings.Trim(key);
			relay.RelayPriority = priority;
			AddOrUpdateRelay(relay);

			return true;
		}

		/// <summary>
		/// A relay is the same one when both its station ID and its endpoint match. A match is
		/// removed and the new object is appended at the end. A changed priority or key therefore
		/// replaces the old entry instead of adding a duplicate.
		/// </summary>
		public void AddOrUpdateRelay(OzChatDNSRecordRelay relay)
		{
			lock(_relays)
			{
				OzChatDNSRecordRelay[] rels = _relays.ToArray();
				foreach(OzChatDNSRecordRelay r in rels)
				{
					if (r.RelayStationID != relay.RelayStationID) continue;
					if (r.RelayEndpoint != relay.RelayEndpoint) continue;
					_relays.Remove(r);
				}
				_relays.Add(relay);
			}
		}


		//--- Station registration ---

    	[DataMember]
		[OzA_Form("Station", TabPage="Station", GroupBox="Station",Label="Station ID",LabelPosition=OzA.LabelPosition.Before, Type=typeof(OzGPC_TextBox), Description="This DNS record should be used for the following station.") ]
		public string StationID
		{
			get;set;
		}


    	[DataMember]
	    [OzA_Form("StatoinPublicKey",TabPage="Station",GroupBox="Station",Label="Station public key",LabelPosition=OzA.LabelPosition.Before,  Type=typeof(OzGPC_TextArea),Enable=false,CSSStyle="width:350px; heigh:60px;",Description="This is the public key of the station. This key is used to send encrypted messages to this station.") ]
		public string StationPublicKey
		{
			get;set;
		}

		[DataMember]
		[OzA_Form("ServedBy", TabPage="Station", GroupBox="Redirect", Label="Serviced by", Type=typeof(OzGPC_TextBox),Description="This station is served by the following domain.")]
		public string ServedBy
		{
			get;set;
		}

		[DataMember]
		[OzA_Form("Device", TabPage="Station", GroupBox="Device number", Label="Serviced by", Type=typeof(OzGPC_TextBox),Description="This station uses the following device number.")]
		public string DeviceNumber
		{
			get;set;
		}

 		[DataMember]
		public bool PublicKeyWarning { get;set;}

		/// <summary>
		/// When a key that is shown arrives for a station ID, the key is changed on the directory
		/// entry, the station entry and every relay with that ID. Any real change sets
		/// PublicKeyWarning, and nothing here clears it again.
		/// </summary>
		public void FixPublicKey(string stationID, string publicKey)
		{
			if (string.IsNullOrEmpty(stationID)) return;
			if (string.IsNullOrEmpty(publicKey)) return;
			if ((DomainControllerStationID == stationID) && (DomainControllerPublicKey != publicKey))
			{
				PublicKeyWarning = true;
				DomainControllerPublicKey = publicKey;
			}
			if ((StationID == stationID) && (StationPublicKey != publicKey))
			{
				PublicKeyWarning = true;
				StationPublicKey = publicKey;
			}
      lock(_relays)
			{
        foreach(OzChatDNSRecordRelay relay in _relays)
				{
					if ((relay.RelayStationID == stationID) && (relay.RelayPublicKey != publicKey))
					{
						PublicKeyWarning = true;
						relay.RelayPublicKey = publicKey;
					}
				}
			}
		}

		[OzA_List("Refresh", Type=typeof(OzGPC_Container))]
		public OzGPC DNSRefresh
		{
			get
			{
				return new OzGPC_DNS_RecordRefreshButton(Domain);
			}
		}



		/// <summary>
		/// Builds the record text: domain, created, an expiry one day ahead, the given entries, and
		/// the default seconds-to-live. It then parses that text into a new record. The entries are
		/// appended exactly as given, so each one must end with its own CR LF. The result of Parse
		/// is not checked, so the caller gets the text even if parsing failed.
		/// </summary>
		public static string createDNSRecord(string domain, List<string> entries, out OzChatDNSRecord record)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("domain: " + domain + "\r\n");
			sb.Append("created: " + OzDateTime.NowMySQLString + "\r\n");
			sb.Append("expires: " + OzDateTime.Now.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");
			foreach(string entry in entries) sb.Append(entry);
			sb.Append("secondstolive: " + OzChatDNSRecord.Default_SecondsToLiv + "\r\n");
			string dnsRecord = sb.ToString();
			record = new OzChatDNSRecord();
			record.Parse(dnsRecord);
			return dnsRecord;
		}

		[DataMember()]
		[OzA_Form("Created", GroupBox="Domain",Label="Created",Type=typeof(OzGPC_Label), TabPage="General")]
		public DateTime Created
		{
			get;set;
		}

		[DataMember()]
		public DateTime Expires
		{
			get
            {
                return _expires;
            }
			set
			{
                // An expiry that is already in the past is replaced by one hour from now. A record
                // therefore never holds an expiry in the past at the moment it is set.
                if (value < OzDateTime.Now)
                    _expires = DateTime.Now.AddMinutes(60);
                else
                    _expires = value;
			}
		}
		[DataMember()]
		[OzA_List("SecondsToLive")]
		[OzA_Form("SecondsToLive", TabPage="General", GroupBox="Domain", Label="Validity", Type=typeof(OzGPC_Label), After="seconds", Popup="The record will be cached on the clients for the number of seconds specified in this field")]
		public int SecondsToLive
		{
			get
			{
				// This also repairs values that were loaded from storage without going through the
				// setter. For example, a stored 0 reads back as 3600.
				if (_secondsToLive < 300) _secondsToLive = OzChatDNSRecord.Default_SecondsToLiv;
				return _secondsToLive;
			}
			set
			{
				_secondsToLive = value;
				// The value is clamped into 300 to 86400 seconds, but values that are too low
				// become 3600, not 300. For example, 120 becomes 3600, 600 stays 600, and 100000
				// becomes 86400.
				if (value < 300) _secondsToLive = OzChatDNSRecord.Default_SecondsToLiv;
				if (value > 24 * 60 * 60) _secondsToLive = 24 * 60 * 60;
			}
		}

		public bool Expired
		{
			get
			{
				// Expiry here is measured from Created plus SecondsToLive, not from Expires. The
				// created line of a parsed record is ignored, so Created is the time the object
				// was built.
				return OzDateTime.Now > Created.AddSeconds(SecondsToLive);
			}
		}
		
		[DataMember()]
    [OzA_List("Downloaded")]
	  public DateTime Downloaded
		{
			get;set;
		}

		/// <summary>
		/// Creates the list only if it is missing. This keeps relays that were already
		/// deserialized.
		/// </summary>
		private void creatRelays()
		{
			if (_relays != null) return;
			_relays = new List<OzChatDNSRecordRelay>();
		}

        public OzChatDNSRecordRelay[] RelaysCopy
		{
			get
			{
				return _relays.ToArray();
			}
		}


		//--- Servers registration ---
		[OzA_Form("RelayStationID", TabPage="General",GroupBox="Relay",Label="Relay Station ID",LabelPosition=OzA.LabelPosition.Before, Type=typeof(OzGPC_TextBox), GroupBoxHidden = true, Description="This relays provides connection setup services for the P2P nodes in your network.")]
		public string RelayStationID
		{
			// This getter and the key and endpoint getters each pick the best relay separately. If
			// the list changes between calls, they can describe different relays.
			get
			{
                if (tryGetBestRelay(out OzChatDNSRecordRelay relay))
				{
					return relay.RelayStationID;
				}
        return string.Empty;
			}
		}
		[OzA_Form("RelayPublicKey",TabPage="General",GroupBox="Relay",Label="Relay public key",LabelPosition=OzA.LabelPosition.Before,  Type=typeof(OzGPC_TextArea), CSSStyle="width:350px; heigh:60px;")]
		public string RelayPublicKey
		{
			get
			{
                if (tryGetBestRelay(out OzChatDNSRecordRelay relay))
				{
					return relay.RelayPublicKey;
				}
        return string.Empty;
			}
		}
		[OzA_Form("RelayEndpoint",TabPage="General",GroupBox="Relay",Label="Realy Network Endpoint",LabelPosition=OzA.LabelPosition.Before, Type=typeof(OzGPC_TextBox), Popup="This is the network endpoint for the the relay.")]
		public string RelayEndpoint
		{
			get
			{
                if (tryGetBestRelay(out OzChatDNSRecordRelay relay))
				{
					return relay.RelayEndpoint;
				}
        return string.Empty;
			}
		}
		/// <summary>
		/// Joins every relay endpoint with C.SemicolonChar. With no relays it shows "Unknown".
		/// </summary>
		[OzA_List("Relay")]
		public string RelaysInList
		{
			get
			{
				lock(_relays)
				{
					if (_relays == null || _relays.Count == 0) return "Unknown";
					OzChatDNSRecordRelay[] rels = _relays.ToArray();
					StringBuilder sb = new StringBuilder();
					foreach(OzChatDNSRecordRelay r in rels)
					{
						if (sb.Length > 0) sb.Append(C.SemicolonChar);
						sb.Append(r.RelayEndpoint);
					}
					return sb.ToString();
				}
			}
		}

		//--- Relay operations ---
		public bool HasRelayStationID(string stationID)
		{
			lock(_relays)
			{
				foreach(OzChatDNSRecordRelay r in _relays)
				{
					if (r.RelayStationID == stationID) return true;
				}
				return false;
			}
		}
		/// <summary>
		/// The first entry that matches ends the search. If the station ID is already present,
		/// nothing changes. If the endpoint matches, only the station ID is renamed and the old key
		/// is kept. Otherwise a new relay with priority 0 is put at the front, so it wins ties for
		/// best relay.
		/// </summary>
		public void AddRelayStationID(OzP2PRemoteStation relay)
		{
			lock(_relays)
			{
				foreach(OzChatDNSRecordRelay r in _relays)
				{
					if (r.RelayStationID == relay.StationID) return;
					if (r.RelayEndpoint == relay.NetworkEndpoint)
					{
						r.RelayStationID = relay.StationID;
						return;
					}
				}
				OzChatDNSRecordRelay newRelay = new OzChatDNSRecordRelay();
				newRelay.RelayStationID = relay.StationID;
				newRelay.RelayEndpoint = relay.NetworkEndpoint;
				newRelay.RelayPublicKey = relay.PublicKey;
				_relays.Insert(0, newRelay);
			}
		}

    /// <summary>
    /// Renames every relay that has the old ID and logs a warning for each one. The manager is told
    /// to save only if something changed, and only after the lock has been released.
    /// </summary>
    public void UpdateRelayStationID(string OldStationID, string NewStationID)
  	{
  		bool dnsWasChanged = false;
      lock(_relays)
  		{
  			foreach (OzChatDNSRecordRelay r in _relays.ToArray())
  			{
  				if (r.RelayStationID != OldStationID) continue;

  				OzLogger.Log(OzFeatureP2PS2S.Instance.LogSource, LogLevel.Warning, "[Relay rename] Relay rename requested for domain " + Name + ". Please update the relay station ID in your DNS");
  				r.RelayStationID = NewStationID;
  				dnsWasChanged = true;
  			}
  		}
      if (dnsWasChanged)
      {
        OzChatDNSRecordManager.Instance.UpdateItem(this);
      }
  	}
		/// <summary>
		/// Works like UpdateRelayStationID: every relay with the station ID gets the new key, and
		/// the record is saved once if any relay changed.
		/// </summary>
		public void UpdateRelayPublicKey(string stationID, string newPublicKey)
  	{
  		bool dnsWasChanged = false;
      lock(_relays)
  		{
  			foreach (OzChatDNSRecordRelay r in _relays.ToArray())
  			{
  				if (r.RelayStationID != stationID) continue;

  				OzLogger.Log(OzFeatureP2PS2S.Instance.LogSource, LogLevel.Warning, "[Relay rename] Relay public key update requested for domain " + Name + ", relay " + stationID + ". Please update your DNS");
  				r.RelayPublicKey = newPublicKey;
  				dnsWasChanged = true;
  			}
  		}
	    if (dnsWasChanged)
	    {
				OzChatDNSRecordManager.Instance.UpdateItem(this);
	    }
  	}
    /// <summary>
    /// Takes a snapshot under the lock and searches it outside the lock.
    /// </summary>
    public bool hasRelay(string relayStationID)
	{
      OzChatDNSRecordRelay[] relays;
      lock(_relays) relays = _relays.ToArray();
     	foreach (var r in relays)
			{
				if (r.RelayStationID == relayStationID) return true;
			}
			return false;
	}
		public bool hasRelay(string relayStationID, string endpoint)
	{
      OzChatDNSRecordRelay[] relays;
      lock(_relays) relays = _relays.ToArray();
     	foreach (var r in relays)
			{
				if (r.RelayStationID == relayStationID && r.RelayEndpoint == endpoint) return true;
			}
			return false;
	}
	/// <summary>
	/// Every entry with the station ID is removed, and the given relay is appended once for each
	/// entry removed. The result is true if at least one entry was found.
	/// </summary>
	public bool replaceRelay(string relayStation, OzChatDNSRecordRelay relay)
	{
      bool replaced = false;
      lock(_relays)
      {
          // Remove an old node
          foreach (var r in _relays.ToArray())
        {
          if (r.RelayStationID != relayStation) continue;
          _relays.Remove(r);
          // add the relay only, if the old one was there
          _relays.Add(relay);
          replaced = true;
        }
      }
      return replaced;
	}

	/// <summary>
	/// The stored list is cleared and filled with the given relay objects themselves, so later
	/// changes to those objects show in this record.
	/// </summary>
	public void replaceRelays(OzChatDNSRecordRelay[] relays)
	{
		lock(_relays)
		{
			_relays.Clear();
			_relays.AddRange(relays);
		}
	}
	public bool HasUDPReplay()
	{
    lock(_relays)
			foreach (var r in _relays.ToArray())
			{
				if (r.RelayEndpoint.StartsWith("udp://")) return true;
			}
		return false;
	}
	public bool HasTCPReplay()
	{
    lock(_relays)
			foreach (var r in _relays.ToArray())
			{
				if (r.RelayEndpoint.StartsWith("tcp://")) return true;
			}
		return false;
	}

		/// <summary>
		/// Only sets the default values. The relay list is created later, in InitLoadedOrCreated.
		/// </summary>
		public OzChatDNSRecord() 
		{
			init();
		}
		/// <summary>
		/// Created and Expires start at now and now plus 30 days. The name gets a random
		/// placeholder until a "domain" line replaces it.
		/// </summary>
		public void init()
		{
			Created = OzDateTime.Now;
			Expires = OzDateTime.Now.AddDays(30);

			DomainControllerStationID = "";
			Name = undefined_prefix + "_" + CyneTraStrings.RandomIntString();
		}
		/// <summary>
		/// Runs for both loaded and newly created items, so the relay list exists before any relay
		/// method locks on it.
		/// </summary>
		protected override sealed void InitLoadedOrCreated(OzCreateAction createAction)
		{
			creatRelays();
		}
		/// <summary>
		/// Writes text that Parse can read back. The best relay appears as "supernode" and again as
		/// "relay". It is written the same way both times, so AddOrUpdateRelay merges the two on
		/// reparse. Priorities and status are not written, so relays read back this way have
		/// priority 0.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("domain: " + Name);
			sb.AppendLine("expires: " + Expires.ToString());
			if ((DomainControllerStationID != null) && (DomainControllerStationID != ""))
				sb.AppendLine("directory: " + DomainControllerStationID + ", " + DomainControllerPublicKey);
			if ((RelayStationID != "") && (RelayStationID != null))
				sb.AppendLine("supernode: " + RelayStationID + "," + RelayEndpoint + ", " + RelayPublicKey);
			OzChatDNSRecordRelay[] relays = RelaysCopy;
			foreach (var relay in relays)
			{
				sb.AppendLine("relay: " + relay.RelayStationID + "," + relay.RelayEndpoint + ", " + relay.RelayPublicKey);
			}
			if ((StationID != null) && (StationID != ""))
				sb.AppendLine("station: " + StationID + "," + StationPublicKey);
			if ((ServedBy != null) && (ServedBy != ""))
				sb.AppendLine("servedby: " + ServedBy);
			sb.AppendLine("secondstolive: " + SecondsToLive);
			if ((DeviceNumber != null) && (DeviceNumber != ""))
				sb.AppendLine("device: " + DeviceNumber);
			return sb.ToString();
		}
		/// <summary>
		/// Parsing adds to the current state: relays are added to the existing list, and any fields
		/// set before a failing line stay set. Any exception makes it return false.
		/// </summary>
		public bool Parse(string downloadedRecord)   
		{
			try
			{
				// Escaped line breaks, written as backslash-r backslash-n, become real CR LF
				// before splitting. A record that was stored on one line can therefore be parsed
				// too.
				downloadedRecord = downloadedRecord.Replace("\\r\\n", C.CR_LF);
				string[] lines = downloadedRecord.Split(new string[] { C2.CR_LF }, StringSplitOptions.RemoveEmptyEntries);
				foreach(string line in lines)
				{
					if (!parseLine(line.Trim()))
					{
						OzLogger.Log(M.LogSource, LogLevel.Error,"Invalid line in DNS record: '" + CyneTraStrings.GetFrontWithDots(line,200) + "'");
						return false;
					}
				}
				// The name still has the init placeholder, so no "domain" line was found.
				if (Name.StartsWith(undefined_prefix))
				{
					OzLogger.Log(M.LogSource, LogLevel.Error, "Invalid DNS record. It does not contain a domain name.");
					return false;
				}
				if (!IsValidDomainName(Name))
				{
					OzLogger.Log(M.LogSource, LogLevel.Error, "Invalid DNS record. Invalid domain name.");
					return false;
				}
				return true;
			}
			catch
			{
			}
			return false;
		}
		/// <summary>
		/// Lines that start with "//" or ";" are comments and count as valid. An unknown field, or
		/// a failing field parser, returns false, and that stops Parse.
		/// </summary>
		private bool parseLine(string line)
		{
			try
			{
				if (line.StartsWith("//") || line.StartsWith(";"))
					return true;

				// Group 1 is the leading letters and hyphens. One separator character is then
				// skipped, then any spaces, and the rest is the value. For example, "Relay:
				// R1,host:7000,K" gives "relay" and "R1,host:7000,K".
				Match m = Regex.Match(line, @"^([a-zA-Z-]*).\s*(.*)");
				if (!m.Success)
				{
					return false;
				}
				string fieldName = m.Groups[1].Value;
				fieldName = fieldName.ToLower();
				string val = m.Groups[2].Value;

				switch(fieldName)
				{
					case DN_Domain:
						Name = val;
						break;
					case DN_DomainController:
						if (!parseDirectoryEntry(val)) return false;
						break;
					case DN_SecondsToLive:
						if (!parseSecondsToLive(val)) return false;
						break;
					case DN_Expires:
						Expires = DateTime.Parse(val);
						break;
					// Accepted so that records from createDNSRecord parse, but its value is thrown
					// away.
					case DN_Created:
						break;
					case DN_Supernode:
						if (!parseRelayEntry(val)) return false;
						break;
					case DN_Relay:
						if (!parseRelayEntry(val)) return false;
						break;
					case DN_Station:
						if (!parseStationEntry(val)) return false;
						break;
					case DN_Device:
						DeviceNumber = val;
						break;
					case DN_Servedby:
						ServedBy = val;
						break;
					case DN_Status:
						Status = val;
						break;
					default:
						return false;
				}
				return true;
			}
			catch
			{
			}
			return false;
		}
		/// <summary>
		/// A value that is not a number fails the line. A numeric value is still clamped by the
		/// SecondsToLive setter.
		/// </summary>
		private bool parseSecondsToLive(string val)
		{
			try
			{
				SecondsToLive = int.Parse(val);
				return true;
			}
			catch
			{
			}
			return false;
		}
		/// <summary>
		/// Needs at least "id,key". Any parts after the second are ignored, and both values are
		/// trimmed.
		/// </summary>
		private bool parseDirectoryEntry(string val)
		{
			if (!val.Contains(",")) 
			{
				OzLogger.Log(M.LogSource, LogLevel.Error,"Invalid DNS record. The directory server entry does not contain a public key.");
				return false;
			}
			string[] parts = val.Split(C2.ComaChar);
			string stationID = parts[0];
			string key = parts[1];
			DomainControllerStationID = CyneTraStrings.Trim(stationID);
			DomainControllerPublicKey = CyneTraStrings.Trim(key);
			return true;
		}
		private bool parseStationEntry(string val)
		{
			if (!val.Contains(",")) 
			{
				OzLogger.Log(M.LogSource, LogLevel.Error,"Invalid DNS record. The station entry does not contain a public key.");
				return false;
			}
			string[] parts = val.Split(C2.ComaChar);
			string stationID = parts[0];
			string key = parts[1];
			StationID = CyneTraStrings.Trim(stationID);
			StationPublicKey = CyneTraStrings.Trim(key);
			return true;
		}
   }

   /// <summary>
   /// One relay of a record: its station, endpoint, key and priority. A lower RelayPriority is
   /// preferred when the best relay is chosen.
   /// </summary>
   [DataContract(Name = "OzChatDNSRecordRelay", Namespace = "Ozeki")]
	public class OzChatDNSRecordRelay
	{
		[DataMember]
		[OzA_Form("RelayStationID", TabPage="General",GroupBox="Relay",Label="Relay Station ID",LabelPosition=OzA.LabelPosition.Before, Type=typeof(OzGPC_TextBox), GroupBoxHidden = true, Description="This relays provides connection setup services for the P2P nodes in your network.")]
		public string RelayStationID
		{
			get;set;
		}
		
		[DataMember]
		[OzA_Form("RelayPublicKey",TabPage="General",GroupBox="Relay",Label="Relay public key",LabelPosition=OzA.LabelPosition.Before,  Type=typeof(OzGPC_TextArea),CSSStyle="width:350px; heigh:60px;")]
		public string RelayPublicKey
		{
			get;set;
		}

		[DataMember]
		[OzA_Form("RelayEndpoint",TabPage="General",GroupBox="Relay",Label="Realy Network Endpoint",LabelPosition=OzA.LabelPosition.Before, Type=typeof(OzGPC_TextBox), Popup="This is the network endpoint for the the relay.")]
		public string RelayEndpoint
		{
			get;set;
		}

		[DataMember]
		[OzA_Form("Priority", TabPage="General",GroupBox="Relay",Label="Relay Priority",LabelPosition=OzA.LabelPosition.Before, Type=typeof(OzGPC_NumberPickerInt), GroupBoxHidden = true, Description="This relays Has the following priority.")]
		public int RelayPriority
		{
			get;set;
		}

		[OzA_List("Relay")]
		public string RelayInList
		{
			get
			{
				// Used in lists. A relay with no endpoint is shown as "Unknown".
				if (!string.IsNullOrEmpty(RelayEndpoint)) 
						return RelayEndpoint;
				return "Unknown";
			}
		}

		public override string ToString()
		{
			return RelayEndpoint;
		}
	}
}
