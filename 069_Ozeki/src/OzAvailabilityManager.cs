using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Ozeki
{
	/// <summary>
	/// Base availability list. It decides relay and domain relevance, answers online-state queries
	/// and merges incoming availability updates.
	/// </summary>
	public class OzAvailabilityManager : OzItemManager<OzAvailability>
	{
		private void subscribeRemoteStationRemoved()
		{
			OzP2PRemoteStationManager.Instance.OnItemDeleted += P2PRemoteStations_OnItemDeleted;
		}

		private void unsubscribeRemoteStationRemoved()
		{
			OzP2PRemoteStationManager.Instance.OnItemDeleted -= P2PRemoteStations_OnItemDeleted;
		}

		private void P2PRemoteStations_OnItemDeleted(object sender, OzEventArgs<OzP2PRemoteStation> e)
		{
			// When a remote station is deleted, all availabilities that came from it are removed
			// too.
			var avs = Select().Where(x => x.StationID == e.Item.StationID).Query();
			Remove(avs, true);
		}

		/// <summary>
		/// Checks if the availability at the client's availability list specifies a connectionID@station that may be relayed
		/// via the specified relay station. The caller provides a string with the relayStationID and the availability item.
		/// </summary>
		public bool IsAvailabilityAtClient_RelevantForRelay(string relayStationID, OzAvailability av)
		{
			// Only availabilities of this computer's own station are ever reported to a relay.
			if (isAvailabilityOf_ForeignStation(av))
				return false;

			if (isAvailabilityOf_Domain_ServedByRelay(relayStationID, av))
				return true;

			// Relevant because of a friendship: the relay serves the domain of the friend on the
			// other side.
			if (isAvailabilityOf_Friendhsip_ServedByRelay(relayStationID, av))
				return true;

			return false;
		}

		private bool isAvailabilityOf_ForeignStation(OzAvailability av)
		{
			if (av.StationID == OzFeatureMyComputer.StationID)
				return false;

			return true;
		}

		private bool isAvailabilityOf_Domain_ServedByRelay(string relayStationID, OzAvailability av)
		{
			return isAvailabilityOf_Domain_ServedByRelay(relayStationID, av.Domain, av.StationID);
		}

		private bool isAvailabilityOf_Domain_ServedByRelay(string relayStationID, string domain, string stationID)
		{
			bool serveThemselves;
			string specialMessage;
			List<OzP2PRemoteStation> relays;
			// Only the relay list is used. serveThemselves and specialMessage are ignored here.
			OzRelayManager.Instance.LookupRelay(domain, stationID, out relays, out serveThemselves, out specialMessage);

			foreach (var r in relays)
				if (r.StationID == relayStationID)
					return true;

			return false;
		}

		private bool isAvailabilityOf_Friendhsip_ServedByRelay(string relayStationID, OzAvailability av)
		{
			var friendThis = av.GetFriend();

			// Loads every friendship on each call, so the cost grows with the friendship count.
			var friendships = OzFriendshipManagerOfClient.Instance.Select().Query();
			foreach (var fs in friendships)
				if (fs.Matches(friendThis))
				{
					var friendOther = fs.OtherFriend(friendThis);
					if (isAvailabilityOf_Domain_ServedByRelay(relayStationID, friendOther.Domain, friendOther.StationID))
						return true;
				}

			return false;
		}

		public override OzGPC Admin(OzEntityDescription entityDescription, OzAdminType type, Expression<Func<OzAvailability, bool>> filter)
		{
			var generalPurposeControl = base.Admin(entityDescription, type, filter);

			OzGPC_Grid<OzAvailability> grid = null;

			if (type == OzAdminType.GridWithForm)
				grid = (generalPurposeControl as OzGPC_GWF<OzAvailability>).Grid;
			else if (type == OzAdminType.Grid)
				grid = generalPurposeControl as OzGPC_Grid<OzAvailability>;

			if (grid != null)
			{
				OzGridFilterCombo_Availability filter2 = new OzGridFilterCombo_Availability(grid);
				grid.FilterManager.AddComboExpression(null, filter2);
			}

			return generalPurposeControl;
		}

		public event EventHandler<OzEventArgs<OzAvailability>> OnAvailabilityUpdated;

		protected void CallOnAvailabilityUpdated(OzAvailability av)
		{
			OnAvailabilityUpdated.Raise(this, new OzEventArgs<OzAvailability>(av));
		}

		public override bool MasterRemove(OzAvailability item, bool raiseEvent, bool DisposeAfterRemove)
		{
			return base.MasterRemove(item, raiseEvent, DisposeAfterRemove);
		}

		public void RemoveAvailability(OzFriend friend)
		{
			var avs = Select().Where(x => x.Matches(friend)).Query();
			Remove(avs, true);
		}

		/// <summary>
		/// Returns a list of availabilities that the availability manager holds that are relevant for the relay. Used for authorative reporting.
		/// </summary>
		public List<OzAvailability> GetRelevantAvailabilitiesAtClient_ForRelay_AuthoritiveReport(string relayStationID)
		{
			List<OzAvailability> ret = new List<OzAvailability>();

			var avs = Select().Query();
			foreach (var av in avs)
			{
				if (IsAvailabilityAtClient_RelevantForRelay(relayStationID, av))
					ret.Add(av);
			}

			return ret;
		}

		/// <summary>
		/// Returns a list of local availabilities for the domain.
		/// </summary>
		public List<OzAvailability> GetRelevantLocalAvailabilitiesForDomain(string domain)
		{
			// Friends on the other side of friendships that involve this domain.
			var associatedFriends = findAssociatedFriendsForDomain(domain);

			List<OzAvailability> ret = new List<OzAvailability>();

			var avs = Select().Where(x => x.StationID == OzFeatureMyComputer.StationID).Query();
			foreach (var av in avs)
			{
				// An availability is included if it matches such a friend, or if its own domain
				// equals the requested one.
				if (matchesAnyAssociatedFriend(av, associatedFriends))
					ret.Add(av);
				else if (IsAvailabilityRelevantForDomain(domain, av))
					ret.Add(av);
			}

			return ret;
		}

		private bool matchesAnyAssociatedFriend(OzAvailability av, List<OzFriend> friends)
		{
			foreach (var f in friends)
				if (av.Matches(f))
					return true;

			return false;
		}

		private List<OzFriend> findAssociatedFriendsForDomain(string domain)
		{
			List<OzFriend> ret = new List<OzFriend>();
			List<string> ids = new List<string>();

			var friendships = OzFriendshipManagerOfClient.Instance.Select()
				.Where(x => x.MatchesDomain(domain)).Query();
			foreach (var fs in friendships)
			{
				// If Friend1 is outside the domain, Friend2 is not looked at.
				if (fs.Friend1.Domain != domain)
				{
					var id = fs.Friend1.ID;
					if (!ids.Contains(id))
						ret.Add(fs.Friend1);
				}
				else if (fs.Friend2.Domain != domain)
				{
					var id = fs.Friend2.ID;
					if (!ids.Contains(id))
						ret.Add(fs.Friend2);
				}
			}

			return ret;
		}

		/// <summary>
		/// Checks if the availability at the client's availability list specifies a connectionID@station that is a part of the specified domain. 
		/// </summary>
		public bool IsAvailabilityRelevantForDomain(string domain, OzAvailability av)
		{
			if (av.Domain == domain)
				return true;
			return false;
		}

		/// <summary>
		/// The function returns a list of all availability items satisfying the availability criteria. If the user is not
		/// found the result is an empty list, its count equals 0.
		/// </summary>
		public List<OzAvailability> GetAvailability(string connectionID, string station = "", string address = "")
		{
			var friend = new OzFriend(connectionID, address);
			friend.StationID = station;

			return Select().Where(x => x.Matches(friend)).Query();
		}

		/// <summary>
		/// The function returns a list of all availability items satisfying the availability criteria. If the user is not
		/// found the result is an empty list, its count equals 0.
		/// </summary>
		public List<OzAvailability> GetAvailability(OzFriend friend)
		{
			return Select().Where(x => x.Matches(friend)).Query();
		}

		/// <summary>
		/// The function returns the connetion state of the user with the specified connectionID@station. It can be
		/// offline (if the user is not listed at the availabilities or it appears in the list but stated to be offline)
		/// and online (if appears in the list and stated to be online).
		/// </summary>
		public OzConnectionState GetConnectionState(string connectionIDAtStation, string address = "")
		{
			string connectionID;
			string station;
			CyneTraStrings.GetConnectionIDAndStation(connectionIDAtStation, out connectionID, out station);

			var avs = GetAvailability(connectionID, station, address);

			// No matching entry counts as Offline. Otherwise one Online entry is enough to return
			// Online.
			if (avs.Count == 0)
				return OzConnectionState.Disconnected;

			foreach (var av in avs)
				if (av.ConnectionState == OzConnectionState.Connected)
					return OzConnectionState.Connected;

			return OzConnectionState.Disconnected;
		}

		/// <summary>
		/// Updates an availability search. If no such availability exists then one is created, if one exists then it is adjusted according to the search.
		/// </summary>
		/// <param name="search"></param>
		public OzAvailability UpdateAvailability(OzAvailability search, out bool created, out bool updated)
		{
			OzAvailability av;

			// Find-or-create, field merge and key reconciliation happen under one lock. Saving and
			// events run after the lock is released.
			lock (this)
			{
				av = UpdateAvailabilitySafe(search, out created, out updated);
				UpdateRSAKeys(av);
			}

			// Saving and events happen only when something changed. A newly created entry always
			// counts as changed.
			if (updated)
				callUpdatedEvent(av);

			return av;
		}

		private OzAvailability UpdateAvailabilitySafe(OzAvailability search, out bool created, out bool updated)
		{
			updated = false;

			var av = FindOrCreateAvailability(search, out created);
			if (created)
			{
				// A new entry is returned unmerged, because it is the search object itself.
				updated = true;
				return av;
			}

			// Update
			if (av.ConnectionState != search.ConnectionState)
			{
				av.ConnectionState = search.ConnectionState;
				// LastSeenDate is set only on a change to Online, not on every update.
				if (av.ConnectionState == OzConnectionState.Connected)
					av.LastSeenDate = OzDateTime.Now;
				updated = true;
			}

			if (av.ConnectionStateInfo != search.ConnectionStateInfo)
			{
				av.ConnectionStateInfo = search.ConnectionStateInfo;
				updated = true;
			}

			if (av.RSAPublicKey != search.RSAPublicKey)
			{
				av.RSAPublicKey = search.RSAPublicKey;
				OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Trace, "RSA key change requested by " + search.ToCsv());
				updated = true;
			}

			if (av.Version != search.Version)
			{
				av.Version = search.Version;
				updated = true;
			}

			return av;
		}

		private void callUpdatedEvent(OzAvailability av)
		{
			// Order: save first, then the subclass hook, then the public event, so handlers see
			// the saved state.
			UpdateItem(av);
			PerformUpdateAvailability(av);

			CallOnAvailabilityUpdated(av);
		}

		protected virtual void PerformUpdateAvailability(OzAvailability av)
		{
		}

		public OzAvailability FindOrCreateAvailability(OzAvailability search, out bool created)
		{
			created = false;

			// First() yields null when nothing matches exactly.
			var found = Select().Where(a => a.MatchesExact(search)).First();
			if (found != null)
				return found;

			created = true;
			// The caller's search instance is stored as is. Later changes the caller makes to it
			// change the stored entry.
			Add(search);
			return search;
		}

		public OzAvailability FindAvailability(OzAvailability search)
		{
			return Select().Where(a => a.MatchesExact(search)).First();
		}

		/// <summary>
		/// This function returns the availabilities associated with the connection ID.
		/// </summary>
		/// <param name="connectionID"></param>
		/// <param name="exactStationIDMatch"></param>
		public OzAvailability[] FindAvailabilities(string connectionID, bool exactStationIDMatch = true)
		{
			var f = new OzFriend(connectionID);
			f.StationID = "%";

			OzAvailability search = new OzAvailability(f);

			OzAvailability[] found;

			// exactStationIDMatch chooses between MatchesExact and the looser Matches.
			if (exactStationIDMatch)
				found = Select().Where(a => a.MatchesExact(search)).Query().ToArray();
			else
				found = Select().Where(a => a.Matches(search)).Query().ToArray();

			return found;
		}

		public OzAvailabilityManager()
		{
			subscribeRemoteStationRemoved();
			// Virtual call from the base constructor. Derived overrides run before the derived
			// constructor body.
			ConstructorInit();
		}

		protected virtual void ConstructorInit()
		{
		}

		protected virtual void DisposeInit()
		{
		}

		protected override void SafeDispose()
		{
			// Teardown runs in the reverse order of the constructor.
			unsubscribeRemoteStationRemoved();
			DisposeInit();
			base.SafeDispose();
		}

		public override bool MasterAdd(OzAvailability item, OzUpdateEventType eventMode, out string errorMessage)
		{
			return base.MasterAdd(item, eventMode, out errorMessage);
		}

		public virtual void UpdateRSAKeys(OzAvailability item)
		{
		}
	}
}
