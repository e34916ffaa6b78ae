/*
 * Filter combo for an availability grid: one option per distinct ConnectionID, sorted, each
 * showing only that user's rows, next to "- All users -". Whenever the grid's item manager
 * changes, it rebuilds the options and restores the previous selection by label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
#nullable disable

namespace Ozeki{

	/// <summary></summary>
	public class OzGridFilterCombo_Availability : OzGridFilterCombo_Expression<OzAvailability> {

		OzGPC_Grid<OzAvailability> _grid;

		/// <summary></summary>
		public OzGridFilterCombo_Availability(OzGPC_Grid<OzAvailability> grid) : base(grid.Filter, "- All users -"){
			_grid = grid;
			FillOptions(null);
			grid.ItemManager.OnModified += ItemManager_OnModified;
		}

		///<inheritdoc/>
		protected override void FillOptions(System.Linq.Expressions.Expression<Func<System.Linq.Expressions.Expression<Func<OzAvailability, bool>>, bool>> filter = null) {
			
			// Does nothing until the constructor has set _grid.
			if (_grid == null) return;

			List<OzAvailability> items = _grid.ItemManager.Select().Query();
			List<string> users = new List<string>();
			foreach (var item in items) {
				if (!users.Contains(item.ConnectionID)) users.Add(item.ConnectionID);
			}

			foreach (string user in users.OrderBy(x => x)) {
				// Each loop iteration has its own user variable, so each lambda compares against
				// its own user.
				AddOption(user, x => x.ConnectionID == user);
			}
		}

		void ItemManager_OnModified(object sender, EventArgs e) {
			// The label is saved before Clear and then matched again; if that user is gone, the
			// selection after Clear stays in place.
			string prev = SelectedOption.Label;
			Clear();
			AddNullOption();
			FillOptions();
			if (prev != null) {
				var firstOrDefault = this.Options.FirstOrDefault(x => x.Label == prev);
				if (firstOrDefault != null) {
					var index = this.Options.IndexOf(firstOrDefault);
					if (index >= 0) SetSelectedOption(index);
				}
			}
			OnFilterMethod();
		}

		/// <summary></summary>
		public override void Dispose(){
			if (IsDisposed) return;
			// Checked again under SYNC, so the handler is removed and base.Dispose runs only once.
			lock (SYNC) {
				if (IsDisposed) return;
				if (_grid != null) { _grid.ItemManager.OnModified -= ItemManager_OnModified; }				
				base.Dispose();
			}
		}
	
	}

}
