namespace Ozeki
{
    /// <summary>
    /// The HTTP API: the HTTP user type and the command list (OzApi_Commands) that other features
    /// add their API commands to.
    /// </summary>
    [OzA_NiceTypeName("HttpApi")]
    public class OzFeatureHttpApi : OzFeature
    {
        static OzFeatureHttpApi _instance;
        static readonly object _sync = new object();

        public static OzFeatureHttpApi Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                            _instance = new OzFeatureHttpApi();
                    }
                }
                return _instance;
            }
        }

        private OzFeatureHttpApi()
        {
        }

        protected override void DoInitialize()
        {
        }

        /// <summary>
        /// HTTP users can be created among the users and applications; as service users they log
        /// in through the network user authentication provider.
        /// </summary>
        protected override void DoRegisterTypes()
        {
            OzTypeSelector_Reg<IOzSMSApplication>.RegisterType(typeof(OzC_HttpUser));
        }
    }
}
