/*
 * Builds a row for one selected combined-list item: a label with the item's text and a Remove
 * button whose click sets the item's IsSelected to false, while Dispose detaches that handler and
 * drops the references.
 */
namespace Ozeki
{
    /// <summary>
    /// Row of one selected combined-list item: rule and name, and a Remove button that unselects the
    /// item. ItemID tells which item the row shows.
    /// </summary>
    public class OzGPC_CombinedList : OzGPC_List
    {
        private OzCombinedListItem _item;
        private OzGPC_Button _btnRemove;

        public string ItemID { get; private set; }

        public OzGPC_CombinedList(OzCombinedListItem item)
        {
            _item = item;
            // Copied once here, so ItemID still names the item after Dispose has cleared _item.
            ItemID = item.ID;
            Orientation = OzListItemType.Vertical;
            ItemDistance = "5px";
            var label = new OzGPC_Label(item.ToString());
            _btnRemove = new OzGPC_Button("Remove");
            _btnRemove.JS.OnClick += Remove_OnClick;
            AddItems(label, _btnRemove);
        }

        private void Remove_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // _item is null after Dispose, so a late click does nothing.
            if (_item != null) _item.IsSelected = false;
        }

        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                // Checked again inside the lock, so two concurrent Dispose calls cannot both
                // unhook and dispose the button.
                if (IsDisposed) return;
                if (_btnRemove != null)
                {
                    _btnRemove.JS.OnClick -= Remove_OnClick;
                    _btnRemove.Dispose();
                    _btnRemove = null;
                }
                _item = null;
                base.Dispose();
            }
        }
    }
}
