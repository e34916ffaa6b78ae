/*
 * Makes the database authentication provider available. At initialization it adds the provider
 * type to the authentication feature, and at type registration it registers the type with the
 * OzAuthenticationProvider type selector. Its single dependency is OzFeatureAuthentication. It is
 * a lazily created singleton.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("Database authentication provider")]
    public class OzFeatureDatabaseAuthenticationProvider : OzFeature
    {

        private static OzFeatureDatabaseAuthenticationProvider _instance = null;
        private static readonly object _sync = new object();

        protected override void DoInitialize()
        {
            OzFeatureAuthentication.AddAuthenticationProviderType(typeof(OzAuthenticationProviderDatabase));
        }

        protected override void DoRegisterTypes()
        {
            OzTypeSelector_Reg<OzAuthenticationProvider>.RegisterType(typeof(OzAuthenticationProviderDatabase));
        }

        public static OzFeatureDatabaseAuthenticationProvider Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;

                // Rechecks under the lock so that concurrent first callers all receive the same
                // instance.
                lock (_sync)
                {
                    if (_instance != null)
                        return _instance;

                    _instance = new OzFeatureDatabaseAuthenticationProvider();
                    return _instance;
                }
            }
        }

        /// <summary>
        /// The constructor is protected, so outside code reaches the feature through Instance.
        /// </summary>
        protected OzFeatureDatabaseAuthenticationProvider() : base()
        {

        }


        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[] { OzFeatureAuthentication.Instance};
        }

    }
}
