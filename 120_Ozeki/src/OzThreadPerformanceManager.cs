/*
 * Singleton that times work per source name while diagnostics are enabled, storing one
 * OzThreadPerformanceEntry per name. Lookups go through a concurrent dictionary that the
 * item-added and item-deleted hooks keep in step, so adding an entry through the base manager is
 * what makes it findable. The cache is built before the instance is published.
 */
using System.Collections.Concurrent;

namespace Ozeki  {
    public class OzThreadPerformanceManager : OzItemManager<OzThreadPerformanceEntry>
    {
        private static readonly object _sync = new object();

        private static bool instanceCreated = false;

        /// <summary>
        /// Volatile so that a thread reading the instance outside the lock sees it only after setup
        /// has run.
        /// </summary>
        private static volatile OzThreadPerformanceManager _instance;


        private ConcurrentDictionary<string, OzThreadPerformanceEntry> cache;


        public bool Enabled => OzFeatureMyComputer.EnableDiagnostics;


        public void Measure(OzThreadMessage msg)
        {
            if (!Enabled)
            {
                return;
            }

            findOrCreateEntry(msg.Source).Measure(msg);
        }


        /// <summary>
        /// When disabled the action still runs, just untimed. Otherwise a start tick of 1000 and an
        /// end tick of 1045 add 45 ms to the entry named source, and a difference of 0 or less is
        /// dropped.
        /// </summary>
        public void Measure(string source, System.Action a)
        {
            if (!Enabled)
            {
                a();
                return;
            }

            int start = System.Environment.TickCount;
            a();
            int diff = System.Environment.TickCount - start;

            if (diff <= 0)
            {
                return;
            }

            findOrCreateEntry(source).Measure(diff);
        }


        /// <summary>
        /// A miss creates an entry named src and adds it; the CallOnItemAdded override is what puts
        /// it into the cache.
        /// </summary>
        private OzThreadPerformanceEntry findOrCreateEntry(string src)
        {
            OzThreadPerformanceEntry ret;

            if (cache.TryGetValue(src, out ret))
            {
                return ret;
            }

            OzThreadPerformanceEntry perfcount = new OzThreadPerformanceEntry();
            perfcount.Name = src;
            Add(perfcount);
            return perfcount;
        }


        protected override void CallOnItemAdded(OzThreadPerformanceEntry item)
        {
            // TryAdd keeps the first entry for a name, so a second item with the same Name is not
            // cached.
            cache.TryAdd(item.Name, item);
            base.CallOnItemAdded(item);
        }

        protected override void CallOnItemDeleted(OzThreadPerformanceEntry item, bool raiseEvent = true)
        {
            // Removing by Name keeps deleted entries from being returned by later lookups.
            cache.TryRemove(item.Name, out OzThreadPerformanceEntry e);
            base.CallOnItemDeleted(item, raiseEvent);
        }


        public static OzThreadPerformanceManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            instanceCreated = true;
                            // setup runs before the assignment, so no caller ever sees an instance
                            // whose cache is null.
                            OzThreadPerformanceManager created = new OzThreadPerformanceManager();
                            created.setup();
                            _instance = created;
                        }
                    }
                }

                return _instance;
            }
        }


        private OzThreadPerformanceManager()
        {
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzThreadPerformanceEntry), this, true);
        }

        private void setup()
        {
            cache = new ConcurrentDictionary<string, OzThreadPerformanceEntry>();
        }


        /// <summary>
        /// False before the first access; after that, true if the instance is missing or disposed.
        /// </summary>
        public static bool IsInstanceDisposed()
        {
            if (!instanceCreated)
            {
                return false;
            }

            if (_instance == null)
            {
                return true;
            }

            return _instance.IsDisposed;
        }
    }
}
