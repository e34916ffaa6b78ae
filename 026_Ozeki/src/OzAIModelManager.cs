namespace Ozeki
{
    /// <summary>
    /// The AI models of the system, kept under AI/Models.
    /// </summary>
    [OzA_NiceTypeName("AI models")]
    [OzA_Icon("OzIcon_manufacturing/040-manufacturing.svg")]
    [OzA_Description("The AI models of the system")]
    public class OzAIModelManager : OzItemManager<OzAIModel>
    {
        private static readonly object _sync = new object();
        private static OzAIModelManager _instance;

        public static OzAIModelManager Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;
                lock (_sync)
                {
                    _instance ??= new OzAIModelManager();
                }
                return _instance;
            }
        }

        protected OzAIModelManager()
        {
            Name = "AI models";
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzAIModel), this, true);
            AddConstraint_UniqueName();
            MakePersistent("AI", "Models", "Model_");
        }

        /// <summary>
        /// A model that is removed or changed is unloaded; the next request loads it again with
        /// its new settings.
        /// </summary>
        protected override void CallOnItemDeleted(OzAIModel item, bool raiseEvent = true)
        {
            item.Stop();
            base.CallOnItemDeleted(item, raiseEvent);
        }

        protected override void CallOnItemUpdated(OzAIModel item, bool raiseEvent = true)
        {
            item.Stop();
            base.CallOnItemUpdated(item, raiseEvent);
        }

        /// <summary>
        /// Unloads every model.
        /// </summary>
        public void StopAll()
        {
            foreach (var model in Select().Query())
            {
                model.Stop();
            }
        }
    }
}
