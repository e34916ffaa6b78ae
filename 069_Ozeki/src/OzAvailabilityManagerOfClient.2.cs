using System.Linq;

#nullable disable

namespace Ozeki {
	/// <summary>This manager keeps the availability information at the client and passes availability updates
	/// to the matching chat accounts and friends.
	/// </summary>
	public class OzAvailabilityManagerOfClient : OzAvailabilityManager {

		static private OzAvailabilityManagerOfClient _instance;

		static private readonly object _sync = new object();

		
		/// <summary> If we know the key from an authoritive source, we must enforce it. </summary>
		public override void UpdateRSAKeys(OzAvailability item) {
			// Only friends already known to the client are touched; an unknown friend leaves the
			// availability as it is.
			OzFriend friend = OzFriendManagerOfClient.Instance.FindItem(item.GetFriend().ID);
			if (friend == null) return;
			
			if (string.IsNullOrEmpty(friend.RSAPublicKey)) {
				//this is a first detection of this friend.
				//update friend, make sure the API users know the RSA key
				if (item.RSAPublicKeyUser != null) {
					// The first key seen is stored on the friend and is enforced from then on.
					friend.RSAPublicKey = item.RSAPublicKeyUser;
					OzFriendManagerOfClient.Instance.UpdateItem(friend);
				}
				return;
			}

			if (item.RSAPublicKeyUser == friend.RSAPublicKey) return;

			// A known key overrides the reported one on the availability; the stored friend is not
			// changed.
			item.RSAPublicKeyUser = friend.RSAPublicKey;

		}
		

		private void enableHttpSessionMonitoring() {
			OzHttpSessionManager.Instance.OnSessionUserIdentified += this.Instance_OnSessionUserIdentified;
		}

		private void disableHttpSessionMonitoring() {
			OzHttpSessionManager.Instance.OnSessionUserIdentified -= this.Instance_OnSessionUserIdentified;
		}


		/// <summary> </summary>
		private void Instance_OnSessionUserIdentified(object sender, OzEventArgs<OzHttpSession, OzC> e) {
			//Update availability for each friend of logged in user
			foreach (var av in this.Select().Where(x => x.ConnectionID == e.Item1.UserID).Query()) {
				// UPDATE AVAILABILITY AFTER LOGIN
				setLastSeen(av);
			}
		}

		private void setLastSeen(OzAvailability av) {
			av.LastSeenDate = OzDateTime.Now;

			//Save "last online" at most every 5 minutes, so as not to be saved continously every second.
			if (av.LastSaved.AddMinutes(5) < OzDateTime.Now) {
				av.LastSaved = OzDateTime.Now;
				UpdateItem(av);
			}
		}


		/// <summary> </summary>
		protected override void PerformUpdateAvailability(OzAvailability av) {
			updateAvailabilityOfAccount(av);
			updateAvailabilityOfFriend(av);
		}

		protected void updateAvailabilityOfAccount(OzAvailability av) {
			foreach (OzChatAccount account in OzChatAccountManager.Instance.Select().Where(x => x.NameAtDomain == av.ConnectionID).Query()) {
				account.HandleAvailabilityUpdate(av);
			}
		}

		protected void updateAvailabilityOfFriend(OzAvailability av) {

			foreach (OzFriend friend in OzFriendManagerOfClient.Instance.Select().Where(x => av.Matches(x)).Query()) {
				friend.HandleAvailabilityUpdate(av);
			}
		}

		static public OzAvailabilityManagerOfClient Instance {
			get {
				// Double-checked lock so only one instance is built even when threads race on
				// first access.
				if (_instance == null) {
					lock (_sync) {
						if (_instance == null) {
							_instance = new OzAvailabilityManagerOfClient();
						}
					}
				}
				return _instance;
			}
		}


		protected override void ConstructorInit() {
			Name = "Availabilities at client";

			OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzAvailability), this, true);

			OzPersistenceFileConfig conf = CreatePersistanceFileConfig(new string[] { "P2P", "P2P_AvailabilitiesOfClient", "avatcl_" });
			// MD5 file names keep arbitrary connection IDs usable as file names.
			conf.Md5FileNames = true;
			MakePersistent(conf);
			// Paired with DisposeInit so the singleton does not stay hooked to the session manager
			// after disposal.
			enableHttpSessionMonitoring();
		}

		protected override void DisposeInit() {
			disableHttpSessionMonitoring();
		}
		
	}
}
