namespace Ozeki
{
    /// <summary>
    /// The tunnels of this station's tunnel listener: leg A, the connections accepted locally and carried to the relay (not stored).
    /// </summary>
    public class OzTunnelInManager : OzItemManager<OzControlledTunnel>
    {
        private static readonly object _sync = new object();
        private static OzTunnelInManager _instance;

        public static OzTunnelInManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzTunnelInManager();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzTunnelInManager()
        {
            Name = "Incoming tunnels";
        }
    }
}
