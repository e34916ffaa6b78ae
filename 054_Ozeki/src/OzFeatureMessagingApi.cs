/*
 * Provides one shared instance of a feature that declares the HTTP API feature as its dependency
 * and, when its types are registered, adds five command factories to the shared OzApi_Commands
 * registry. Its own initialization step does nothing.
 */
namespace Ozeki
{
    /// <summary>
    /// Represents the key features of the Messaging API extension that will become available after initialization. 
    /// </summary>
    [OzA_NiceTypeName("MessagingApi")]
    public class OzFeatureMessagingApi : OzFeature
    {
        static OzFeatureMessagingApi _instance;
        static readonly object _sync = new object();


        protected override void DoInitialize()
        {
        }


        /// <summary>Gets the single instance of this class.</summary>
        public static OzFeatureMessagingApi Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        // Rechecked under the lock so that threads which all passed the first
                        // check still create only one instance.
                        if (_instance == null)
                            _instance = new OzFeatureMessagingApi();
                    }
                }
                return _instance;
            }
        }


        /// <summary>
        /// Private, so Instance is the only way to get an object of this class.
        /// </summary>
        private OzFeatureMessagingApi()
        {
        }


        protected override OzFeature[] DoGetDependencies()
        {
            // Reports the HTTP API feature as the one feature this one depends on.
            return new OzFeature[] { OzFeatureHttpApi.Instance };
        }


        protected override void DoRegisterTypes()
        {
            RegisterApiCommands();
        }


        private void RegisterApiCommands()
        {
            OzApi_Commands.Instance.Add(new OzHttpApi_CommandFactory_SendMsg());
            OzApi_Commands.Instance.Add(new OzHttpApi_CommandFactory_ReceiveMsg());
            OzApi_Commands.Instance.Add(new OzHttpApi_CommandFactory_ScheduleJob());
            OzApi_Commands.Instance.Add(new OzHttpApi_CommandFactory_Authentiate());
            OzApi_Commands.Instance.Add(new OzHttpApi_CommandFactory_PublicKey());
        }
    }
}
