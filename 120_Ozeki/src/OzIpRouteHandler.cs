using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Reads the operating system's route table; the platform loader installs its implementation
    /// with SetInstance (OzIpRoutingTable answers with empty lists while there is none).
    /// </summary>
    public abstract class OzIpRouteHandler
    {
        public static OzIpRouteHandler Instance { get; private set; }

        protected static void SetInstance(OzIpRouteHandler instance)
        {
            Instance = instance;
        }

        public abstract List<OzIpRoutingEntry> GetActiveRoutes();

        public abstract List<OzIpRoutingEntry> GetActiveIpv4Routes();

        public abstract List<OzIpRoutingEntry> GetActiveIpv6Routes();
    }
}
