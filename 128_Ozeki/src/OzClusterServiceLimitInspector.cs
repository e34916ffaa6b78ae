/*
 * Supplies the cluster's maximum service count from the license, through a lazily created
 * singleton whose Install triggers the lookup.
 */
namespace Ozeki
{
    public class OzClusterServiceLimitInspector
    {
        private static readonly object _sync = new object();
        private static OzClusterServiceLimitInspector _instance;
        public static int MaxServiceCount
        {
            get
            {
                // Recomputed from the license on every read and never cached, so a newly added
                // license takes effect at the next check.
                return getServiceCount();
            }
        }
        public void Install()
        {
            // The returned count is dropped; what the call does is the license lookup, which
            // through GetBestLicense adds a trial license when none exists.
            getServiceCount();
        }
        public static int getServiceCount()
        {
            // A trial license caps the count at a fixed 10, whatever the limitation says;
            // otherwise the value stored under the OzLimitationServiceCount short code is read.
            var trial = OzFeatureCluster.Instance.GetBestLicense().IsTrial;
            if (trial)
            {
                return 10;
            }
            return OzLicenseCodeManager.Instance.GetIntLimitation(OzLimitationServiceCount.GetShortCode);
        }
        public static OzClusterServiceLimitInspector Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }
                lock (_sync)
                {
                    if (_instance != null)
                    {
                        return _instance;
                    }
                    _instance = new OzClusterServiceLimitInspector();
                    return _instance;
                }
            }
        }
        protected OzClusterServiceLimitInspector() { }
    }
}
