/*
 * Runs one background thread that wakes every TickMs and collects the registered entries whose
 * NextRun has come. It advances their schedules under the list lock, then posts their messages to
 * the target modules outside it. The single instance is created lazily and starts its thread at
 * once. Register and Del keep the local list and the OzHeartBeatEntryManager list in step, and the
 * thread removes entries whose Advance returns false from both. StopAndWait ends the loop through
 * the stop event.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Ozeki
{
    /// <summary>
    /// The timer of the thread modules: one thread checks the registered entries every 100 ms and
    /// posts each due entry's message to its module. Entries are created with Create, started with
    /// Register and removed with Del.
    /// </summary>
    public class OzHeartBeat
    {
        private const int TickMs = 100;

        private static readonly object _sync = new object();
        private static OzHeartBeat _instance;

        private readonly List<OzHeartBeatEntry> _entries = new List<OzHeartBeatEntry>();
        private readonly ManualResetEvent _stop = new ManualResetEvent(false);
        private Thread _thread;

        public static OzHeartBeat Instance
        {
            get
            {
                CreateInstance();
                return _instance;
            }
        }

        public static void CreateInstance()
        {
            // Double-checked creation: the outer test skips the lock once the instance exists, and
            // the inner test keeps two racing callers from starting two threads.
            if (_instance != null) return;
            lock (_sync)
            {
                if (_instance != null) return;
                _instance = new OzHeartBeat();
                _instance.start();
            }
        }

        private void start()
        {
            // A background thread, so a running timer does not keep the process alive.
            _thread = new Thread(run) { Name = "HeartBeat", IsBackground = true };
            _thread.Start();
        }

        /// <summary>
        /// Builds an entry without registering it.
        /// </summary>
        public OzHeartBeatEntry Create(int postMessageId, object param1, object param2, bool priority, TimeSpan period, int repeatCount, DateTime endTime, OzThreadModule target, string function)
        {
            return new OzHeartBeatEntry
            {
                PostMessageId = postMessageId,
                PostMessageParam1 = param1,
                PostMessageParam2 = param2,
                Priority = priority,
                Period = period,
                RepeatCount = repeatCount,
                EndTime = endTime,
                Target = target,
                Function = function
            };
        }

        public void Register(OzHeartBeatEntry entry)
        {
            if (entry == null) return;
            // SetFirstRun runs even when the entry is already registered, so registering twice
            // restarts its schedule but never adds it twice.
            entry.SetFirstRun(OzDateTime.Now);
            lock (_entries)
            {
                if (!_entries.Contains(entry)) _entries.Add(entry);
            }
            if (!OzHeartBeatEntryManager.Instance.Contains(entry))
                OzHeartBeatEntryManager.Instance.Add(entry);
        }

        public void Del(OzHeartBeatEntry entry)
        {
            if (entry == null) return;
            lock (_entries)
            {
                _entries.Remove(entry);
            }
            OzHeartBeatEntryManager.Instance.Remove(entry, false);
        }

        /// <summary>
        /// Stops the timer thread and waits for it at most the given seconds.
        /// </summary>
        public void StopAndWait(int seconds)
        {
            _stop.Set();
            _thread?.Join(TimeSpan.FromSeconds(seconds));
        }

        private void run()
        {
            // WaitOne with a timeout doubles as the tick. It returns false after 100 ms and true
            // once StopAndWait sets the event, which ends the loop.
            while (!_stop.WaitOne(TickMs))
            {
                var due = new List<OzHeartBeatEntry>();
                var finished = new List<OzHeartBeatEntry>();
                DateTime now = OzDateTime.Now;
                lock (_entries)
                {
                    // Iterates a copy because finished entries are removed from _entries inside
                    // the loop.
                    foreach (var entry in _entries.ToArray())
                    {
                        if (entry.NextRun > now) continue;
                        due.Add(entry);
                        // Advance moves the entry to its next run. False means no run is left, so
                        // the entry still fires this time but is then dropped.
                        if (!entry.Advance(now))
                        {
                            _entries.Remove(entry);
                            finished.Add(entry);
                        }
                    }
                }
                // The manager removals and the posts happen after the lock is released, so
                // Register and Del never wait for a target's PostMessage.
                foreach (var entry in finished)
                    OzHeartBeatEntryManager.Instance.Remove(entry, false);

                foreach (var entry in due)
                {
                    try
                    {
                        // A failing post is logged and skipped, so one bad entry does not stop the
                        // loop for the others.
                        entry.Target?.PostMessage(this, entry.PostMessageId, entry.PostMessageParam1, entry.PostMessageParam2, entry.Priority, entry.Function);
                    }
                    catch (Exception ex)
                    {
                        OzLogger.Log(OzLogger.DefaultLogSource, LogLevel.Error, "Heartbeat job " + entry + " failed. " + ex.Message);
                    }
                }
            }
        }
    }
}
