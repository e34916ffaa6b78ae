/*
 * Carries the data sent when an incoming call needs a routing decision. The constructor flattens a
 * RouteInfo into plain strings: the caller's displayed ID and extension, the number first dialed,
 * the number most recently dialed, the extension tried last and the route state.
 */
using Ozeki.VoIP;

namespace Ozeki.OzML.Notifications
{
    [OzA_Api_NotificationDescription(NotificationType, "Sent when a call routing decision has to be made on incoming calls. OZML reponse sent to this request can specify a destination, otherwise the dialplan will be used to route the call. The target URL is set in the HTTP API configuration.", OzApi_CommandCategory.Routing)]
    public class RoutingInterceptionNotification : OzApi_CommandResultNotification
    {
        public const string NotificationType = "RoutingInterception";

        /// <summary>
        /// Every path except PrevDialedDestination is dereferenced directly, so routeInfo and its
        /// DialInfo, SourceExtension, SourceInitialDialInfo and State must all be set. When there
        /// is no previous destination, LastCalledExtension is null.
        /// </summary>
        public RoutingInterceptionNotification(RouteInfo routeInfo)
        {
			NotificationName = NotificationType;
            CallerID = routeInfo.DialInfo.CallerID;
            CallerExtension = routeInfo.SourceExtension.ExtensionID;
            // The original number comes from the initial dial info and the last number from the
            // current one, so the two differ only once the route's current dial info has moved
            // away from the first.
            OriginalDialedNumber = routeInfo.SourceInitialDialInfo.Dialed;
            LastDialedNumber = routeInfo.DialInfo.Dialed;
            LastCalledExtension = routeInfo.PrevDialedDestination?.ExtensionID;
            // The state is sent as the string its ToString gives.
            LastCallState = routeInfo.State.ToString();
        }

        [OzA_Api_Param("CallerID", "Displayed ID of the extension who made the call", "100")]
        public string CallerID
        {
            get;
            set;
        }

        [OzA_Api_Param("OriginalDialedNumber", "The dialed number which the caller originally called.", "200")]
        public string OriginalDialedNumber
        {
            get;
            set;
        }

        [OzA_Api_Param("LastDialedNumber", "The dialed number of the last call.", "200")]
        public string LastDialedNumber
        {
            get;
            set;
        }

        [OzA_Api_Param("LastCalledExtension", "Extension which called and before the call did not estableshed.", "300")]
        public string LastCalledExtension
        {
            get;
            set;
        }

        [OzA_Api_Param("LastCallState", "The last known state of the call when a routing decision need to be made. Call state can be Calling, NoAnswer, Busy, NotFound or Error", "Calling")]
        public string LastCallState
        {
            get;
            set;
        }

        [OzA_Api_Param("CallerExtension", "Name of the extension who made the call", "100")]
        public string CallerExtension
        {
            get;
            set;
        }
	}
}
