/*
 * Passes delivery events to a set of registered watchers on a background job, so the reporting
 * thread only copies the watcher list and returns. Instance creates one process-wide monitor on
 * first use. Each Report method wraps one watcher callback in a closure. report snapshots the list
 * under its lock and runs the callbacks in registration order, logging and skipping any watcher
 * that throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Tells the registered watchers (message reporters and the like) what happens to messages:
    /// created, forwarded, submitted, rejected, delivered, undelivered. The watchers are called on
    /// this monitor's own thread, so messaging never waits for them.
    /// </summary>
    public class OzMessageDeliveryEngineMonitor : OzThreadModule
    {
        /// <summary>
        /// Created lazily by Instance; because the constructor is private, this is the only
        /// instance.
        /// </summary>
        private static OzMessageDeliveryEngineMonitor _instance;
        private static readonly object _sync = new object();

        public static OzMessageDeliveryEngineMonitor Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        // Checked again inside the lock so that two threads arriving together
                        // still create one instance.
                        if (_instance == null)
                        {
                            _instance = new OzMessageDeliveryEngineMonitor();
                        }
                    }
                }
                return _instance;
            }
        }

        private readonly List<OzMessageDeliveryEngineWatcher> _watchers = new List<OzMessageDeliveryEngineWatcher>();

        private OzMessageDeliveryEngineMonitor()
            : base("Message delivery monitor")
        {
        }

        public void RegisterWatcher(OzMessageDeliveryEngineWatcher watcher)
        {
            if (watcher == null)
            {
                return;
            }
            lock (_watchers)
            {
                // Registering the same watcher twice has no effect, so each watcher is called once
                // per event.
                if (!_watchers.Contains(watcher))
                {
                    _watchers.Add(watcher);
                }
            }
        }

        public void UnregisterWatcher(OzMessageDeliveryEngineWatcher watcher)
        {
            lock (_watchers)
            {
                // List.Remove ignores a watcher that is not registered.
                _watchers.Remove(watcher);
            }
        }

        private void report(string source, Action<OzMessageDeliveryEngineWatcher> call)
        {
            List<OzMessageDeliveryEngineWatcher> watchers;
            lock (_watchers)
            {
                // With no watchers, no job is queued.
                if (_watchers.Count == 0)
                {
                    return;
                }
                // The copy lets watchers be added or removed while a job still runs over the old
                // list.
                watchers = _watchers.ToList();
            }
            // The job name ends with the event kind, for example
            // "OzMessageDeliveryEngineMonitor/Delivered"; the same kind appears in the error log.
            RunJobAsync("OzMessageDeliveryEngineMonitor/" + source, () =>
            {
                foreach (var w in watchers)
                {
                    try
                    {
                        call(w);
                    }
                    catch (Exception ex)
                    {
                        // A failing watcher is logged, and the remaining watchers still get the
                        // event.
                        OzLogger.Log(M.LogSource, LogLevel.Error, "Message watcher " + w.ToString() + " failed (" + source + "). " + ex.Message);
                    }
                }
            });
        }

        public void ReportMessageCreated(OzMessageDeliveryTask task, OzC source)
        {
            report("Created", w => w.OnMessageCreated(task, source));
        }

        public void ReportMessageForwarded(OzMessageDeliveryTask[] tasks, OzC source, OzC destination)
        {
            // A null array is dropped before anything is queued.
            if (tasks == null)
            {
                return;
            }
            report("Forwarded", w =>
            {
                // Each watcher gets every task in array order. If it throws on one task, only that
                // watcher skips the remaining tasks.
                foreach (var t in tasks)
                {
                    w.OnMessageForwardedByEngine(t, source, destination);
                }
            });
        }

        public void ReportMessageSubmitAccepted(OzMessageDeliveryTask task, OzSubmitReport submitReport, OzC creatorConnection, OzC throughConnection)
        {
            report("SubmitAccepted", w => w.OnMessageSubmitted(task, submitReport, creatorConnection, throughConnection));
        }

        public void ReportMessageSubmitRejected(OzMessageDeliveryTask task, OzSubmitReport submitReport, OzC creatorConnection, OzC throughConnection)
        {
            report("SubmitRejected", w => w.OnMessageSubmitFailed(task, submitReport, creatorConnection, throughConnection));
        }

        /// <summary>
        /// Delivery reports carry only the task ID, while the submit reports pass the task itself.
        /// </summary>
        public void ReportMessageDelivered(string taskID, OzDeliveryReport deliveryReport, OzC creatorConnection, OzC throughConnection)
        {
            report("Delivered", w => w.OnMessageDelivered(taskID, deliveryReport, creatorConnection, throughConnection));
        }

        public void ReportMessageDeliveryFailed(string taskID, OzDeliveryReport deliveryReport, OzC creatorConnection, OzC throughConnection)
        {
            report("DeliveryFailed", w => w.OnMessageDeliveryFailed(taskID, deliveryReport, creatorConnection, throughConnection));
        }
    }
}
