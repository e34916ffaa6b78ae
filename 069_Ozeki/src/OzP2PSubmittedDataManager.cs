using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// The user-to-user PDUs the chat client gave to the station-to-station layer and whose submit
    /// report has not come yet (the chat server's "Waiting for submit" queue). Kept in memory, as
    /// the chat client's own list of sent PDUs.
    /// </summary>
    public class OzP2PSubmittedDataManager : OzItemManager<OzP2PSubmittedData>
    {
        private static readonly object _sync = new object();
        private static OzP2PSubmittedDataManager _instance;

        public static OzP2PSubmittedDataManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzP2PSubmittedDataManager();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzP2PSubmittedDataManager()
        {
            Name = "Submitted data";
            M.LogSource = OzLogSource.Create("P2P submit queue");
        }

        /// <summary>
        /// Drops the records whose validity date has passed (their PDU will get no report).
        /// </summary>
        public void DoCleanup()
        {
            var now = OzDateTime.Now;
            int removed = Remove(x => x.ValidityDate < now);
            OzLogger.Log(M.LogSource, LogLevel.Information, "Cleanup: " + removed + " expired records removed, " + this.Count() + " left.");
        }
    }
}
