using Ozeki.Media;
using Ozeki.VoIP;

namespace Ozeki.PBX
{
    /// <summary>
    /// The calls in progress for the Calls page: a row per session of the PBX's call manager,
    /// added when the session is created and removed when it closes.
    /// </summary>
    public class OzPbxActiveCallsManager : OzItemManager<OzPbxActiveCall>
    {
        static readonly object _sync = new object();
        static OzPbxActiveCallsManager _instance;

        public static OzPbxActiveCallsManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzPbxActiveCallsManager();
                        }
                    }
                }
                return _instance;
            }
        }

        public static void RegisterConstructorInDependencyGraph()
        {
            PBXDependencyGraph.ActiveCallsManagerConstructor = callManager => Instance.Attach(callManager);
        }

        private void Attach(ICallManager callManager)
        {
            callManager.SessionCreated += CallManager_SessionCreated;
            callManager.SessionClosed += CallManager_SessionClosed;
        }

        private void CallManager_SessionCreated(object sender, VoIPEventArgs<ISession> e)
        {
            Add(new OzPbxActiveCall(e.Item));
        }

        private void CallManager_SessionClosed(object sender, VoIPEventArgs<ISession> e)
        {
            Remove(e.Item.SessionID);
        }
    }
}
