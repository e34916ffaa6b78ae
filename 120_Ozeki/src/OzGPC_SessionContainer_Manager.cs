/*
 * Keeps the single registry of session containers, held by weak reference so the registry does not
 * keep them alive. A daily timer calls every live container's Cleanup with one shared tick, and a
 * session-deleted event from the session manager makes each container drop that session. Dead
 * references are pruned whenever the list is walked, and all list access goes through the static
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace Ozeki
{
    public class OzGPC_SessionContainer_Manager
    {
        private static readonly object _sync = new object();

        /// <summary>
        /// Drops every registration without touching the containers themselves.
        /// </summary>
        public void Cleanup()
        {
            lock (_sync)
            {
                _containers.Clear();
            }

        }
        private List<WeakReference> _containers;
        private void createContainerList()
        {
            _containers = new List<WeakReference>();
        }

        public void Add(OzGPC_SessionContainer container)
        {
            lock (_sync)
            {
                WeakReference wr = new WeakReference(container);
                _containers.Add(wr);
            }
        }

        public void Remove(OzGPC_SessionContainer container)
        {
            lock (_sync)
            {
                if (!findContainer(container, out WeakReference wref))
                    return;

                if (_containers == null)
                    return;
                _containers.Remove(wref);
            }
        }

        /// <summary>
        /// Walks a snapshot so dead entries can be removed from the live list during the loop;
        /// callers hold _sync.
        /// </summary>
        private bool findContainer(OzGPC_SessionContainer container, out WeakReference wref)
        {
            var l = _containers.ToArray();
            foreach (var item in l)
            {
                if (!item.IsAlive)
                {
                    _containers.Remove(item);
                }
                if (item.Target == container)
                {
                    wref = item;
                    return true;
                }
            }

            wref = null;
            return false;
        }

        public System.Timers.Timer CleanupTimer;

        /// <summary>
        /// The interval is 86,400,000 ms, so the first sweep comes one day after the manager is
        /// built.
        /// </summary>
        private void createAndStartCleanupTimer()
        {
            CleanupTimer = new System.Timers.Timer();
            CleanupTimer.Interval = 1000 * 60 * 60 * 24; // 1 day
            CleanupTimer.Elapsed += Timer_Elapsed;
            CleanupTimer.Start();
        }

        private void disposeCleanupTimer()
        {
            if (CleanupTimer == null)
                return;
            CleanupTimer.Elapsed -= Timer_Elapsed;
            CleanupTimer.Stop();
            CleanupTimer = null;
        }

        /// <summary>
        /// Stops the timer while the sweep runs so a slow sweep cannot overlap the next one,
        /// swallows its errors, and restarts only if Dispose has not cleared the timer in the
        /// meantime.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (CleanupTimer == null)
                return;
            CleanupTimer.Stop();
            try
            {
                Timer_Elapsed_PerformCleanup();
                
            }
            catch (Exception)
            {
            }
            if (CleanupTimer == null)
                return;
            CleanupTimer.Start();
        }

        private void Timer_Elapsed_PerformCleanup()
        {
            lock (_sync)
            {
                Timer_Elapsed_PerformCleanup_Containers();
            }
        }

        private void Timer_Elapsed_PerformCleanup_Containers()
        {
            // One tick serves all containers, so every instance's age is measured against the same
            // moment.
            int tick = Environment.TickCount;
            var l = _containers.ToArray();
            foreach (var item in l)
            {
                if (!item.IsAlive)
                {
                    _containers.Remove(item);
                    continue;
                }
                
                ((OzGPC_SessionContainer)item.Target).Cleanup(tick);
            }
        }


        /// <summary>
        /// When a session is deleted, its components are destroyed in every live container. The
        /// lock keeps the daily sweep out meanwhile so both never walk the containers at once; the
        /// timer is left running, as stopping and starting it would restart its one-day wait.
        /// </summary>
        private void Instance_OnSessionDeleted(object sender, OzEventArgs<OzHttpSession> e)
        {
            lock (_sync)
            {
                try
                {
                    var session = e.Item;

                    var l = _containers.ToArray();
                    foreach (var item in l)
                    {
                        if (!item.IsAlive)
                        {
                            _containers.Remove(item);
                            continue;
                        }

                        ((OzGPC_SessionContainer)item.Target).RemoveSession(session.ID);
                    }

                }
                catch
                {
                    //ignored
                }
            }
        }
        private static OzGPC_SessionContainer_Manager _instance;
        public static OzGPC_SessionContainer_Manager Instance
        {
            get
            {
                // Double-checked lock, so only one manager is built even when threads race on the
                // first access.
                if (_instance == null)
                    lock (_sync)
                    {
                        if (_instance != null)
                            return _instance;
                        _instance = new OzGPC_SessionContainer_Manager();
                    }
                return _instance;
            }
        }

        /// <summary>
        /// Building the manager starts the timer and subscribes to session deletion; Dispose undoes
        /// both.
        /// </summary>
        protected OzGPC_SessionContainer_Manager()
        {
            createContainerList();
            createAndStartCleanupTimer();
            OzHttpSessionManager.Instance.OnItemDeleted += Instance_OnSessionDeleted;
        }

        /// <summary>
        /// Leaves the registered containers and the list untouched.
        /// </summary>
        public void Dispose()
        {
            disposeCleanupTimer();
            OzHttpSessionManager.Instance.OnItemDeleted -= Instance_OnSessionDeleted;
        }
    }
}
