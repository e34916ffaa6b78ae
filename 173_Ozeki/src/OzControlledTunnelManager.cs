namespace Ozeki
{
    /// <summary>
    /// The tunnels the relay controller of this station forwards data through (not stored: they live as long as their connections).
    /// </summary>
    public class OzControlledTunnelManager : OzItemManager<OzControlledTunnel>
    {
        private static readonly object _sync = new object();
        private static OzControlledTunnelManager _instance;

        public static OzControlledTunnelManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzControlledTunnelManager();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzControlledTunnelManager()
        {
            Name = "Relayed tunnels";
        }
    }
}
