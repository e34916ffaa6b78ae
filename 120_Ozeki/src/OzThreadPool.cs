/*
 * Runs each action on its own new thread and caps the number active at once at 100. At the cap,
 * Execute blocks the caller and logs the cause and any long-running jobs. It resumes when a
 * finishing thread removes itself and signals the shared ManualResetEvent. Exceptions thrown by
 * actions are logged rather than propagated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ozeki {
    public class OzThreadPool {
        private static readonly object _sync = new object();

        private int maxThreads;

        /// <summary>
        /// Holds threads whose action has not yet completed; it is locked on itself, and each
        /// worker removes itself through ThreadCompleted.
        /// </summary>
        private List<OzThreadPoolThread> ActiveThreads;

        private ManualResetEvent jumpToNext;

        private static OzThreadPool _instance;

        public void Execute(string source, System.Action a)
        {
            if (ActiveThreads.Count >= maxThreads)
            {
                waitForNextFreeThread();
            }

            OzThreadPoolThread newworker = new OzThreadPoolThread(source);

            lock (ActiveThreads)
            {
                ActiveThreads.Add(newworker);
            }

            newworker.Run(
                () => {
                    try
                    {
                        a();
                    }
                    catch (Exception ex)
                    {
                        OzLogger.Log(OzFeatureBackground.Instance.LogSource, LogLevel.Error, "Error while executing " + source + ". " + ex.Message);
                    }
                }
            );

            // Run sets StartedEvent before it starts the thread, so this wait returns as soon as
            // Run has been called.
            newworker.StartedEvent.WaitOne();
        }

        /// <summary>
        /// Loops because one Set can wake several waiters, and each of them rechecks the count
        /// under the lock before waiting again.
        /// </summary>
        private void waitForNextFreeThread()
        {
            OzLogger.Log(OzFeatureBackground.Instance.LogSource, LogLevel.Error, "Running out of resources. Maximum number of threads are reached in threadPool");
            logBusyThreads();

            while (ActiveThreads.Count >= maxThreads)
            {
                lock (ActiveThreads)
                {
                    if (ActiveThreads.Count < maxThreads)
                    {
                        break;
                    }

                    // The reset happens inside the same lock that ThreadCompleted uses for Set, so
                    // a completion after this reset still leaves the event set for the WaitOne
                    // below.
                    jumpToNext.Reset();
                }

                jumpToNext.WaitOne();
            }
        }

        public void ThreadCompleted(OzThreadPoolThread thr)
        {
            lock (ActiveThreads)
            {
                ActiveThreads.Remove(thr);
                jumpToNext.Set();
            }
        }

        /// <summary>
        /// Works on a snapshot so logging does not hold the lock; a job counts as busy once it
        /// started more than 3 seconds ago.
        /// </summary>
        private void logBusyThreads()
        {
            List<OzThreadPoolThread> threads;

            lock (ActiveThreads)
            {
                threads = ActiveThreads.ToList();
            }

            foreach (OzThreadPoolThread thr in threads)
            {
                if (thr.Started.AddSeconds(3) < OzDateTime.Now)
                {
                    OzLogger.Log(OzFeatureBackground.Instance.LogSource, LogLevel.Error, "Job has been runing for more then 3 seconds: " + thr.Source);
                }
            }
        }

        public static OzThreadPool Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzThreadPool();
                        }
                    }
                }

                return _instance;
            }
        }

        protected OzThreadPool()
        {
            maxThreads = 100;
            jumpToNext = new ManualResetEvent(false);
            ActiveThreads = new List<OzThreadPoolThread>();
        }
    }
}
