/*
 * Keeps 1000 numbered stopwatch markers based on DateTime.Now ticks, all set at construction, and
 * formats elapsed times for log lines.
 */
using System;

namespace fenriBex
{
    public class OzTimer
    {
        private const int MarkerCount = 1000;
       
        public long StartTime = System.DateTime.Now.Ticks;
        public long[] Markers = new long[OzTimer.MarkerCount];

        public OzTimer()
        {
            for (int i = 0; i < MarkerCount; i++)
            {
                this.ResetMarker(i);   
            }
        }

        public String TimerMessage(String message)
        {
            return this.TimerMessage(0, message);
        }

        /// <summary>
        /// Elapsed milliseconds are shown as seconds, so a marker reset 2500 ms ago gives "text
        /// (2.5 sec)".
        /// </summary>
        public string TimerMessage(int marker, string message)
        {
            return message + " (" + (this.TimerValue(marker) / 1000.0).ToString() + " sec)";
        }

        /// <summary>
        /// Produces the same text as TimerMessage but restarts the marker afterwards, so the next
        /// call measures from this point.
        /// </summary>
        public string TimerMessageReset(int marker, string message)
        {
            string mess = message + " (" + (this.TimerValue(marker) / 1000.0).ToString() + " sec)";
            this.ResetMarker(marker);
            return mess;
        }


        public void ResetMarker()
        {
            this.ResetMarker(0);
        }

        public void ResetMarker(int marker)
        {
            this.Markers[marker] = System.DateTime.Now.Ticks;
        }

        /// <summary>
        /// Ticks are 100 ns units, converted through TimeSpan to milliseconds. A marker outside
        /// 0–999 throws IndexOutOfRangeException.
        /// </summary>
        public double TimerValue(int marker)
        {
            long val = System.DateTime.Now.Ticks - Markers[marker];
            TimeSpan tmp = new TimeSpan(val);
            return tmp.TotalMilliseconds;
        }

    }
}
