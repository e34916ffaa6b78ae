/*
 * Grid filter combo listing each distinct friend connection ID as an option that filters the grid
 * to that ID. It rebuilds its options whenever the grid's item manager is modified and keeps the
 * previous choice when its label still exists.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Ozeki
{
    public class OzGridFilterCombo_Friend : OzGridFilterCombo_Expression<OzFriend>
    {
        private OzGPC_Grid<OzFriend> _grid;
        /// <summary>
        /// The null option is labelled "- All friends -". The modification subscription here is
        /// detached in Dispose.
        /// </summary>
        public OzGridFilterCombo_Friend(OzGPC_Grid<OzFriend> grid) : base(grid.Filter, "- All friends -")
        {
            _grid = grid;
            FillOptions();
            _grid.ItemManager.OnModified += ItemManager_OnModified;
        }

        /// <summary>
        /// Collects distinct connection IDs from all friends and adds them in sorted order, each
        /// with a filter that matches that exact ID. For example, friends with IDs b, a, b give the
        /// options a and b.
        /// </summary>
        protected override void FillOptions(Expression<Func<Expression<Func<OzFriend, bool>>, bool>> filter = null)
        {
            // Does nothing until _grid is assigned.
            if (_grid == null) { return; }
            var filteredFriends = _grid.ItemManager.Select()
                .Query();
            var connectionIDsFound = new System.Collections.Generic.List<string>();
            foreach (var item in filteredFriends)
            {
                if (!connectionIDsFound.Contains(item.ConnectionID))
                {
                    connectionIDsFound.Add(item.ConnectionID);
                }
            }

            foreach (var item in connectionIDsFound.OrderBy(x => x))
            {
                AddOption(item, x => x.ConnectionID == item);
            }
        }

        /// <summary>
        /// Rebuilds the options from scratch, then reselects the option whose label matches the one
        /// chosen before. Finally it reapplies the filter, so the grid reflects the rebuilt list.
        /// </summary>
        private void ItemManager_OnModified(object sender, EventArgs e)
        {
            var prev = SelectedOption.Label;
            Clear();
            AddNullOption();
            FillOptions();
            if (prev != null)
            {
                var option = Options.FirstOrDefault(x => x.Label == prev);
                if (option != null)
                {
                    var ind = Options.IndexOf(option);
                    if (ind >= 0)
                    {
                        SetSelectedOption(ind);
                    }
                }
            }
            OnFilterMethod();
        }

        public override void Dispose()
        {
            if (IsDisposed) { return; }
            // The check is repeated under SYNC so only one caller unsubscribes and disposes.
            lock (SYNC)
            {
                if (IsDisposed) { return; }
                if (_grid != null)
                {
                    _grid.ItemManager.OnModified -= ItemManager_OnModified;
                }
                base.Dispose();
            }
        }
    }
}
