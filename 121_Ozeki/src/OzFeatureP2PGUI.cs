/*
 * Wires the peer-to-peer GUI feature into the feature lifecycle. Initialization adds the content
 * viewer filter to the web GUI server. Start launches the saved password key manager and queues a
 * background CPU job that queries local conversations. Stop shuts the key manager down. The single
 * instance has a private constructor and is created under a double-checked lock.
 */
namespace Ozeki {
  internal class OzFeatureP2PGUI : OzFeature {
    private static readonly object _sync = new object();

    private static OzFeatureP2PGUI _instance;

    protected override void DoInitialize() {
      OzWebserverGui.Instance.InsertFilter(OzHttpRequestFilterContentViewer.Instance);
    }

    protected override void DoStart() {
      OzSavedPasswordKeyManager.Instance.Start();
      // The query runs as an async background job, so DoStart returns without waiting for the
      // conversations to load.
      OzFeatureBackground.Instance.BackgroundThreadCPUAsync.RunJobAsync("OzFeatureP2PGUI/loadConversation", loadConversation);
    }

    protected override void DoStop() {
      OzSavedPasswordKeyManager.Instance.Stop();
    }

    private void loadConversation() {
      OzConversationManagerLocal.Instance.Select().Query();
    }

    public static OzFeatureP2PGUI Instance {
      get {
        if (_instance != null) {
          return _instance;
        }
        lock (_sync) {
          if (_instance != null) {
            return _instance;
          }
          _instance = new OzFeatureP2PGUI();
        }
        return _instance;
      }
    }

    private OzFeatureP2PGUI() { 
    }
  }
}
