/*
 * Runs one System.Threading.Timer that checks a shared entry list every second; due entries are
 * rescheduled or removed under the list lock, and their messages are posted to the target modules
 * only after the lock is released, so a slow PostMessage cannot hold up Add or Del.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace CyneTra
{
    /// <summary>
    /// Timer service for thread modules: each entry posts its message to its module when due.
    /// </summary>
    public class OzHeartBeat : IDisposable
    {
        private readonly List<HeartBeatEntry> entries = new List<HeartBeatEntry>();
        private readonly Timer timer;

        public OzHeartBeat()
        {
            timer = new Timer(Tick, null, 1000, 1000);
        }

        public HeartBeatEntry Add(int messageId, TimeSpan interval, int repeatCount, OzThreadModule target)
        {
            // The first firing is one interval after Add, rounded up to the next one-second tick.
            HeartBeatEntry entry = new HeartBeatEntry { MessageId = messageId, Interval = interval, RepeatCount = repeatCount, Target = target, Due = DateTime.Now + interval };
            lock (entries)
                entries.Add(entry);
            return entry;
        }

        public void Del(HeartBeatEntry entry)
        {
            lock (entries)
                entries.Remove(entry);
        }

        private void Tick(object state)
        {
            List<HeartBeatEntry> due = new List<HeartBeatEntry>();
            DateTime now = DateTime.Now;
            lock (entries)
            {
                foreach (HeartBeatEntry entry in entries.ToArray())
                {
                    if (entry.Due > now)
                        continue;
                    due.Add(entry);
                    entry.Fired++;
                    // The next due time counts from this tick, so missed beats are not replayed.
                    entry.Due = now + entry.Interval;
                    // A RepeatCount of 0 or less repeats forever; 3 removes the entry after its
                    // third firing.
                    if (entry.RepeatCount > 0 && entry.Fired >= entry.RepeatCount)
                        entries.Remove(entry);
                }
            }
            foreach (HeartBeatEntry entry in due)
                entry.Target.PostMessage(this, entry.MessageId, null, null);
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
