namespace Ozeki
{
    /// <summary>
    /// The AI core: the AI model manager with its model types and the AI chat bots. Models that
    /// run on the GPU take turns through GPULock; the GPU allocations are logged in this
    /// feature's log.
    /// </summary>
    [OzA_NiceTypeName("AI")]
    public class OzFeatureAI : OzFeature
    {
        public const string IDName_AIModel = "ai_model_id";

        /// <summary>
        /// Held while a GPU model answers a request.
        /// </summary>
        public readonly object GPULock = new object();

        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[] { OzFeatureCommunication.Instance, OzFeatureBackground.Instance };
        }

        protected override void DoRegisterTypes()
        {
            OzEntityDescription md = OzEntityDescription<OzAIModel>.Get;
            md.IDName = IDName_AIModel;
            md.TypeSelector = typeof(OzTypeSelector_Reg<OzAIModel>);

            OzEntityDescription<OzC_ChatBot>.Get.TypeSelector = typeof(OzTypeSelector_Reg<OzC_ChatBot>);
            OzTypeSelector_Reg<OzC_ChatBot>.RegisterType(typeof(OzC_ChatBotAI_Chat));
            OzTypeSelector_Reg<IOzAIApplication>.RegisterType(typeof(OzC_ChatBotAI_Chat));
            OzTypeSelector_Reg<IOzSMSApplication>.RegisterType(typeof(OzC_ChatBotAI_Chat));
            // A bot is reached as a chat account of its own (the AI chat page talks to that account).
            OzPowerHost.PowerRegistrationForType(typeof(OzC_ChatBot), typeof(OzPowerAccount), OzPowerRegistrationMode.Forced);
            OzPowerHost.PowerRegistrationForType(typeof(OzC_ChatBot), typeof(OzPowerChat_ConversationHost), OzPowerRegistrationMode.Forced);
        }

        protected override void DoInitialize()
        {
            InitLogFile();
        }

        protected override void DoAddSitemapNodes()
        {
            OzFeature.RedirectDetailsPagesOfChildTypes(typeof(OzAIModel));
        }

        protected override void DoStart()
        {
            // Loads the stored models; a model is loaded into memory only when it is first used.
            OzLogger.Log(LogSource, LogLevel.Info, "AI models: " + OzAIModelManager.Instance.Count);
        }

        protected override void DoStop()
        {
            OzAIModelManager.Instance.StopAll();
        }

        private static readonly object _sync = new object();
        private static OzFeatureAI _instance;

        public static OzFeatureAI Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;
                lock (_sync)
                {
                    _instance ??= new OzFeatureAI();
                }
                return _instance;
            }
        }

        protected OzFeatureAI()
        {
        }
    }
}
