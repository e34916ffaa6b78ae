/*
 * Provides a grid filter combo that offers one option per distinct friend ConnectionID, sorted,
 * plus an "all friends" option. It rebuilds its options whenever the grid's item manager reports a
 * change, keeps the previous selection by label, and reapplies the filter. Dispose removes the
 * change handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Ozeki {
	public class OzGridFilterCombo_Friend: OzGridFilterCombo_Expression<OzFriend> {
		OzGPC_Grid<OzFriend> _grid;
		
		public OzGridFilterCombo_Friend(OzGPC_Grid<OzFriend> grid): base(grid.Filter,"- All friends -"){
			_grid = grid;
			// The options are filled explicitly once _grid is assigned, because FillOptions
			// returns early while _grid is null, as it is during the base constructor.
			this.FillOptions(null);
			_grid.ItemManager.OnModified += ItemManager_OnModified;
		}
		
		protected override void FillOptions(Expression<Func<Expression<Func<OzFriend, bool>>, bool>> filter = null) {
			if (_grid == null) return;
			List<OzFriend> items = _grid.ItemManager.Select().Query();
			List<string> addedFriends = new List<string>();
			foreach(OzFriend item in items) {
				// Duplicates are removed by ConnectionID, so several friends that share one
				// ConnectionID give a single option that matches all of them.
				if (!addedFriends.Contains(item.ConnectionID)) {
					addedFriends.Add(item.ConnectionID);
				}
			}
			foreach(var item in addedFriends.OrderBy(x => x)) {
				base.AddOption(item,x => x.ConnectionID == item);
			}
		}
		/// <summary>
		/// The selection is remembered by label, because the rebuilt options are new objects. If
		/// the label no longer exists, the selection is not restored.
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
			// The IsDisposed check is repeated inside the lock, so concurrent calls unsubscribe
			// and dispose only once.
			lock(OzGPC_Binder.SYNC) {
				if (base.IsDisposed) return;
				
				if (_grid != null) {
					_grid.ItemManager.OnModified -= ItemManager_OnModified;
				}
				base.Dispose();
			}
		}
	}
}
