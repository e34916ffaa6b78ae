/*
 * Provides a grid filter combo for friendships that lists each distinct user found on either side
 * of any friendship, sorted by ConnectionID. Choosing a user filters the grid to friendships in
 * which that user appears on either side. The options are rebuilt when the grid's item manager
 * changes, the previous choice is restored by label, and the filter is reapplied. Dispose detaches
 * the change handler under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Ozeki {
	public class OzGridFilterCombo_Friendship: OzGridFilterCombo_Expression<OzFriendship> {
		OzGPC_Grid<OzFriendship> _grid;
		
		public OzGridFilterCombo_Friendship(OzGPC_Grid<OzFriendship> grid): base(grid.Filter,"- All users -"){
			_grid = grid;
			this.FillOptions(null);
			_grid.ItemManager.OnModified += ItemManager_OnModified;
		}
		
		protected override void FillOptions(Expression<Func<Expression<Func<OzFriendship, bool>>, bool>> filter = null) {
			// Returns nothing while _grid is unassigned, as it is during the base constructor. The
			// constructor therefore fills the options itself after assigning _grid.
			if (_grid == null) return;
			IEnumerable<OzFriendship> items = _grid.ItemManager.Select().Query();
			List<OzFriend> users = new List<OzFriend>();
			List<string> addedUsers = new List<string>();
			foreach(OzFriendship item in items) {
				// Users are made unique by ConnectionID, and the first friend seen with each ID
				// stands for that ID.
				if (!addedUsers.Contains(item.Friend1.ConnectionID)) {
					addedUsers.Add(item.Friend1.ConnectionID);
					users.Add(item.Friend1);
				}
				if (!addedUsers.Contains(item.Friend2.ConnectionID)) {
					addedUsers.Add(item.Friend2.ConnectionID);
					users.Add(item.Friend2);
				}
			}
			foreach(var item in users.OrderBy(x => x.ConnectionID)) {
				// The filter tests both sides, so a user listed once matches friendships where it
				// is Friend1 and friendships where it is Friend2.
				base.AddOption(item.ConnectionID, x => x.Friend1.ConnectionID == item.ConnectionID || x.Friend2.ConnectionID == item.ConnectionID);
			}
		}
		
		/// <summary>
		/// Clears the options, adds back the null option, refills, restores the previous label if
		/// it is still present, and then reapplies the filter.
		/// </summary>
		void ItemManager_OnModified(object sender, EventArgs e) {
			string prev = this.SelectedOption.Label;
			this.Clear();
			this.AddNullOption();
			this.FillOptions(null);
			
			if (prev != null) {
				OzGPC_Option prevOption = this.Options.FirstOrDefault(x => x.Label == prev);
				if (prevOption != null) {
					int index = this.Options.IndexOf(prevOption);
					if (index >= 0) this.SetSelectedOption(index);
				}
			}
			
			base.OnFilterMethod();
		}
		
		public override void Dispose() {
			if (base.IsDisposed) return;
			// The second IsDisposed check inside the lock makes a concurrent second call return
			// without unsubscribing again.
			lock(SYNC) {
				if (base.IsDisposed) return;
				
				if (_grid != null) {
					_grid.ItemManager.OnModified -= ItemManager_OnModified;
				}
				base.Dispose();
			}
		}
	}
}
