/*
 * Carries the data sent when a call is created, finishes or changes state. The constructor reads
 * the call ID, the caller's and callee's extension IDs and the caller ID from the session, while
 * the state string comes from the code creating the notification.
 */
using Ozeki.Common;
using Ozeki.VoIP;

namespace Ozeki.OzML.Notifications
{
    [OzA_Api_NotificationDescription(NotificationType, "Sent when a call in the system created, finished or changes state.", OzApi_CommandCategory.ThirdPartyCallControl)]
    public class SessionChangedNotification : OzApi_CommandResultNotification
    {
        public const string NotificationType = "CallChanged";

        /// <summary>
        /// The session, its CallerInfo with Owner and DialInfo, and its CalleeInfo with Owner are
        /// all dereferenced, so each must be set. CallState is stored without being checked against
        /// the states listed in its description.
        /// </summary>
        public SessionChangedNotification(ISession session, string state)
        {
			NotificationName = NotificationType;
            CallId = session.SessionID;
            Caller = session.CallerInfo.Owner.ExtensionID;
            CallerId = session.CallerInfo.DialInfo.CallerID;
            Callee = session.CalleeInfo.Owner.ExtensionID;
            CallState = state;
        }

        [OzA_Api_Param("CallState", "Current state of the call. Call state can be Ringing, Hold, Transferred, InCall, Busy, Cancelled, Error or Completed.", "InCall")]
        public string CallState
        {
            get;
            set;
        }

        [OzA_Api_Param("CallId", "Call ID of the call.", "535ab3")]
        public string CallId
        {
            get;
            set;
        }

        [OzA_Api_Param("Caller", "Extension where the call originates from.", "200")]
        public string Caller
        {
            get;
            set;
        }

        [OzA_Api_Param("CallerId", "Caller who initiated the call.", "200")]
        public string CallerId
        {
            get;
            set;
        }


        [OzA_Api_Param("Callee", "The called extension in this call.", "300")]
        public string Callee
        {
            get;
            set;
        }
    }
}
