/*
 * Stores friendships and keeps them unique per unordered pair of friends. The find-then-create
 * step runs under one lock, and UpdateItem and the added notification run after the lock is
 * released. Creating a friendship also registers both friends with FriendManager, so FriendManager
 * must be assigned before any lookup. Subclasses decide whether creation is allowed and react to
 * additions and removals through the virtual hooks.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;

namespace Ozeki {
	[OzA_Icon("OzUserFriendshipManager.svg")]
	[OzA_NiceTypeName("Friendships")]
	[OzA_Description("Change friendships")]
	public class OzFriendshipManager: OzItemManager<OzFriendship> {
		public OzFriendManager FriendManager;

		/// <summary>
		/// Serializes the search and the insert, so two threads asking for the same pair cannot
		/// both create it.
		/// </summary>
		object FrindshipCreateLock = new object();
		
		/// <summary>
		/// Returns the existing friendship, or a new one with both sides Allowed. It returns null
		/// when isFriendshipCreationAllowed refuses creation. newlyCreated is true only when this
		/// call added the friendship.
		/// </summary>
		public OzFriendship FindOrCreateFriendship(OzFriend f1, OzFriend f2, out bool newlyCreated) {
			bool updated;
			bool triggerAddEvent = false;
			OzFriendship friendShip;
			lock(FrindshipCreateLock) {
				friendShip = this.FindFriendship(f1,f2);
				newlyCreated = false;
				if (friendShip == null) friendShip = createNewFriendship(f1,f2,OzAccessType.Allowed,OzAccessType.Allowed,OzDateTime.Now,out updated,out newlyCreated,out triggerAddEvent);
			}
			// The friendship is saved and the hook is called outside the lock, so handlers that
			// call back into this manager do not run while the lock is held.
			if (triggerAddEvent) {
				this.UpdateItem(friendShip);
				CallOnFriendshipAdded(friendShip);
			}
			return friendShip;
		}
		
		/// <summary>
		/// Merges a friendship received from elsewhere into the store, keyed by its pair of
		/// friends, not by object identity.
		/// </summary>
		public void UpdateFriendship(OzFriendship friendShip, out bool updated, out bool created) {
			updateFriendship(friendShip.Friend1,friendShip.Friend2,friendShip.AccessAllowedByFriend1,friendShip.AccessAllowedByFriend2,friendShip.Updated, out updated, out created);
		}

		/// <summary>
		/// Creates the pair when it is missing and otherwise applies the incoming access values and
		/// timestamp. An incoming copy that is older than the stored one is ignored. For example, a
		/// stored Updated of 10:05 with an incoming 10:00 returns the stored friendship unchanged,
		/// with updated and created both false. An equal or newer timestamp overwrites the stored
		/// values.
		/// </summary>
		OzFriendship updateFriendship(OzFriend friend1, OzFriend friend2, OzAccessType accessAllowedByFriend1, OzAccessType accessAllowedByFriend2, DateTime updatedTimeStamp, out bool updated, out bool created) {
			OzFriendship friendShip = null;
			bool triggerAddEvent = false;
			lock(FrindshipCreateLock) {
				friendShip = this.FindFriendship(friend1,friend2);
				if (friendShip == null) {
					friendShip = createNewFriendship(friend1, friend2, accessAllowedByFriend1,accessAllowedByFriend2,updatedTimeStamp, out updated,out created,out triggerAddEvent);
				} else {
					updated = false;
					created = false;
					// Returning here leaves the lock and skips UpdateItem.
					if (friendShip.Updated > updatedTimeStamp) return friendShip;
				}
				// friendShip is null only when creation was refused. On a fresh creation
				// updateAccess finds the values already equal, so updated stays true from
				// creation.
				if (friendShip != null) {
					updateAccess(friendShip,accessAllowedByFriend1,accessAllowedByFriend2,ref updated);
					friendShip.Updated = updatedTimeStamp;
				}
			}
			// UpdateItem runs even when no access value changed, because the timestamp may still
			// have moved forward.
			if (friendShip != null) {
				this.UpdateItem(friendShip);
				if (triggerAddEvent) CallOnFriendshipAdded(friendShip);
			}
			return friendShip;
		}

		/// <summary>
		/// Every out flag is false when creation is refused. Otherwise the friendship is added, and
		/// both friends are found or created in FriendManager so that each side exists there.
		/// </summary>
		OzFriendship createNewFriendship(OzFriend friend1, OzFriend friend2, OzAccessType accessAllowedByFriend1, OzAccessType accessAllowedByFriend2, DateTime updatedTimeStamp, out bool updated, out bool created, out bool triggerAddedEvent) {
			if (!isFriendshipCreationAllowed(friend1, friend2)) {
				triggerAddedEvent = false;
				updated = false;
				created = false;
				return null;
			}
			OzFriendship friendShip = new OzFriendship(friend1, friend2, accessAllowedByFriend1, accessAllowedByFriend2, updatedTimeStamp);
			this.Add(friendShip);
			FriendManager.FindOrCreateFriend(friend1);
			FriendManager.FindOrCreateFriend(friend2);
			triggerAddedEvent = true;
			updated = true;
			created = true;
			return friendShip;
		}

		/// <summary>
		/// By default every pair may be created. Subclasses override this to restrict creation.
		/// </summary>
		protected virtual bool isFriendshipCreationAllowed(OzFriend friend1,OzFriend friend2) {return true;}

		/// <summary>
		/// Sets updated to true only for a side whose value actually changes. It never resets
		/// updated to false, so the caller's earlier value is kept.
		/// </summary>
		void updateAccess(OzFriendship f, OzAccessType accessAllowedByFriend1, OzAccessType accessAllowedByFriend2, ref bool updated) {
			if (f.AccessAllowedByFriend1 != accessAllowedByFriend1) {
				updated = true;
				f.AccessAllowedByFriend1 = accessAllowedByFriend1;
			}
			if (f.AccessAllowedByFriend2 != accessAllowedByFriend2) {
				updated = true;
				f.AccessAllowedByFriend2 = accessAllowedByFriend2;
			}
		}

		protected virtual void CallOnFriendshipAdded(OzFriendship friendShip) {
		}
		
		/// <summary>
		/// Adds a per-user filter combo to the admin grid when the view is a plain grid or a grid
		/// with a form. Other admin types are returned unchanged.
		/// </summary>
		public override OzGPC Admin(OzEntityDescription entityDescription, OzAdminType type, Expression<Func<OzFriendship,bool>> filter) {
			OzGPC admin = base.Admin(entityDescription, type, filter);
			OzGPC_Grid<OzFriendship> grid = null;
			if (type == OzAdminType.GridWithForm) {
				grid = (admin as OzGPC_GWF<OzFriendship>).Grid;
			} else if (type == OzAdminType.Grid) {
				grid = admin as OzGPC_Grid<OzFriendship>;
			}
			if (grid != null) {
				OzGridFilterCombo_Friendship combo = new OzGridFilterCombo_Friendship(grid);
				grid.FilterManager.AddComboExpression(null, combo);
			}
			return admin;
		}
		
		/// <summary>
		/// Collects the ID of every friend that appears in any friendship, then removes from the
		/// given manager each friend whose ID is not in that set.
		/// </summary>
		public void CleanupOrphanFriends(OzItemManager<OzFriend> friends) {
			List<string> userFriends = new List<string>();
			foreach(var friendShip in this.Select().Query()) {
				if (!userFriends.Contains(friendShip.Friend1.ID)) {
					userFriends.Add(friendShip.Friend1.ID);
				}
				if (!userFriends.Contains(friendShip.Friend2.ID)) {
					userFriends.Add(friendShip.Friend2.ID);
				}
			}

			foreach(OzFriend f in friends.Select().Query()) {
				if (!userFriends.Contains(f.ID)) {
					friends.Remove(f);
				}
			}
			
		}
		
		/// <summary>
		/// The removal hook runs before the base removal, while the friendship is still stored.
		/// </summary>
		public override bool MasterRemove(OzFriendship item, bool raiseEvent, bool DisposeAfterRemove) {
			CallOnFriendshipRemoved(item);
			return base.MasterRemove(item, raiseEvent, DisposeAfterRemove);
		}

		/// <summary>
		/// Does nothing when the pair has no friendship.
		/// </summary>
		public void RemoveFriendship(OzFriend friend1, OzFriend friend2) {
			OzFriendship friendShip = this.FindFriendship(friend1, friend2);
			if (friendShip == null) return;
			this.Remove(friendShip);
		}
		protected virtual void CallOnFriendshipRemoved(OzFriendship friendShip) {}

		/// <summary>
		/// Both friends are first resolved through FriendManager.FindOrCreateFriend, so a lookup
		/// can add friend records as a side effect. Callers treat a null result as not found.
		/// </summary>
		public OzFriendship FindFriendship(OzFriend friend1, OzFriend friend2) {
			OzFriend f1 = FriendManager.FindOrCreateFriend(friend1);
			OzFriend f2 = FriendManager.FindOrCreateFriend(friend2);
			return this.Select().Where(x => x.Matches(f1,f2)).First();
		}
		public bool FriendShipExists(OzFriend friend1, OzFriend friend2) {
			return this.FindFriendship(friend1,friend2) != null;
		}
		
		public List<OzFriendship> GetFriendshipsOf(OzFriend friend) {
			List<OzFriendship> result = new List<OzFriendship>();
			foreach(var item in this.Select().Query()) {
				if (item.Matches(friend)) {
					result.Add(item);
				}
			}
			return result;
		}
		
		/// <summary>
		/// Compares the given friend with each friend of the owner using Matches, not reference
		/// equality.
		/// </summary>
		public bool IsFriendOf(OzFriend owner, OzFriend friend) {
			foreach(OzFriend myFriend in this.GetFriendsOf(owner)) {
				if (myFriend.Matches(friend)) return true;
			}
			return false;
		}
		
		/// <summary>
		/// Returns the other side of each friendship of the given friend. The side is chosen by
		/// checking Friend1 first.
		/// </summary>
		public List<OzFriend> GetFriendsOf(OzFriend friend) {
			List<OzFriendship> myFriendShips = this.GetFriendshipsOf(friend);
			List<OzFriend> result = new List<OzFriend>();
			foreach(var friendShip in myFriendShips) {
				if (friendShip.Friend1.Matches(friend)) {
					result.Add(friendShip.Friend2);
				} else if (friendShip.Friend2.Matches(friend)) {
					result.Add(friendShip.Friend1);
				}
			}
			return result;
		}
	}
}
