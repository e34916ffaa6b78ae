using System;
using System.Timers;

namespace Ozeki.Common
{
    /// <summary>
    /// Managed implementation for media timer
    /// </summary>
    public class ManagedMediaTimer : IMediaTimer
    {
        /// <summary>
        /// System.Timers.Timer raises Elapsed on thread-pool threads, so ticks can overlap when a
        /// handler runs longer than Period.
        /// </summary>
        private System.Timers.Timer timer;

        /// <summary>
        /// Tick delay in ms
        /// </summary>
        public int Period
        {
            get { return (int)timer.Interval; }
            set { timer.Interval = value; }
        }

        /// <summary>
        /// Event on timer ticked
        /// </summary>
        public event EventHandler Tick;
      
        /// <summary>
        /// Creates a timer
        /// </summary>
        public ManagedMediaTimer()
        {
            timer = new System.Timers.Timer();
            timer.Elapsed += timer_Elapsed;
            // Only sets the interval; ticking begins at Start.
            Period = 20;
        }

        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Copied first so an unsubscribe between the check and the call cannot leave a null
            // handler.
            var tickEvent = Tick;
            if (tickEvent != null)
            {
                tickEvent(this, e);
            }
        }

        /// <summary>
        /// Starts the timer
        /// </summary>
        public void Start()
        {
            timer.Start();
        }

        /// <summary>
        /// Stops the timer
        /// </summary>
        public void Dispose()
        {
            // Once disposed, the underlying timer cannot be started again.
            timer.Dispose();
        }
    }
}
