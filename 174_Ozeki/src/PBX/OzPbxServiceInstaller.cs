/*
 * Makes sure the PBX service exists once any connection needs it. Start subscribes to the
 * connection manager's load and add events, then checks the connections already present. Each
 * connection that is a numbered PBX extension or a VoIP telephone leads to the install path, and a
 * flag cuts that path short after it first succeeds. Stop only unsubscribes and keeps the flag.
 */
using System.Linq;

namespace Ozeki.PBX
{
    public class OzPbxServiceInstaller
    {
        public static OzPbxServiceInstaller Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzPbxServiceInstaller();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzPbxServiceInstaller()
        {

        }

        public void Start()
        {
            // Subscribing before the scan means a connection added after the scan still raises
            // OnItemAdded.
            subscribreConnectionManagerEvents();
            installPBXServiceIfConnectionManagerContainsPBXExtension();
        }

        public void Stop()
        {
            unSubscribreConnectionManagerEvents();
        }

        private void subscribreConnectionManagerEvents()
        {
            OzConnectionManager.Instance.OnItemsLoaded += ConnectionManager_OnItemLoaded;
            OzConnectionManager.Instance.OnItemAdded += ConnectionManager_OnItemAdded;
        }

        private void unSubscribreConnectionManagerEvents()
        {
            OzConnectionManager.Instance.OnItemsLoaded -= ConnectionManager_OnItemLoaded;
            OzConnectionManager.Instance.OnItemAdded -= ConnectionManager_OnItemAdded;
        }

        private void ConnectionManager_OnItemLoaded(object sender, OzEventArgs<IEnumerable<OzC>> e)
        {
            foreach (var item in e.Item)
            {
                if (isPBXRequired(item))
                {
                    // This can run for many items in one load; after the first, the flag makes
                    // each call return at once.
                    installPBXServiceIfNotInstalled();
                }
            }
        }

        private void ConnectionManager_OnItemAdded(object sender, OzEventArgs<OzC> e)
        {
            if (isPBXRequired(e.Item))
            {
                installPBXServiceIfNotInstalled();
            }

            // A service extension added later is connected as the PBX connects those it holds at its start.
            if (e.Item is OzC_PbxExtension_Service)
            {
                e.Item.Connect();
            }
        }

        private void installPBXServiceIfNotInstalled()
        {
            if (_pbxServiceInstalled)
            {
                return;
            }

            // When the service manager already holds an OzSrv_Pbx, the flag is set and nothing
            // more is done.
            var existing = OzSrvManager.Instance.Select().Where(x => x is OzSrv_Pbx).First();
            if (existing != null)
            {
                _pbxServiceInstalled = true;
                return;
            }

            installPBXService();
        }

        private void installPBXService()
        {
            // Reading OzSrv_Pbx.Instance is the whole install step; the flag is set afterwards so
            // later calls skip it.
            var pbxService = OzSrv_Pbx.Instance;
            _pbxServiceInstalled = true;
        }

        private void installPBXServiceIfConnectionManagerContainsPBXExtension()
        {
            var connections = OzConnectionManager.Instance.Select().Where(x => isPBXRequired(x)).First();
            if (connections == null)
            {
                return;
            }

            installPBXServiceIfNotInstalled();
        }

        private bool isPBXRequired(OzC x)
        {
            // Two kinds of connection need the PBX: any that implements IOzPbxExtensionWithNumber
            // and any OzC_TelephoneVoIP.
            if (x is IOzPbxExtensionWithNumber)
            {
                return true;
            }

            if (x is OzC_TelephoneVoIP)
            {
                return true;
            }

            return false;
        }

        private static OzPbxServiceInstaller _instance;
        private static readonly object _sync = new object();
        /// <summary>
        /// Kept per instance and never reset, so after one install the install path is skipped even
        /// across Stop and Start.
        /// </summary>
        private bool _pbxServiceInstalled;
    }
}
