namespace Ozeki
{
    /// <summary>
    /// The jobs the heartbeat has scheduled: an entry is listed from its Register until it is
    /// deleted or has no more runs.
    /// </summary>
    [OzA_NiceTypeName("Scheduled jobs")]
    public class OzHeartBeatEntryManager : OzItemManager<OzHeartBeatEntry>
    {
        private static readonly object _sync = new object();
        private static OzHeartBeatEntryManager _instance;

        public static OzHeartBeatEntryManager Instance
        {
            get
            {
                if (_instance != null) return _instance;
                lock (_sync)
                {
                    if (_instance == null)
                        _instance = new OzHeartBeatEntryManager();
                    return _instance;
                }
            }
        }

        private OzHeartBeatEntryManager()
        {
            Name = "Scheduled jobs";
        }
    }
}
