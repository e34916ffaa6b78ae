using Ozeki.VoIP;

namespace Ozeki.PBX
{
    /// <summary>
    /// The PBX's dial plan: a dialed number is the extension of that number, as the VoIP core's
    /// DefaultDialplanProvider decides (this adds the log line). The session mode is the one the
    /// call manager is set to.
    /// </summary>
    public class OzPbxDialPlan : IDialplanProvider
    {
        static OzPbxDialPlan _instance;
        static readonly object _sync = new object();
        readonly OzLogSource _logSource;
        readonly DefaultDialplanProvider _default = new DefaultDialplanProvider();

        public static OzPbxDialPlan Instance => _instance;

        public string Name => "PBX dial plan";

        private OzPbxDialPlan(OzLogSource logSource)
        {
            _logSource = logSource;
        }

        public static OzPbxDialPlan CreateInstance(OzLogSource logSource)
        {
            lock (_sync)
            {
                if (_instance == null)
                {
                    _instance = new OzPbxDialPlan(logSource);
                }
                return _instance;
            }
        }

        public IDialplanResult GetDestination(RouteInfo routeInfo)
        {
            if (routeInfo.State != RoutingState.Calling || routeInfo.DialInfo == null || string.IsNullOrEmpty(routeInfo.DialInfo.Dialed))
            {
                return null;
            }
            OzLogger.Log(_logSource, LogLevel.Debug, "Dial plan: " + routeInfo.DialInfo + " -> extension " + routeInfo.DialInfo.Dialed);
            return _default.GetDestination(routeInfo);
        }

        public SessionMode GetSessionMode(IBaseCall caller, IBaseCall callee, SessionMode defaultSessionMode)
        {
            return _default.GetSessionMode(caller, callee, defaultSessionMode);
        }
    }
}
