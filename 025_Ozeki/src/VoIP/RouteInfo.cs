using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Read-only view of routing state given to the dial plan and to the extension status check.
    /// </summary>
    public class RouteInfo
    {
        /// <summary>
        /// The source extension
        /// </summary>
        public IExtensionBase SourceExtension { get; private set; }

        /// <summary>
        /// The initial dial information
        /// </summary>
        public DialInfo SourceInitialDialInfo { get; private set; }

        /// <summary>
        /// Previous dialed destination by dialplan.
        /// </summary>
        public Destination PrevDialedDestination { get; private set; }

        /// <summary>
        /// The dial information
        /// </summary>
        public DialInfo DialInfo { get; private set; }

        /// <summary>
        /// Current destination to route, set from dialplan.
        /// </summary>
        public Destination DialedDestination { get; private set; }

        /// <summary>
        /// State of the routing mechanism.
        /// </summary>
        public RoutingState State { get; private set; }

        /// <summary>
        /// Ids of the current call sessions.
        /// </summary>
        public SessionIds SessionIds { get; private set; }

        /// <summary>
        /// If call is transferred, he CallInfo of the caller to transfer.
        /// </summary>
        public CallInfo Transferee { get; private set; }

        public RouteInfo()
        {
        }

        public RouteInfo(IExtensionBase sourceExtension, DialInfo sourceDialInfo, RoutingState state)
        {
            SourceExtension = sourceExtension;
            SourceInitialDialInfo = sourceDialInfo;
            DialInfo = sourceDialInfo;
            State = state;
            DialedDestination = new Destination(sourceDialInfo.Dialed);
            // This constructor starts a new session tree with a fresh ID.
            SessionIds = new SessionIds(UniqueIdGenerator.GenerateId());
        }

        internal static RouteInfo FromRouteParams(RouteParams routeParams, Destination dest = null)
        {
            var routeInfo = new RouteInfo();
            routeInfo.DialInfo = routeParams.DialInfo;
            routeInfo.SessionIds = routeParams.SessionIds;
            routeInfo.SourceInitialDialInfo = routeParams.SourceInitialDialInfo;
            routeInfo.SourceExtension = routeParams.SourceExtension;
            routeInfo.State = routeParams.RouteState;
            // A given destination wins over the dialed one; the status check uses it to see the
            // SIP-filled target.
            routeInfo.DialedDestination = dest != null ? dest : routeParams.Dialed;

            if (routeParams.PrevDialedDestination != null)
            {
                routeInfo.PrevDialedDestination = routeParams.PrevDialedDestination;
            }

            return routeInfo;
        }
    }
}
