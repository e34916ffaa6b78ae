/*
 * Keeps the relay controller's friends as one shared, file-backed collection. Instance builds it
 * on first use, and the private constructor names it and attaches file storage before any caller
 * can reach it.
 */
namespace Ozeki
{
    /// <summary>
    /// Friends at relay kept by the relay controller of this station, stored in files under P2P/P2P_FriendsAtRelay.
    /// </summary>
    public class OzFriendManagerOfRelay : OzFriendManager
    {
        private static readonly object _sync = new object();
        private static OzFriendManagerOfRelay _instance;

        public static OzFriendManagerOfRelay Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzFriendManagerOfRelay();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzFriendManagerOfRelay()
        {
            Name = "Friends at relay";
            // The storage settings are completed on the config before MakePersistent receives it,
            // so persistence starts with Md5FileNames already set.
            var config = CreatePersistanceFileConfig("P2P", "P2P_FriendsAtRelay", "Frnd_");
            config.Md5FileNames = true;
            MakePersistent(config);
        }
    }
}
