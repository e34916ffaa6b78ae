/*
 * Forwards messages that have no recipient connection to every friend of the sender, then falls
 * back to the inherited routing checks. Unlike the base interceptor, it does not complete the
 * message fields or check for a friendship before routing. It also parses the recipient from
 * ToConnection only.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Forward out to subscriber friends")]
    [DataContract(Name = "OzPowerChat_ForwardOutToNetwork_FriendsAsSubscribers", Namespace = "Ozeki")]
    public class OzPowerChat_ForwardOutToNetwork_FriendsAsSubscribers : OzPowerChat_ForwardOutToNetwork
    {
        

        protected override void setupMsgInterceptor()
        {
            C.Msg.RegisterOutInterceptor(
                new OzMessageInterceptor(
                    "PowerChat/Out/ForwardToNetwork/RemoteUsers",
                    OutInterceptorForRemoteUsers
                )
            );
        }

        private bool OutInterceptorForRemoteUsers(OzMessageDeliveryTask task)
        {
            if(intercept_ForwardTo_AllFriends(task, out bool isIntercepted))
                return isIntercepted;

            if (string.IsNullOrEmpty(task.Message.ToConnection))
                return false;

            CyneTraStrings.GetUsernameAndDomainAndStation(task.Message.ToConnection, out string touser, out string todomain, out string tostation);

            if (intercept_To_LocalhostDomain(task, touser, todomain, tostation, out isIntercepted))
                return isIntercepted;

            if (intercept_To_LocalStation(task, touser, todomain, tostation, out isIntercepted))
                return isIntercepted;

            if (intercept_To_SpecificStation(task, touser, todomain, tostation, out isIntercepted))
                return isIntercepted;

            if (intercept_To_Domain(task, touser, todomain, tostation, out isIntercepted))
                return isIntercepted;

            return false;
        }

        /// <summary>
        /// Builds the sender as a friend from the From fields. If that sender has friends and the
        /// message names no ToConnection, every availability of every friend receives a copy, found
        /// with no station filter. A sender with no friends, or a message with a ToConnection, is
        /// left to the rest of the chain.
        /// </summary>
        private bool intercept_ForwardTo_AllFriends(OzMessageDeliveryTask task, out bool isIntercepted)
        {
            

            isIntercepted = false;
            OzFriend myFriend = CAsFriend();

            var friend = new OzFriend(task.Message.FromConnection, task.Message.FromAddress, task.Message.FromStation);
            var friends = OzFriendshipManagerOfClient.Instance.GetFriendsOf(friend);

            if (friends.Count == 0)
                return false;

            if (!string.IsNullOrEmpty(task.Message.ToConnection))
                return false;

            isIntercepted = true;
            foreach(var f in friends)
            {
                var avs = OzAvailabilityManagerOfClient.Instance.GetAvailability(f.ConnectionID, "", f.Address);
                foreach (var av in avs)
                    sendIntreceptedMessage(task.Message, av);
            }

            return true;

        }
    }

}
