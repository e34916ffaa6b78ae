/*
 * A feature singleton that makes the testing component types selectable and hooks test
 * interception into the admin connection. DoRegisterTypes registers the loopback and tester
 * connections as both SMS network connections and chat accounts, and registers the tester user as
 * an SMS application. The SMS base feature is its only dependency. DoStart gives
 * OzPowerTestIntercept to the 'admin@localhost' connection when that connection exists, so
 * '_OZ_TEST_' commands it sends are handled by OzTests.
 */
using OzA = Ozeki.OzAnnotation; 
namespace Ozeki
{
    [OzA_NiceTypeName("SMS Testing")]
    public class OzFeatureSMSTesting : OzFeature
    {

        #region Singleton

        private static OzFeatureSMSTesting _instance;
        private static readonly object _sync = new object();

        public static OzFeatureSMSTesting Instance
        {

            get
            {
                // Double-checked locking: the unlocked check skips the lock once the instance
                // exists, and the recheck inside the lock stops two threads that both saw null
                // from each creating an instance.
                if (_instance != null)
                    return _instance;

                lock (_sync)
                {
                    if (_instance != null)
                        return _instance;

                    _instance = new OzFeatureSMSTesting();
                    return _instance;
                }
            }
        }

        #endregion

        protected override void DoInitialize()
        {
        }

        protected override void DoRegisterTypes()
        {
            OzTypeSelector_Reg<IOzSMSNetConnection>.RegisterType(typeof(OzC_LoopbackConnection));
            OzTypeSelector_Reg<IOzChatAccount>.RegisterType(typeof(OzC_LoopbackConnection));

            OzTypeSelector_Reg<IOzSMSNetConnection>.RegisterType(typeof(OzC_TesterConnection));
            OzTypeSelector_Reg<IOzChatAccount>.RegisterType(typeof(OzC_TesterConnection));

            OzTypeSelector_Reg<IOzSMSApplication>.RegisterType(typeof(OzC_TesterUser));
        }

        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[] { OzFeatureSMSBase.Instance };
        }

        protected override void DoStart()
        {
            if (!OzConnectionManager.Instance.ContainsKey("admin@localhost"))
                return;

            OzConnectionManager.Instance["admin@localhost"].CreatePower(typeof(OzPowerTestIntercept));
        }

        protected override void DoStop()
        {

            return;
        }



        #region Initialization

        protected OzFeatureSMSTesting()
        {
        }

        #endregion

    }
}
