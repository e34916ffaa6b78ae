/*
 * A single pool job that records its source and start time, runs the action on a new thread and
 * reports completion back to OzThreadPool.
 */
using System;
using System.Threading;

namespace Ozeki
{
    public class OzThreadPoolThread
    {
        public DateTime Started;

        public string Source;

        public ManualResetEvent StartedEvent;

        public OzThreadPoolThread(string source)
        {
            Source = source;
            StartedEvent = new ManualResetEvent(false);
        }

        public void Run(System.Action a)
        {
            Started = OzDateTime.Now;
            StartedEvent.Set();
            Thread newthread = new Thread(() =>
            {
                try
                {
                    a.Invoke();
                }
                finally
                {
                    // Placed in finally so the pool frees the slot even when the action throws.
                    OzThreadPool.Instance.ThreadCompleted(this);
                }
            });
            newthread.Start();
        }
    }
}
