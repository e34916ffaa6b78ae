/*
 * Routes only calls still in the Calling state, to an extension whose ID is the dialed string. A
 * re-route in any other state gets null, which ends routing. The session mode passes through
 * unchanged.
 */
namespace Ozeki.VoIP
{
    class DefaultDialplanProvider : IDialplanProvider
    {
        public string Name => "Default";

        public IDialplanResult GetDestination(RouteInfo routeInfo)
        {
            if(routeInfo.State != RoutingState.Calling)
            {
                return null;
            }

            var dest = new Destination(routeInfo.DialInfo.Dialed);
            dest.DialInfo = routeInfo.DialInfo;
            return dest;
        }

        public SessionMode GetSessionMode(IBaseCall caller, IBaseCall callee, SessionMode defaultSessionMode)
        {
            return defaultSessionMode;
        }
    }
}
