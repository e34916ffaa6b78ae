using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Starts and stops the chat domain services (OzSrvChat) of this station together with the
    /// P2P server feature: on start the services set to start on startup are connected, on stop
    /// every running one is disconnected.
    /// </summary>
    public class OzSrvP2PManager
    {
        private static readonly object _sync = new object();
        private static OzSrvP2PManager _instance;

        public static OzSrvP2PManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    CreateInstance();
                }
                return _instance;
            }
        }

        public static void CreateInstance()
        {
            if (_instance != null) return;
            lock (_sync)
            {
                if (_instance != null) return;
                _instance = new OzSrvP2PManager();
            }
        }

        private OzSrvP2PManager()
        {
        }

        public void StartLocalP2PServices()
        {
            // On first launch the station's own chat domain "localhost" is installed: its domain
            // controller and relay are what local chat accounts connect to.
            if (!OzSrvManager.Instance.Select().Contains(x => x is OzSrvChat))
                OzSrvManager.Instance.AddWithoutStart(new OzSrvChat { Name = "localhost" });
            foreach (var srv in OzSrvManager.Instance.Select().Where(x => x is OzSrvChat && x.ConnectOnStartup).Query())
            {
                srv.Connect();
            }
        }

        public void StopLocalP2PServices()
        {
            foreach (var srv in OzSrvManager.Instance.Select().Where(x => x is OzSrvChat).Query())
            {
                srv.Disconnect();
            }
        }
    }
}
