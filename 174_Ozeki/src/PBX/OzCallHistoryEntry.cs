/*
 * Stores one call record for the call history: session ids, source and destination, dialed
 * numbers, caller id, direction, duration, state and start time, plus a list of log messages.
 * Entries are filled either from explicit values or from a live session, and the data contract
 * keeps serialized member names fixed. Several read-only properties combine stored fields for the
 * history list display.
 */
using System;
using System.Runtime.Serialization;
using Ozeki;
using Ozeki.VoIP;

namespace Ozeki.PBX
{
    /// <summary>
    /// Describes one call. The inherited methods can be used to save and load call history entries.
    /// </summary>
    // primitives' names can not be changed!
    [OzA_NiceTypeName("Call history", Plural = "Call history")]
    [DataContract(Name = "OzCallHistoryEntry", Namespace = "Ozeki.PBX")]
    public class OzCallHistoryEntry : OzManagedItem
    {
        /// <summary>
        /// Every constructor chains to the parameterless one, so this list is never null after
        /// construction.
        /// </summary>
        [DataMember]
        public OzCallHistoryLogEntries LogEntries { get; set; }

        [DataMember]
        public OzCallDirection CallDirection { get; private set; }

        [DataMember]
        public CallType CallType { get; private set; }

        [DataMember]
        public string MasterSessionId { get; private set; }

        [DataMember]
        public string ParentSessionId { get; private set; }

        [DataMember]
        public string SessionId { get; private set; }

        [DataMember]
        public string TransferredSessionId { get; private set; }

        [DataMember]
        public string TransferredSessionId2 { get; private set; }

        /// <summary>
        /// Marked for descending order in the list, so newer calls should appear first.
        /// </summary>
        [DataMember]
        [OzA_Order(Direction = OzOrderDirection.Descending)]
        [OzA_List("DateTime", Label = "Start time", Order = 0)]
        public DateTime DateTime { get; set; }

        /// <summary>
        /// For example, source "100" with type "SIP" shows as "100 (SIP)"; an empty or null type
        /// shows "100" alone.
        /// </summary>
        [OzA_List("Source", Label = "Source", Order = 1)]
        public string SourceAndType
        {
            get
            {
                string sourceType = SourceType;
                return Source + (String.IsNullOrEmpty(sourceType) ? String.Empty : " (" + sourceType + ")");
            }
        }

        [DataMember]
        public string Source { get; private set; }

        [DataMember]
        public string SourceType { get; private set; }

        [DataMember]
        [OzA_List("CallerId", Label = "Caller ID", Order = 2)]
        public string CallerId { get; private set; }

        [DataMember]
        [OzA_List("DialedNumber", Label = "Dialed", Order = 3)]
        public string DialedNumber { get; private set; }

        /// <summary>
        /// Taken from the callee's dial info, while DialedNumber comes from the caller's, so the
        /// two show the number before and after any change on the way.
        /// </summary>
        [DataMember]
        public string ModifiedDialedNumber { get; private set; }

        [OzA_List("Destination", Label = "Destination", Order = 4)]
        public string DestinationAndType
        {
            get
            {
                string destinationType = DestinationType;
                return Destination + (String.IsNullOrEmpty(destinationType) ? String.Empty : " (" + destinationType + ")");
            }
        }

        [DataMember]
        public string Destination { get; private set; }

        [DataMember]
        public string DestinationType { get; private set; }

        [DataMember]
        [OzA_List("TalkDuration", Label = "Duration", Type = typeof(OzGPC_DateTimeLabel), Order = 5)]
        public TimeSpan TalkDuration { get; set; }

        [DataMember]
        [OzA_List("SessionState", Label = "Call state", Order = 6)]
        public SessionState SessionState { get; set; }

        [DataMember]
        [OzA_List("RecordingPath", Label = "Recording", Order = 7)]
        public string RecordingPath { get; set; }

        /// <summary>
        /// Returns the master session id, which the details button uses to find the call.
        /// </summary>
        [OzA_List("Details", Type = typeof(OzGPC_ActiveCallButton), Order = 10)]
        public string DetailsButton
        {
            get   
            {
                return MasterSessionId;   
            }
        }

        /// <summary>
        /// True only when both ids are set and equal; an entry with either id missing is never a
        /// master.
        /// </summary>
        public bool IsMasterSession()
        {
            if (string.IsNullOrEmpty(SessionId) || string.IsNullOrEmpty(MasterSessionId))
                return false;

            return MasterSessionId == SessionId;
        }

        /// <summary>
        /// Used for entries with no live session; session ids, types and direction stay unset.
        /// </summary>
        public OzCallHistoryEntry(string source, string callerId, string dialedNumber, string destination, SessionState sessionState, DateTime fromDate)
            : this()
        {
            Source = source;
            DialedNumber = dialedNumber;
            CallerId = callerId;
            Destination = destination;
            SessionState = sessionState;
            DateTime = fromDate;
        }

        public OzCallHistoryEntry(ISession session)
            : this()
        {
            initFromSession(session);
        }

        public OzCallHistoryEntry()
        {
            LogEntries = new OzCallHistoryLogEntries();
        }

        /// <summary>
        /// Copies a snapshot of the session's current values; later changes to the session are not
        /// reflected. CallerInfo, CalleeInfo and their Owner and DialInfo must be non-null.
        /// </summary>
        private void initFromSession(ISession session)
        {
            MasterSessionId = session.MasterSessionID;
            ParentSessionId = session.ParentSessionID;
            SessionId = session.SessionID;
            TransferredSessionId = session.TransferredSessionID;
            TransferredSessionId2 = session.TransferredSessionID2;
            Source = session.CallerInfo.Owner.ExtensionID;
            SourceType = session.CallerInfo.Owner.Type;
            DialedNumber = session.CallerInfo.DialInfo.Dialed;
            ModifiedDialedNumber = session.CalleeInfo.DialInfo.Dialed;
            CallerId = session.CallerInfo.DialInfo.CallerID;
            Destination = session.CalleeInfo.Owner.ExtensionID;
            DestinationType = session.CalleeInfo.Owner.Type;
            // Direction comes from whether each side's owner is an outside line extension.
            CallDirection = OzSessionEx.GetDirection(session);
            TalkDuration = session.TalkDuration;
            SessionState = session.SessionState;
            DateTime = session.StartTime;
        }
    }
}
