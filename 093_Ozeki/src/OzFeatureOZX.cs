/*
 * Single shared feature that registers the OZX user, service and client types with their type
 * selectors and installs network-user authentication. It declares the authentication, background
 * and communication features as its dependencies.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("OzFeatureOZX")]
    public class OzFeatureOZX : OzFeature
    {
        /// <summary>
        /// Created lazily by Instance; the protected constructor keeps other code from making
        /// instances.
        /// </summary>
        private static OzFeatureOZX _instance;
        private static readonly object _sync = new object();

        protected OzFeatureOZX()
        {
        }

        protected override void DoRegisterTypes()
        {
            OzTypeSelector_Reg<OzUser>.RegisterType(typeof(OzC_NetworkUserOZX));
            OzTypeSelector_Reg<IOzSMSApplication>.RegisterType(typeof(OzC_NetworkUserOZX));
            OzTypeSelector_Reg<OzSrv>.RegisterType(typeof(OzSrv_OZX));
            OzTypeSelector_Reg<IOzSMSNetConnection>.RegisterType(typeof(OzC_OZXClient));
            OzAuthenticationProviderNetworkUser.InstallIfNotInstalled();
        }

        protected override void DoInitialize()
        {
            // Initialization only hands control to the message factory.
            OzMessageFactory.TakeOver();
        }

        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[3]
            {
                OzFeatureAuthentication.Instance,
                OzFeatureBackground.Instance,
                OzFeatureCommunication.Instance
            };
        }

        /// <summary>
        /// Double-checked locking: the quick unlocked check serves later calls, and the second
        /// check inside the lock stops two threads that both saw null from each creating an
        /// instance.
        /// </summary>
        public static OzFeatureOZX Instance
        {
            get
            {
                if (OzFeatureOZX._instance != null)
                    return OzFeatureOZX._instance;
                lock (OzFeatureOZX._sync)
                {
                    if (OzFeatureOZX._instance != null)
                        return OzFeatureOZX._instance;
                    OzFeatureOZX._instance = new OzFeatureOZX();
                    return OzFeatureOZX._instance;
                }
            }
        }
    }
}
