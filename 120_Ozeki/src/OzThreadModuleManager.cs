/*
 * Singleton registry of thread modules, kept both in a private list and in the weak item manager
 * base so they can be listed. Registering and unregistering do nothing unless diagnostics are
 * enabled, but DisposeAll disposes every listed module either way. The private list also serves as
 * the lock object for all list changes.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzThreadModuleManager : OzItemManagerWeak<OzThreadModule>
    {
        /// <summary>
        /// Mirrors the items added to the base manager and is guarded by locking on itself.
        /// </summary>
        private List<OzThreadModule> _threadList;

        private static readonly object _sync = new object();

        private static bool instanceCreated = false;

        private static OzThreadModuleManager _instance;


        [OzA_List("Name")]
        public override string DisplayName // Name of the item, which is shown in the UI
        {
            get
            {
                return "Thread registry";
            }
        }

        /// <summary>
        /// Sorts the shared list in place under the lock and returns a copy, so callers can iterate
        /// without holding the lock.
        /// </summary>
        public List<OzThreadModule> ThreadList
        {
            get
            {
                lock (_threadList)
                {
                    _threadList.Sort();
                    return new List<OzThreadModule>(_threadList);
                }

            }

        }


        /// <summary>
        /// Register a new thread and add it to the item list in threadList.
        /// </summary>
        public void registerThread(OzThreadModule thread)
        {
            if (false == OzFeatureMyComputer.EnableDiagnostics)
            {
                return;
            }

            lock (_threadList)
            {
                // The list and the base manager both receive the thread inside one lock, so the
                // two are updated together.
                _threadList.Add(thread);
                Add(thread);
            }

        }


        /// <summary>
        /// Remove thread from the item list in threadList.
        /// </summary>
        public void unRegisterThread(OzThreadModule thread)
        {

            // When diagnostics are off, the thread is neither removed nor disposed here.
            if (false == OzFeatureMyComputer.EnableDiagnostics)
            {
                return;
            }

            // A thread that is not in the list returns here without being disposed; errors during
            // removal are swallowed, and the thread is still disposed below.
            lock (_threadList)
            {
                try
                {
                    if (!_threadList.Contains(thread))
                    {
                        return;
                    }

                    _threadList.Remove(thread);
                    Remove(thread, false);
                }
                catch
                {
                }
            }

            // Disposal runs outside the lock, so a slow Dispose does not hold up other
            // registrations.
            try
            {
                thread.Dispose();
            }
            catch
            {
            }
        }


        /// <summary>
        /// Dispose all thread.
        /// </summary>
        public void DisposeAll()
        {
            lock (_threadList)
            {
                // ToList takes a snapshot, so a change to _threadList during a Dispose call cannot
                // break the enumeration.
                foreach (OzThreadModule om in _threadList.ToList())
                {
                    om.Dispose();
                }

                _threadList.Clear();
                Clear();
            }

        }

        /// <summary>
        /// Double-checked lazy creation under _sync; instanceCreated records that construction has
        /// happened.
        /// </summary>
        public static OzThreadModuleManager Instance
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
                            _instance = new OzThreadModuleManager();
                        }
                    }
                }

                return _instance;
            }
        }

        private OzThreadModuleManager()
        {
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzThreadModule), this, true);

            _threadList = new List<OzThreadModule>();
        }


        /// <summary>
        /// Returns false before the first Instance access, true if the instance is gone, and
        /// otherwise the instance's IsDisposed flag.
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
