/*
 * Keeps the relay controller's friendships as one shared, file-backed collection. Instance builds
 * it once, on first use, and the private constructor names it and attaches file storage under its
 * own folder and prefix.
 */
namespace Ozeki
{
    /// <summary>
    /// Friendships at relay kept by the relay controller of this station, stored in files under P2P/P2P_FriendshipsAtRelay.
    /// </summary>
    public class OzFriendshipManagerOfRelay : OzFriendshipManager
    {
        private static readonly object _sync = new object();
        private static OzFriendshipManagerOfRelay _instance;

        public static OzFriendshipManagerOfRelay Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        // Checked again inside the lock, because a second thread may have created
                        // the manager while this one waited.
                        if (_instance == null)
                        {
                            _instance = new OzFriendshipManagerOfRelay();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzFriendshipManagerOfRelay()
        {
            Name = "Friendships at relay";
            var config = CreatePersistanceFileConfig("P2P", "P2P_FriendshipsAtRelay", "Fshp_");
            config.Md5FileNames = true;
            MakePersistent(config);
        }
    }
}
