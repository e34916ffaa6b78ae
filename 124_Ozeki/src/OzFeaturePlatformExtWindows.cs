namespace Ozeki
{
    /// <summary>
    /// Marks that the Windows platform parts (Loader_Windows) are loaded; their services are taken
    /// over in the loader's CreateTypes.
    /// </summary>
    [OzA_NiceTypeName("Windows platform extension")]
    public class OzFeaturePlatformExtWindows : OzFeature
    {
        private static OzFeaturePlatformExtWindows _instance = null;
        private static readonly object _sync = new object();

        public static OzFeaturePlatformExtWindows Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                lock (_sync)
                {
                    if (_instance != null)
                        return _instance;

                    _instance = new OzFeaturePlatformExtWindows();

                    return _instance;
                }
            }
        }

        protected OzFeaturePlatformExtWindows()
        {
        }
    }
}
