/*
 * Copies one call-history log entry into a data contract form for JSON. The session state is
 * carried as its ToString text.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki.PBX.Json
{
    /// <summary>
    /// JSON form of one log line of a call-history entry.
    /// </summary>
    [DataContract (Name="OzJson_CallHistoryLogEntry", Namespace="Ozeki.PBX.Json")]
    public class OzJson_CallHistoryLogEntry
    {
        /// <summary>
        /// Each property is read from logEntry, so it must not be null.
        /// </summary>
        public OzJson_CallHistoryLogEntry(OzCallHistoryLogEntry logEntry)
        {
            CallId = logEntry.CallId;
            LogDate = logEntry.LogDate;
            // Stored as text, so the JSON carries the state's string form rather than the state
            // value itself.
            SessionState = logEntry.SessionState.ToString();
            Log = logEntry.Log;
            Routed = logEntry.Routed;
        }

        [DataMember]
        public string CallId { get; private set; }

        [DataMember]
        public DateTime LogDate { get; private set; }

        [DataMember]
        public string SessionState { get; private set; }

        [DataMember]
        public string Log { get; private set; }

        [DataMember]
        public bool Routed { get; private set; }
    }
}
