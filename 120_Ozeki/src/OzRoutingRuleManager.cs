using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The routing rules of the system, in the order the router tries them. It is the default
    /// manager of routing rules and keeps them on disk.
    /// </summary>
    [OzA_NiceTypeName("Routes")]
    [DataContract(Name = "OzRoutingRuleManager", Namespace = "Ozeki")]
    public class OzRoutingRuleManager : OzItemManagerOrdered<OzRoutingRule>
    {
        private static OzRoutingRuleManager _instance;
        private static readonly object _sync = new object();

        public static OzRoutingRuleManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            var m = new OzRoutingRuleManager();
                            _instance = m;
                            m.MakePersistent("Communication", "Routing", "Route_");
                        }
                    }
                }
                return _instance;
            }
        }

        private OzRoutingRuleManager()
        {
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzRoutingRule), this, true);
            // The router works from a copy of the rules: each change of the table renews it.
            OnItemsLoaded += (sender, e) => OzRouter.UpdateCache(this);
            OnModified += (sender, e) => OzRouter.UpdateCache(this);
        }

        public override string ToString()
        {
            return "Routing rule manager";
        }
    }
}
