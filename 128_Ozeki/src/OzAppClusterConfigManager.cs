namespace Ozeki
{
    /// <summary>
    // Configuration settings.
    /// </summary>
    [OzA_NiceTypeName("Cluster settings", Plural="Settings")]
    [OzA_Icon("OzSystemConfig_icon.svg")]
    [OzA_Description("Configure your Cluster APP")]
    public class OzAppClusterConfigManager : OzItemManager<OzConf>
    {
        /// <summary>
        /// The singleton object
        /// </summary>
        private static OzAppClusterConfigManager _instance;
        /// <summary>
        /// Lock object for the singleton instance.
        /// </summary>
        private static readonly object _sync = new object();

        /// <summary>
        /// Accessor for singleton instance of the object.
        /// </summary>
        public static new OzAppClusterConfigManager Instance
        {
            // Double-checked locking: the outer test skips the lock once the instance exists, and
            // the inner test stops two threads that both saw null from each building a manager.
            get
            {
                if (_instance == null)
                    lock (_sync)
                        if (_instance == null)
                            _instance = new OzAppClusterConfigManager();
                return _instance;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public OzAppClusterConfigManager()
        {
            this.Name = "Config";
            this.ID = "System";

            // The security key is set before MakePersistent, so the persisted settings are bound
            // with the key already in place when encryption of the config directory is on.
            if (OzFeatureEncryption.EncryptConfigDirectory)
            {
                this.SetSecurityKey(ZaltaVel.PasswordFromHardwareID);
            }
            // These names give where and under which prefix the cluster settings are persisted;
            // changing them points the manager at a different store.
            this.MakePersistent(new string[]
            {
                "Config",
                "Cluster",
                "clustersetting_"
            });
        }



    }

}
