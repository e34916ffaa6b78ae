/*
 * Acts as the client-side singleton store of friendships, persisted under the P2P store, with
 * FriendManager bound to the client's friend manager. It allows a friendship to be created only
 * when one of the two friends is a local user with a configured chat account. Each addition or
 * removal is forwarded to the chat accounts of both sides, so each side is told about the other.
 */
using System.Linq;
using System.Linq.Expressions;

namespace Ozeki {
	public class OzFriendshipManagerOfClient: OzFriendshipManager {
		static OzFriendshipManagerOfClient _instance = null;

		/// <summary>
		/// The log message explains a refusal when neither side qualifies.
		/// </summary>
		protected override bool isFriendshipCreationAllowed(OzFriend friend1, OzFriend friend2) {
			if (isFriendshipCreationAllowedBy(friend1)) return true;
			if (isFriendshipCreationAllowedBy(friend2)) return true;
			OzLogger.Log(OzFeatureP2P.Instance.LogSource,LogLevel.Info,"Friendship request blocked because none of the users have remote friendship power. " + friend1.ToString() + " * " + friend2.ToString());
			return false;
		}
		private bool isFriendshipCreationAllowedBy(OzFriend friend) {
			// A StationID of "%" or this computer's StationID counts as local. Any other station
			// disqualifies the friend.
			if (friend.StationID != "%" && friend.StationID != OzFeatureMyComputer.StationID) {
				return false;
			}
			// The friend also needs a chat account whose NameAtDomain equals the friend's
			// ConnectionID.
			if (OzChatAccountManager.Instance.Select().Where(x => x.NameAtDomain == friend.ConnectionID).Query().Count == 0) {
				return false;
			}
			return true;
		}
		/// <summary>
		/// A friend paired with itself, or a pair that already exists, counts as success without
		/// creating anything. The method returns false only when creation is refused.
		/// </summary>
		public bool UpdateFriendship(OzFriend f1, OzFriend f2) {
			if (f1.Matches(f2)) return true;
			if (this.FriendShipExists(f1,f2))  return true;
			bool newlyCreated;
			if (this.FindOrCreateFriendship(f1,f2,out newlyCreated) == null) return false; // friendship is not allowed to be created
			return true;
		}

		/// <summary>
		/// The friends are looked up in the client friend manager, and each side's chat account, if
		/// there is one, is told about the other side.
		/// </summary>
		protected override void CallOnFriendshipAdded(OzFriendship friendShip) {
			OzFriend f1 = OzFriendManagerOfClient.Instance.Get(friendShip.Friend1);
			OzFriend f2 = OzFriendManagerOfClient.Instance.Get(friendShip.Friend2);
			callFriendAddedEvents(f1,f2);
			callFriendAddedEvents(f2,f1);
		}

		/// <summary>
		/// Only the first chat account that matches friend1 is notified. A friend with no local
		/// account is skipped.
		/// </summary>
		void callFriendAddedEvents(OzFriend friend1,OzFriend friend2) {
			var chatAccounts = OzChatAccountManager.Instance.Select().Where(x => x.ToFriend().Matches(friend1)).Query();
			if (chatAccounts.Count == 0) return;
			chatAccounts[0].CallOnFriendAdded(friend2);
			chatAccounts[0].CallOnFriendListUpdated();
		}
		
		protected override void CallOnFriendshipRemoved(OzFriendship friendShip) {
			OzFriend f1 = OzFriendManagerOfClient.Instance.Get(friendShip.Friend1);
			OzFriend f2 = OzFriendManagerOfClient.Instance.Get(friendShip.Friend2);
			// If either friend is no longer known to the friend manager, no removal notification
			// is sent.
			if (f1 == null || f2 == null) return;
			callFriendDeletedEvents(f1,f2);
			callFriendDeletedEvents(f2,f1);
		}

		void callFriendDeletedEvents(OzFriend friend1, OzFriend friend2) {
			var chatAccounts = OzChatAccountManager.Instance.Select().Where(x => x.ToFriend().Matches(friend1)).Query();
			if (chatAccounts.Count == 0) return;
			chatAccounts[0].CallOnFriendRemoved(friend2);
			chatAccounts[0].CallOnFriendListUpdated();
		}



		/// <summary>
		/// Creates the instance on first access.
		/// </summary>
		public static OzFriendshipManagerOfClient Instance {
			get {
				if (_instance == null) OzFriendshipManagerOfClient.CreateInstance();
				return OzFriendshipManagerOfClient._instance;
			}
		}
		static readonly object _sync = new object();
		/// <summary>
		/// The second check inside the lock stops two threads that both passed the first check from
		/// each creating an instance.
		/// </summary>
		public static void CreateInstance() {
			if (OzFriendshipManagerOfClient._instance!=null) return;
			lock(OzFriendshipManagerOfClient._sync) {
				if (OzFriendshipManagerOfClient._instance!=null) return;
				OzFriendshipManagerOfClient._instance = new OzFriendshipManagerOfClient();
			}
		}

		/// <summary>
		/// Registers this as the default manager for OzFriendship, binds FriendManager before any
		/// lookup can need it, and makes the store persistent.
		/// </summary>
		private OzFriendshipManagerOfClient() {
			this.Name = "Friendships at client";
			OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzFriendship),this,true);
			this.FriendManager = OzFriendManagerOfClient.Instance;
			this.MakePersistent("P2P","P2P_FriendshipsAtClient","FriendShip_");
		}
	}
}
