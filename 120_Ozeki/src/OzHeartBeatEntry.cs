using System;

namespace Ozeki
{
    /// <summary>
    /// A timed job of the heartbeat: when due, the message PostMessageId with the two parameters is
    /// posted to the Target thread module. With a Period it repeats until EndTime (and at most
    /// RepeatCount times when that is above zero); without one it runs once, at EndTime.
    /// </summary>
    [Serializable]
    [OzA_NiceTypeName("Scheduled job")]
    [OzA_ListHeader(CheckBoxVisible = OzVisibility.Hidden, DeleteButtonVisible = OzVisibility.Hidden)]
    public class OzHeartBeatEntry : OzManagedItem
    {
        [OzA_List("Message")]
        public int PostMessageId { get; set; }

        public object PostMessageParam1 { get; set; }

        public object PostMessageParam2 { get; set; }

        public bool Priority { get; set; }

        [OzA_List("Period")]
        public TimeSpan Period { get; set; }

        public int RepeatCount { get; set; }

        [OzA_List("Runs")]
        public int Fired { get; set; }

        public DateTime EndTime { get; set; }

        [OzA_List("Next run")]
        public DateTime NextRun { get; set; }

        [NonSerialized]
        public OzThreadModule Target;

        [OzA_List("Function")]
        public string Function { get; set; }

        /// <summary>
        /// The first run is one period from now, or EndTime for a one-off job.
        /// </summary>
        public void SetFirstRun(DateTime now)
        {
            NextRun = Period > TimeSpan.Zero ? now + Period : EndTime;
        }

        /// <summary>
        /// Counts the run and moves to the next, whole periods after the one that was due (so a
        /// once-a-minute job keeps its second; runs already past are skipped); returns false when
        /// the job has no more runs.
        /// </summary>
        public bool Advance(DateTime now)
        {
            Fired++;
            if (Period <= TimeSpan.Zero) return false;
            if (RepeatCount > 0 && Fired >= RepeatCount) return false;
            do NextRun += Period; while (NextRun <= now);
            return NextRun <= EndTime;
        }

        public override string ToString()
        {
            return Function + " (" + PostMessageId + ")";
        }
    }
}
