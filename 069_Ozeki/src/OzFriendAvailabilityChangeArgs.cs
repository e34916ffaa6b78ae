/*
 * Event data sent when a friend's availability changes, carrying the friend, the new connection
 * state and a text description of that state.
 */
using System;

namespace Ozeki
{
    public class OzFriendAvailabilityChangeArgs : EventArgs
    {
        public OzFriend Friend;
        public OzConnectionState ConnectionState;
        public string ConnectionStateInfo;
        public OzFriendAvailabilityChangeArgs(OzFriend friend, string newStateInfo, OzConnectionState connectionState)
        {
            Friend = friend;
            ConnectionState = connectionState;
            ConnectionStateInfo = newStateInfo;
        }
    }
}
