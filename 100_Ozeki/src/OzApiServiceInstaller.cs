/*
 * Makes sure an OzSrv_Api service is added to the service manager once the connection manager
 * holds an OzIApi connection. Start runs its work as a background job: it subscribes to the
 * connection manager's load and add events, then checks the connections already present. Stop
 * unsubscribes. Every install path checks the shared _apiServiceInstalled flag first, and Instance
 * lazily creates the single shared object.
 */
using System.Linq;

namespace Ozeki;

public class OzApiServiceInstaller
{
    private OzApiServiceInstaller()
    {
    }

    public void Start()
    {
        // Runs the setup through the background CPU sync runner under the job name shown, not
        // directly on the caller's thread.
        OzFeatureBackground.Instance.BackgroundThreadCPUSync.RunJobSync(
            "OzApiServiceInstaller/Start",
            startInThread);
    }

    private void startInThread()
    {
        // Subscribing before scanning the existing connections lets a connection loaded or added
        // after the scan still reach the install check.
        subscribreConnectionManagerEvents();
        installApiServiceIfConnectionManagerContainsPBXExtension();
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
        // Each OzIApi item in a loaded batch calls the install check, and calls after the first
        // one return early on the flag.
        foreach (var item in e.Item)
        {
            if (item is OzIApi)
            {
                installApiServiceIfNotInstalled();
            }
        }
    }

    private void ConnectionManager_OnItemAdded(object sender, OzEventArgs<OzC> e)
    {
        if (e.Item is OzIApi)
        {
            installApiServiceIfNotInstalled();
        }
    }

    private void installApiServiceIfNotInstalled()
    {
        // The flag is never cleared in this class, so once it is set, later events skip the
        // service lookup.
        if (_apiServiceInstalled)
        {
            return;
        }
        var query = OzSrvManager.Instance.Select();
        var item = query.Where(x => x is OzSrv_Api).First();
        if (item != null)
        {
            _apiServiceInstalled = true;
            return;
        }
        installApiService();
    }

    private void installApiService()
    {
        var service = new OzSrv_Api();
        OzSrvManager.Instance.Add(service);
        _apiServiceInstalled = true;
    }

    private void installApiServiceIfConnectionManagerContainsPBXExtension()
    {
        var query = OzConnectionManager.Instance.Select();
        var item = query.Where(x => x is OzIApi).First();
        if (item == null)
        {
            return;
        }
        installApiServiceIfNotInstalled();
    }

    private bool _apiServiceInstalled = false;
    private static readonly object _sync = new object();
    private static OzApiServiceInstaller? _instance = null;
    public static OzApiServiceInstaller Instance
    {
        get
        {
            // The outer test skips the lock once the instance exists, and the inner test stops two
            // racing threads from each constructing one.
            if (_instance == null)
            {
                lock (_sync)
                {
                    if (_instance == null)
                    {
                        _instance = new OzApiServiceInstaller();
                    }
                }
            }
            return _instance;
        }
    }
}
