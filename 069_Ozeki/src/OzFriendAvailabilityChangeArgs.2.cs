/*
 * Carries a friend together with its new connection state and a text describing that state, for
 * events that report a change in a friend's availability.
 */
using System;

namespace Ozeki {
	public class OzFriendAvailabilityChangeArgs: EventArgs {
		
		public OzFriend Friend;
		public OzConnectionState ConnectionState;
		public string ConnectionStateInfo;

		/// <summary>
		/// The state text comes before the state value in the parameter order, which is the reverse
		/// of the field order.
		/// </summary>
		public OzFriendAvailabilityChangeArgs(OzFriend friend, string newStateInfo, OzConnectionState connectionState) {
			Friend = friend;
			ConnectionState = connectionState;
			ConnectionStateInfo = newStateInfo;
		}
	}
}
