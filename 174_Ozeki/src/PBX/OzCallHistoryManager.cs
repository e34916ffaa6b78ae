/*
 * Keeps a persistent, capped history of calls with one record per session ID, updated as the call
 * changes. SaveEntry and SaveLogEntry both look a record up by session ID, change it and write it
 * back through UpdateItem while holding the shared _sync lock, so two updates to the same session
 * do not interleave. TrimEntries keeps only the newest EntryLimit records by DateTime and removes
 * the rest.
 */
using System;
using System.Linq;

namespace Ozeki.PBX
{
    public class OzCallHistoryManager : OzItemManager<OzCallHistoryEntry>
    {
        /// <summary>
        /// Maximum number of records TrimEntries keeps; every older record beyond this count is
        /// removed.
        /// </summary>
        private const int EntryLimit = 1000;

        #region Singleton

        private static OzCallHistoryManager _instance;
        private static readonly object _sync = new object();

        public static OzCallHistoryManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzCallHistoryManager();
                        }
                    }
                }

                return _instance;
            }
        }

        private OzCallHistoryManager() : base()
        {
            MakePersistent("AppData", "PBX", "CallHistory", "callEntry_");
        }

        #endregion

        public OzCallHistoryEntry GetCallHistoryEntryBySessionId(string sessionID)
        {
            // Returns the first record whose SessionId equals the given ID, so duplicate session
            // IDs resolve to whichever record the store yields first.
            return Select().Where(x => x.SessionId == sessionID).First();
        }

        public void SaveEntry(OzCallHistoryEntry entry)
        {
            // This is the same lock object that guards singleton creation. It serializes the
            // read-modify-write so that concurrent saves for one session cannot overwrite each
            // other's fields.
            lock (_sync)
            {
                var item = GetCallHistoryEntryBySessionId(entry.SessionId);
                if (item == null)
                {
                    this.Add(entry);
                }
                else
                {
                    // Only the state, talk duration and recording path are copied; every other
                    // field of the stored record, including its log entries, is kept.
                    item.SessionState = entry.SessionState;
                    item.TalkDuration = entry.TalkDuration;
                    item.RecordingPath = entry.RecordingPath;
                    UpdateItem(item);
                }
            }
        }

        public void SaveLogEntry(OzCallHistoryLogEntry logEntry)
        {
            lock (_sync)
            {
                // Log entries carry the session ID in CallId. A log entry for a session with no
                // stored record is dropped.
                var item = GetCallHistoryEntryBySessionId(logEntry.CallId);
                if (item == null)
                {
                    return;
                }

                if (item.LogEntries == null)
                {
                    item.LogEntries = new OzCallHistoryLogEntries();
                }

                item.LogEntries.Add(logEntry);
                UpdateItem(item);
            }
        }

        public void TrimEntries()
        {
            if (Count <= EntryLimit)
            {
                return;
            }

            // Records are sorted newest first and the first EntryLimit are skipped, so with 1250
            // records the 250 oldest by DateTime are selected for removal.
            var queryItems = Select()
                .Query()
                .OrderByDescending(x => x.DateTime)
                .Skip(EntryLimit);
            var items = queryItems.ToList();

            Remove(items, true);
        }
    }
}
