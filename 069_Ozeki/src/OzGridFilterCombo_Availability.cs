/*
 * Filter drop-down for a grid of OzAvailability items, offering one option per distinct
 * ConnectionID in sorted order, plus the "- All users -" entry passed to the base. Options are
 * built from the grid's item manager at construction. They are rebuilt whenever the item manager
 * raises OnModified, which restores the previously selected label if it still exists and then
 * reapplies the filter. Dispose detaches that handler under the base lock.
 */
using Ozeki.Common;
using Ozeki.GPC;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki {
    /// <summary>
    /// Child of <see cref="OzGridFilterCombo_Expression{T}"/>.
    /// </summary>
    public class OzGridFilterCombo_Availability : OzGridFilterCombo_Expression<OzAvailability>{
        private OzGPC_Grid<OzAvailability> _grid;
        public OzGridFilterCombo_Availability(OzGPC_Grid<OzAvailability> grid) 
            : base (grid.Filter, "- All users -") {
            _grid = grid;
            FillOptions();
            _grid.ItemManager.OnModified += ItemManager_OnModified;
        }
        /// <summary>
        /// _grid is assigned only in the constructor body, so any call made before that returns
        /// without adding options. The filter argument is not used.
        /// </summary>
        protected override void FillOptions(System.Linq.Expressions.Expression<Func<System.Linq.Expressions.Expression<Func<OzAvailability, bool>>, bool>> filter = null) {
            if (_grid == null) return;
            List<OzAvailability> users = _grid.ItemManager.Select().Query();
            List<string> userNames = new List<string>();
            // Removes duplicates with a list scan: the IDs "b", "a", "b" become the options "a"
            // and "b" after sorting.
            foreach (var user in users) {
                if (userNames.Contains(user.ConnectionID)) continue;
                userNames.Add(user.ConnectionID);
            }
            foreach (var userName in userNames.OrderBy(x=>x)) {
                // Each option's predicate compares against its own userName, because the foreach
                // variable is a fresh one on every iteration.
                AddOption(userName, x => x.ConnectionID == userName);
            }
        }
        private void ItemManager_OnModified(object sender, EventArgs e) {
            // The label is saved before Clear so the selection can be found again after the
            // rebuild. If that label no longer exists, the selection is left as the rebuild set
            // it.
            string prev = SelectedOption.Label;
            Clear();
            AddNullOption();
            FillOptions();
            if (prev != null) {
                OzGPC_Option prevOption = Options.FirstOrDefault(x => x.Label == prev);
                if (prevOption != null) {
                    int optionIndex = Options.IndexOf(prevOption);
                    if (optionIndex >= 0) {
                        SetSelectedOption(optionIndex);
                    }
                }
            }
            // The filter is reapplied whether or not the old selection was restored.
            OnFilterMethod();
        }

        /// <summary>
        /// Double-checked disposal: the first check avoids the lock, and the second check under the
        /// lock ensures the handler is removed and base.Dispose runs only once.
        /// </summary>
        public override void Dispose() {
            if (IsDisposed) return;
            lock (SYNC) {
                if (IsDisposed) return;
                if (_grid != null) {
                    _grid.ItemManager.OnModified -= ItemManager_OnModified;
                }
                base.Dispose();
            }
        }
    }
}
