namespace Ozeki
{
    /// <summary>
    /// The tunnels this station opened towards a local destination on the relay's request: leg B (not stored).
    /// </summary>
    public class OzTunnelOutManager : OzItemManager<OzControlledTunnel>
    {
        private static readonly object _sync = new object();
        private static OzTunnelOutManager _instance;

        public static OzTunnelOutManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzTunnelOutManager();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzTunnelOutManager()
        {
            Name = "Outgoing tunnels";
        }
    }
}
