namespace Ozeki
{
    /// <summary>
    /// The list of the program's item managers: a manager joins it when it is made persistent or
    /// becomes the default manager of a type, and leaves it when disposed. It only refers to the
    /// managers; they belong to no manager.
    /// </summary>
    [OzA_NiceTypeName("Item managers")]
    public class OzItemManagerManager : OzItemManager<OzItemManager>
    {
        private static readonly object _sync = new object();
        private static OzItemManagerManager _instance;

        public static OzItemManagerManager Instance
        {
            get
            {
                if (_instance != null) return _instance;
                lock (_sync)
                {
                    if (_instance == null)
                        _instance = new OzItemManagerManager();
                    return _instance;
                }
            }
        }

        private OzItemManagerManager()
        {
            Name = "Item managers";
        }

        protected override bool OwnsItems
        {
            get { return false; }
        }

        /// <summary>
        /// Adds the manager once; this list itself is not listed.
        /// </summary>
        public void Register(OzItemManager manager)
        {
            if (manager == null || manager == this || ContainsKey(manager.ID))
                return;
            Add(manager);
        }

        public void Unregister(OzItemManager manager)
        {
            if (manager == null || manager == this || !Contains(manager))
                return;
            Remove(manager, false);
        }
    }
}
