using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// The applications open in the sessions. An app keeps its sessions itself and its windows are
    /// the application instances; this closes them.
    /// </summary>
    public class OzAppMan_Running
    {
        private static readonly object _sync = new object();
        private static OzAppMan_Running _instance;

        public static OzAppMan_Running Instance
        {
            get
            {
                if (_instance != null) return _instance;
                lock (_sync)
                {
                    return _instance ??= new OzAppMan_Running();
                }
            }
        }

        /// <summary>
        /// Closes the app in the session: the session is unregistered and its windows removed.
        /// </summary>
        public void StopIfRunning(OzHttpSession session, OzApp app)
        {
            if (session == null || app == null) return;
            app.UnRegisterSession(session.ID);
        }

        /// <summary>
        /// At start no session of an earlier run is open any more, so the windows recorded for
        /// them are dropped.
        /// </summary>
        public void CleanupPreviousAppsAndRoutes()
        {
            foreach (OzApplicationInstance task in OzApplicationInstance_Manager.Instance.ToList())
            {
                OzApplicationInstance_Manager.Instance.Remove(task);
            }
        }
    }
}
