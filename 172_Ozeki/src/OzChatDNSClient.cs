/*
 * Resolves chat domain names to DNS records and publishes records to DNS servers. A lookup first
 * builds a record locally for an IP literal. Otherwise it tries the local record store, then
 * queries each configured server plus one derived from the domain, over HTTP through a five-minute
 * per-URL download cache. A record with ServedBy is completed by fetching the referenced record
 * and merging the two. Uploads and updates are posted as form data to every server's update URL.
 * One lazily created instance owns the download cache and its own log source.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Ozeki
{
    public class OzChatDNSClient : OzManagedItemWithName
    {
        #region Fields
        /// <summary>
        /// Guards only the creation of the singleton in CreateInstance.
        /// </summary>
        static object _sync = new object();
        /// <summary>
        /// Keyed by the full query URL, so the same domain asked of different servers is cached
        /// separately; each entry holds the result and the record, which is null unless the result
        /// was found.
        /// </summary>
        ConcurrentDictionary<string, OzChatDNSDownloadCacheEntry> _downloadCache;
        #endregion

        #region Download
        /// <summary>
        /// Offline covers servers already marked offline, failed HTTP requests and unparseable
        /// responses; it is never served from the download cache.
        /// </summary>
        public enum OzDownloadResult : byte
        {
            notfound = 0,
            found = 1,
            offline = 2
        }
        /// <summary>
        /// Null or empty names are rejected and logged with the current stack trace, which shows
        /// which caller asked.
        /// </summary>
        bool IsValidDomainName(string domainname)
        {
            if (string.IsNullOrEmpty(domainname))
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Query of empty domain name. " + Environment.StackTrace.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true only when useDNScache is set and the resolved record is unexpired, but
        /// still hands out an expired record, or one found while the cache is bypassed, through
        /// dnsRecord so the caller can fall back to it. A record whose ServedBy target is missing
        /// from the store yields null, so it is not used even as a fallback.
        /// </summary>
        bool IsCachedRecordAvailable(string domainname, bool useDNScache, out OzChatDNSRecord dnsRecord)
        {
            OzChatDNSRecord cachedRecord = OzChatDNSRecordManager.Instance[domainname];

            if (cachedRecord == null)
            {
                dnsRecord = null;//NOT FOUND IN CACHE
                return false;
            }

            if (!string.IsNullOrEmpty(cachedRecord.ServedBy))
            {
                OzChatDNSRecord serverDomainCachedRecord = OzChatDNSRecordManager.Instance[cachedRecord.ServedBy];

                if (serverDomainCachedRecord == null)
                {
                    dnsRecord = null;
                    return false;
                }

                // The merged result is built fresh on each call and is not written back to the
                // store.
                cachedRecord = mergeDnsRecords(cachedRecord, serverDomainCachedRecord);
            }

            dnsRecord = cachedRecord;

            if (useDNScache && !cachedRecord.Expired)
            {
                return true;
            }

            return false;
        }

        List<OzChatDNSServer> createServerListForQuery(string domainname)
        {
            // Configured servers come first, so a domain-specific server, if any, is tried only
            // after all of them.
            List<OzChatDNSServer> ret = OzChatDNSServerManager.Instance.Select().Query();

            AddDomainSpecificServer(ret, domainname);

            return ret;
        }

        private OzDownloadResult downloadRecordFromServer(OzChatDNSServer dnsServer, string domainname, out OzChatDNSRecord dnsRecord)
        {
            // A found record is added to the record manager so later cached lookups see it;
            // notfound and offline results leave the store unchanged.
            OzDownloadResult result = download(dnsServer, domainname, out dnsRecord);

            if (result == OzDownloadResult.found)
                OzChatDNSRecordManager.Instance.AddOrUpdate(dnsRecord);

            return result;
        }
        /// <summary>
        /// Creates a well formatted DNS query URL for the given server and domain.
        /// </summary>
        public static string CreateDNSQueryURL(string servername, string domain)
        {
            string urlExtraSeparator = "?";

            if (servername.Contains("?"))
                urlExtraSeparator = "&";

            return servername + urlExtraSeparator  + "d=" + CyneTraStrings.UrlEncode(domain) + "&v=" + OzFeatureMyComputer.MasterVersion.ToString(3);
        }


        OzDownloadResult download(OzChatDNSServer server, string domain, out OzChatDNSRecord record)
        {
            string httpURL = CreateDNSQueryURL(server.Name, domain);
           

            OzChatDNSDownloadCacheEntry cachedRecord;
            // A cached answer younger than five minutes is reused, notfound included; an offline
            // answer always leads to a new download attempt, so the server is asked again.
            if (_downloadCache.TryGetValue(httpURL, out cachedRecord))
            {
                if (cachedRecord.DownloadResult != OzDownloadResult.offline && OzDateTime.Now - cachedRecord.Updated < TimeSpan.FromMinutes(5))
                {
                    record = cachedRecord.Record;
                    return cachedRecord.DownloadResult;
                }
            }

            OzDownloadResult ret = downloadNow(httpURL, server, domain, out record);

            OzChatDNSDownloadCacheEntry newCachedRecord = new OzChatDNSDownloadCacheEntry(ret, record);

            // Every fresh result, offline included, replaces the entry for this URL and restarts
            // its five-minute window.
            _downloadCache.AddOrUpdate(httpURL, newCachedRecord, delegate (string key, OzChatDNSDownloadCacheEntry oldvalue)
            {
                return newCachedRecord;
            });

            return ret;
        }

        /// <summary>
        /// Removes the entries whose record belongs to the domain. Keys are copied first so entries
        /// can be removed while iterating; notfound and offline entries carry no record and are
        /// kept.
        /// </summary>
        public void RemoveDomainFromDownloadCache(string domain)
        {
            foreach (string key in _downloadCache.Keys.ToList())
            {
                if (_downloadCache.TryGetValue(key, out OzChatDNSDownloadCacheEntry item))
                {
                    if (item.Record == null)
                        continue;

                    if (item.Record.Domain != domain) 
                        continue;

                    _downloadCache.TryRemove(key, out OzChatDNSDownloadCacheEntry ignore);                    
                }
            }
        }

        /// <summary>
        /// The order matters: a server marked offline is skipped without a request, a failed HTTP
        /// GET marks it offline, the raw not-found text is checked before parsing, and a response
        /// that fails to parse counts as offline rather than notfound.
        /// </summary>
        OzDownloadResult downloadNow(string httpURL, OzChatDNSServer server, string domain, out OzChatDNSRecord record)
        {
            record = null;
            
            if (server.isOffline())
                return OzDownloadResult.offline;

            if (string.IsNullOrEmpty(domain))
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Are you sure you are looking for the DNS record for an empty domain?'");
                return OzDownloadResult.notfound;
            }

            OzLogger.Log(M.LogSource, LogLevel.Debug, "DNS query: '" + httpURL + "'.");
            string text;
            if (!OzHttpClient.HttpGET(httpURL, out text))
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "DNS result: DNS server offline. Query: '" + httpURL + "'.");
                server.registerOfflineState();

                return OzDownloadResult.offline;
            }

            if (text.Contains("status: not found"))
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "DNS result: Domain not found. Query: '" + httpURL + "'.");
                return OzDownloadResult.notfound;
            }
            
            OzChatDNSRecord dnsRecord = new OzChatDNSRecord();
            dnsRecord.DNSRecordDownloadedFrom = httpURL;
            dnsRecord.M.LogSource = this.M.LogSource;

            if (!dnsRecord.Parse(text))
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "   ", "DNS result: Invalid DNS record. Query: '" + httpURL + "'. Received:\r\n'" + CyneTraStrings.GetFrontWithDots(text, 300) + "'",true/*Multiline*/,false);
                return OzDownloadResult.offline;//DNS server provided an invalid response    
            }

            // A parsed record can also report not found through its Status field.
            if (dnsRecord.Status == "not found")
                return OzDownloadResult.notfound;

            record = dnsRecord;
            record.Downloaded = OzDateTime.Now;


            OzLogger.Log(M.LogSource, LogLevel.Debug, "   ", "DNS result: OK. Domain: '" + domain + "'.\r\n" + dnsRecord, true/*Multiline*/,false);
            // The store is updated and OnDNSRecordDownloaded raised before the caller receives the
            // found result.
            OzChatDNSRecordManager.Instance.UpdateItem(record);

            CallOnDNSRecordDownloaded(record);

            return OzDownloadResult.found; 
        }
        #endregion

        #region Lookup
        /// <summary>
        /// Query the DNS for the domain record. Normally it points to the Relay for this station that works as Domain Controller for messages. 
        /// It also can point to the remote Relay Controller.
        /// If the record is served by another domain, the referenced record is looked up too and the results are merged.
        /// </summary>
        public OzChatDNSRecord LookupDNSRecord(string domainname, bool useDNScache)
        {
            //First trying to lookup with the IP address, since domain name lookup cannot be done with IP address as a parameter
            if (LookupDNSRecordUsingIP(domainname, useDNScache, out OzChatDNSRecord dnsRecord))
                return dnsRecord;

            // A name that is not an IP literal, or an IP whose locally built record fails to
            // parse, falls through to the HTTP path; null means neither path produced a record.
            if (LookupDNSRecordUsingHttp(domainname, useDNScache, out dnsRecord))
                return dnsRecord;

            return null;
        }

        /// <summary>
        /// Lookup the dns record using the IP address given as the domain name
        /// </summary>
        bool LookupDNSRecordUsingIP(string domainname, bool useDNScache, out OzChatDNSRecord dnsRecord)
        {
            // IsValidIP is checked on the untrimmed name; the trimmed form is then the key into
            // the record store.
            if (!CyneTraStrings.IsValidIP(domainname))
            {
                dnsRecord = null;
                return false;
            }

            domainname = domainname.Trim();
            dnsRecord = OzChatDNSRecordManager.Instance[domainname];

            // A stored record for this IP is returned as is, whatever its expiry.
            if (dnsRecord != null)
                return true;

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("domain: " + domainname);
            sb.AppendLine("expires: " + DateTime.Now.AddDays(7).ToString("yyyy. MM. dd. HH:mm:ss"));
            sb.AppendLine("relay: accept_" + domainname + ",tcp://" + domainname + ":9542,null");

            dnsRecord = new OzChatDNSRecord();
            dnsRecord.DNSRecordDownloadedFrom = "DirectIP";
            dnsRecord.M.LogSource = this.M.LogSource;
            dnsRecord.ServedBy = "IP";

            if (!dnsRecord.Parse(sb.ToString()))
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "DNS result: Invalid DNS record.");
                return false;
            }

            // Storing the record lets the next lookup of this IP return it from the store check
            // above.
            OzChatDNSRecordManager.Instance.AddOrUpdate(dnsRecord);

            return true;
        }

        bool LookupDNSRecordUsingHttp(string domainname, bool useDNScache, out OzChatDNSRecord dnsRecord)
        {
            domainname = domainname.Trim();
            dnsRecord = null;

            // Validate the domain
            if (!IsValidDomainName(domainname))
                return false;

            // First look in the local DNS record cache.
            if (IsCachedRecordAvailable(domainname, useDNScache, out dnsRecord))
                return true;

            // Keep the item we found for later, after we try other ovenues to find the record.
            OzChatDNSRecord cachedRecord = dnsRecord;

            // Now try to look it up on the network.
            if (lookupInServers(domainname, out dnsRecord, out OzDownloadResult queryResult))
                return true;

            // cachedRecord is also set when useDNScache was false, so a forced refresh that
            // reaches no server still falls back to the stored record.
            if (cachedRecord != null)
            {
                // If we found a cached record in the local cache.
                // Return it even if it has expired. Better to have something
                // than nothing. Only do this as a last resort.
                dnsRecord = cachedRecord;
                return true;
            }
            else
            {
                dnsRecord = null;
                return false;
            }
        }

        bool lookupInServers(string domainname, out OzChatDNSRecord dnsRecord, out OzDownloadResult queryResult)
        {
            queryResult = OzDownloadResult.offline;
            dnsRecord = null;

            List<OzChatDNSServer> dnsServers = createServerListForQuery(domainname);

            string dnsResultFrom = null;

            // Servers are tried in list order and the first one that yields a complete record ends
            // the loop; queryResult starts as offline and is updated by each later server's
            // outcome.
            foreach (var item in dnsServers)
            {
                if (lookupInServer(item, domainname, out dnsRecord, ref dnsResultFrom, ref queryResult))
                    return true;
            }

            return false;
        }

        bool lookupInServer(OzChatDNSServer dnsServer, string domainname, out OzChatDNSRecord dnsRecord, ref string dnsResultFrom, ref OzDownloadResult queryResult)
        {
            OzDownloadResult downloadres = downloadRecordFromServer(dnsServer, domainname, out dnsRecord);
            if (downloadres == OzDownloadResult.found) //if not found continue with next server
            {
                dnsResultFrom = dnsServer.QueryURL;
                if (string.IsNullOrEmpty(dnsRecord.ServedBy)) //finished
                {
                    queryResult = downloadres;
                    return true;
                }

                OzChatDNSRecord dnsRecordReferenced;
                // The referenced domain is fetched from the same server only; if that fails, this
                // server counts as a miss and queryResult carries the referenced lookup's result.
                // Example: a.example served by b.example is merged only when both download as
                // found.
                queryResult = downloadRecordFromServer(dnsServer, dnsRecord.ServedBy, out dnsRecordReferenced);

                if (queryResult == OzDownloadResult.found)
                {
                    dnsRecord = mergeDnsRecords(dnsRecord, dnsRecordReferenced);

                    return true;
                }
            }

            // A notfound is recorded, so a later offline server does not mask it; an offline reply
            // leaves queryResult as it was.
            if (downloadres == OzDownloadResult.notfound)
            {
                dnsResultFrom = dnsServer.QueryURL;
                queryResult = OzDownloadResult.notfound;
            }
            return false;
        }

        /// <summary>
        /// DNS records are refered to each other. Some DNS records define relays only, which by itself is useless. 
        /// These refer to a domain controller which is used for message passing. 
        /// </summary>
        OzChatDNSRecord mergeDnsRecords(OzChatDNSRecord dnsRecord, OzChatDNSRecord dnsRecordReferenced)
        {
            // With either input null the second argument is returned after logging, so a missing
            // first record yields the referenced one and a missing second yields null.
            if (dnsRecord == null)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Cannot merge DNS records. The first record was null.");
                return dnsRecordReferenced;
            }

            if (dnsRecordReferenced == null)
            {
                OzLogger.Log(M.LogSource, LogLevel.Error, "Cannot merge DNS records. The second record was null.");
                return dnsRecordReferenced;
            }

            // Initialize the returned record with information needed
            OzChatDNSRecord resultRecord = new OzChatDNSRecord
            {
                Name = dnsRecord.Domain,
                StationID = dnsRecord.StationID,
                StationPublicKey = dnsRecord.StationPublicKey,
                DeviceNumber = dnsRecord.DeviceNumber
            };

            // Always use the relays from the referenced record
            resultRecord.replaceRelays(dnsRecordReferenced.RelaysCopy);

            // Domain controller is the referenced record
            resultRecord.DomainControllerStationID = dnsRecordReferenced.DomainControllerStationID;
            resultRecord.DomainControllerPublicKey = dnsRecordReferenced.DomainControllerPublicKey;

            // Metadata
            resultRecord.Expires = dnsRecordReferenced.Expires;
            resultRecord.Created = dnsRecordReferenced.Created;
            resultRecord.Downloaded = dnsRecordReferenced.Downloaded;

            resultRecord.ResultBy = dnsRecord.ServedBy;
            resultRecord.Status = dnsRecordReferenced.Status;            

            // All done
            return resultRecord;
        }

        /// <summary>
        /// Loops through all DNS records that have at least one relay and replaces it with new information.
        /// </summary>
        /// <param name="currentRelayStationID"></param>
        /// <param name="newRelayStationID"></param>
        /// <param name="newNetworkEndpoint"></param>
        /// <param name="newPublicKey"></param>
        public void UpdateRelayDetails_OnRedirectOrConnect(string currentRelayStationID, string newRelayStationID, string newNetworkEndpoint, string newPublicKey)
        {
            // Only records naming the current relay are touched, and only those where replaceRelay
            // reports a change are written back to the store.
            List<OzChatDNSRecord> dnsRecords = OzChatDNSRecordManager.Instance.Select()
                .Where(x => x.hasRelay(currentRelayStationID))
                .Query();

            foreach (var item in dnsRecords)
            {
                OzChatDNSRecordRelay newRelay = new OzChatDNSRecordRelay();
                newRelay.RelayStationID = newRelayStationID;
                newRelay.RelayEndpoint = newNetworkEndpoint;
                newRelay.RelayPublicKey = newPublicKey;

                if (item.replaceRelay(currentRelayStationID, newRelay))
                {
                    OzChatDNSRecordManager.Instance.UpdateItem(item);
                }
            }
        }

        #endregion

        #region Events

        public event EventHandler<OzEventArgs<OzChatDNSRecord>> OnDNSRecordDownloaded;

        void CallOnDNSRecordDownloaded(OzChatDNSRecord rec)
        {
            OzEventArgs<OzChatDNSRecord> sd = new OzEventArgs<OzChatDNSRecord>(rec);

            OnDNSRecordDownloaded.Raise(this, sd);
        }
        #endregion

        #region public methods

        public void FixPublicKey(string stationID, string publicKey)
        {
            // Hands the station ID and key to FixPublicKey on every record in the store, not only
            // those with relays.
            List<OzChatDNSRecord> records = OzChatDNSRecordManager.Instance.Select().Query();

            foreach (var item in records)
            {
                item.FixPublicKey(stationID, publicKey);
            }
        }

        public void ClearDNSCache()
        {
            OzChatDNSRecordManager.Instance.Clear();
        }

        public void ClearDNSDownloadCache()
        {
            _downloadCache.Clear();
        }

        public void ClearDNSRecord(string domainname)
        {
            OzChatDNSRecordManager.Instance.Remove(domainname, true);
            // The whole download cache is cleared, not just this domain's entries, so the next
            // lookup of any domain goes to the servers again.
            ClearDNSDownloadCache();
        }

        /// <summary>
        /// Appends each derived server unless its QueryURL already occurs in the list; the first
        /// null or duplicate ends the method, so entries after it are not considered.
        /// </summary>
        public void AddDomainSpecificServer(List<OzChatDNSServer> dnsServers, string domain)
        {
            List<OzChatDNSServer> domainSpecificService = createDomainSpecificDNSServer(domain);

            if (domainSpecificService == null)
                return;
            
            foreach (var item in domainSpecificService)
            {
                if (item == null)
                    return;
                
                foreach (var server in dnsServers)
                {
                    if (item.QueryURL == server.QueryURL)
                        return;
                }

                dnsServers.Add(item);
            }
        }

        List<OzChatDNSServer> createDomainSpecificDNSServer(string domain)
        {
            List<OzChatDNSServer> dnsQueryServer = new List<OzChatDNSServer>();
            string dnsAddress = null;
            // The server host is a fixed prefix plus the last two labels of the domain: both
            // example.com and a.b.example.com map to the prefixed example.com, while a
            // single-label name gives null. The host must resolve through the system DNS before a
            // server with /dnsquery and /dnsupdate URLs is built.
            string[] domainRanks = domain.Split('.');

            if (domainRanks.Length == 2)
            {
                dnsAddress = "ozekidns." + domain;
            }
            else if (domainRanks.Length >= 3)
            {
                dnsAddress = "ozekidns." + domainRanks[domainRanks.Length - 2] + "." + domainRanks[domainRanks.Length - 1];
            }

            if (dnsAddress == null)
                return null;

            if (!lookupInternetDNS(dnsAddress))
                return null;

            string dnsQueryAddress = "http://" + dnsAddress + "/dnsquery";
            string dnsUpdateAddress = "http://" + dnsAddress + "/dnsupdate";
            OzChatDNSServer dnsQueryServers = new OzChatDNSServer(dnsQueryAddress, dnsUpdateAddress);

            dnsQueryServer.Add(dnsQueryServers);

            return dnsQueryServer;
        }

        bool lookupInternetDNS(string domain)
        {
            try
            {              
                // One fixed host name is treated as unresolvable without asking the resolver.
                if (domain == "ozekidns.vendor.example")
                    return false;

                // Dns.GetHostEntry throws when the name cannot be resolved, and the catch turns
                // that into false.
                IPHostEntry hostEntry = Dns.GetHostEntry(domain);
                if (hostEntry == null)
                    return false;

                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool UploadDNSRecord(string domain, string registrationKey, List<string> entries)
        {
            StringBuilder ret = new StringBuilder();
            ret.Append("dom=");
            ret.Append(CyneTraStrings.UrlEncode(domain));
            ret.Append("&");
           
            // The record text is built from the entries, and the parsed record is stored locally
            // before any server is contacted, so the local store has it even if every post fails.
            string fullDomain = OzChatDNSRecord.createDNSRecord(domain, entries, out OzChatDNSRecord dnsRec);
            OzChatDNSRecordManager.Instance.AddOrUpdate(dnsRec);

            ret.Append("rec=");
            ret.Append(CyneTraStrings.UrlEncode(fullDomain));
            ret.Append("&");

            // The body reads dom=<encoded domain>&rec=<encoded record text>&domkey=<key>, with the
            // key appended as given.
            ret.Append("domkey=" + registrationKey);

            //Send Register to ozekiDNS
            OzLogger.Log(OzFeatureP2PS2S.Instance.M.LogSource, LogLevel.Debug, "DNS:", "Registering new DNS record for domain: " + domain, true, false);

            string postData = ret.ToString();

            // True when at least one server accepted the post; the combined per-server log is
            // written at Information level.
            bool result = PostToDNS(postData, out string log);


            OzLogger.Log(OzFeatureP2PS2S.Instance.M.LogSource, LogLevel.Information, "DNS:",log, true, false);

            return result;
        }

        public bool UpdateDNSRecord(string domain, string field, string value, string registrationKey)
        {
            //Look up the DNS record
            OzChatDNSRecord dnsRecord = LookupDNSRecord(domain, true);
            if (dnsRecord == null)
                return false;

            // If the record already holds this value, nothing is posted and the update counts as
            // done.
            if (dnsRecord.GetValue(field) == value)
                return true;

            OzLogger.Log(M.LogSource, LogLevel.Debug, "Updating DNS record: " + domain + ", " + field + ", " + value);

            // SetValue changes the looked-up record object, and only this one field is sent, as a
            // single field: value line.
            dnsRecord.SetValue(field, value);

            //Create new DNS record
            List<string> recs = new List<string>();

            string rec = field + ": " + value;

            recs.Add(rec);

            return UpdateNewDNSRecord(domain, recs, registrationKey);

        }

        /// <summary>
        /// Unlike UploadDNSRecord, nothing is stored locally here and the per-server log is
        /// discarded.
        /// </summary>
        public bool UpdateNewDNSRecord(string domain, List<string> recs, string registrationKey)
        {

            string postdata = CreateDNSRecordUpdateURL(domain, recs, registrationKey);

            return PostToDNS(postdata, out string ignore);
        }

        public static string CreateDNSRecordUpdateURL(string domain, List<string> entries, string registrationKey)
        {
            StringBuilder ret = new StringBuilder();
            ret.Append("dom=");
            ret.Append(CyneTraStrings.UrlEncode(domain));
            ret.Append("&rec=");

            // Returns form data rather than a URL: each entry is ended with CRLF and the joined
            // text is encoded as the single rec value. Example: entries a: 1 and b: 2 become rec
            // holding a: 1, CRLF, b: 2, CRLF, encoded.
            StringBuilder sb = new StringBuilder();
            foreach (string item in entries)
            {
                sb.Append(item + "\r\n");
            }

            string entriesOut = sb.ToString();

            ret.Append(CyneTraStrings.UrlEncode(entriesOut));

            ret.Append("&domkey=" + registrationKey);

            return ret.ToString();
        }

        bool PostToDNS(string postData, out string log)
        {
            // The result becomes true once any server accepts, but the loop goes on, so every
            // configured server receives the post.
            bool result = false;

            StringBuilder logSb = new StringBuilder();

            // tell all DNS servers about the new domain
            foreach (OzChatDNSServer dnsServer in OzChatDNSServerManager.Instance.Select().Query())
            {
                if (PostToDnsServer(dnsServer, postData, logSb))
                    result = true;
            }

            log = logSb.ToString();

            return result;
        }

        bool PostToDnsServer(OzChatDNSServer dnsServ, string postData, StringBuilder logBuilder)
        {
            string address = dnsServ.UpdateURL;
            
            string logMessage = "Updating DNS server: " + address + ";";
            logBuilder.Append(logMessage);
            OzLogger.Log(M.LogSource, LogLevel.Debug, logMessage);

            // A server without an update URL fails after its attempt has been logged.
            if (address == null)
            {
                return false;
            }

            string postDataCallBack = postData.ToString();
            string serverResponse = string.Empty;

            if (!OzHttpClient.HttpDownload(address, HTTPRequestMethod.POST, out serverResponse, out string exceptionMessage, postDataCallBack))
            {
                logMessage = "Failed to communicate with DNS server at: " + address + ". Error details: " + exceptionMessage;
                logBuilder.Append(logMessage);
                OzLogger.Log(M.LogSource, LogLevel.Error, logMessage);
         
                return false;
            }

            logMessage = "DNS server update result: " + serverResponse;
            logBuilder.Append(logMessage);
            OzLogger.Log(M.LogSource, LogLevel.Debug, logMessage);

            // A transport success with an empty body still counts as failure, as does any body
            // containing ERROR; any other body is success.
            if (string.IsNullOrEmpty(serverResponse))
            {
                logMessage = "No response received from DNS server at" + address + ". Error details: " + exceptionMessage;
                logBuilder.Append(logMessage);
                OzLogger.Log(M.LogSource, LogLevel.Error, logMessage);
          
                return false;
            }

            if (serverResponse.Contains("ERROR"))
            {
                logMessage = "DNS operation failed. Server response: " + serverResponse;
                logBuilder.Append(logMessage);
                OzLogger.Log(M.LogSource, LogLevel.Error, logMessage);
                return false;
            }
            else
            {
                return true;
            }
        }
        #endregion

        #region Instance

        /// <summary>
        /// Instance of the service.
        /// </summary>
        public static OzChatDNSClient Instance
        {
            get
            {
                // The first read creates the instance; CreateInstance checks again under the lock,
                // so concurrent first calls build only one.
                if (_instance == null)
                {
                    CreateInstance();
                }

                return _instance;
            }
        }

        private static OzChatDNSClient _instance;

        /// <summary>
        /// Created the global instance of the service.
        /// </summary>
        public static void CreateInstance()
        {
            if (_instance != null)
                return;   //already created

            lock (_sync)
            {
                if (_instance != null)
                    return;   //already created                    

                _instance = new OzChatDNSClient();
            }
        }
      
        private OzChatDNSClient()
        {
            Name = "Chat DNS Client";
            // Needs the feature instance to exist; the log source taken from it is then replaced
            // by the client's own DNS source in setupLogging.
            M.LogSource = OzFeatureP2PS2S.Instance.M.LogSource;

            _downloadCache = new ConcurrentDictionary<string, OzChatDNSDownloadCacheEntry>();

            setupLogging();
        }

        void setupLogging()
        {
            M.LogSource = OzLogSource.Create("DNS");

            // The DNS client logs to its own file and is kept out of the system log.
            OzLogConsumerFile.CreateLogFile(M.LogSource, System.IO.Path.Combine("P2P", "DNSClient"));
            OzSystemLogger.ExcludeFromSyslog(M.LogSource);

            OzLogger.Log(M.LogSource, LogLevel.Information, "----------------- Boot ------------------");
        }

       

        #endregion
    }
}
