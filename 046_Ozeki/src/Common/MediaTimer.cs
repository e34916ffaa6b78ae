/*
 * Drives periodic tick events at 20 or 30 ms from two shared schedulers instead of one system
 * timer per instance. Each MediaTimer owns a WorkerTask whose event carries its Tick subscribers,
 * and starting the timer registers that task with the static WorkLeader for its period. A
 * WorkLeader owns one IMediaTimer from MediaTimerFactoryWrapper and one thread: each tick wakes
 * that thread, which signals each Worker, and each Worker's own thread then raises its tasks'
 * events one after another. Workers are created up to the processor count per period and stopped
 * when their last task leaves; a leader stops when it has no workers left.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ozeki.Common
{
    /// <summary>
    /// Media timer
    /// </summary>
    public class MediaTimer : IDisposable
    {
        /// <summary>
        /// Runs once, on whichever thread first touches the type, and raises that thread's
        /// priority; the scheduling threads get their priorities separately when they are created.
        /// </summary>
        static MediaTimer()
        {
            Thread.CurrentThread.Priority = ThreadPriority.Highest;
            // Both leaders exist from the start but create no timer or thread until their first
            // task is added.
            ms20WorkLeader = new WorkLeader(20);
            ms30WorkLeader = new WorkLeader(30);

            ms20Sync = new object();
            ms30Sync = new object();
        }
        private static WorkLeader ms20WorkLeader;
        private static WorkLeader ms30WorkLeader;
        private static object ms20Sync;
        private static object ms30Sync;

        private static void Add20MsTask(IWorkerTask task)
        {
            lock (ms20Sync)
            {
                ms20WorkLeader.AddTask(task);
                // Start returns at once on a running leader, so calling it after every add only
                // matters for the first task.
                ms20WorkLeader.Start();
            }
        }

        private static void Remove20MsTask(IWorkerTask task)
        {
            lock (ms20Sync)
            {
                ms20WorkLeader.TryRemoveTask(task);
                // Once the last worker is gone the leader is stopped, which disposes its timer;
                // the next add starts it again with a new timer and a new thread.
                if (ms20WorkLeader.WorkerCount == 0)
                {
                    ms20WorkLeader.Stop();
                }
            }
        }

        private static void Add30MsTask(IWorkerTask task)
        {
            lock (ms30Sync)
            {
                ms30WorkLeader.AddTask(task);
                ms30WorkLeader.Start();
            }
        }

        private static void Remove30MsTask(IWorkerTask task)
        {
            lock (ms30Sync)
            {
                ms30WorkLeader.TryRemoveTask(task);
                if (ms30WorkLeader.WorkerCount == 0)
                {
                    ms30WorkLeader.Stop();
                }
            }
        }

        /// <summary>
        /// The instance does not record which leader holds its task, so it is removed from both;
        /// removal from a leader that lacks it changes nothing.
        /// </summary>
        private static void RemoveTask(IWorkerTask task)
        {
            Remove20MsTask(task);
            Remove30MsTask(task);
        }

        private object sync;
        /// <summary>
        /// Created once per instance and reused across Start, Stop and period changes, so Tick
        /// subscribers survive all of them.
        /// </summary>
        private WorkerTask workerTask;
        private int period;

        /// <summary>
        /// Creates a media timer
        /// </summary>
        /// <param name="period">Tick delay in ms</param>
        public MediaTimer(int period = 20)
        {
            sync = new object();
            // Runs before workerTask exists; the setter does not reach SetTask here because
            // IsStarted is still false.
            Period = period;
            workerTask = new WorkerTask();
        }

        /// <summary>
        /// Finalizer
        /// </summary>
        ~MediaTimer()
        {
            // The disposing flag is ignored by Dispose(bool); both paths only call Stop.
            Dispose(false);
        }

        /// <summary>
        /// On tick event
        /// </summary>
        public event EventHandler<EventArgs> Tick
        {
            add
            {
                // Handlers attach to the task rather than to this object, so handlers added before
                // Start or while running take effect on the next tick.
                workerTask.EventHandler += value;
            }
            remove
            {
                workerTask.EventHandler -= value;
            }
        }

        /// <summary>
        /// True if started
        /// </summary>
        public bool IsStarted { get; private set; }

        /// <summary>
        /// Tick delay in ms
        /// </summary>
        public int Period
        {
            get
            {
                return period;
            }
            set
            {
                // Any value other than 20 or 30 throws before anything changes; setting 25 leaves
                // the old period in place.
                switch (value)
                {
                    case 20:
                    case 30:
                        lock (sync)
                        {
                            period = value;
                            // A running timer is moved at once to the other leader; a stopped one
                            // just keeps the value for its next Start.
                            if (IsStarted)
                            {
                                SetTask();
                            }
                        }
                        break;
                    default:
                        throw new Exception("Media timer only support 20 or 30 ms period.");
                }
            }
        }

        /// <summary>
        /// Starts the timer
        /// </summary>
        public void Start()
        {
            // The unlocked check handles the common case, and the repeat under sync makes two
            // concurrent Start calls register the task only once.
            if (IsStarted)
            {
                return;
            }
            lock (sync)
            {
                if (IsStarted)
                {
                    return;
                }
                IsStarted = true;
                SetTask();
            }
        }

        /// <summary>
        /// Stops the timer
        /// </summary>
        public void Stop()
        {
            if (!IsStarted)
            {
                return;
            }
            lock (sync)
            {
                if (!IsStarted)
                {
                    return;
                }
                IsStarted = false;
                // The task object is kept, so a later Start registers it again with the same
                // subscribers.
                RemoveTask(workerTask);
            }
        }

        /// <summary>
        /// Stops the timer
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Stop only unregisters the task, so a disposed timer can still be started again.
            Stop();
        }

        private void SetTask()
        {
            // Removing first keeps the task registered with one leader at a time when switching
            // between 20 and 30 ms.
            RemoveTask(workerTask);

            if (period == 20)
            {
                Add20MsTask(workerTask);
            }
            else
            {
                Add30MsTask(workerTask);
            }
        }
    }

    internal interface IWorkerTask
    {
        void Start();
    }

    internal class WorkerTask : IWorkerTask
    {
        public event EventHandler<EventArgs> EventHandler;

        public void Start()
        {
            // An exception from a handler never leaves this method, so the worker loop keeps
            // running the later tasks; the remaining handlers of the same multicast event are
            // skipped for that tick.
            try
            {
                var ev = EventHandler;
                if (ev != null)
                {
                    ev(this, EventArgs.Empty);
                }
            }
            catch { }
        }
    }

    internal class WorkLeader
    {
        private ConcurrentHashSet<Worker> workers;
        /// <summary>
        /// Maps each task to the Worker that runs it; used to reject duplicates and to find the
        /// worker on removal.
        /// </summary>
        private ConcurrentDictionary<IWorkerTask, Worker> workerTaskAssignments;
        /// <summary>
        /// Set by every timer tick and waited on by the leader thread.
        /// </summary>
        private ManualResetEventSlim manResetEvent;
        private IMediaTimer mediaTimer;
        private int workInterval;
        /// <summary>
        /// Upper limit on workers per leader, taken from Environment.ProcessorCount and never below
        /// 1.
        /// </summary>
        private int procCount;
        private object sync;
        private bool isStarted;
        /// <summary>
        /// Incremented by each StartTask; a leader thread runs only while the value it captured is
        /// still current.
        /// </summary>
        private volatile int generation;

        public WorkLeader(int workInterval)
        {
            this.workers = new ConcurrentHashSet<Worker>();
            this.workerTaskAssignments = new ConcurrentDictionary<IWorkerTask, Worker>();
            this.manResetEvent = new ManualResetEventSlim(false);

            sync = new object();

            this.workInterval = workInterval;

            procCount = Environment.ProcessorCount;
            if (procCount < 1)
            {
                procCount = 1;
            }
        }

        public int WorkerCount
        {
            get
            {
                return this.workers.Count;
            }
        }

        public void Start()
        {
            lock (sync)
            {
                if (isStarted)
                {
                    return;
                }
                isStarted = true;
                // A new timer is created on every Start because Stop disposes the previous one.
                mediaTimer = MediaTimerFactoryWrapper.Instance.Create();
                // The leader's own 20 or 30 ms interval is applied before Tick is wired and the
                // timer started.
                mediaTimer.Period = this.workInterval;
                mediaTimer.Tick += mediaTimer_Tick;
                mediaTimer.Start();
                StartTask();
            }
        }

        private void  StartTask()
        {
            // After Stop and a quick new Start, a thread from the earlier Start may still be
            // parked on the event; its captured generation no longer matches, so it exits on its
            // next wake instead of running beside the new thread.
            var myGeneration = ++generation;
            var thread = new Thread(() =>
            {
                while(isStarted && myGeneration == generation)
                {
                    manResetEvent.Wait();
                    if (myGeneration != generation)
                    {
                        break;
                    }
                    // Reset comes after Wait and before the pass, so ticks that arrive during a
                    // pass set the event again and cause one more pass, and several such ticks
                    // collapse into one: with a 20 ms period and a 50 ms pass, the ticks at 20 and
                    // 40 ms give one extra pass, not two.
                    manResetEvent.Reset();
                    foreach (var w in workers)
                    {
                        if (!isStarted || myGeneration != generation)
                        {
                            break;
                        }
                        // Work only signals the worker; its tasks run on the worker's own thread,
                        // so one slow worker does not hold up the others.
                        w.Work();
                    }
                }
            });
            thread.Priority = ThreadPriority.Highest;
            // Background threads do not keep the process alive.
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            lock (sync)
            {
                if (!isStarted)
                {
                    return;
                }
                isStarted = false;
                try
                {
                    if (mediaTimer != null)
                    {
                        // Disposing the timer stops further ticks; an exception here is ignored so
                        // the rest of the shutdown still runs.
                        mediaTimer.Dispose();
                    }
                }
                catch { }
                // ConcurrentDictionary allows removing entries during enumeration; each removal
                // also stops and drops any worker left without tasks.
                foreach (var item in workerTaskAssignments)
                {
                    TryRemoveTask(item.Key);
                }
                // Wakes the leader thread so it sees isStarted false and leaves its loop.
                manResetEvent.Set();
            }
        }

        public void AddTask(IWorkerTask workerTask)
        {
            lock (sync)
            {
                // A task already assigned is ignored, so one MediaTimer holds at most one slot in
                // a leader.
                if (workerTaskAssignments.ContainsKey(workerTask))
                {
                    return;
                }
                // Below the processor count each new task gets a new worker of its own; with 4
                // processors the first 4 tasks get 4 workers.
                if (workers.Count < procCount)
                {
                    var newWorker = new Worker();
                    newWorker.AddTask(workerTask);
                    workers.TryAdd(newWorker);
                    // If the assignment cannot be recorded, the worker is removed again before its
                    // thread is started.
                    if (!workerTaskAssignments.TryAdd(workerTask, newWorker))
                    {
                        workers.TryRemove(newWorker);
                    }
                    else
                    {
                        newWorker.Start();
                    }
                }
                else
                {
                    // With all workers in place the task goes to the one with the fewest tasks;
                    // the strict comparison keeps the first in enumeration order on a tie, so
                    // counts 2, 1, 1, 3 choose the first worker with 1.
                    Worker selectedWorker = null;
                    foreach (var w in workers)
                    {
                        if (selectedWorker == null || selectedWorker.TaskCount > w.TaskCount)
                        {
                            selectedWorker = w;
                        }
                    }
                    selectedWorker.AddTask(workerTask);
                    workerTaskAssignments.TryAdd(workerTask, selectedWorker);
                }
            }
        }

        public void TryRemoveTask(IWorkerTask workerTask)
        {
            lock (sync)
            {
                Worker worker;
                if (workerTaskAssignments.TryRemove(workerTask, out worker))
                {
                    worker.TryRemoveTask(workerTask);
                    // A worker left with no tasks is stopped and dropped, which lowers WorkerCount
                    // and can lead MediaTimer to stop this leader.
                    if (worker.TaskCount == 0)
                    {
                        worker.Stop();
                        workers.TryRemove(worker);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the timer's callback thread and only signals; all task work happens on the
        /// leader and worker threads.
        /// </summary>
        private void mediaTimer_Tick(object sender, EventArgs e)
        {
            manResetEvent.Set();
        }
    }

    internal class Worker
    {
        private ConcurrentHashSet<IWorkerTask> workerTasks;
        private ManualResetEventSlim manResetEvent;
        private object sync;
        private bool isStarted;

        public Worker()
        {
            this.manResetEvent = new ManualResetEventSlim(false);
            this.workerTasks = new ConcurrentHashSet<IWorkerTask>();
            sync = new object();
        }

        public void Work()
        {
            // Several calls before the worker thread wakes result in a single pass.
            manResetEvent.Set();
        }

        public void AddTask(IWorkerTask workerTask)
        {
            // Adding a task already in the set leaves it unchanged.
            workerTasks.TryAdd(workerTask);
        }

        public void TryRemoveTask(IWorkerTask workerTask)
        {
            workerTasks.TryRemove(workerTask);
        }

        public int TaskCount
        {
            get
            {
                return this.workerTasks.Count;
            }
        }

        public void Start()
        {
            lock (sync)
            {
                if (isStarted)
                {
                    return;
                }
                this.isStarted = true;
                StartTask();
            }
        }

        public void Stop()
        {
            lock (sync)
            {
                if (!isStarted)
                {
                    return;
                }
                this.isStarted = false;
                // Clearing the tasks and then setting the event wakes the thread, which sees
                // isStarted false and leaves its loop.
                this.workerTasks.Clear();
                manResetEvent.Set();
            }
        }

        private void StartTask()
        {
            var thread = new Thread(() =>
            {
                while(isStarted)
                {
                    manResetEvent.Wait();
                    manResetEvent.Reset();
                    // Tasks run one after another on this thread, so a long handler delays the
                    // later tasks of the same worker until the next pass.
                    foreach (var item in workerTasks)
                    {
                        if (!isStarted)
                        {
                            break;
                        }
                        item.Start();
                    }
                }
            });
            // AboveNormal priority, one step below the leader thread's Highest.
            thread.Priority = ThreadPriority.AboveNormal;
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
