/*
 * Business feature singleton: one lazily created instance that creates a log source named
 * "Business", declares the background feature as its dependency, and assigns the type selector
 * classes for business task types, business event types and activities when types are registered.
 * Its initialize, start and stop steps do nothing.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("Business")]
    public class OzFeatureBusiness : OzFeature
    {
        private static OzFeatureBusiness _instance;
        private static readonly object _sync = new object();

        public static OzFeatureBusiness Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both passed the outer test from each
                // creating an instance.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzFeatureBusiness();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzFeatureBusiness() : base()
        {
            M.LogSource = OzLogSource.Create("Business");
        }

        protected override void DoInitialize()
        {
        }

        protected override OzFeature[] DoGetDependencies()
        {
            return new OzFeature[] { OzFeatureBackground.Instance };
        }

        protected override void DoRegisterTypes()
        {
            OzEntityDescription<OzBusinessTaskType>.Get.TypeSelector = typeof(OzTypeSelectorBusinessTaskType);
            OzEntityDescription<OzBusinessEventType>.Get.TypeSelector = typeof(OzTypeSelectorBusinessEventType);
            OzEntityDescription<OzActivity>.Get.TypeSelector = typeof(OzGPC_TypeSelector_Activity);
        }

        protected override void DoStart()
        {
        }

        protected override void DoStop()
        {
        }
    }
}
