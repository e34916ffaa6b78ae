/*
 * Keeps the client's friends in a persisted singleton store and in step with connections and
 * availabilities. Instance builds it lazily under a lock and then runs setup, which sets up
 * connection state for loaded friends and subscribes to deletion events of the connection and
 * availability managers. Removing a friend first removes its friendships, availability entries and
 * conversations. SafeDispose drops both subscriptions.
 */
using System.Collections.Generic;
using System.Linq;
using Ozeki.Ext.P2P;

namespace Ozeki
{
	public class OzFriendManagerOfClient : OzFriendManager
	{
		private static readonly object _sync = new object();

		private static OzFriendManagerOfClient _instance;

		protected override bool MasterAdd(OzFriend item, out string errorMessage)
		{
			return base.MasterAdd(item, out errorMessage);
		}

		/// <summary>
		/// Returns the first stored friend that Matches the argument, or null if none does; unlike
		/// FindFriend, the argument is used as given, without forking it or clearing its station.
		/// </summary>
		public OzFriend Get(OzFriend friend)
		{
			var source = Select().Where(x => x.Matches(friend));
			List<OzFriend> list = source.Query();
			if (list.Count == 0)
			{
				return null;
			}

			return list[0];
		}

		private void subscribeAvailabiltyDeleted()
		{
			OzAvailabilityManagerOfClient.Instance.OnItemDeleted += AvailabilityManager_OnItemDeleted;
		}

		private void unsubscribeAvailabiltyDeleted()
		{
			OzAvailabilityManagerOfClient.Instance.OnItemDeleted -= AvailabilityManager_OnItemDeleted;
		}

		/// <summary>
		/// Friends are removed only when the deleted availability was the last one with its
		/// connection ID and address; while another such availability remains, the friends are
		/// kept.
		/// </summary>
		private void AvailabilityManager_OnItemDeleted(object sender, OzEventArgs<OzAvailability> e)
		{
			var source = OzAvailabilityManagerOfClient.Instance.Select().Where(x => x.ConnectionID == e.Item.ConnectionID && x.Address == e.Item.Address);
			if (source.Query().Count > 0)
			{
				return;
			}

			var source2 = Select().Where(x => x.ConnectionID == e.Item.ConnectionID && x.Address == e.Item.Address);
			foreach (OzFriend item in source2.Query())
			{
				Remove(item);
			}
		}

		private void subscribeForCDeletedEvent()
		{
			OzConnectionManager.Instance.OnItemDeleted += ConnectionManager_OnItemDeleted;
		}

		private void unsubscribeFromCDeletedEvent()
		{
			OzConnectionManager.Instance.OnItemDeleted -= ConnectionManager_OnItemDeleted;
		}

		/// <summary>
		/// The friend is built from the deleted connection only to get its ID; connections that
		/// have no stored friend are ignored.
		/// </summary>
		private void ConnectionManager_OnItemDeleted(object sender, OzEventArgs<OzC> e)
		{
			OzFriend ozFriend = OzFriend.CreateFromC(e.Item);
			if (!ContainsKey(ozFriend.ID))
			{
				return;
			}
			Remove(ozFriend);
		}

		/// <summary>
		/// Dependent data (friendships, availability entries, local conversations) is removed
		/// before the base class completes the deletion and raises its event.
		/// </summary>
		protected override void CallOnItemDeleted(OzFriend friend, bool raiseEvent = true)
		{
			OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Info, "Removing friend: " + friend.ID);
			List<OzFriendship> friendshipsOf = OzFriendshipManagerOfClient.Instance.GetFriendshipsOf(friend);
			OzFriendshipManagerOfClient.Instance.Remove(friendshipsOf, true);
			OzAvailabilityManagerOfClient.Instance.RemoveAvailability(friend);
			OzConversationManagerLocal.Instance.RemoveConversations(friend);
			base.CallOnItemDeleted(friend, raiseEvent);
		}

		public static OzFriendManagerOfClient Instance
		{
			get
			{
				if (_instance == null)
				{
					CreateInstance();
				}

				return _instance;
			}
		}

		/// <summary>
		/// The outer check skips the lock once the instance exists; the inner check stops two
		/// threads that both passed it from building two managers. setup runs after the
		/// constructor, so handlers attach to a fully built instance.
		/// </summary>
		public static void CreateInstance()
		{
			if (_instance != null)
			{
				return;
			}

			lock (_sync)
			{
				if (_instance == null)
				{
					_instance = new OzFriendManagerOfClient();
					_instance.setup();
				}
			}
		}

		private OzFriendManagerOfClient()
		{
			Name = "Friends at client";
			OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzFriend), this, true);
			OzPersistenceFileConfig ozPersistenceFileConfig = CreatePersistanceFileConfig(new string[3] { "P2P", "P2P_FriendsAtClient", "Frnd_" });
			ozPersistenceFileConfig.Md5FileNames = true;
			MakePersistent(ozPersistenceFileConfig);
		}

		private void setup()
		{
			setupFriendConnectionStates();
			subscribeForCDeletedEvent();
			subscribeAvailabiltyDeleted();
		}

		/// <summary>
		/// Friends loaded from persistence get their connection state here; CallOnItemAdded does
		/// the same for friends added later.
		/// </summary>
		private void setupFriendConnectionStates()
		{
			foreach (OzFriend item in Select().Query())
			{
				item.setupConnectionState();
			}
		}

		protected override void CallOnItemAdded(OzFriend item)
		{
			item.setupConnectionState();
			base.CallOnItemAdded(item);
		}

		/// <summary>
		/// Unsubscribing first stops the singleton managers from holding and calling this manager
		/// after disposal.
		/// </summary>
		protected override void SafeDispose()
		{
			unsubscribeFromCDeletedEvent();
			unsubscribeAvailabiltyDeleted();
			base.SafeDispose();
		}
	}
}
