using System;
using System.Linq;
using System.Runtime.Serialization;
using Ozeki.VoIP;
using Ozeki;

namespace Ozeki.PBX
{
    /// <summary>
    /// Represents one call log message.
    /// </summary>
    // primitives' names can not be changed!
    [DataContract(Name = "OzCallHistoryLogEntry", Namespace = "Ozeki.PBX")]
    public class OzCallHistoryLogEntry : OzManagedItem
    {
        /// <summary>
        /// The ID of the call in which the log message was received.
        /// </summary>
        [DataMember]
        public string CallId { get; private set; }

        /// <summary>
        /// Contains the time when this log record had been created.
        /// </summary>
        [DataMember]
        public DateTime LogDate { get; private set; }

        /// <summary>
        /// Contains the call status at the time of log creation.
        /// </summary>
        [DataMember]
        public SessionState SessionState { get; set; }

        /// <summary>
        /// Contains the actuall log message.
        /// </summary>
        [DataMember]
        public string Log { get; private set; }

        /// <summary>
        /// Gets whether the call was routed, or not at the time of log creation.
        /// </summary>
        [DataMember]
        public bool Routed { get; private set; }

        /// <summary>
        /// Initializes a new instance of the OzCallHistoryLogEntry class that can be used to create a log history message that is not related to a VoIP session.
        /// </summary>
        /// <param name="callId">Identifier of the call.</param>
        /// <param name="log">The log message.</param>
        public OzCallHistoryLogEntry(string callId, string log)
            : this(log)
        {
            // Routed is set only here, for entries not tied to a session; entries created from a
            // session leave it false.
            CallId = callId;
            SessionState = SessionState.Initial;
            Routed = true;
        }

        /// <summary>
        /// Initializes a new instance of the OzCallHistoryLogEntry class.
        /// </summary>
        /// <param name="session">The session to be logged.</param>
        /// <param name="log">The log message.</param>
        public OzCallHistoryLogEntry(ISession session, string log)
            : this(log)
        {
            CallId = session.SessionID;
            SessionState = session.SessionState;
        }

        /// <summary>
        /// Initializes a new instance of the OzCallHistoryLogEntry class from serialization.
        /// </summary>
        public OzCallHistoryLogEntry() { }

        /// <summary>
        /// Creates a log entry.
        /// </summary>
        /// <param name="log">The log message.</param>
        private OzCallHistoryLogEntry(string log)
        {
            // LogDate records when the entry was created, not when the call started.
            Log = log;
            LogDate = OzDateTime.Now;
        }
    }
}
