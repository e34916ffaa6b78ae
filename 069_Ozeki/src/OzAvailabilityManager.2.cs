using System;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Ext.P2P.Simple;

#nullable disable

// ReSharper disable BuiltInTypeReferenceStyle 

namespace Ozeki {
	/// <summary>Derived class knows how objects of this type relate to friendships.
	/// Wherever availability is stored (client, station or relay station), this manager tracks the availability
	/// objects of peers, furthermore availibilities in the domains of the peers across friendships.
	/// </summary>
	public class OzAvailabilityManager : OzItemManager<OzAvailability> {

		///<inheritdoc/>
		public override bool MasterAdd(OzAvailability item, OzUpdateEventType eventMode, out string errorMessage) {
			return base.MasterAdd(item, eventMode, out errorMessage);
		}

		///<summary> Called after an availability was found or created. What to do is determined by the derived class. </summary>
		virtual public void UpdateRSAKeys(OzAvailability item) {
		}


		///<inheritdoc/>
		public override OzGPC Admin(OzEntityDescription entityDescription, OzAdminType type, System.Linq.Expressions.Expression<Func<OzAvailability, bool>> filter) {
			OzGPC retgpc = base.Admin(entityDescription, type, filter);
			
			OzGPC_Grid<OzAvailability> grid = null;

			// A filter combo is added only for these two grid layouts; other admin types are
			// returned unchanged.
			if (type == OzAdminType.GridWithForm) {
				OzGPC_GWF<OzAvailability> gwf = retgpc as OzGPC_GWF<OzAvailability>;
				// This assumes a GridWithFilter result is an OzGPC_GWF; any other type would make
				// gwf null here.
				grid = gwf.Grid;
			}
			else if (type == OzAdminType.Grid) {
				grid = retgpc as OzGPC_Grid<OzAvailability>;
			}

			if (grid != null) {
				OzGridFilterCombo_Availability filterCombo = new OzGridFilterCombo_Availability(grid);
				grid.FilterManager.AddComboExpression(null, filterCombo);
				
			}
			return retgpc;
		}


		/// <summary> This event can be hooked, to get notified when an availability timed out or online state changed.
		/// Difference from OnItemModified, that this event is raised after updating peers as well.
		/// </summary>
		public event EventHandler<OzEventArgs<OzAvailability>> OnAvailabilityUpdated;

		/// <summary> </summary>
		protected void CallOnAvailabilityUpdated(OzAvailability av) {
			OnAvailabilityUpdated.Raise(this, new OzEventArgs<OzAvailability>(av));
		}

		/// <summary> Interrogates the local chat server for availabilities, that are relevant for the other side to know.
		/// </summary>
		public List<OzAvailability> GetRelevantAvailabilitiesAtClient_ForRelay_AuthoritiveReport(string relayStationID) {
			//this list contains relevant avs

			List<OzAvailability> avs = new List<OzAvailability>();


			foreach (OzAvailability av in Select().Query()) {
				
				if (IsAvailabilityAtClient_RelevantForRelay(relayStationID, av)){
					avs.Add(av);
				}
			}

			return avs;
		}

		/// <summary> Gets the list of all relevant availabilities with respect to a friend.
		/// </summary>
		public List<OzAvailability> GetRelevantLocalAvailabilitiesForDomain(string domain) {
			List<OzFriend> associatedFriends = findAssociatedFriendsForDomain(domain);
			List<OzAvailability> avs = new List<OzAvailability>();

			// Only availabilities from this station are offered; remote ones are never reported
			// onward.
			foreach (OzAvailability av in Select().Where(x => x.StationID == OzFeatureMyComputer.StationID).Query()) {
				if (matchesAnyAssociatedFriend(av, associatedFriends)) {
					avs.Add(av);
				}
				else if (IsAvailabilityRelevantForDomain(domain, av)) {
					avs.Add(av);
				}
			}
			return avs;
		}

		bool matchesAnyAssociatedFriend(OzAvailability av, List<OzFriend> friends) {
			foreach (OzFriend friend in friends) {
				if (av.Matches(friend)) {
					return true;
				}
			}
			return false;
		}

		List<OzFriend> findAssociatedFriendsForDomain(string domain) {
			List<OzFriend> friendList = new List<OzFriend>();
			List<string> ids = new List<string>();
			foreach (OzFriendship friendship in OzFriendshipManagerOfClient.Instance.Select().Where(x => x.MatchesDomain(domain)).Query()) {
			
				//get the one not matching to the domain
				if (friendship.Friend1.Domain != domain) {
					string id = friendship.Friend1.ID;
					if (!ids.Contains(id)) {
						ids.Add(id);
						friendList.Add(friendship.Friend1);
					}
				}
				else if (friendship.Friend2.Domain != domain) {
					string id = friendship.Friend2.ID;
					if (!ids.Contains(id)) {
						ids.Add(id);
						friendList.Add(friendship.Friend2);
					}
				}
			}
			return friendList;
		}

		public bool IsAvailabilityRelevantForDomain(string domain, OzAvailability av) {
			if (av.Domain == domain) return true;
			
			return false;
		}


		/// <summary> </summary>
		public List<OzAvailability> GetAvailability(string connectionID, string station = "", string address = "") {
			OzFriend friend = new OzFriend(connectionID, address);
			friend.StationID = station;

			return this.Select().Where(x => x.Matches(friend)).Query();
		}

		/// <summary> </summary>
		public List<OzAvailability> GetAvailability(OzFriend friend) {
			return this.Select().Where(x => x.Matches(friend)).Query();
		}

		/// <summary> </summary>
		public OzConnectionState GetConnectionState(string connectionIDAtStation, string address = "") {
			//connectionID = username@domain
			//station = where the users home system is located, may be 'localhost', it can also be an Ip:Port or hostname:port
			//address is the network address of where the user was accessed from.

			string id;
			string station;
			CyneTraStrings.GetConnectionIDAndStation(connectionIDAtStation, out id, out station);



			List<OzAvailability> avList = this.GetAvailability(id, station, address);
			// With no record a contact counts as Disconnected, not unknown.
			if (avList.Count == 0) return OzConnectionState.Disconnected;

			//determine presence state from availabilities:
			//if there is any connected, then its connected
			foreach (OzAvailability av in avList) {
				// One connected record among several stations or addresses is enough to report
				// Connected.
				if (av.ConnectionState == 1) {
					return OzConnectionState.Connected;
				}
			}
			return OzConnectionState.Disconnected;
		}

		


		/// <summary>This is not just the same as SF RelayPolicy. Relay policy may not serve requests, when this availability
		/// is not available at the station, because only friends of the user are allowed to set their availability.
		/// Lets consider three domains, A, B, C.
		/// As for users A@A and B@B, C@C; if friendships exist between A@A - B@B and B@B - C@C, then B@C wont serve C@C.
		/// </summary>
		public bool IsAvailabilityAtClient_RelevantForRelay(string relayStationID, OzAvailability av) {
			//remote clients
			//station info with foreign computer id have been removed at client.
			if (isAvailabilityOf_ForeignStation(av)) {
				return false;
			}

			//should accept friends of the relay 
			if (isAvailabilityOf_Domain_ServedByRelay(relayStationID, av)) {
				return true;
			}

			if (isAvailabilityOf_Friendhsip_ServedByRelay(relayStationID, av)) {
				return true;
			}

			return false;
		}

		private bool isAvailabilityOf_ForeignStation(OzAvailability av) {
			if (av.StationID == OzFeatureMyComputer.StationID) {
				return false;
			}
			return true;
		}

		bool isAvailabilityOf_Domain_ServedByRelay(string relayStationID, OzAvailability av) {
			return isAvailabilityOf_Domain_ServedByRelay(relayStationID, av.Domain, av.StationID);
		}

		bool isAvailabilityOf_Domain_ServedByRelay(string relayStationID, string domain, string stationID) {
			// Always returns false, so both the domain check and the friendship check are always
			// negative and the relay report is empty.
			return false;
		}

		/// <summary> If one friend of peers that are known in avatar, the other(not this domain) peer is not present here
		/// </summary>
		private bool isAvailabilityOf_Friendhsip_ServedByRelay(string relayStationID, OzAvailability av) {
			OzFriend avFriend = av.GetFriend();
			// The whole friendship table is scanned for every availability checked.
			foreach (OzFriendship friendship in OzFriendshipManagerOfClient.Instance.Select().Query()) { //cannot be nested
				if (friendship.Matches(avFriend)) {
					OzFriend otherFriend = friendship.OtherFriend(avFriend);
					if (isAvailabilityOf_Domain_ServedByRelay(relayStationID, otherFriend.Domain, otherFriend.StationID)) {
						return true;
					}
				}
			}
			return false;
		}

		///<inheritdoc/>
		public override bool MasterRemove(OzAvailability item, bool raiseEvent, bool DisposeAfterRemove) {
			return base.MasterRemove(item, raiseEvent, DisposeAfterRemove);
		}


		/// <summary> </summary>
		public void RemoveAvailability(OzFriend friend) {
			List<OzAvailability> list = this.Select().Where(x => x.Matches(friend)).Query();
			Remove(list, true);
		}


		/// <summary> Set an availability of someone else based on notification from remote STATION to local CHAT_SERVER. Possibly direct from CHAT_CLIENT to CHAT_CLIENT
		/// 
		/// (This manager watches changes of availabilities of its friends as well.)
		/// </summary>
		public OzAvailability UpdateAvailability(OzAvailability search, out bool created, out bool updated) {
			OzAvailability av;
			// Find-or-create and key enforcement run under one lock so two concurrent notices
			// cannot both create the same record. The events run outside the lock.
			lock (this) {
				av = UpdateAvailabilitySafe(search, out created, out updated);
				// Runs on every update, created or not, so an enforced key overrides the key the
				// notice carried.
				UpdateRSAKeys(av); //this must be handled by derived class
			}

			//even if this is just creation, these notification may be important to non local computers.
			if (updated) {
				callUpdatedEvent(av);
			}

			return av;
		}

		OzAvailability UpdateAvailabilitySafe(OzAvailability search, out bool created, out bool updated) {
			updated = false;
			OzAvailability av = FindOrCreateAvailability(search, out created);
			if (created) {
				// A new record is the search object itself, so there is nothing to compare.
				updated = true;
				return av;
			}

			if (av.ConnectionState != search.ConnectionState) {
				av.ConnectionState = search.ConnectionState;
				// Last seen moves only on a change to connected (1); repeated connected notices
				// leave it alone.
				if (av.ConnectionState == 1) {
					av.LastSeenDate = OzDateTime.Now;
				}
				updated = true;
			}
			if (av.ConnectionStateInfo != search.ConnectionStateInfo) {
				av.ConnectionStateInfo = search.ConnectionStateInfo;
				updated = true;
			}
			if (av.RSAPublicKey != search.RSAPublicKey) {
				av.RSAPublicKey = search.RSAPublicKey;
				OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Debug, "RSA key change requested by " + search.ToCsv());
				updated = true;
			}
			if (av.Version != search.Version) {
				av.Version = search.Version;
				updated = true;
			}
			return av;
		}

		void callUpdatedEvent(OzAvailability av) {
			// Order matters: the record is saved, then accounts and friends are updated, then
			// OnAvailabilityUpdated is raised last as documented.
			UpdateItem(av);
			PerformUpdateAvailability(av);
			CallOnAvailabilityUpdated(av);
		}

		virtual protected void PerformUpdateAvailability(OzAvailability av) {
		}

		///<summary> </summary>
		public OzAvailability FindOrCreateAvailability(OzAvailability search, out bool created) {
			created = false;
			// Find and add are separate steps; callers outside UpdateAvailability's lock may
			// create duplicates.
			var av = this.Select().Where(a => a.MatchesExact(search)).First();
			
			if (av != null) return av;
			created = true;
			// The caller's object itself is stored, so later changes to search change the stored
			// record.
			this.Add(search);
			return search;
		}

		/// <summary> </summary>
		public OzAvailability FindAvailability(OzAvailability search) {
			return Select().Where(a => a.MatchesExact(search)).First();
		}


		/// <summary> </summary>
		public OzAvailability[] FindAvailabilities(string connectionID, bool exactStationIDMatch = true) {
			OzFriend friend = new OzFriend(connectionID);
			// "%" is used as the station, so all stations match; exactStationIDMatch decides
			// between MatchesExact and Matches.
			friend.StationID = "%";
			OzAvailability search = new OzAvailability(friend);
			OzAvailability[] list;
			
			if (exactStationIDMatch) {
				list = this.Select().Where(a => a.MatchesExact(search)).Query().ToArray();
			}
			else {
				list = this.Select().Where(a => a.Matches(search)).Query().ToArray();
			}
			return list;
		}


		/// <summary> </summary>
		public OzAvailabilityManager() {
			// A virtual call in the base constructor runs derived overrides before derived field
			// initialisers run.
			ConstructorInit();
		}

		/// <summary>  </summary>
		protected virtual void ConstructorInit() {
		}

		/// <summary>  </summary>
		protected virtual void DisposeInit() {
		}

		///<inheritdoc/>
		protected override void SafeDispose() {
			DisposeInit();
			base.SafeDispose();
		}

	}
}
