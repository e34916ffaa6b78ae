using System;

namespace CyneTra
{
    /// <summary>
    /// One timer of an OzHeartBeat: posts MessageId to Target every Interval, RepeatCount times
    /// (0 = until removed).
    /// </summary>
    public class HeartBeatEntry
    {
        public int MessageId;
        public TimeSpan Interval;
        public int RepeatCount;
        public int Fired;
        public OzThreadModule Target;
        public DateTime Due;
    }
}
