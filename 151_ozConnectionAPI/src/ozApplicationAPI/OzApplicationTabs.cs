namespace ozApplicationAPI {

    // names of the tabs of the host's service configuration form, as OnGetConfigFormTabVisibility gets them
    public static class OzApplicationTabs {
        public const string General = "General";
        public const string ServicePeriod = "ServicePeriod";
        public const string Logging = "Logging";
        public const string Advanced = "Advanced";
    }
}
