using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// The open application windows of all sessions; the task bars follow it through its item
    /// events.
    /// </summary>
    public class OzApplicationInstance_Manager : OzItemManager<OzApplicationInstance>
    {
        private static readonly object _sync = new object();
        private static OzApplicationInstance_Manager _instance;

        public static OzApplicationInstance_Manager Instance
        {
            get
            {
                if (_instance != null) return _instance;
                lock (_sync)
                {
                    return _instance ??= new OzApplicationInstance_Manager();
                }
            }
        }

        public void DeleteTask(OzApplicationInstance task)
        {
            if (task == null) return;
            Remove(task);
        }

        /// <summary>
        /// Removes the window of the app with this URL in the session.
        /// </summary>
        public void DeleteTask(OzApp app, string sessionID, string url)
        {
            DeleteTask(this.FirstOrDefault(x => x.ExecutingApp == app && x.SessionID == sessionID && x.URL == url));
        }

        /// <summary>
        /// Removes the windows that match, e.g. all of a closed session.
        /// </summary>
        public int Remove(System.Func<OzApplicationInstance, bool> match)
        {
            var matching = this.Where(match).ToList();
            foreach (var task in matching) Remove(task);
            return matching.Count;
        }

        public bool IsTaskRunningInSession(OzApp app, string sessionID)
        {
            return this.Any(x => x.ExecutingApp == app && x.SessionID == sessionID);
        }
    }
}
