namespace Ozeki
{
    [OzA_NiceTypeName("Config")]
    public class OzFeatureConfig : OzFeature
    {
        /// <summary>
        ///     The static configuration feature instance.
        /// </summary>
        private static OzFeatureConfig _instance;

        public static OzFeatureConfig Instance
        {
            get
            {
                // This is lazy, double-checked creation, with the instance published inside the
                // lock.
                if (_instance != null) return _instance;
                lock (_sync)
                {
                    if (_instance != null) return _instance;
                    _instance = new OzFeatureConfig();
                    return _instance;
                }
            }
        }

        /// <summary>
        ///     Create a OzFeatureConfig object.
        /// </summary>
        private OzFeatureConfig() {}

        /// <summary>
        ///     The object to be locked.
        /// </summary>
        private static readonly object _sync = new object();
    }
}
