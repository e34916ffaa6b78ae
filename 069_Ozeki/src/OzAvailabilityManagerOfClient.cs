using System.Linq.Expressions;

namespace Ozeki
{
	/// <summary>
	/// Client-side availability list. It registers each added or updated user at its remote station
	/// and passes changes on to matching chat accounts and friends.
	/// </summary>
	public class OzAvailabilityManagerOfClient : OzAvailabilityManager
	{
		protected override void PerformUpdateAvailability(OzAvailability av)
		{
			// Matching chat accounts are told before matching friends.
			updateAvailabilityOfAccount(av);
			updateAvailabilityOfFriend(av);
		}

		private void registerUserAtStation(OzAvailability av)
		{
			var station = OzP2PRemoteStationManager.Instance.FindStation(av.StationID);
			// Availabilities whose station is not known are skipped without error.
			if (station == null)
				return;

			station.RegisterUser(av.ConnectionID);
		}

		protected void updateAvailabilityOfFriend(OzAvailability av)
		{
			foreach (var f in OzFriendManagerOfClient.Instance.Select().Where(x => av.Matches(x)).Query())
			{
				f.HandleAvailabilityUpdate(av);
			}
		}

		protected void updateAvailabilityOfAccount(OzAvailability av)
		{
			foreach (var a in OzChatAccountManager.Instance.Select().Where(x => x.NameAtDomain == av.ConnectionID).Query())
			{
				a.HandleAvailabilityUpdate(av);
			}
		}

		public override bool MasterAdd(OzAvailability item, OzUpdateEventType eventMode, out string errorMessage)
		{
			registerUserAtStation(item);

			return base.MasterAdd(item, eventMode, out errorMessage);
		}

		protected override void CallOnItemUpdated(OzAvailability item, bool raiseEvent = true)
		{
			registerUserAtStation(item);

			base.CallOnItemUpdated(item, raiseEvent);
		}

		/// <summary>
		/// Reconciles keys. A key already stored for the friend always wins over the one on the
		/// availability. An empty stored key is filled from the availability.
		/// </summary>
		public override void UpdateRSAKeys(OzAvailability item)
		{
			// Check the state of the Friend object.
			var friend = item.GetFriend();
			var friend2 = OzFriendManagerOfClient.Instance.FindItem(friend.ID);
			if (friend2 == null)
			{
				// Friend not known locally.
				return;
			}

			// If you don't have the other party's RSA key then take it from the availability and save it.
			if (string.IsNullOrEmpty(friend2.RSAPublicKey))
			{
				if (item.RSAPublicKeyUser != null)
				{
					friend2.RSAPublicKey = item.RSAPublicKeyUser;
					OzFriendManagerOfClient.Instance.UpdateItem(friend2);
				}
				// Returns even when the availability carries no key, so the stored key stays empty
				// until one arrives.
				return;
			}

			// If you have a key on file for the other party, then compare that with the key on the availability - if it's a match then nothing to do.
			if (item.RSAPublicKeyUser == friend2.RSAPublicKey)
				return;

			// If you have a key on file for the other party, and it does not match what's on the availability, then replace it with what's on file.
			item.RSAPublicKeyUser = friend2.RSAPublicKey;
		}

		private static readonly object _sync = new object();

		private static OzAvailabilityManagerOfClient _instance;

		public static OzAvailabilityManagerOfClient Instance
		{
			get
			{
				// Double-checked locking, so only one instance is created when several threads ask
				// at once.
				if (_instance == null)
				{
					lock (_sync)
					{
						if (_instance == null)
						{
							_instance = new OzAvailabilityManagerOfClient();
						}
					}
				}

				return _instance;
			}
		}

		protected override void ConstructorInit()
		{
			Name = "Availabilities at client";

			OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzAvailability), this, true);

			var cfg = CreatePersistanceFileConfig("P2P", "P2P_AvailabilitiesOfClient", "avatcl_");
			// Persisted file names are MD5 hashes.
			cfg.Md5FileNames = true;
			MakePersistent(cfg);

			// Unsubscribed in DisposeInit. Keep the two in pairs or the handler outlives the
			// manager.
			enableHttpSessionMonitoring();
		}

		protected override void DisposeInit()
		{
			disableHttpSessionMonitoring();
		}

		private void enableHttpSessionMonitoring()
		{
			OzHttpSessionManager.Instance.OnSessionUserIdentified += Instance_OnSessionUserIdentified;
		}

		private void disableHttpSessionMonitoring()
		{
			OzHttpSessionManager.Instance.OnSessionUserIdentified -= Instance_OnSessionUserIdentified;
		}

		private void Instance_OnSessionUserIdentified(object sender, OzEventArgs<OzHttpSession, OzC> e)
		{
			var avs = Select().Where(x => x.ConnectionID == e.Item1.UserID).Query();
			foreach (var av in avs)
			{
				setLastSeen(av);
			}
		}

		private void setLastSeen(OzAvailability av)
		{
			av.LastSeenDate = OzDateTime.Now;

			// Saving is throttled to once per 5 minutes, while LastSeenDate always changes in
			// memory. Example: saved at minute 0, seen at minute 3, so no save; seen at minute 6,
			// so saved.
			if (av.LastSaved.AddMinutes(5) < OzDateTime.Now)
			{
				av.LastSaved = OzDateTime.Now;
				UpdateItem(av);
			}
		}
	}
}
