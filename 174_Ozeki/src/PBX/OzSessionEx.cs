using Ozeki;
using Ozeki.VoIP;

namespace Ozeki.PBX
{
    /// <summary>
    /// Provides helper methods for VoIP sessions.
    /// </summary>
    public static class OzSessionEx
    {
        /// <summary>
        /// Logs a message for the session and saves it to the call history.
        /// </summary>
        /// <param name="session">The actual session.</param>
        /// <param name="message">The message to log.</param>
        public static void Log(this ISession session, string message)
        {
            // Each call logs a line, saves the call entry again, and adds a log entry. The ID line
            // shows the full master, parent and child chain only for child legs.
            string id_info = GetSessionIdInfo(session);
            OzLogger.Log(OzFeaturePBX.Instance.LogSource, LogLevel.Info, string.Format("{0} {1}", id_info, message));
            // The entry is rebuilt from the session on every message, so the saved state and
            // duration follow each log line.
            OzCallHistoryManager.Instance.SaveEntry(new OzCallHistoryEntry(session));
            OzCallHistoryManager.Instance.SaveLogEntry(new OzCallHistoryLogEntry(session, message));
        }

        private static string GetSessionIdInfo(ISession session)
        {
            string session_id = string.Format("Call \"{0}\"", session.SessionID);
            if (session.MasterSessionID != session.SessionID)
                session_id = string.Format("Call master \"{0}\" parent \"{1}\" child \"{2}\"", session.MasterSessionID, session.ParentSessionID, session.SessionID);

            return session_id;
        }

        /// <summary>
        /// Gets if a call is incoming, outgoing or within the telephone system.
        /// </summary>
        /// <param name="session">The session describing the call.</param>
        /// <returns>One of the values of the <see cref="OzCallDirection"/> enumeration.</returns>
        public static OzCallDirection GetDirection(ISession session)
        {
            OzCallDirection direction;
            // Only outside-line extensions count as external. For example, external to internal is
            // Inbound, and external to external is External.
            bool callerIsExternal = session.CallerInfo.Owner is IOzOutsideLineExtension;
            bool calleeIsExternal = session.CalleeInfo.Owner is IOzOutsideLineExtension;

            if (callerIsExternal)
                if (calleeIsExternal)
                    direction = OzCallDirection.External;
                else
                    direction = OzCallDirection.Inbound;
            else
                if (calleeIsExternal)
                    direction = OzCallDirection.Outbound;
                else
                    direction = OzCallDirection.Internal;

            return direction;
        }
    }
}
