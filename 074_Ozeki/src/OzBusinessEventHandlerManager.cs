/*
 * Persistent singleton store of business event handlers that starts them off the calling thread.
 * It starts all stored handlers when Start is called and each newly added handler as it arrives.
 */
using Ozeki.Core;

namespace Ozeki
{
    public class OzBusinessEventHandlerManager : OzItemManager<OzBusinessEventHandler>
    {
        public void Start()
        {
            // The job is queued on the background CPU job runner, so Start returns before any
            // handler has started.
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzBusinessEventHandlerManager/Start", startSync);
        }

        private void startSync()
        {
            foreach (var eh in Select().Query())
            {
                eh.Start();
            }
        }

        /// <summary>
        /// Each added item starts in a background job of its own, so a slow handler's Start does
        /// not block the add.
        /// </summary>
        protected override void CallOnItemAdded(OzBusinessEventHandler item)
        {
            OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzBusinessEventHandlerManager/HandleAdded", () => item.Start());
        }

        private OzBusinessEventHandlerManager()
        {
            MakePersistent("AppData", "CRM", "BusinessEventHandlers", "BusinessEventHandler_");
        }

        static readonly object _sync = new object();
        static OzBusinessEventHandlerManager _instance;

        /// <summary>
        /// Returns the current instance of the business event handler manager. Creates the object if not created yet.
        /// </summary>
        public static OzBusinessEventHandlerManager Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists; the inner check stops
                // two racing threads from both constructing it.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzBusinessEventHandlerManager();
                        }
                    }
                }
                return _instance;
            }
        }
    }
}
