using System.Collections.Generic;
using System.Text;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Mutable routing input. Re-routes copy it with Clone, sharing some members by reference.
    /// </summary>
    public class RouteParams
    {
        /// <summary>
        /// The source extension
        /// </summary>
        public IExtensionBase SourceExtension { get; set; }

        /// <summary>
        /// ID of the source extension
        /// </summary>
        public string SourceExtensionID => SourceExtension.ExtensionID;

        /// <summary>
        /// The initial dial information
        /// </summary>
        public DialInfo SourceInitialDialInfo { get; set; }

        /// <summary>
        /// The dial information
        /// </summary>
        public DialInfo DialInfo { get => Dialed.DialInfo; }

        /// <summary>
        /// Destination to route
        /// </summary>
        public Destination Dialed { get; set; }

        /// <summary>
        /// State of the routing mechanism.
        /// </summary>
        public RoutingState RouteState { get; set; }

        /// <summary>
        /// Ids of the call's routing tree.
        /// </summary>
        public SessionIds SessionIds { get; set; }

        /// <summary>
        /// Error to respond in case of target destination is unreachable.
        /// </summary>
        public RoutingErrorResponse Error { get; set; }

        /// <summary>
        /// Previous routing result.
        /// </summary>
        public RoutingResult PrevResult { get; set; }

        /// <summary>
        /// Preexisting route set.
        /// When re-INVITE arrives destinations in transfers are added to this list
        /// so the routing mechanism considers this destinations already passed routing.
        /// </summary>
        public List<Destination> PreExistingRouteSet { get; private set; }

        /// <summary>
        /// If <value>true</value> it is an incoming call from network,
        /// otherwise it is an outgoing call from application.
        /// </summary>
        public bool IsIncomingCall { get; set; }

        /// <summary>
        /// If call is transferred, the caller to transfer.
        /// </summary>
        public ISessionCall Transferee { get; set; }

        /// <summary>
        /// Previous dialed destination by dialplan.
        /// </summary>
        public Destination PrevDialedDestination { get; set; }

        /// <summary>
        /// Returns <value>true</value> if call is transferred
        /// using Replaces header on SIP level.
        /// </summary>
        public bool IsTransferredCall => Transferee != null;

        /// <summary>
        /// The default error is 404 Not Found until routing sets another.
        /// </summary>
        public RouteParams()
        {
            PreExistingRouteSet = new List<Destination>();
            Error = new RoutingErrorResponse(ResponseCodes.NotFound);
        }

        internal static RouteParams FromSIPCall(ISessionCall caller)
        {
            var routeParams = new RouteParams();
            routeParams.SourceExtension = caller.Owner;
            routeParams.SourceInitialDialInfo = caller.DialInfo;
            routeParams.Dialed = new Destination(caller.DialInfo);
            return routeParams;
        }

        /// <summary>
        /// The route set list and SessionIds are shared with the copy, not copied. Dialed is deep
        /// cloned so later changes do not reach the earlier pass.
        /// </summary>
        internal RouteParams Clone(RoutingState state, RoutingErrorResponse error)
        {
            RouteParams copy = new RouteParams();
            copy.Error = error;
            copy.RouteState = state;
            copy.PreExistingRouteSet = PreExistingRouteSet;
            copy.IsIncomingCall = IsIncomingCall;
            copy.Transferee = Transferee;
            copy.Dialed = Dialed.Clone();
            copy.SessionIds = SessionIds;
            copy.SourceInitialDialInfo = SourceInitialDialInfo;
            copy.SourceExtension = SourceExtension;
            copy.PrevResult = PrevResult;
            copy.PrevDialedDestination = PrevDialedDestination;

            return copy;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Source:" + SourceExtensionID);

            if (SourceInitialDialInfo != null)
            {
                sb.Append(" Dialed:" + SourceInitialDialInfo.ToString().Trim());
            }

            // Compared by reference, so a separate but equal dial info object is still printed.
            if (DialInfo != SourceInitialDialInfo)
            {
                sb.Append(" Current:" + DialInfo.ToString());
            }

            if (IsIncomingCall)
            {
                sb.Append(" [Incoming] ");
            }
            else
            {
                sb.Append(" [Outgoing] ");
            }

            sb.Append("State:" + OzA_NiceTypeName.Get(RouteState));

            if (IsTransferredCall)
            {
                sb.Append(" [Transferred call]");
                if (Transferee != null)
                {
                    sb.Append(" Transferring:" + Transferee.ToString());
                }
            }

            if (SessionIds != null)
            {
                sb.Append(" Session ID:" + SessionIds.MasterSessionId);
            }

            return sb.ToString();
        }
    }
}
