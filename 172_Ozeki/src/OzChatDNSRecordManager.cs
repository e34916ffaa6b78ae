/*
 * Keeps one lazily created store of chat DNS records, plus a cache entry type pairing a download
 * result with its record and creation time. The manager registers itself as the default item
 * manager for the record type and sets up persistence under "P2P". Lookups by domain hand back the
 * result of M.Fork on the stored record, not the stored record itself.
 */
using System;

namespace Ozeki
{
    internal class OzChatDNSDownloadCacheEntry
    {
        public DateTime Updated;
        public OzChatDNSClient.OzDownloadResult DownloadResult;
        public OzChatDNSRecord Record;
        public OzChatDNSDownloadCacheEntry(OzChatDNSClient.OzDownloadResult downloadResult, OzChatDNSRecord record)
        {
            // Local time at construction, so the entry's age can be judged from this value.
            Updated = DateTime.Now;
            this.DownloadResult = downloadResult;
            this.Record = record;
        }
    }

    [OzA_NiceTypeName("Chat DNS records")]
    [OzA_Icon("User_top_menu.svg")]
    public class OzChatDNSRecordManager : OzItemManager<OzChatDNSRecord>
    {
        private static object _sync = new object();

        private static OzChatDNSRecordManager _instance;
        public static OzChatDNSRecordManager Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }

                // The check is repeated inside the lock so that two threads that both saw null
                // before locking create only one instance.
                lock (_sync)
                {
                    if (_instance != null)
                    {
                        return _instance;
                    }

                    _instance = new OzChatDNSRecordManager();
                    return _instance;
                }
            }
        }

        private OzChatDNSRecordManager() : base()
        {
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzChatDNSRecord), this, true);
            MakePersistent("P2P", "P2P_DNS_CachedRecords", "dnsrec");
        }

        public OzChatDNSRecord GetDNSRecord(string domain)
        {
            lock (this)
            {
                // A domain with no stored record returns null, and Fork is never reached.
                var record = this[domain];
                if (record == null)
                {
                    return null;
                }

                return record.M.Fork<OzChatDNSRecord>();
            }
        }
    }
}
