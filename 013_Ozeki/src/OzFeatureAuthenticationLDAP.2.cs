/*
 * Feature singleton that makes the LDAP authentication provider available. It depends on the
 * general authentication feature, and when asked to register types it adds the provider type both
 * to that feature's provider list and to the provider type selector. Its initialize, start, stop
 * and redirection hooks are empty.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("Authentication LDAP")]
    public class OzFeatureAuthenticationLDAP : OzFeature
    {
        private static readonly object _sync = new object();
        private static OzFeatureAuthenticationLDAP _instance;

        protected override void DoInitialize()
        {
        }

        protected override void DoStart()
        {
        }

        protected override void DoStop()
        {
        }

        protected override void DoAddSitemapNodes()
        {
            SetupRedirections();
        }

        #region Redirections

        private void SetupRedirections()
        {
        }

        #endregion

        protected override void DoRegisterTypes()
        {
            OzFeatureAuthentication.AddAuthenticationProviderType(typeof(OzAuthenticationProviderLDAP));
            OzTypeSelector_Reg<OzAuthenticationProvider>.RegisterType(typeof(OzAuthenticationProviderLDAP));
        }

        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[] { OzFeatureAuthentication.Instance };
        }

        /// <summary>
        /// Double-checked creation under a static lock, so concurrent first reads share one
        /// instance; the protected constructor leaves only subclasses able to create more.
        /// </summary>
        public static OzFeatureAuthenticationLDAP Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                lock (_sync)
                {
                    if (_instance != null)
                        return _instance;

                    _instance = new OzFeatureAuthenticationLDAP();
                    return _instance;
                }
            }
        }

        protected OzFeatureAuthenticationLDAP()
        { }
    }
}
