/*
 * Flattens a live call session into string fields for API output. Times and durations are
 * formatted as text, and the session state is reduced to a label by StateFilter.
 */
using Ozeki.OzML.Util;
using Ozeki.VoIP;

namespace Ozeki.OzML.Models
{
    public class OzActiveCallModel
    {
        /// <summary>
        /// Sortable 24-hour timestamp layout, the same one OzCallHistoryModel uses.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        public string? CallId { get; set; }
        public string? Source { get; set; }
        public string? CallerId { get; set; }
        public string? Destination { get; set; }
        public string? CallerDialed { get; set; }
        public string? CalleeDialed { get; set; }
        public string? StartTime { get; set; }
        public string? RingDuration { get; set; }
        public string? TalkDuration { get; set; }
        public string? CallState { get; set; }

        public OzActiveCallModel()
        {

        }

        /// <summary>
        /// Durations are given in seconds with three decimals: 12.3456 s becomes "12.346". The
        /// current culture decides the decimal separator.
        /// </summary>
        public OzActiveCallModel(ISession session)
        {
            CallId = session.SessionID;
            Source = session.CallerInfo.Owner.ExtensionID;
            CallerId = session.CallerInfo.DialInfo.CallerID;
            Destination = session.CalleeInfo.Owner.ExtensionID;
            CallerDialed = session.CallerInfo.DialInfo.Dialed;
            CalleeDialed = session.CalleeInfo.DialInfo.Dialed;
            StartTime = session.StartTime.ToString(DateFormat);
            RingDuration = session.RingDuration.TotalSeconds.ToString("F3");
            TalkDuration = session.TalkDuration.TotalSeconds.ToString("F3");
            CallState = StateFilter.FilterCurrentState(session.SessionState);
        }
    }
}
