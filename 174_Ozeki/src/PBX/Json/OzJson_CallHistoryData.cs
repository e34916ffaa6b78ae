/*
 * Flattens one call history entry and its log entries into a serializable data contract, copying
 * the entry's source, destination, caller and session fields and wrapping each log entry as an
 * OzJson_CallHistoryLogEntry. Children starts empty, and callers can fill it to build a tree of
 * related calls, since only the property setter is private and not the list. The list type wraps a
 * sequence of these entries so it serializes as a named collection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki.PBX.Json
{
    [DataContract (Name="OzJson_CallHistoryData", Namespace="Ozeki.PBX.Json")]
	public class OzJson_CallHistoryData
	{
        public OzJson_CallHistoryData(OzCallHistoryEntry callHistoryEntry, IEnumerable<OzCallHistoryLogEntry> logEntry) 
		{
            Source = callHistoryEntry.Source;
            Destination = callHistoryEntry.Destination;
            CallerId = callHistoryEntry.CallerId;
            SourceType = callHistoryEntry.SourceType;
            DestinationType = callHistoryEntry.DestinationType;
            ParentSessionId = callHistoryEntry.ParentSessionId;
            SessionId = callHistoryEntry.SessionId;
            TransferredSessionId = callHistoryEntry.TransferredSessionId;
            TransferredSessionId2 = callHistoryEntry.TransferredSessionId2;
            // The log is turned into an array here, so the enumerable is walked once, at
            // construction; a null logEntry makes Select throw.
            Log = logEntry.Select(item => new OzJson_CallHistoryLogEntry(item)).ToArray();
            // Starts empty. The private setter stops the list from being replaced, but child nodes
            // can still be added to it.
            Children = new List<OzJson_CallHistoryData>();
		}

        [DataMember]
        public string Source { get; private set; }

        [DataMember]
        public string SourceType { get; private set; }
        
        [DataMember]
        public string Destination { get; private set; }
        
        [DataMember]
        public string DestinationType { get; private set; }

        [DataMember]
        public string CallerId { get; private set; }

        [DataMember]
        public string ParentSessionId { get; private set; }

        [DataMember]
        public string SessionId { get; private set; }

        [DataMember]
        public string TransferredSessionId { get; private set; }

        [DataMember]
        public string TransferredSessionId2 { get; private set; }

        [DataMember]
        public OzJson_CallHistoryLogEntry[] Log { get; private set; }

        [DataMember]
        public List<OzJson_CallHistoryData> Children { get; private set; } 
	}

    [CollectionDataContract (Name="OzJson_CallHistoryDataList", Namespace="Ozeki.PBX.Json")]
    public class OzJson_CallHistoryDataList : List<OzJson_CallHistoryData>
    {
        public OzJson_CallHistoryDataList() 
        { }

        /// <summary>
        /// Copies the items of the given list into this one through the List&lt;T&gt; constructor;
        /// a null list throws.
        /// </summary>
        public OzJson_CallHistoryDataList(List<OzJson_CallHistoryData> list) : base(list)
        { }
    }
}
